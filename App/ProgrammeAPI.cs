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

	public static ProgrammeAPI Local => new ProgrammeAPI(LorsaniaHosts.Of(UserEnvironment.LCL));
	public static ProgrammeAPI Dev => new ProgrammeAPI(LorsaniaHosts.Of(UserEnvironment.DEV));
	public static ProgrammeAPI Uat => new ProgrammeAPI(LorsaniaHosts.Of(UserEnvironment.UAT));
	public static ProgrammeAPI Prod => new ProgrammeAPI(LorsaniaHosts.Of(UserEnvironment.PROD));

	public ProgrammeAPI(LorsaniaHosts host)
	{
		Url = host.Programme.Url;
		Key = host.Programme.Key;
	}
}
