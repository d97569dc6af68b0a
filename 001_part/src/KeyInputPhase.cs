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
    Up
}
