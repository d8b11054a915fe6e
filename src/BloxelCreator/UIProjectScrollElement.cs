using UnityEngine;
using EnhancedUI.EnhancedScroller;

namespace BloxelCreator
{
	/// <summary>
	/// A project picker cell: shows its project's cover and raises OnClick with itself when clicked.
	/// </summary>
	[RequireComponent(typeof(UIInteractable))]
	public class UIProjectScrollElement : EnhancedScrollerCellView
	{
		public delegate void HandleOnClick(UIProjectScrollElement uiProjectScrollElement);
		public event HandleOnClick OnClick;

		public BloxelProject bloxelProject;

		public UIInteractable uiInteractable;
		public UIProjectCover uiProjectCover;

		// Recycled cells are enabled and disabled repeatedly, so each enable subscribes once.
		void OnEnable()
		{
			uiInteractable.OnClick += ElementClicked;
		}

		void OnDisable()
		{
			uiInteractable.OnClick -= ElementClicked;
		}

		void ElementClicked()
		{
			if (OnClick != null)
			{
				OnClick(this);
			}
		}

		public void Init(BloxelProject project)
		{
			bloxelProject = project;
			uiProjectCover.Init(project, new CoverStyle(BloxelBoard.baseUIBoardColor, 4, 2, 0, false));
		}
	}
}
