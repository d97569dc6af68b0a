/// <summary>
/// Switches the viewer between online and offline, so callers read and write it as one shared flag.
/// </summary>
public interface IOfflineMode
{
    // False == Online, True == Offline
    bool Value { get; set; }
}
