using System;
using UnityEngine;

namespace WinDocky
{
    /// <summary>
    /// The header of one TabContent in a panel. Destroying the content destroys the tab.
    /// </summary>
    public class Tab : MonoBehaviour
    {
        /// <summary>
        /// Raised when a placed tab is disabled, e.g. when it closes, so its place can be stored.
        /// </summary>
        public static event Action<Tab> OnTabDisabled;

        /// <summary>
        /// Raised with the old and the new panel when the tab moves.
        /// </summary>
        public event Action<Panel, Panel> OnPanelChanged;

        public TabContent Content { get; set; }
        public Panel Panel { get; private set; }
        public Func<bool> CanCloseCondition { get; set; }

        public RectTransform Transform => (RectTransform)transform;

        internal void SetPanel(Panel panel)
        {
            Panel oldPanel = Panel;
            Panel = panel;
            if (oldPanel != panel)
            {
                OnPanelChanged?.Invoke(oldPanel, panel);
            }
        }

        public IDockable GetRoot()
        {
            return Panel == null ? null : Panel.GetRoot();
        }

        /// <summary>
        /// Shows this tab's content and brings its window to the front.
        /// </summary>
        public void Focus()
        {
            if (Panel == null)
            {
                return;
            }

            Panel.ActiveTab = this;
            Panel.Focus();
        }

        /// <summary>
        /// Closes the tab and its content unless CanCloseCondition refuses.
        /// </summary>
        public void Close()
        {
            if (CanCloseCondition != null && !CanCloseCondition())
            {
                return;
            }

            Destroy(Content != null ? Content.gameObject : gameObject);
        }

        protected virtual void OnDisable()
        {
            if (Panel != null)
            {
                OnTabDisabled?.Invoke(this);
            }
        }

        protected virtual void OnDestroy()
        {
            if (Panel != null)
            {
                Panel.RemoveTab(this);
            }
        }
    }
}
