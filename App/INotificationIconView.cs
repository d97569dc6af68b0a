public interface INotificationIconView
{
    /// <summary>
    /// The icon represents at least one downloading notification
    /// </summary>
    bool IsLoading { set; get; }
}
