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

	public ConvertAPI(LorsaniaHosts host)
	{
		Url = host.ConvertStart.Url;
		Key = host.ConvertStart.Key;
	}
}
