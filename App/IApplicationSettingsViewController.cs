/*
 * Reports master volume and mute changes and accepts their starting values.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

public interface IApplicationSettingsViewController {
   event Action<float> OnMasterVolumeSet;
   event Action<bool> OnMasterMuteToggled;

   void SetDefaultMasterSettings(float volume, bool isMuted);
}
