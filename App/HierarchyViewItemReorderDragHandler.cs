/// <summary>
/// Binds the generic reorder drag handler to hierarchy rows, so its static drag events and current
/// item are typed as HierarchyViewItem.
/// </summary>
public sealed class HierarchyViewItemReorderDragHandler : ReorderDragHandler<HierarchyViewItem>
{
}
