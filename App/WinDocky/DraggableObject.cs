using UnityEngine;
using UnityEngine.EventSystems;

namespace WinDocky
{
    /// <summary>
    /// Something that can be picked up and dragged, such as a tab. A drag starts only while the
    /// component is enabled and every CanBeginDrag listener agrees; where it is dropped, its end
    /// of drag handler takes it (a tab's TabDrop).
    /// </summary>
    public class DraggableObject : MonoBehaviour, IBeginDragHandler, IDragHandler
    {
        public delegate void CanBeginDragHandler(ref bool canBeginDrag);

        public static event CanBeginDragHandler CanBeginDrag;

        public virtual void OnBeginDrag(PointerEventData pointer)
        {
            bool canBeginDrag = enabled;
            CanBeginDrag?.Invoke(ref canBeginDrag);
            if (!canBeginDrag)
            {
                // With no drag target the event system sends no drag events for this gesture.
                pointer.pointerDrag = null;
            }
        }

        /// <summary>
        /// Left empty; it is implemented so that the event system makes this object the one dragged.
        /// </summary>
        public virtual void OnDrag(PointerEventData pointer)
        {
        }

        /// <summary>
        /// Returns false when the object has no DraggableObject.
        /// </summary>
        public static bool TryEnableDraggable(GameObject gameObject, bool enable)
        {
            if (!gameObject.TryGetComponent(out DraggableObject draggable))
            {
                return false;
            }

            draggable.enabled = enable;
            return true;
        }
    }
}
