/// <summary>
/// The AR publishing host.
/// </summary>
public readonly struct ArPublishAPI
{
	readonly string Url;
	readonly string Key;

	public ArPublishAPI(LorsaniaHosts host)
	{
		Url = host.ArPublish.Url;
		Key = host.ArPublish.Key;
	}
}
