// Stand-in for Unity's UI package: Slider and Scrollbar (values kept in range; drags move them by the pointer's
// travel over the rect).
using System;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    /// <summary>
    /// Imitates Unity's Slider and Scrollbar. Each keeps its value in range and fires
    /// onValueChanged only when the value changes, and not when it is set through
    /// SetValueWithoutNotify. A drag moves the value by the pointer's travel divided by the rect's
    /// length. Neither stub moves its fill or handle rects.
    /// </summary>
    public class Slider : Selectable, IDragHandler, IInitializePotentialDragHandler, ICanvasElement, IPlaceholderParts
    {
        public void MakePlaceholderParts() { m_FillRect = Placeholders.Part<Image>(Placeholders.Part<RectTransform>(transform, "Fill Area"), "Fill").rectTransform; m_HandleRect = Placeholders.Part<Image>(Placeholders.Part<RectTransform>(transform, "Handle Slide Area"), "Handle").rectTransform; targetGraphic = m_HandleRect.GetComponent<Graphic>(); }
        public enum Direction { LeftToRight, RightToLeft, BottomToTop, TopToBottom }
        [Serializable] public class SliderEvent : UnityEvent<float> { }

        [SerializeField] RectTransform m_FillRect, m_HandleRect;
        [SerializeField] Direction m_Direction = Direction.LeftToRight;
        [SerializeField] float m_MinValue, m_MaxValue = 1f;
        [SerializeField] bool m_WholeNumbers;
        [SerializeField] protected float m_Value;
        [SerializeField] SliderEvent m_OnValueChanged = new SliderEvent();

        public RectTransform fillRect { get => m_FillRect; set => m_FillRect = value; }
        public RectTransform handleRect { get => m_HandleRect; set => m_HandleRect = value; }
        public Direction direction { get => m_Direction; set => m_Direction = value; }
        public float minValue { get => m_MinValue; set { m_MinValue = value; Set(m_Value); } }
        public float maxValue { get => m_MaxValue; set { m_MaxValue = value; Set(m_Value); } }
        public bool wholeNumbers { get => m_WholeNumbers; set { m_WholeNumbers = value; Set(m_Value); } }
        public SliderEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        public virtual float value { get => m_WholeNumbers ? Mathf.Round(m_Value) : m_Value; set => Set(value); }
        public float normalizedValue
        {
            get => Mathf.Approximately(minValue, maxValue) ? 0 : Mathf.InverseLerp(minValue, maxValue, value);
            set => this.value = Mathf.Lerp(minValue, maxValue, value);
        }
        public virtual void SetValueWithoutNotify(float input) => Set(input, false);
        float ClampValue(float input) { float v = Mathf.Clamp(input, minValue, maxValue); return wholeNumbers ? Mathf.Round(v) : v; }
        protected virtual void Set(float input, bool sendCallback = true)
        {
            float v = ClampValue(input);
            if (m_Value == v) return;
            m_Value = v;
            if (sendCallback) m_OnValueChanged.Invoke(v);
        }
        bool Horizontal => m_Direction == Direction.LeftToRight || m_Direction == Direction.RightToLeft;
        bool Reverse => m_Direction == Direction.RightToLeft || m_Direction == Direction.TopToBottom;
        /// <summary>
        /// Unity sets the value from where the pointer lies in the rect, and a press outside the
        /// handle jumps the value there. This stub only adds the drag's travel, and a press does
        /// not move the value.
        /// </summary>
        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!IsActive() || !IsInteractable() || eventData.button != PointerEventData.InputButton.Left) return;
            var r = (transform as RectTransform).rect;
            float size = Horizontal ? r.width : r.height; if (size <= 0) return;
            float d = (Horizontal ? eventData.delta.x : eventData.delta.y) / size;
            normalizedValue = Mathf.Clamp01(normalizedValue + (Reverse ? -d : d));
        }
        public override void OnPointerDown(PointerEventData eventData) => base.OnPointerDown(eventData);
        public virtual void OnInitializePotentialDrag(PointerEventData eventData) => eventData.useDragThreshold = false;
        public virtual void Rebuild(CanvasUpdate executing) { }
        public virtual void LayoutComplete() { }
        public virtual void GraphicUpdateComplete() { }
        /// <summary>
        /// includeRectLayouts is ignored here; when it is true, Unity also flips the rect layouts.
        /// </summary>
        public void SetDirection(Direction direction, bool includeRectLayouts) => m_Direction = direction;
    }

    public class Scrollbar : Selectable, IBeginDragHandler, IDragHandler, IInitializePotentialDragHandler, ICanvasElement, IPlaceholderParts
    {
        public void MakePlaceholderParts() { m_HandleRect = Placeholders.Part<Image>(Placeholders.Part<RectTransform>(transform, "Sliding Area"), "Handle").rectTransform; targetGraphic = m_HandleRect.GetComponent<Graphic>(); }
        public enum Direction { LeftToRight, RightToLeft, BottomToTop, TopToBottom }
        [Serializable] public class ScrollEvent : UnityEvent<float> { }

        [SerializeField] RectTransform m_HandleRect;
        [SerializeField] Direction m_Direction = Direction.LeftToRight;
        [SerializeField] float m_Value, m_Size = 0.2f;
        [SerializeField] int m_NumberOfSteps;
        [SerializeField] ScrollEvent m_OnValueChanged = new ScrollEvent();

        public RectTransform handleRect { get => m_HandleRect; set => m_HandleRect = value; }
        public Direction direction { get => m_Direction; set => m_Direction = value; }
        public float value
        {
            get { float v = m_Value; if (m_NumberOfSteps > 1) v = Mathf.Round(v * (m_NumberOfSteps - 1)) / (m_NumberOfSteps - 1); return v; }
            set => Set(value);
        }
        public float size { get => m_Size; set => m_Size = Mathf.Clamp01(value); }
        public int numberOfSteps { get => m_NumberOfSteps; set { m_NumberOfSteps = value; Set(m_Value); } }
        public ScrollEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        public virtual void SetValueWithoutNotify(float input) => Set(input, false);
        void Set(float input, bool sendCallback = true)
        {
            float cur = m_Value;
            m_Value = Mathf.Clamp01(input);
            if (cur == value) return;
            if (sendCallback) m_OnValueChanged.Invoke(value);
        }
        bool Horizontal => m_Direction == Direction.LeftToRight || m_Direction == Direction.RightToLeft;
        public virtual void OnBeginDrag(PointerEventData eventData) { }
        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!IsActive() || !IsInteractable() || eventData.button != PointerEventData.InputButton.Left) return;
            var r = (transform as RectTransform).rect;
            float track = (Horizontal ? r.width : r.height) * (1f - size); if (track <= 0) return;
            float d = (Horizontal ? eventData.delta.x : eventData.delta.y) / track;
            if (m_Direction == Direction.RightToLeft || m_Direction == Direction.TopToBottom) d = -d;
            value = Mathf.Clamp01(value + d);
        }
        public virtual void OnInitializePotentialDrag(PointerEventData eventData) => eventData.useDragThreshold = false;
        public virtual void Rebuild(CanvasUpdate executing) { }
        public virtual void LayoutComplete() { }
        public virtual void GraphicUpdateComplete() { }
        public void SetDirection(Direction direction, bool includeRectLayouts) => m_Direction = direction;
    }
}
