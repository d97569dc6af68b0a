/*
 * Fills a recycling list with row views from the injected rows and keeps their keyframe preview
 * marker at the current day. Row collection changes reset the row count. Bar changes and
 * animation-mode changes refresh every item, while changes to the current date or view bounds only
 * move the marker on existing items. Every filled item is announced through OnRowUpdated.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

public class ResourceTimelineRowsView : MonoBehaviour, IResourceTimelineRowsView
{
    [InjectAttribute] public IResourceTimelineRows ResourceTimelineRows;
    [InjectAttribute] public IResourceTimeline ResourceTimeline;
    [InjectAttribute] public ITimeSpanView TimeSpanView;
    [InjectAttribute] public IProjectTimeline ProjectTimeline;

    public event Action<ResourceTimelineRowView> OnRowUpdated;

    [field: Header("Recycling List View")]
    [field: SerializeField] public RecyclingListView RecyclingList { get; private set; }

    private double _normalizedPreviewPosition;

    protected virtual void OnEnable()
    {
        ResourceTimelineRows.AllRows.OnCollectionModified += OnRowsModified;
        ResourceTimelineRows.ActiveBars.OnCollectionModified += RefreshAll;

        ProjectTimeline.CurrentDateTime.OnValueChanged += UpdateDiamondPreview;
        TimeSpanView.ViewBounds.OnValueChanged += UpdateDiamondPreview;
        ResourceTimeline.IsAnimationMode.OnValueChanged += RefreshAll;
        
        RecyclingList.ItemCallback = OnItemCallback;

        // The preview position is computed before the first refresh because OnItemCallback passes
        // it to each row.
        CalculatePreviewPosition();
        OnRowsModified();
    }

    protected virtual void OnDisable()
    {
        ResourceTimelineRows.AllRows.OnCollectionModified -= OnRowsModified;
        ResourceTimelineRows.ActiveBars.OnCollectionModified -= RefreshAll;

        ProjectTimeline.CurrentDateTime.OnValueChanged -= UpdateDiamondPreview;            
        TimeSpanView.ViewBounds.OnValueChanged -= UpdateDiamondPreview;
        ResourceTimeline.IsAnimationMode.OnValueChanged -= RefreshAll;
    }

    private void OnRowsModified()
    {
        RecyclingList.RowCount = ResourceTimelineRows.AllRows.Count;
        RefreshAll();
    }

    public void RefreshAll() => RecyclingList.Refresh(0, RecyclingList.RowCount);

    private void OnItemCallback(RecyclingListViewItem item, int index)
    {
        ResourceTimelineRowView view = (ResourceTimelineRowView)item;
        ResourceTimelineRow row = ResourceTimelineRows.AllRows[index];
        // The animation-mode value becomes the row's showKeyframes flag.
        view.SetItem(row, ResourceTimeline.IsAnimationMode, _normalizedPreviewPosition);

        OnRowUpdated?.Invoke(view);
    }

    private void UpdateDiamondPreview()
    {
        CalculatePreviewPosition();

        for (int i = 0; i < RecyclingList.RowCount; i++)
        {
            // The type check skips indices for which GetRowItem returns no row view.
            if (RecyclingList.GetRowItem(i) is ResourceTimelineRowView view)
                view.UpdatePreviewDiamond(_normalizedPreviewPosition);
        }
    }

    private void CalculatePreviewPosition()
    {
        DateTime dateTime = ProjectTimeline.CurrentDateTime.Value;
        // The date is trimmed by day before InverseLerp maps it into the visible bounds; for
        // example, a day halfway across the view gives 0.5.
        DateTimeTrimExtensions.TrimDate(DateTimeTrim.Day, ref dateTime);
        _normalizedPreviewPosition = TimeSpanView.ViewBounds.Value.InverseLerp(dateTime);
    }
}
