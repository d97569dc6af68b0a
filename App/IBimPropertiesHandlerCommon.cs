using System;
using System.Collections.Generic;

/// <summary>
/// Engine-free read access to a model's BIM entities and their property values.
/// </summary>
public interface IBimPropertiesHandlerCommon
{
    IQualifiedProperty[] GetQualifiedProperties();
    int[] GetAllEntityIds();
    string GetEntityName(int entityId);
    EntityAttributeValue[] GetAttributeValuesByQualifiedProperty(IQualifiedProperty qualifiedProperty);
    EntityAttributeValue[] GetAttributeValuesByQualifiedPropertyNameWithValueTest(string qualifiedPropertyName, Func<string, bool> valueTestFunc);

    /// <summary>
    /// Adds the parents and all their descendants to recursiveEntityIds.
    /// </summary>
    void RecursivelyGatherChildren(HashSet<int> parentEntityIds, HashSet<int> recursiveEntityIds);
}
