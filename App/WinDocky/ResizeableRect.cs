/*
 * An invisible UI graphic that lets the user resize the Resize RectTransform by dragging its edges
 * and corners. Raycast reports a hit only inside a band of InnerPadding along the edges, and
 * records the hovered handle for GetCursor. OnPointerDown fixes the dragged handle. OnDrag moves
 * the matching offsetMin or offsetMax components, clamped so the size stays within MinSize and
 * MaxSize, then turns the rect into anchors relative to Parent and notifies the layout through
 * LayoutManager or OnResize. Parent is captured in OnEnable from Resize's parent, so Resize must
 * be assigned by the time the component is enabled.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace WinDocky
{
    public class ResizeableRect : Graphic,
        IPointerDownHandler, IDragHandler, IPointerUpHandler, ICustomCursorZone
    {
        [field: Header("Resize Axis")]
        [field: SerializeField] public bool ResizeX { get; private set; } = true;
        [field: SerializeField] public bool ResizeY { get; private set; } = true;

        [field: Header("Resizable Panel")]
        [field: SerializeField] public RectTransform Resize { get; private set; }

        [field: Header("Sizes")]
        [field: SerializeField]
        public Vector2 MinSize { get; private set; } = new Vector2(50, 50);
        [field: SerializeField]
        public Vector2 MaxSize { get; private set; } = new Vector2(float.PositiveInfinity, float.PositiveInfinity);

        /// <summary>
        /// Width of the grab band, measured inward from each edge of Resize in its local units.
        /// </summary>
        [field: SerializeField]
        public float InnerPadding { get; private set; } = 5;

        /// <summary>
        /// Set in OnEnable to Resize's parent; Normalize measures the new anchors against this
        /// rect.
        /// </summary>
        public RectTransform Parent { get; private set; }

        /// <summary>
        /// Handle under the pointer at the latest Raycast, used only for cursor feedback.
        /// DraggingHandle is fixed at press time and is what OnDrag acts on.
        /// </summary>
        public Handle TargetHandle { get; private set; } = Handle.None;
        public Handle DraggingHandle { get; private set; } = Handle.None;

        /// <summary>
        /// When any handler is subscribed, OnDrag calls it instead of the LayoutManager
        /// before/after notifications. RefreshChildLayouts still runs either way.
        /// </summary>
        public event System.Action OnResize;

        protected override void OnEnable()
        {
            base.OnEnable();

            if (Resize != null)
            {
                Parent = Resize.parent as RectTransform;
            }
        }

        /// <summary>
        /// Reports a hit only near an edge or corner, so clicks in the panel's interior fall
        /// through to whatever lies beneath. As a side effect it updates TargetHandle for
        /// GetCursor.
        /// </summary>
        public override bool Raycast(Vector2 screenPosition, Camera camera)
        {
            RectTransformUtility.ScreenPointToLocalPointInRectangle(Resize, screenPosition, camera, out var localPosition);
            TargetHandle = GetTargetHandle(localPosition);
            return TargetHandle != Handle.None;
        }

        public void OnPointerDown(PointerEventData pointer)
        {
            if (Resize == null)
            {
                return;
            }

            // Marks the event as used and takes the handle from the press position. The drag
            // therefore keeps that handle even after the pointer leaves the edge band.
            pointer.Use();
            TryGetLocalPosition(pointer, out var localPosition);
            DraggingHandle = GetTargetHandle(localPosition);
        }

        public void OnPointerUp(PointerEventData pointer)
        {
            // With the handle cleared, any further OnDrag calls leave the offsets unchanged until
            // the next press.
            DraggingHandle = Handle.None;

            CursorData.Deactivate();
        }

        /// <summary>
        /// Tests the left band first, then the middle columns, then treats the rest as the right
        /// band; corners are checked before plain edges in the left and right bands. Example: local
        /// rect x 0..100, y 0..50, padding 5. The point (3, 48) has x &lt;= 5 and y &gt;= 45, so it
        /// gives TopLeft. The point (50, 25) matches no band and gives None.
        /// </summary>
        private Handle GetTargetHandle(Vector2 localTargetPosition)
        {
            var rect = Resize.rect;

            if (localTargetPosition.x <= rect.xMin + InnerPadding)
            {
                if (localTargetPosition.y <= rect.yMin + InnerPadding)
                {
                    return Handle.BottomLeft;
                }

                if (localTargetPosition.y >= rect.yMax - InnerPadding)
                {
                    return Handle.TopLeft;
                }

                return Handle.Left;
            }

            if (localTargetPosition.x <= rect.xMax - InnerPadding)
            {
                if (localTargetPosition.y <= rect.yMin + InnerPadding)
                {
                    return Handle.Bottom;
                }

                if (localTargetPosition.y >= rect.yMax - InnerPadding)
                {
                    return Handle.Top;
                }

                return Handle.None;
            }

            if (localTargetPosition.y <= rect.yMin + InnerPadding)
            {
                return Handle.BottomRight;
            }

            if (localTargetPosition.y >= rect.yMax - InnerPadding)
            {
                return Handle.TopRight;
            }

            return Handle.Right;
        }

        public void OnDrag(PointerEventData pointer)
        {
            if (Resize == null)
            {
                return;
            }

            pointer.Use();

            // Rect and offsets are read once before the switch, so both axes of a corner drag are
            // measured against the same starting rect.
            var rect = Resize.rect;
            TryGetLocalPosition(pointer, out var localPosition);

            var offsetMin = Resize.offsetMin;
            var offsetMax = Resize.offsetMax;

            // Top and right move offsetMax; bottom and left move offsetMin with inverted bounds.
            // Each corner makes one vertical and one horizontal call. With Handle.None no case
            // matches: the offsets are written back unchanged, but normalization and the layout
            // refresh still run.
            switch (DraggingHandle)
            {
                case Handle.Top:
                    ApplyResize(1, ref offsetMax, localPosition, rect.size, rect.yMax, false);
                    break;
                case Handle.Bottom:
                    ApplyResize(1, ref offsetMin, localPosition, rect.size, rect.yMin, true);
                    break;
                case Handle.Left:
                    ApplyResize(0, ref offsetMin, localPosition, rect.size, rect.xMin, true);
                    break;
                case Handle.Right:
                    ApplyResize(0, ref offsetMax, localPosition, rect.size, rect.xMax, false);
                    break;
                case Handle.TopLeft:
                    ApplyResize(1, ref offsetMax, localPosition, rect.size, rect.yMax, false);
                    ApplyResize(0, ref offsetMin, localPosition, rect.size, rect.xMin, true);
                    break;
                case Handle.TopRight:
                    ApplyResize(1, ref offsetMax, localPosition, rect.size, rect.yMax, false);
                    ApplyResize(0, ref offsetMax, localPosition, rect.size, rect.xMax, false);
                    break;
                case Handle.BottomLeft:
                    ApplyResize(1, ref offsetMin, localPosition, rect.size, rect.yMin, true);
                    ApplyResize(0, ref offsetMin, localPosition, rect.size, rect.xMin, true);
                    break;
                case Handle.BottomRight:
                    ApplyResize(1, ref offsetMin, localPosition, rect.size, rect.yMin, true);
                    ApplyResize(0, ref offsetMax, localPosition, rect.size, rect.xMax, false);
                    break;
            }

            // The before/after LayoutManager calls bracket the whole offset write, normalize and
            // refresh sequence, and only run when OnResize has no subscriber.
            if (OnResize == null)
                LayoutManager.BeforeLayoutChanged();

            Resize.offsetMin = offsetMin;
            Resize.offsetMax = offsetMax;
            // Turns the new offsets into parent-relative anchors with zero offsets. This keeps the
            // panel proportional if the parent resizes, and it resets the offsets that ApplyResize
            // reads as a size change on the next drag.
            Normalize(Resize, Parent);
            LayoutManager.RefreshChildLayouts(Resize);

            if (OnResize == null)
                LayoutManager.AfterLayoutChanged();
            else
                OnResize();
        }

        /// <summary>
        /// Moves the chosen edge onto the pointer by adding the pointer's distance from that edge
        /// to the offset. The clamp treats the offset as the change in size, which matches the zero
        /// offsets Normalize leaves after each drag step. Example for the right edge: width 200,
        /// MinSize 50, edge at x 100, pointer at x -80. The offset becomes -180, the lower bound is
        /// 50 - 200 = -150, so it clamps to -150 and the width becomes 50.
        /// </summary>
        private void ApplyResize(int axis, ref Vector2 modifyOffset, Vector2 localPointerPosition, Vector2 size, float rectEdge, bool invertBounds)
        {
            float newOffset = modifyOffset[axis];
            newOffset += localPointerPosition[axis] - rectEdge;

            var rectSize = size[axis];
            float minClamp = MinSize[axis] - rectSize;
            float maxClamp = MaxSize[axis] - rectSize;

            float min = minClamp;
            float max = maxClamp;
            // For the min edges, a smaller offset means a larger size, so the bounds are negated
            // and swapped. Example: width 200, MinSize 50 gives a maximum of 150. Dragging the
            // left edge 180 to the right is therefore held at 150.
            if (invertBounds)
            {
                min = -max;
                max = -minClamp;
            }

            newOffset = Mathf.Clamp(newOffset, min, max);

            modifyOffset[axis] = newOffset;
        }

        private bool TryGetLocalPosition(PointerEventData pointer, out Vector2 localPosition)
        {
            return RectTransformUtility.ScreenPointToLocalPointInRectangle(Resize, pointer.position, pointer.pressEventCamera, out localPosition);
        }

        /// <summary>
        /// Expresses the current world rect as fractions of the parent's world rect, then zeroes
        /// the offsets so the panel keeps its on-screen position. Example: the parent spans x
        /// 0..400 and the child starts at x 100, so anchorMin.x becomes 0.25. Mathf.InverseLerp
        /// clamps to 0..1, so any part beyond the parent is pinned to the parent's edge.
        /// </summary>
        private static void Normalize(RectTransform transform, RectTransform parent)
        {
            var worldRect = transform.GetWorldRect();
            var parentWorldRect = parent.GetWorldRect();
            var parentMin = parentWorldRect.min;
            var parentMax = parentWorldRect.max;

            var minAnchor = worldRect.min;
            minAnchor.x = Mathf.InverseLerp(parentMin.x, parentMax.x, minAnchor.x);
            minAnchor.y = Mathf.InverseLerp(parentMin.y, parentMax.y, minAnchor.y);
            transform.anchorMin = minAnchor;
            transform.offsetMin = default;

            var maxAnchor = worldRect.max;
            maxAnchor.x = Mathf.InverseLerp(parentMin.x, parentMax.x, maxAnchor.x);
            maxAnchor.y = Mathf.InverseLerp(parentMin.y, parentMax.y, maxAnchor.y);
            transform.anchorMax = maxAnchor;
            transform.offsetMax = default;
        }

        /// <summary>
        /// Emits no geometry, so the component draws nothing while its Raycast override still
        /// decides hits.
        /// </summary>
        protected override void OnPopulateMesh(VertexHelper vertexHelper)
        {
            vertexHelper.Clear();
        }

        public enum Handle
        {
            None,
            Top,
            Bottom,
            Left,
            Right,
            TopLeft,
            TopRight,
            BottomLeft,
            BottomRight
        }

        /// <summary>
        /// Reads TargetHandle from the last Raycast rather than using screenPosition. Opposite
        /// edges share an axis cursor, and TopRight/BottomLeft share one diagonal; no handle gives
        /// null.
        /// </summary>
        public CursorData GetCursor(Vector2 screenPosition, CursorSet cursors)
        {
            switch (TargetHandle)
            {
                case Handle.Top:
                case Handle.Bottom:
                    return cursors.ResizeVertical;
                case Handle.Left:
                case Handle.Right:
                    return cursors.ResizeHorizontal;
                case Handle.TopRight:
                case Handle.BottomLeft:
                    return cursors.ResizeDiagonalUpRight;
                case Handle.TopLeft:
                case Handle.BottomRight:
                    return cursors.ResizeDiagonalUpLeft;
            }

            return null;
        }
    }
}
