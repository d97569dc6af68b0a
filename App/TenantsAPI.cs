/// <summary>
/// Endpoint URLs of the tenants host.
/// </summary>
public readonly struct TenantsAPI
{
	readonly string Url;
	readonly string Key;

	/// <summary>
	/// Url is joined to each path with no separator, so it has to end with its own slash, and every
	/// endpoint carries Key as the code query value.
	/// </summary>
	public string Tenants => $"{Url}tenants?code={Key}";
	public string TenantUsers(int tenantId) => $"{Url}tenants/{tenantId}/users?code={Key}";
	public string TenantUser(int tenantId, string userName) => $"{Url}tenants/{tenantId}/users/{userName}?code={Key}";
	public string DeleteProject(int tenantId, string projectGuid, string projectName) => $"{Url}tenants/{tenantId}/projects/{projectGuid}?code={Key}&projectName={projectName}";

	/// <summary>
	/// Each preset builds a new value from that environment's host entry on every read.
	/// </summary>
	public static TenantsAPI Local => new TenantsAPI(LorsaniaHosts.Of(UserEnvironment.LCL));
	public static TenantsAPI Dev => new TenantsAPI(LorsaniaHosts.Of(UserEnvironment.DEV));
	public static TenantsAPI Uat => new TenantsAPI(LorsaniaHosts.Of(UserEnvironment.UAT));
	public static TenantsAPI Prod => new TenantsAPI(LorsaniaHosts.Of(UserEnvironment.PROD));

	/// <summary>
	/// Only the tenants URL and key are taken from the host.
	/// </summary>
	public TenantsAPI(LorsaniaHosts host)
	{
		Url = host.Tenants.Url;
		Key = host.Tenants.Key;
	}
}
