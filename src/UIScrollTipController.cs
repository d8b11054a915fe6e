using UnityEngine;
using EnhancedUI.EnhancedScroller;

/// <summary>
/// Base of the scroll pickers: holds the scroller that lists the picker's items; subclasses fill it
/// in Init.
/// </summary>
public abstract class UIScrollTipController : MonoBehaviour
{
	public EnhancedScroller enhancedScroller;

	public void Awake()
	{
		enhancedScroller = GetComponent<EnhancedScroller>();
	}

	public abstract void Init();
}
