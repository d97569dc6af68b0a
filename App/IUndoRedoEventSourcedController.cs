/// <summary>
/// Records sent events with the event data that undoes them.
/// </summary>
public interface IUndoRedoEventSourcedController
{
    void RegisterEvent<TData>(IEvent redoEvent, TData undoData, IUndoRedoGroup group) where TData : class, IEventData;
    void UnRegisterEvent(IUndoRedoEvent undoRedoEvent);
    void SendEventWithUndo<TData>(string objectId, TData data, IEventData undo) where TData : class, IEventData;
}
