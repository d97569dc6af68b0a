/*
 * Lets the user drag a panel with the pointer while keeping it inside a boundary rectangle.
 * Pointer-down stores the panel's position and the pointer's point in the boundary's local space.
 * Each drag step moves the panel by the pointer's offset from that point and then clamps it to the
 * boundary. If either reference is missing, both handlers do nothing.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace VALVIDEX.UI
{
    public class DraggableModal : MonoBehaviour, IPointerDownHandler, IDragHandler
    {
        [SerializeField] private RectTransform _draggablePanel;
        [SerializeField] private RectTransform _draggableBoundary;
        private Vector2 _originalLocalPointerPosition;
        private Vector3 _originalPanelLocalPosition;

        public void OnPointerDown(PointerEventData data)
        {
            if (_draggablePanel == null || _draggableBoundary == null) return;
            _originalPanelLocalPosition = _draggablePanel.localPosition;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(_draggableBoundary, data.position, data.pressEventCamera, out _originalLocalPointerPosition);
        }

        public void OnDrag(PointerEventData data)
        {
            if (_draggablePanel == null || _draggableBoundary == null) return;

            // The pointer offset is measured in the boundary's space and added straight to the
            // panel's localPosition. If the conversion fails the position is left as it is, but
            // clamping still runs.
            if (RectTransformUtility.ScreenPointToLocalPointInRectangle(_draggableBoundary, data.position, data.pressEventCamera, out Vector2 localPointerPosition))
            {
                Vector2 offsetToOriginal = localPointerPosition - _originalLocalPointerPosition;
                _draggablePanel.localPosition = _originalPanelLocalPosition + (Vector3)offsetToOriginal;
            }

            ClampToWindow();
        }

        private void ClampToWindow()
        {
            var pos = _draggablePanel.localPosition;
            // Example: a boundary rect min of (-400,-300) and a panel rect min of (-100,-50) give
            // a lowest position of (-300,-250), where the two lower-left corners meet.
            var minPosition = _draggableBoundary.rect.min - _draggablePanel.rect.min;
            var maxPosition = _draggableBoundary.rect.max - _draggablePanel.rect.max;

            pos.x = Mathf.Clamp(_draggablePanel.localPosition.x, minPosition.x, maxPosition.x);
            pos.y = Mathf.Clamp(_draggablePanel.localPosition.y, minPosition.y, maxPosition.y);

            _draggablePanel.localPosition = pos;
        }
    }
}
