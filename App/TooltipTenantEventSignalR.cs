/// <summary>
/// Runs the base SignalR event connection for the tenant given by an ITooltipTenantIdProvider.
/// </summary>
public class TooltipTenantEventSignalR : TenantEventSignalR, ITooltipTenantEventSignalR
{
    public TooltipTenantEventSignalR(ITooltipTenantIdProvider tenantId, IMainToken authApi) : base(tenantId, authApi)
    {
    }
}
