/// <summary>
/// One undoable action. Undo and Redo return false when the action could not be applied.
/// </summary>
public interface IUndoRedoEvent : IHasDependencies
{
    bool Undo();
    bool Redo();
}
