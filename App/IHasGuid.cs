/// <summary>
/// Exposes GUID.
/// </summary>
public interface IHasGuid
{
    /// <summary>
    /// Stable identifier for the item.
    /// </summary>
    string GUID { get; }
}
