/*
 * Wraps a pair of callbacks as one history entry. Each step succeeds only when its callback exists
 * and returns true, so a null callback counts as a failure and UndoRedo drops the entry.
 */
using System;

public class UndoRedoDelegates : IUndoRedoEvent
{
  public readonly Func<bool> UndoDelegate;
  public readonly Func<bool> RedoDelegate;

  public string[] DependencyGuids { get; }
  
  public UndoRedoDelegates(Func<bool> undo, Func<bool> redo, params string[] dependencyGuids)
  {
    UndoDelegate = undo;
    RedoDelegate = redo;
    DependencyGuids = dependencyGuids;
  }

  public bool Undo() => UndoDelegate?.Invoke() == true;
  public bool Redo() => RedoDelegate?.Invoke() == true;

  public override string ToString() =>
    $"UndoRedoDelegates("
    + $"Undo='{UndoDelegate?.Method}', "
    + $"Redo='{RedoDelegate?.Method}')";
}
