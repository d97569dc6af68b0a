using System.Collections.Generic;

/// <summary>
/// Engine-free side of a model linker: maps between a model's runtime instance ids, saved instance
/// ids, entity ids and IFC guids, and masks instances shown or dithered per priority.
/// </summary>
public interface IModelLinkerCommon
{
    int InstanceCount { get; }
    int EntityCount { get; }

    int InstanceIdToEntityId(int instanceId);
    void InstanceIdsToEntityIds(IReadOnlyCollection<int> instanceIds, HashSet<int> entityIds);
    bool TryConvertEntityIdToInstanceIds(int entityId, ICollection<int> instanceIds);
    void EntityIdsToInstanceIds(ICollection<int> entityIds, ICollection<int> instanceIds);
    List<int> GetSaveInstanceIds(IReadOnlyCollection<int> runtimeCollection);
    List<int> GetRuntimeInstanceIds(IReadOnlyCollection<int> saveCollection);
    void IfcGuidsToInstanceIDs(HashSet<string> ifcGuidSet, ICollection<int> instanceIds);

    void Hide(int priority = 0);
    void UnHide(int priority = 0);
    void Dither(int priority);
    void UnDither(int priority);
    void SetInstancesDithered(int priority, IReadOnlyList<int> instances, bool dithered);
    void SetInstancesShown(int priority, IReadOnlyList<int> instances, bool shown = true);
    void SetInstancesShown(IReadOnlyList<int> instances) => SetInstancesShown(0, instances);
    IReadOnlyList<int> GetOnInstances();
}
