/*
 * MonoBehaviour for one loaded model placed in the scene, holding its data, its renderers and the
 * helpers that act on them. Initialize runs first: it places the object, adds colliders, picks a
 * hit tester, property getter and model linker for the model kind, then calls the linker's Setup.
 * Properties load afterwards in separate coroutine steps. Transform, removal and geolocation
 * changes go through ProjectObjectDataController with undo registration, and the render methods
 * draw the renderers into command buffers.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Threading.Tasks;
using VALVIDEX.Utility;
using UnityEngine;
using UnityEngine.Rendering;

public class ProjectObject : MonoBehaviour, IProjectObject
{
    public ProjectObjectData Data { get; protected set; }
    public event Action<IProjectObject> OnDestroyed = (a) => { };

    protected VbTransform _storedTransform;
    protected GeoLocator _geoLocator;
    protected HitTester _hitTester;
    protected PropertyGetter _propertyGetter;
    
    public SubObjectMaterials SubObjectMaterials { get; private set; }
    public SmallFeatureCollectionToken SmallFeatureCollectionToken { get; protected set; }
    public IBimPropertiesHandler BimPropertiesHandler { get; protected set; }
    IBimPropertiesHandlerCommon IProjectObjectCommon.BimPropertiesHandler => BimPropertiesHandler;
    public IModelLinker ModelLinker { get; protected set; }
    IModelLinkerCommon IProjectObjectCommon.ModelLinker => ModelLinker;
    public Renderer[] Renderers { get; private set; }
    /// <summary>
    /// Null while no model linker has been assigned.
    /// </summary>
    public SubObjectRenderFlags SubObjectRenderFlags => ModelLinker?.SubObjectRenderFlags;

    /// <summary>
    /// Filled by AddColliders during Initialize.
    /// </summary>
    public Dictionary<Collider, Renderer> ColliderToRenderer { get; } = new Dictionary<Collider, Renderer>();
    /// <summary>
    /// Only GenerateHierarchyNodeId adds to this map, so its count also fixes the next node id.
    /// </summary>
    private readonly Dictionary<int, HierarchyNode> HierarchyNodeIdToNode = new Dictionary<int, HierarchyNode>();
    public Feature Feature => Features.BIM;
    public ProjectObjectReferences References { get; protected set; }

    #region IComponent
    string IComponent.name => name;
    GameObject IComponent.gameObject => gameObject;

    bool IComponent.enabled
    {
        get { return enabled; }
        set { enabled = value; }
    }

    bool IComponent.TryGetComponent<T>(out T component)
    {
        return TryGetComponent(out component);
    }

    T IComponent.GetComponent<T>()
    {
        return GetComponent<T>();
    }

    T[] IComponent.GetComponents<T>()
    {
        return GetComponents<T>();
    }

    void IComponent.GetComponentsInChildren<T>(bool includeInactive, List<T> results)
    {
        GetComponentsInChildren(includeInactive, results);
    }
    #endregion

    #region Hierarchy Names
    public string SelectableName => Data.ModelFileName;
    public string SelectableType => Data.GetObjectTypeName();
    #endregion

    /// <summary>
    /// Null when Data is not an AutomationObjectData.
    /// </summary>
    Automation.AutomationObjectData IProxy<Automation.AutomationObjectData>.Proxy => Data as Automation.AutomationObjectData;
    Transform IHasTransform.transform => transform;

    protected virtual void Awake()
    {
        References = Injector.Resolve<ProjectObjectReferences>();
    }

    protected virtual void OnDestroy()
    {
        // Clears the back-reference set in Initialize, so the data stops pointing at this
        // destroyed object, before the linker releases its own resources.
        if (Data != null)
        {
            Data.Selectable = null;
        }

        ModelLinker?.Destroy();
    }

    public IEnumerable GetInspectableComponents()
    {
        yield return transform;
        yield return ModelLinker;
        yield return _propertyGetter;
    }


    public IEnumerator Initialize(ProjectObjectData data, Renderer[] renderers)
    {
        // Data.Selectable points back to this object until OnDestroy clears it.
        Data = data;
        Renderers = renderers;
        Data.Selectable = this;

        // use the data to translate, rotate & scale this into place
        var wrapperTransform = transform;
        wrapperTransform.SetHPParent(false);
        data.Transform.Apply(wrapperTransform);
        // The data's scale multiplies, per axis, the scale that Transform.Apply left: local scale
        // (2, 2, 2) with data scale (1, 0.5, 1) becomes (2, 1, 2).
        var scale = Vector3.Scale(wrapperTransform.localScale, data.Scale.ToVector3());
        wrapperTransform.SetLocalScale(scale);

        // Colliders are added, and the collider-to-renderer map filled, before any hit tester or
        // linker is created.
        yield return Extensions.AddColliders(renderers, ColliderToRenderer, data.ModelFileName);

        // Prefab models link one renderer per instance, use plain hit testing and have no property
        // getter.
        if (data.IsPrefab())
        {
            _hitTester = new NormalHitTester(this);
            _propertyGetter = null;
            ModelLinker = new PrefabModelLinker(this);

            Debug.LogWarning(nameof(PrefabModelLinker) + $" was used because {data.ModelFileName} is a ProjectObjectDataPrefab");
        }
        else if (data.IsTrimBim())
        {
            // This class's InitializeTrimBim does nothing, so the hit tester and linker stay unset
            // here unless a subclass sets them.
            InitializeTrimBim();
        }
        else
        {
            var hasMapping = data.HasMapping();
            VBModelMapping mapping = null;

            if (hasMapping)
            {
                mapping = data.ModelMapping.AsVB();
            }

            // Models with mapping data test hits through the mapping, and the mapping also creates
            // the linker, handed back through the callback while this coroutine waits on its
            // initializer.
            _hitTester = hasMapping ? new MappedHitTester(this, mapping) : new NormalHitTester(this);
            _propertyGetter = new Bim360PropertyGetter(this);
            
            if (hasMapping)
            {
                yield return mapping.Initialize(this, (modelLinker) => { ModelLinker = modelLinker; });
            }
            else
            {
                ModelLinker = new Bim360EntityModelLinker(this);
                Debug.LogWarning(nameof(Bim360EntityModelLinker) + $" was used because {data.ModelFileName} has no mapping data"); 
            }
        }

        // Setup runs only after whichever branch assigned a linker, since it sizes the mask sets
        // by the linker's InstanceCount; a null linker is skipped.
        ModelLinker?.Setup();

        SubObjectMaterials = new SubObjectMaterials(this);

        CalculateDetails(out var subObjectCount, out var vertexCount);

        Debug.Log($"Loaded BIM:" +
            $"    {data.ModelFileName}" +
            $"    SubObjects={subObjectCount:N0}" +
            $"    Vertices={vertexCount:N0}", this);
    }

    private void CalculateDetails(out int subObjectCount, out int vertexCount)
    {
        subObjectCount = 0;
        // The entity count comes from the linker when there is one; otherwise the lengths of the
        // mapping entries are summed.
        if (ModelLinker != null)
        {
            subObjectCount = ModelLinker.EntityCount;
        }
        else if (Data.ModelMapping != null)
        {
            foreach (var mapping in Data.ModelMapping.Mapping)
            {
                subObjectCount += mapping.Length;
            }
        }

        vertexCount = 0;
        // Vertices are counted from the shared meshes of renderers that have a MeshFilter; other
        // renderers add nothing.
        foreach (var renderer in Renderers)
        {
            if (renderer.TryGetComponent<MeshFilter>(out var meshFilter))
            {
                vertexCount += meshFilter.sharedMesh.vertexCount;
            }
        }
    }

    protected virtual void InitializeTrimBim() { }

    public IEnumerator InitializeProperties(LoadPayload payload)
    {
        if (Data.IsTrimBim())
        {
            yield return InitializeTrimBimProperties(payload);
        }
        else if (Data.ShouldHaveProperties && !string.IsNullOrWhiteSpace(Data.PropertiesFilePath))
        {
            var notification = payload.Notification.AddSubNotification("Loading Bim 360 Properties");

            // The gzip load runs on a worker thread. Any exception is logged and turned into a
            // null handler, and a file that loads as null also leaves BimPropertiesHandler null.
            var createTask = Task.Run(() =>
            {
                try
                {
                    var bim360PropertyFileInfo = Bim360Properties.LoadFromGZip(Data.PropertiesFilePath);
                    return (bim360PropertyFileInfo != null) ? new Bim360PropertiesHandler(bim360PropertyFileInfo) : null;
                }
                catch (Exception e)
                {
                    Debug.LogError($"Failed to load Bim 360 properties from {Data.PropertiesFilePath}", this);
                    Debug.LogException(e, this);
                    return null;
                }
            });

            while (!createTask.IsCompleted) yield return null;
            
            // The coroutine polled once per frame until the task completed, so reading Result here
            // does not block.
            BimPropertiesHandler = createTask.Result;

            notification.Set("Loaded Bim 360 Properties");
        }
    }

    protected virtual IEnumerator InitializeTrimBimProperties(LoadPayload payload)
    {
        yield break;
    }

    public IEnumerator InitIfcProperties(LoadPayload payload)
    {
        // Skipped when the data ignores properties; otherwise the linker's Init runs inside a
        // progress notification, so Initialize must have assigned a linker first.
        if (Data.IgnoreProperties)
        {
            yield break;
        }

        var notification = payload.Notification.AddSubNotification("Loading IFC Properties");

        yield return ModelLinker.Init(payload);
        
        notification.Set("Loaded IFC Properties");
    }

    public void SetDithered(int priority, bool isDithered)
    {
        if (isDithered)
        {
            ModelLinker?.Dither(priority);
        }
        else
        {
            ModelLinker?.UnDither(priority);
        }
    }

    public bool IsHitVisible(ref VBRaycastHit hit)
    {
        return _hitTester != null && _hitTester.IsHitVisible(ref hit);
    }

    public List<BimCategory> GetCategorisedProperties(int entityId)
    {
        return _propertyGetter?.GetCategorisedProperties(entityId);
    }

    private void RegisterUndo<TData>(IEvent resultEvent, TData undoData) where TData : class, IEventData
    {
        References.UndoRedo.RegisterEvent<TData>(resultEvent, undoData, IUndoRedoGroup.Current);
    }

    public void Remove(bool withUndo)
    {
        // Only marks the data as removed through the controller, passing the undo system just when
        // withUndo is set; the scene-side teardown is in Removed.
        References.ProjectObjectDataController.SetRemoved(true, Data, withUndo ? References.UndoRedo : null);
    }

    public void Removed()
    {
        // Listeners hear of the removal before the renderers leave the small-feature culler and
        // the object is destroyed.
        OnDestroyed(this);

        SharedSmallFeaturesCuller.RemoveRenderers(SmallFeatureCollectionToken);

        Destroy(gameObject); // Will cause instance removal to take effect (since this will call OnDestroy so we need to keep)
    }


    #region ITransformableObject

    void ITransformableObject.BeginTransforming()
    {
        // EndTransforming records this pre-edit transform for undo and RevertTransform restores
        // it, so BeginTransforming must come before either.
        _storedTransform = transform.From();
    }

    void ITransformableObject.EndTransforming()
    {
        EndTransforming(transform.From());
    }

    void ITransformableObject.OnTransformed()
    {
        Data.Transform.Apply(transform);
    }

    #endregion

    public void EndTransforming(VbTransform newTransform)
    {
        var oldTransform = _storedTransform;

        // The first callback registers an undo event holding the old transform; RevertTransform,
        // passed last, puts back the transform that BeginTransforming stored.
        References.ProjectObjectDataController.SetTransform(newTransform, Data, result =>
        {
            var data = new ProjectObjectTransformData(oldTransform);

            // The events which trigger this will never consider it local
            // Since we know it is local (Not that we could do anything about it if it wasn't) we change that here
            var typedResult = new TypedEvent<ProjectObjectTransformData>(result);
            typedResult.Data.DontIgnoreLocal = data.DontIgnoreLocal = true; // Manually resolve possible differences
            typedResult.SerializeData();
            
            RegisterUndo(typedResult, data);
        }, RevertTransform);
    }

    private void RevertTransform()
    {
        _storedTransform.Apply(transform);
    }

    public void Render(CommandBuffer commandBuffer, Material material)
    {
        // Destroyed renderers compare false in Unity and are skipped, as are any for which
        // IsRendering is false.
        for (int i = 0; i < Renderers.Length; i++)
        {
            Renderer renderer = Renderers[i];

            if (!renderer)
                continue;

            if (!renderer.IsRendering())
                continue;

            commandBuffer.DrawRenderer(renderer, material);
        }
    }

    public void RenderPass(CommandBuffer commandBuffer, int passId)
    {
        foreach (var renderer in Renderers)
        {
            renderer.RenderPassForAllSubmeshes(commandBuffer, passId);
        }
    }

    public void RenderPassForInstances(CommandBuffer commandBuffer, int passId, IReadOnlyList<int> instances)
    {
        // Instance ids index Renderers, so each must be below its length; the list is walked from
        // its end.
        var renderers = Renderers;
        for (var i = instances.Count - 1; i >= 0; i--)
        {
            var instance = instances[i];
            renderers[instance].RenderPassForAllSubmeshes(commandBuffer, passId);
        }
    }

    public void GeoLocate(VbVector3d gridOffset, bool isLocalEvent)
    {
        var gridOffsetV3 = gridOffset.ToVector3();

        // Files with the .trb extension are located by the virtual GeoLocateTrimBim, which does
        // nothing in this class; all others get a grid-relative locator built from the offset.
        if (Data.GetExtension() == ".trb")
        {
            GeoLocateTrimBim(gridOffsetV3);
        }
        else
        {
            _geoLocator = new GridRelativeModelGeoLocator(this, gridOffsetV3);
        }

        _geoLocator.Locate(isLocalEvent);

        // Saved geolocation, if any, is applied after the default placement from Locate.
        if (Data.GeoLocation != null)
        {
            ApplyGeoData(Data.GeoLocation, isLocalEvent);
        }
    }

    protected virtual void GeoLocateTrimBim(Vector3 gridOffsetV3)
    {
    }

    public void ReGeoLocate(VbVector3d gridOffset, bool eventSourceTransform)
    {
        _geoLocator?.ReLocate(gridOffset.ToVector3(), eventSourceTransform);
    }

    public bool EditGeoData()
    {
        Debug.LogError("EditGeoData is not implemented in Phase 2");
        
        return false;
    }

    public bool GetImportedGeoData(out GeoLocatorData geoLocatorData)
    {
        // The out value is set to GeoLocatorData.Zero first, so it is defined even when there is
        // no locator.
        geoLocatorData = GeoLocatorData.Zero;
        return _geoLocator != null && _geoLocator.GetImportedGeoData(out geoLocatorData);
    }

    public bool GetCurrentGeoData(out GeoLocatorData geoLocatorData)
    {
        // As above, Zero is the out value whenever no locator exists or it reports no data.
        geoLocatorData = GeoLocatorData.Zero;
        return _geoLocator != null && _geoLocator.GetCurrentGeoData(out geoLocatorData);
    }

    public void SetGeoData(GeoLocatorData geoLocatorData)
    {
        if (_geoLocator == null)
            return;
        
        // The current geolocation is captured before the change, so the undo entry holds the prior
        // value.
        var undoData = new ProjectObjectGeoLocationData(Data.GeoLocation);

        References.ProjectObjectDataController.SetGeoLocation(geoLocatorData, Data, result =>
        {
            RegisterUndo(result, undoData);
        }, null);
    }

    public void ApplyGeoData(GeoLocation geoLocation, bool isLocalEvent)
    {
        if (_geoLocator == null)
            return;
        
        // A null geolocation re-runs the locator's default Locate instead of applying data.
        if (geoLocation == null)
            _geoLocator.Locate(isLocalEvent);
        else
            _geoLocator.SetGeoData(geoLocation.GeoLocatorData, isLocalEvent);
    }

    public void GenerateHierarchyNodeId(HierarchyNode node, out int nodeId)
    {
        // Ids count down from -1 by the number of nodes already stored: the first node gets -1,
        // then -2, -3; since the map only grows here, ids never repeat.
        nodeId = -1 - HierarchyNodeIdToNode.Count;
        HierarchyNodeIdToNode.Add(nodeId, node);
    }

    public bool TryGetHierarchyNode(int nodeId, out HierarchyNode node)
    {
        return HierarchyNodeIdToNode.TryGetValue(nodeId, out node);
    }
}
