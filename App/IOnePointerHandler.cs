using System;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Tracks a single pointer at a time, so a second finger or button does not start a new drag while
/// one is in progress.
/// </summary>
public interface IOnePointerHandler
{
    PointerEventData Pointer { get; }

    event Action<PointerEventData> OnDrag;
    event Action<PointerEventData> OnPointerDown;
    event Action<PointerEventData> OnPointerUp;

    /// <summary>
    /// Raises pointer-up for the tracked pointer without a real release, so a tool can end its drag
    /// early.
    /// </summary>
    void ForcePointerUp();

    /// <summary>
    /// Subscribes all three handlers at once; remove them with the matching overload so none are
    /// left attached.
    /// </summary>
    void AddEvents(Action<PointerEventData> onPointerDown, Action<PointerEventData> onDrag, Action<PointerEventData> onPointerUp);
    void AddEvents(Action<PointerEventData> onPointerDown, Action<PointerEventData> onPointerUp);
    /// <summary>
    /// Must be given the same delegate instances that were passed to AddEvents, or the handlers
    /// stay subscribed.
    /// </summary>
    void RemoveEvents(Action<PointerEventData> onPointerDown, Action<PointerEventData> onDrag, Action<PointerEventData> onPointerUp);
    void RemoveEvents(Action<PointerEventData> onPointerDown, Action<PointerEventData> onPointerUp);

    // Use this to stop OnePointer handler from getting a PointerDown event when the pointer was involved with UI (like selecting a dropdown)
    bool ClaimPointer();
}
