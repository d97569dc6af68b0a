/// <summary>
/// One line of a notification: a text and a status.
/// </summary>
public interface ISubNotification
{
    string Text { get; set; }
    NotificationStatus Status { get; set; }

    void Set(string text, NotificationStatus status);
}
