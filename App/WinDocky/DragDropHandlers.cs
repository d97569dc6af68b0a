/*
 * Declares the drag-and-drop state values and an interface through which a UI zone picks a cursor
 * for a screen position.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace WinDocky
{
    public enum DragDropState
    {
        CantDrop,
        CanDrop,
        Dropping,
        Dropped,
        Accept,
        Drop,
        Cancel,
        Dragging
    }

    public interface ICustomCursorZone
    {
        CursorData GetCursor(Vector2 screenPosition, CursorSet cursors);
    }
}
