/// <summary>
/// One backend host: its base URL (ending in a slash) and the key sent as the code query parameter.
/// </summary>
public struct LorsaniaHost
{
	public string Url;
	public string Key;
}
