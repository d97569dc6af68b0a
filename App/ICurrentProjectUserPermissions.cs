/// <summary>
/// The signed-in user's access to the current project; Read or lower caps every feature at Read.
/// Disposed with its context, it gives up the Instance slot.
/// </summary>
public interface ICurrentProjectUserPermissions : IEventfulValue<UserAccessPermissions>, System.IDisposable
{
    void ResetValue();
}
