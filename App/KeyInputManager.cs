using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// Hands key events to the registered handlers of that key, highest KeyInputPriority first, until
/// one uses the event. OnUpdate reads the keys that have handlers once a frame.
/// </summary>
public class KeyInputManager : IKeyInputManager
{
    public class HandlerList : SortedListWithDuplicates<KeyInputPriority, IKeyInputHandler> { }

    public static readonly KeyInputManager Instance = new KeyInputManager();

    private readonly Dictionary<KeyCode, HandlerList> KeyToHandlers = new();
    private readonly IModifierKeys ModifierKeys = new ModifierKeysInput();

    public Dictionary<KeyCode, HandlerList>.KeyCollection Keys => KeyToHandlers.Keys;

    public void AddHandler(IKeyInputHandler handler)
    {
        foreach (KeyCode key in handler.KeysHandled)
        {
            if (!KeyToHandlers.TryGetValue(key, out HandlerList handlers))
                KeyToHandlers[key] = handlers = new HandlerList();
            handlers.Add(handler.KeyPriority, handler);
        }
    }

    public void RemoveHandler(IKeyInputHandler handler)
    {
        foreach (HandlerList handlers in KeyToHandlers.Values)
            handlers.Remove(handler.KeyPriority, handler);
    }

    public bool IsRegistered(IKeyInputHandler handler)
    {
        foreach (HandlerList handlers in KeyToHandlers.Values)
            if (handlers.ContainsValue(handler)) return true;
        return false;
    }

    public bool IsNotRegistered(IKeyInputHandler handler) => !IsRegistered(handler);

    public void InvokeEvent(KeyCode key, ModifierKeys modifiers, KeyInputPhase phase)
    {
        if (!KeyToHandlers.TryGetValue(key, out HandlerList handlers)) return;

        KeyInputEvent keyEvent = new KeyInputEvent(key, modifiers, phase);
        // Copied so a handler may add or remove handlers while the event is handed on.
        List<IKeyInputHandler> ordered = new List<IKeyInputHandler>(handlers.Count);
        for (int i = handlers.Count - 1; i >= 0; i--) ordered.Add(handlers.GetValue(i));

        foreach (IKeyInputHandler handler in ordered)
        {
            try
            {
                handler.OnKeyEvent(keyEvent);
            }
            catch (System.Exception exception)
            {
                Debug.LogException(exception);
            }
            if (keyEvent.Used) return;
        }
    }

    /// <summary>
    /// Sends Down, Hold and Up events for the keys that have handlers; run once a frame.
    /// </summary>
    public void OnUpdate()
    {
        ModifierKeys modifiers = ModifierKeys.Current;
        foreach (KeyCode key in new List<KeyCode>(KeyToHandlers.Keys))
        {
            if (Input.GetKeyDown(key)) InvokeEvent(key, modifiers, KeyInputPhase.Down);
            else if (Input.GetKey(key)) InvokeEvent(key, modifiers, KeyInputPhase.Hold);
            if (Input.GetKeyUp(key)) InvokeEvent(key, modifiers, KeyInputPhase.Up);
        }
    }
}
