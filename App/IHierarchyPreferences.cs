using System.Collections.Generic;

public interface IHierarchyPreferences
{
    /// <summary>
    /// Maps each GUID to a hierarchy path, stored on the device.
    /// </summary>
    LocalPrefs.ILocalPref<Dictionary<string, List<string>>> HierarchyOrder { get; } // guid to hierarchy path
}
