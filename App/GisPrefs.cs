/// <summary>
/// Stores local GIS preferences per project as JSON under the key "GisLocalPrefs-" followed by the
/// project's GUID, with a new GisLocalPrefs as the default.
/// </summary>
public class GisPrefs : IGisPrefs
{
	public GisLocalPrefs GetFor(ProjectGisData data)
	{
		return GetPrefsFor(data).Value;
	}

	public void SetFor(ProjectGisData data, GisLocalPrefs prefs)
	{
		GetPrefsFor(data).ForceSetValue(prefs);
	}

	LocalPrefs.ILocalPref<GisLocalPrefs> GetPrefsFor(ProjectGisData data)
	{
		return LocalPrefs.Json<GisLocalPrefs>.Get($"{nameof(GisLocalPrefs)}-{data.GUID}", new GisLocalPrefs());
	}
}
