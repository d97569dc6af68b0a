using System.Collections.Generic;
using Newtonsoft.Json;

/// <summary>
/// Represents a collection of features, and the level of access for each one.
/// It can be serialized into a JSON string so it can be stored to a user in auth0.
/// </summary>
public class FeaturePolicy
{
    /// <summary>
    /// Only features whose level differs from their parent's are written, because applying a
    /// parent's level cascades to its children. Application has no parent, so it is always
    /// included.
    /// </summary>
    public static string SerializeFeatures()
    {
        Dictionary<string, FeatureLevel> dict = new Dictionary<string, FeatureLevel>();
        foreach (Feature feature in Features.FeatureList)
        {
            if (feature.ShouldSerialise)
            {
                dict.Add(feature.Name, feature.Level);
            }
        }

        return JsonConvert.SerializeObject(dict);
    }

    public static void DeserializeFeatures(string json)
    {
        Dictionary<string, FeatureLevel> dict = JsonConvert.DeserializeObject<Dictionary<string, FeatureLevel>>(json);

        // FeatureList is ordered shallowest first, so a parent's cascade runs before a child's own
        // entry overrides it. Features with no entry of their own and no listed ancestor keep
        // whatever level they already had.
        foreach (Feature feature in Features.FeatureList)
        {
            if (dict.TryGetValue(feature.Name, out FeatureLevel level))
            {
                dict.Remove(feature.Name);
                feature.Level = level;
            }
        }

        ClampToParent();
    }

    /// <summary>
    /// Ensure the FeatureLevel is always the same or lower than its parent.
    /// </summary>
    private static void ClampToParent()
    {
        // This runs shallowest first, so a lowered parent is settled, and its lower level has
        // already cascaded, before its children are compared.
        foreach (Feature feature in Features.FeatureList)
        {
            if (feature.Depth == 0)
            {
                continue;
            }

            if (feature.Level > feature.Parent.Level)
            {
                Log.Warning($"{feature.Name} was set higher than its parent, setting to {feature.Parent.Level}");
                feature.Level = feature.Parent.Level;
            }
        }
    }
}
