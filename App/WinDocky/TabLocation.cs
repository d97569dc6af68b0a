/*
 * Records where a tab's panel sits so it can be placed again. It stores the window's rect
 * normalised to the root area, the panel's rect normalised to that window and the panel's size as
 * a share of its siblings' total. A location counts as valid only when both rects are non-default.
 */
using Newtonsoft.Json;
using System;

namespace WinDocky
{
    [Serializable]
    public class TabLocation
    {
        public string ID;
        public SerializableRect NormalizedWindowArea;
        public SerializableRect NormalizedPanelArea;
        public float NormalizedSize;

        [JsonIgnore]
        public bool IsValid => NormalizedWindowArea != default && NormalizedPanelArea != default;

        public void FromScene(TabContent tab, UnityEngine.Rect rootArea)
        {
            Panel panel = tab.Tab.Panel;
            IDockable panelRoot = panel.GetRoot();
            UnityEngine.Rect panelArea = panel.Transform.GetWorldRect();
            UnityEngine.Rect windowArea = panelRoot.Transform.GetWorldRect();

            ID = tab.ID;
            NormalizedWindowArea = new(windowArea.InverseLerp(rootArea));
            NormalizedPanelArea = new(panelArea.InverseLerp(windowArea));
            // Example: a panel of size 1 among siblings totalling 4 stores 0.25.
            NormalizedSize = panel.NormalizedSize / PanelGroup.GetTotalChildSize(panel.Parent);
        }
    }
}
