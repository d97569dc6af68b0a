using Zenject;

/// <summary>
/// Snap settings; the toggles are saved and loaded from local prefs under keys prefixed with
/// "SnapSettings.".
/// </summary>
public class SnapSettings : ISnapSettings
{
    private const string PrefPrefix = "SnapSettings.";

    // View
    // By design, we aren't exposing a public function to toggle this
    // value, so callers don't have to directly access this class
    public IEventfulValue<bool> ShowView { get; set; } = new EventfulValue<bool>();

    // Toggles
    // All settings are stored in LocalPrefs, so then when we restart the client we keep our settings

    public IEventfulValue<bool> Enabled { get; set; } = LocalPrefs.Bool.Get(PrefPrefix + nameof(Enabled), false);
    public IEventfulValue<bool> Vertex { get; set; } = LocalPrefs.Bool.Get(PrefPrefix + nameof(Vertex), false);
    public IEventfulValue<bool> Edge { get; set; } = LocalPrefs.Bool.Get(PrefPrefix + nameof(Edge), false);
    public IEventfulValue<bool> Angle { get; set; } = LocalPrefs.Bool.Get(PrefPrefix + nameof(Angle), false);
}
