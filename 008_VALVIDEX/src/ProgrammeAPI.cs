/// <summary>
/// Endpoint URLs of the programme (schedule file) conversion host.
/// </summary>
public readonly struct ProgrammeAPI
{
	readonly string Url;
	readonly string Key;

	/// <summary>
	/// The bucket programme files are kept in.
	/// </summary>
	public string BucketKey => "vb_programmes";

	/// <summary>
	/// Callers append the fileName and bucketKey query parameters.
	/// </summary>
	public string Convert => $"{Url}convert?code={Key}";

	public ProgrammeAPI(LorsaniaHosts host)
	{
		Url = host.Programme.Url;
		Key = host.Programme.Key;
	}
}
