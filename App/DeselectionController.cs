/*
 * Clears the shared selection on Ctrl+D. It registers itself as a key handler for its whole
 * lifetime and unregisters in Dispose.
 */
using System;
using VALVIDEX.Controller;
using UnityEngine;

public class DeselectionController : IDisposable, IKeyInputHandler
{
    public readonly ISelection Selection;
    public readonly IKeyInputManager KeyInputManager;

    public DeselectionController(ISelection selection, IKeyInputManager keyInputManager)
    {
        Selection = selection;
        KeyInputManager = keyInputManager;
        // Undone in Dispose.
        KeyInputManager.AddHandler(this);
    }

    public void Dispose()
    {
        KeyInputManager.RemoveHandler(this);
    }

    KeyInputPriority IKeyInputHandler.KeyPriority => KeyInputPriority.DetailPanel;

    KeyCode[] IKeyInputHandler.KeysHandled { get; } = { KeyCode.D };

    void IKeyInputHandler.OnKeyEvent(KeyInputEvent keyEvent)
    {
        // Only the key-down phase of D with Control held counts, so a bare D or its release does
        // nothing. The event is marked used before the selection is cleared.
        if (keyEvent.Key != KeyCode.D || keyEvent.Phase != KeyInputPhase.Down ||
            !keyEvent.Control) return;
        
        keyEvent.Use();
        Selection.Clear();
    }
}
