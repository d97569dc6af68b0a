/*
 * Exposes the admin mode flag as a persisted local boolean preference.
 */
using UnityEngine;

public interface ILoginPrefs
{
    LocalPrefs.ILocalPref<bool> AdminMode { get; }
}
