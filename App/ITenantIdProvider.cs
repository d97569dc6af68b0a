/// <summary>
/// Exposes a tenant ID as a read-only integer.
/// </summary>
public interface ITenantIdProvider
{
    int TenantId { get; }
}
