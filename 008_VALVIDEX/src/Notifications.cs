using System;
using System.Collections.Generic;

/// <summary>
/// The notifications of the running session, newest last.
/// </summary>
public static class Notifications
{
    private static readonly List<IRootNotification> Roots = new List<IRootNotification>();

    public static event Action<IBaseNotification> OnNotificationChanged = delegate { };

    /// <summary>
    /// Every listed job; jobs deactivated with clear leave the list once inactive.
    /// </summary>
    public static IReadOnlyList<IRootNotification> All
    {
        get
        {
            Roots.RemoveAll(n => n is Notification { ClearWhenInactive: true, IsActive: false });
            return Roots;
        }
    }

    public static IRootNotification Create(string text, NotificationStatus status = NotificationStatus.Default)
    {
        var notification = new Notification(text, status);
        Roots.Add(notification);
        InvokeOnNotificationChanged(notification);
        return notification;
    }

    public static void InvokeOnNotificationChanged(IBaseNotification notification) => OnNotificationChanged?.Invoke(notification);
}
