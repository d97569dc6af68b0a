using UnityEngine;
using UnityEngine.EventSystems;

namespace WinDocky
{
    /// <summary>
    /// Sits between two children of a PanelGroup; dragging it moves share from one to the other.
    /// </summary>
    public class PanelResizeHandle : MonoBehaviour, IDockable, IDragHandler
    {
        /// <summary>
        /// The smallest part of the two neighbours' joint share either one keeps.
        /// </summary>
        const float MinShare = 0.1f;

        public RectTransform Transform => (RectTransform)transform;
        public IDockable Parent => transform.parent == null ? null : transform.parent.GetComponentInParent<IDockable>(true);

        public void OnDrag(PointerEventData pointer)
        {
            if (!(Parent is PanelGroup group))
            {
                return;
            }

            var children = group.Children;
            int index = children.IndexOf(this);
            if (index <= 0 || index >= children.Count - 1
                || !(children[index - 1] is IPanelOrGroup before)
                || !(children[index + 1] is IPanelOrGroup after))
            {
                return;
            }

            int axis = group.IsVertical ? 1 : 0;
            float length = group.Transform.rect.size[axis];
            if (length <= 0f)
            {
                return;
            }

            // Rows run left to right and columns top to bottom, so an upward drag grows the lower
            // neighbour.
            float delta = pointer.delta[axis] / length * PanelGroup.GetTotalChildSize(group);
            if (group.IsVertical)
            {
                delta = -delta;
            }

            float joint = before.NormalizedSize + after.NormalizedSize;
            float newBefore = Mathf.Clamp(before.NormalizedSize + delta, joint * MinShare, joint * (1f - MinShare));

            LayoutManager.BeforeLayoutChanged();
            before.NormalizedSize = newBefore;
            after.NormalizedSize = joint - newBefore;
            LayoutManager.AfterLayoutChanged();
        }
    }
}
