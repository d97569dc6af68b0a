using System;
using UnityEngine;

public class UndoRedoHotkeyController : IDisposable, IKeyInputHandler
{
  public readonly IUndoRedo UndoRedo;
  public readonly IKeyInputManager KeyInputManager;

  public void Dispose()
  {
    KeyInputManager.RemoveHandler(this);
  }

  KeyInputPriority IKeyInputHandler.KeyPriority => KeyInputPriority.Toolbox;
  /// <summary>
  /// Never set here, so it stays null.
  /// </summary>
  KeyCode[] IKeyInputHandler.KeysHandled { get; }
  void IKeyInputHandler.OnKeyEvent(KeyInputEvent keyEvent)
  {
    // Acts only on the key-down of Ctrl shortcuts: Ctrl+Z undoes and Ctrl+Y redoes.
    if (keyEvent.Phase != KeyInputPhase.Start || !keyEvent.Control)
    {
      return;
    }

    switch (keyEvent.Key)
    {
      case KeyCode.Y:
        UndoRedo.Redo();
        break;

      case KeyCode.Z:
        UndoRedo.Undo();
        break;

      // Any other Ctrl key throws.
      default: throw keyEvent.Key.GetUnhandledException();
    }

    // Marks the event as used, so lower-priority handlers do not also act on it.
    keyEvent.Use();
  }
}
