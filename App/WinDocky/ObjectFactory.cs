/*
 * Instantiates the docking building blocks from serialised prefabs. Windows are parented when
 * created, but panel groups and panels come back unparented for the caller to attach, as
 * LayoutSerializer does with AddChild. CreatePanelGroup sets the group's orientation before
 * returning it.
 */
using UnityEngine;

namespace WinDocky
{
    public class ObjectFactory : MonoBehaviour
    {
        [field: SerializeField] public Window WindowPrefab { get; private set; }
        [field: SerializeField] public PanelGroup PanelGroupPrefab { get; private set; }
        [field: SerializeField] public Panel PanelPrefab { get; private set; }
        [field: SerializeField] public Tab TabPrefab { get; private set; }

        public Window CreateWindow(Transform parent)
        {
            return Instantiate(WindowPrefab, parent);
        }

        public PanelGroup CreatePanelGroup(bool isVertical)
        {
            PanelGroup group = Instantiate(PanelGroupPrefab);
            group.IsVertical = isVertical;
            return group;
        }

        public Panel CreatePanel()
        {
            return Instantiate(PanelPrefab);
        }

        public Panel CreatePanel(Tab tab)
        {
            Panel panel = CreatePanel();
            // The tab is appended at the panel's current child count.
            panel.AddTab(tab, panel.ChildCount);
            return panel;
        }

        public Tab CreateTab()
        {
            return Instantiate(TabPrefab);
        }
    }
}
