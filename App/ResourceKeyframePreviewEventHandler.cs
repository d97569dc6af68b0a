/*
 * Turns a click on a row's keyframe preview into a selected keyframe that is then created at that
 * date. The constructor subscribes to row updates so that each updated row's preview reports its
 * clicks here, and Dispose removes that subscription. On a click, the 0–1 position is mapped
 * across the visible time bounds, rounded by the assignment, selected as a single keyframe, and
 * then passed to keyframe creation.
 */
using System;
using VALVIDEX.Controller;

public class ResourceKeyframePreviewEventHandler : IResourceKeyframePreviewEventHandler, IDisposable
{
    public readonly IResourceTimelineRowsView RowsView;
    public readonly IResourceKeyframeEditor ResourceKeyframeEditor;
    public readonly IResourceKeyframeSelection ResourceKeyframeSelection;
    public readonly IDistributableObjects DistributableObjects;
    public readonly ITimeSpanView TimeSpanView;

    public ResourceKeyframePreviewEventHandler
    (
        IResourceTimelineRowsView rowsView,
        IResourceKeyframeEditor resourceKeyframeEditor,
        IResourceKeyframeSelection resourceKeyframeSelection,
        IDistributableObjects distributableObjects,
        ITimeSpanView timeSpanView
    )
    {
        RowsView = rowsView;
        ResourceKeyframeEditor = resourceKeyframeEditor;
        ResourceKeyframeSelection = resourceKeyframeSelection;
        DistributableObjects = distributableObjects;
        TimeSpanView = timeSpanView;
        
        RowsView.OnRowUpdated += OnRowUpdated;
    }

    public void Dispose()
    {
        RowsView.OnRowUpdated -= OnRowUpdated;
    }

    public void OnRowUpdated(ResourceTimelineRowView view)
    {
        // Each update re-points the row's preview at this handler, so a row view that was rebuilt
        // still has a handler before a click arrives.
        view.ResourceKeyframePreview.EventHandler = this;
    }

    public void OnPreviewClicked(ResourceTaskAssignment assignment, double normalizedPosition)
    {
        var date = TimeSpanView.ViewBounds.Value.Lerp(normalizedPosition);
        // The date is rounded once and the same value is used for both the selection and the new
        // keyframe, so the selected date matches the keyframe that gets created.
        date = assignment.RoundKeyframeDate(date);
        ResourceKeyframeSelection.Set(assignment, ResourceKeyframeItemType.Keyframe, date, SelectionType.Single);
        ResourceKeyframeUtilities.CreateKeyFrame(ResourceKeyframeEditor, DistributableObjects, date, assignment);
    }
}
