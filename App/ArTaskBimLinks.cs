using System.Collections.Generic;

/// <summary>
/// Relates a model name to what
/// type of behaviour we have applied to which entity ids.
/// </summary>
public class ArTaskBimLinks
{
    public string ModelName { get; set; }
    public TaskIfcBehaviourType BehaviourType { get; set; }
    public List<int> EntityIds { get; set; }

    /// <summary>
    /// Map an ifc id to a behaviour type
    /// </summary>
    public ArTaskBimLinks(string modelName, TaskIfcBehaviourType behaviourType, List<int> entityIds)
    {
        ModelName = modelName;
        BehaviourType = behaviourType;
        // The list is stored as given, not copied. ToString needs it to be non-null.
        EntityIds = entityIds;
    }

    public override string ToString()
    {
        return $"{nameof(ArTaskBimLinks)}({ModelName}, {BehaviourType}, {EntityIds.Count})";
    }
}
