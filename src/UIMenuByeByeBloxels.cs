using UnityEngine;

/// <summary>
/// The menu that opens the sizzle reel; it closes the reel when the reel's back or dismiss button
/// is clicked.
/// </summary>
public class UIMenuByeByeBloxels : MonoBehaviour
{
	public UIMenuSizzleReal uiMenuSizzleReal;

	public void HandleSizzleRealDismised()
	{
		Destroy(uiMenuSizzleReal.gameObject);
	}
}
