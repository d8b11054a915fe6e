/// <summary>
/// The camera UIPopupMenu blurs behind popups when there is no BloxelCamera.
/// </summary>
public class InfinityWallCamera : BlurCamera
{
	public static InfinityWallCamera instance;

	void Awake()
	{
		instance = this;
	}
}
