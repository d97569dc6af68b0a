/*
 * Declares region choice: a stored region name pref, an auth, all auths, display names and a set
 * event.
 */
using System;
using System.Collections.Generic;

public interface IRegions
{
    event Action OnRegionsSet;

    LocalPrefs.ILocalPref<string> RegionName { get; }
    RegionAuth Auth { get; }
    IReadOnlyList<RegionAuth> Auths { get; }
    string[] DisplayNames { get; }
}
