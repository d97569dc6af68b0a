/*
 * Keeps a recycling list of row labels in step with the shared row collection. OnEnable subscribes
 * to row, bar and edit-mode changes, installs the item callback, then sizes and refreshes the
 * list; OnDisable removes the same subscriptions. Each bound row goes through OnItemCallback,
 * which passes the current mode, edit flag and leaf flag to the label's SetItem.
 */
using UnityEngine;
using Zenject;

/// <summary>
/// Drives the recycling list of row labels, mirroring the bars view row count.
/// </summary>
public class TaskTimelineLabelsView : MonoBehaviour
{
    [field: Header("Recycling List View")]
    [field: SerializeField]
    public RecyclingListView RecyclingList { get; private set; }

    [Inject] public readonly ITaskTimelineRows TaskTimelineRows;
    [Inject] public readonly ITaskFilter TaskFilter;
    [Inject] public readonly ITaskTimeline TaskTimeline;
    [Inject] public readonly ITaskTimelineSettings TaskTimelineSettings;

    protected virtual void OnEnable()
    {
        TaskTimelineRows.AllRows.OnCollectionModified += OnRowsModified;
        TaskTimelineRows.ActiveBars.OnItemAdded += UpdateLabel;
        TaskTimelineRows.ActiveBars.OnItemRemoved += UpdateLabel;
        TaskTimelineSettings.IsEditingTasks.OnValueChanged += RefreshAll;

        // The callback is installed before OnRowsModified so the refresh that call triggers can
        // bind rows.
        RecyclingList.ItemCallback = OnItemCallback;

        OnRowsModified();
    }

    protected virtual void OnDisable()
    {
        TaskTimelineRows.AllRows.OnCollectionModified -= OnRowsModified;
        TaskTimelineRows.ActiveBars.OnItemAdded -= UpdateLabel;
        TaskTimelineRows.ActiveBars.OnItemRemoved -= UpdateLabel;
        TaskTimelineSettings.IsEditingTasks.OnValueChanged -= RefreshAll;
    }

    private void OnRowsModified()
    {
        // RowCount is set before refreshing so the refresh covers the new range.
        RecyclingList.RowCount = TaskTimelineRows.AllRows.Count;

        RefreshAll();
    }

    /// <summary>
    /// In Dot mode only the bar's own row is rebuilt; other modes refresh every visible row.
    /// </summary>
    private void UpdateLabel(TaskTimelineBar bar)
    {
        if (TaskTimeline.Mode.Value == TaskTimelineMode.Dot)
        {
            RecyclingList.RefreshRow(bar.RowIndex);
        }
        else
        {
            RefreshAll();
        }
    }

    private void RefreshAll()
    {
        // The range runs from 0 over RowCount rows, so it covers every row.
        RecyclingList.Refresh(0, RecyclingList.RowCount);
    }

    private void OnItemCallback(RecyclingListViewItem item, int index)
    {
        var labelItem = item as TaskTimelineLabelView;
        // The index reads AllRows directly, so it relies on RowCount matching AllRows.Count, which
        // OnRowsModified keeps.
        var labelData = TaskTimelineRows.AllRows[index];
        // Leaf mode is on only when LeafTaskVisibility is exactly True.
        labelItem.SetItem(labelData.Label, TaskTimeline.Mode.Value, TaskTimelineSettings.IsEditingTasks.Value, TaskFilter.LeafTaskVisibility.Value == ThreePhaseState.Positive);
    }
}
