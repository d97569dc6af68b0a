/*
 * Shows one tab full size by moving its tab and content into a dedicated panel and hiding the root
 * window, then puts them back on revert. The previous parent, sibling index and content parent are
 * kept between the two calls. Any layout change reverts first through
 * LayoutManager.BeforeLayoutChanged. If the maximised content is destroyed, the component enables
 * itself so that LateUpdate reverts on that frame and switches it off again.
 */
using UnityEngine;

namespace WinDocky
{
    public class TabMaximiser : MonoBehaviour
    {
        public static TabMaximiser Instance { get; private set; }
        [field: SerializeField] public Window RootWindow { get; private set; }
        [field: SerializeField] public Panel Panel { get; private set; }

        public Tab Tab { get; private set; }
        public int PreviousTabSiblingIndex { get; private set; }
        public Transform PreviousTabParent { get; private set; }
        public Transform PreviousContentParent { get; private set; }

        protected virtual void Awake()
        {
            Instance = this;
            // The maximise panel starts hidden.
            Panel.gameObject.SetActive(false);
            LayoutManager.BeforeLayoutChanged += Revert;
        }

        protected virtual void OnDestroy()
        {
            Instance = null;
            LayoutManager.BeforeLayoutChanged -= Revert;
        }

        public void Maximise(Tab tab)
        {
            // Works as a toggle: calling it while a tab is maximised reverts instead, whatever tab
            // is passed.
            if (Tab != null)
            {
                Revert();
                return;
            }

            Tab = tab;
            Tab.Content.OnDestroyed += OnTabDestroyed;

            Panel.gameObject.SetActive(true);
            RootWindow.gameObject.SetActive(false);
            // The previous placement is captured before SetParents moves the tab.
            PreviousTabSiblingIndex = tab.Transform.GetSiblingIndex();
            PreviousTabParent = Tab.Transform.parent;
            PreviousContentParent = Tab.Content.Transform.parent;

            // Dragging is turned off on the tab while it is maximised and turned back on when it
            // reverts.
            DraggableObject.TryEnableDraggable(Tab.gameObject, false);

            SetParents(Panel.ChildContentRoot, 0, Panel.ContentRoot);

            Tab.Content.OnMaximised?.Invoke(true);
        }

        public void Revert()
        {
            TryRevert();
        }

        /// <summary>
        /// Returns true only when a tab was actually put back; the panel and root window visibility
        /// is reset either way, unless either reference is missing, in which case nothing changes.
        /// </summary>
        public bool TryRevert()
        {
            if (RootWindow == null || Panel == null)
            {
                return false;
            }

            bool didRevert = Tab != null;
            if (didRevert)
            {
                DraggableObject.TryEnableDraggable(Tab.gameObject, true);

                SetParents(PreviousTabParent, PreviousTabSiblingIndex, PreviousContentParent);

                Tab.Content.OnDestroyed -= OnTabDestroyed;
                Tab.Content.OnMaximised?.Invoke(false);
                Tab = null;
            }

            Panel.gameObject.SetActive(false);
            RootWindow.gameObject.SetActive(true);

            return didRevert;
        }

        /// <summary>
        /// Lets a window that is going away drop the reference, after which TryRevert does nothing.
        /// </summary>
        public static void TryClearRootWindow(Window window)
        {
            if (Instance != null && Instance.RootWindow == window)
            {
                Instance.RootWindow = null;
            }
        }

        void SetParents(Transform tabParent, int tabSiblingIndex, Transform contentParent)
        {
            Tab.Transform.SetParent(tabParent, false);
            Tab.Transform.SetSiblingIndex(tabSiblingIndex);
            // Without content, only the tab is moved.
            if (Tab.Content == null)
            {
                return;
            }

            Tab.Content.Transform.SetParent(contentParent, false);
            Tab.Content.Transform.SetStretched();
        }

        /// <summary>
        /// Forgets the tab so Revert won't try to move it, and enables the component so LateUpdate
        /// restores the root window.
        /// </summary>
        void OnTabDestroyed()
        {
            Tab = null;
            enabled = true;
        }

        protected virtual void LateUpdate()
        {
            // Each frame the component is enabled it reverts and then disables itself, so it acts
            // once per OnTabDestroyed.
            Revert();
            enabled = false;
        }
    }
}
