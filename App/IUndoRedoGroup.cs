using System;

public interface IUndoRedoGroup: IUndoRedoEvent, IHasDependencies
{
    /// <summary>
    /// Temporarily makes a group Current and restores the previous one on Dispose. Nested contexts
    /// must be disposed in reverse order of creation.
    /// </summary>
    public readonly struct Context : IDisposable
    {
        public readonly IUndoRedoGroup Previous;

        public Context(IUndoRedoGroup group)
        {
            Previous = Current;
            Current = group;
        }

        public void Dispose()
        {
            Current = Previous;
        }
    }

    /// <summary>
    /// The last pushed undo/redo context
    /// </summary>
    public static IUndoRedoGroup Current { get; private set; }

    int Count { get; }
    void Add(IUndoRedoEvent undoRedoEvent);
    void Remove(IUndoRedoEvent undoRedoEvent);
    void RemoveWhere(Predicate<IUndoRedoEvent> shouldRemove);
    bool Contains(IUndoRedoEvent undoRedoEvent);
}

public static class UndoRedoExtensions
{
    /// <summary>
    /// Calls Redo() and returns this if the action succeeded or null if it did not
    /// </summary>
    /// <param name="undoRedoEvent"></param>
    /// <returns>undoRedoEvent or null</returns>
    public static IUndoRedoEvent Do(this IUndoRedoEvent undoRedoEvent)
    {
        // Returns null on failure, so callers can skip recording an action that did not take
        // effect.
        if (!undoRedoEvent.Redo())
        {
            return null;
        }

        return undoRedoEvent;
    }

    /// <summary>
    /// Meant for a using block, so Current reverts when the block ends.
    /// </summary>
    public static IUndoRedoGroup.Context OpenContext(this IUndoRedoGroup group)
    {
        return new IUndoRedoGroup.Context(group);
    }
}
