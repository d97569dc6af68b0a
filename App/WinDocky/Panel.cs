using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace WinDocky
{
    /// <summary>
    /// A stack of tabs: the tabs sit in ChildContentRoot, their contents in ContentRoot, and only
    /// the active tab's content is shown. A panel whose last tab is moved or closed removes itself.
    /// </summary>
    public class Panel : MonoBehaviour, IPanelOrGroup
    {
        /// <summary>
        /// Whether an added tab becomes the active one; loading turns it off and sets each panel's
        /// active tab at the end.
        /// </summary>
        public static bool SetNewTabsActive = true;

        [field: SerializeField] public RectTransform ChildContentRoot { get; private set; }
        [field: SerializeField] public RectTransform ContentRoot { get; private set; }

        public List<Tab> Tabs { get; } = new();

        private Tab _activeTab;
        private bool _emptied;

        public RectTransform Transform => (RectTransform)transform;
        public LayoutElement LayoutElement => GetComponent<LayoutElement>();
        public IDockable Parent => transform.parent == null ? null : transform.parent.GetComponentInParent<IDockable>(true);
        public Window Window => GetComponentInParent<Window>(true);
        public int ChildCount => Tabs.Count;

        public float NormalizedSize
        {
            get => LayoutElement.GetFlexibleSize();
            set => LayoutElement.SetFlexibleSize(value);
        }

        public Tab ActiveTab
        {
            get => _activeTab;
            set
            {
                _activeTab = value;
                foreach (Tab tab in Tabs)
                {
                    if (tab.Content != null)
                    {
                        tab.Content.gameObject.SetActive(tab == value);
                    }
                }
            }
        }

        public IDockable GetRoot()
        {
            IDockable root = this;
            while (root.Parent != null)
            {
                root = root.Parent;
            }

            return root;
        }

        /// <summary>
        /// Moves the tab here at index, from another panel or from another place in this one.
        /// </summary>
        public void AddTab(Tab tab, int index)
        {
            Panel oldPanel = tab.Panel;
            if (oldPanel == this)
            {
                Tabs.Remove(tab);
            }

            index = Mathf.Clamp(index, 0, Tabs.Count);
            Tabs.Insert(index, tab);
            tab.Transform.SetParent(ChildContentRoot, false);
            tab.Transform.SetSiblingIndex(index);
            if (tab.Content != null)
            {
                tab.Content.Transform.SetParent(ContentRoot, false);
                tab.Content.Transform.SetStretched();
            }

            tab.SetPanel(this);

            if (SetNewTabsActive)
            {
                ActiveTab = tab;
            }
            else if (tab.Content != null && tab != _activeTab)
            {
                tab.Content.gameObject.SetActive(false);
            }

            if (oldPanel != null && oldPanel != this)
            {
                oldPanel.RemoveTab(tab);
                oldPanel.RemoveIfEmpty();
            }
        }

        /// <summary>
        /// Forgets the tab, showing a neighbour if it was active. A panel it leaves empty is
        /// removed at the latest in LateUpdate.
        /// </summary>
        internal void RemoveTab(Tab tab)
        {
            int index = Tabs.IndexOf(tab);
            if (index < 0)
            {
                return;
            }

            Tabs.RemoveAt(index);
            if (_activeTab == tab)
            {
                ActiveTab = Tabs.Count > 0 ? Tabs[Mathf.Min(index, Tabs.Count - 1)] : null;
            }

            _emptied = Tabs.Count == 0;
        }

        /// <summary>
        /// Deferred for closed tabs, which are destroyed at the end of the frame, so a closing
        /// tab still finds its panel in place when it stores its location.
        /// </summary>
        protected virtual void LateUpdate()
        {
            if (_emptied)
            {
                RemoveIfEmpty();
            }
        }

        void RemoveIfEmpty()
        {
            _emptied = false;
            if (Tabs.Count > 0)
            {
                return;
            }

            Parent?.RemoveChild(this);
            Destroy(gameObject);
        }

        public void Focus()
        {
            Window window = Window;
            if (window != null)
            {
                window.Focus();
            }
        }
    }
}
