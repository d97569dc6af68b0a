/// <summary>
/// Holds a settable flag reachable only through the interface's Value property.
/// </summary>
public class OfflineMode : IOfflineMode
{
    bool IOfflineMode.Value { get; set;}
}
