/// <summary>
/// Supplies tenant ids: a constant tooltip id, a provider returning it, and a provider returning a
/// construction-time id.
/// </summary>
public class TenantConstants
{
	public const int TooltipTenantId = 1;
}

public class TooltipTenantIdProvider : ITooltipTenantIdProvider
{
	public int TenantId => TenantConstants.TooltipTenantId;
}

public class FixedTenantIdProvider : ITenantIdProvider
{
	public int TenantId { get; }

	public FixedTenantIdProvider(int tenantId)
	{
		TenantId = tenantId;
	}
}
