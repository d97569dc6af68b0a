/*
 * Handles clicks and drags forwarded from keyframe views. It attaches itself to each row's view on
 * update, and on clicks it sets the selection and may move the playhead. During a drag it turns
 * the pixel offset into a TimeSpan and clamps it so the selected keyframes stay within the task's
 * dates. On release it asks for confirmation in a popup before moving the selected keyframes and
 * reselecting them at their new dates.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using VALVIDEX.Controller;

public class ResourceKeyframeViewEventHandler : IResourceKeyframeViewEventHandler, IDisposable
{
    public readonly IResourceTimelineRowsView RowsView;
    public readonly IProjectTimeline ProjectTimeline;
    public readonly ITimeSpanView TimeSpanView;
    public readonly IResourceKeyframeSelection KeyframeSelection;
    public readonly ISelectionTypeController SelectionTypeController;
    public readonly VALVIDEX.Controller.IProgrammeDataController ProgrammeDataController;
    public ResourceKeyframeViewEventHandler(IResourceTimelineRowsView rowsView, IProjectTimeline projectTimeline, ITimeSpanView timeSpanView, IResourceKeyframeSelection keyframeSelection, ISelectionTypeController selectionTypeController, VALVIDEX.Controller.IProgrammeDataController programmeDataController)
    {
        RowsView = rowsView;
        ProjectTimeline = projectTimeline;
        TimeSpanView = timeSpanView;
        KeyframeSelection = keyframeSelection;
        SelectionTypeController = selectionTypeController;
        this.ProgrammeDataController = programmeDataController;

        RowsView.OnRowUpdated += OnRowUpdated;
    }
    
    public void Dispose()
    {
        RowsView.OnRowUpdated -= OnRowUpdated;
    }

    public void OnRowUpdated(ResourceTimelineRowView view)
    {
        // The handler is reassigned on every row update, so views reused for other rows keep
        // reporting here.
        view.ResourceKeyframeView.EventHandler = this;
    }

    public void OnKeyframeClicked(IResourceKeyframeView view, int index)
    {
        DateTime keyframeDate = view.KeyframeDates[index];
        
        // The playhead jumps to the keyframe only when the task's dates contain it, but the
        // keyframe is selected either way.
        if (view.Assignment.Task.DoDatesContain(keyframeDate, true))
        {
            ProjectTimeline.CurrentDateTime.Value = keyframeDate;
        }

        KeyframeSelection.Set(view.Assignment, ResourceKeyframeItemType.Keyframe, keyframeDate, SelectionTypeController.CurrentType);
    }

    public void OnInterpolationClicked(IResourceKeyframeView view, int index)
    {
        DateTime interpolationDate = view.KeyframeDates[index];
        KeyframeSelection.Set(view.Assignment, ResourceKeyframeItemType.Interpolation, interpolationDate, SelectionTypeController.CurrentType);
    }
    
    /// <summary>
    /// dragDelta arrives in local units and is turned into a fraction of the width. When clamping
    /// changes the span, dragDelta is rewritten so the drawn offset stops at the allowed limit.
    /// </summary>
    public void OnKeyframeDrag(IResourceKeyframeView view, int index, ref float dragDelta, float width, bool release)
    {
        DateTime keyframeDate = view.KeyframeDates[index];

        // Dragging an unselected keyframe first replaces the selection with that keyframe alone.
        if (!KeyframeSelection.Contains(view.Assignment, ResourceKeyframeItemType.Keyframe, keyframeDate))
        {
            KeyframeSelection.Set(view.Assignment, ResourceKeyframeItemType.Keyframe, keyframeDate, SelectionType.Set);
        }
        
        double shiftedPosition = dragDelta / width;
        TimeSpan moveSpan = CalculateMoveSpan(view, index, shiftedPosition);
        
        if (ClampMoveSpan(view, index, ref moveSpan))
        {
            DateTime baseKeyframeDate = view.KeyframeDates[index];
            double basePosition = TimeSpanView.ViewBounds.Value.InverseLerp(baseKeyframeDate);
            DateTime newKeyframeDate = baseKeyframeDate + moveSpan;
            double newPosition = TimeSpanView.ViewBounds.Value.InverseLerp(newKeyframeDate);
            shiftedPosition = newPosition - basePosition;
            dragDelta = (float) (shiftedPosition * width);
        }

        if (release)
        {
            if (moveSpan != new TimeSpan()) MoveSelectedKeyframes(moveSpan);
        }
    }

    /// <summary>
    /// The target position is clamped to the visible span. A keyframe at 0.95 dragged by 0.1 ends
    /// at 1, so the span reaches only the end of the view.
    /// </summary>
    private TimeSpan CalculateMoveSpan(IResourceKeyframeView view, int index, double normalizedDragDelta)
    {
        DateTime dateTime = view.KeyframeDates[index];
        double start = TimeSpanView.ViewBounds.Value.InverseLerp(dateTime);
        double end = start + normalizedDragDelta;
        if (end < 0) end = 0;
        else if (end > 1) end = 1;
        DateTime lerpedDateTime = TimeSpanView.ViewBounds.Value.Lerp(end);
        return lerpedDateTime - dateTime;
    }

    /// <summary>
    /// selectedRange covers the dragged keyframe and every selected date. A forward move checks its
    /// finish and a backward move checks its start against the task. If the task ends on day 10,
    /// the selection ends on day 8 and the move is +3 days, the span is cut to +2. Returns true
    /// only when the span was changed.
    /// </summary>
    private bool ClampMoveSpan(IResourceKeyframeView view, int index, ref TimeSpan moveSpan)
    {
        DateTime dateTime = view.KeyframeDates[index];
        DateTimePeriod selectedRange = new (dateTime, dateTime);
        foreach (var selected in KeyframeSelection) selectedRange = selectedRange.Encapsulate(selected.DateTime);

        DateTimePeriod taskRange = new DateTimePeriod(view.Assignment.Task);
        
        if (moveSpan.Ticks > 0)
        {
            DateTime newDateTime = selectedRange.FinishDateTime + moveSpan;
            if (newDateTime > taskRange.FinishDateTime)
            {
                // Move back.
                moveSpan += taskRange.FinishDateTime - newDateTime;
                return true;
            }
        }
        else
        {
            DateTime newDateTime = selectedRange.StartDateTime + moveSpan;
            if (newDateTime < taskRange.StartDateTime)
            {
                // Move forward.
                moveSpan += taskRange.StartDateTime - newDateTime;
                return true;
            }
        }

        return false;
    }

    private void MoveSelectedKeyframes(TimeSpan moveSpan)
    {
        if (moveSpan == new TimeSpan() || KeyframeSelection.Type != ResourceKeyframeItemType.Keyframe || KeyframeSelection.Count == 0) return;

        List<DateTime> dates = new();
        KeyframeSelection.GatherDates(dates);

        ResourceTaskAssignment assignment = KeyframeSelection.Assignment;

        // Dates are gathered before the dialog opens, and the button callbacks capture them. Data
        // changes only when Move is pressed, and Cancel just refreshes the rows.
        var dialog = IPopupFactory<IUserInputView>.Create();
        dialog.Title = dates.Count == 1 ? "Move Keyframe?" : "Move Keyframes?";
        
        dialog.AddButton("Move", () =>
        {
            ObjectDistribution.MoveAssignmentKeyframes(dates, moveSpan, assignment, ProgrammeDataController);
            
            KeyframeSelection.Clear();
            for (int i = 0; i < dates.Count; i++)
            {
                DateTime newKeyframe = dates[i];
                newKeyframe += moveSpan;
                // Rounding with the assignment's rule makes the reselected dates match the
                // keyframe dates it stores.
                newKeyframe = assignment.RoundKeyframeDate(newKeyframe);
                KeyframeSelection.Set(assignment, ResourceKeyframeItemType.Keyframe, newKeyframe, SelectionType.Add);
            }
        }, false, false, true);
        
        dialog.AddCancelButton("Cancel", () => RowsView.RefreshAll());
    }
}
