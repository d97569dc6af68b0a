public readonly struct SensgridAPI
{
	public readonly string Url;
	public readonly string TokenScope;

	public SensgridAPI(LorsaniaHosts host)
	{
		Url = host.Sensgrid.Url;
		// The host's Key field is exposed here as a token scope, not as a query code.
		TokenScope = host.Sensgrid.Key;
	}
}
