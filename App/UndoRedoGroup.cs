/*
 * Bundles events so they undo and redo as a single entry, using a flag to track whether the group
 * is currently undone so that neither step repeats. Events added while the group is undone are
 * undone at once, keeping them in step with the rest. OpenFirstContext reuses the current group's
 * context when one exists. The static Add folds events into a single entry, wrapping two plain
 * events in a new group.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class UndoRedoGroup : IUndoRedoGroup
{
  public static IUndoRedoGroup.Context OpenFirstContext()
  {
    if (IUndoRedoGroup.Current != null)
    {
      // no need to re-open, you can just use the existing context
      return new IUndoRedoGroup.Context(IUndoRedoGroup.Current);
    }
    return new UndoRedoGroup().OpenContext();
  }
  
  private bool _isUndone;
  private readonly List<IUndoRedoEvent> Events = new List<IUndoRedoEvent>();

  public int Count => Events.Count;
  public string[] DependencyGuids
  {
    get
    {
      // The pooled set removes duplicates across members, and it is copied to an array before
      // release, so the caller never holds the pooled instance.
      var hashSet = ObjectPool.AcquireSet<string>();

      foreach (var @event in Events)
      {
        var dependencies = @event.DependencyGuids;
        if (!dependencies.IsNullOrEmpty())
        {
          hashSet.UnionWith(dependencies);
        }
      }

      var result = hashSet.ToArray();
      ObjectPool.Release(hashSet);
      return result;
    }
  }

  public bool Undo()
  {
    // Undo and Redo alternate: a second Undo without a Redo in between returns false without
    // touching any member.
    if (_isUndone)
    {
      return false;
    }

    _isUndone = true;
    var changed = false;

    // action must be undone in reverse order.

    for (var index = Events.Count - 1; index >= 0; --index)
    {
      var undoRedoEvent = Events[index];
      if (UndoRedo.LogEvents) Log.Message($"Undo {undoRedoEvent}");
      if (undoRedoEvent.Undo())
      {
        changed = true;
      }
    }
    // Returns true if any member reported a change. The flag flips even when none did, and a false
    // result makes UndoRedo drop the group.
    return changed;
  }

  public bool Redo()
  {
    if (!_isUndone)
    {
      return false;
    }

    _isUndone = false;
    var changed = false;

    // action must be redone in forward order.

    for (var index = 0; index < Events.Count; ++index)
    {
      var undoRedoEvent = Events[index];
      if (UndoRedo.LogEvents) Log.Message($"Redo {undoRedoEvent}");
      if (undoRedoEvent.Redo())
      {
        changed = true;
      }
    }

    return changed;
  }
  
  public void Add(IUndoRedoEvent undoRedoEvent)
  {
    if (undoRedoEvent == null) return;
    Events.Add(undoRedoEvent);
    if (_isUndone)
    {
      // Brings the new member into the group's undone state, so a later Redo redoes it along with
      // the rest.
      undoRedoEvent.Undo();
    }
  }

  public void RemoveWhere(Predicate<IUndoRedoEvent> shouldRemove) => Events.RemoveAll(shouldRemove);
  public void Remove(IUndoRedoEvent undoRedoEvent) => Events.Remove(undoRedoEvent);
  public bool Contains(IUndoRedoEvent undoRedoEvent) => Events.Contains(undoRedoEvent);

  public static void Add(ref IUndoRedoEvent group, IUndoRedoEvent add)
  {
    // Example: null plus X gives X; X plus Y gives a new group [X, Y]; adding Z to that group
    // appends Z in place.
    if (group == null)
    {
      group = add;
      return;
    }
    if (group is IUndoRedoGroup undoRedoGroup)
    {
      undoRedoGroup.Add(add);
      return;
    }

    var newGroup = new UndoRedoGroup();
    newGroup.Add(group);
    newGroup.Add(add);

    group = newGroup;
  }

  public override string ToString()
  {
    return $"{nameof(UndoRedoGroup)}[{Count}]";
  }
}
