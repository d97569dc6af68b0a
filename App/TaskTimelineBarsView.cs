/*
 * Keeps the recycling list of task bar rows in step with the row data and the timeline modes.
 * OnEnable subscribes to the view bounds, the row collection, active bar changes and the sub-task,
 * editing and trimming flags, and each of these refreshes every row; OnDisable removes the same
 * handlers. The list's ItemCallback binds each recycled item to the row at its index, with the
 * current period and flags.
 */
using System.Collections.Generic;
using Zenject;
using UnityEngine;

public class TaskTimelineBarsView : MonoBehaviour, ITaskTimelineBarsView
{
    [field: Header("Recycling List View")]
    [field: SerializeField]
    public RecyclingListView RecyclingList { get; private set; }

    // Properties
    private DateTimePeriod DateRange => TimeSpanView.ViewBounds.Value;

    // Dependencies
    [Inject] public IProjectTimeline ProjectTimeline;
    [Inject] public ITimeSpanView TimeSpanView;
    [Inject] public ITaskTimelineRows TaskTimelineRows;
    [Inject] public ITaskTimeline TaskTimeline;
    [Inject] public ITaskTimelineSettings TaskTimelineSettings;

    protected virtual void OnEnable()
    {
        TimeSpanView.ViewBounds.OnValueChanged += RefreshAll;
        TaskTimelineRows.AllRows.OnCollectionModified += OnRowsModified;
        TaskTimelineRows.ActiveBars.OnItemAdded += OnRefreshBars;
        TaskTimelineRows.ActiveBars.OnItemRemoved += OnRefreshBars;
        TaskTimeline.IsCreatingSubTasks.OnValueChanged += RefreshAll;
        TaskTimelineSettings.IsEditingTasks.OnValueChanged += RefreshAll;
        TaskTimeline.IsTrimming.OnValueChanged += RefreshAll;

        RecyclingList.ItemCallback = OnItemCallback;

        // Syncs row count and content right away rather than waiting for the first change.
        OnRowsModified();
    }

    protected virtual void OnDisable()
    {
        TimeSpanView.ViewBounds.OnValueChanged -= RefreshAll;
        TaskTimelineRows.AllRows.OnCollectionModified -= OnRowsModified;
        TaskTimelineRows.ActiveBars.OnItemAdded -= OnRefreshBars;
        TaskTimelineRows.ActiveBars.OnItemRemoved -= OnRefreshBars;
        TaskTimeline.IsCreatingSubTasks.OnValueChanged -= RefreshAll;
        TaskTimelineSettings.IsEditingTasks.OnValueChanged -= RefreshAll;
        TaskTimeline.IsTrimming.OnValueChanged -= RefreshAll;
    }

    private void OnRowsModified()
    {
        // Row count is set before the refresh so that the list refreshes the new number of rows.
        RecyclingList.RowCount = TaskTimelineRows.AllRows.Count;

        RefreshAll();
    }

    private void OnRefreshBars(TaskTimelineBar bar)
    {
        RefreshAll();
    }

    private void RefreshAll()
    {
        // Refreshes the whole range of rows, so every mode or bound change rebinds every item.
        RecyclingList.Refresh(0, RecyclingList.RowCount);
    }

    public float GetNormalizedRowPosition(int rowIndex)
    {
        return RecyclingList.GetRowScrollPositionTop(rowIndex);
    }

    private void OnItemCallback(RecyclingListViewItem item, int index)
    {
        // Items in this list are expected to be TaskTimelineBarView; the index is the row's index
        // in AllRows.
        var timelineBarView = item as TaskTimelineBarView;
        var timelineRowData = TaskTimelineRows.AllRows[index];
        timelineBarView.SetItem(
            timelineRowData,
            DateRange,
            TaskTimeline.IsTrimming,
            TaskTimelineSettings.IsEditingTasks,
            TaskTimeline.IsCreatingSubTasks
            );
    }
}
