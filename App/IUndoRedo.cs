using System;

/// <summary>
/// A linear undo/redo history of undoable actions; undoing or redoing it steps through the history.
/// </summary>
public interface IUndoRedo : IUndoRedoGroup
{
    EventfulValue<bool> CanUndo { get; }
    EventfulValue<bool> CanRedo { get; }

    bool Contains(IUndoRedoEvent undoRedoEvent);
    void Add(IUndoRedoEvent undoRedoEvent);
    void Remove(IUndoRedoEvent undoRedoEvent);
    void RemoveWhere(Predicate<IUndoRedoEvent> shouldRemove);
    void ClearRedo();
}
