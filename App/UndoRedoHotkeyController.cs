/*
 * Maps Ctrl+Z to Undo and Ctrl+Y to Redo on the shared history. It registers itself with the key
 * input manager on construction and unregisters on Dispose.
 */
using System;
using UnityEngine;

public class UndoRedoHotkeyController : IDisposable, IKeyInputHandler
{
  public readonly IUndoRedo UndoRedo;
  public readonly IKeyInputManager KeyInputManager;

  public UndoRedoHotkeyController(IUndoRedo undoRedo, IKeyInputManager keyInputManager)
  {
    UndoRedo = undoRedo;
    KeyInputManager = keyInputManager;
    KeyInputManager.AddHandler(this);
  }

  public void Dispose()
  {
    KeyInputManager.RemoveHandler(this);
  }

  KeyInputPriority IKeyInputHandler.KeyPriority => KeyInputPriority.Toolbox;
  KeyCode[] IKeyInputHandler.KeysHandled { get; } = { KeyCode.Z, KeyCode.Y };
  void IKeyInputHandler.OnKeyEvent(KeyInputEvent keyEvent)
  {
    // Only the key-down phase with Control held acts, so holding or releasing the key does nothing
    // more.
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

      // Only Z and Y are listed in KeysHandled, so no other key is expected to reach this point.
      default: throw keyEvent.Key.GetUnhandledException();
    }

    keyEvent.Use();
  }
}
