/// <summary>
/// Gives the id of the tenant that holds the tooltip content.
/// </summary>
public interface ITooltipTenantIdProvider : ITenantIdProvider
{
}
