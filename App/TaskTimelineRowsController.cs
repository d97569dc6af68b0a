/*
 * Builds the task timeline rows from the filtered tasks and keeps them in step with mode, filter,
 * current-task, active-task and expand changes. In Cake mode all bars are packed into shared rows
 * and every row is shown. In Gantt mode each task gets its own row under its parent, and only rows
 * under expanded ancestors are shown. AllTimelineRows holds every row from the last rebuild keyed
 * by index, while TaskTimelineRows.AllRows holds the displayed subset in index order. Rebuilds go
 * through DelayCall, expand and collapse edit the displayed list directly, and Shift+F scrolls to
 * the active task.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALVIDEX.Controller;
using UnityEngine;

public class TaskTimelineRowsController : ITaskTimelineRowsController, IDisposable, IKeyInputHandler
{
    public readonly ITaskTimeline TaskTimeline;
    public readonly ITaskTimelineItems TaskTimelineItems;
    public readonly ITaskTimelineRows TaskTimelineRows;
    public readonly ITaskFilter TaskFilter;
    public readonly ICurrentTasks CurrentTasks;
    public readonly IActiveTask ActiveTask;
    public readonly IModifierKeys ModifierKeys;
    public readonly ITaskTimelineBarsView TaskTimelineBarView;
    public readonly IHorizontalMinMaxScrollbar HorizontalMinMaxScrollbar;

    /// <summary>
    /// Set only by OnModeChanged to the Cake or Gantt lists of TaskFilter, which the constructor
    /// calls before any rebuild.
    /// </summary>
    public IReadOnlyEventfulList<ProgrammeTask> FilteredTasks { get; private set; }
    public IReadOnlyEventfulList<ProgrammeTask> AllTasks { get; private set; }

    /// <summary>
    /// Every row from the last rebuild, keyed by the index stored in each bar's RowIndex. The
    /// sorted keys give Values in row order, and in Gantt mode it also holds rows of collapsed
    /// subtrees that are not displayed.
    /// </summary>
    private readonly SortedDictionary<int, TaskTimelineRow> AllTimelineRows = new();

    /// <summary>
    /// Subscribes what Dispose removes, then lays the rows out for the current mode.
    /// </summary>
    public TaskTimelineRowsController(ITaskTimeline taskTimeline, ITaskTimelineItems taskTimelineItems, ITaskTimelineRows taskTimelineRows, ITaskFilter taskFilter,
        ICurrentTasks currentTasks, IActiveTask activeTask, IModifierKeys modifierKeys, ITaskTimelineBarsView taskTimelineBarView, IHorizontalMinMaxScrollbar horizontalMinMaxScrollbar)
    {
        TaskTimeline = taskTimeline;
        TaskTimelineItems = taskTimelineItems;
        TaskTimelineRows = taskTimelineRows;
        TaskFilter = taskFilter;
        CurrentTasks = currentTasks;
        ActiveTask = activeTask;
        ModifierKeys = modifierKeys;
        TaskTimelineBarView = taskTimelineBarView;
        HorizontalMinMaxScrollbar = horizontalMinMaxScrollbar;

        CurrentTasks.OnItemAdded += OnCurrentTaskAdded;
        CurrentTasks.OnItemRemoved += OnCurrentTaskRemoved;
        TaskTimeline.Mode.OnValueChanged += OnModeChanged;
        TaskFilter.FilteredCakeTasks.OnCollectionModified += OnFilteredTasksChanged;
        TaskFilter.FilteredGanttTasks.OnCollectionModified += OnFilteredProgrammeTasksChanged;
        TaskTimelineItems.OnCollectionModified += RefreshRows;
        TaskTimelineItems.OnExpanded += OnItemExpanded;
        ActiveTask.OnValueChangedFromTo += OnActiveTaskChanged;

        KeyInputManager.Instance.AddHandler(this);
        // Runs after every subscription is in place, choosing the task lists for the current mode
        // and requesting the first rebuild.
        OnModeChanged();
    }

    public void Dispose()
    {
        // Drops a rebuild still queued by RefreshRows, along with the handlers detached below.
        DelayCall.UniqueCalls.Remove(RefreshRowsDelayed);
        CurrentTasks.OnItemAdded -= OnCurrentTaskAdded;
        CurrentTasks.OnItemRemoved -= OnCurrentTaskRemoved;
        TaskTimeline.Mode.OnValueChanged -= OnModeChanged;
        TaskFilter.FilteredCakeTasks.OnCollectionModified -= OnFilteredTasksChanged;
        TaskFilter.FilteredGanttTasks.OnCollectionModified -= OnFilteredProgrammeTasksChanged;
        TaskTimelineItems.OnCollectionModified -= RefreshRows;
        TaskTimelineItems.OnExpanded -= OnItemExpanded;
        ActiveTask.OnValueChangedFromTo -= OnActiveTaskChanged;

        KeyInputManager.Instance.RemoveHandler(this);
    }

    private void OnCurrentTaskAdded(ProgrammeTask task)
    {
        SetBarCurrent(task, true);
    }

    private void OnCurrentTaskRemoved(ProgrammeTask task)
    {
        SetBarCurrent(task, false);
    }

    private void SetBarCurrent(ProgrammeTask task, bool isCurrent)
    {
        if (!TaskTimelineItems.TryGetValue(task, out TaskTimelineItem item))
            return;

        // In Cake mode a row's label shows the current task placed in it, so the label is swapped
        // in or replaced with a blank one; Gantt rows keep their task's own label.
        if (TaskTimeline.Mode.Value == TaskTimelineMode.Cake && FilteredTasks.Contains(task)
             && AllTimelineRows.TryGetValue(item.Bar.RowIndex, out TaskTimelineRow row))
        {
            row.Label = isCurrent ? item.Label : new() { IsBlank = true };
        }

        item.Bar.IsCurrent = isCurrent;
        TaskTimelineRows.ActiveBars.AddOrRemove(isCurrent, item.Bar);
    }

    private void OnActiveTaskChanged(ProgrammeTask from, ProgrammeTask to)
    {
        if (from != null && TaskTimelineItems.TryGetValue(from, out var fromItem))
        {
            fromItem.Label.IsSelected = false;
            fromItem.Bar.IsSelected = false;
        }

        if (to != null && TaskTimelineItems.TryGetValue(to, out var toItem))
        {
            toItem.Label.IsSelected = true;
            toItem.Bar.IsSelected = true;
        }

        // Row contents are unchanged; the modification event is raised so listeners pick up the
        // new IsSelected flags.
        TaskTimelineRows.AllRows.InvokeCollectionModified();
    }

    private void OnModeChanged()
    {
        switch (TaskTimeline.Mode.Value)
        {
            case TaskTimelineMode.Cake:
                FilteredTasks = TaskFilter.FilteredCakeTasks;
                AllTasks = TaskFilter.AllCakeTasks;
                break;

            case TaskTimelineMode.Gantt:
                FilteredTasks = TaskFilter.FilteredGanttTasks;
                AllTasks = TaskFilter.AllGanttTasks;
                break;

            // An unknown mode is logged and the previous task lists stay in place for the refresh
            // below.
            default:
                UtilityLogger.LogUnhandled(TaskTimeline.Mode.Value);
                break;
        }

        RefreshRows();
    }

    /// <summary>
    /// The Cake list triggers a rebuild only in Cake mode, and the Gantt list in any other mode, so
    /// changes to the list not being shown are ignored.
    /// </summary>
    private void OnFilteredTasksChanged()
    {
        if (TaskTimeline.Mode.Value == TaskTimelineMode.Cake)
            RefreshRows();
    }

    private void OnFilteredProgrammeTasksChanged()
    {
        if (TaskTimeline.Mode.Value != TaskTimelineMode.Cake)
            RefreshRows();
    }

    private void RefreshRows()
    {
        // The rebuild is handed to DelayCall.AddUnique instead of running here; Dispose removes
        // the same callback.
        DelayCall.AddUnique(RefreshRowsDelayed);
    }

    private void RefreshRowsDelayed()
    {
        // Rows from the previous layout are discarded before either layout runs; an empty or null
        // filtered list leaves nothing displayed.
        AllTimelineRows.Clear();
        if (FilteredTasks.IsNullOrEmpty())
        {
            TaskTimelineRows.AllRows.Clear();
            return;
        }

        switch (TaskTimeline.Mode.Value)
        {
            case TaskTimelineMode.Cake:
                SetCakeRows();
                break;

            case TaskTimelineMode.Gantt:
                SetGanttRows();
                break;

            default:
                UtilityLogger.LogUnhandled(TaskTimeline.Mode.Value);
                break;
        }
    }

    /// <summary>
    /// First-fit packing in FilteredTasks order: each bar goes into the lowest row whose last bar
    /// ends at or before this bar's start, otherwise into a new row. Example: A from 0 to 5, B from
    /// 3 to 8, C from 6 to 9 put A in row 0, B in a new row 1 because 5 is after 3, and C back in
    /// row 0 because 5 is not after 6. Only each row's last end is tracked, so a gap before it is
    /// never reused.
    /// </summary>
    private void SetCakeRows()
    {
        foreach (ProgrammeTask task in FilteredTasks)
        {
            TaskTimelineItem item = TaskTimelineItems.GetOrCreate(task);
            TaskTimelineBar bar = item.Bar;

            if (AllTimelineRows.Count < 1)
            {
                // The seed row's LastBarEnd of double.MinValue guarantees the first bar fits in
                // row 0.
                AllTimelineRows.Add(0, new() { Label = new() { IsBlank = true }, LastBarEnd = double.MinValue });
            }

            for (int i = 0; i < AllTimelineRows.Count; i++)
            {
                var row = AllTimelineRows[i];

                if (row.LastBarEnd <= bar.TaskRange.min)
                {
                    row.Bars.Add(bar);
                    row.LastBarEnd = bar.TaskRange.max;
                    bar.RowIndex = i;

                    // When several current bars share a row, the last one placed sets the label;
                    // rows without one keep a blank label.
                    if (bar.IsCurrent) row.Label = item.Label;

                    break;
                }
                else if (i == AllTimelineRows.Count - 1)
                {
                    var lastRow = new TaskTimelineRow() { LastBarEnd = bar.TaskRange.max };
                    lastRow.Label = bar.IsCurrent ? item.Label : new() { IsBlank = true };
                    lastRow.Bars.Add(bar);
                    AllTimelineRows.Add(i + 1, lastRow);
                    bar.RowIndex = i + 1;

                    break;
                }
            }
        }

        TaskTimelineRows.AllRows.SetContents(AllTimelineRows.Values);

    }

    /// <summary>
    /// The tree layout is used only when LeafTaskVisibility is Off. Any other state lists tasks
    /// sorted by date from their filtered roots.
    /// </summary>
    private void SetGanttRows()
    {
        if (TaskFilter.LeafTaskVisibility.Value == ThreePhaseState.Off)
        {
            SetGanttRowsHierarchical();
            return;
        }

        SetGanttRowsSorted();
    }

    private void SetGanttRowsHierarchical()
    {
        int index = 0;

        // Only tasks flagged IsRootTask start a tree, so a task is shown only if every task on its
        // path up to such a root is also in FilteredTasks.
        var roots = FilteredTasks.Where(t => t.IsRootTask);
        if (roots.IsNullOrEmpty())
        {
            TaskTimelineRows.AllRows.Clear();
            return;
        }

        // Collects the displayed rows; it comes from ObjectPool and is released once the displayed
        // list is set.
        var activeRows = ObjectPool.AcquireSet<TaskTimelineRow>();
        foreach (var root in roots)
        {
            AddRowWithSubtasks(root, ref index, activeRows, isRootTask: true, orderChildrenByDate: true);
        }

        // AllTimelineRows keeps every built row so a later expand can reveal hidden ones, while
        // only the active rows are displayed, in index order.
        TaskTimelineRows.AllRows.SetContents(AllTimelineRows.Values.Where(row => activeRows.Contains(row)));
        ObjectPool.Release(activeRows);
    }

    private void SetGanttRowsSorted()
    {
        int index = 0;

        // Here a task counts as a root when its parent is missing or filtered out, so children of
        // a hidden parent move up to the top level, ordered by start and then finish.
        var roots = FilteredTasks.Where(IsFilteredRootTask);
        if (roots.IsNullOrEmpty())
            return;

        var orderedRoots = roots.OrderBy(t => t.StartDateTime.Value.Ticks).ThenBy(t => t.FinishDateTime.Value.Ticks);

        var activeRows = ObjectPool.AcquireSet<TaskTimelineRow>();
        foreach (var root in orderedRoots)
        {
            AddRowWithSubtasks(root, ref index, activeRows, isRootTask: true, orderChildrenByDate: true);
        }

        TaskTimelineRows.AllRows.SetContents(AllTimelineRows.Values.Where(row => activeRows.Contains(row)));
        ObjectPool.Release(activeRows);
    }

    private bool IsFilteredRootTask(ProgrammeTask task)
    {
        return task.ParentTask == null || !FilteredTasks.Contains(task.ParentTask);
    }

    private TaskTimelineRow CreateAndAddRow(ProgrammeTask task, ref int index)
    {
        TaskTimelineItem item = TaskTimelineItems.GetOrCreate(task);
        // The row shares the item's label object, so later flag changes on the item show in the
        // row.
        TaskTimelineRow row = new TaskTimelineRow() { Label = item.Label };
        // Zeroed because AddRowWithSubtasks adds the subtree size back after the children are
        // built.
        row.Label.ChildCount = 0;
        item.Bar.RowIndex = index;
        // Indices come from a counter that restarts after AllTimelineRows is cleared, so keys are
        // unique and follow depth-first order; SortedDictionary.Add throws on a duplicate key.
        AllTimelineRows.Add(index, row);
        row.Bars.Add(item.Bar);
        index++;

        return row;
    }

    /// <summary>
    /// Depth-first, so a task's row is numbered before all of its descendants. activeRows is passed
    /// down only while this row is expanded; null makes a collapsed subtree build its rows without
    /// marking any as displayed.
    /// </summary>
    private TaskTimelineRow AddRowWithSubtasks(ProgrammeTask task, ref int index, HashSet<TaskTimelineRow> activeRows, bool isRootTask, bool orderChildrenByDate)
    {
        var root = CreateAndAddRow(task, ref index);

        if (root == null)
            return null;

        if (isRootTask)
            activeRows?.Add(root);

        IEnumerable<ProgrammeTask> childTasks;
        if (!orderChildrenByDate)
        {
            childTasks = task.ChildTasks.Where(t => FilteredTasks.Contains(t));
        }
        else
        {
            childTasks = task.ChildTasks
                            .Where(t => FilteredTasks.Contains(t))
                            .OrderBy(t => t.StartDateTime.Value.Ticks).ThenBy(t => t.FinishDateTime.Value.Ticks);
        }

        foreach (var child in childTasks)
        {
            if (FilteredTasks.Contains(child))
            {
                var childRow = AddRowWithSubtasks(child, ref index, root.Label.IsExpanded ? activeRows : null, false, orderChildrenByDate);

                if (childRow == null)
                    return null;

                // A child is displayed only when this row is expanded; the child's own children
                // then depend on the child's IsExpanded.
                if (root.Label.IsExpanded)
                    activeRows?.Add(childRow);

                root.ChildRows.Add(childRow);
                // ChildCount counts all descendants: a root with two children, one of which has a
                // child, gets (1 + 1) + (0 + 1) = 3.
                root.Label.ChildCount += childRow.Label.ChildCount + 1;
            }
        }

        return root;
    }

    /// <summary>
    /// Expands or collapses one row without a full rebuild. The affected descendant rows are added
    /// to or removed from the displayed set, which is then sorted back into index order through a
    /// reverse lookup, because a HashSet keeps no order. With Alt held, every descendant is
    /// included and gets the same expanded flag.
    /// </summary>
    private void OnItemExpanded(ProgrammeTask task, bool isExpanded)
    {
        // The row is found through the bar's RowIndex; the AllTimelineRows indexer throws
        // KeyNotFoundException when no row from the last rebuild has that index.
        HashSet<TaskTimelineRow> rowsAffected = SetExpandedAndGatherChildRows(AllTimelineRows[TaskTimelineItems[task].Bar.RowIndex], isExpanded, ModifierKeys.Alt);

        HashSet<TaskTimelineRow> displayedRows = new(TaskTimelineRows.AllRows);

        if (isExpanded)
            displayedRows.UnionWith(rowsAffected);
        else
            displayedRows.ExceptWith(rowsAffected);

        Dictionary<TaskTimelineRow, int> reverseLookup = AllTimelineRows.ToDictionary(x => x.Value, x => x.Key);

        var sortedList = displayedRows.OrderBy(row => reverseLookup[row]).ToList();

        TaskTimelineRows.AllRows.SetContents(sortedList, inOrder: true);

        if (TaskTimeline.Mode.Value == TaskTimelineMode.Gantt)
        {
            if (isExpanded)
            {
                EnsureParentsAreExpanded(task.ParentTask);
            }
        }
    }

    /// <summary>
    /// Ensures all parents of task are expanded, without expanding the row attached to it
    /// Used only for the Gantt chart
    /// </summary>
    private void EnsureParentsAreExpanded(ProgrammeTask task)
    {
        if (task == null)
            return;

        var item = TaskTimelineItems.GetItem(task);
        if (item != null)
        {
            item.Label.IsExpanded = true;
        }

        EnsureParentsAreExpanded(task.ParentTask);
    }

    /// <summary>
    /// Expands all parents of task
    /// </summary>
    private void ExpandParents(ProgrammeTask task)
    {
        if (task == null)
            return;

        // Recursing first expands the top-most ancestor before the ones below it, and only
        // ancestors still collapsed go through OnItemExpanded.
        ExpandParents(task.ParentTask);

        var item = TaskTimelineItems.GetItem(task);
        if (item != null)
        {
            if (!item.Label.IsExpanded)
                OnItemExpanded(task, true);
        }
    }

    private static HashSet<TaskTimelineRow> SetExpandedAndGatherChildRows(TaskTimelineRow row, bool isExpanded, bool recursive)
    {
        HashSet<TaskTimelineRow> expandedRows = new();
        SetExpandedAndGatherChildRows(expandedRows, row, isExpanded, recursive);
        return expandedRows;
    }

    /// <summary>
    /// Sets the flag on this row and collects its children, descending only into children already
    /// expanded unless recursive is set. Collapsing without Alt therefore also clears the flag on
    /// the expanded descendants it reaches.
    /// </summary>
    private static void SetExpandedAndGatherChildRows(HashSet<TaskTimelineRow> rows, TaskTimelineRow row, bool isExpanded, bool recursive)
    {
        row.Label.IsExpanded = isExpanded;
        foreach (var childRow in row.ChildRows)
        {
            rows.Add(childRow);
            if (childRow.Label.IsExpanded || recursive)
                SetExpandedAndGatherChildRows(rows, childRow, isExpanded, recursive);
        }
    }

    #region IKeyInputHandler

    KeyInputPriority IKeyInputHandler.KeyPriority => KeyInputPriority.Timeline;

    KeyCode[] IKeyInputHandler.KeysHandled { get; } = new[] { KeyCode.F };

    void IKeyInputHandler.OnKeyEvent(KeyInputEvent keyEvent)
    {
        // Acts on Shift+F key down only, when a task is active, and marks the event used.
        if (keyEvent.Key == KeyCode.F && keyEvent.Phase == KeyInputPhase.Down && ActiveTask.Value != null && ModifierKeys.Shift)
        {
            FocusTask(ActiveTask.Value);
            keyEvent.Use();
        }
    }

    public void FocusTask(ProgrammeTask task)
    {
        var taskItem = TaskTimelineItems.GetItem(task);
        if (taskItem == null)
        {
            Log.Warning("Cannot Focus on " + task.Name + ", not found in timeline items");
            return;
        }

        // Ancestors are expanded first so the task's row is in the displayed list searched below.
        ExpandParents(task.ParentTask);

        // This is the position in the displayed list, which can differ from the AllTimelineRows
        // key when rows above are hidden.
        var rowIndex = TaskTimelineRows.AllRows.FindIndex(row => row.Bars.Contains(taskItem.Bar));
        if (rowIndex < 0)
        {
            Log.Warning("Cannot Focus on " + task.Name + ", not found in current timeline rows");
            return;
        }

        var normalizedPos = TaskTimelineBarView.GetNormalizedRowPosition(rowIndex);

        TaskTimeline.ScrollToVerticalNormalizedPosition.ForceSetValue(normalizedPos);
        HorizontalMinMaxScrollbar.FocusTargetBounds(taskItem.Bar.TaskRange);
    }

    #endregion
}
