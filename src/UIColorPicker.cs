/*
 * Feeds an EnhancedScroller one cell per PaletteColor value and forwards a cell's click as
 * OnColorSelect.
 */
using UnityEngine;
using EnhancedUI.EnhancedScroller;
using System.Collections.Generic;
using System.Linq;

public class UIColorPicker : UIScrollTipController, IEnhancedScrollerDelegate
{
	[Header ("Prefabs")]
	public EnhancedScrollerCellView scrollElementPrefab;
    private UIPopupGemUnlock _popup;

	public delegate void HandleColorSelect(UIColorScrollElement _element);
	public event HandleColorSelect OnColorSelect;

	[Header ("Data")]
	public List<PaletteColor> data = new List<PaletteColor>(64);

	void Awake ()
	{
		base.Awake ();
	}

	public int GetNumberOfCells (EnhancedScroller scroller)
	{
		return data.Count;
	}

	public float GetCellViewSize (EnhancedScroller scroller, int dataIndex)
	{
		return 148;
	}

	/// <summary>
	/// Cells are recycled, so the handler is removed before it is added. This keeps a reused cell
	/// from firing OnColorSelect more than once per click.
	/// </summary>
	public EnhancedScrollerCellView GetCellView (EnhancedScroller scroller, int dataIndex, int cellIndex)
	{
		UIColorScrollElement scrollElement = scroller.GetCellView (scrollElementPrefab) as UIColorScrollElement;

		scrollElement.controller = this;

		scrollElement.Init (data [dataIndex]);

		scrollElement.OnClick -= HandleOnClick;
		scrollElement.OnClick += HandleOnClick;

		return scrollElement;
	}

	void HandleOnClick(UIColorScrollElement element)
	{
		if (OnColorSelect != null)
		{
			OnColorSelect (element);
		}
	}

	public override void Init ()
	{
		enhancedScroller.Delegate = this;

		// Enum.GetValues orders the values by their binary value, and the result replaces the
		// preallocated list.
		PaletteColor[] paletteColors = System.Enum.GetValues (typeof(PaletteColor)) as PaletteColor[];
		data = paletteColors.ToList ();
	}

	public void ScrollToPaletteColor(PaletteColor _paletteColor)
	{
		EnhancedScroller.CellViewPositionEnum position = EnhancedScroller.CellViewPositionEnum.Before;
		// The color's numeric value indexes data, and the entry found is cast back to a data
		// index. This lands on that color only when the enum values run 0, 1, 2 and so on without
		// gaps.
		enhancedScroller.ScrollPosition = enhancedScroller.GetScrollPositionForDataIndex ((int)data [(int)_paletteColor], position);
	}

}
