/// <summary>
/// Builds request URLs for the tenant events service: negotiation, adding events, views by object
/// type or paged by project, and event ranges by id. The base URL and key come from the hosts'
/// Tenants entry.
/// </summary>
public readonly struct EventsAPI
{
	/// <summary>
	/// Sent as the limit on every paginated project view, whether or not a fromId is given.
	/// </summary>
	public const int PaginationLimit = 5000;

	readonly string Url;
	readonly string Key;

	public string Negotiate(int tenantId) => $"{Url}tenants/{tenantId}/negotiate?code={Key}";
	public string AddEvents(int tenantId) => $"{Url}tenants/{tenantId}/events?code={Key}";
	public string GetViewForObjectType(int tenantId, string objectType) => $"{Url}tenants/{tenantId}/view?code={Key}&objectType={objectType}";
	public string GetViewForProjectPaginated(int tenantId, string projectId, ulong? fromId)
	{
		// With no fromId, the fromId parameter is left out. For example, null gives
		// ...&projectId=p&limit=5000, while 42 gives ...&projectId=p&fromId=42&limit=5000.
		if (!fromId.HasValue)
		{
			return $"{Url}tenants/{tenantId}/view?code={Key}&projectId={projectId}&limit={PaginationLimit}";
		}
		return $"{Url}tenants/{tenantId}/view?code={Key}&projectId={projectId}&fromId={fromId.Value}&limit={PaginationLimit}";
	}
	public string GetEventsFrom(int tenantId, string projectId, ulong fromId) => $"{Url}tenants/{tenantId}/events?code={Key}&projectId={projectId}&fromId={fromId}";
	public string GetEventsFromTo(int tenantId, string projectId, ulong fromId, ulong toId) => $"{Url}tenants/{tenantId}/events?code={Key}&projectId={projectId}&fromId={fromId}&toId={toId}";

	public static EventsAPI Local => new EventsAPI(LorsaniaHosts.Of(UserEnvironment.LCL));
	public static EventsAPI Dev => new EventsAPI(LorsaniaHosts.Of(UserEnvironment.DEV));
	public static EventsAPI Uat => new EventsAPI(LorsaniaHosts.Of(UserEnvironment.UAT));
	public static EventsAPI Prod => new EventsAPI(LorsaniaHosts.Of(UserEnvironment.PROD));

	public EventsAPI(LorsaniaHosts host)
	{
		Url = host.Tenants.Url;
		Key = host.Tenants.Key;
	}
}
