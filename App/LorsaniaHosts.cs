/// <summary>
/// The backend hosts of a region, as served by the config host; LorsaniaCloud.SetHosts builds every
/// API from them.
/// </summary>
public struct LorsaniaHosts
{
	public LorsaniaHost Consumption;
	public LorsaniaHost ConvertStart;
	public LorsaniaHost Rhino;
	public LorsaniaHost ArPublish;
	public LorsaniaHost Programme;
	public LorsaniaHost Tenants;
	public LorsaniaHost Materials;
	public LorsaniaHost Resources;
	public LorsaniaHost CloudFiles;
	public LorsaniaHost Sensgrid;

	public GisAuthConfig[] GisAuthConfigs;
	public string GisApiKey;

	/// <summary>
	/// The hosts of one environment (VbApiHosts), from the setting "LorsaniaHosts.ENV" (JSON of
	/// this struct); blank hosts while it is unset.
	/// </summary>
	public static LorsaniaHosts Of(UserEnvironment environment) =>
		Newtonsoft.Json.JsonConvert.DeserializeObject<LorsaniaHosts>(LocalPrefs.String.Get($"{nameof(LorsaniaHosts)}.{environment}", "{}").Value);
}
