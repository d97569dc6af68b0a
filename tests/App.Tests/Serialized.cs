using UnityEngine;
using WinDocky;

/// <summary>
/// Sets what a scene or prefab file holds on the tests' own small objects.
/// </summary>
static class Serialized
{
    /// <summary>
    /// Sets a serialized property whose setter is private.
    /// </summary>
    public static void Set(object target, string property, object value)
    {
        var type = target.GetType();
        while (type.GetProperty(property, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly) == null)
        {
            type = type.BaseType;
        }

        type.GetProperty(property).SetValue(target, value);
    }

    /// <summary>
    /// A child that fills its parent.
    /// </summary>
    public static RectTransform Child(GameObject parent, string name)
    {
        var go = PrefabAsset.Create(name, typeof(RectTransform));
        var transform = (RectTransform)go.transform;
        transform.SetParent(parent.transform, false);
        transform.SetStretched();
        return transform;
    }
}
