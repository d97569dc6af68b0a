/// <summary>
/// The AR publishing host.
/// </summary>
public readonly struct ArPublishAPI
{
	readonly string Url;
	readonly string Key;

	/// <summary>
	/// Appends straight onto Url with no separator, so Url needs its trailing slash: a Url of
	/// "base/" with key K gives "base/publish?code=K".
	/// </summary>
	public string Publish => $"{Url}publish?code={Key}";

	/// <summary>
	/// Each environment property builds a new value from that environment's host entry on every
	/// read.
	/// </summary>
	public static ArPublishAPI Local => new ArPublishAPI(LorsaniaHosts.Of(UserEnvironment.LCL));
	public static ArPublishAPI Dev => new ArPublishAPI(LorsaniaHosts.Of(UserEnvironment.DEV));
	public static ArPublishAPI Uat => new ArPublishAPI(LorsaniaHosts.Of(UserEnvironment.UAT));
	public static ArPublishAPI Prod => new ArPublishAPI(LorsaniaHosts.Of(UserEnvironment.PROD));

	public ArPublishAPI(LorsaniaHosts host)
	{
		Url = host.ArPublish.Url;
		Key = host.ArPublish.Key;
	}
}
