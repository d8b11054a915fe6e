// Stand-in for the EnhancedScroller add-on (EnhancedUI.EnhancedScroller): a scroller that asks its
// delegate for the cells and lays out one cell view per cell, recycling views between reloads.
// Nothing is drawn; the views sit under the scroller in data order.
using System.Collections.Generic;
using UnityEngine;

namespace EnhancedUI.EnhancedScroller
{
	public interface IEnhancedScrollerDelegate
	{
		int GetNumberOfCells(EnhancedScroller scroller);
		float GetCellViewSize(EnhancedScroller scroller, int dataIndex);
		EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex);
	}

	public class EnhancedScrollerCellView : MonoBehaviour
	{
		public int dataIndex;

		// The prefab this view was made from, so a recycled view is handed back only for its own prefab.
		internal EnhancedScrollerCellView prefab;
	}

	public class EnhancedScroller : MonoBehaviour
	{
		public enum CellViewPositionEnum { Before }

		IEnhancedScrollerDelegate _delegate;
		bool _reloadData;
		readonly List<float> _cellSizes = new List<float>();
		readonly List<EnhancedScrollerCellView> _activeCellViews = new List<EnhancedScrollerCellView>();
		readonly List<EnhancedScrollerCellView> _recycledCellViews = new List<EnhancedScrollerCellView>();

		// Setting the delegate asks for a reload, done in the scroller's next Update.
		public IEnhancedScrollerDelegate Delegate
		{
			get { return _delegate; }
			set { _delegate = value; _reloadData = true; }
		}

		public float ScrollPosition { get; set; }

		// The cell views in use, in cell order.
		public IReadOnlyList<EnhancedScrollerCellView> ActiveCellViews => _activeCellViews;

		void Update()
		{
			if (_reloadData)
			{
				_reloadData = false;
				ReloadData();
			}
		}

		void ReloadData()
		{
			foreach (EnhancedScrollerCellView view in _activeCellViews)
			{
				view.gameObject.SetActive(false);
				_recycledCellViews.Add(view);
			}
			_activeCellViews.Clear();
			_cellSizes.Clear();

			int count = _delegate.GetNumberOfCells(this);
			for (int i = 0; i < count; i++) _cellSizes.Add(_delegate.GetCellViewSize(this, i));
			for (int i = 0; i < count; i++)
			{
				EnhancedScrollerCellView view = _delegate.GetCellView(this, i, i);
				view.dataIndex = i;
				view.transform.SetAsLastSibling();
				_activeCellViews.Add(view);
			}
		}

		// A recycled view of this prefab if there is one, else a new copy of the prefab under the scroller.
		public EnhancedScrollerCellView GetCellView(EnhancedScrollerCellView cellPrefab)
		{
			EnhancedScrollerCellView view = _recycledCellViews.Find(v => v.prefab == cellPrefab);
			if (view != null)
			{
				_recycledCellViews.Remove(view);
				view.gameObject.SetActive(true);
				return view;
			}
			view = Instantiate(cellPrefab);
			view.prefab = cellPrefab;
			view.transform.SetParent(transform, false);
			view.gameObject.SetActive(true);
			return view;
		}

		// The scroll offset of a cell's leading edge: the sizes of the cells before it.
		public float GetScrollPositionForDataIndex(int dataIndex, CellViewPositionEnum insertPosition)
		{
			float position = 0;
			for (int i = 0; i < dataIndex; i++) position += _cellSizes[i];
			return position;
		}
	}
}
