using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The camera whose blurred view backs popups: Blur shows its view in the overlay, fading it in;
/// DeBlur fades it out.
/// </summary>
public class BloxelCamera : MonoBehaviour
{
	public static BloxelCamera instance;

	public RenderTexture blurTexture;

	void Awake()
	{
		instance = this;
	}

	public Tweener Blur(RawImage overlay)
	{
		overlay.texture = blurTexture;
		return overlay.DOColor(Color.white, UIAnimationManager.speedFast);
	}

	public Tweener DeBlur(RawImage overlay)
	{
		return overlay.DOColor(new Color(1, 1, 1, 0), UIAnimationManager.speedFast);
	}
}
