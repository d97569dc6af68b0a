/*
 * Declares the full project object contract. It joins the transform, mesh, selection, BIM
 * property, component and automation-proxy interfaces, and adds hierarchy lookup, dithering,
 * removal and geolocation. Property loading is split into enumerator steps for general and IFC
 * properties. Rendering writes into a command buffer with a material, with a pass, or with a pass
 * limited to given instance IDs.
 */
using System;
using System.Collections.Generic;
using VALVIDEX.Utility;
using UnityEngine;
using UnityEngine.Rendering;

public interface IProjectObject : IProjectObjectCommon, ITransformableObject, IHasTransform, IHasMesh, ISceneSelectable, IHasBimProperties, IComponent, IProxy<Automation.AutomationObjectData>
{
    IBimPropertiesHandler BimPropertiesHandler { get; }
    IModelLinker ModelLinker { get; }
    Dictionary<Collider, Renderer> ColliderToRenderer { get; }
    SmallFeatureCollectionToken SmallFeatureCollectionToken { get; }
    SubObjectRenderFlags SubObjectRenderFlags { get; }
    ProjectObjectReferences References { get; }
    SubObjectMaterials SubObjectMaterials { get; }

    // Happens when the IProjectObjectCommon has been destroyed.
    // When overriding, ensure this is called.
    event Action<IProjectObject> OnDestroyed;

    /// <summary>
    /// The node ID comes back through the out parameter, and TryGetHierarchyNode takes the same
    /// kind of int ID to find the node.
    /// </summary>
    void GenerateHierarchyNodeId(HierarchyNode node, out int nodeId);

    System.Collections.IEnumerator InitializeProperties(LoadPayload payload);

    System.Collections.IEnumerator InitIfcProperties(LoadPayload payload);

    void Render(CommandBuffer commandBuffer, Material material);

    void RenderPass(CommandBuffer commandBuffer, int passId);

    void RenderPassForInstances(CommandBuffer commandBuffer, int passId, IReadOnlyList<int> instances);

    bool TryGetHierarchyNode(int nodeId, out HierarchyNode node);

    void EndTransforming(VbTransform newTransform);

    /// <summary>
    /// Dithering is set per integer priority rather than as one flag.
    /// </summary>
    void SetDithered(int priority, bool isDithered);

    void Remove(bool withUndo);

    void Removed();

    void GeoLocate(VbVector3d gridOffset, bool isLocalEvent);

    void ReGeoLocate(VbVector3d gridOffset, bool eventSourceTransform);

    void ApplyGeoData(GeoLocation geoLocation, bool isLocalEvent);

    bool GetImportedGeoData(out GeoLocatorData geoLocatorData);
}
