/*
 * Settings screen contract in which toggles, the volume slider, the mute toggle, the resolution
 * picker and the clear data button raise the events. The Set, Add, Clear and Show methods push the
 * current values back into those controls.
 */
using System;
using UnityEngine;

public interface IApplicationSettingsView {
   event Action OnFullScreenToggledOn;
   event Action OnWindowedFullScreenToggledOn;
   event Action OnWindowedToggledOn;
   event Action OnLowGraphicsToggledOn;
   event Action OnMedGraphicsToggledOn;
   event Action OnHighGraphicsToggledOn;
   event Action OnUltraGraphicsToggledOn;
   event Action<float> OnMasterVolumeSet;
   event Action<bool> OnMasterMuteToggled;
   event Action<Resolution> OnResolutionSelected;
   event Action OnClearDataButtonClicked;

   /// <summary>
   /// Pre-selects the graphics and screen mode toggles to match the given current modes.
   /// </summary>
   void SetDefaultToggles(GraphicsMode qualityMode, FullScreenMode screenMode);
   void SetDefaultMasterVolume(float volume, bool isMuted);
   /// <summary>
   /// Empties the resolution choices that AddResolution fills one at a time.
   /// </summary>
   void ClearResolutions();
   void AddResolution(Resolution resolution);
   void ShowCurrentResolution(Resolution resolution);
   /// <summary>
   /// Lets the full screen toggle be locked when that mode cannot be chosen.
   /// </summary>
   void SetFullscreenToggleInteractable(bool isInteractable);
   void SetDefaultScreenMode(FullScreenMode screenMode);
}
