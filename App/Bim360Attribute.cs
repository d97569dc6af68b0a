/*
 * Holds one attribute as deserialized by Json.NET, whose entitieIds and valueIds are read together
 * by position. TryGet takes the entity id and the value id at the same index and resolves both
 * through the Bim360PropertiesCommon tables it is given. The qualified name is the category joined
 * to the display name, or to the raw name when the display name is blank, and IQualifiedProperty
 * exposes it as Name.
 */
using Newtonsoft.Json;

public class Bim360Attribute : IQualifiedProperty
{
    public string category { get; }
    public string name { get; }
    public string displayName { get; }
    public bool valid { get; }
    public int[] entitieIds { get; }
    public int[] valueIds { get; }
    
    [JsonIgnore]
    public string userFacingName { get; }
    [JsonIgnore]
    public string qualifiedName { get; }

    [JsonIgnore]
    public int count => entitieIds.Length;
    int IQualifiedProperty.Count => count;
    string IQualifiedProperty.Name => qualifiedName;

    [JsonConstructor]
    public Bim360Attribute(string category, string name, string displayName, bool valid, int[] entitieIds, int[] valueIds)
    {
        this.category = category;
        this.name = name;
        this.displayName = displayName;
        this.valid = valid;
        this.entitieIds = entitieIds;
        this.valueIds = valueIds;

        // Whitespace-only display names also fall back, so category "Dimensions" with displayName
        // " " and name "Width" gives "Dimensions.Width".
        this.userFacingName = string.IsNullOrWhiteSpace(displayName) ? name : displayName;
        this.qualifiedName = category + "." + userFacingName;
    }

    public bool TryGet(Bim360PropertiesCommon jsonProperties, int index, out int entityId, out Bim360Entity entity, out int valueId, out object value)
    {
        if (index >= count)
        {
            entityId = int.MinValue;
            entity = null;
            valueId = int.MinValue;
            value = null;
            return false;
        }

        entityId = entitieIds[index];
        entity = jsonProperties.EntityAt(entityId);
        valueId = valueIds[index];
        value = jsonProperties.ValueAt(valueId);

        return true;
    }
}
