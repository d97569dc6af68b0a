/// <summary>
/// Reorder drag handler typed for hierarchy rows.
/// </summary>
public sealed class HierarchyViewItemReorderDragHandlerPC : ReorderDragHandler<HierarchyViewItemPC> { }
