/*
 * Links instances to entities through a VBModelMapping, where several mapped instances can share
 * one renderer and visibility is driven by per-instance SubObjectRenderFlags rather than by
 * renderer state. Saved ("old") and runtime ("new") instance ids are translated by passing through
 * entity ids: one table maps instances to entities, the other maps entities back to instances.
 * Dither and show requests set flags and pick masks, ApplyImmediately pushes both the base state
 * and the flags, and Destroy releases the flags. Bounds are gathered from the per-renderer mapping
 * entries whose instance was requested.
 */
using System.Collections.Generic;
using UnityEngine;

public class Bim360MappedEntityModelLinker : Bim360ModelLinker
{
    public override SubObjectRenderFlags SubObjectRenderFlags { get; }

    /// <summary>
    /// The total number of instances post mapping.
    /// </summary>
    public override int InstanceCount => ModelMapping.NewInstanceCount;
    /// <summary>
    /// The total number of entities post mapping.
    /// </summary>
    public override int EntityCount => ModelMapping.NewInstanceEntityIds.Count;

    /// <summary>
    /// Supplies the old (saved) and new (runtime) instance-to-entity tables as well as the
    /// per-renderer instance bounds.
    /// </summary>
    private readonly VBModelMapping ModelMapping;

    public Bim360MappedEntityModelLinker(IProjectObject behaviour, VBModelMapping modelMapping) : base(behaviour)
    {
        ModelMapping = modelMapping;
        // One flag slot per runtime instance, sized from the mapping.
        SubObjectRenderFlags = new SubObjectRenderFlags(ModelMapping.NewInstanceCount);
    }

    public override int InstanceIdToEntityId(int instanceId)
    {
        return ModelMapping.NewInstanceEntityIds[instanceId];
    }

    public override void InstanceIdsToEntityIds(
        IReadOnlyCollection<int> instanceIds,
        HashSet<int> entityIds)
    {
        ModelLinkerCommon.InstanceIdsToEntityIds(
            instanceEntityIds: ModelMapping.NewInstanceEntityIds,
            instanceIds,
            entityIds: entityIds);
    }

    public override bool TryConvertEntityIdToInstanceIds(int entityId, ICollection<int> instanceIds)
    {
        return ModelLinkerCommon.TryConvertEntityIdToInstanceIds(ModelMapping.NewEntityInstanceIds, entityId, instanceIds);
    }

    public override void EntityIdsToInstanceIds(ICollection<int> entityIds, ICollection<int> instanceIds)
    {
        ModelLinkerCommon.EntityIdsToInstanceIds(ModelMapping.NewInstanceEntityIds, entityIds, instanceIds);
    }

    /* All of these methods have to deal with entity changing into instance ids. */

    public override List<int> GetSaveInstanceIds(IReadOnlyCollection<int> runtimeCollection)
    {
        // Runtime ids are first collapsed to a set of entities, so duplicates merge; each entity
        // then expands to all of its instances in the saved numbering. Example: runtime instances
        // 5 and 6 of entity 12 give the set {12}, which yields every saved instance of entity 12.
        HashSet<int> entities = ObjectPool.AcquireSet<int>();
        ModelLinkerCommon.InstanceIdsToEntityIds(ModelMapping.NewInstanceEntityIds, runtimeCollection, entities);
        List<int> instanceIds = new List<int>(entities.Count);
        ModelLinkerCommon.EntityIdsToInstanceIds(ModelMapping.OldInstanceEntityIds, entities, instanceIds);
        // The pooled set goes back to the pool once the list is filled and must not be used
        // afterwards.
        ObjectPool.Release(entities);
        // This should not contain entity ids furthermore, as instanceCount > entityCount, (due to mapping)
        // Having instance ids will mean the instances being validated won't be invalidly showing up as having no entities.
        return instanceIds;
    }

    public override List<int> GetRuntimeInstanceIds(IReadOnlyCollection<int> saveCollection)
    {
        HashSet<int> entityIds = ObjectPool.AcquireSet<int>();
        // A null or empty save collection leaves the entity set empty, so the result is an empty
        // list rather than an exception.
        if (!CollectionExtensions.IsNullOrEmpty(saveCollection))
        {
            ModelLinkerCommon.InstanceIdsToEntityIds(ModelMapping.OldInstanceEntityIds, saveCollection, entityIds);
        }
        List<int> instanceIds = new List<int>(entityIds.Count);
        ModelLinkerCommon.EntityIdsToInstanceIds(ModelMapping.NewInstanceEntityIds, entityIds, instanceIds);
        ObjectPool.Release(entityIds);
        return instanceIds;
    }

    protected override void DitherInstances(IReadOnlyList<int> instances)
    {
        // Dither state is cleared before flag 2 is set on the requested instances, so only the
        // listed instances remain dithered.
        SubObjectRenderFlags.DisableDither();
        SubObjectRenderFlags.SetFlag(instances, 2, true);
        SubObjectRenderFlags.UpdateInstancePickMask(instances, true);
    }

    protected override void ShowInstances(IReadOnlyList<int> instances)
    {
        // Everything is hidden first and flag 1 is then set on the listed instances; the renderers
        // as a whole are enabled only when the list is non-empty, and visibility of each instance
        // is left to the flags.
        SubObjectRenderFlags.Hide();
        SubObjectRenderFlags.UpdateFlag(instances, 1, true);
        SubObjectRenderFlags.UpdateInstancePickMask(instances, true);
        SetRenderersEnabled(instances.Count != 0);
    }

    public override void ApplyImmediately()
    {
        // Both the base linker state and the sub-object flags are applied, with the base first.
        base.ApplyImmediately();
        SubObjectRenderFlags.ApplyImmediately();
    }

    public override bool TryGetInstanceBounds(IReadOnlyList<int> roInstances, out Bounds bounds)
    {
        // Copied into a pooled set so the membership check for each mapping entry is a hash lookup
        // rather than a list scan.
        var instances = ObjectPool.AcquireSet<int>();
        instances.UnionWith(roInstances);

        Renderer[] renderers = ProjectObject.Renderers;
        var worldToLocal = ProjectObject.transform.worldToLocalMatrix;

        var mapping = ModelMapping.Mapping;
        bool result = false;
        Vector3 min = default;
        Vector3 max = default;
        // Mapping holds one entry list per renderer, indexed the same way as Renderers, so
        // renderers[i] is the renderer that carries those mapped instances.
        for (int i = 0; i < mapping.Length; i++)
        {
            var renderer = renderers[i];
            var localToWorld = renderer.transform.localToWorldMatrix;
            var mappings = mapping[i];
            foreach (var map in mappings)
            {
                if (!instances.Contains(map.instanceId))
                { continue; }

                // The corners of each matching instance's box are moved into the project object's
                // local space and folded into a running min and max, which keeps the result
                // axis-aligned after any rotation.
                Vector3[] corners = MeshBuilder.GetCorners(
                    worldToLocal * localToWorld,
                    map.bounds.Min.ToVector3(),
                    map.bounds.Max.ToVector3());

                int j = 0;
                // The first corner of the first matching instance seeds min and max, so the
                // default origin values are never included; j then skips that corner.
                if (!result)
                {
                    min = corners[0];
                    max = corners[0];
                    result = true;
                    j++;
                }

                for (; j < corners.Length; j++)
                {
                    Vector3 p = corners[j];
                    min.x = p.x < min.x ? p.x : min.x;
                    min.y = p.y < min.y ? p.y : min.y;
                    min.z = p.z < min.z ? p.z : min.z;
                    max.x = p.x > max.x ? p.x : max.x;
                    max.y = p.y > max.y ? p.y : max.y;
                    max.z = p.z > max.z ? p.z : max.z;
                }
            }
        }

        ObjectPool.Release(instances);

        // When no instance matched, min and max are still zero, giving an empty box at the origin
        // alongside a false result.
        bounds = default;
        bounds.SetMinMax(min, max);
        return result;
    }

    public override void Destroy()
    {
        SubObjectRenderFlags.Destroy();
    }
}
