/*
 * Keeps AudioListener.volume in step with the MasterVolume and MasterMuted preferences. It applies
 * both at construction and again on each change until Dispose.
 */
using System;
using UnityEngine;
using Zenject;

public class SoundController : IDisposable
{
    public readonly IApplicationPreferences ApplicationPreferences;

    public SoundController(IApplicationPreferences applicationPreferences)
    {
        ApplicationPreferences = applicationPreferences;

        ApplicationPreferences.MasterVolume.InvokeAndRegisterOnValueChangedTo(SetVolume);
        ApplicationPreferences.MasterMuted.InvokeAndRegisterOnValueChangedTo(SetMuted);
    }

    public void Dispose()
    {
        ApplicationPreferences.MasterVolume.OnValueChangedTo -= SetVolume;
        ApplicationPreferences.MasterMuted.OnValueChangedTo -= SetMuted;
    }

    private void SetVolume(float volume)
    {
        // Volume is held on a 0–100 scale: 75 gives 0.75, and 150 is clamped to 1.
        AudioListener.volume = Mathf.Clamp01(volume / 100);
    }

    private void SetMuted(bool isMuted)
    {
        if (isMuted)
        {
            AudioListener.volume = 0;
        }
        else
        {
            // Unmuting restores the current master volume, not a value saved at the moment of
            // muting.
            SetVolume(ApplicationPreferences.MasterVolume.Value);
        }
    }
}
