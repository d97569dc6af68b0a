/*
 * Applies graphics quality, screen mode and resolution through Unity's QualitySettings and Screen
 * APIs, and runs the clear-data confirmation popup. The graphics mode is read and written as a raw
 * quality level index, so GraphicsMode values must line up with the project's quality level order.
 * The popup's toggles are read when Accept is clicked and passed to ClearData. ClearData deletes
 * the selected cache folders, then either wipes PlayerPrefs and quits, or asks the project
 * controller to reload the current scene.
 */
using UnityEngine;

public class ApplicationSettingsController : IApplicationSettingsController
{
    /// <summary>
    /// Within this class it is used only to reload the current scene after cached folders are
    /// cleared.
    /// </summary>
    public readonly IProjectControllerPC ProjectController;

    public event System.Action<GraphicsMode> OnGraphicsModeChanged;

    public GraphicsMode CurrentGraphicsMode 
    { 
        get 
        {
            // Casts the quality level index straight to GraphicsMode; an index with no matching
            // enum member still comes back as that raw value.
            return (GraphicsMode)QualitySettings.GetQualityLevel();
        }
        set 
        {
            // The true argument tells Unity to apply expensive changes, such as anti-aliasing,
            // right away.
            QualitySettings.SetQualityLevel((int)value, true);
            // Raised on every set, even when the mode is unchanged; it is null-conditional
            // because, unlike the other events here, it has no default handler.
            OnGraphicsModeChanged?.Invoke(value);
        }
    }

    public FullScreenMode CurrentFullScreenMode
    { 
        get 
        {
            return Screen.fullScreenMode;
        }
        set
        {
            Screen.fullScreenMode = value;
        }
    }

    public ApplicationSettingsController(IProjectControllerPC projectController)
    {
        ProjectController = projectController;
    }

    public void OnOSKToggledOn()
    {
        // Only exclusive full screen is switched; borderless and windowed modes are left as they
        // are.
        if(CurrentFullScreenMode == FullScreenMode.ExclusiveFullScreen)
        {
            SetWindowedFullScreenMode();
        }
    }

    public void SetHighGraphicsMode()
    {
        CurrentGraphicsMode = GraphicsMode.High;
    }

    public void SetLowGraphicsMode()
    {
        CurrentGraphicsMode = GraphicsMode.Low;
    }

    public void SetMedGraphicsMode()
    {
        CurrentGraphicsMode = GraphicsMode.Medium;
    }

    public void SetUltraGraphicsMode()
    {
        CurrentGraphicsMode = GraphicsMode.Ultra;
    }

    public void SetFullScreenMode()
    {
        // Keeps the current width and height and changes only the mode.
        Screen.SetResolution(Screen.width, Screen.height, FullScreenMode.ExclusiveFullScreen);
    }

    public void SetWindowedFullScreenMode()
    {
        Screen.SetResolution(Screen.width, Screen.height, FullScreenMode.FullScreenWindow);
    }

    public void SetWindowedScreenMode()
    {
        // Unlike the two full-screen setters, this assigns the mode directly and does not call
        // SetResolution.
        Screen.fullScreenMode = FullScreenMode.Windowed;
    }

    public void SetResolution(Resolution resolution)
    {
        // Keeps whatever screen mode is active and applies the chosen size and refresh rate.
        Screen.SetResolution(resolution.width, resolution.height, Screen.fullScreenMode, resolution.refreshRateRatio);
    }

    public void OnClearDataButtonClicked()
    {
        // show confirm popup
        var popup = IPopupFactory<IUserInputView>.Create();
        popup.Title = "Clear Data";

        // add toggles
        var prefsToggle = popup.AddToggleField("Clear All Preferences");
        popup.AddToolTip(prefsToggle, "Clear Preferences", "This will reset all application preferences to default values, clear tokens, and shut down Lorsania Builder");

        var modelsToggle = popup.AddToggleField("Clear BIMs");
        popup.AddToolTip(modelsToggle, "Clear BIMs", "This will clear all local cached BIMs from this device");

        var resourcesToggle = popup.AddToggleField("Clear Resources");
        popup.AddToolTip(resourcesToggle, "Clear Resources", "This will clear all local cached resources from this device");

        var programmesToggle = popup.AddToggleField("Clear Programmes");
        popup.AddToolTip(programmesToggle, "Clear Programmes", "This will clear all local cached programmes from this device");

        var cameraSnapsToggle = popup.AddToggleField("Clear Camera Snaps");
        popup.AddToolTip(cameraSnapsToggle, "Clear Camera Snaps", "This will clear all local cached camera snaps from this device");

        var customLayoutsToggle = popup.AddToggleField("Clear Custom Layouts");
        popup.AddToolTip(customLayoutsToggle, "Clear Custom Layouts", "This will clear all local cached custom layouts from this device");

        var materialsToggle = popup.AddToggleField("Clear Materials");
        popup.AddToolTip(materialsToggle, "Clear Materials", "This will clear all local cached materials from this device");

        // The callback reads all seven toggle values at click time, not when the popup is built,
        // so it uses whatever the user last set.
        var acceptButton = popup.AddButton("Accept",
            () => ClearData(
                prefsToggle.Value.Value, modelsToggle.Value.Value,
                resourcesToggle.Value.Value, programmesToggle.Value.Value, 
                cameraSnapsToggle.Value.Value, customLayoutsToggle.Value.Value, materialsToggle.Value.Value),
            false, false, true);
        popup.AddButton("Open AppData Folder", OpenAppData, false, true, true);
        popup.AddCancelButton("Cancel", null);

        // Each toggle starts off and reports changes to OnChanged, so the Accept label follows the
        // current choices.
        prefsToggle.Set(false, OnChanged);
        modelsToggle.Set(false, OnChanged);
        resourcesToggle.Set(false, OnChanged);
        programmesToggle.Set(false, OnChanged);
        cameraSnapsToggle.Set(false, OnChanged);
        customLayoutsToggle.Set(false, OnChanged);
        materialsToggle.Set(false, OnChanged);

        // This local function can be used above its declaration, and it captures acceptButton and
        // the toggles.
        void OnChanged(bool value)
        {
            UpdateAcceptButtonLabel(
            prefsToggle.Value.Value, modelsToggle.Value.Value,
            resourcesToggle.Value.Value, programmesToggle.Value.Value, 
            cameraSnapsToggle.Value.Value, customLayoutsToggle.Value.Value, materialsToggle.Value.Value, acceptButton);
        }
    }

    /// <summary>
    /// Picks the label by priority, so preferences outrank any cache folder. For example, prefs and
    /// models both on gives "Accept + Shut Down", models alone gives "Accept + Reload", and nothing
    /// checked gives "Accept".
    /// </summary>
    private void UpdateAcceptButtonLabel(bool clearPrefs, bool clearModels, bool clearResources, bool clearProgrammes, bool clearCameraSnaps, bool clearCustomLayouts, bool clearMaterials, Deets.ILabelledButton acceptButton)
    {
        if (clearPrefs)
        {
            acceptButton.Text = "Accept + Shut Down";
            return;
        }
        
        if(clearModels | clearResources | clearProgrammes | clearCameraSnaps | clearCustomLayouts | clearMaterials)
        {
            acceptButton.Text = "Accept + Reload";
            return;
        }

        acceptButton.Text = "Accept";
    }

    /// <summary>
    /// Deletes each selected folder first, then handles preferences, because quitting returns
    /// before any reload could run.
    /// </summary>
    private void ClearData(bool clearPlayerPrefs, bool clearModels, bool clearResources, bool clearProgrammes, bool clearCameraSnaps, bool clearCustomLayouts, bool clearMaterials)
    {
        // Worked out before any deletion, so one cleared folder is enough to trigger a reload
        // later.
        bool reload = (clearModels || clearResources || clearProgrammes || clearCameraSnaps || clearCustomLayouts || clearMaterials);

        if (clearModels)
        {
            LorsaniaFolders.DeleteFolder(LorsaniaFolders.DerivativesFolder);
        }
        
        if (clearResources)
        {
            LorsaniaFolders.DeleteFolder(LorsaniaFolders.ResourcesFolder);
        }

        if (clearProgrammes)
        {
            LorsaniaFolders.DeleteFolder(LorsaniaFolders.ProgrammeFolder);            
        }

        if (clearCameraSnaps)
        {
            LorsaniaFolders.DeleteFolder(LorsaniaFolders.CameraSnapsFolder);
        }

        if (clearCustomLayouts)
        {
            LorsaniaFolders.DeleteFolder(LorsaniaFolders.LayoutsFolder);
        }        

        if (clearMaterials)
        {
            LorsaniaFolders.DeleteFolder(LorsaniaFolders.MaterialsFolder);
        }

        // if clear all data included preferences
        if (clearPlayerPrefs)
        {
            // clear preferences and shut down lorsania builder
            PlayerPrefs.DeleteAll();
            Application.Quit();
            // The return skips the reload because the application is quitting.
            return;
        }

        if (reload)
        {
            // Reached only when preferences were kept and at least one folder was deleted.
            ProjectController.ReloadCurrentScene();
        }
    }

    private void OpenAppData()
    {
        LorsaniaFolders.OpenFolder(LorsaniaFolders.LorsaniaCacheFolder);
    }
}
