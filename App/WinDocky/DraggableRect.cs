/*
 * Lets a pointer drag a RectTransform around inside a bounding rect. A press records the panel's
 * starting local position and the pointer's position in the bounds' space. Each drag then places
 * the panel at that start plus the pointer offset, can rewrite its anchors to match, and can clamp
 * it within the bounds. Drags are wrapped in the layout manager's before and after change calls
 * unless something subscribes to OnDragApplied, which then replaces them.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace WinDocky
{
    public class DraggableRect : MonoBehaviour, IPointerDownHandler, IDragHandler, ICustomCursorZone
    {
        [field: SerializeField] public RectTransform Move { get; protected set; }
		[field: SerializeField] public RectTransform Bounds { get; private set; }
		[field: SerializeField] public bool ClampWithinBounds { get; private set; }
		[field: SerializeField] public bool NormalizeAnchors { get; private set; } = true;
		public event Action OnDragApplied;

        private Vector2 _originalLocalPointerPosition;
        private Vector2 _originalPanelLocalPosition;

        public virtual void OnPointerDown(PointerEventData pointer)
        {
            if (!enabled)
            {
                // A NaN start position marks the gesture as ignored, and OnDrag checks only this,
                // so enabling the component mid-drag does not start moving the panel.
                _originalPanelLocalPosition = new Vector2(float.NaN, float.NaN);
                return;
            }

			if (Bounds == null)
			{
				// The bounds default to the root canvas rect, found on the first press and kept
				// afterwards.
				Bounds = FindBounds();
			}

			if (Move == null || Bounds == null)
            {
                return;
            }

            _originalPanelLocalPosition = Move.localPosition;
            TryGetLocalPosition(pointer, out _originalLocalPointerPosition);
        }

		private RectTransform FindBounds()
		{
			var canvas = GetComponentInParent<Canvas>();
			if (canvas == null)
			{
				return null;
			}
			return canvas.rootCanvas.transform as RectTransform;
		}

		public virtual void OnDrag(PointerEventData pointer)
        {
            if (Move == null || Bounds == null || float.IsNaN(_originalPanelLocalPosition.x))
            {
                return;
            }

			// When OnDragApplied has a subscriber, the layout-change notifications are skipped and
			// that event is raised after the move instead.
			if (OnDragApplied == null)
			{
				LayoutManager.BeforeLayoutChanged();
			}

            if (TryGetLocalPosition(pointer, out var localPointerPosition))
            {
                // The offset is measured in Bounds space but added to Move's local position, so
                // the panel follows the pointer exactly only when Move's parent and Bounds share
                // the same scale.
                Vector2 offsetToOriginal = localPointerPosition - _originalLocalPointerPosition;
                Move.localPosition = _originalPanelLocalPosition + offsetToOriginal;

				if (NormalizeAnchors)
				{
					var moveRect = Move.GetWorldRect();
					var boundsRect = ((RectTransform)Move.parent).GetWorldRect();
					// Converts the moved world rect into coordinates relative to the parent's
					// world rect and applies them as anchors.
					moveRect = moveRect.InverseLerp(boundsRect);
					Move.SetAnchorRect(moveRect);
				}
			}

			if (ClampWithinBounds)
			{
                ClampToWindow();
			}

			if (OnDragApplied == null)
			{
				LayoutManager.AfterLayoutChanged();
			}
			else
			{
				OnDragApplied();
			}
        }

        private bool TryGetLocalPosition(PointerEventData pointer, out Vector2 localPosition)
        {
            return RectTransformUtility.ScreenPointToLocalPointInRectangle(Bounds, pointer.position, pointer.pressEventCamera, out localPosition);
        }

		private void ClampToWindow()
		{
            Vector3 dockablePosition = Move.localPosition;

            Rect canvasRect = Bounds.rect;
            Rect dockableRect = Move.rect;

            // Move's rect is relative to its pivot, so subtracting its min and max from the
            // bounds' min and max gives the allowed pivot range. For example, bounds x from -500
            // to 500 and a panel rect x from -50 to 50 allow x positions from -450 to 450.
            Vector2 dockableMinLocal = canvasRect.min - dockableRect.min;
            Vector2 dockableMaxLocal = canvasRect.max - dockableRect.max;

            dockablePosition.x = Mathf.Clamp(dockablePosition.x, dockableMinLocal.x, dockableMaxLocal.x);
            dockablePosition.y = Mathf.Clamp(dockablePosition.y, dockableMinLocal.y, dockableMaxLocal.y);

            Move.localPosition = dockablePosition;
		}

        public CursorData GetCursor(Vector2 screenPosition, CursorSet cursors)
        {
            if (!enabled)
            {
                return null;
            }

            return cursors.Move;
        }
    }
}
