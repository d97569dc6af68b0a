/*
 * Contract of KeyInputManager: registering key handlers and handing a key event to them by
 * priority.
 */
using System.Collections.Generic;

using UnityEngine;

using static KeyInputManager;


public interface IKeyInputManager
{
    /// <summary>
    /// Lists stay here after their last handler is removed.
    /// </summary>
    Dictionary<KeyCode, HandlerList>.KeyCollection Keys { get; }
    void AddHandler(IKeyInputHandler handler);
    void RemoveHandler(IKeyInputHandler handler);
    bool IsNotRegistered(IKeyInputHandler handler);
    bool IsRegistered(IKeyInputHandler handler);
    void InvokeEvent(KeyCode key, ModifierKeys modifiers, KeyInputPhase phase);
}
