using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A camera whose blurred view backs popups: Blur shows its view in the overlay, fading it in;
/// DeBlur fades it out. Each kind keeps its own instance.
/// </summary>
public abstract class BlurCamera : MonoBehaviour
{
	public RenderTexture blurTexture;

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
