/*
 * Builds and rearranges a tree of windows, panel groups and panels under RootWindow. A tab is
 * placed in the panel that already holds its content, at the TabLocation stored in CurrentLayout,
 * or in a new window centered over an area. A stored location is matched against existing windows
 * and panels by summing the absolute differences of their four normalized edges. A match under a
 * threshold is reused, and otherwise a window is created or a panel is split. The drop methods
 * wrap each change in the static BeforeLayoutChanged and AfterLayoutChanged events. Clear resets
 * the tree and sets CurrentLayout.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


namespace WinDocky
{
    public class LayoutManager : MonoBehaviour
    {
        [field: SerializeField]
        public ObjectFactory ObjectFactory { get; private set; }

        [field: SerializeField]
        public Window RootWindow { get; private set; }

        /// <summary>
        /// Set only by Clear. CreateTab needs it set whenever the content is not already inside a
        /// Panel.
        /// </summary>
        [field: NonSerialized]
        public WindowGroupLayout CurrentLayout { get; private set; }


        /// <summary>
        /// These events are static, so handlers are shared by every LayoutManager. The empty lambda
        /// lets Invoke be called while no handler has been added.
        /// </summary>
        public static Action BeforeLayoutChanged = () => { };


        public static Action AfterLayoutChanged = () => { };


        /// <summary>
        /// Reusable buffer for component queries. It is cleared before each fill, so a call
        /// overwrites whatever an earlier call left in it.
        /// </summary>
        private static readonly List<IPanelOrGroup> Panels = new List<IPanelOrGroup>();

        private static readonly List<HorizontalOrVerticalLayoutGroup> LayoutGroups =
            new List<HorizontalOrVerticalLayoutGroup>();


        protected virtual void Awake()
        {
            RootWindow.SetCanDragRecursively(false);
        }


        /// <summary>
        /// Creates an instance of the specified tab.
        /// </summary>
        public Tab CreateTab(TabContent content, Func<bool> closeCondition = null)
        {
            // If the content already sits inside a Panel, the new tab joins that panel as its last
            // tab, and the stored location is not consulted.
            var panel = content.GetComponentInParent<Panel>();
            var newTab = ObjectFactory.CreateTab();
            newTab.Content = content;
            newTab.CanCloseCondition = closeCondition;

            if (panel != null)
                panel.AddTab(newTab, panel.ChildCount);
            else
            {
                var tabLocation = CurrentLayout.GetTabLocation(newTab.Content.ID);
                AddToLocation(newTab, tabLocation);
            }

            return newTab;
        }

        private void AddToLocation(Tab tab, TabLocation location)
        {
            // The location is used only when it exists and reports IsValid. Anything else opens a
            // new window over the root window's local rect.
            if (location is object && location.IsValid)
            {
                var window = FindOrCreateWindow(location.NormalizedWindowArea.ToRect());
                var panel = FindOrCreatePanel(window, location.NormalizedPanelArea.ToRect(), location.NormalizedSize);
                panel.AddTab(tab, panel.ChildCount);
                window.Focus();
            }
            else
            {
                var parentArea = RootWindow.Transform.rect;
                OpenWindow(tab, parentArea);
            }
        }

        private Window FindOrCreateWindow(Rect normalizedArea)
        {
            normalizedArea = normalizedArea.ClampNormalized();
            var rootArea = RootWindow.Transform.GetWorldRect();
            var bestFactor = float.MaxValue;
            Window bestWindow = null;

            // Unity's GetComponentsInChildren includes the root's own Window, so RootWindow is a
            // candidate too. Each window's content area is expressed relative to the root area
            // before scoring.
            foreach (var w in RootWindow.GetComponentsInChildren<Window>())
            {
                var wArea = w.ChildContentRoot.GetWorldRect().InverseLerp(rootArea);
                var factor = CalculateDifferenceFactor(normalizedArea, wArea);
                if (bestFactor > factor)
                {
                    bestFactor = factor;
                    bestWindow = w;
                }
            }

            // The threshold is on the sum of four edge differences. For example, a target of
            // (0,0,1,1) against a window spanning x 0–0.95 scores 0.05, so that window is reused.
            if (bestFactor < 0.1f) return bestWindow;

            normalizedArea = normalizedArea.ClampNormalized(0.1f);
            var newWindow = ObjectFactory.CreateWindow(RootWindow.Transform);
            newWindow.Transform.SetAnchorRect(normalizedArea);
            return newWindow;
        }

        private Panel FindOrCreatePanel(Window window, Rect normalizedArea, float normalizedSize)
        {
            normalizedArea = normalizedArea.ClampNormalized();
            var windowArea = window.Transform.GetWorldRect();

            Panels.Clear();
            window.ChildContentRoot.GetComponentsInChildren(Panels);

            // A near candidate is returned only if it is a Panel. A near PanelGroup falls through
            // to the split logic below, using bestPanel as found.
            if (FindNearbyPanel(Panels, windowArea, normalizedArea, out var bestPanel))
                if (bestPanel is Panel panel)
                    return panel;

            // bestPanel is null only when no candidate was scored, as in a window with no panels.
            // The new panel then becomes the window's first child.
            if (bestPanel == null)
            {
                var newPanel = ObjectFactory.CreatePanel();
                window.AddChild(newPanel, 0);
                return newPanel;
            }

            // Raising each edge difference to the power 0.2 favours panels that share edges
            // exactly with the target. A difference of 0 scores 0, 0.01 scores about 0.40 and 0.5
            // scores about 0.87, so one exact edge outweighs several small mismatches.
            FindBoundingPanel(Panels, windowArea, normalizedArea,
                out var splitArea, out bestPanel);

            var differenceFactorX = CalculateDifferenceFactor(normalizedArea.xMin, splitArea.xMin) +
                                    CalculateDifferenceFactor(normalizedArea.xMax, splitArea.xMax);
            var differenceFactorY = CalculateDifferenceFactor(normalizedArea.yMin, splitArea.yMin) +
                                    CalculateDifferenceFactor(normalizedArea.yMax, splitArea.yMax);
            // The split runs along the axis where the target's edges differ more from the chosen
            // panel.
            var isVertical = differenceFactorY > differenceFactorX;
            var coordinateIndex = isVertical ? 1 : 0;
            var isStart = normalizedArea.center[coordinateIndex] < splitArea.center[coordinateIndex];
            // On the vertical axis, a target whose center y is below the panel's center gives
            // direction 1, after the panel. On the horizontal axis, the inversion makes a target
            // left of the panel give direction 0, before it.
            if (!isVertical) isStart = !isStart;

            // A missing or tiny size falls back to the target's width or height on the split axis.
            // For example, a panel area 0.2 wide split horizontally asks for 0.2.
            if (float.IsNaN(normalizedSize) || normalizedSize < 0.1f)
                normalizedSize = normalizedArea.size[coordinateIndex];

            return SplitPanel(bestPanel, isVertical, isStart ? 1 : 0, normalizedSize);
        }

        private bool FindNearbyPanel(List<IPanelOrGroup> panels, Rect windowArea, Rect targetArea,
                                     out IPanelOrGroup closestPanel)
        {
            var bestFactor = float.MaxValue;
            closestPanel = null;

            foreach (var panel in panels)
            {
                var panelArea = panel.Transform.GetWorldRect().InverseLerp(windowArea);
                var factor = CalculateDifferenceFactor(targetArea, panelArea);
                if (bestFactor > factor)
                {
                    bestFactor = factor;
                    closestPanel = panel;
                }
            }

            // closestPanel is filled even when this returns false, and FindOrCreatePanel relies on
            // that to tell an empty window from a far panel.
            return bestFactor < 0.15f;
        }

        private void FindBoundingPanel(List<IPanelOrGroup> panels, Rect windowArea, Rect targetArea,
                                       out Rect closestArea,
                                       out IPanelOrGroup closestPanel)
        {
            var bestFactor = float.MaxValue;
            closestArea = default;
            closestPanel = null;

            foreach (var panel in panels)
            {
                var panelArea = panel.Transform.GetWorldRect().InverseLerp(windowArea);
                var factorXMin = CalculateDifferenceFactor(panelArea.xMin, targetArea.xMin);
                var factorXMax = CalculateDifferenceFactor(panelArea.xMax, targetArea.xMax);
                var factorYMin = CalculateDifferenceFactor(panelArea.yMin, targetArea.yMin);
                var factorYMax = CalculateDifferenceFactor(panelArea.yMax, targetArea.yMax);

                var factor =
                    Mathf.Pow(factorXMin, 0.2f) +
                    Mathf.Pow(factorXMax, 0.2f) +
                    Mathf.Pow(factorYMin, 0.2f) +
                    Mathf.Pow(factorYMax, 0.2f);
                if (bestFactor > factor)
                {
                    bestFactor = factor;
                    closestArea = panelArea;
                    closestPanel = panel;
                }
            }
        }

        /// <summary>
        /// Returns 0 for identical rects. For example, (0,0,1,1) against a rect spanning x 0.5–1
        /// and y 0–1 differs only in xMin, giving 0.5.
        /// </summary>
        public static float CalculateDifferenceFactor(Rect a, Rect b)
        {
            return CalculateDifferenceFactor(a.xMin, b.xMin) +
                   CalculateDifferenceFactor(a.xMax, b.xMax) +
                   CalculateDifferenceFactor(a.yMin, b.yMin) +
                   CalculateDifferenceFactor(a.yMax, b.yMax);
        }

        public static float CalculateDifferenceFactor(float a, float b)
        {
            return Mathf.Abs(a - b);
        }

        /// <summary>
        /// When dropping a tab onto the 'RootWindow' container.
        /// </summary>
        public void DropTabOntoRoot(Tab tab)
        {
            BeforeLayoutChanged.Invoke();
            OpenWindow(tab, RootWindow.Transform.rect);
            AfterLayoutChanged.Invoke();
        }

        /// <summary>
        /// When dropping a tab onto the tab header of a panel.
        /// </summary>
        public void DropTab(Tab tab, Panel panel, int tabIndex)
        {
            // Content restricted to the root window can't be dropped into a floating window. The
            // method returns before any event fires.
            if (tab.Content.RootWindowOnly && !panel.Window.IsRoot)
                return;

            BeforeLayoutChanged.Invoke();
            panel.AddTab(tab, tabIndex);
            panel.Focus();
            AfterLayoutChanged.Invoke();
        }

        /// <summary>
        /// When dropping a tab onto the center or a side of a panel.
        /// </summary>
        public void DropTab(Tab tab, PanelDropTarget target, Panel panel)
        {
            if (tab.Content.RootWindowOnly && !panel.Window.IsRoot)
                return;

            BeforeLayoutChanged.Invoke();

            switch (target)
            {
                case PanelDropTarget.Center:
                    OpenWindow(tab, panel);
                    break;

                case PanelDropTarget.Left:
                    // Left and Top give direction 0, which places the new panel before the target.
                    // Right and Bottom give 1, which places it after.
                    SplitPanel(panel, tab, false, 0);
                    break;

                case PanelDropTarget.Top:
                    SplitPanel(panel, tab, true, 0);
                    break;

                case PanelDropTarget.Right:
                    SplitPanel(panel, tab, false, 1);
                    break;

                case PanelDropTarget.Bottom:
                    SplitPanel(panel, tab, true, 1);
                    break;
            }

            AfterLayoutChanged.Invoke();
        }

        private void OpenWindow(Tab tab, Panel panel)
        {
            OpenWindow(tab, panel.Transform.GetWorldRect());
        }

        private void OpenWindow(Tab tab, Rect parentArea)
        {
            Window window;
            // While the root window has no child, the tab goes straight into the root, with no
            // floating window and no RootWindowOnly check.
            var isFirstWindow = RootWindow.ChildCount == 0;

            if (isFirstWindow)
            {
                window = RootWindow;
            }
            else
            {
                if (tab.Content.RootWindowOnly)
                    return;

                var lossyScale = RootWindow.Transform.lossyScale;
                window = ObjectFactory.CreateWindow(RootWindow.Transform);

                // Clamp the window position with the content size to be within the screen bounds.
                var bounds = RootWindow.Transform.GetWorldRect();
                // World rects are divided by the root's lossy scale so that bounds, parent area
                // and content size share one unit before clamping.
                bounds.x /= lossyScale.x;
                bounds.y /= lossyScale.y;
                bounds.width /= lossyScale.x;
                bounds.height /= lossyScale.y;
                bounds = bounds.Expand(-100);

                var contentArea = tab.Content.Transform.GetWorldRect();
                var contentSize = contentArea.size;
                parentArea.x /= lossyScale.x;
                parentArea.y /= lossyScale.y;
                parentArea.width /= lossyScale.x;
                parentArea.height /= lossyScale.y;
                contentSize.x /= lossyScale.x;
                contentSize.y /= lossyScale.y;
                // The new window takes the content's size, centered on the parent area. For
                // example, a center of (500,400) and content of 300×200 give a corner at
                // (350,300), which ClampWithin then keeps inside bounds.
                var appPos = parentArea.center - contentSize * 0.5f;
                var rect = new Rect(appPos, contentSize);
                rect = rect.ClampWithin(bounds, new Vector2(100, 100));
                var position = new Vector3(rect.x, rect.y, RootWindow.Transform.position.z);

                var transform = window.Transform;
                // Pivot and anchors at zero make offsetMax equal the window size. Setting
                // anchoredPosition3D last moves the window without changing that size.
                transform.pivot = transform.anchorMin = transform.anchorMax = default;
                transform.offsetMin = default;
                transform.offsetMax = rect.size;
                transform.anchoredPosition3D = position;
            }

            var panel = ObjectFactory.CreatePanel(tab);
            window.AddChild(panel, 0);
            window.Focus();

            if (isFirstWindow)
                // Don't let the first window be draggable.
                panel.GetComponentInChildren<DraggableRect>().enabled = false;
        }

        private void SplitPanel(Panel panel, Tab tab, bool vertical, int direction)
        {
            // The tab is added to the newly created panel, not to the panel it was dropped on.
            panel = SplitPanel(panel, vertical, direction);
            panel.AddTab(tab, panel.ChildCount);
        }

        /// <summary>
        /// Returns the new panel that is created.
        /// </summary>
        private Panel SplitPanel(IPanelOrGroup panel, bool vertical, int direction,
                                 float newNormalizedSize = float.NaN)
        {
            // This branch reuses a group with the requested orientation, either the panel itself
            // or its parent.
            if (TryGetGroup(panel, vertical, out var group))
            {
                group.NormalizeChildSizes();
                // The requested size is scaled by the group's total child size. A NaN request
                // stays NaN, fails the test below and takes the fallback.
                newNormalizedSize *= PanelGroup.GetTotalChildSize(group);

                var newPanel = CreatePanelInGroup(group, panel, direction);
                // Assuming a total of 1, a panel of size 0.6 asked for 0.25 keeps 0.35 and gives
                // 0.25. Asked for 0.05, it gives 0.2, a third of 0.6, and keeps 0.4.
                if (newNormalizedSize >= 0.1f && panel.NormalizedSize > newNormalizedSize)
                {
                    panel.NormalizedSize -= newNormalizedSize;
                    newPanel.NormalizedSize = newNormalizedSize;
                }
                else
                {
                    newNormalizedSize = panel.NormalizedSize / 3;
                    panel.NormalizedSize -= newNormalizedSize;
                    newPanel.NormalizedSize = newNormalizedSize;
                }

                return newPanel;
            }
            else
            {
                if (float.IsNaN(newNormalizedSize))
                    newNormalizedSize = 1f / 3;

                // This branch wraps the panel in a new group. The counter stays raised for the
                // whole restructure, and the finally block lowers it even if a step throws.
                PanelGroup.DontResizeChildren++;
                try
                {
                    var index = panel.Transform.GetSiblingIndex();
                    var newGroup = ObjectFactory.CreatePanelGroup(vertical);
                    panel.Parent.AddChild(newGroup, index);
                    // The new group takes over the panel's place and size in its parent. Inside
                    // the group, the panel and the new panel share 1. With the default third, that
                    // is about 0.667 and 0.333.
                    newGroup.NormalizedSize = panel.NormalizedSize;
                    panel.NormalizedSize = 1 - newNormalizedSize;
                    newGroup.AddChild(panel, 0);

                    var newPanel = ObjectFactory.CreatePanel();
                    newPanel.NormalizedSize = newNormalizedSize;
                    // The old panel sits at index 0, so direction 0 puts the new panel before it
                    // and direction 1 after it.
                    newGroup.AddChild(newPanel, direction);

                    // Sizes are set again after both AddChild calls, so these are the final values
                    // whatever the adds changed.
                    panel.NormalizedSize = 1 - newNormalizedSize;
                    newPanel.NormalizedSize = newNormalizedSize;
                    newGroup.Focus();
                    return newPanel;
                }
                finally
                {
                    PanelGroup.DontResizeChildren--;
                }
            }
        }

        private static bool TryGetGroup(IPanelOrGroup panel, bool vertical, out PanelGroup group)
        {
            group = panel as PanelGroup;
            if (group != null && group.IsVertical == vertical)
                return true;

            group = panel.Parent as PanelGroup;
            return group != null && group.IsVertical == vertical;
        }

        private Panel CreatePanelInGroup(PanelGroup group, IPanelOrGroup nextTo, int direction)
        {
            // When nextTo is the group itself, IndexOf gives -1 and the new panel goes at the
            // group's end or start. Otherwise the index moves by direction times 2. For example, a
            // neighbour at 2 gives 2 before it or 4 after it.
            var index = group.Children.IndexOf(nextTo);
            if (index < 0)
                index = direction > 0 ? group.ChildCount : 0;
            else
                index += direction * 2;

            var newPanel = ObjectFactory.CreatePanel();
            group.AddChild(newPanel, index);
            return newPanel;
        }

        public bool Clear(WindowGroupLayout layout)
        {
            if (RootWindow != null)
            {
                foreach (var tab in RootWindow.GetComponentsInChildren<Tab>())
                {
                    // Any tab whose close condition returns false stops the whole clear before
                    // anything changes, and the method returns false.
                    if (tab.CanCloseCondition is object)
                        if (!tab.CanCloseCondition.Invoke())
                            return false;
                }
            }

            BeforeLayoutChanged.Invoke();

            if (RootWindow.Child is object)
            {
                DestroyImmediate(RootWindow.Child.Transform.gameObject);
                RootWindow.RemoveChild(RootWindow.Child);
            }

            // After the root's child is removed, every remaining Window except RootWindow is
            // destroyed, including floating windows.
            foreach (var window in RootWindow.GetComponentsInChildren<Window>())
            {
                if (window != RootWindow)
                    DestroyImmediate(window.gameObject);
            }

            CurrentLayout = layout;
            return true;
        }

        public static void RefreshChildLayouts(Transform parent)
        {
            LayoutGroups.Clear();
            // The parent's own layout group is included. Only enabled groups are marked, and the
            // buffer is emptied afterwards so it holds no references.
            parent.GetComponentsInChildren(LayoutGroups);

            foreach (var layoutGroup in LayoutGroups)
            {
                if (layoutGroup.enabled)
                    LayoutRebuilder.MarkLayoutForRebuild((RectTransform)layoutGroup.transform);
            }

            LayoutGroups.Clear();
        }
    }
}
