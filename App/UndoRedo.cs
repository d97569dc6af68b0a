/*
 * Keeps a linear history of undoable events with a cursor, UndoCount: entries below it can be
 * undone and entries from it onward can be redone. Undo and Redo move the cursor one step and drop
 * any event that reports failure. Every change that moves the cursor refreshes CanUndo and
 * CanRedo.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UndoRedo : IUndoRedo
{
  public static bool LogEvents => IEventService.LogEvents.Value;
  public int UndoCount { get; private set; }
  public int RedoCount => AllEvents.Count - UndoCount;
  public EventfulValue<bool> CanUndo { get; } = new EventfulValue<bool>();
  public EventfulValue<bool> CanRedo { get; } = new EventfulValue<bool>();

  /// <summary>
  /// Count is the size of the AllEvents list
  /// </summary>
  int IUndoRedoGroup.Count => AllEvents.Count;

  string[] IHasDependencies.DependencyGuids => null;

  private readonly List<IUndoRedoEvent> AllEvents = new List<IUndoRedoEvent>(100);
  
  public int Capacity
  {
    get => AllEvents.Capacity;
    set => AllEvents.Capacity = value;
  }

  public bool Undo()
  {
    // Steps back past events whose Undo returns false and removes them. Example: [A,B,C] with
    // UndoCount 3 where C fails: C is removed and UndoCount stays 2, then B succeeds and UndoCount
    // ends at 1.
    while (UndoCount > 0)
    {
      UndoCount--;
      var undoRedoEvent = AllEvents[UndoCount];
      if (LogEvents) Log.Message($"Undo {undoRedoEvent}");
      if (undoRedoEvent.Undo())
      {
        OnCountChanged();
        return true;
      }
      else
      {
        RemoveAt(UndoCount);
      }
    }

    OnCountChanged();
    return false;
  }
  
  public bool Redo()
  {
    while (RedoCount > 0)
    {
      var undoRedoEvent = AllEvents[UndoCount];
      // The cursor advances before Redo, so a failed event sits at UndoCount - 1, and RemoveAt
      // moves the cursor back over it.
      UndoCount++;
      if (LogEvents) Log.Message($"Redo {undoRedoEvent}");
      if (undoRedoEvent.Redo())
      {
        OnCountChanged();
        return true;
      }
      else
      {
        RemoveAt(UndoCount - 1);
      }
    }
    
    OnCountChanged();
    return false;
  }

  private void OnCountChanged()
  {
    CanUndo.Value = UndoCount > 0;
    CanRedo.Value = RedoCount > 0;
  }

  public bool Contains(IUndoRedoEvent undoRedoEvent) => AllEvents.Contains(undoRedoEvent);

  public void Add(IUndoRedoEvent undoRedoEvent)
  {
    // A new event discards everything that could still be redone, even when the event is null.
    AllEvents.RemoveRange(UndoCount, RedoCount);
    if (undoRedoEvent != null)
    {
      // When the list is full, the oldest entry is dropped so it never grows past Capacity; with
      // 100 slots, the 101st event evicts the first.
      if (AllEvents.Count == AllEvents.Capacity)
      {
        AllEvents.RemoveAt(0);
      }
      AllEvents.Add(undoRedoEvent);
      UndoCount = AllEvents.Count;
    }
    OnCountChanged();
  }

  public void Remove(IUndoRedoEvent undoRedoEvent)
  {
    if (undoRedoEvent == null) return;
    var index = AllEvents.LastIndexOf(undoRedoEvent);
    if (index >= 0)
    {
      RemoveAt(index);
    }
  }
  
  private void RemoveAt(int index)
  {
    AllEvents.RemoveAt(index);
    // Only removals below the cursor shift it, which keeps UndoCount pointing at the same
    // next-to-redo entry.
    if (UndoCount > index)
    {
      UndoCount--;
    }
  }

  public void RemoveWhere(Predicate<IUndoRedoEvent> shouldRemove)
  {
    // Walks backward so that removing an entry does not shift the indices still to be visited.
    for (var index = AllEvents.Count - 1; index >= 0; index--)
    {
      if (shouldRemove(AllEvents[index]))
      {
        RemoveAt(index);
      }
    }
    OnCountChanged();
  }

  public void ClearRedo()
  {
    AllEvents.RemoveRange(UndoCount, RedoCount);
    OnCountChanged();
  }
}
