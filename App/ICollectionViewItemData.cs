/// <summary>
/// Exposes selectable and thumbnail in an abstract way.
/// </summary>
public interface ICollectionViewItemData
{
    /// <summary>
    /// Name shown for the item in a collection view.
    /// </summary>
    string Name { get; }
    ISelectable Selectable { get; }
    IThumbnail Thumbnail { get; }
}
