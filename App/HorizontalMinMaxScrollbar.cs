/*
 * Holds a visible window, a min..max range inside 0..1. It mirrors that window onto a Unity
 * scrollbar's size and value and onto the horizontal anchors of ContentToResize, stretching the
 * content until the window fills the view. Scrollbar moves, handle drags, LerpTowards zooms,
 * Scroll, FocusTarget and SetSizeAndValue all end in SetTargetBounds, which clamps the range. The
 * range is then applied at once, or LateUpdate eases toward it when smoothing is both on and
 * requested. SetBounds writes the anchors and scrollbar first and publishes NormalizedBounds last.
 */
using System;
using Lorsania.Unity;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Zenject;

public class HorizontalMinMaxScrollbar : MonoBehaviour, IHorizontalMinMaxScrollbar
{
    [field: Header("Handles")]
    [field: SerializeField] public ClickableScrollbar Scrollbar { get; private set; }
    [field: SerializeField] public PointerHandler MinHandle { get; private set; }
    [field: SerializeField] public PointerHandler MaxHandle { get; private set; }

    public RectTransform[] ContentToResize; // Content that we apply bounds, e.g. Scroll Rect's Content
    [field: NonSerialized] public EventfulValue<Range<double>> _normalizedBounds { get; } = new(new Range<double>(0, 1)); // Current bounds of the HorizontalMinMaxScrollbar, range from 0 to 1
    [field: NonSerialized] public double MinHandleSeparation { get; set; } = 0.0001; // Minimum separation between min and max handle -Affects smooth deltas used for zooming
    [InjectOptional] private readonly IPreferences Preferences;

    public event Action<PointerEventData> OnBarClick = delegate { };
    public event Action<PointerEventData> OnMinHandleClick = delegate { };
    public event Action<PointerEventData> OnMaxHandleClick = delegate { };

    public IReadOnlyEventfulValue<Range<double>> NormalizedBounds => _normalizedBounds;
    private bool SmoothScrolling => Preferences?.SmoothScrolling.Value ?? true;
    private RectTransform _viewport;
    private Range<double> _targetBounds;
    private Range<double> _currentBoundsVelocity;
    private const double TotalArea = 1d;
    private const double SmoothingTime = 0.3d;
    private const float PaddingPercentage = 0.05f;

    /// <summary>
    /// Keeps min and max within 0..1 and at least MinHandleSeparation apart. Example with 0.0001:
    /// (0.5, 0.5) becomes (0.5, 0.5001), and (1, 1) becomes (0.9999, 1).
    /// </summary>
    private Range<double> ClampBounds(Range<double> bounds)
    {
        bounds = bounds.Clamp01();
        bounds.min = System.Math.Clamp(bounds.min, 0d, TotalArea - MinHandleSeparation);
        bounds.max = System.Math.Clamp(bounds.max, MinHandleSeparation, TotalArea);
        if (bounds.max < bounds.min + MinHandleSeparation) bounds.max = bounds.min + MinHandleSeparation;
        if (bounds.min > bounds.max - MinHandleSeparation) bounds.min = bounds.max - MinHandleSeparation;
        return bounds;
    }

    protected virtual void Awake()
    {
        TryGetComponent(out _viewport);

        Scrollbar.onValueChanged.AddListener(OnScrollbar);
        Scrollbar.OnClick += (pointer) => OnBarClick(pointer);
        MinHandle.OnDrag += (pointer) => OnHandleDrag(pointer, true);
        MaxHandle.OnDrag += (pointer) => OnHandleDrag(pointer, false);
        MinHandle.OnPointerClick += (pointer) => OnMinHandleClick(pointer);
        MaxHandle.OnPointerClick += (pointer) => OnMaxHandleClick(pointer);

        // Ensure that we update handle position
        SetTargetBounds(_normalizedBounds.Value, smoothly: false);
    }

    /// <summary>
    /// Set while SetBounds writes the scrollbar, so OnScrollbar ignores any change that write
    /// reports instead of turning it back into new bounds.
    /// </summary>
    private bool _ignoreScrollbar = false;

    /// <summary>
    /// Rebuilds the window from the scrollbar's value and size rather than from the passed value,
    /// and applies it without smoothing.
    /// </summary>
    private void OnScrollbar(float a)
    {
        if (_ignoreScrollbar) return;

        CalculateMinAndMax(Scrollbar.value, Scrollbar.size, out var bounds);
        SetTargetBounds(bounds, false);
    }

    /// <summary>
    /// Replaces one edge with the pointer's position as a fraction of this object's rect, keeping
    /// the other edge from the scrollbar. Dragging the min handle past max makes ClampBounds push
    /// max to min plus MinHandleSeparation.
    /// </summary>
    private void OnHandleDrag(PointerEventData pointer, bool isMinHandle)
    {
        var rect = _viewport.GetWorldRect();

        var normalisedHorizontalPointerPosition = Mathf.Clamp01((pointer.GetWorldPosition().x - rect.x) / rect.width);

        CalculateMinAndMax(Scrollbar.value, Scrollbar.size, out var bounds);

        if (isMinHandle) { bounds.min = normalisedHorizontalPointerPosition; }
        else { bounds.max = normalisedHorizontalPointerPosition; }

        SetTargetBounds(bounds, false);
    }

    /// <summary>
    /// Zooms about a point. normalizedPos (0..1 across the window) is mapped into bounds space,
    /// then both edges move toward it by normalizedDelta: a positive delta shrinks the window and a
    /// negative one grows it. Example: bounds 0.2..0.6 and pos 0.5 give a point of 0.4, and delta
    /// 0.0005 gives 0.2001..0.5999.
    /// </summary>
    public void LerpTowards(double normalizedPos, double normalizedDelta, bool firstCall)
    {
        Range<double> bounds;
        if (firstCall) bounds = _normalizedBounds.Value;
        else bounds = _targetBounds;

        normalizedPos = MathUtilities.LerpUnclamped(bounds.min, bounds.max, normalizedPos);

        var previousSize = bounds.Size();

        var isSmall = Mathd.Approximately(bounds.Size(), MinHandleSeparation, MinHandleSeparation * 0.05);

        bounds.min = MathUtilities.LerpUnclamped(bounds.min, normalizedPos, normalizedDelta);
        bounds.max = MathUtilities.LerpUnclamped(bounds.max, normalizedPos, normalizedDelta);

        var nextSize = bounds.Size();

        var zoomingIn = nextSize < previousSize;
        // Once the window is within 5% of MinHandleSeparation, further zoom-in steps are dropped;
        // zooming out still proceeds.
        if (zoomingIn && isSmall) return;

        SetTargetBounds(bounds);
    }

    /// <summary>
    /// Pans by moving the scrollbar value by delta times the window size, so the same delta moves a
    /// narrow window less. Example: value 0.5, size 0.4 and delta -0.001 give a value of 0.4996.
    /// </summary>
    public void Scroll(float delta)
    {
        var bounds = _normalizedBounds.Value;
        CalculateValueAndSize(bounds, out double value, out double size);

        // Scale delta based on scroll bar size, scroll bar size is directly proportional to the displayed timespan on the timeline
        // larger size = larger timespan and vice-versa
        value += delta * size;
        CalculateMinAndMax(value, size, out bounds);

        SetTargetBounds(bounds);
    }

    /// <summary>
    /// Brings a point outside the window into view, keeping the window's width. target is relative
    /// to the window (0 is the min edge, 1 the max edge), and values strictly between 0 and 1
    /// return at once. isLeft places the target 5% of the width from the left edge, otherwise 5%
    /// from the right. Example: target bounds 0.2..0.6 and target 1.5 with isLeft give pivot 0.8,
    /// padding 0.02 and bounds 0.78..1.18 before clamping.
    /// </summary>
    public void FocusTarget(double target, bool isLeft)
    {
        if (target > 0d && target < 1d) return;

        var bounds = _targetBounds;

        var scrollBarSize = bounds.Size();
        var pivot = target * scrollBarSize + bounds.min;
        var padding = scrollBarSize * PaddingPercentage;

        if (isLeft)
        {
            bounds.min = pivot - padding;
            bounds.max = pivot + scrollBarSize - padding;
        }
        else
        {
            bounds.min = pivot - scrollBarSize + padding;
            bounds.max = pivot + padding;
        }

        SetTargetBounds(bounds, smoothly: SmoothScrolling);
    }

    public void SetSizeAndValue(double size, double value)
    {
        CalculateMinAndMax(value, size, out var bounds);
        SetTargetBounds(bounds);
    }

    /// <summary>
    /// value is the window's position across the free space 1 - size. Example: size 0.4 and value
    /// 0.5 give 0.3..0.7.
    /// </summary>
    public static void CalculateMinAndMax(double value, double size, out Range<double> range)
    {
        var totalSpace = TotalArea - size;
        range.min = value * totalSpace;
        range.max = range.min + size;
    }

    /// <summary>
    /// The inverse of CalculateMinAndMax. When the window fills the whole area there is no free
    /// space, and value is 0.
    /// </summary>
    public static void CalculateValueAndSize(Range<double> range, out double value, out double size)
    {
        size = range.Size();
        var totalSpace = TotalArea - size;
        value = totalSpace <= 0 ? 0 : range.min / totalSpace;
    }

    /// <summary>
    /// Gives the anchors that stretch the content so the window spans the view. Example: window
    /// 0.25..0.75 gives a factor of 2 and anchors -0.5..1.5, which makes the content twice the
    /// view's width with its 0.25 point at the left edge.
    /// </summary>
    private static void CalculateContentRange(Range<double> range, out Range<double> contentRange)
    {
        var size = range.max - range.min;
        var factor = 1 / size;
        contentRange = new Range<double>(-range.min * factor, (TotalArea - range.min) * factor);
    }

    /// <summary>
    /// Eases the shown bounds toward the target each frame while smoothing is on, and snaps to the
    /// target and clears the velocity once they are approximately equal.
    /// </summary>
    protected virtual void LateUpdate()
    {
        if (!SmoothScrolling) return;

        var bounds = _normalizedBounds.Value;

        if (bounds != _targetBounds || _currentBoundsVelocity != default)
        {
            if (bounds.ApproximatelyEquals(_targetBounds))
            {
                SetBounds(_targetBounds);
                _currentBoundsVelocity = default;
            }
            else SetBounds(RangeExtensions.SmoothDamp(bounds, _targetBounds, ref _currentBoundsVelocity, SmoothingTime));
        }
    }

    /// <summary>
    /// Always stores the clamped target. The target is applied at once unless both the caller and
    /// the preference ask for smoothing, in which case LateUpdate animates toward it. Without
    /// injected preferences, smoothing counts as on.
    /// </summary>
    public void SetTargetBounds(Range<double> bounds, bool smoothly = true)
    {
        _targetBounds = ClampBounds(bounds);
        if (smoothly && SmoothScrolling) return;

        SetBounds(_targetBounds);
    }

    private void SetBounds(Range<double> bounds)
    {
        CalculateContentRange(bounds, out var contentRange);
        
        foreach (var contentToResize in ContentToResize)
        {
            contentToResize.anchorMin = new Vector2((float)contentRange.min, contentToResize.anchorMin.y);
            contentToResize.anchorMax = new Vector2((float)contentRange.max, contentToResize.anchorMax.y);
        }

        CalculateValueAndSize(bounds, out var value, out var size);
        
        _ignoreScrollbar = true;
        Scrollbar.size = Mathf.Clamp01((float)size);
        Scrollbar.SetValueWithoutNotify(Mathf.Clamp01((float)value));
        _ignoreScrollbar = false;

        _normalizedBounds.Value = bounds;
    }

    /// <summary>
    /// Returns when the range overlaps 0..1 in any way. Otherwise FocusTarget brings in a range
    /// wholly beyond 1 by its min at the left edge, and a range wholly below 0 by its max at the
    /// right edge.
    /// </summary>
    public void FocusTargetBounds(Range<double> targetBounds)
    {
        if ((targetBounds.min >= 0 && targetBounds.min <= 1) ||
            (targetBounds.max >= 0 && targetBounds.max <= 1) ||
            (targetBounds.min < 0 && targetBounds.max > 1)) return;

        if (targetBounds.min > 1)
        {
            FocusTarget(targetBounds.min, true);
        }
        else
        {
            FocusTarget(targetBounds.max, false);
        }
    }
}
