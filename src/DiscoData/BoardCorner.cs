/*
 * A draggable UI handle for one board corner. Each drag event converts the pointer's current and
 * previous screen positions into the local space of ChoosyCornerController.Instance.displayImage
 * and moves the handle by the difference. It then asks the controller to re-sort the corners
 * during and after the drag. ChoosyCornerController.Instance must be set before any drag starts.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using DiscoCapture;
using UnityEngine.UI;

namespace DiscoData
{
    public class BoardCorner : MonoBehaviour, 
        IBeginDragHandler, 
        IDragHandler, 
        IEndDragHandler
    {
        private RectTransform _cornerRectTransform;
        private bool _isDragging;

        private void Awake()
        {
            _cornerRectTransform = GetComponent<RectTransform>();
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            _isDragging = true;
            
            AdjustCornerPosition(eventData);
        }

        public void OnDrag(PointerEventData eventData)
        {
            AdjustCornerPosition(eventData);

            // Sorting on every drag event keeps the corner order up to date while the handle
            // moves.
            ChoosyCornerController.Instance.SortCorners();
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            _isDragging = false;

            ChoosyCornerController.Instance.SortCorners();
        }

        private void AdjustCornerPosition(PointerEventData eventData)
        {
            Vector2 localPointOnCanvas = Vector2.zero;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(ChoosyCornerController.Instance.displayImage.rectTransform,
																	eventData.position, Camera.main, out localPointOnCanvas);

			Vector2 localPointWithOffset = Vector2.zero;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(ChoosyCornerController.Instance.displayImage.rectTransform,
																	eventData.position - eventData.delta, Camera.main, out localPointWithOffset);

			// The difference in local units follows the pointer at any display scale. For example,
			// if the image is shown at 2x, a 10-pixel screen move becomes 5 local units.
			Vector2 localPixelOffsetPosition = localPointOnCanvas - localPointWithOffset;
            
			_cornerRectTransform.anchoredPosition += localPixelOffsetPosition;
        }
    }
}
