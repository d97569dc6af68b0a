/// <summary>
/// The state a notification shows. Several names stand for the same state.
/// </summary>
public enum NotificationStatus
{
    None,
    Default = None,
    Inform,
    Loading,
    InProgress = Loading,
    InProcess = Loading,
    Processing = Loading,
    Running = Loading,
    Completed,
    Complete = Completed,
    Success,
    SUCCESS = Success,
    Positive = Success,
    Warning,
    Error,
    ERROR = Error,
    Failed = Error,
    Failure = Error,
    Negative = Error
}
