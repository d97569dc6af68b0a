/*
 * Holds the region list and the selected region, keeping the selected name in local prefs under a
 * "Regions." key and passing the chosen region's tenant details to Tenants.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Lorsania;

using static LocalPrefs;
using static System.Linq.Enumerable;

public class Regions : IRegions
{
  const string PrefKeyPrefix = "Regions.";
  public ILocalPref<string> RegionName { get; }
  public RegionAuth Auth { get; set; }
  public IReadOnlyList<RegionAuth> Auths { get; private set; }
  public string[] DisplayNames
    => Auths.IsNullOrEmpty() ? Array.Empty<string>() : Auths.ConvertAllToArray(ra => ra.DisplayName);
  public event Action OnRegionsSet = delegate { };

  public Regions()
  {
    RegionName = LocalPrefs.String.Get(PrefKeyPrefix + nameof(RegionName), default);
  }

  public bool SetRegion(int regionIndex)
  {
    if (regionIndex < 0 || regionIndex >= Auths.Count)
    {
      Debug.LogWarning($"Region index out of range: {regionIndex}");
      return false;
    }

    return SetRegion(Auths[regionIndex]);
  }

  bool SetRegion(RegionAuth regionAuth)
  {
    Debug.Log("Setting region to " + regionAuth.Name);
    Auth = regionAuth;
    RegionName.Value = regionAuth.Name;
    return Tenants.SetEnvironment(regionAuth.TenantDetails);
  }

  public bool SetRegions(IReadOnlyList<RegionAuth> regionAuths)
  {
    // The list is copied and null is treated as empty; an empty list clears the selection and
    // saved name and returns false without raising OnRegionsSet.
    Auths = new List<RegionAuth>(regionAuths ?? Array.Empty<RegionAuth>());
    if (Auths.Count == 0)
    {
      Debug.LogWarning("No regions available");
      Auth = default;
      RegionName.Value = string.Empty;
      return false;
    }

    var success = false;

    if (!string.IsNullOrEmpty(RegionName.Value))
    {
      foreach (var regionAuth in Auths)
      {
        if (regionAuth.Name.Equals(RegionName.Value, StringComparison.OrdinalIgnoreCase))
        {
          success = SetRegion(regionAuth);
          break;
        }
      }
    }

    // Falls back to the first region when the saved name matched none, case-insensitively, and no
    // region was selected before.
    if (Auth.Equals(default(RegionAuth)))
    {
      success = SetRegion(Auths[0]);
    }

    OnRegionsSet?.Invoke();
    // Returns the result of Tenants.SetEnvironment for the chosen region.
    return success;
  }
}
