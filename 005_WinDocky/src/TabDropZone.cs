using UnityEngine;
using UnityEngine.EventSystems;

namespace WinDocky
{
    /// <summary>
    /// Takes a tab dropped on its panel: on the tab header it joins the panel's tabs, near an edge
    /// it splits the panel on that side, in the middle it opens in a floating window.
    /// </summary>
    public class TabDropZone : MonoBehaviour, IDropHandler
    {
        /// <summary>
        /// The part of the panel's width or height, from each edge, that splits on that side.
        /// </summary>
        const float EdgeShare = 0.25f;

        [field: SerializeField] public Panel Panel { get; private set; }

        public void OnDrop(PointerEventData pointer)
        {
            Tab tab = pointer.pointerDrag == null ? null : pointer.pointerDrag.GetComponent<Tab>();
            LayoutManager layout = GetComponentInParent<LayoutManager>();
            if (tab == null || layout == null)
            {
                return;
            }

            Vector2 position = pointer.position;
            if (Panel.ChildContentRoot.GetWorldRect().Contains(position))
            {
                // Before the first tab whose middle lies right of the pointer.
                int index = 0;
                while (index < Panel.Tabs.Count && Panel.Tabs[index].Transform.GetWorldRect().center.x < position.x)
                {
                    index++;
                }

                layout.DropTab(tab, Panel, index);
                return;
            }

            Rect area = Panel.Transform.GetWorldRect();
            Vector2 at = Rect.PointToNormalized(area, position);
            float left = at.x, right = 1 - at.x, bottom = at.y, top = 1 - at.y;
            float nearest = Mathf.Min(Mathf.Min(left, right), Mathf.Min(bottom, top));
            PanelDropTarget target = nearest > EdgeShare ? PanelDropTarget.Center
                : nearest == left ? PanelDropTarget.Left
                : nearest == right ? PanelDropTarget.Right
                : nearest == top ? PanelDropTarget.Top
                : PanelDropTarget.Bottom;
            layout.DropTab(tab, target, Panel);
        }
    }
}
