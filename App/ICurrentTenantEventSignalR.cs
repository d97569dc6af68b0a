/// <summary>
/// The event hub connection of the chosen tenant.
/// </summary>
public interface ICurrentTenantEventSignalR : IEventSignalR
{
}
