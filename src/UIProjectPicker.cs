/*
 * Base for project pickers. It serves projectData to an EnhancedScroller at a fixed 140-unit cell
 * size and turns a cell click into OnProjectSelect with that cell's project; subclasses fill
 * projectData in Init.
 */
using UnityEngine;
using EnhancedUI.EnhancedScroller;
using BloxelCreator;
using System.Collections.Generic;
using DG.Tweening;

public abstract class UIProjectPicker : UIScrollTipController,IEnhancedScrollerDelegate 
{
	[Header ("Data")]
	public ProjectType type;

	[Header ("Prefabs")]
	public EnhancedScrollerCellView scrollElementPrefab;

	public delegate void HandleProjectSelect(BloxelProject project);
	public event HandleProjectSelect OnProjectSelect;

    public List<BloxelProject> projectData = new List<BloxelProject>(64);

	public int GetNumberOfCells (EnhancedScroller scroller)
	{
		return projectData.Count;
	}

	public float GetCellViewSize (EnhancedScroller scroller, int dataIndex)
	{
		return 140;
	}

	public EnhancedScrollerCellView GetCellView (EnhancedScroller scroller, int dataIndex, int cellIndex)
	{
		UIProjectScrollElement scrollElement = scroller.GetCellView (scrollElementPrefab) as UIProjectScrollElement;

		scrollElement.Init (projectData [dataIndex]);

		// Removing the handler before adding it keeps a recycled cell subscribed once, so a click
		// raises OnProjectSelect a single time.
		scrollElement.OnClick -= HandleOnClick;
		scrollElement.OnClick += HandleOnClick;

		return scrollElement;
	}

	void HandleOnClick(UIProjectScrollElement element)
	{
		if(OnProjectSelect != null){
			OnProjectSelect(element.bloxelProject);
		}
	}
}
