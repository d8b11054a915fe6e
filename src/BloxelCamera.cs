/// <summary>
/// The camera UIPopupMenu blurs behind popups when there is one.
/// </summary>
public class BloxelCamera : BlurCamera
{
	public static BloxelCamera instance;

	void Awake()
	{
		instance = this;
	}
}
