using System;
using System.Linq;

/// <summary>
/// Keeps the notification icon showing loading while any active job, or a step of one, is loading.
/// </summary>
public class NotificationIconController : IDisposable
{
    public readonly INotificationIconView View;

    public NotificationIconController(INotificationIconView view)
    {
        View = view;
        Notifications.OnNotificationChanged += OnNotificationChanged;
        Refresh();
    }

    public void Dispose()
    {
        Notifications.OnNotificationChanged -= OnNotificationChanged;
    }

    private void OnNotificationChanged(IBaseNotification notification) => Refresh();

    private void Refresh()
    {
        View.IsLoading = Notifications.All.Any(n => n.IsActive &&
            (n.Status == NotificationStatus.Loading || n.SubNotifications.Any(s => s.Status == NotificationStatus.Loading)));
    }
}
