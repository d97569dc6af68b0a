using UnityEngine;

namespace WinDocky
{
    /// <summary>
    /// Holds one panel or group in ChildContentRoot. The root window is the one with no window
    /// above it; the others float as its children and are destroyed once they are emptied.
    /// </summary>
    public class Window : MonoBehaviour, IDockable
    {
        [field: SerializeField] public RectTransform ChildContentRoot { get; private set; }

        public RectTransform Transform => (RectTransform)transform;

        /// <summary>
        /// Windows are the tops of their trees, floating ones included.
        /// </summary>
        public IDockable Parent => null;

        public bool IsRoot => transform.parent == null || transform.parent.GetComponentInParent<Window>(true) == null;

        public IPanelOrGroup Child
        {
            get
            {
                foreach (Transform child in ChildContentRoot)
                {
                    if (child.TryGetComponent(out IPanelOrGroup panelOrGroup))
                    {
                        return panelOrGroup;
                    }
                }

                return null;
            }
        }

        public int ChildCount => Child == null ? 0 : 1;

        protected virtual void OnDestroy()
        {
            TabMaximiser.TryClearRootWindow(this);
        }

        /// <summary>
        /// The child fills ChildContentRoot. Its old parent is told it left.
        /// </summary>
        public void AddChild(IPanelOrGroup child, int index)
        {
            IDockable oldParent = child.Parent;
            child.Transform.SetParent(ChildContentRoot, false);
            child.Transform.SetSiblingIndex(index);
            child.Transform.SetStretched();

            if (oldParent != null && oldParent != this)
            {
                oldParent.RemoveChild(child);
            }
        }

        /// <summary>
        /// A floating window left with no child is destroyed.
        /// </summary>
        public void RemoveChild(IPanelOrGroup child)
        {
            if (child is Object alive && alive != null && child.Transform.parent == ChildContentRoot)
            {
                child.Transform.SetParent(null, false);
            }

            if (ChildCount == 0 && !IsRoot)
            {
                Destroy(gameObject);
            }
        }

        public void Focus()
        {
            // Floating windows are siblings under the root window; the last one draws on top.
            if (!IsRoot)
            {
                transform.SetAsLastSibling();
            }
        }

        public void SetCanDragRecursively(bool canDrag)
        {
            foreach (DraggableRect draggable in GetComponentsInChildren<DraggableRect>(true))
            {
                draggable.enabled = canDrag;
            }
        }
    }
}
