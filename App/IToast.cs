/*
 * Raises an event for each new toast and exposes a local mute preference.
 */
using System;

public interface IToast
{
    event Action<ToastData> OnNewToastCreated;
    LocalPrefs.ILocalPref<bool> IsMuted { get; }
}
