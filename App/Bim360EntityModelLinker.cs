/*
 * Maps each renderer of a project object to an entity id parsed from its GameObject's name, so an
 * instance id is simply a renderer index and every entity lookup goes through one array.
 * Conversions in both directions go to ModelLinkerCommon with that array. Dithering toggles a
 * shader keyword on each renderer, showing enables the listed renderers through the base class,
 * and bounds are built from shared meshes in the project object's local space.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Bim360EntityModelLinker : Bim360ModelLinker
{
    private readonly GameObject[] GameObjects;
    /// <summary>
    /// Indexed by instance id (renderer index); holds the parsed entity id, or -1 when the name is
    /// not an integer.
    /// </summary>
    private readonly int[] InstanceEntityIds;

    public override int InstanceCount { get; }
    public override int EntityCount => InstanceEntityIds.Length;

    public Bim360EntityModelLinker(IProjectObject behaviour) : base(behaviour)
    {
        Renderer[] renderers = behaviour.Renderers;
        // Instance ids are positions in this renderer array, so later index lookups such as
        // DitherInstances and TryGetInstanceBounds rely on Renderers keeping the same order.
        InstanceCount = renderers.Length;
        GameObjects = new GameObject[renderers.Length];
        InstanceEntityIds = new int[renderers.Length];

        for (int i = 0; i < renderers.Length; i++)
        {
            GameObject gameObject = renderers[i].gameObject;
            GameObjects[i] = gameObject;

            // A renderer named "1234" maps to entity 1234; a name such as "Wall" fails to parse
            // and gets -1.
            if (int.TryParse(gameObject.name, out int entityId))
            {
                InstanceEntityIds[i] = entityId;
            }
            else
            {
                InstanceEntityIds[i] = -1;
            }
        }
    }

    /// <summary>
    /// No range check: an instance id outside 0..InstanceCount-1 throws IndexOutOfRangeException.
    /// </summary>
    public override int InstanceIdToEntityId(int instanceId) => InstanceEntityIds[instanceId];

    public override void InstanceIdsToEntityIds(
        IReadOnlyCollection<int> instanceIds,
        HashSet<int> entityIds)
    {
        ModelLinkerCommon.InstanceIdsToEntityIds(
            instanceEntityIds: InstanceEntityIds,
            instanceIds,
            entityIds: entityIds);
    }

    public override bool TryConvertEntityIdToInstanceIds(int entityId, ICollection<int> instanceIds)
    {
        return ModelLinkerCommon.TryConvertEntityIdToInstanceIds(InstanceEntityIds, entityId, instanceIds);
    }

    public override void EntityIdsToInstanceIds(ICollection<int> entityIds, ICollection<int> instanceIds)
    {
        ModelLinkerCommon.EntityIdsToInstanceIds(InstanceEntityIds, entityIds, instanceIds);
    }

    protected override void DitherInstances(IReadOnlyList<int> instances)
    {
        Renderer[] renderers = ProjectObject.Renderers;
        // Disable all, then enable the ones that should be dithered.
        for (int i = 0; i < renderers.Length; i++)
        {
            renderers[i].SetKeywordForAllMaterials("_DITHER", false);
        }
        for (int i = 0; i < instances.Count; i++)
        {
            // Each listed id indexes the renderer array directly, so the ids must be valid
            // renderer indices.
            renderers[instances[i]].SetKeywordForAllMaterials("_DITHER", true);
        }
    }

    protected override void ShowInstances(IReadOnlyList<int> instances)
    {
        SetRenderersEnabled(instances);
    }

    public override bool TryGetInstanceBounds(IReadOnlyList<int> instances, out Bounds bounds)
    {
        bounds = default;
        bool result = false;
        // Bounds end up in the project object's local space: each mesh's local bounds go to world
        // space through its renderer's matrix, then back through this inverse.
        var worldToLocal = ProjectObject.transform.worldToLocalMatrix;
        for (int i = 0; i < instances.Count; i++)
        {
            var renderer = ProjectObject.Renderers[instances[i]];
            // Renderers without a shared mesh are skipped and add nothing to the result.
            if (!renderer.TryGetSharedMesh(out var mesh))
            { continue; }

            var meshBounds = mesh.bounds;
            var localToWorld = renderer.transform.localToWorldMatrix;
            meshBounds = (worldToLocal * localToWorld).TransformBounds(meshBounds);

            // The first mesh found seeds the bounds, so the default zero-sized box at the origin
            // is never included; later meshes only grow it. If none are found, bounds stays
            // default and false is returned.
            if (!result)
            {
                bounds = meshBounds;
                result = true;
            }
            else
            {
                bounds.Encapsulate(meshBounds);
            }
        }

        return result;
    }
}
