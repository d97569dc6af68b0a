/// <summary>
/// A project's GIS settings that are kept on this device only.
/// </summary>
public interface IGisPrefs
{
    GisLocalPrefs GetFor(ProjectGisData data);
    void SetFor(ProjectGisData data, GisLocalPrefs prefs);
}
