/*
 * Model linker for prefab models, where each renderer of the project object is one instance.
 * Entity ids are read from the renderer names on first use and cached. The id conversions pass
 * that array to the ModelLinkerCommon helpers. Showing enables only the listed renderers,
 * dithering toggles the _DITHER keyword on their materials, and bounds are measured from shared
 * meshes.
 */
using System.Collections.Generic;
using UnityEngine;

public class PrefabModelLinker : ModelLinker
{
    public Renderer[] Renderers => ProjectObject.Renderers;
    
    private int[] _entityIds;
    /// <summary>
    /// Built lazily from each renderer's name with ParseInts and kept afterwards;
    /// InstanceIdToEntityId reads it by instance id.
    /// </summary>
    private int[] EntityIds => _entityIds ?? (_entityIds = Renderers.Length.ParseInts(i => Renderers[i].name));
    
    public override int InstanceCount => Renderers.Length;
    public override int EntityCount => EntityIds.Length;

    public PrefabModelLinker(IProjectObject projectObject) : base(projectObject) { }

    public override int InstanceIdToEntityId(int instanceId)
        => EntityIds[instanceId];

    public override void InstanceIdsToEntityIds(IReadOnlyCollection<int> instanceIds, HashSet<int> entityIds)
        => InstanceIdsToEntityIds(EntityIds, instanceIds, entityIds);

    public override bool TryConvertEntityIdToInstanceIds(int entityId, ICollection<int> instanceIds)
        => TryConvertEntityIdToInstanceIds(EntityIds, entityId, instanceIds);

    public override void EntityIdsToInstanceIds(ICollection<int> entityIds, ICollection<int> instanceIds)
        => EntityIdsToInstanceIds(EntityIds, entityIds, instanceIds);

    protected override void DitherInstances(IReadOnlyList<int> instances)
    {
        // The keyword is cleared on every renderer first, so instances dropped from the list since
        // the last call lose their dithering.
        var renderers = Renderers;

        // turn off dithering on all
        foreach (var renderer in renderers)
        {
            renderer.SetKeywordForAllMaterials("_DITHER", false);
        }

        // turn on for selected
        for (var i = 0; i < instances.Count; i++)
        {
            renderers[instances[i]].SetKeywordForAllMaterials("_DITHER", true);
        }
    }

    protected override void ShowInstances(IReadOnlyList<int> instances)
    {
        SetRenderersEnabled(instances);
    }

    public override bool TryGetInstanceBounds(IReadOnlyList<int> instances, out Bounds bounds)
    {
        // Bounds are in the project object's local space: each mesh's bounds pass through the
        // renderer's local-to-world matrix, then the object's world-to-local matrix, and the first
        // one found seeds the union. Renderers without a shared mesh are skipped; if none has one,
        // false is returned with default bounds.
        bounds = default;
        var hasBounds = false;

        var worldToLocalMatrix = ProjectObject.transform.worldToLocalMatrix;
        // Instance ids index this child-renderer array, so its order has to match the instance
        // numbering.
        var renderers = ProjectObject.transform.GetComponentsInChildren<Renderer>();

        for (var i = 0; i < instances.Count; i++)
        {
            var renderer = renderers[instances[i]];

            if (renderer.TryGetSharedMesh(out var mesh))
            {
                var meshBounds = mesh.bounds;
                var transformMatrix = renderer.transform.localToWorldMatrix;
                meshBounds = (worldToLocalMatrix * transformMatrix).TransformBounds(meshBounds);

                if (!hasBounds)
                {
                    bounds = meshBounds;
                    hasBounds = true;
                }
                else
                {
                    bounds.Encapsulate(meshBounds);
                }
            }
        }

        return hasBounds;
    }
}
