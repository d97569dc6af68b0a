/*
 * Serialisable node of a window's panel tree. FromScene walks the dockables recursively: a Panel
 * becomes a leaf holding its tabs' content IDs and the active tab index, and a PanelGroup becomes
 * a node holding its orientation and children. Resize handles are dropped, and any other type is
 * logged and skipped. On load, a leaf is recognised by ContentIds being non-null.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace WinDocky
{
    [Serializable]
    public class PanelLayout
    {
        /// <summary>
        /// Flexible size along the containing group's axis.
        /// </summary>
        public float Size;
        public List<string> ContentIds;
        /// <summary>
        /// Left at 0 when the panel has no active tab.
        /// </summary>
        public int ActiveTabIndex;
        public bool IsVertical;
        /// <summary>
        /// Set only for groups; null on leaves.
        /// </summary>
        public List<PanelLayout> Children;

        /// <summary>
        /// isVertical is the orientation of the containing group and picks the axis on which the
        /// flexible size is read; a window's direct child is read with true.
        /// </summary>
        public static PanelLayout FromScene(IDockable dockable, bool isVertical)
        {
            if (dockable is Panel panel)
            {
                PanelLayout layout = new()
                {
                    Size = panel.LayoutElement.GetFlexibleSize(isVertical),
                    ContentIds = new(),
                };
                foreach (Tab tab in panel.Tabs)
                {
                    layout.ContentIds.Add(tab.Content.ID);
                }

                if (panel.ActiveTab != null)
                {
                    layout.ActiveTabIndex = panel.Tabs.IndexOf(panel.ActiveTab);
                }
                return layout;
            }

            if (dockable is PanelGroup group)
            {
                PanelLayout layout = new()
                {
                    Size = group.LayoutElement.GetFlexibleSize(isVertical),
                    IsVertical = group.IsVertical,
                    Children = new()
                };

                foreach (IDockable child in group.Children)
                {
                    // Children are measured along this group's own axis.
                    PanelLayout l = FromScene(child, layout.IsVertical);
                    if (l != null)
                    {
                        layout.Children.Add(l);
                    }
                }

                return layout;
            }

            if (dockable is PanelResizeHandle)
            {
                return null;
            }

            Debug.LogError($"Unhandled dockable type: {dockable?.GetType()}", dockable as UnityEngine.Object);

            return null;
        }
    }
}
