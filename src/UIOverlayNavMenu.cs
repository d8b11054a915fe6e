using UnityEngine;

/// <summary>
/// The navigation menu on the overlay; full-screen menus are moved under it.
/// </summary>
public class UIOverlayNavMenu : MonoBehaviour
{
	public static UIOverlayNavMenu instance;

	void Awake()
	{
		instance = this;
	}
}
