/*
 * Binds the resource timeline's isolation and animation-mode toggles to shared timeline values,
 * and keeps the label and row scroll areas moving together. Dragging the scrollbar sets both areas
 * directly, and a requested position makes both scroll to it. When either area starts scrolling,
 * both are reset. Subscriptions are made in Awake and removed in OnDestroy, while the keyframe
 * selection is cleared each time the view is disabled.
 */
using UnityEngine;

public class ResourceTimelineModeView : MonoBehaviour
{
    [Inject] public readonly IResourceTimeline ResourceTimeline;
    [Inject] public readonly IResourceKeyframeSelection ResourceKeyframeSelection;

    [field: Header("Toggles")]
    [field: SerializeField] public TBToggle ResourceIsolationToggle { get; private set; }
    [field: SerializeField] public TBToggle AnimationModeToggle { get; private set; }

    [field: Header("Smooth Scrolls")]
    [field: SerializeField] public SmoothScrollRect LabelScrollRect { get; private set; }
    [field: SerializeField] public SmoothScrollRect RowScrollRect { get; private set; }

    [field: Header("Scroll Bar")]
    [field: SerializeField] public ManualDragScrollbar VerticalScrollbar { get; private set; }

    protected virtual void Awake()
    {
        ResourceIsolationToggle.Bind(ResourceTimeline.IsIsolatingResource);
            AnimationModeToggle.Bind(ResourceTimeline.IsAnimationMode);
        
        // Invoked immediately so the animation toggle matches the current mode before any change
        // arrives.
        ResourceTimeline.Mode.InvokeAndRegisterOnValueChangedTo(OnModeChanged);
        ResourceTimeline.ScrollToVerticalNormalizedPosition.OnValueChangedTo += ScrollToPosition;
        VerticalScrollbar.OnDragValueChanged += OnManualScroll;
        // Either area starting to scroll resets both areas through the same handler.
        LabelScrollRect.OnStartScrolling += ResetScrollRects;
        RowScrollRect.OnStartScrolling += ResetScrollRects;
    }

    protected virtual void OnDestroy()
    {
        ResourceIsolationToggle.UnBind(ResourceTimeline.IsIsolatingResource);
        AnimationModeToggle.UnBind(ResourceTimeline.IsAnimationMode);

        ResourceTimeline.Mode.OnValueChangedTo -= OnModeChanged;
        ResourceTimeline.ScrollToVerticalNormalizedPosition.OnValueChangedTo -= ScrollToPosition;
        VerticalScrollbar.OnDragValueChanged -= OnManualScroll;
        LabelScrollRect.OnStartScrolling -= ResetScrollRects;
        RowScrollRect.OnStartScrolling -= ResetScrollRects;
    }

    /// <summary>
    /// Clearing on disable rather than destroy drops keyframe selections whenever this view is
    /// hidden.
    /// </summary>
    protected virtual void OnDisable() => ResourceKeyframeSelection.Clear();

    private void OnManualScroll(float normalizedPosition)
    {
        LabelScrollRect.SetNormalizedVerticalPosition(normalizedPosition);
        RowScrollRect.SetNormalizedVerticalPosition(normalizedPosition);
    }

    private void ScrollToPosition(float normalizedPosition)
    {
        LabelScrollRect.ScrollToPosition(normalizedPosition);
        RowScrollRect.ScrollToPosition(normalizedPosition);
    }

    private void ResetScrollRects()
    {
        LabelScrollRect.ResetScrolling();
        RowScrollRect.ResetScrolling();
    }

    /// <summary>
    /// Only Animation mode turns the toggle on; every other mode turns it off.
    /// </summary>
    private void OnModeChanged(ResourceTimelineMode mode) => AnimationModeToggle.isOn = mode == ResourceTimelineMode.Animation;
}
