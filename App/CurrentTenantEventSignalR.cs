/// <summary>
/// Hub connection for the current tenant; all behaviour comes from the base.
/// </summary>
public class CurrentTenantEventSignalR : TenantEventSignalR, ICurrentTenantEventSignalR
{
    public CurrentTenantEventSignalR(ICurrentTenantIdProvider tenantId, IMainToken authApi) : base(tenantId, authApi)
    {
    }
}
