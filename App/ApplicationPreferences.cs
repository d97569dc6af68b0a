/*
 * Declares the stored user preferences, each with its key and default value, and keeps GUI scaling
 * within a fixed range.
 */
using static LocalPrefs;
using UnityEngine;

public class ApplicationPreferences : IApplicationPreferences
{
    public ILocalPref<float> MasterVolume { get; } = Float.Get("MasterVolume", 100.0f);
    public ILocalPref<bool> MasterMuted { get; } = Bool.Get("MasterMuted", false);
    public ILocalPref<float> GUIScaling { get; } = Float.Get("GUIScaling", 1.0f);
    public ILocalPref<bool> DarkTheme { get; } = Bool.Get("DarkTheme", true);
    public ILocalPref<bool> HideWindowLabels { get; } = Bool.Get("HideWindowLabels", false);
    public EventfulValue<bool> OSKEnabled { get; } = Bool.Get("OSKEnabled", false);

    public ApplicationPreferences()
    {
        // The handler rewrites the incoming value by reference before the change goes through, so
        // a request of 8 becomes 5.0 and 0.2 becomes 0.5.
        GUIScaling.OnValueChanging += 
            (ref float value) => 
            {
                value = Mathf.Clamp(value, 0.5f, 5.0f);
            };
    }
}
