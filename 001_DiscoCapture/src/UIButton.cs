using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// A button that raises OnClick when the pointer clicks it.
/// </summary>
public class UIButton : MonoBehaviour, IPointerClickHandler
{
	public delegate void HandleClick();
	public event HandleClick OnClick;

	public void OnPointerClick(PointerEventData eventData)
	{
		if (OnClick != null)
		{
			OnClick();
		}
	}
}
