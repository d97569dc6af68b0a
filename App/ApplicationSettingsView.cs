/*
 * Drives the settings panel. Awake wires Unity UI widget callbacks into plain C# events. The
 * SetDefault and Show methods write widget state without notifying, so state pushed from code does
 * not come back as a user action. Resolutions is kept parallel to the dropdown options, so a
 * selected index maps straight to a Resolution. The OSK toggle is bound to the injected preference
 * in Awake and unbound in OnDestroy.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Zenject;

public class ApplicationSettingsView : MonoBehaviour, IApplicationSettingsView
{
    [field: Header("Toggles")]
    [field:SerializeField] public TBToggle FullScreenToggle { get; private set; }
    [field: SerializeField] public TBToggle WindowedFullScreenToggle { get; private set; }
    [field: SerializeField] public TBToggle WindowedToggle { get; private set; }
    [field: SerializeField] public Toggle LowGraphicsToggle { get; private set; }
    [field: SerializeField] public Toggle MedGraphicsToggle { get; private set; }
    [field: SerializeField] public Toggle HighGraphicsToggle { get; private set; }
    [field: SerializeField] public Toggle UltraGraphicsToggle { get; private set; }
    [field: SerializeField] public Toggle MasterVolumeMuteToggle { get; private set; }
    [field: SerializeField] public Toggle OSKToggle { get; private set; }

    [field: Header("Buttons")]
    [field: SerializeField] public Button ClearDataButton { get; private set; }

    [field: Header("Dropdown")]
    [field: SerializeField] public TMP_Dropdown ResolutionDropdown { get; private set; }

    [field:Header("Sliders")]
    [field:SerializeField] public Slider MasterVolumeSlider { get; private set; }

    [field: Header("Inputs")]
    [field: SerializeField] public TMP_InputField MasterVolumeInput { get; private set; }

    /// <summary>
    /// Awake reads this field, so it must already be injected by the time Awake runs.
    /// </summary>
    [Inject]
    public readonly IApplicationPreferences ApplicationPreferences;

    public event Action OnFullScreenToggledOn = () => { };
    public event Action OnWindowedFullScreenToggledOn = () => { };
    public event Action OnWindowedToggledOn = () => { };
    public event Action OnLowGraphicsToggledOn = () => { };
    public event Action OnMedGraphicsToggledOn = () => { };
    public event Action OnHighGraphicsToggledOn = () => { };
    public event Action OnUltraGraphicsToggledOn = () => { };
    public event Action<float> OnMasterVolumeSet = (float a) => { };
    public event Action<bool> OnMasterMuteToggled = (bool a) => { };
    public event Action<Resolution> OnResolutionSelected = (Resolution a) => { };
    public event Action OnClearDataButtonClicked = () => { };

    /// <summary>
    /// Entry i backs dropdown option i, so both must be added to and cleared together.
    /// </summary>
    private readonly List<Resolution> Resolutions = new List<Resolution>();

    protected virtual void Awake()
    {
        FullScreenToggle.onValueChanged.AddListenerOnTrue(() => OnFullScreenToggledOn());
        WindowedFullScreenToggle.onValueChanged.AddListenerOnTrue(() => OnWindowedFullScreenToggledOn());
        WindowedToggle.onValueChanged.AddListenerOnTrue(() => OnWindowedToggledOn());

        LowGraphicsToggle.onValueChanged.AddListenerOnTrue(() => OnLowGraphicsToggledOn());
        MedGraphicsToggle.onValueChanged.AddListenerOnTrue(() => OnMedGraphicsToggledOn());
        HighGraphicsToggle.onValueChanged.AddListenerOnTrue(() => OnHighGraphicsToggledOn());
        UltraGraphicsToggle.onValueChanged.AddListenerOnTrue(() => OnUltraGraphicsToggledOn());

        MasterVolumeSlider.onValueChanged.AddListener(value => OnMasterVolumeSet(value));

        ClearDataButton.onClick.AddListener(() => OnClearDataButtonClicked());

        // Locks the slider and text input before raising the event, so the volume can't be edited
        // while muted.
        MasterVolumeMuteToggle.onValueChanged.AddListener
            (
                isOn =>
                {
                    SetMasterVolumeSliderInteractable(!isOn);
                    OnMasterMuteToggled(isOn);
                }
            );

        // The dropdown index is used directly on Resolutions, which works only while the two lists
        // stay aligned.
        ResolutionDropdown.onValueChanged.AddListener(index => OnResolutionSelected(Resolutions[index]));

        OSKToggle.Bind(ApplicationPreferences.OSKEnabled);
    }

    protected virtual void OnDestroy()
    {
        OSKToggle.UnBind(ApplicationPreferences.OSKEnabled);
    }

    public void SetDefaultToggles(GraphicsMode qualityMode, FullScreenMode screenMode)
    {
        SetDefaultGraphicsMode(qualityMode);
        SetDefaultScreenMode(screenMode);
    }

    public void SetDefaultGraphicsMode(GraphicsMode qualityMode)
    {
        // Turns the other three toggles off before turning the target on, all without
        // notification, so no listener fires. A value outside these four cases changes nothing.
        switch (qualityMode)
        {
            case GraphicsMode.Low:
                MedGraphicsToggle.SetIsOnWithoutNotify(false);
                HighGraphicsToggle.SetIsOnWithoutNotify(false);
                UltraGraphicsToggle.SetIsOnWithoutNotify(false);
                LowGraphicsToggle.SetIsOnWithoutNotify(true);
                break;
            case GraphicsMode.Medium:
                LowGraphicsToggle.SetIsOnWithoutNotify(false);
                HighGraphicsToggle.SetIsOnWithoutNotify(false);
                UltraGraphicsToggle.SetIsOnWithoutNotify(false);
                MedGraphicsToggle.SetIsOnWithoutNotify(true);
                break;
            case GraphicsMode.High:
                LowGraphicsToggle.SetIsOnWithoutNotify(false);
                MedGraphicsToggle.SetIsOnWithoutNotify(false);
                UltraGraphicsToggle.SetIsOnWithoutNotify(false);
                HighGraphicsToggle.SetIsOnWithoutNotify(true);
                break;
            case GraphicsMode.Ultra:
                LowGraphicsToggle.SetIsOnWithoutNotify(false);
                MedGraphicsToggle.SetIsOnWithoutNotify(false);
                HighGraphicsToggle.SetIsOnWithoutNotify(false);
                UltraGraphicsToggle.SetIsOnWithoutNotify(true);
                break;
        }
    }

    public void SetDefaultScreenMode(FullScreenMode screenMode)
    {
        // Modes other than these three, such as MaximizedWindow, leave every toggle as it was.
        switch (screenMode)
        {
            case FullScreenMode.ExclusiveFullScreen:
                WindowedFullScreenToggle.SetIsOnWithoutNotify(false);
                WindowedToggle.SetIsOnWithoutNotify(false);
                FullScreenToggle.SetIsOnWithoutNotify(true);
                break;
            case FullScreenMode.FullScreenWindow:
                FullScreenToggle.SetIsOnWithoutNotify(false);
                WindowedToggle.SetIsOnWithoutNotify(false);
                WindowedFullScreenToggle.SetIsOnWithoutNotify(true);
                break;
            case FullScreenMode.Windowed:
                FullScreenToggle.SetIsOnWithoutNotify(false);
                WindowedFullScreenToggle.SetIsOnWithoutNotify(false);
                WindowedToggle.SetIsOnWithoutNotify(true);
                break;
        }
    }

    /// <summary>
    /// Sets the slider, the text and the mute toggle without notification, then applies the lock
    /// that the mute listener would otherwise apply.
    /// </summary>
    public void SetDefaultMasterVolume(float volume, bool isMuted)
    {
        MasterVolumeSlider.SetValueWithoutNotify(volume);
        // ToString uses the current culture, so the decimal separator may differ between machines.
        MasterVolumeInput.SetTextWithoutNotify(volume.ToString());
        MasterVolumeMuteToggle.SetIsOnWithoutNotify(isMuted);
        SetMasterVolumeSliderInteractable(!isMuted);
    }

    private void SetMasterVolumeSliderInteractable(bool isOn)
    {
        MasterVolumeSlider.SetInteractable(isOn);
        MasterVolumeInput.SetInteractable(isOn);
    }

    public void ClearResolutions()
    {
        // Clears the dropdown and the backing list together to keep their indices aligned.
        ResolutionDropdown.ClearOptions();
        Resolutions.Clear();
    }

    public void AddResolution(Resolution resolution)
    {
        Resolutions.Add(resolution);
        // Rounds half away from zero, so 59.94 shows as 60 and 60.5 shows as 61, where banker's
        // rounding would give 60.
        var refreshRate = (int)Math.Round(resolution.refreshRateRatio.value, MidpointRounding.AwayFromZero);
        ResolutionDropdown.options.Add(new TMP_Dropdown.OptionData($"{resolution.width} x {resolution.height} @ {refreshRate}Hz"));    
    }

    public void ShowCurrentResolution(Resolution resolution)
    {
        // When the current resolution is not in the list, it is appended so the dropdown can still
        // show it.
        var index = IndexOf(resolution);
        if (index < 0)
        {
            // The option count read before appending is the new item's index; for example, with 5
            // options the new one is index 5.
            index = ResolutionDropdown.options.Count;
            AddResolution(resolution);
        }

        ResolutionDropdown.SetValueWithoutNotify(index);
        // The caption is refreshed because an option may have been added directly to the options
        // list.
        ResolutionDropdown.RefreshShownValue();
    }

    public void SetFullscreenToggleInteractable(bool isOn)
    {
        FullScreenToggle.SetInteractable(isOn);
    }

    /// <summary>
    /// Linear search that matches width, height and the exact refresh ratio, returning -1 when
    /// nothing matches.
    /// </summary>
    private int IndexOf(Resolution resolution)
    {
        for(var i = 0; i < Resolutions.Count; i++)
        {
            Resolution item = Resolutions[i];
            if(resolution.width == item.width && resolution.height == item.height)
            {
                // An exact ratio match is needed, so two rates that both display as the same Hz
                // can still be separate entries.
                if (resolution.refreshRateRatio.Equals(item.refreshRateRatio))  
                {
                    return i;
                }
            }
        }
        return -1;
    }
}
