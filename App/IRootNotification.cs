using System.Collections.Generic;

/// <summary>
/// A notification that lists the steps of a longer job as sub-notifications.
/// </summary>
public interface IRootNotification : ISubNotification
{
    IReadOnlyList<ISubNotification> SubNotifications { get; }
    bool IsExpanded { get; set; }
    bool IsActive { get; set; }

    ISubNotification AddSubNotification(string text, NotificationStatus status = NotificationStatus.Default, bool onlyRemoveAfterParentCompletes = false);
    void CompleteLastSubNotification();
    void DeactivateAfterTime(bool clear = true);
    void CancelDeactivateAfterTime();
    void Click();
}
