/*
 * Maps Ctrl+C and Ctrl+V to copying and pasting resource keyframes while no input field is
 * selected. It registers with the key input manager when constructed and unregisters on Dispose. A
 * key event is marked used only when the copy or paste actually ran, so otherwise it stays unused.
 */
using System;
using UnityEngine;

public class ClipboardHotkeyController : IKeyInputHandler, IDisposable
{
    public readonly IKeyInputManager KeyInputManager;
    public readonly IResourceKeyframeClipboard ResourceKeyframeClipboard;

    public KeyCode[] KeysHandled { get; } = { KeyCode.C, KeyCode.V };

    public ClipboardHotkeyController(IKeyInputManager keyInputManager, IResourceKeyframeClipboard resourceKeyframeClipboard)
    {
        KeyInputManager = keyInputManager;
        ResourceKeyframeClipboard = resourceKeyframeClipboard;

        KeyInputManager.AddHandler(this);
    }

    public void Dispose()
    {
        KeyInputManager.RemoveHandler(this);
    }

    public KeyInputPriority KeyPriority => KeyInputPriority.Build;

    public void OnKeyEvent(KeyInputEvent keyEvent)
    {
        // Ignores repeats and releases, keys pressed without Control, and keys typed into a
        // selected input field.
        if (keyEvent.Phase != KeyInputPhase.Down || !keyEvent.Control || InputFieldHandler.IsInputFieldSelected)
        {
            return;
        }

        switch (keyEvent.Key)
        {
            case KeyCode.C:
                if (ResourceKeyframeClipboard.CanCopy)
                {
                    ResourceKeyframeClipboard.Copy();
                    keyEvent.Use();
                }
                break;

            case KeyCode.V:
                if (ResourceKeyframeClipboard.CanPaste(out _))
                {
                    ResourceKeyframeClipboard.Paste();
                    keyEvent.Use();
                }
                break;
        }
    }
}
