/*
 * Holds one entity as deserialized by Json.NET, pairing attributeIds and valueIds by position. The
 * entity stores only ids, and TryGet and Name turn them into objects through the
 * Bim360PropertiesCommon tables passed in.
 */
using Newtonsoft.Json;

public class Bim360Entity
{
    public int nameId { get; }
    public int parentId { get; }
    public int[] attributeIds { get; }
    public int[] valueIds { get; }

    [JsonIgnore]
    public int count => attributeIds.Length;

    /// <summary>
    /// Yields null when ValueAt returns null.
    /// </summary>
    public string Name(Bim360PropertiesCommon jsonProperties) => jsonProperties.ValueAt(nameId)?.ToString();

    [JsonConstructor]
    public Bim360Entity(int nameId, int parentId, int[] attributeIds, int[] valueIds)
    {
        this.nameId = nameId;
        this.parentId = parentId;
        this.attributeIds = attributeIds;
        this.valueIds = valueIds;
    }

    public bool TryGet(Bim360PropertiesCommon jsonProperties, int index, out Bim360Attribute attribute, out object value)
    {
        if (index >= count)
        {
            attribute = null;
            value = null;
            return false;
        }

        var attributeId = attributeIds[index];
        var valueId = valueIds[index];

        attribute = jsonProperties.AttributeAt(attributeId);
        value = jsonProperties.ValueAt(valueId);

        return true;
    }
}
