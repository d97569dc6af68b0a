
/// <summary>
/// Undoes and redoes by sending the prepared undo or redo event through the controller, whose
/// SendEvent reports true. ObjectId comes from the undo event, and Group holds the group the entry
/// belongs to, which may be null.
/// </summary>
public class UndoRedoEventSourced<TData> : IUndoRedoEventSourced where TData : class, IEventData
{
  public readonly UndoRedoEventSourcedController Controller;
  public readonly IEvent UndoEvent;
  public readonly IEvent RedoEvent;

  public IUndoRedoGroup Group { get; }
  public string[] DependencyGuids { get; }

  public UndoRedoEventSourced(UndoRedoEventSourcedController controller, IUndoRedoGroup group, IEvent undo, IEvent redo, params string[] dependencyGuids)
  {
    Controller = controller;
    Group = group;
    UndoEvent = undo;
    RedoEvent = redo;
    DependencyGuids = dependencyGuids;
  }
  
  public bool Undo() => Controller.SendEvent(UndoEvent);
  public bool Redo() => Controller.SendEvent(RedoEvent);
  public string ObjectId => UndoEvent.ObjectId;
}
