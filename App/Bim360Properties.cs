using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using UnityEngine.Scripting;

/// <inheritdoc />
public class Bim360Properties : Bim360PropertiesCommon
{
    /// <summary>
    /// Prevent code stripping of types used in json.
    /// Types must have both the attribute and a reference.
    /// </summary>
    [Preserve]
    static void DontStrip()
    {
        // Dummy construction with placeholder arguments keeps the JSON-created types from being
        // stripped; the arguments are never used.
        new Bim360Attribute(null, null, null, false, null, null);
        new Bim360Entity(0, 0, null, null);
        new Bim360HierarchyNode(0, null, null);
    }

    /// <inheritdoc cref="Bim360PropertiesCommon.LoadJsonGZip{T}"/>
    public static Bim360Properties LoadFromGZip(string filePath)
    {
        // The out value is returned as is, so whatever LoadJsonGZip leaves in it on failure is
        // what the caller gets.
        LoadJsonGZip(filePath, out Bim360Properties bim360Properties);
        return bim360Properties;
    }

    /// <inheritdoc cref="Bim360PropertiesCommon.LoadJsonFile{T}"/>
    public static Bim360Properties LoadFromJson(string filePath)
    {
        LoadJsonFile(filePath, out Bim360Properties bim360Properties);
        return bim360Properties;
    }

    /// <inheritdoc />
    [JsonConstructor]
    public Bim360Properties(
        object[] values,
        Bim360Attribute[] attributes,
        Bim360Entity[] entities,
        Bim360HierarchyNode hierarchy) : base(values, attributes, entities, hierarchy) { }
}
