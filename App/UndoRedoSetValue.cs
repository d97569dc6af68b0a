using System;
using UnityEngine;

public class UndoRedoSetValue<T> : IUndoRedoEvent
{
  public readonly T OldValue;
  public readonly T NewValue;
  public readonly Func<T, bool> SetValue;

  public string[] DependencyGuids { get; }

  /// <param name="oldValue">
  /// It is convenient to make oldValue a field
  /// because IUndoRedoEvent.Redo might not be called
  /// (because it is local)
  /// but IUndoRedoEvent.Undo may be called later.
  /// </param>
  /// <param name="newValue">
  /// It is not necessary for newValue to be stored, 
  /// because IUndoRedoEvent.Redo and IUndoRedoEvent.Undo are handled
  /// symmetrically by Unit.DataChanged
  /// 
  /// But it is useful to have some sort of equality, so that
  /// it does not bother to set units redundantly
  /// (sometimes, newValue will be large objects that have no equality)
  /// </param>
  public UndoRedoSetValue(T oldValue, T newValue, Func<T, bool> setValue, params string[] dependencyGuids)
  {
    OldValue = oldValue;
    NewValue = newValue;
    SetValue = setValue;
    DependencyGuids = dependencyGuids;
  }

  /// <summary>
  /// Both directions go through the same setter. Its bool is what UndoRedo uses to decide whether
  /// to keep the entry.
  /// </summary>
  public bool Undo() => SetValue(OldValue);
  public bool Redo() => SetValue(NewValue);
}

public static class UndoRedoSetValue
{
  public static UndoRedoSetValue<T> New<T>(T oldValue, T newValue, Func<T, bool> setValue)
  {
    return new UndoRedoSetValue<T>(oldValue, newValue, setValue);
  }

  public static void AddAndDoSetValue<T>(this IUndoRedoGroup group, T oldValue, T newValue, Func<T, bool> setValue)
  {
    // The entry is added only after Do returns, so the value is applied at once.
    group.Add(New(oldValue, newValue, setValue).Do());
  }
}
