/// <summary>
/// Snapshot returned by FileLibrarian: the item, its resolved absolute path and whether the file is
/// older than DateModified; ApplyDateModifiedToFile sets the file's time to that date.
/// </summary>
public readonly struct FileLibraryItemState<TItem> where TItem : FileLibraryItem, new()
{
    public readonly TItem Item;
    public readonly string AbsolutePath;
    public readonly bool IsOutOfDate;

    public FileLibraryItemState(TItem item, string absolutePath, bool isOutOfDate)
    {
        Item = item;
        AbsolutePath = absolutePath;
        IsOutOfDate = isOutOfDate;
    }

    public void ApplyDateModifiedToFile()
    {
        FileUtilities.SetLastWriteTimeUtc(AbsolutePath, Item.DateModified);
    }
}
