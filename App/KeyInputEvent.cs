using UnityEngine;

/// <summary>
/// One key event handed by KeyInputManager to its handlers, highest priority first; a handler that
/// calls Use stops it reaching the handlers below.
/// </summary>
public class KeyInputEvent
{
    public KeyCode Key { get; }
    public KeyInputPhase Phase { get; }
    public ModifierKeys Modifiers { get; }
    public bool Alt => (Modifiers & ModifierKeys.Alt) != 0;
    public bool Control => (Modifiers & ModifierKeys.Control) != 0;
    public bool Shift => (Modifiers & ModifierKeys.Shift) != 0;
    public bool Used { get; private set; }

    public KeyInputEvent(KeyCode key, ModifierKeys modifiers, KeyInputPhase phase)
    {
        Key = key;
        Modifiers = modifiers;
        Phase = phase;
    }

    public void Use() => Used = true;

    public override string ToString() => $"{Key} {Phase} ({Modifiers}){(Used ? " used" : "")}";
}
