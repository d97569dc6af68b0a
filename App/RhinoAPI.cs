/// <summary>
/// Endpoint URLs of the automation (Grasshopper generator) host.
/// </summary>
public readonly struct RhinoAPI
{
	readonly string Url;
	readonly string Key;

	public string Generators => $"{Url}generators?code={Key}";

	/// <summary>
	/// A format string: {0} is the generator's name.
	/// </summary>
	public string GeneratorDefinitions => $"{Url}generators/{{0}}/definition?code={Key}";

	public string Generate => $"{Url}generate?code={Key}";

	/// <summary>
	/// A format string: {0} is the generation job's id.
	/// </summary>
	public string Status => $"{Url}status/{{0}}?code={Key}";

	public string AddTool => $"{Url}tools/add?code={Key}";
	public string RemoveTool => $"{Url}tools/remove?code={Key}";
	public string ToolVisibility => $"{Url}tools/visibility?code={Key}";

	public static RhinoAPI Local => new RhinoAPI(LorsaniaHosts.Of(UserEnvironment.LCL));
	public static RhinoAPI Dev => new RhinoAPI(LorsaniaHosts.Of(UserEnvironment.DEV));
	public static RhinoAPI Uat => new RhinoAPI(LorsaniaHosts.Of(UserEnvironment.UAT));
	public static RhinoAPI Prod => new RhinoAPI(LorsaniaHosts.Of(UserEnvironment.PROD));

	public RhinoAPI(LorsaniaHosts host)
	{
		Url = host.Rhino.Url;
		Key = host.Rhino.Key;
	}
}
