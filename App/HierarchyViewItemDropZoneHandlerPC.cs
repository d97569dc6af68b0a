/// <summary>
/// Drop zone that takes its dragged row from the reorder drag handler.
/// </summary>
public sealed class HierarchyViewItemDropZoneHandlerPC : ItemDropZoneHandler<HierarchyViewItemPC>
{
    protected override HierarchyViewItemPC CurrentDraggingItem => ReorderDragHandler<HierarchyViewItemPC>.CurrentDraggingItem;
}
