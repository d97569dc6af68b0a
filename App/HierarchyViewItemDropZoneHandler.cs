/// <summary>
/// A drop zone for hierarchy rows that takes the item being dragged from the reorder drag handler's
/// static current item.
/// </summary>
public sealed class HierarchyViewItemDropZoneHandler : ItemDropZoneHandler<HierarchyViewItem>
{
    protected override HierarchyViewItem CurrentDraggingItem => ReorderDragHandler<HierarchyViewItem>.CurrentDraggingItem;
}
