/*
 * Deferred-call view that lists root notifications and both reports and sets a show-all-jobs
 * toggle.
 */
using System;
using System.Collections.Generic;

public interface INotificationsView : IDeferCallsUntilEnabled
{
    void SetContent(IReadOnlyList<IRootNotification> notifications);

    event Action<bool> OnShowAllJobsToggled;
    void SetAllJobsToggleWithoutNotify(bool isOn);
}
