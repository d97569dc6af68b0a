/*
 * Vetoes a drag start when the active pointer tool refuses to cancel; if it does cancel, no tool
 * is current. Dispose removes the static handler.
 */
using System;
using WinDocky;

public class CancelPointerToolOnDrag : IDisposable
{
    public CancelPointerToolOnDrag()
    {
        DraggableObject.CanBeginDrag += CanBeginDrag;
    }

    public void Dispose()
    {
        DraggableObject.CanBeginDrag -= CanBeginDrag;
    }

    private void CanBeginDrag(ref bool canBeginDrag)
    {
        if (!canBeginDrag) return;
        bool result = canBeginDrag;
        PointerTools.TryCancelTool(() => null, () => result = false);
        canBeginDrag = result;
    }
}
