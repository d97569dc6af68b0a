/*
 * Links the settings view to the controller. The constructor subscribes the controller's handlers
 * to view events, pushes the current graphics mode, screen mode and resolutions into the view, and
 * listens to the on-screen keyboard preference. Dispose removes the same subscriptions. Volume and
 * mute changes are not handled here but re-raised for outside listeners. Enabling the keyboard
 * moves the app out of exclusive full screen and locks the full-screen toggle.
 */
using System;
using UnityEngine;

public class ApplicationSettingsViewController : IApplicationSettingsViewController, IDisposable
{
    public readonly IApplicationSettingsView View;
    public readonly IApplicationSettingsController Controller;
    public readonly IApplicationPreferences ApplicationPreferences;

    public event Action<float> OnMasterVolumeSet = (float a) => { };
    public event Action<bool> OnMasterMuteToggled = (bool a) => { };

    public ApplicationSettingsViewController(IApplicationSettingsView view, IApplicationSettingsController controller, IApplicationPreferences applicationPreferences)
    {
        View = view;
        Controller = controller;
        ApplicationPreferences = applicationPreferences;

        View.OnFullScreenToggledOn += Controller.SetFullScreenMode;
        View.OnWindowedFullScreenToggledOn += Controller.SetWindowedFullScreenMode;
        View.OnWindowedToggledOn += Controller.SetWindowedScreenMode;

        View.OnLowGraphicsToggledOn += Controller.SetLowGraphicsMode;
        View.OnMedGraphicsToggledOn += Controller.SetMedGraphicsMode;
        View.OnHighGraphicsToggledOn += Controller.SetHighGraphicsMode;
        View.OnUltraGraphicsToggledOn += Controller.SetUltraGraphicsMode;

        View.OnResolutionSelected += Controller.SetResolution;

        View.OnClearDataButtonClicked += Controller.OnClearDataButtonClicked;

        View.OnMasterVolumeSet += OnMasterVolume;
        View.OnMasterMuteToggled += OnMasterMute;

        // set slider and toggles to current state
        View.SetDefaultToggles(Controller.CurrentGraphicsMode, Controller.CurrentFullScreenMode);

        // Dispose removes this handler from OnValueChangedTo.
        ApplicationPreferences.OSKEnabled.InvokeAndRegisterOnValueChangedTo(OnOSKToggled);
        RefreshResolutions();
    }

    public void Dispose()
    {
        View.OnFullScreenToggledOn -= Controller.SetFullScreenMode;
        View.OnWindowedFullScreenToggledOn -= Controller.SetWindowedFullScreenMode;
        View.OnWindowedToggledOn -= Controller.SetWindowedScreenMode;
        View.OnLowGraphicsToggledOn -= Controller.SetLowGraphicsMode;
        View.OnMedGraphicsToggledOn -= Controller.SetMedGraphicsMode;
        View.OnHighGraphicsToggledOn -= Controller.SetHighGraphicsMode;
        View.OnUltraGraphicsToggledOn -= Controller.SetUltraGraphicsMode;
        View.OnResolutionSelected -= Controller.SetResolution;
        View.OnClearDataButtonClicked -= Controller.OnClearDataButtonClicked;
        View.OnMasterVolumeSet -= OnMasterVolume;
        View.OnMasterMuteToggled -= OnMasterMute;

        ApplicationPreferences.OSKEnabled.OnValueChangedTo -= OnOSKToggled;
    }

    private void OnOSKToggled(bool isOn)
    {
        // The view is updated here because the controller's screen-mode change is not reported
        // back to the view.
        if (isOn && Controller.CurrentFullScreenMode == FullScreenMode.ExclusiveFullScreen)
        {
            Controller.OnOSKToggledOn();
            View.SetDefaultScreenMode(FullScreenMode.FullScreenWindow);
        }

        // The full-screen toggle is locked while the keyboard is enabled and unlocked again when
        // it is disabled.
        View.SetFullscreenToggleInteractable(!isOn);
    }

    private void OnMasterVolume(float volume)
    {
        OnMasterVolumeSet(volume);
    }

    private void OnMasterMute(bool isMuted)
    {
        OnMasterMuteToggled(isMuted);
    }

    private void RefreshResolutions()
    {
        View.ClearResolutions();

        var resolutions = Screen.resolutions;
        // Walks Screen.resolutions from last to first, so the dropdown lists them in the reverse
        // order of that array.
        for(var i = resolutions.Length - 1; i >= 0; i--)
        {
            View.AddResolution(resolutions[i]);
        }

        // If the current resolution is not among the listed ones, the view appends it before
        // selecting it.
        View.ShowCurrentResolution(Screen.currentResolution);
    }

    public void SetDefaultMasterSettings(float volume, bool isMuted)
    {
        View.SetDefaultMasterVolume(volume, isMuted);
    }
}
