/// <summary>
/// An observable value tied to a selection, its source, and whether that source is selected.
/// </summary>
public interface ILastSelectedProxy<T> : IReadOnlyEventfulValue<T> {
   ISelection Selection { get; }
   ISelectable Source { get; }
   bool IsSourceSelected { get; }
}
