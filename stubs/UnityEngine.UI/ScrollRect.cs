// Stand-in for Unity's UI package: ScrollRect (the content moves with drags, scrolls and normalized positions
// worked out from the content's and viewport's rects).
using System;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    /// <summary>
    /// Moves a content rect inside a viewport, or this object's own rect when no viewport is set,
    /// in response to drags, scroll-wheel input and normalized positions. Each move is clamped so
    /// the content covers the view, and each change goes to the scrollbars and to onValueChanged.
    /// Normalized positions come from the content's corners mapped into the view's space, so they
    /// are current on every read. Unlike Unity, this stub has no inertia or elastic overshoot:
    /// Elastic clamps like Clamped, a drag never sets velocity, and scrollbars are never resized or
    /// hidden.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour, IInitializePotentialDragHandler, IBeginDragHandler, IEndDragHandler, IDragHandler, IScrollHandler, ICanvasElement, ILayoutElement, ILayoutGroup, IPlaceholderParts
    {
        public void MakePlaceholderParts() { m_Viewport = Placeholders.Part<RectTransform>(transform, "Viewport"); m_Viewport.anchorMin = Vector2.zero; m_Viewport.anchorMax = Vector2.one; m_Viewport.sizeDelta = Vector2.zero; m_Content = Placeholders.Part<RectTransform>(m_Viewport, "Content"); m_Content.anchorMin = new Vector2(0, 1); m_Content.anchorMax = Vector2.one; m_Content.pivot = new Vector2(0, 1); m_Content.sizeDelta = new Vector2(0, 300); }
        public enum MovementType { Unrestricted, Elastic, Clamped }
        public enum ScrollbarVisibility { Permanent, AutoHide, AutoHideAndExpandViewport }
        [Serializable] public class ScrollRectEvent : UnityEvent<Vector2> { }

        [SerializeField] RectTransform m_Content, m_Viewport;
        [SerializeField] bool m_Horizontal = true, m_Vertical = true;
        [SerializeField] MovementType m_MovementType = MovementType.Elastic;
        [SerializeField] float m_Elasticity = 0.1f;
        [SerializeField] bool m_Inertia = true;
        [SerializeField] float m_DecelerationRate = 0.135f, m_ScrollSensitivity = 1f;
        [SerializeField] Scrollbar m_HorizontalScrollbar, m_VerticalScrollbar;
        [SerializeField] ScrollbarVisibility m_HorizontalScrollbarVisibility, m_VerticalScrollbarVisibility;
        [SerializeField] float m_HorizontalScrollbarSpacing, m_VerticalScrollbarSpacing;
        [SerializeField] ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();
        protected Vector2 m_ContentStartPosition;
        Vector2 m_Velocity;
        bool m_Dragging;

        public RectTransform content { get => m_Content; set => m_Content = value; }
        public RectTransform viewport { get => m_Viewport; set => m_Viewport = value; }
        protected RectTransform viewRect => m_Viewport != null ? m_Viewport : (RectTransform)transform;
        public bool horizontal { get => m_Horizontal; set => m_Horizontal = value; }
        public bool vertical { get => m_Vertical; set => m_Vertical = value; }
        public MovementType movementType { get => m_MovementType; set => m_MovementType = value; }
        public float elasticity { get => m_Elasticity; set => m_Elasticity = value; }
        public bool inertia { get => m_Inertia; set => m_Inertia = value; }
        public float decelerationRate { get => m_DecelerationRate; set => m_DecelerationRate = value; }
        public float scrollSensitivity { get => m_ScrollSensitivity; set => m_ScrollSensitivity = value; }
        /// <summary>
        /// This stub adds a listener only here and leaves the previous scrollbar's listener in
        /// place. Unity removes the old listener and also adds listeners for scrollbars assigned in
        /// the inspector when it is enabled, which this stub never does.
        /// </summary>
        public Scrollbar horizontalScrollbar { get => m_HorizontalScrollbar; set { m_HorizontalScrollbar = value; value?.onValueChanged.AddListener(SetHorizontalNormalizedPosition); } }
        public Scrollbar verticalScrollbar { get => m_VerticalScrollbar; set { m_VerticalScrollbar = value; value?.onValueChanged.AddListener(SetVerticalNormalizedPosition); } }
        public ScrollbarVisibility horizontalScrollbarVisibility { get => m_HorizontalScrollbarVisibility; set => m_HorizontalScrollbarVisibility = value; }
        public ScrollbarVisibility verticalScrollbarVisibility { get => m_VerticalScrollbarVisibility; set => m_VerticalScrollbarVisibility = value; }
        public float horizontalScrollbarSpacing { get => m_HorizontalScrollbarSpacing; set => m_HorizontalScrollbarSpacing = value; }
        public float verticalScrollbarSpacing { get => m_VerticalScrollbarSpacing; set => m_VerticalScrollbarSpacing = value; }
        public ScrollRectEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        public Vector2 velocity { get => m_Velocity; set => m_Velocity = value; }
        public void StopMovement() => m_Velocity = Vector2.zero;

        // content bounds in the viewport's space
        Bounds ContentBounds()
        {
            if (m_Content == null) return default;
            var corners = new Vector3[4]; m_Content.GetWorldCorners(corners);
            var toView = viewRect.worldToLocalMatrix;
            var b = new Bounds(toView.MultiplyPoint3x4(corners[0]), Vector3.zero);
            for (int i = 1; i < 4; i++) b.Encapsulate(toView.MultiplyPoint3x4(corners[i]));
            return b;
        }
        Bounds ViewBounds() { var r = viewRect.rect; return new Bounds(r.center, r.size); }

        public Vector2 normalizedPosition { get => new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition); set { SetNormalizedPosition(value.x, 0); SetNormalizedPosition(value.y, 1); } }
        public float horizontalNormalizedPosition { get => GetNormalizedPosition(0); set => SetNormalizedPosition(value, 0); }
        public float verticalNormalizedPosition { get => GetNormalizedPosition(1); set => SetNormalizedPosition(value, 1); }
        void SetHorizontalNormalizedPosition(float v) => SetNormalizedPosition(v, 0);
        void SetVerticalNormalizedPosition(float v) => SetNormalizedPosition(v, 1);
        float GetNormalizedPosition(int axis)
        {
            var cb = ContentBounds(); var vb = ViewBounds();
            if (cb.size[axis] <= vb.size[axis] || Mathf.Approximately(cb.size[axis], vb.size[axis])) return vb.min[axis] > cb.min[axis] ? 1f : 0f;
            return (vb.min[axis] - cb.min[axis]) / (cb.size[axis] - vb.size[axis]);
        }
        protected virtual void SetNormalizedPosition(float value, int axis)
        {
            if (m_Content == null) return;
            var cb = ContentBounds(); var vb = ViewBounds();
            float hidden = cb.size[axis] - vb.size[axis];
            float contentBoundsMinPosition = vb.min[axis] - value * hidden;
            float newLocal = m_Content.localPosition[axis] + contentBoundsMinPosition - cb.min[axis];
            var lp = m_Content.localPosition;
            if (Mathf.Abs(lp[axis] - newLocal) > 0.01f) { lp[axis] = newLocal; m_Content.localPosition = lp; m_Velocity[axis] = 0; Changed(); }
        }
        void Changed()
        {
            var np = normalizedPosition;
            if (m_HorizontalScrollbar != null) m_HorizontalScrollbar.SetValueWithoutNotify(np.x);
            if (m_VerticalScrollbar != null) m_VerticalScrollbar.SetValueWithoutNotify(np.y);
            m_OnValueChanged.Invoke(np);
        }
        protected virtual void SetContentAnchoredPosition(Vector2 position)
        {
            if (!m_Horizontal) position.x = m_Content.anchoredPosition.x;
            if (!m_Vertical) position.y = m_Content.anchoredPosition.y;
            if (m_MovementType == MovementType.Clamped || m_MovementType == MovementType.Elastic)
            {
                var cb = ContentBounds(); var vb = ViewBounds();
                var delta = position - m_Content.anchoredPosition;
                for (int a = 0; a < 2; a++)
                {
                    float min = vb.max[a] - cb.max[a], max = vb.min[a] - cb.min[a];
                    // content shorter than the view lies at its pivot's edge of the view
                    if (cb.size[a] < vb.size[a]) min = max = Mathf.LerpUnclamped(max, min, m_Content.pivot[a]);
                    delta[a] = Mathf.Clamp(delta[a], Mathf.Min(min, max), Mathf.Max(min, max));
                }
                position = m_Content.anchoredPosition + delta;
            }
            if (position != m_Content.anchoredPosition) { m_Content.anchoredPosition = position; Changed(); }
        }
        public virtual void OnScroll(PointerEventData data)
        {
            if (!IsActive() || m_Content == null) return;
            var delta = data.scrollDelta; delta.y *= -1;
            if (m_Vertical && !m_Horizontal) { if (Mathf.Abs(delta.x) > Mathf.Abs(delta.y)) delta.y = delta.x; delta.x = 0; }
            if (m_Horizontal && !m_Vertical) { if (Mathf.Abs(delta.y) > Mathf.Abs(delta.x)) delta.x = delta.y; delta.y = 0; }
            SetContentAnchoredPosition(m_Content.anchoredPosition + delta * m_ScrollSensitivity);
        }
        public virtual void OnInitializePotentialDrag(PointerEventData eventData) { if (eventData.button == PointerEventData.InputButton.Left) m_Velocity = Vector2.zero; }
        public virtual void OnBeginDrag(PointerEventData eventData) { if (eventData.button != PointerEventData.InputButton.Left || !IsActive() || m_Content == null) return; m_ContentStartPosition = m_Content.anchoredPosition; m_Dragging = true; }
        public virtual void OnEndDrag(PointerEventData eventData) { if (eventData.button == PointerEventData.InputButton.Left) m_Dragging = false; }
        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!m_Dragging || eventData.button != PointerEventData.InputButton.Left || !IsActive() || m_Content == null) return;
            // Adds the raw pointer delta. Unity instead maps the pointer into the viewport's local
            // space relative to where the drag started, so on a scaled canvas this stub moves the
            // content by a different amount.
            SetContentAnchoredPosition(m_Content.anchoredPosition + eventData.delta);
        }
        public virtual void Rebuild(CanvasUpdate executing) { }
        public virtual void LayoutComplete() { }
        public virtual void GraphicUpdateComplete() { }
        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }
        public virtual float minWidth => -1; public virtual float preferredWidth => -1; public virtual float flexibleWidth => -1;
        public virtual float minHeight => -1; public virtual float preferredHeight => -1; public virtual float flexibleHeight => -1;
        public virtual int layoutPriority => -1;
        public virtual void SetLayoutHorizontal() { }
        public virtual void SetLayoutVertical() { }
        protected void SetDirty() { }
        protected void SetDirtyCaching() { }
        /// <summary>Stand-in: the bounds are worked out each time they are read, so there is nothing to refresh.</summary>
        protected void UpdateBounds() { }
        /// <summary>Stand-in: content left outside its bounds (its size or the view's changed) is brought back at once.</summary>
        protected virtual void LateUpdate() { if (!m_Dragging && m_Content != null) SetContentAnchoredPosition(m_Content.anchoredPosition); }
    }
}
