/// <summary>
/// Endpoint URLs of the tenants host.
/// </summary>
public readonly struct TenantsAPI
{
	readonly string Url;
	readonly string Key;

	public string Tenants => $"{Url}tenants?code={Key}";

	public TenantsAPI(LorsaniaHosts host)
	{
		Url = host.Tenants.Url;
		Key = host.Tenants.Key;
	}
}
