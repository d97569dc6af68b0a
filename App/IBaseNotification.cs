/// <summary>
/// What every notification line shows: a text and a status.
/// </summary>
public interface IBaseNotification
{
    string Text { get; set; }
    NotificationStatus Status { get; set; }

    void Set(string text, NotificationStatus status);

    /// <summary>
    /// Changes the text and keeps the status.
    /// </summary>
    void Set(string text) => Set(text, Status);
}
