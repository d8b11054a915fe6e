/*
 * Hides the title instantly in ResetUI, with zero scale, zero rotation and transparent text. Init
 * reveals it in steps: scale up, fade in the optional eyebrow, fade in the primary text, then
 * optionally tilt two degrees.
 */
using TMPro;
using UnityEngine;
using DG.Tweening;

public class UIMenuTitle : MonoBehaviour
{
    [Tooltip("Not required")]
	public TextMeshProUGUI uiTextEyebrow;
	public TextMeshProUGUI uiTextPrimary;
	public Sequence initSequence;
	public bool shouldRotate;
	public void ResetUI()
	{
		transform.localScale = Vector3.zero;
		// Zero-duration tweens apply the reset immediately.
		transform.DORotate(Vector3.zero,0);
		if(uiTextEyebrow != null) uiTextEyebrow.DOFade(0,0);
		uiTextPrimary.DOFade(0,0);
	}
	
	public void Init()
	{
		initSequence = DOTween.Sequence();
		initSequence.Append( transform.DOScale(1,UIAnimationManager.speedMedium).SetEase(Ease.OutExpo) );
		if(uiTextEyebrow != null) initSequence.Append( uiTextEyebrow.DOFade(1,UIAnimationManager.speedMedium) );
		initSequence.Append( uiTextPrimary.DOFade(1,UIAnimationManager.speedMedium) );
		if(shouldRotate) initSequence.Append( transform.DORotate(new Vector3(0,0,2),UIAnimationManager.speedFast).SetEase(Ease.InOutElastic) );
		initSequence.Play();
	}
}
