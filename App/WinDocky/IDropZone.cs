using System.Collections.Generic;
using UnityEngine;

namespace WinDocky
{
    public interface IDropZone
    {
        DragDropHandler HandleDragDrop { get; set; }

        /// <summary>
        /// Offers the dragged objects to every drop zone on target and its parents, nearest first,
        /// and returns the state they leave. Each handler sees what the ones before it did.
        /// </summary>
        static DragDropState Handle(GameObject target, IReadOnlyList<object> dragging, Vector2 pointerPosition, DragDropState state)
        {
            if (target == null)
            {
                return state;
            }

            foreach (IDropZone zone in target.GetComponentsInParent<IDropZone>())
            {
                zone.HandleDragDrop?.Invoke(dragging, pointerPosition, ref state);
            }

            return state;
        }
    }
}
