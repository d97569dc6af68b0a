/// <summary>
/// The signed-in user's access to the current project; Read or lower caps every feature at Read.
/// </summary>
public interface ICurrentProjectUserPermissions : IEventfulValue<UserAccessPermissions>
{
    void ResetValue();
}
