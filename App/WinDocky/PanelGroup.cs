using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace WinDocky
{
    /// <summary>
    /// Lays its children out in a row, or a column when IsVertical, with a PanelResizeHandle
    /// between each two. A group left with one child is replaced by that child.
    /// </summary>
    public class PanelGroup : MonoBehaviour, IPanelOrGroup
    {
        /// <summary>
        /// While above zero, removing a child leaves the other children's sizes alone.
        /// </summary>
        public static int DontResizeChildren;

        [SerializeField] private bool _isVertical;

        public bool IsVertical
        {
            get => _isVertical;
            set
            {
                _isVertical = value;
                HorizontalOrVerticalLayoutGroup layoutGroup = GetComponent<HorizontalOrVerticalLayoutGroup>();
                if (layoutGroup != null && layoutGroup is VerticalLayoutGroup != value)
                {
                    // The layout components cannot share an object, so the old one goes first.
                    DestroyImmediate(layoutGroup);
                    HorizontalOrVerticalLayoutGroup newGroup = value
                        ? gameObject.AddComponent<VerticalLayoutGroup>()
                        : gameObject.AddComponent<HorizontalLayoutGroup>();
                    // Sizes follow the children's flexible sizes only; forced expansion would even them.
                    newGroup.childForceExpandWidth = newGroup.childForceExpandHeight = false;
                    newGroup.childControlWidth = newGroup.childControlHeight = true;
                }
            }
        }

        public RectTransform Transform => (RectTransform)transform;
        public LayoutElement LayoutElement => GetComponent<LayoutElement>();
        public IDockable Parent => transform.parent == null ? null : transform.parent.GetComponentInParent<IDockable>(true);

        public float NormalizedSize
        {
            get => LayoutElement.GetFlexibleSize();
            set => LayoutElement.SetFlexibleSize(value);
        }

        /// <summary>
        /// Panels, groups and the resize handles between them, in order.
        /// </summary>
        public List<IDockable> Children
        {
            get
            {
                List<IDockable> children = new();
                foreach (Transform child in transform)
                {
                    if (child.TryGetComponent(out IDockable dockable))
                    {
                        children.Add(dockable);
                    }
                }

                return children;
            }
        }

        public int ChildCount => transform.childCount;

        /// <summary>
        /// Sum of the sizes of the parent's panels and groups; a window's one child is the whole.
        /// </summary>
        public static float GetTotalChildSize(IDockable parent)
        {
            if (parent is PanelGroup group)
            {
                float total = 0f;
                foreach (IDockable child in group.Children)
                {
                    if (child is IPanelOrGroup panelOrGroup)
                    {
                        total += panelOrGroup.NormalizedSize;
                    }
                }

                return total;
            }

            return parent is Window window && window.Child != null ? window.Child.NormalizedSize : 1f;
        }

        /// <summary>
        /// Scales the shares so they add up to the number of panels and groups; an unset share
        /// counts as 1.
        /// </summary>
        public void NormalizeChildSizes()
        {
            List<IPanelOrGroup> children = new();
            float total = 0f;
            foreach (IDockable child in Children)
            {
                if (child is IPanelOrGroup panelOrGroup)
                {
                    if (!(panelOrGroup.NormalizedSize > 0f))
                    {
                        panelOrGroup.NormalizedSize = 1f;
                    }

                    total += panelOrGroup.NormalizedSize;
                    children.Add(panelOrGroup);
                }
            }

            foreach (IPanelOrGroup child in children)
            {
                child.NormalizedSize *= children.Count / total;
            }
        }

        /// <summary>
        /// index counts the resize handles, so the slot after a child is two past it.
        /// </summary>
        public void AddChild(IPanelOrGroup child, int index)
        {
            IDockable oldParent = child.Parent;
            child.Transform.SetParent(transform, false);
            child.Transform.SetSiblingIndex(Mathf.Clamp(index, 0, transform.childCount - 1));
            UpdateResizeHandles();

            if (oldParent != null && oldParent != this)
            {
                oldParent.RemoveChild(child);
            }
        }

        public void RemoveChild(IPanelOrGroup child)
        {
            if (child is Object alive && alive != null && child.Transform.parent == transform)
            {
                child.Transform.SetParent(null, false);
            }

            UpdateResizeHandles();

            IPanelOrGroup last = null;
            int count = 0;
            foreach (IDockable dockable in Children)
            {
                if (dockable is IPanelOrGroup panelOrGroup)
                {
                    last = panelOrGroup;
                    count++;
                }
            }

            if (count > 1)
            {
                if (DontResizeChildren == 0)
                {
                    NormalizeChildSizes();
                }

                return;
            }

            IDockable parent = Parent;
            if (count == 1 && parent != null)
            {
                // The last child takes the group's place; moving it out empties the group, which
                // then removes itself through this method.
                last.NormalizedSize = NormalizedSize;
                parent.AddChild(last, transform.GetSiblingIndex());
                return;
            }

            parent?.RemoveChild(this);
            Destroy(gameObject);
        }

        public void Focus()
        {
            Window window = GetComponentInParent<Window>(true);
            if (window != null)
            {
                window.Focus();
            }
        }

        /// <summary>
        /// Leaves exactly one handle between two neighbouring children and none at the ends.
        /// </summary>
        void UpdateResizeHandles()
        {
            bool previousIsPanel = false;
            for (int i = 0; i < transform.childCount; i++)
            {
                Transform child = transform.GetChild(i);
                bool isHandle = child.TryGetComponent(out PanelResizeHandle _);
                bool isPanel = !isHandle && child.TryGetComponent(out IPanelOrGroup _);
                if (isHandle && (!previousIsPanel || i == transform.childCount - 1))
                {
                    DestroyImmediate(child.gameObject);
                    i--;
                    continue;
                }

                if (isPanel && previousIsPanel)
                {
                    PanelResizeHandle handle = new GameObject(nameof(PanelResizeHandle), typeof(RectTransform)).AddComponent<PanelResizeHandle>();
                    handle.transform.SetParent(transform, false);
                    handle.transform.SetSiblingIndex(i);
                    // The panel now sits one further on and is passed over.
                    i++;
                    continue;
                }

                if (isHandle || isPanel)
                {
                    previousIsPanel = isPanel;
                }
            }
        }
    }
}
