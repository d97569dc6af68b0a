using System;
using System.Collections.Generic;

/// <summary>
/// Links undo history to server events. Undo and redo are sent as events, and outside edits prune
/// affected history.
/// </summary>
public class UndoRedoEventSourcedController : IUndoRedoEventSourcedController
{
  public readonly IUndoRedo UndoRedo;
  public readonly IEventSourcingApi EventSourcingApi;
  public readonly IProjectController ProjectController;

  /// <summary>
  /// An UndoRedoEventSourced is registered and added to the UndoRedo.<br/>
  /// <br/>
  /// If it becomes accepted and then received, it remains added.<br/>
  /// <br/>
  /// If it becomes rejected, we can no longer undo/redo, so we remove it from the UndoRedo.
  /// </summary>
  private readonly Dictionary<ulong, IUndoRedoEventSourced> PendingEvents = new Dictionary<ulong, IUndoRedoEventSourced>();
  
  /// <summary>
  /// IEventSourcingApi.SendEvent first, then adds to this, before the Result.Received is sent.
  /// 
  /// So a received event being in this means that it was originally
  /// sent by us.
  /// </summary>
  private readonly HashSet<ulong> SentEventIds = new HashSet<ulong>();

  public UndoRedoEventSourcedController(IUndoRedo undoRedo, IEventSourcingApi eventSourcingApi, IProjectController projectController)
  {
    UndoRedo = undoRedo;
    EventSourcingApi = eventSourcingApi;
    ProjectController = projectController;

    EventSourcingApi.OnEventReceived += OnEventReceived;
  }

  public void Dispose()
  {
    EventSourcingApi.OnEventReceived -= OnEventReceived;
  }

  public void RegisterEvent<TData>(IEvent redoEvent, TData undoData, IUndoRedoGroup group) where TData : class, IEventData
  {
    // An event whose type and ids cannot be set gets no undo entry, and neither does one whose
    // undo counterpart cannot be prepared.
    if (!redoEvent.TrySetTypeAndIdsFromKey())
    {
      return;
    }

    if (!EventSourcingApi.TryPrepareEvent(redoEvent.ObjectId, undoData, out var undoEvent))
    {
      return;
    }

    var undoRedoEvent = new UndoRedoEventSourced<TData>(this, group, undoEvent, redoEvent);
    // Keyed by redo event id. Adding the same id twice throws.
    PendingEvents.Add(redoEvent.Id, undoRedoEvent);

    // The redo tail is dropped when the event is registered, not when the server confirms it.
    UndoRedo.ClearRedo();
    // A group enters history once, when its first event registers, before that event is confirmed.
    if (group != null && !UndoRedo.Contains(group))
    {
      UndoRedo.Add(group);
    }
  }

  public void UnRegisterEvent(IUndoRedoEvent undoRedoEvent)
  {
    UndoRedo.Remove(undoRedoEvent);
  }

  internal bool SendEvent(IEvent iEvent)
  {
    // The returned id is stored so that its echo is not taken as an outside change.
    EventSourcingApi.SendEvent(iEvent, result => SentEventIds.Add(result.Id), null);
    return true;
  }

  public void SendEventWithUndo<TData>(string objectId, TData data, IEventData undo) where TData : class, IEventData
  {
    // The group is captured now, because the callback may run after the current group has closed.
    var group = IUndoRedoGroup.Current;
    EventSourcingApi.SendEvent(objectId, data, undo == null ? null : iEvent =>
    {
      RegisterEvent(iEvent, undo, group);
    });
  }

  private void OnEventReceived(IEvent receivedEvent)
  {
    // Events for other projects are ignored.
    if (receivedEvent.ProjectId != ProjectController.ProjectDataGuid)
    {
      return;
    }

    var eventId = receivedEvent.Id;

    //
    // If the event was sent by us and received, nothing happens.
    // We already registered it in RegisterEvent
    //

    if (SentEventIds.Remove(eventId))
    {
      // event has been sent by us
      return;
    }
    
    // A confirmed pending event enters history now, either at the top level or inside the group it
    // was recorded in.
    if (PendingEvents.TryGetValue(eventId, out var pendingEvent))
    {
      // event has been accepted by the server, so it is added permanently
      PendingEvents.Remove(eventId);
      if (pendingEvent.Group == null)
      {
        UndoRedo.Add(pendingEvent);
      }
      else
      {
        pendingEvent.Group.Add(pendingEvent);
      }
    }
    else
    {
      // remove matching events from UndoRedo
      // A <- B <- C received
      // Undo A
      // C received
      // stack should be A <- B
      // (B is a "later" event compared to A, since ProjectData
      // must be complete at A to set at B)

      bool ShouldRemove(IUndoRedoEvent undoRedoEvent)
      {
        // Any undo entry for the same object is dropped, since its stored state may no longer
        // match the server.
        if (undoRedoEvent is IUndoRedoEventSourced undoRedoEventSourced)
        {
          // removed from undoRedo if this event's objectId is the same
          return receivedEvent.ObjectId == undoRedoEventSourced.ObjectId;
        }
        if (undoRedoEvent is IUndoRedoGroup group)
        {
          // Recurses into groups and removes the group itself once it is empty.
          group.RemoveWhere(ShouldRemove);
          // removed if group becomes empty
          return group.Count == 0;
        }
        return false;
      }

      UndoRedo.RemoveWhere(ShouldRemove);
    }
  }
}
