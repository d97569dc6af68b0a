using UnityEngine;

namespace WinDocky
{
    /// <summary>
    /// A drop zone on a GameObject; IDropZone.Handle offers it what is dragged over the object or
    /// its children.
    /// </summary>
    public class DropZone : MonoBehaviour, IDropZone
    {
        public DragDropHandler HandleDragDrop { get; set; }
    }
}
