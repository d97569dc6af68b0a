/// <summary>
/// The event hub connection of the tooltip tenant.
/// </summary>
public interface ITooltipTenantEventSignalR : IEventSignalR
{
}
