/*
 * Links a project object to the TrimBim model on it. It translates between geometry instance
 * indices and entity IDs and sends visibility, dithering and bounds requests to the TrimBim
 * helper. The constructor fills the per-renderer model mapping from the helper's name lookup. It
 * also builds two lookup tables from the model's geometry instances, which the conversion methods
 * pass to ModelLinkerCommon.
 */
using System.Collections.Generic;
using Brimeto.Technology.TrimBim.Unity;
using UnityEngine;

public class TrimBimModelLinker : ModelLinker
{
    private readonly TrimBimModel TrimBimModel;
    private readonly TrimBimModelHolder Holder;
    private readonly TrimBimHelper Help;
    private readonly IReadOnlyList<Brimeto.Technology.TrimBim.GeometryInstance> Instances;

    public override SubObjectRenderFlags SubObjectRenderFlags => Help.SubObjectRenderFlags;

    public override int InstanceCount => Instances.Count;
    public override int EntityCount => InstanceEntityIds.Count;

    /// <summary>
    /// Indexed by instance index and gives that instance's entity ID.
    /// </summary>
    private readonly List<int> InstanceEntityIds = new();
    /// <summary>
    /// Maps each entity ID to its instance indices in ascending order. For entity IDs [7, 7, 9] the
    /// tables are [7, 7, 9] and {7: [0, 1], 9: [2]}.
    /// </summary>
    private readonly Dictionary<int, List<int>> EntityInstanceLists = new();

    public TrimBimModelLinker(IProjectObject projectObject) : base(projectObject)
    {
        TrimBimModel = projectObject.GetComponent<TrimBimModel>();
        Holder = TrimBimModel?.Holder;
        Help = Holder?.Help;

        // Allocates one mapping array per renderer, in the same order as ProjectObject.Renderers.
        ProjectObject.Data.ModelMapping = new()
        {
            Mapping = new ModelMappingData[ProjectObject.Renderers.Length][],
        };

        var mapping = ProjectObject.Data.ModelMapping.Mapping;

        for (int i = 0; i < ProjectObject.Renderers.Length; i++)
        {
            // The lookup is by renderer GameObject name; renderers with no entry get an empty
            // array rather than null.
            Help.ModelNameToMappings.TryGetValue(ProjectObject.Renderers[i].name, out var list);

            mapping[i] = list?.ToArray() ?? System.Array.Empty<ModelMappingData>();
        }

        Instances = Help.Model.Geometry.Instances;

        for (int i = 0; i < Instances.Count; i++)
        {
            int entityId = (int)Instances[i].EntityId;

            InstanceEntityIds.Add(entityId);

            if (!EntityInstanceLists.TryGetValue(entityId, out var list))
            {
                list = new();
                EntityInstanceLists.Add(entityId, list);
            }

            list.Add(i);
        }
    }

    public override int InstanceIdToEntityId(int instanceId)
    {
        // Reads the instance directly, so an index outside 0..InstanceCount-1 throws.
        return (int)Instances[instanceId].EntityId;
    }

    public override bool TryConvertEntityIdToInstanceIds(int entityId, ICollection<int> instanceIds)
    {
        return ModelLinkerCommon.TryConvertEntityIdToInstanceIds(EntityInstanceLists, entityId, instanceIds);
    }

    public override void InstanceIdsToEntityIds(IReadOnlyCollection<int> instanceIds, HashSet<int> entityIds)
    {
        ModelLinkerCommon.InstanceIdsToEntityIds(InstanceEntityIds, instanceIds, entityIds);
    }

    public override void EntityIdsToInstanceIds(ICollection<int> entityIds, ICollection<int> instanceIds)
    {
        ModelLinkerCommon.EntityIdsToInstanceIds(EntityInstanceLists, entityIds, instanceIds);
    }

    public override void IfcGuidsToInstanceIDs(HashSet<string> ifcGuids, ICollection<int> instanceIds)
    {
        var list = Help.GetIfcGuidInstanceList(ifcGuids);
        foreach (int instanceId in list)
        {
            instanceIds.Add(instanceId);
        }
    }

    /// <summary>
    /// Returns without doing anything when the object has no TrimBimModel component.
    /// </summary>
    protected override void DitherInstances(IReadOnlyList<int> instances)
    {
        if (TrimBimModel == null)
        {
            return;
        }
        Help.DitherInstances(instances);
    }

    protected override void ShowInstances(IReadOnlyList<int> instances)
    {
        if (TrimBimModel != null)
        {
            Help.ShowInstances(instances);
        }

        // Disable / enable renderers. For TrimBim this is very coarse; all renderers for the model
        // are enabled here. Entities and instances are rendered later by including and excluding
        // of geometry instances.
        SetRenderersEnabled(instances.Count > 0);
    }

    /// <summary>
    /// The base apply runs first, and the TrimBim sub-object flags are then pushed straight away.
    /// </summary>
    public override void ApplyImmediately()
    {
        base.ApplyImmediately();

        SubObjectRenderFlags.ApplyImmediately();
    }

    public override bool TryGetInstanceBounds(IReadOnlyList<int> instances, out Bounds bounds)
    {
        return TrimBimModel.TryGetInstanceBounds(instances, out bounds);
    }

    /// <summary>
    /// Only the helper's render flags are destroyed.
    /// </summary>
    public override void Destroy()
    {
        Help.SubObjectRenderFlags.Destroy();
    }
}
