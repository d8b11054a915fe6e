/*
 * Runs an animated panel inside a popup menu. ResetUI collapses the background, the dismiss button
 * and the title to zero scale. Init grows the background and then the button, and when both finish
 * it starts the title and raises OnInit. When isIndex is set, Start subscribes Init to the parent
 * popup's OnInit, so the panel animates in once the popup's overlay tween completes. Clicking
 * dismiss scales the panel to zero and then asks the popup to dismiss, unless OverrideDismiss was
 * called first.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class UIMenuPanel : MonoBehaviour
{
	[Header("Data")]
    public UIPopupMenu controller;
	
	[Header("UI")]
	public UIButton uiButtonDismiss;
	public UIMenuTitle uiMenuTitle;
	public Transform bgTransform;
	public Sequence  initSequence;
    
    //-INIT DELEGATE-----------------------------------------------------*/
	public delegate void HandleInit ();
    public event HandleInit OnInit;  
    
	[Header("State Tracking")]
	public bool isIndex;
	public bool initComplete;
	bool _overrideDismiss;
    
    //-INITIALIZERS------------------------------------------------------*/
    public void Awake ()
    {
        // Falls back to the nearest UIPopupMenu above this object. Start and Dismiss then use it
        // without null checks.
        if(controller == null)
        {
            controller = GetComponentInParent<UIPopupMenu>();
        }
    }
    
    public void Start ()
    {
        if(isIndex == true)
        {
            transform.localScale = Vector3.one;
			controller.OnInit += ControllerInitComplete;
        }
        
        uiButtonDismiss.OnClick += Dismiss;
    }

	public void OnDestroy()
	{
		if(isIndex == true)
		{
			controller.OnInit -= ControllerInitComplete;
		}
		
		uiButtonDismiss.OnClick -= Dismiss;
	}
	
	void ControllerInitComplete()
	{
		Init();
	}
	
	public void OverrideDismiss()
	{
		uiButtonDismiss.OnClick -= Dismiss;
		// Dismiss can still be called directly, so the flag turns that call into a no-op as well.
		_overrideDismiss = true;
	}

	public virtual void ResetUI()
	{
		uiMenuTitle.ResetUI();
		uiButtonDismiss.transform.localScale = Vector3.zero;
        bgTransform.localScale = Vector3.zero;
	}

	public virtual Sequence Init()
	{
		initSequence = DOTween.Sequence();
		initSequence.Append( bgTransform.DOScale(1,UIAnimationManager.speedMedium).SetEase(Ease.OutBounce) );
		initSequence.Append( uiButtonDismiss.transform.DOScale(1,UIAnimationManager.speedMedium).SetEase(Ease.OutBounce) );
		initSequence.Play().OnComplete
		(
			delegate()
			{
				uiMenuTitle.Init();
                if(OnInit != null)
                    OnInit();
			}
		);
		
		return initSequence;
	}
	
	public virtual Tweener Hide()
	{
		return transform.DOScale(0, UIAnimationManager.speedMedium).SetEase(Ease.InExpo );
	}
	
	public void FastHide()
	{
		transform.localScale = Vector3.zero;
	}
	
	public virtual Tweener Show()
	{
		return transform.DOScale(1, UIAnimationManager.speedMedium).SetEase(Ease.OutExpo );
	}
	
	public virtual void Dismiss()
	{
		if(_overrideDismiss)
		{
			return;
		}
		
		transform.DOScale(0, UIAnimationManager.speedMedium).SetEase(Ease.InExpo ).OnComplete(delegate(){
			if(isIndex == true)
			{
				// Unsubscribe before controller.Dismiss, because that call destroys the popup once
				// its fade ends.
				controller.OnInit -= ControllerInitComplete;
			}
			
			controller.Dismiss();
		});
	}
}
