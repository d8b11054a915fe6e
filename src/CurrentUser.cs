/// <summary>
/// The signed-in user, if any. S3Interface syncs projects only while one is active.
/// </summary>
public class CurrentUser
{
	public static CurrentUser instance;
	/// <summary>
	/// Set when the user chose to merge the guest's creations into their account.
	/// </summary>
	public static bool syncWithGuest;

	public bool active;
	public UserAccount account;
}
