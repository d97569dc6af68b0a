/// <summary>
/// An undo/redo event with dependencies that also exposes its group and object ID.
/// </summary>
public interface IUndoRedoEventSourced : IUndoRedoEvent, IHasDependencies
{
    IUndoRedoGroup Group { get; }
    string ObjectId { get; }
}
