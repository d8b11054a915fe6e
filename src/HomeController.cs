using UnityEngine;

/// <summary>
/// The home screen.
/// </summary>
public class HomeController : MonoBehaviour
{
	public static HomeController instance;

	void Awake()
	{
		instance = this;
	}

	/// <summary>
	/// Hides the home screen while an overlay popup covers it.
	/// </summary>
	public void HideForOverlay()
	{
		transform.localScale = Vector3.zero;
	}
}
