/// <summary>
/// Exposes one read-only boolean Value for the admin mode setting.
/// </summary>
public interface IAdminMode
{
    bool Value { get; }
}
