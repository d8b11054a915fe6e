/*
 * Serves as the base popup. It darkens or blurs a full-screen overlay on Start, and Dismiss
 * reverses that before destroying the GameObject. Both methods use the BloxelCamera blur if one
 * exists, else the InfinityWallCamera blur, else a plain alpha fade, and they skip blur when
 * DeviceManager.isPoopDevice is set. isAnimating stays true from the start of each tween until its
 * completion callback, which raises OnInit or OnDismiss.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class UIPopupMenu : MonoBehaviour
{
	public static UIPopupMenu instance;
    
	[Tooltip("Reference populated programmatically")]
	public RawImage overlay;
	
    //-DISMISS DELEGATE-----------------------------------------------------*/
	public delegate void HandleDismiss ();
    public event HandleDismiss OnDismiss; 
    
    //-INIT DELEGATE----------------------------------------------_-------*/
	public delegate void HandleInit ();
    public event HandleInit OnInit; 
	public bool isAnimating;

    //-INITIALIZERS------------------------------------------------------*/
	public void Awake ()
	{
		// Only the first popup to wake becomes instance; later popups never replace it, and
		// nothing here clears it.
		if(instance == null) instance = this;
		if(overlay == null) overlay = GetComponent<RawImage>();
		// Starts fully transparent so the Start tween fades in from clear.
		overlay.color = new Color(0,0,0,0);
		
	}

	public void Start ()
	{
		isAnimating = true;
		Tweener bubble;
		if(BloxelCamera.instance != null && !DeviceManager.isPoopDevice)
		{
			bubble = BloxelCamera.instance.Blur(overlay);
		}
        else if(InfinityWallCamera.instance != null && !DeviceManager.isPoopDevice)
        {
            bubble = InfinityWallCamera.instance.Blur(overlay);
        }
		else
		{
			bubble = overlay.DOColor(new Color(0,0,0,0.7f),UIAnimationManager.speedFast);
		}
		bubble.OnComplete(
		delegate()
		{
			SoundManager.instance.PlaySound(SoundManager.instance.menuPopup);
            if(OnInit != null)   
                OnInit();
			isAnimating = false;
		});
	}
	
	public virtual void Dismiss()
	{	
		isAnimating = true;
		Tweener bubble;
		if(BloxelCamera.instance != null && !DeviceManager.isPoopDevice)
		{
			bubble = BloxelCamera.instance.DeBlur(overlay);
		}
        else if(InfinityWallCamera.instance != null && !DeviceManager.isPoopDevice)
        {
            bubble = InfinityWallCamera.instance.DeBlur(overlay);
        }
		else
		{
			bubble = overlay.DOColor(new Color(0,0,0,0),UIAnimationManager.speedFast);
		}
		
		bubble.OnComplete(
		delegate()
		{
			if(OnDismiss != null)	
				OnDismiss();
			isAnimating = false;
			
			Destroy(gameObject);
		});
	}

}
