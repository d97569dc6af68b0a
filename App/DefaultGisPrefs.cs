/// <summary>
/// No-op preference store: every read returns fresh defaults, and writes are discarded.
/// </summary>
public class DefaultGisPrefs : IGisPrefs {
    public GisLocalPrefs GetFor(ProjectGisData data) {
        return new GisLocalPrefs();
    }

    public void SetFor(ProjectGisData data, GisLocalPrefs prefs) {
        return;
    }
}
