/*
 * Registers with the key input manager on construction and unregisters on Dispose. Holding Control
 * and pressing 1, 2, 3 or 4 on key down flips the Enabled, Vertex, Edge or Angle snap setting.
 */
using System;
using UnityEngine;

public class SnapSettingsHotkeys : IDisposable, IKeyInputHandler
{
    public readonly ISnapSettings SnapSettings;
    public readonly IKeyInputManager KeyInputManager;

    public SnapSettingsHotkeys(ISnapSettings snapSettings, IKeyInputManager keyInputManager)
    {
        SnapSettings = snapSettings;
        KeyInputManager = keyInputManager;
        // Undone in Dispose.
        KeyInputManager.AddHandler(this);
    }

    public void Dispose()
    {
        KeyInputManager.RemoveHandler(this);
    }

    public KeyInputPriority KeyPriority => KeyInputPriority.AnyLow;

    public KeyCode[] KeysHandled { get; } = new KeyCode[] { KeyCode.Alpha1, KeyCode.Alpha2, KeyCode.Alpha3, KeyCode.Alpha4 };

    public void OnKeyEvent(KeyInputEvent keyEvent)
    {
        // Any phase other than Down, or a key press without Control, leaves the event unconsumed.
        if (!keyEvent.Control || keyEvent.Phase != KeyInputPhase.Down)
        {
            return;
        }

        switch (keyEvent.Key)
        {
            case KeyCode.Alpha1: SnapSettings.Enabled.Toggle(); break;
            case KeyCode.Alpha2: SnapSettings.Vertex.Toggle(); break;
            case KeyCode.Alpha3: SnapSettings.Edge.Toggle(); break;
            case KeyCode.Alpha4: SnapSettings.Angle.Toggle(); break;
            default: return;
        }

        // The event is marked as used only after a setting was toggled; any other key returns
        // before this line.
        keyEvent.Use();
    }
}
