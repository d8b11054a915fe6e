/// <summary>
/// The account of the signed-in user. Roles of 5 and above may upload captures.
/// </summary>
public class UserAccount
{
	public int role;
	public string serverID;
	public string userName;
	public BloxelBoard avatar;
}
