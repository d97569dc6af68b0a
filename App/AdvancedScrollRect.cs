/*
 * Extends the smooth scroll rect so wheel and middle-button input also pan and zoom a horizontal
 * window held by a HorizontalMinMaxScrollbar. OnScroll picks one path per event: Shift sends the
 * wheel to ScrollHorizontally, Control sends it to ScrollZoom, and otherwise the base vertical
 * scroll runs. Alt multiplies pan and zoom steps. Middle-button drags are relabelled as
 * left-button drags and then pan the window through HandleHorizontalDrag, which keeps the last
 * local pointer position from OnBeginDrag through each OnDrag.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Zenject;

public class AdvancedScrollRect : SmoothScrollRect
{
    /// <summary>
    /// Factor applied to pan and zoom deltas while Alt is held.
    /// </summary>
    public const float BoostMultiplier = 5f;

    [Inject] public readonly IModifierKeys ModifierKeys;

    [field: SerializeField] public HorizontalMinMaxScrollbar Scrollbar { get; private set; } = default;

    public bool HorizontalModifier => ModifierKeys.Shift;
    public bool ZoomModifier => ModifierKeys.Control;
    public bool BoostModifier => ModifierKeys.Alt;

    private RectTransform _rectTransform;

    private const float HorizontalScrollSensitivity = 3000f;
    private const float ZoomSensitivity = 2000f;

    private Vector2 _previousPointerPosition;

    protected override void Awake()
    {
        base.Awake();
        TryGetComponent(out _rectTransform);
    }

    public override void OnScroll(PointerEventData pointer)
    {
        if (!IsActive() || CanvasUpdateRegistry.IsRebuildingLayout()) return;

        // https://forum.unity.com/threads/how-do-i-update-a-ugui-scroll-rects-scrollbars-without-it-making-adjustments.357851/#post-4118351
        Canvas.ForceUpdateCanvases();
        // Forces a layout pass and refreshes the scroll rect's bounds so the sizes used below
        // match the current layout. The early return above skips all of this while the component
        // is inactive or a layout rebuild is running.
        UpdateBounds();

        // Shift is tested before Control, so holding both pans rather than zooms.
        if (HorizontalModifier)
        {
            ScrollHorizontally(pointer);
            return;
        }

        if (ZoomModifier)
        {
            ScrollZoom(pointer);
            return;
        }

        base.OnScroll(pointer);
    }

    private void ScrollHorizontally(PointerEventData pointer)
    {
        Vector2 delta = pointer.scrollDelta;

        // Invert horizontal scroll
        delta.x *= -1;

        // Use the vertical scroll when in vertical-only devices (e.g. Mice)
        if (delta.x == 0) delta.x = delta.y * -1;

        // Example: a mouse wheel notch gives scrollDelta (0, 1). Its x is 0, so x becomes -1, and
        // dividing by 3000 gives about -0.00033 (about -0.00167 with Alt). Scroll then scales this
        // by the visible size.
        delta.x /= HorizontalScrollSensitivity;

        if (BoostModifier) delta.x *= BoostMultiplier;

        Scrollbar.Scroll(delta.x);
        pointer.Use();
    }

    /// <summary>
    /// Zooms around the pointer. The wheel amount is cut into slices of at most 1, and each slice
    /// becomes a LerpTowards step of slice / 2000: positive (zoom in) for wheel up, negative for
    /// wheel down. Example: y = 2.5 gives slices 1, 1 and 0.5, so steps of 0.0005, 0.0005 and
    /// 0.00025.
    /// </summary>
    private void ScrollZoom(PointerEventData pointer)
    {
        var delta = pointer.scrollDelta.y;

        if (delta == 0) return;

        if (BoostModifier) delta *= BoostMultiplier;

        var sign = 1;

        if (delta < 0)
        {
            delta = -delta;
            sign = -1;
        }

        var isFirst = true;
        for (; delta > 0f;)
        {
            var slice = delta >= 1f ? 1f : delta;
            delta -= slice;
            slice = Mathf.Clamp(slice * sign / ZoomSensitivity, -0.5f, 2f);

            var rect = content.GetWorldRect();
            var normalisedHorizontalPointerPosition = Mathf.Clamp01((pointer.GetWorldPosition().x - rect.x) / rect.width);
            // Only the first slice starts from the currently shown bounds; later slices build on
            // the pending target bounds, so they add up instead of each restarting from a window
            // that is still animating.
            Scrollbar.LerpTowards(normalisedHorizontalPointerPosition, slice, isFirst);
            isFirst = false;
            pointer.Use();
        }
    }

    /// <summary>
    /// With OverrideDragEvents off, only middle-button drags are handled here, and left-button
    /// drags do nothing. The press point is stored in local space as the starting point for
    /// HandleHorizontalDrag's deltas.
    /// </summary>
    public override void OnBeginDrag(PointerEventData pointer)
    {
        if(OverrideDragEvents)
        {
            base.OnBeginDrag(pointer);
            return;
        }
        if (ChangeMiddleToLeftClick(pointer))
        {
            base.OnBeginDrag(pointer);

            // https://forum.unity.com/threads/where-in-onenddrag-onbegindrag-do-you-save-the-mouse-position-to-calculate-the-drag-delta-value.1078455/#post-9266556
            ScreenToLocalPosition(pointer.pressPosition, pointer.pressEventCamera, out _previousPointerPosition);
        }
    }

    public override void OnEndDrag(PointerEventData pointer)
    {
        if (OverrideDragEvents)
        {
            base.OnEndDrag(pointer);
            return;
        }
        if (ChangeMiddleToLeftClick(pointer))
        {
            base.OnEndDrag(pointer);
        }
    }

    /// <summary>
    /// SmoothScrollRect's OnDrag forwards nothing unless OverrideDragEvents is set, so in the
    /// middle-button branch the panning comes from HandleHorizontalDrag.
    /// </summary>
    public override void OnDrag(PointerEventData pointer)
    {
        if (OverrideDragEvents)
        {
            base.OnDrag(pointer);
            return;
        }
        if (ChangeMiddleToLeftClick(pointer))
        {
            base.OnDrag(pointer);
            HandleHorizontalDrag(pointer);
        }
    }

    /// <summary>
    /// Mutates the event. A middle-button pointer is relabelled Left and true is returned; any
    /// other button is left unchanged and false is returned.
    /// </summary>
    private static bool ChangeMiddleToLeftClick(
       PointerEventData pointer)
    {
        if (pointer.button == PointerEventData.InputButton.Middle)
        {
            pointer.button = PointerEventData.InputButton.Left;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Turns the pointer's local x movement into a shift of the window proportional to its visible
    /// size, applied immediately, with the window moving opposite to the drag. Example: viewport
    /// 1000 wide, drag 100 to the right, bounds 0.2..0.6. dragDelta becomes -0.1, and times the
    /// size 0.4 that gives -0.04, so the bounds become 0.16..0.56.
    /// </summary>
    private void HandleHorizontalDrag(PointerEventData pointer)
    {
        if (pointer.delta.x == 0)
        {
            return;
        }

        // https://forum.unity.com/threads/where-in-onenddrag-onbegindrag-do-you-save-the-mouse-position-to-calculate-the-drag-delta-value.1078455/#post-9266556
        ScreenToLocalPosition(pointer.position, pointer.pressEventCamera, out var currentPointerPosition);
        var dragDelta = currentPointerPosition.x - _previousPointerPosition.x;
        _previousPointerPosition = currentPointerPosition;


        // Move the scrollbar to the opposite direction
        dragDelta = -dragDelta;

        dragDelta /= _rectTransform.rect.width;

        var bounds = Scrollbar.NormalizedBounds.Value;

        double visibleTime = bounds.max - bounds.min;
        bounds = bounds.Add(dragDelta * visibleTime);

        bounds = bounds.Clamp01();

        Scrollbar.SetTargetBounds(bounds, false);
    }

    private void ScreenToLocalPosition(Vector2 screen, Camera camera, out Vector2 local)
    {
        RectTransformUtility.ScreenPointToLocalPointInRectangle(_rectTransform, screen, camera, out local);
    }
}
