/*
 * Implemented by objects that KeyInputManager registers under every KeysHandled key, ordered by
 * KeyPriority.
 */
using UnityEngine;

public interface IKeyInputHandler
{
    KeyInputPriority KeyPriority { get; }

    KeyCode[] KeysHandled { get; }
    void OnKeyEvent(KeyInputEvent keyEvent);
}
