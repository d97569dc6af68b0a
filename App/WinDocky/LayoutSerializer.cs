/*
 * Converts between the live docking hierarchy and layout JSON. ToJson snapshots the scene through
 * the current WindowGroupLayout. Loading asks LayoutManager to clear the scene, fills the existing
 * root window from the first WindowLayout and creates a window for each further one. It then
 * recursively builds panel groups and panels through ObjectFactory and fills the tabs from
 * TabContentManager. The early execution order is there so that Instance is set before other
 * components read it, such as LayoutSelectorView in its Awake.
 */
using System.Collections.Generic;
using UnityEngine;

namespace WinDocky
{
    [DefaultExecutionOrder(-10000)]
    public class LayoutSerializer : MonoBehaviour
    {
        public static LayoutSerializer Instance { get; private set; }
        [field: SerializeField] public LayoutManager LayoutManager { get; private set; }
        [field: SerializeField] public ObjectFactory ObjectFactory { get; private set; }
        [field: SerializeField] public TabContentManager ContentManager { get; private set; }

        protected virtual void Awake()
        {
            Instance = this;
        }

        protected virtual void OnDestroy()
        {
            Instance = null;
        }

        /// <summary>
        /// Reuses the current layout object so its stored tab locations carry over; the name is
        /// swapped in only for serialising and then restored, so the live layout keeps its own
        /// name.
        /// </summary>
        public string ToJson(string name)
        {
            // Falls back to a blank layout when there is no current one.
            WindowGroupLayout layoutToSave = LayoutManager.CurrentLayout ?? new WindowGroupLayout();
            string prevName = layoutToSave.Name;
            layoutToSave.GatherFromScene(LayoutManager.RootWindow.Transform);
            layoutToSave.Name = name;
            string json = layoutToSave.ToJson();
            layoutToSave.Name = prevName;
            return json;
        }

        public void LoadFromJson(string json)
        {
            WindowGroupLayout layout = WindowGroupLayout.FromJson(json);
            Load(layout);
        }

        public void Load(WindowGroupLayout layout)
        {
            // LayoutManager.Clear decides whether loading goes ahead; on false nothing is built.
            if (!LayoutManager.Clear(layout))
            {
                return;
            }

            // A layout with no windows leaves the cleared scene empty.
            if (layout.Windows.Count <= 0)
            {
                return;
            }

            // New tabs are created inactive while rebuilding, and the previous flag is restored in
            // finally even if building throws.
            bool prevSetActive = Panel.SetNewTabsActive;
            try
            {
                Panel.SetNewTabsActive = false;

                // Windows[0] fills the existing root window; isRoot true keeps that window even
                // when its panel is null.
                LoadContent(true, LayoutManager.RootWindow, layout.Windows[0].Panel);

                for (int i = 1; i < layout.Windows.Count; i++)
                {
                    WindowLayout w = layout.Windows[i];
                    // Each further window is positioned by applying its normalised area as anchors
                    // inside the root window.
                    Rect area = w.NormalizedArea.ToRect();
                    Window window = ObjectFactory.CreateWindow(LayoutManager.RootWindow.Transform);
                    window.Transform.SetAnchorRect(area);
                    LoadContent(false, window, w.Panel);
                }

                LayoutManager.AfterLayoutChanged();
            }
            finally
            {
                Panel.SetNewTabsActive = prevSetActive;
            }
        }

        /// <summary>
        /// Builds one node of the panel tree: a null node destroys a non-root parent window, a node
        /// without ContentIds becomes a group and one with ContentIds becomes a panel. The stored
        /// size is multiplied by the normaliser passed down from the parent group.
        /// </summary>
        void LoadContent(bool isRoot, IDockable parent, PanelLayout layout, float sizeNormalizer = 1f)
        {
            if (layout == null)
            {
                if (!isRoot)
                {
                    Destroy(parent.Transform.gameObject);
                }

                return;
            }

            float size = layout.Size * sizeNormalizer;
            if (layout.ContentIds == null)
            {
                LoadPanelGroup(parent, size, layout.IsVertical, layout.Children);
                return;
            }

            LoadPanel(parent, size, layout.ContentIds, layout.ActiveTabIndex);
        }

        void LoadPanelGroup(IDockable parent, float size, bool isVertical, List<PanelLayout> children)
        {
            PanelGroup group = ObjectFactory.CreatePanelGroup(isVertical);
            group.LayoutElement.SetFlexibleSize(size);
            parent.AddChild(group, parent.ChildCount);
            // size is reused here as the sum of the children's stored sizes.
            size = 0f;
            foreach (PanelLayout child in children)
            {
                size += child.Size;
            }
            // Rescales the children so their sizes average 1. Example: children sized 2 and 6 give
            // a normaliser of 2/8 = 0.25 and flexible sizes 0.5 and 1.5.
            float sizeNormalizer = children.Count / size;

            foreach (PanelLayout child in children)
            {
                LoadContent(false, group, child, sizeNormalizer);
            }
        }

        void LoadPanel(IDockable parent, float size, List<string> contentIds, int activeTabIndex)
        {
            Panel panel = ObjectFactory.CreatePanel();
            panel.LayoutElement.SetFlexibleSize(size);
            parent.AddChild(panel, parent.ChildCount);

            // Set when a content id can't be resolved, so LayoutManager's before and after
            // layout-change calls run once more after this panel is built.
            bool revertLayout = false;
            foreach (string contentId in contentIds)
            {
                try
                {
                    if (!ContentManager.GetOrCreateContentInstance(contentId, panel.ChildContentRoot, false, out TabContent content))
                    {
                        revertLayout = true;
                        continue;
                    }

                    // Content flagged DontSerialize is destroyed instead of being restored into
                    // the panel.
                    if (content.DontSerialize)
                    {
                        Destroy(content.gameObject);
                        continue;
                    }

                    if (content.Tab == null || content.Tab.Panel == null)
                    {
                        panel.AddTab(content.Tab, panel.ChildCount);
                    }
                }
                catch (System.Exception ex)
                {
                    // An exception for one content id is logged and the remaining ids still load.
                    Debug.LogException(ex);
                }
            }

            // A panel whose contents all failed or were skipped is removed. Otherwise the saved
            // active index is clamped, so index 5 with 3 tabs selects the last tab.
            if (panel.Tabs.Count <= 0)
            {
                Destroy(panel.gameObject);
            }
            else
            {
                panel.ActiveTab = panel.Tabs[Mathf.Clamp(activeTabIndex, 0, panel.Tabs.Count - 1)];
            }

            if (revertLayout)
            {
                LayoutManager.BeforeLayoutChanged();
                LayoutManager.AfterLayoutChanged();
            }
        }
    }
}
