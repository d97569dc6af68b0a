/*
 * Defines selection-set event payloads under the selectionSet type and the SelectionSets feature.
 * Create sends the grouped ids, a label and a count, and rename sends only a new label. Remove has
 * no fields, so its body is empty and the path alone names the action.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Quanovia.Runtime.Common
{

public abstract class SelectionSetEventData : IEventData
{
    public const string Type = "selectionSet";
    
    [JsonIgnore]
    public abstract string EventPath { get; }
    
    [JsonIgnore]
    public virtual Feature Feature => global::Features.SelectionSets;
    
    [JsonIgnore]
    public virtual string EventType => Type;
    
    public static class Paths
    {
        public const string New             = "new";
        public const string Rename          = "rename";
        public const string Remove          = "remove";
    }
}

public class SelectionSetCreateData : SelectionSetEventData
{
    /// <summary>
    /// Keys map to lists of integer ids, and the lists keep order and duplicates as given.
    /// </summary>
    public Dictionary<string, List<int>>   modelIds;
    public string                          label;
    /// <summary>
    /// Stored as passed; it is not computed from, or checked against, the total length of the
    /// modelIds lists.
    /// </summary>
    public int entityCount;
    
    public override string EventPath => Paths.New;
    
    public SelectionSetCreateData() {} // Parameterless constructor for serialization
    
    public SelectionSetCreateData(Dictionary<string, List<int>> modelIds, string label, int entityCount)
    {
        this.modelIds = modelIds;
        this.label = label;
        this.entityCount = entityCount;
    }
}

public class SelectionSetRenameData : SelectionSetEventData
{
    public string label;
    
    public override string EventPath => Paths.Rename;
    
    public SelectionSetRenameData() {} // Parameterless constructor for serialization
    
    public SelectionSetRenameData(string label)
    {
        this.label = label;
    }
}

public class SelectionSetRemoveData : SelectionSetEventData
{
    public override string EventPath => Paths.Remove;
    
    public SelectionSetRemoveData() {} // Parameterless constructor for serialization
}

}
