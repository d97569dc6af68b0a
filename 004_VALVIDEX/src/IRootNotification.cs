/// <summary>
/// A notification that lists the steps of a longer job as sub-notifications.
/// </summary>
public interface IRootNotification : ISubNotification
{
    ISubNotification AddSubNotification(string text, NotificationStatus status = NotificationStatus.Default, bool onlyRemoveAfterParentCompletes = false);
}
