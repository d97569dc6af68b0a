/// <summary>
/// Gives the id of the tenant the user has chosen.
/// </summary>
public interface ICurrentTenantIdProvider : ITenantIdProvider
{
}
