/*
 * Fills a recycling list with the timeline's labels. The row count follows the full row
 * collection, and each visible slot shows the label of the row at its index. Any change to the
 * rows, or to bars in the active bar set, redraws every row. It also converts a row index into the
 * scroll position used for focus scrolling.
 */
using UnityEngine;
using Zenject;

public class StreamTimelineLabelsView : MonoBehaviour, IStreamTimelineLabelsView
{
    [Inject] public readonly IStreamTimelineRows Rows;

    [field: Header("Recycling List View"), SerializeField]
    public RecyclingListView RecyclingList { get; private set; }
    
    protected virtual void OnEnable()
    {
        Rows.AllRows.OnCollectionModified += OnRowsModified;
        // Both AddEvents callbacks are UpdateLabel, and OnDisable removes the same pair.
        Rows.ActiveBars.AddEvents(UpdateLabel, UpdateLabel);
        
        RecyclingList.ItemCallback = OnItemCallback;
        // Runs once on enable so the list matches rows that existed before subscribing.
        OnRowsModified();
    }

    protected virtual void OnDisable()
    {
        Rows.AllRows.OnCollectionModified -= OnRowsModified;
        Rows.ActiveBars.RemoveEvents(UpdateLabel, UpdateLabel);
    }

    private void OnRowsModified()
    {
        RecyclingList.RowCount = Rows.AllRows.Count;
        RecyclingList.Refresh(0, RecyclingList.RowCount);
    }

    private void UpdateLabel(StreamTimelineBar bar)
    {
        // The bar argument is ignored, so any bar change refreshes the whole visible range.
        RecyclingList.Refresh(0, RecyclingList.RowCount);
    }

    public float GetNormalizedRowPosition(int rowIndex)
    {
        return RecyclingList.GetRowScrollPositionTop(rowIndex);
    }

    private void OnItemCallback(RecyclingListViewItem item, int index)
    {
        // The cast requires the list's items to be StreamTimelineLabelView, otherwise it throws
        // InvalidCastException.
        var typedItem = (StreamTimelineLabelView)item;
        var row = Rows.AllRows[index];

        // Recycled slots are reused for different rows, so the label is assigned again on every
        // callback.
        typedItem.Data.ForceSetValue(row.Label);
    }
}
