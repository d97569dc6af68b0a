using System.Collections.Generic;
using UnityEngine;

namespace WinDocky
{
    /// <summary>
    /// Offered the dragged objects over a drop zone; a handler that takes them changes state.
    /// </summary>
    public delegate void DragDropHandler(IReadOnlyList<object> dragging, Vector2 pointerPosition, ref DragDropState state);
}
