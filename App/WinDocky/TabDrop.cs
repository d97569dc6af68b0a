using UnityEngine;
using UnityEngine.EventSystems;

namespace WinDocky
{
    /// <summary>
    /// Drops its dragged tab on the panel under the pointer: on the panel's tab bar it joins the
    /// panel's tabs, near an edge it splits the panel on that side, in the middle it opens in a
    /// floating window.
    /// </summary>
    public class TabDrop : MonoBehaviour, IEndDragHandler
    {
        /// <summary>
        /// The part of the panel's width or height, from each edge, that splits on that side.
        /// </summary>
        const float EdgeShare = 0.25f;

        [field: SerializeField] public Tab Tab { get; private set; }

        public void OnEndDrag(PointerEventData pointer)
        {
            LayoutManager layout = GetComponentInParent<LayoutManager>();
            if (layout == null)
            {
                return;
            }

            // Floating windows come after the root's own panels, so the last panel holding the
            // pointer is the one on top.
            Vector2 position = pointer.position;
            Panel panel = null;
            foreach (Panel candidate in layout.RootWindow.GetComponentsInChildren<Panel>())
            {
                if (candidate.Transform.GetWorldRect().Contains(position))
                {
                    panel = candidate;
                }
            }

            if (panel == null)
            {
                return;
            }

            if (panel.ChildContentRoot.GetWorldRect().Contains(position))
            {
                // Before the first tab whose middle lies right of the pointer.
                int index = 0;
                while (index < panel.Tabs.Count && panel.Tabs[index].Transform.GetWorldRect().center.x < position.x)
                {
                    index++;
                }

                layout.DropTab(Tab, panel, index);
                return;
            }

            Vector2 at = Rect.PointToNormalized(panel.Transform.GetWorldRect(), position);
            float left = at.x, right = 1 - at.x, bottom = at.y, top = 1 - at.y;
            float nearest = Mathf.Min(Mathf.Min(left, right), Mathf.Min(bottom, top));
            PanelDropTarget target = nearest > EdgeShare ? PanelDropTarget.Center
                : nearest == left ? PanelDropTarget.Left
                : nearest == right ? PanelDropTarget.Right
                : nearest == top ? PanelDropTarget.Top
                : PanelDropTarget.Bottom;
            layout.DropTab(Tab, target, panel);
        }
    }
}
