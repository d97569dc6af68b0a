/*
 * Forwards volume and mute changes from the settings view into the preferences through
 * ForceSetValue. It also seeds the view with the stored values at construction, and Dispose
 * removes the forwarding.
 */
using System;
using Zenject;

public class SoundSettingsViewController : IDisposable
{
    public readonly IApplicationPreferences ApplicationPreferences;
    public readonly IApplicationSettingsViewController ApplicationSettings;

    public SoundSettingsViewController(IApplicationPreferences applicationPreferences,
        IApplicationSettingsViewController applicationSettingsViewController)
    {
        ApplicationPreferences = applicationPreferences;
        ApplicationSettings = applicationSettingsViewController;

        ApplicationSettings.OnMasterVolumeSet += ApplicationPreferences.MasterVolume.ForceSetValue;
        ApplicationSettings.OnMasterMuteToggled += ApplicationPreferences.MasterMuted.ForceSetValue;

        ApplicationSettings.SetDefaultMasterSettings(ApplicationPreferences.MasterVolume.Value, ApplicationPreferences.MasterMuted.Value);
    }

    public void Dispose()
    {
        // Method-group delegates on the same target compare equal, so these removals detach the
        // handlers added in the constructor.
        ApplicationSettings.OnMasterVolumeSet -= ApplicationPreferences.MasterVolume.ForceSetValue;
        ApplicationSettings.OnMasterMuteToggled -= ApplicationPreferences.MasterMuted.ForceSetValue;
    }
}
