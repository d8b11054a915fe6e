/*
 * Moves one of the controller's corner markers by one unit each time this display is clicked. The
 * click is turned into a point local to this rect and divided by the rect's size. The two
 * diagonals of the rect then split it into four triangles, and the triangle the point falls in
 * picks up, down, left or right. After the move, the controller's SortCorners is called.
 */
using UnityEngine.EventSystems;

namespace DiscoData
{
    using UnityEngine;

    public class CornerZoomDisplay : MonoBehaviour, IPointerClickHandler
    {
        private RectTransform _selfRect;
        private RectTransform _cornerRect;
        public int cornerIndex;

        private void Awake()
        {
            _selfRect = GetComponent<RectTransform>();
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            _cornerRect = ChoosyCornerController.Instance.corners[cornerIndex];
            var pointerPos = Vector2.zero;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(_selfRect, eventData.position, Camera.main, out pointerPos);
            pointerPos = new Vector2(pointerPos.x / _selfRect.sizeDelta.x, pointerPos.y / _selfRect.sizeDelta.y);
            
            var actionVector = Vector2.zero;

            // The diagonal tests assume the scaled point runs from 0 to 1 on each axis, which
            // holds when the pivot is at the lower-left. For example, (0.5, 0.9) lies above both
            // diagonals and gives up, while (0.1, 0.5) lies above y = x but below y = 1 - x and
            // gives left.
            if (pointerPos.y > pointerPos.x)
            {
                if (pointerPos.y > 1 - pointerPos.x)
                    actionVector = Vector2.up;
                else
                    actionVector = Vector2.left;
            }
            else
            {
                if (pointerPos.y > 1 - pointerPos.x)
                    actionVector = Vector2.right;
                else
                    actionVector = Vector2.down;
            }

            _cornerRect.anchoredPosition += actionVector;
            ChoosyCornerController.Instance.SortCorners();
        }
    }
}
