/*
 * Builds the resource timeline's rows. For each resource that passes isolation or the search
 * filter, it packs that resource's filtered assignment bars into as few non-overlapping rows as
 * possible, and puts the resource label and the resource's own bar on the first of those rows.
 * Rebuilds are deferred and merged through DelayCall when the items, the isolation state or the
 * task filter change, and when the selected resource changes while isolating. The controller also
 * keeps bar highlight flags in step with the current and active tasks. Shift+R scrolls to the
 * selected resource's rows and focuses the view horizontally on one of its current bars. Dispose
 * undoes the constructor's subscriptions and cancels any pending rebuild.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALVIDEX.Controller;
using UnityEngine;
using TELSANIA.Resources;

public class ResourceTimelineRowsController: IResourceTimelineRowsController, IDisposable, IKeyInputHandler
{
    public readonly IResourceTimeline ResourceTimeline;
    public readonly IResourceTimelineItems ResourceTimelineItems;
    public readonly IResourceTimelineRows ResourceTimelineRows;
    public readonly ITaskFilter TaskFilter;
    public readonly ICurrentTasks CurrentTasks;
    public readonly IActiveTask ActiveTask;
    public readonly ILastSelectedProgrammeResource SelectedProgrammeResource;
    public readonly IResourceTimelineLabelsView ResourceLabelsView;
    public readonly IModifierKeys ModifierKeys;
    public readonly IHorizontalMinMaxScrollbar HorizontalMinMaxScrollbar;

    /// <summary>
    /// Subscribes what Dispose removes, then builds the rows.
    /// </summary>
    public ResourceTimelineRowsController(IResourceTimeline resourceTimeline, IResourceTimelineItems resourceTimelineItems, IResourceTimelineRows resourceTimelineRows, ITaskFilter taskFilter,
        ICurrentTasks currentTasks, IActiveTask activeTask, ILastSelectedProgrammeResource selectedProgrammeResource, IResourceTimelineLabelsView resourceLabelsView,
        IModifierKeys modifierKeys, IHorizontalMinMaxScrollbar horizontalMinMaxScrollbar)
    {
        ResourceTimeline = resourceTimeline;
        ResourceTimelineItems = resourceTimelineItems;
        ResourceTimelineRows = resourceTimelineRows;
        TaskFilter = taskFilter;
        CurrentTasks = currentTasks;
        ActiveTask = activeTask;
        SelectedProgrammeResource = selectedProgrammeResource;
        ResourceLabelsView = resourceLabelsView;
        ModifierKeys = modifierKeys;
        HorizontalMinMaxScrollbar = horizontalMinMaxScrollbar;

        ResourceTimelineItems.OnCollectionModified += RefreshRows;
        ResourceTimeline.IsIsolatingResource.OnValueChanged += RefreshRows;
        TaskFilter.FilteredCakeTasks.OnCollectionModified += RefreshRows;
        CurrentTasks.OnItemAdded += HighlightCurrentTask;
        CurrentTasks.OnItemRemoved += UnhighlightCurrentTask;
        ActiveTask.OnValueChangedFromTo += OnActiveTaskChanged;
        SelectedProgrammeResource.OnValueChanged += OnResourceSelectionChanged;

        KeyInputManager.Instance.AddHandler(this as IKeyInputHandler);
        RefreshRows();
    }

    public void Dispose()
    {
        // Cancels a rebuild that is still queued, so it cannot run after the subscriptions are
        // gone.
        DelayCall.UniqueCalls.Remove(RefreshRowsDelayed);
        ResourceTimelineItems.OnCollectionModified -= RefreshRows;
        ResourceTimeline.IsIsolatingResource.OnValueChanged -= RefreshRows;
        TaskFilter.FilteredCakeTasks.OnCollectionModified -= RefreshRows;
        CurrentTasks.OnItemAdded -= HighlightCurrentTask;
        CurrentTasks.OnItemRemoved -= UnhighlightCurrentTask;
        ActiveTask.OnValueChangedFromTo -= OnActiveTaskChanged;
        SelectedProgrammeResource.OnValueChanged -= OnResourceSelectionChanged;
        
        KeyInputManager.Instance.RemoveHandler(this as IKeyInputHandler);
    }

    private void HighlightCurrentTask(ProgrammeTask task)
    {
        SetBarActive(task, true);
    }

    private void UnhighlightCurrentTask(ProgrammeTask task)
    {
        SetBarActive(task, false);
    }

    private void SetBarActive(ProgrammeTask task, bool isActive)
    {
        // Tasks without resource assignments have no bar, so the lookup is skipped.
        if (false == task.HasResourceAssignments)
            return;

        if (ResourceTimelineItems.TryGetBar(task, out var bar))
        {
            bar.IsCurrent = isActive;
            // Keeps ActiveBars in step with each bar's IsCurrent flag.
            ResourceTimelineRows.ActiveBars.AddOrRemove(isActive, bar);
        }
    }

    private void OnActiveTaskChanged(ProgrammeTask from, ProgrammeTask to)
    {
        if (from != null && from.HasResourceAssignments && ResourceTimelineItems.TryGetBar(from, out var fromBar))
            fromBar.IsSelected = false;

        if (to != null && to.HasResourceAssignments && ResourceTimelineItems.TryGetBar(to, out var toBar))
            toBar.IsSelected = true;

        // The row contents are unchanged; the event is fired so views redraw the bars' new
        // selected state.
        ResourceTimelineRows.AllRows.InvokeCollectionModified();
    }

    private void OnResourceSelectionChanged()
    {
        // Only an isolating timeline shows rows based on the selected resource, and clearing the
        // selection to null does not trigger a rebuild.
        if (SelectedProgrammeResource.Value != null && ResourceTimeline.IsIsolatingResource)
            RefreshRows();
    }

    private void RefreshRows()
    {
        // Several triggers before the delayed call runs lead to a single rebuild.
        DelayCall.AddUnique(RefreshRowsDelayed);
    }

    private void RefreshRowsDelayed()
    {
        if (ResourceTimelineItems.IsNullOrEmpty())
        {
            ResourceTimelineRows.AllRows.Clear();
            return;
        }

        // The pooled list is filled, handed to SetContents, and then returned to the pool.
        var rows = ObjectPool.AcquireList<ResourceTimelineRow>();
        foreach (var pair in ResourceTimelineItems)
            GatherRows(rows, pair.Key, pair.Value);

        ResourceTimelineRows.AllRows.SetContents(rows, true);
        ObjectPool.Release(rows);
    }
    
    private void GatherRows
    (
        List<ResourceTimelineRow> rows, 
        ProgrammeResource resource, 
        ResourceTimelineItem item
    )
    {
        // While isolating, only the selected resource's rows are built, and the search filter is
        // not applied; with no resource selected, every resource is shown.
        if (ResourceTimeline.IsIsolatingResource)
        {
            // Only show assignments on the selected resource.
            if (SelectedProgrammeResource.Value != null && SelectedProgrammeResource.Value != resource)
                return;
        }
        else if (false == TaskFilter.ResourceSearchFilter.Value.Allows(resource))
        {
            return;
        }

        // Zero index when gathering this resource's rows.
        var indexOffset = rows.Count;

        // Order by min position.
        var orderedAssignments = item.AssignmentToBar.OrderBy(x => x.Value.Area.min).ToList();
        // Bars are placed first-fit in order of start position: each goes into the first of this
        // resource's rows whose last bar ends at or before its start. For example, bars spanning
        // 0–4, 2–5 and 4–6 give row A (0–4), row B (2–5), and then 4–6 joins row A because 4 ≤ 4.
        foreach (var pair in orderedAssignments)
        {
            var assignment = pair.Key;
            var bar = pair.Value;
            
            if (false == TaskFilter.Filter(assignment.Task))
                continue;
            
            var placedInRow = false;
            // The search starts at indexOffset, so bars never join rows that belong to an earlier
            // resource.
            for (var i = indexOffset; i < rows.Count; i++)
            {
                var row = rows[i];
                if (row.LastBarEnd <= bar.Area.min)
                {
                    row.LastBarEnd = bar.Area.max;
                    row.Add(assignment, bar);
                    placedInRow = true;
                    break;
                }
            }

            // New rows start with a blank label; only the first of the resource's rows receives
            // the real label below.
            if (false == placedInRow)
            {
                var row = new ResourceTimelineRow
                {
                    Label = new ResourceTimelineLabel { IsBlank = true },
                    LastBarEnd = bar.Area.max
                };
                row.Add(assignment, bar);
                rows.Add(row);
            }
        }

        // If anything new was added, a row was needed for the resource label.
        if (rows.Count > indexOffset)
        {
            // If no assignment passed the filter, the resource gets no rows at all, including none
            // for its label.
            var row = rows[indexOffset];
            row.Label = item.Label;
            row.Bars.Insert(0, item.Bar);
        }
    }

    KeyInputPriority IKeyInputHandler.KeyPriority => KeyInputPriority.FOCUS;
    // The key OnKeyEvent handles.
    KeyCode[] IKeyInputHandler.KeysHandled { get; } = { KeyCode.R };

    void IKeyInputHandler.OnKeyEvent(KeyInputEvent keyEvent)
    {
        // Requires R pressed down with Shift held and a resource selected.
        if (keyEvent.Key == KeyCode.R && keyEvent.Phase == KeyInputPhase.Down && SelectedProgrammeResource.Value != null && ModifierKeys.Shift)
        {
            FocusResource(SelectedProgrammeResource.Value);
            
            keyEvent.Use();
        }
    }

    public void FocusResource(ProgrammeResource resource)
    {
        if (false == ResourceTimelineItems.TryGetValue(resource, out var item))
            return;

        // Finds the resource's first row by its label; if the resource is currently filtered out,
        // nothing is scrolled.
        var rowIndex = ResourceTimelineRows.AllRows.FindIndex(row => row.Label == item.Label);
        if (rowIndex < 0)
            return;

        var normalizedPosition = ResourceLabelsView.GetNormalizedRowPosition(rowIndex);
        ResourceTimeline.ScrollToVerticalNormalizedPosition.ForceSetValue(normalizedPosition);

        // Only the first bar marked current is focused horizontally; if no bar is current, only
        // the vertical scroll happens.
        foreach (var bar in item.AssignmentToBar.Values)
        {
            if (false == bar.IsCurrent)
                continue;
            
            HorizontalMinMaxScrollbar.FocusTargetBounds(bar.Area);
            break;
        }
    }
}
