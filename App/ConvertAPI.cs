/// <summary>
/// Endpoint URLs of the model conversion host (SVF to GLB).
/// </summary>
public readonly struct ConvertAPI
{
	readonly string Url;
	readonly string Key;

	/// <summary>
	/// Prefix of the buckets the converted models are written to.
	/// </summary>
	public string BucketPrefix => "vb_svf";

	public string ConvertSvfToGlb => $"{Url}ConvertSvfToGlb?code={Key}";

	public static ConvertAPI Local => new ConvertAPI(LorsaniaHosts.Of(UserEnvironment.LCL));
	public static ConvertAPI Dev => new ConvertAPI(LorsaniaHosts.Of(UserEnvironment.DEV));
	public static ConvertAPI Uat => new ConvertAPI(LorsaniaHosts.Of(UserEnvironment.UAT));
	public static ConvertAPI Prod => new ConvertAPI(LorsaniaHosts.Of(UserEnvironment.PROD));

	public ConvertAPI(LorsaniaHosts host)
	{
		Url = host.ConvertStart.Url;
		Key = host.ConvertStart.Key;
	}
}
