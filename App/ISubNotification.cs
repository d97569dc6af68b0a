/// <summary>
/// One line of a notification: a text and a status, in the job of its Root.
/// </summary>
public interface ISubNotification : IBaseNotification
{
    IRootNotification Root { get; }
}
