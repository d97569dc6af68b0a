/// <summary>
/// Holds the Sensgrid base URL and, as TokenScope, the Key of the hosts' Sensgrid entry. Static
/// properties build one from each environment's hosts.
/// </summary>
public readonly struct SensgridAPI
{
	public readonly string Url;
	public readonly string TokenScope;

	public static SensgridAPI Local => new SensgridAPI(LorsaniaHosts.Of(UserEnvironment.LCL));
	public static SensgridAPI Dev => new SensgridAPI(LorsaniaHosts.Of(UserEnvironment.DEV));
	public static SensgridAPI Uat => new SensgridAPI(LorsaniaHosts.Of(UserEnvironment.UAT));
	public static SensgridAPI Prod => new SensgridAPI(LorsaniaHosts.Of(UserEnvironment.PROD));

	public SensgridAPI(LorsaniaHosts host)
	{
		Url = host.Sensgrid.Url;
		TokenScope = host.Sensgrid.Key;
	}
}
