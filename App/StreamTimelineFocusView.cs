/*
 * Scrolls the label column and the bar rows to a selected stream object's timeline row while focus
 * mode is on. Turning focus on jumps to the first selected object, and adding an object to the
 * selection while focus is on jumps to that object. Both scroll rects get the same normalized
 * position from the labels view, which keeps labels and bars lined up. Subscriptions are held only
 * while the component is enabled.
 */
using UnityEngine;
using Zenject;

public class StreamTimelineFocusView : MonoBehaviour
{
    [Inject] public readonly IStreamTimelineFilter StreamTimelineFilter;
    [Inject] public readonly IStreamTimelineLabelsView StreamTimelineLabelsView;
    [Inject] public readonly IStreamTimelineItems StreamTimelineItems;
    [Inject] public readonly IStreamTimelineRows StreamTimelineRows;
    [Inject] public readonly IStreamedObjectSelection StreamControlledObjects;

    [field: SerializeField]
    public SmoothScrollRect LabelScrollRect { get; private set; }

    [field: SerializeField]
    public SmoothScrollRect RowScrollRect { get; private set; }

    protected virtual void OnEnable()
    {
        StreamTimelineFilter.FocusMode.InvokeAndRegisterOnValueChangedTo(OnFocusModeChanged);
        StreamControlledObjects.OnItemAdded += OnObjectSelected;
    }

    protected virtual void OnDisable()
    {
        StreamTimelineFilter.FocusMode.OnValueChangedTo -= OnFocusModeChanged;
        StreamControlledObjects.OnItemAdded -= OnObjectSelected;
    }

    private void OnFocusModeChanged(bool focusMode)
    {
        if (focusMode && StreamControlledObjects.TryGetFirst(out var streamObject))
        {
            FocusOn(streamObject);
        }
    }

    private void OnObjectSelected(StreamObject selected)
    {
        // When focus mode is off, new selections leave the scroll position alone.
        if (!StreamTimelineFilter.FocusMode.Value)
        {
            return;
        }

        FocusOn(selected);
    }

    /// <summary>
    /// Returns without scrolling if the object has no timeline item, or if no row holds that item's
    /// label.
    /// </summary>
    private void FocusOn(StreamObject streamObject)
    {
        if (!StreamTimelineItems.TryGetValue(streamObject, out var item))
        {
            return;
        }
            
        // This is a reference comparison, because StreamTimelineLabel is a class with no equality
        // operator. It matches only when the row holds the same label instance that the item
        // created.
        var labelIndex = StreamTimelineRows.AllRows.FindIndex(row => row.Label == item.Label);

        if (labelIndex < 0)
        {
            return;
        }

        var position = StreamTimelineLabelsView.GetNormalizedRowPosition(labelIndex);

        // Both views get the same position so the label for a row stays level with its bar.
        LabelScrollRect.ScrollToPosition(position);
        RowScrollRect.ScrollToPosition(position);
    }
}
