using UnityEngine;

/// <summary>
/// One press gives a Down frame, then a Hold each frame after, then an Up frame.
/// </summary>
public enum KeyInputPhase
{
    /// <summary>
    /// First frame pressed
    /// </summary>
    Down,
    /// <summary>
    /// Second frame pressed and forward
    /// </summary>
    Hold,
    /// <summary>
    /// First frame released
    /// </summary>
    Up,

    // Other names the callers use for the same three phases.
    Start = Down,
    Started = Down,
    Pressed = Down,
    KeyDown = Down,
    Held = Hold,
    Release = Up,
    Released = Up,
    End = Up,
    Click = Up,
    KeyUp = Up,
}
