/// <summary>
/// Materials on/off switch kept in local preferences, on by default.
/// </summary>
public static class MaterialPreferences
{
	public const string MaterialsDisabledInspectorMessage = "Custom materials are disabled";
	public static LocalPrefs.Bool MaterialsEnabled = LocalPrefs.Bool.Get("Materials.Enabled", true);
}
