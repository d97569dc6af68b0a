/*
 * Drives a recycling list of row labels from the injected rows. Any change to the row collection
 * or to the active bars refreshes the whole row range, and each item is filled from the row at its
 * index. It also exposes the normalized scroll position of a row's top.
 */
using System.Collections.Generic;
using UnityEngine;

public interface IResourceTimelineLabelsView
{
    float GetNormalizedRowPosition(int rowIndex);
}

public class ResourceTimelineLabelsView : MonoBehaviour, IResourceTimelineLabelsView
{
    [field: Header("Recycling List View")]
    [field: SerializeField] public RecyclingListView RecyclingList { get; private set; }

    [Inject] public readonly IResourceTimelineRows Rows;

    protected virtual void OnEnable()
    {
        Rows.AllRows.OnCollectionModified += OnRowsModified;

        Rows.ActiveBars.AddEvents(UpdateLabel, UpdateLabel);

        RecyclingList.ItemCallback = OnItemCallback;
        // Syncs once on enable, because changes made while the view was disabled raised no
        // callback here.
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

    /// <summary>
    /// Registered for both ActiveBars callbacks. The bar argument is ignored and the whole row
    /// range is refreshed.
    /// </summary>
    private void UpdateLabel(ResourceTimelineBar bar) => RecyclingList.Refresh(0, RecyclingList.RowCount);

    public float GetNormalizedRowPosition(int rowIndex) => RecyclingList.GetRowScrollPositionTop(rowIndex);

    private void OnItemCallback(RecyclingListViewItem item, int index)
    {
        ResourceTimelineLabelView view = (ResourceTimelineLabelView)item;
        ResourceTimelineRow row = Rows.AllRows[index];
        view.Data.ForceSetValue(row.Label);
    }
}
