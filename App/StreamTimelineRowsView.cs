/*
 * Feeds IStreamTimelineRows into a recycling list while the view is enabled. The row count follows
 * AllRows, and changes to ActiveBars redraw rows without changing the count. Each visible slot is
 * filled through OnItemCallback with its row and the current view bounds.
 */
using UnityEngine;
using System;
using Zenject;

public class StreamTimelineRowsView : MonoBehaviour, IStreamTimelineRowsView
{
    [field: SerializeField] public RecyclingListView RecyclingList { get; private set; }

    [Inject] public IStreamTimelineRows StreamTimelineRows;
    [Inject] public ITimeSpanView TimeSpanView;

    public event Action<StreamTimelineRowView> OnRowUpdated;
    
    protected virtual void OnEnable()
    {
        StreamTimelineRows.AllRows.OnCollectionModified += OnRowsModified;
        StreamTimelineRows.ActiveBars.OnCollectionModified += RefreshAll;
        
        // This is assigned before OnRowsModified so that the refresh it triggers can fill the
        // items.
        RecyclingList.ItemCallback = OnItemCallback;
        
        OnRowsModified();
    }

    protected virtual void OnDisable()
    {
        StreamTimelineRows.AllRows.OnCollectionModified -= OnRowsModified;
        StreamTimelineRows.ActiveBars.OnCollectionModified -= RefreshAll;
    }

    private void OnRowsModified()
    {
        RecyclingList.RowCount = StreamTimelineRows.AllRows.Count;
        
        RefreshAll();
    }

    public void RefreshAll()
    {
        RecyclingList.Refresh(0, RecyclingList.RowCount);
    }
    
    private void OnItemCallback(RecyclingListViewItem item, int index)
    {
        // The cast assumes the list's item prefab is a StreamTimelineRowView.
        var rowView = (StreamTimelineRowView) item;
        var row = StreamTimelineRows.AllRows[index];
        
        rowView.SetItem(TimeSpanView.ViewBounds, row);
        
        OnRowUpdated?.Invoke(rowView);
    }
}
