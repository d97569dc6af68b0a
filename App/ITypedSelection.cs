/// <summary>
/// An eventful set of T built over an ISelection Base that reports whether it holds the entire
/// selection.
/// </summary>
public interface ITypedSelection<T> : IEventfulHashSet<T>
{
    ISelection Base { get; }
    bool ContainsEntireSelection { get; }
}
