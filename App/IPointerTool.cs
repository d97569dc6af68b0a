/*
 * Declares a cancellable pointer tool with a cancel event and a call that clears its listeners.
 */
using System;

public interface IPointerTool
{
    event Action OnToolCancelled;

    bool TryCancel();

    void RemoveToolCancelledListeners();
}
