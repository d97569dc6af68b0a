/*
 * Keeps the label column and the row area scrolling together. Dragging the vertical scrollbar sets
 * both scroll rects to the same normalized position, and when either rect starts scrolling, both
 * have their scrolling reset.
 */
using UnityEngine;
using UnityEngine.UI;

public class StreamTimelineView : MonoBehaviour
{
    [field: SerializeField]
    public SmoothScrollRect LabelScrollRect { get; private set; }

    [field: SerializeField]
    public SmoothScrollRect RowScrollRect { get; private set; }

    [field: SerializeField]
    public ManualDragScrollbar VerticalScrollbar { get; private set; }


    protected virtual void Awake()
    {
        VerticalScrollbar.OnDragValueChanged += OnManualScroll;
        LabelScrollRect.OnStartScrolling += ResetScrollRects;
        RowScrollRect.OnStartScrolling += ResetScrollRects;

        LabelScrollRect.OverrideDragEvents = true;
        RowScrollRect.OverrideDragEvents = true;
    }

    protected virtual void OnDestroy()
    {
        VerticalScrollbar.OnDragValueChanged -= OnManualScroll;
        LabelScrollRect.OnStartScrolling -= ResetScrollRects;
        RowScrollRect.OnStartScrolling -= ResetScrollRects;
    }

    private void OnManualScroll(float normalizedPosition)
    {
        // Both rects receive the identical value, so the labels stay aligned with their rows.
        LabelScrollRect.SetNormalizedVerticalPosition(normalizedPosition);
        RowScrollRect.SetNormalizedVerticalPosition(normalizedPosition);
    }

    private void ResetScrollRects()
    {
        LabelScrollRect.ResetScrolling();
        RowScrollRect.ResetScrolling();
    }
}
