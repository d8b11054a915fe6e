using UnityEngine;

/// <summary>
/// The canvas that popups open on.
/// </summary>
public class UIOverlayCanvas : MonoBehaviour
{
	public static UIOverlayCanvas instance;

	void Awake()
	{
		instance = this;
	}

	/// <summary>
	/// Creates a copy of the popup prefab under this canvas.
	/// </summary>
	public GameObject Popup(Object prefab)
	{
		GameObject popup = Instantiate(prefab) as GameObject;
		popup.transform.SetParent(transform, false);
		return popup;
	}
}
