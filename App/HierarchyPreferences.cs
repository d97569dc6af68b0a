/*
 * Exposes one locally stored preference, a JSON-serialised map from string keys to string lists,
 * kept under a prefixed key with an empty map as default.
 */
using System.Collections.Generic;

public class HierarchyPreferences : IHierarchyPreferences
{
    private const string PrefKeyPrefix = "HierarchyPreferences.";

    public LocalPrefs.ILocalPref<Dictionary<string, List<string>>> HierarchyOrder { get; } =
        LocalPrefs.Json<Dictionary<string, List<string>>>.Get($"{PrefKeyPrefix}HierarchyOrder", new Dictionary<string, List<string>>());
}
