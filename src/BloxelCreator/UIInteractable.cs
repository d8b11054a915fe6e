using UnityEngine;
using UnityEngine.EventSystems;

namespace BloxelCreator
{
	/// <summary>
	/// Turns pointer click, down and up on this object into the OnClick, OnDown and OnUp events.
	/// </summary>
	public class UIInteractable : MonoBehaviour, IPointerClickHandler, IPointerDownHandler, IPointerUpHandler
	{
		public delegate void HandleInteraction();
		public event HandleInteraction OnClick;
		public event HandleInteraction OnDown;
		public event HandleInteraction OnUp;

		public void OnPointerClick(PointerEventData eventData)
		{
			if (OnClick != null)
			{
				OnClick();
			}
		}

		public void OnPointerDown(PointerEventData eventData)
		{
			if (OnDown != null)
			{
				OnDown();
			}
		}

		public void OnPointerUp(PointerEventData eventData)
		{
			if (OnUp != null)
			{
				OnUp();
			}
		}
	}
}
