/*
 * Shows one root notification as a button with a dropdown of pooled sub-items. The expanded state
 * lives on the notification: it is copied into the dropdown when a different notification is
 * assigned and written back whenever the dropdown changes, so a pooled item that is reused for
 * another notification keeps each notification's own state.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class NotificationsViewJobItem : NotificationsViewJobItem<IRootNotification>
{
	[field: SerializeField]
	public RectTransform ContentRoot { get; private set; }
	[field: SerializeField]
	public NotificationsViewJobSubItem SubItemTemplate { get; private set; }
	[field: SerializeField]
	public Button Button { get; private set; }
	[field: SerializeField]
	public ToggleDropdown ToggleDropdown { get; private set; }

	public int ActiveSubItems { get; set; }

	public override IRootNotification Notification
	{
		get => base.Notification;
		set
		{
			if(this.Notification != value)
			{
				// The toggle stays hidden until AddSubNotification shows it, and
				// RemoveSpareSubNotifications hides it again if no sub-notifications were added.
				this.ToggleDropdown.IsToggleVisible = false;
				this.ToggleDropdown.IsContentActive = value.IsExpanded;
			}
			base.Notification = value;
		}
	}

	private readonly List<NotificationsViewJobSubItem> SubItems = new List<NotificationsViewJobSubItem>();

	protected virtual void Awake()
	{
		this.Button.onClick.AddListener(() => this.Notification.Click());
		this.ToggleDropdown.OnContentActiveChanged += isActive =>
		{
			if(this.Notification != null)
			{
				this.Notification.IsExpanded = isActive;
			}
		};
	}

	public NotificationsViewJobSubItem AddSubNotification(ISubNotification subNotification)
	{
		this.ToggleDropdown.IsToggleVisible = true;
		NotificationsViewJobSubItem subItem;
		// This uses the same pooling as Tab<T>.AddItem: it reuses the entry at ActiveSubItems, or
		// clones the template once all entries are in use.
		if(this.ActiveSubItems >= this.SubItems.Count)
		{
			subItem = Instantiate(this.SubItemTemplate, this.ContentRoot, false);
			this.SubItems.Add(subItem);
		}
		else
		{
			subItem = this.SubItems[this.ActiveSubItems];
			subItem.gameObject.SetActive(true);
		}

		this.ActiveSubItems++;
		subItem.Notification = subNotification;

		return subItem;
	}

	public void RemoveSpareSubNotifications()
	{
		if (ActiveSubItems <= 0)
		{
			this.ToggleDropdown.IsToggleVisible = false;
		}
		for(int i = this.ActiveSubItems; i < this.SubItems.Count; i++)
		{
			this.SubItems[i].gameObject.SetActive(false);
		}
	}
}
