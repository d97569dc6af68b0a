/*
 * A toggle that opens and tracks a tab content instance through the tab content manager. Its state
 * stays in step with instances created or destroyed anywhere for the prefab's ID. Opening asks the
 * manager for the instance under Parent, which defaults to the manager's transform. Focusing makes
 * the instance's tab active in its panel.
 */
using UnityEngine;

namespace WinDocky
{
    public class ToggleTabContent : ViewToggle<TabContent>
    {
        private static TabContentManager ContentManager => TabContentManager.Instance;

        protected override void Awake()
		{
			if (Parent == null)
			{
				if (ContentManager == null)
				{
					Debug.LogWarning("No TabContentManager is present.", this);
					// Without a manager, Awake stops before the base setup and the subscription
					// run.
					return;
				}

				Parent = ContentManager.transform;
			}

			base.Awake();

            ContentManager.RegisterOnInstanceCreatedOrDestroyedAndTryInvoke(Prefab.ID, OnInstanceCreatedOrDestroyed);
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			if (ContentManager != null)
			{
				ContentManager.OnInstanceCreatedOrDestroyed -= OnInstanceCreatedOrDestroyed;
			}
		}

		/// <summary>
		/// The instance counts as configured only once its tab is docked in a panel.
		/// </summary>
		public override bool IsInstanceConfigured => Instance.Tab != null && Instance.Tab.Panel != null;

        public override bool FocusInstance()
		{
			Instance.Tab.Panel.ActiveTab = Instance.Tab;
			Instance.Tab.Focus();
			return true;
		}

		public override void OpenInstance()
		{
			// An existing instance for the ID is reused rather than duplicated.
			ContentManager.GetOrCreateContentInstance(Prefab.ID, Parent, true, out var instance);
		}

		private void OnInstanceCreatedOrDestroyed(TabContent content, bool created)
		{
			if (content.ID == Prefab.ID)
			{
				Instance = content;
				ToggleWithoutEvent(created);
			}
		}
    }
}
