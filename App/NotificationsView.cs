/*
 * Shows root notifications, each with nested sub-notifications, in a scrollable jobs tab, and
 * reuses pooled UI objects between refreshes. SetContent zeroes the tab's active count, takes one
 * item per notification from Tab<T>.AddItem, fills that item's sub-items, and then hides the
 * pooled objects that were not reused. Awake stores the instance statically, wires the all-jobs
 * toggle and shows the jobs tab.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class NotificationsView : MonoBehaviour, INotificationsView
{
	[field: SerializeField]
	public JobsTab Jobs { get; private set; }
	[field: SerializeField]
	public Toggle AllJobsToggle { get; private set; }

	public static NotificationsView Instance { get; private set; }

	public Tab CurrentTab { get; private set; }

	protected virtual void Awake()
	{
		Instance = this;
		Jobs.Initialize(this);
		// The lambda reads the event only when the toggle fires, so handlers subscribed after
		// Awake still get the call, and the empty default delegate keeps it from being null.
		AllJobsToggle.onValueChanged.AddListener(isOn => this.OnShowAllJobsToggled(isOn));

		SetTab(Jobs);
	}

	protected virtual void OnEnable()
	{
		CallWhenEnabled.InvokeAndClear();
	}

	private void SetTab(Tab tab)
	{
		this.CurrentTab?.SetActive(isActive: false);
		this.CurrentTab = tab;
		this.CurrentTab.SetActive(isActive: true);
		this.CurrentTab.ScrollRect.verticalScrollbar.value = 0f;
	}

	public void SetContent(IReadOnlyList<IRootNotification> notifications)
	{
		// Example: with five pooled items and three notifications, items 0 to 2 are reused and
		// RemoveSpareItems hides items 3 and 4; with no notifications, every pooled item is
		// hidden.
		this.Jobs.ActiveItemCount = 0;

		for(int i = 0; i < notifications.Count; i++)
		{
			IRootNotification notification = notifications[i];
			NotificationsViewJobItem item = this.CreateJobItem(notification);
			// The item does not reset its own sub-item count, so it has to be zeroed here before
			// the sub-notifications are added again.
			item.ActiveSubItems = 0;
			for(int j = 0; j < notification.SubNotifications.Count; j++)
			{
				ISubNotification subNotification = notification.SubNotifications[j];
				item.AddSubNotification(subNotification);
			}
			item.RemoveSpareSubNotifications();
		}

		this.Jobs.RemoveSpareItems();
	}

	public NotificationsViewJobItem CreateJobItem(IRootNotification notification)
	{
		NotificationsViewJobItem item = this.Jobs.AddItem();
		item.Notification = notification;
		return item;
	}

	public void SetAllJobsToggleWithoutNotify(bool isOn)
	{
		this.AllJobsToggle.SetIsOnWithoutNotify(isOn);
	}

	public event Action<bool> OnShowAllJobsToggled = delegate { };

	[Serializable]
	public class Tab
	{
		[field: SerializeField]
		public ScrollRect ScrollRect { get; private set; }
		[field: SerializeField]
		public RectTransform ContentRoot { get; private set; }

		public void Initialize(NotificationsView view)
		{
			this.SetActive(isActive: false);
			view.SetTab(this);
		}

		public void SetActive(bool isActive)
		{
			this.ContentRoot.gameObject.SetActive(isActive);
			this.ScrollRect.gameObject.SetActive(isActive);
		}
	}

	[Serializable]
	public class Tab<T> : Tab where T : MonoBehaviour
	{
		public readonly List<T> Items = new List<T>();

		[field: SerializeField]
		public T ItemTemplate { get; private set; }

		public int ActiveItemCount { get; set; }

		public T AddItem()
		{
			// Items past ActiveItemCount are hidden but kept, and a new clone is made only once
			// every pooled item is in use.
			if(this.ActiveItemCount >= this.Items.Count)
			{
				T newItem = Instantiate(ItemTemplate, ContentRoot, false);
				this.Items.Add(newItem);
				ActiveItemCount++;
				return newItem;
			}
			else
			{
				T existingItem = this.Items[this.ActiveItemCount];
				existingItem.gameObject.SetActive(true);
				ActiveItemCount++;
				return existingItem;
			}
		}

		public void RemoveSpareItems()
		{
			for(int i = this.ActiveItemCount; i < this.Items.Count; i++)
			{
				this.Items[i].gameObject.SetActive(false);
			}
		}
	}

	[Serializable]
	public class JobsTab : Tab<NotificationsViewJobItem> { }

	public OnceOffAction CallWhenEnabled { get; } = new OnceOffAction();
}
