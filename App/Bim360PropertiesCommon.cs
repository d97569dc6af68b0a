/*
 * Loads BIM 360 property data from JSON or gzipped JSON and answers queries about it.
 * Bim360PropertiesCommon holds the deserialized arrays, in which an entity's nameId indexes the
 * shared Values array. Bim360PropertiesHandlerCommon wraps one instance: at construction it
 * precomputes the ids of named entities and a name-sorted list of valid attributes, and it builds
 * the hierarchy child map on first use. The attribute lookups find an attribute's index by name,
 * display name, qualified name or instance. They then read its entity/value pairs through
 * GetAttributeValuesByAttributeId.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;

public class Bim360PropertiesCommon
{
    public          Bim360Attribute[] Attributes { get; }
    public          Bim360Entity[]    Entities   { get; }
    public          Bim360HierarchyNode Hierarchy  { get; }
    public          object[]            Values     { get; }

    /// <summary>
    /// MaxDepth null removes Json.NET's nesting depth limit, so deeply nested hierarchy nodes are
    /// read without a depth error.
    /// </summary>
    static readonly JsonSerializerSettings _jsonSettings = new JsonSerializerSettings
    {
        MaxDepth = null,
    };

    /// <summary>
    /// Returns null when the file cannot be decompressed or its JSON is the literal null.
    /// </summary>
    public static Bim360PropertiesCommon LoadFromGZip(string filePath)
    {
        LoadJsonGZip(filePath, out Bim360PropertiesCommon props);
        return props;
    }

    public static Bim360PropertiesCommon LoadFromJson(string filePath)
    {
        LoadJsonFile(filePath, out Bim360PropertiesCommon props);
        return props;
    }

    /// <summary>
    /// Null text yields default instead of a deserialization error, which means null for a
    /// reference type T.
    /// </summary>
    static void LoadJson<T>(string json, out T output)
    {
        if (json != null)
        {
            output = JsonConvert.DeserializeObject<T>(json, _jsonSettings);
        }
        else
        {
            output = default;
        }

    }

    public static void LoadJsonFile<T>(string filePath, out T output) => LoadJson(FileUtilities.ReadAllText(filePath), out output);

    /// <summary>
    /// Decompresses the whole file into memory and decodes it as UTF-8 before parsing; a failed
    /// gunzip gives default.
    /// </summary>
    public static void LoadJsonGZip<T>(string filePath, out T output)
    {
        if (!Compression.TryGunZip(filePath, out byte[] data))
        {
            output = default;
            return;
        }

        LoadJson(Encoding.UTF8.GetString(data), out output);
    }

    /// <summary>
    /// These three accessors return null for a missing array or an out-of-range index instead of
    /// throwing.
    /// </summary>
    public Bim360Attribute AttributeAt(int index)
    {
        if (Attributes != null && index >= 0 && index < Attributes.Length)
        {
            return Attributes[index];
        }

        return null;
    }

    public Bim360Entity EntityAt(int index)
    {
        if (Entities != null && index >= 0 && index < Entities.Length)
        {
            return Entities[index];
        }

        return null;
    }

    public object ValueAt(int index)
    {
        if (Values != null && index >= 0 && index < Values.Length)
        {
            return Values[index];
        }

        return null;
    }

    /// <summary>
    /// Json.NET matches these parameters to JSON properties by name, ignoring case.
    /// </summary>
    [JsonConstructor]
    public Bim360PropertiesCommon(object[]            values, Bim360Attribute[] attributes, Bim360Entity[] entities,
                                  Bim360HierarchyNode hierarchy)
    {
        Values     = values;
        Attributes = attributes;
        Entities   = entities;
        Hierarchy  = hierarchy;
    }
}

public class Bim360PropertiesHandlerCommon : IBimPropertiesHandlerCommon
{
    public readonly  int[]                  _allEntityIds;
    /// <summary>
    /// Cache set by GetEntityIdToChildren; each key maps to all of that node's descendants, not
    /// only its direct children.
    /// </summary>
    public          IReadOnlyDictionary<int, List<int>> _entityIdToChildren { get; private set; }
    public readonly  List<IQualifiedProperty> _qualifiedProperties;
    
    public readonly Bim360PropertiesCommon Bim360Properties;

    public Bim360PropertiesHandlerCommon(Bim360PropertiesCommon bim360Properties)
    {
        Bim360Properties = bim360Properties;

        var entities      = Bim360Properties.Entities;
        var entitiesCount = entities?.Length ?? 0;
        var entityIds     = new List<int>(entitiesCount);

        for (var index = 0; index < entitiesCount; index++)
        {
            var entity = entities[index];

            // A null entity is skipped, because entity?.nameId is then null and the comparison is
            // false.
            if (entity?.nameId >= 0)
            {
                entityIds.Add(index);
            }
        }

        _allEntityIds = entityIds.ToArray();

        var attributes            = Bim360Properties.Attributes;
        var attributesCount       = attributes?.Length ?? 0;
        _qualifiedProperties = new List<IQualifiedProperty>(attributesCount);

        for (var index = 0; index < attributesCount; index++)
        {
            var attribute = attributes[index];

            if (attribute != null && attribute.valid)
            {
                _qualifiedProperties.Add(attribute);
            }
        }

        // string.CompareTo is culture-sensitive, so GetQualifiedProperties returns attributes in
        // that order.
        _qualifiedProperties.Sort((x, y) => x.Name.CompareTo(y.Name));
    }

    public int[] GetAllEntityIds()  => _allEntityIds;

    /// <summary>
    /// Uses the first valid attribute whose displayName matches exactly, with case; later
    /// attributes with the same display name are ignored. Returns null when there is no attribute
    /// array or no match.
    /// </summary>
    public EntityAttributeValue[] GetAttributeValuesByDisplayName(string attributeDisplayName)
    {
        var attributes = Bim360Properties.Attributes;

        if (attributes is null)
        {
            return null;
        }

        var attributeIndex = Array.FindIndex(attributes, oa => oa.valid && !string.IsNullOrEmpty(oa.displayName) &&
                                                               oa.displayName.Equals(attributeDisplayName,
                                                                                     StringComparison.Ordinal));

        if (attributeIndex < 0)
        {
            return null;
        }

        return GetAttributeValuesByAttributeId(attributeIndex);
    }

    /// <summary>
    /// Same search as by display name, but on the name field.
    /// </summary>
    public EntityAttributeValue[] GetAttributeValuesByName(string attributeName)
    {
        var attributes = Bim360Properties.Attributes;

        if (attributes is null)
        {
            return null;
        }

        var attributeIndex = Array.FindIndex(attributes, oa => oa.valid && !string.IsNullOrEmpty(oa.name) &&
                                                               oa.name.Equals(attributeName, StringComparison.Ordinal));

        if (attributeIndex < 0)
        {
            return null;
        }

        return GetAttributeValuesByAttributeId(attributeIndex);
    }

    /// <summary>
    /// Matches by position in Attributes through Array.IndexOf instead of by name, and unlike the
    /// name searches it does not check valid.
    /// </summary>
    public EntityAttributeValue[] GetAttributeValuesByQualifiedProperty(IQualifiedProperty qualifiedProperty)
    {
        var attributes = Bim360Properties.Attributes;

        if (attributes is null || !(qualifiedProperty is Bim360Attribute qualifiedAttribute))
        {
            return null;
        }

        var index = Array.IndexOf(attributes, qualifiedAttribute);

        if (index < 0)
        {
            return null;
        }

        return GetAttributeValuesByAttributeId(index);
    }

    public EntityAttributeValue[] GetAttributeValuesByQualifiedPropertyName(string qualifiedPropertyName)
    {
        var attributes = Bim360Properties.Attributes;

        if (attributes is null)
        {
            return null;
        }

        int index = Array.FindIndex(attributes, oa => oa.valid && !string.IsNullOrEmpty(oa.qualifiedName) &&
                                                       oa.qualifiedName.Equals(qualifiedPropertyName,
                                                                               StringComparison.Ordinal));

        if (index < 0)
        {
            return null;
        }

        return GetAttributeValuesByAttributeId(index);
    }

    /// <summary>
    /// Builds its result in a list instead of using GetAttributeValuesByAttributeId, so that each
    /// value's text can be filtered. Values that fail TryGet or are null are skipped before
    /// valueTestFunc is called.
    /// </summary>
    public EntityAttributeValue[] GetAttributeValuesByQualifiedPropertyNameWithValueTest(
        string qualifiedPropertyName, Func<string, bool> valueTestFunc)
    {
        var attributes = Bim360Properties.Attributes;

        if (attributes is null)
        {
            return null;
        }

        int index = Array.FindIndex(attributes, oa => oa.valid && !string.IsNullOrEmpty(oa.qualifiedName) &&
                                                       oa.qualifiedName.Equals(qualifiedPropertyName,
                                                                               StringComparison.Ordinal));

        if (index < 0)
        {
            return null;
        }

        var attribute = attributes[index];
        var list      = new List<EntityAttributeValue>(attribute.count);

        for (int i = 0; i < attribute.count; ++i)
        {
            if (!attribute.TryGet(Bim360Properties, i, out var entityId, out _, out _, out var valueObject) || valueObject is null)
            {
                continue;
            }

            var value = valueObject.ToString();

            if (valueTestFunc(value))
            {
                list.Add(new EntityAttributeValue(entityId, value));
            }
        }

        return list.ToArray();
    }

    /// <summary>
    /// Groups the entity's non-null values by attribute category and labels each with
    /// userFacingName; attributes without a category are left out. For example, values in
    /// Dimensions, Dimensions and Identity give two BimCategory objects, the Dimensions one holding
    /// two properties.
    /// </summary>
    public List<BimCategory> GetCategorisedEntityAttributes(int entityId)
    {
        var entities = Bim360Properties.Entities;

        if (entities is null || entityId < 0 || entityId >= entities.Length)
        {
            return null;
        }

        var entity = entities[entityId];

        if (entity is null)
        {
            return null;
        }

        var categories = new Dictionary<string, BimCategory>();

        for (int i = 0; i < entity.count; ++i)
        {
            if (entity.TryGet(Bim360Properties, i, out Bim360Attribute attribute, out var o) && !(o is null))
            {
                var category = attribute.category;

                if (string.IsNullOrEmpty(category))
                {
                    continue;
                }

                if (!categories.TryGetValue(category, out var attributes))
                {
                    attributes = new BimCategory(category);
                    categories.Add(category, attributes);
                }

                attributes.Attributes.Add(new BimProperty(attribute.userFacingName, o.ToString()));
            }
        }

        return new List<BimCategory>(categories.Values);
    }

    /// <summary>
    /// Any missing array or out-of-range index gives an empty string, not null.
    /// </summary>
    public string GetEntityName(int entityId)
    {
        var entities = Bim360Properties.Entities;

        if (entities is null || entityId < 0 || entityId >= entities.Length ||
            entities[entityId] is null)
        {
            return string.Empty;
        }

        var nameId = entities[entityId].nameId;
        var values = Bim360Properties.Values;

        if (values is null || nameId < 0 || nameId >= values.Length)
        {
            return string.Empty;
        }

        return values[nameId].ToString();
    }

    public IQualifiedProperty[] GetQualifiedProperties() => _qualifiedProperties.ToArray();

    /// <summary>
    /// True when at least one entity has a name or at least one attribute is valid.
    /// </summary>
    public bool HasValidBimProperties()
        => !_allEntityIds.IsNullOrEmpty() || !_qualifiedProperties.IsNullOrEmpty();

    /// <summary>
    /// One lookup per parent is enough because the child map already holds every descendant. A
    /// parent already in the output is skipped along with its children. With no hierarchy map, the
    /// parents are copied unchanged. Example: hierarchy 1 → 2 → 3 maps 1 to [2, 3], so parents {1}
    /// give {1, 2, 3}.
    /// </summary>
    public void RecursivelyGatherChildren(HashSet<int> parentEntityIds, HashSet<int> recursiveEntityIds)
    {
        var idToChildren = GetEntityIdToChildren();

        if (idToChildren.IsNullOrEmpty())
        {
            recursiveEntityIds.UnionWith(parentEntityIds);
            return;
        }

        foreach (var parentEntityId in parentEntityIds)
        {
            if (!recursiveEntityIds.Add(parentEntityId) || !idToChildren.TryGetValue(parentEntityId, out var children))
            {
                continue;
            }

            recursiveEntityIds.UnionWith(children);
        }
    }

    /// <summary>
    /// Post-order walk: each node's list holds its direct children's ids, each followed by that
    /// child's descendants, and is stored under its objectid after the children are done. Leaf
    /// nodes return null and get no entry. A repeated objectid makes Dictionary.Add throw.
    /// </summary>
    List<int> GatherChildIdsRecursive(Dictionary<int, List<int>> dictionary, Bim360HierarchyNode node)
    {
        if (node.objects.IsNullOrEmpty())
        {
            return null;
        }

        var parentId = node.objectid;
        var childIds = new List<int>();

        foreach (var child in node.objects)
        {
            childIds.Add(child.objectid);
            var grandChildIds = GatherChildIdsRecursive(dictionary, child);

            if (!(grandChildIds is null))
            {
                childIds.AddRange(grandChildIds);
            }
        }

        dictionary.Add(parentId, childIds);
        return childIds;
    }

    /// <summary>
    /// Allocates attribute.count slots, fills only positions whose TryGet succeeds with a non-null
    /// value, then shrinks the array to the number filled. For example, five positions with two
    /// skipped give three entries.
    /// </summary>
    EntityAttributeValue[] GetAttributeValuesByAttributeId(int attributeId)
    {
        var attributes = Bim360Properties.Attributes;

        if (attributes is null || attributeId < 0 || attributeId >= attributes.Length)
        {
            return null;
        }

        var attribute = attributes[attributeId];
        var result    = new EntityAttributeValue[attribute.count];
        var count     = 0;

        for (var position = 0; position < attribute.count; position++)
        {
            if (!attribute.TryGet(Bim360Properties, position, out var entityId, out _, out _, out var o) || o is null)
            {
                continue;
            }

            result[count].EntityId = entityId;
            result[count].Value    = o.ToString();
            count++;
        }

        Array.Resize(ref result, count);
        return result;
    }

    /// <summary>
    /// Built once and cached even when empty. If the walk throws, the exception is logged and the
    /// entries gathered up to that point become the cached map.
    /// </summary>
    IReadOnlyDictionary<int, List<int>> GetEntityIdToChildren()
    {
        if (!(_entityIdToChildren is null))
        {
            return _entityIdToChildren;
        }

        var dictionary     = new Dictionary<int, List<int>>();
        var hierarchy      = Bim360Properties.Hierarchy;

        if (!(hierarchy is null))
        {
            try
            {
                GatherChildIdsRecursive(dictionary, hierarchy);
            }
            catch (Exception e)
            {
                Log.Exception(e);
            }
        }

        return _entityIdToChildren = dictionary;
    }
}
