/*
 * Keeps per-entity material assignments on project objects in step with a shared event stream.
 * Local edits become outgoing set-material events, and incoming events are applied to the model.
 * SetMaterial first re-sends a reduced entity set for every other material it overwrites, then
 * sends the new material's full set. Incoming events are queued per project object GUID. A
 * coroutine drains each queue once its object exists, and each event may wait for its material to
 * load. Subscriptions start only after materials are enabled and the material library is
 * initialised; Dispose removes them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// Listens for materials being enabled or disabled and for deletes, and both sends and applies
/// SetMaterialData events.
/// </summary>
public class MaterialCustomizationController : IDisposable, IMaterialCustomizationController
{
  /// <summary>
  /// Event object id used when entities go back to their renderer's own default material; null
  /// materials map to it when sending and map back to null when applying.
  /// </summary>
  public const string DefaultMaterialGuid = "Default";

  public readonly IEventSourcingApi EventSourcingApi;
  public readonly IProjectObjectManager ProjectObjectManager;
  public readonly IProjectObjectController ProjectObjectController;
  public readonly IMaterialLibrary MaterialLibrary;
  public readonly IMaterialDatas MaterialDatas;
  public readonly IMaterialDatasController MaterialDatasController;
  public readonly IModelVisibilityController ModelVisibilityController;
  public readonly ICoroutineRunner CoroutineRunner;

  /// <summary>
  /// Per project object GUID, the incoming set-material events not yet applied. An entry exists
  /// while a drain coroutine is running or while the object has not loaded; the drain removes the
  /// entry when its queue empties.
  /// </summary>
  private readonly Dictionary<string, Queue<IEvent<SetMaterialData>>> ObjectGuidToPendingEvents = new();

  public event Action<IProjectObject> OnMaterialChanged;

  /// <summary>
  /// Makes sure the loaded-object and event subscriptions are added only once, however often
  /// materials are toggled on.
  /// </summary>
  private bool _hasBeenEnabled;
  /// <summary>
  /// Checked inside the deferred library-initialised callback so that a callback that fires after
  /// Dispose does nothing.
  /// </summary>
  private bool _isDisposed;

  /*--------------------------------------------------------------------------*/

  public MaterialCustomizationController(
      IEventSourcingApi eventSourcingApi,
      IProjectObjectManager projectObjectManager,
      IProjectObjectController projectObjectController,
      IMaterialLibrary materialLibrary,
      IMaterialDatas materialDatas,
      IMaterialDatasController materialDatasController,
      IModelVisibilityController modelVisibilityController,
      ICoroutineRunner coroutineRunner)
  {
    EventSourcingApi = eventSourcingApi;
    ProjectObjectManager = projectObjectManager;
    ProjectObjectController = projectObjectController;
    MaterialLibrary = materialLibrary;
    MaterialDatas = materialDatas;
    MaterialDatasController = materialDatasController;
    ModelVisibilityController = modelVisibilityController;
    CoroutineRunner = coroutineRunner;

    MaterialDatasController.OnSendDelete += OnSendDelete;

    // Calls the handler directly when materials are already enabled, so the current state takes
    // effect without waiting for a change.
    MaterialPreferences.MaterialsEnabled.OnValueChangedTo += OnMaterialsEnabledChanged;
    if (MaterialPreferences.MaterialsEnabled)
    {
      OnMaterialsEnabledChanged(true);
    }
  }

  public void Dispose()
  {
    _isDisposed = true;
    ProjectObjectController.OnProjectObjectLoaded -= OnProjectObjectLoaded;
    MaterialDatasController.OnSendDelete -= OnSendDelete;
    MaterialPreferences.MaterialsEnabled.OnValueChangedTo -= OnMaterialsEnabledChanged;
    // Removes the SetMaterialData callback added on first enable.
    EventSourcingApi.Callbacks.Remove<SetMaterialData>();
  }

  /// <summary>
  /// On enable, waits for the library, subscribes once, then replays the current material events on
  /// every enable. On disable, resets every renderer on every project object to no custom material
  /// and reapplies the object's current transparency to the restored materials.
  /// </summary>
  private void OnMaterialsEnabledChanged(bool enabled)
  {
    if (enabled)
    {
      MaterialLibrary.OnInitialized(() =>
      {
        if (_isDisposed) return;
        if (!_hasBeenEnabled)
        {
          _hasBeenEnabled = true;

          ProjectObjectController.OnProjectObjectLoaded += OnProjectObjectLoaded;
          EventSourcingApi.Callbacks.Add<SetMaterialData>(OnSetMaterial);

          MaterialDatasController.RegisterEventCallbacks();
        }
        // Replay runs on each re-enable because events arriving while disabled were dropped (see
        // OnProjectObjectLoaded).
        EventSourcingApi.PlayCurrentForObjectType(MaterialEventData.Type);

        // The polling loop in the coroutine ApplySetMaterial reads this flag to decide when a
        // still-missing material can be given up on.
        MaterialDatas.AreMaterialsInitialised = true;
      });
    }
    else
    {
      foreach (IProjectObject projectObject in ProjectObjectManager.ProjectObjects)
      {
        IReadOnlyList<int> allEntityIds = projectObject.ModelLinker.VisibilityMaskSet.GetAllInstances();
        int rendererCount = projectObject.SubObjectMaterials.RendererCount;
        for (int rendererIndex = 0; rendererIndex < rendererCount; rendererIndex++)
        {
          // A null material and a null callback for all instances of this renderer.
          SubObjectMaterials.MaterialAssignmentCommand command = new SubObjectMaterials.MaterialAssignmentCommand(rendererIndex, allEntityIds, null, null);
          projectObject.SubObjectMaterials.SetSubObjectMaterial(command);
        }

        float transparency = ModelVisibilityController.GetProjectObjectModelTransparency(projectObject);
        ModelVisibilityController.SetProjectObjectModelTransparency(projectObject, transparency);
      }
    }
  }

  private void OnProjectObjectLoaded(IProjectObject projectObject)
  {
    // While materials are disabled, queued events are dropped; re-enabling replays the current
    // events.
    if (!MaterialPreferences.MaterialsEnabled)
    {
      // Queued events are discarded rather than applied, since re-enabling replays the current
      // event state.
      ObjectGuidToPendingEvents.Remove(projectObject.Data.GUID);
      return;
    }

    // Events that arrived before the object existed were queued without a coroutine; this starts
    // the drain now that the object is available.
    if (ObjectGuidToPendingEvents.TryGetValue(projectObject.Data.GUID, out Queue<IEvent<SetMaterialData>> pendingEvents))
    {
      CoroutineRunner.StartCoroutine(ApplyPendingSetMaterialEvents(projectObject, pendingEvents));
    }
  }

  /// <summary>
  /// Does nothing while materials are disabled or when no renderer has entity sets. ClearMaterial
  /// must run first so that the other materials' reduced sets are sent before the new material's
  /// event.
  /// </summary>
  public void SetMaterial(IProjectObject projectObject, HashSet<int>[] entityIDsPerRenderer, MaterialData material)
  {
    if (!MaterialPreferences.MaterialsEnabled) return;
    if (entityIDsPerRenderer.IsNullOrEmpty()) return;

    ClearMaterial(projectObject, entityIDsPerRenderer, material);
    SetSingleMaterial(projectObject, entityIDsPerRenderer, material, true);
  }

  /// <summary>
  /// For each material other than exceptMaterial that currently holds any of the target entities,
  /// re-sends that material's set without them. Example: new material B on renderer 0 entities
  /// {5,6}; instance 5 holds A and 6 holds nothing. A is grouped with [{5}]. All instances with A,
  /// say {5,9}, minus {5} leaves {9}, so an A event for {9} is sent.
  /// </summary>
  private void ClearMaterial(IProjectObject projectObject, HashSet<int>[] entityIDsPerRenderer, MaterialData exceptMaterial)
  {
    Dictionary<MaterialData, HashSet<int>[]> instanceIDsPerRendererPerMaterial = ObjectPool.AcquireDictionary<MaterialData, HashSet<int>[]>();
    HashSet<int> workingInstanceIDs = ObjectPool.AcquireSet<int>();

    for (int rendererIndex = 0; rendererIndex < entityIDsPerRenderer.Length; rendererIndex++)
    {
      HashSet<int> entityIDs = entityIDsPerRenderer[rendererIndex];
      if (entityIDs.IsNullOrEmpty()) continue;

      workingInstanceIDs.Clear();
      projectObject.ModelLinker.EntityIdsToInstanceIds(entityIDs, workingInstanceIDs);

      foreach (int instanceID in workingInstanceIDs)
      {
        MaterialData existingMaterial = projectObject.SubObjectMaterials.GetAssignedNonDefaultMaterial(instanceID);
        // Entities with no custom material, or already holding the material being set, need no
        // clearing.
        if (existingMaterial == null || existingMaterial == exceptMaterial) continue;

        if (!instanceIDsPerRendererPerMaterial.TryGetValue(existingMaterial, out HashSet<int>[] materialInstanceIDsPerRenderer))
        {
          // Arrays are sized like the input so renderer indexes line up with the event's
          // EntityIDsPerRenderer.
          materialInstanceIDsPerRenderer = new HashSet<int>[entityIDsPerRenderer.Length];
          instanceIDsPerRendererPerMaterial.Add(existingMaterial, materialInstanceIDsPerRenderer);
        }
        materialInstanceIDsPerRenderer[rendererIndex] ??= ObjectPool.AcquireSet<int>();
        materialInstanceIDsPerRenderer[rendererIndex].Add(instanceID);
      }
    }

    HashSet<int>[] remainingInstanceIDsPerRenderer = new HashSet<int>[entityIDsPerRenderer.Length];

    foreach (KeyValuePair<MaterialData, HashSet<int>[]> instanceIDsPerRenderer in instanceIDsPerRendererPerMaterial)
    {
      Log.Assert(instanceIDsPerRenderer.Value.Length == remainingInstanceIDsPerRenderer.Length, "Array size mismatch");

      // The remaining-ids array is reused for each material, so sets left from the previous
      // material are released first.
      for (int rendererIndex = 0; rendererIndex < remainingInstanceIDsPerRenderer.Length; rendererIndex++)
      {
        if (remainingInstanceIDsPerRenderer[rendererIndex] == null) continue;
        ObjectPool.Release(remainingInstanceIDsPerRenderer[rendererIndex]);
        remainingInstanceIDsPerRenderer[rendererIndex] = null;
      }

      MaterialData material = instanceIDsPerRenderer.Key;
      for (int rendererIndex = 0; rendererIndex < instanceIDsPerRenderer.Value.Length; rendererIndex++)
      {
        HashSet<int> instanceIDs = instanceIDsPerRenderer.Value[rendererIndex];
        if (instanceIDs.IsNullOrEmpty()) continue;

        workingInstanceIDs.Clear();
        projectObject.SubObjectMaterials.GatherInstanceIDsWithMaterial(material, workingInstanceIDs);
        workingInstanceIDs.ExceptWith(instanceIDs);
        ObjectPool.Release(instanceIDs);

        HashSet<int> entityIDs = remainingInstanceIDsPerRenderer[rendererIndex] = ObjectPool.AcquireSet<int>();
        projectObject.ModelLinker.InstanceIdsToEntityIds(workingInstanceIDs, entityIDs);
      }

      // Passing false sends exactly the reduced set and does not merge back the instances just
      // removed.
      SetSingleMaterial(projectObject, remainingInstanceIDsPerRenderer, material, false);
    }

    ObjectPool.Release(workingInstanceIDs);
    ObjectPool.Release(instanceIDsPerRendererPerMaterial);
    foreach (HashSet<int> hashSet in remainingInstanceIDsPerRenderer)
    {
      if (hashSet != null) ObjectPool.Release(hashSet);
    }
  }

  /// <summary>
  /// Builds one SetMaterialData for the project object, with one compressed entity list per
  /// renderer, keyed by the material GUID or DefaultMaterialGuid when the material is null.
  /// Renderers with a null or empty set keep a null entry.
  /// </summary>
  private void SetSingleMaterial(IProjectObject projectObject, HashSet<int>[] entityIDsPerRenderer, MaterialData material, bool keepExistingAssignmentsToSameMaterial)
  {
    SetMaterialData data = new SetMaterialData
    {
      ObjectGuid = projectObject.Data.GUID,
      EntityIDsPerRenderer = new CompressedIntArray[entityIDsPerRenderer.Length]
    };

    for (int rendererIndex = 0; rendererIndex < entityIDsPerRenderer.Length; rendererIndex++)
    {
      HashSet<int> instanceIDs = entityIDsPerRenderer[rendererIndex];
      if (instanceIDs.IsNullOrEmpty()) continue;

      // Merging in every instance that already has this material makes the event carry the
      // material's full set for the object, not only the newly added entities.
      if (keepExistingAssignmentsToSameMaterial)
      {
        HashSet<int> instanceIDsWithMaterial = ObjectPool.AcquireSet<int>();

        projectObject.SubObjectMaterials.GatherInstanceIDsWithMaterial(material, instanceIDsWithMaterial);
        // The converted ids are added into the caller's set, so the array passed in also changes.
        projectObject.ModelLinker.InstanceIdsToEntityIds(instanceIDsWithMaterial, instanceIDs);

        ObjectPool.Release(instanceIDsWithMaterial);
      }

      data.EntityIDsPerRenderer[rendererIndex] = new CompressedIntArray(instanceIDs.ToArray());
    }

    string materialGuid = material?.Guid ?? DefaultMaterialGuid;
    EventSourcingApi.SendEvent(materialGuid, data);
  }

  /// <summary>
  /// Handles an incoming event. The material id is the event's object id and the project object
  /// GUID is in the payload. Events with no ids at all are ignored.
  /// </summary>
  private void OnSetMaterial(IEvent<SetMaterialData> iEvent)
  {
    string materialGuid = iEvent.ObjectId;
    SetMaterialData data = iEvent.Data;
    if (!CompressedIntArray.HasAnyIDs(data.EntityIDsPerRenderer)) return;

    // Asks the library for the material with no callback, before the event is applied.
    MaterialLibrary.LoadModel(materialGuid, null);

    string projectObjectGuid = data.ObjectGuid;

    IProjectObject projectObject = ProjectObjectManager.FindWithGuid(projectObjectGuid);
    // An existing queue means a drain is already running or the object has not loaded, so the
    // event is only appended.
    if (ObjectGuidToPendingEvents.TryGetValue(projectObjectGuid, out Queue<IEvent<SetMaterialData>> pendingEvents))
    {
      pendingEvents.Enqueue(iEvent);
    }
    else
    {
      ObjectGuidToPendingEvents.Add(projectObjectGuid, pendingEvents = new Queue<IEvent<SetMaterialData>>());
      pendingEvents.Enqueue(iEvent);
      // If the object is not loaded yet, the queue waits for OnProjectObjectLoaded to start the
      // drain.
      if (projectObject != null) CoroutineRunner.StartCoroutine(ApplyPendingSetMaterialEvents(projectObject, pendingEvents));
    }
  }

  /// <summary>
  /// Applies queued events in arrival order, one at a time, waiting for each to finish. Events
  /// enqueued while it runs join the same queue and are drained by this loop. Listeners are
  /// notified once when the queue empties, and then the entry is removed.
  /// </summary>
  private IEnumerator ApplyPendingSetMaterialEvents(IProjectObject projectObject, Queue<IEvent<SetMaterialData>> pendingEvents)
  {
    while (pendingEvents.Count > 0)
    {
      IEvent<SetMaterialData> iEvent = pendingEvents.Dequeue();
      string materialGuid = iEvent.ObjectId;
      SetMaterialData data = iEvent.Data;
      CompressedIntArray[] entityIDsPerRenderer = data.EntityIDsPerRenderer;
      if (!entityIDsPerRenderer.IsNullOrEmpty())
      {
        yield return ApplySetMaterial(projectObject, materialGuid, entityIDsPerRenderer);
      }
    }
    OnMaterialChanged?.Invoke(projectObject);

    ObjectGuidToPendingEvents.Remove(projectObject.Data.GUID);
  }

  /// <summary>
  /// Chooses how to get the material before applying: the default guid applies renderer defaults;
  /// already-loaded data applies at once; a library item is loaded first; otherwise it polls every
  /// frame. Each branch yields until the synchronous overload reports completion.
  /// </summary>
  private IEnumerator ApplySetMaterial(IProjectObject projectObject, string materialGuid, CompressedIntArray[] entityIDsPerRenderer)
  {
    // Returns without yielding when no renderer has ids.
    if (!CompressedIntArray.HasAnyIDs(entityIDsPerRenderer)) yield break;

    // If applying an overwrite to the default material, no need for any extra stuff

    if (materialGuid == DefaultMaterialGuid)
    {
      using PooledReference<bool> isComplete = PooledReference<bool>.Acquire(false);
      // A null material makes each renderer use its own default material data.
      ApplySetMaterial(projectObject, null, entityIDsPerRenderer, isComplete);

      while (!isComplete.value)
      {
        yield return null;
      }
      yield break;
    }

    // If we've already loaded this material for another project object

    if (MaterialDatas.TryGetValue(materialGuid, out MaterialData materialData) && materialData.Material != null)
    {
      using PooledReference<bool> isComplete = PooledReference<bool>.Acquire(false);
      ApplySetMaterial(projectObject, materialData, entityIDsPerRenderer, isComplete);

      while (!isComplete.value)
      {
        yield return null;
      }
      yield break;
    }

    // If we've loaded this material before but it's not used anywhere

    if (MaterialLibrary.TryGetItem(materialGuid, out MaterialMetaData _))
    {
      using PooledReference<bool> isComplete = PooledReference<bool>.Acquire(false);

      // If loading yields no usable material, completion is set anyway so the drain moves on to
      // the next event.
      MaterialLibrary.LoadModel(materialGuid, material =>
      {
        if (material?.Material != null)
        {
          ApplySetMaterial(projectObject, MaterialDatas.GetOrCreateData(MaterialLibrary, material), entityIDsPerRenderer, isComplete);
        }
        else
        {
          isComplete.value = true;
        }
      });

      while (!isComplete.value)
      {
        yield return null;
      }
      yield break;
    }

    // Otherwise, wait until the material is available or is confirmed not to exist.

    while (true)
    {
      // Waits one frame per attempt.
      yield return null;

      // Need to retry this each iteration due to it coming from the library,
      // which can change the set of loaded materials after it finishes
      if (materialData == null)
      {
        // If the earlier lookup found data whose Material was null, materialData is already set,
        // so the lookup is skipped and the load below runs on the first frame.
        MaterialDatas.TryGetValue(materialGuid, out materialData);
      }

      if (materialData != null)
      {
        using PooledReference<bool> isComplete = PooledReference<bool>.Acquire(false);

        MaterialLibrary.LoadModel(materialData.MetaData.GUID, material =>
        {
          // The callback's argument is ignored. Reading materialData.Material creates the material
          // lazily from its metadata.
          if (materialData.Material != null)
          {
            ApplySetMaterial(projectObject, materialData, entityIDsPerRenderer, isComplete);
          }
          else
          {
            isComplete.value = true;
          }
        });

        while (!isComplete.value)
        {
          yield return null;
        }

        yield break;
      }
      else
      {
        // Gives up, dropping the event, only once all project objects have loaded and materials
        // are initialised, and the material still is not known.
        if (ProjectObjectController.AllProjectObjectsLoaded.Value && MaterialDatas.AreMaterialsInitialised)
        {
          yield break;
        }
      }
    }
  }

  /// <summary>
  /// Starts one sub-object material assignment per renderer with ids and sets isComplete when all
  /// have called back. Callbacks may run during SetSubObjectMaterial itself or later.
  /// </summary>
  private void ApplySetMaterial(IProjectObject projectObject, MaterialData material, CompressedIntArray[] entityIDsPerRenderer, Reference<bool> isComplete)
  {
    if (entityIDsPerRenderer.IsNullOrEmpty())
    {
      isComplete.value = true;
      return;
    }

    int startedAssignments = 0;
    int completedAssignments = 0;
    bool hasStartedAllAssignments = false;

    for (int rendererIndex = 0; rendererIndex < entityIDsPerRenderer.Length; rendererIndex++)
    {
      int[] entityIDs = entityIDsPerRenderer[rendererIndex]?.Values;
      if (entityIDs.IsNullOrEmpty()) continue;

      List<int> instanceIDs = new List<int>(entityIDs.Length);
      projectObject.ModelLinker.EntityIdsToInstanceIds(entityIDs, instanceIDs);

      // Removing the instances from every material's bookkeeping before adding them to the new one
      // keeps AssignedInstanceIds matching what the renderers show.
      foreach (MaterialData materialData in MaterialDatas.Values)
      {
        materialData.RemoveAssignedInstances(projectObject, instanceIDs, rendererIndex);
      }

      MaterialData materialToAssign = material ?? projectObject.SubObjectMaterials.GetRendererInfo(rendererIndex).DefaultMaterialData;
      materialToAssign.AddAssignedInstances(projectObject, instanceIDs, rendererIndex);

      SubObjectMaterials.MaterialAssignmentCommand command = new SubObjectMaterials.MaterialAssignmentCommand(
        rendererIndex, instanceIDs, materialToAssign, () =>
        {
          completedAssignments++;
          // The hasStartedAllAssignments check stops an immediate callback from finishing early.
          // With two renderers, the first callback sees completed 1 and started 1, but the loop
          // has not finished, so nothing is flagged yet.
          if (completedAssignments >= startedAssignments && hasStartedAllAssignments)
          {
            isComplete.value = true;
          }
        });
      // Incremented before the command is issued, so a callback that runs immediately already
      // counts its own assignment.
      startedAssignments++;
      projectObject.SubObjectMaterials.SetSubObjectMaterial(command);
    }

    hasStartedAllAssignments = true;

    if (startedAssignments > 0)
    {
      MaterialDatas.InvokeCollectionModified();
    }

    // Covers the case where every callback already ran inside the loop, and the case where no
    // assignment started.
    if (completedAssignments >= startedAssignments)
    {
      isComplete.value = true;
    }
  }

  /// <summary>
  /// When a material is deleted, sends a default-material event for each project object that still
  /// shows it, moving those entities back to renderer defaults.
  /// </summary>
  private void OnSendDelete(MaterialData material)
  {
    if (material == null) return;

    Dictionary<MaterialData, HashSet<int>[]> workingInstanceIDsPerRenderer = ObjectPool.AcquireDictionary<MaterialData, HashSet<int>[]>();

    foreach (KeyValuePair<IProjectObject, HashSet<int>[]> kvp in material.AssignedInstanceIds)
    {
      IProjectObject projectObject = kvp.Key;

      workingInstanceIDsPerRenderer.Clear();
      projectObject.SubObjectMaterials.GatherMaterialInstanceIDs(workingInstanceIDsPerRenderer, kvp.Value);

      // Only objects whose gathered instances still map to this material get an event.
      if (workingInstanceIDsPerRenderer.TryGetValue(material, out HashSet<int>[] instanceIDsPerRenderer))
      {
        int rendererCount = instanceIDsPerRenderer.Length;
        HashSet<int>[] entityIDsPerRenderer = new HashSet<int>[rendererCount];

        for (int rendererIndex = 0; rendererIndex < rendererCount; rendererIndex++)
        {
          HashSet<int> instanceIDs = instanceIDsPerRenderer[rendererIndex];
          if (instanceIDs.IsNullOrEmpty()) continue;

          HashSet<int> entityIDs = ObjectPool.AcquireSet<int>();
          projectObject.ModelLinker.InstanceIdsToEntityIds(instanceIDs, entityIDs);
          entityIDsPerRenderer[rendererIndex] = entityIDs;
        }

        // A null material is sent as DefaultMaterialGuid. Passing true merges in the instances
        // that already carry the default assignment.
        SetSingleMaterial(kvp.Key, entityIDsPerRenderer, null, true);
      }
    }

    ObjectPool.Release(workingInstanceIDsPerRenderer);
  }
}

/// <summary>
/// Shared base for material event payloads: one event type, a path segment for each kind of event,
/// and the Materials feature.
/// </summary>
public abstract class MaterialEventData : IEventData
{
  public const string Type = "material";

  public static class Paths
  {
    public const string Object = "object";
    public const string Set = "set";
    public const string New = "new";
    public const string Delete = "delete";
  }

  [JsonIgnore]
  public abstract string EventPath { get; }

  [JsonIgnore]
  public virtual Feature Feature => Features.Materials;

  [JsonIgnore]
  public virtual string EventType => Type;
}

/*--------------------------------------------------------------------------*/

public class SetMaterialData : MaterialEventData, IEventData
{
  /// <summary>
  /// Project object the event applies to. The material itself is identified by the event's object
  /// id.
  /// </summary>
  public string ObjectGuid;
  /// <summary>
  /// Entity ids per renderer index. A null entry means no change for that renderer.
  /// </summary>
  public CompressedIntArray[] EntityIDsPerRenderer;

  [JsonIgnore]
  public override string EventPath => Paths.Set;

  [JsonIgnore]
  string IEventData.EventBaseKey => IEventExtensions.Join(new[] { EventType, Paths.Object, EventPath });

  /// <summary>
  /// The key combines project, event type, material id, the object segment, the project object GUID
  /// and the set path, so each material and project object pair has its own key.
  /// </summary>
  string IEventData.BuildKey(string projectId, string objectId)
  {
    return IEventExtensions.Join(new[] { projectId, EventType, objectId, Paths.Object, ObjectGuid, EventPath });
  }

}

public class MaterialCreateData : MaterialEventData
{
  public string Name;
  public string InstanceGuid;
  public string SourceGuid;
  public VBColor32 Color;
  public bool Triplanar;
  public bool TriplanarWorldSpace;
  public bool DoubleSided;

  public override string EventPath => Paths.New;
}

public class MaterialDeleteData : MaterialEventData
{
  /// <summary>
  /// Stored as the payload of a material delete event.
  /// </summary>
  public bool Deleted;

  public override string EventPath => Paths.Delete;

  public MaterialDeleteData()
  {

  }

  public MaterialDeleteData(bool deleted)
  {
    Deleted = deleted;
  }
}

/*--------------------------------------------------------------------------*/

public class MaterialData : ICollectionViewItemData, IHasTags, ISelectable
{
  /// <summary>
  /// Texture property checked in Apply to tell a project object that a normal-mapped material was
  /// applied.
  /// </summary>
  public const string NormalMapPropertyName = "normalTexture";

  public readonly MaterialMetaData MetaData;
  public readonly string Guid;
  public readonly bool IsDefault;
  public readonly bool IsCopy;
  public bool IsTriplanar;
  public bool IsTriplanarWorldSpace;
  public bool IsDoubleSided;
  public readonly MaterialThumbnail Thumbnail;
  private Material _material;
  public Color Color = Color.white;

  /// <summary>
  /// Per project object, the instance ids assigned to this material, indexed by renderer. Objects
  /// whose sets all empty are removed, so IsAssigned means the material is in use on at least one
  /// object.
  /// </summary>
  public readonly Dictionary<IProjectObject, HashSet<int>[]> AssignedInstanceIds = new Dictionary<IProjectObject, HashSet<int>[]>();
  /// <summary>
  /// Material instances made for individual project objects, mapped to their owner.
  /// OnPropertiesChanged pushes changes into every one.
  /// </summary>
  public readonly Dictionary<Material, IProjectObject> Instances = new Dictionary<Material, IProjectObject>();

  /*--------------------------------------------------------------------------*/

  public int SortOverride { get; set; }
  public bool IsAssigned => AssignedInstanceIds.Count > 0;

  public string Name { get; set; }
  public string SelectableName => Name;
  public string SelectableType => "Material";
  public ISelectable Selectable => this;
  public Texture2D DefaultThumbnail { get; set; }
  public string[] SearchTags => MetaData.Tags?.ToArray();
  IThumbnail ICollectionViewItemData.Thumbnail => Thumbnail;

  /// <summary>
  /// Created on first access once the metadata material exists, and null until then. A default
  /// material uses the library's material directly; any other gets its own copy, renamed and set up
  /// by Apply.
  /// </summary>
  public Material Material
  {
    get
    {
      if (_material == null && MetaData.Material != null)
      {
        if (IsDefault)
        {
          _material = MetaData.Material;
        }
        else
        {
          _material = UnityEngine.Object.Instantiate(MetaData.Material);
          _material.name = Name;

          Apply(_material, null);
        }
      }

      return _material;
    }
  }

  /// <summary>
  /// A local double-sided flag always wins. Copies otherwise stay single-sided, and other materials
  /// follow the global two-sided BIM setting.
  /// </summary>
  public bool IsDoubleSidedLocalOrGlobal
  {
    get
    {
      if (IsDoubleSided) return true;
      if (IsCopy) return false;

      return Injector.Resolve<IGlobalMaterialSettingsController>().Settings.Value.useTwoSidedBimMaterials;
    }
  }

  /*--------------------------------------------------------------------------*/

  public MaterialData(IMaterialLibrary library, MaterialMetaData metaData, string guid, bool isDefault, bool isCopy)
  {
    MetaData = metaData;
    Name = metaData.Name;
    Guid = guid;
    IsDefault = isDefault;
    IsCopy = isCopy;
    // Triplanar starts from the metadata's tag, and the color starts from the metadata color.
    IsTriplanar = metaData.HasTag("triplanar");
    Color = metaData.Color.ToColor();

    if (MetaData.Material != null)
    {
      // A cull value of 0 means culling is off, which is read as double-sided.
      IsDoubleSided = MetaData.Material.GetInt(GLTFast.Materials.MaterialProperty.Cull) == 0;
    }

    Thumbnail = new MaterialThumbnail(library, MetaData);
  }

  public override string ToString()
  {
    return $"{Name} ({Guid})";
  }

  /// <summary>
  /// The copy gets the new guid and is marked as a copy, so it builds its own material instance and
  /// ignores the global double-sided setting. Edited values are carried over.
  /// </summary>
  public MaterialData Clone(string guid)
  {
    return new MaterialData((IMaterialLibrary)Thumbnail.Library, MetaData, guid, isDefault: false, isCopy: true)
    {
      Name           = Name,
      Color          = Color,
      IsTriplanar    = IsTriplanar,
      IsTriplanarWorldSpace = IsTriplanarWorldSpace,
      IsDoubleSided  = IsDoubleSided
    };
  }

  /// <summary>
  /// Pushes the current settings into the shared material and into every per-object instance.
  /// </summary>
  public void OnPropertiesChanged()
  {
    Apply(Material, null);

    foreach (var kvp in Instances)
    {
      Apply(kvp.Key, kvp.Value);
    }
  }

  /// <summary>
  /// Double-sidedness is written for every material, including defaults; defaults receive nothing
  /// else. With a project object, it checks for a normal map and refreshes that object's
  /// transparency. Without one, it writes this material's color, and the transparency result is not
  /// used.
  /// </summary>
  public void Apply(Material material, IProjectObject projectObject)
  {
    if (material == null) return;

    SetDoubleSided(material, IsDoubleSidedLocalOrGlobal);

    if (IsDefault) return;

    material.name = Name;
    material.SetKeyword("_TRIPLANAR", IsTriplanar);
    material.SetKeyword("_TRIPLANAR_WORLD_SPACE", IsTriplanarWorldSpace);
    if (projectObject != null)
    {
      if (material.HasTexture(NormalMapPropertyName) && material.GetTexture(NormalMapPropertyName) != null)
      {
        projectObject.SubObjectMaterials.OnNormalMappedMaterialApplied();
      }

      Injector.TryResolve<IModelVisibilityController>()?.RefreshProjectObjectTransparency(projectObject);
    }
    else
    {
      var _ = TransparentRenderer.SetColorAndCheckIsTransparent(material, Color, true);
    }

    Thumbnail.OnMaterialModified(material);
  }

  public void AddAssignedInstances(IProjectObject projectObject, IEnumerable<int> instanceIds, int rendererIndex)
  {
    if (!AssignedInstanceIds.TryGetValue(projectObject, out HashSet<int>[] instanceIdsPerRenderer))
    {
      // Created on first use with one slot per renderer of the object.
      instanceIdsPerRenderer = new HashSet<int>[projectObject.Renderers.Length];
      AssignedInstanceIds[projectObject] = instanceIdsPerRenderer;
    }

    HashSet<int> assignedInstanceIds;
    if (rendererIndex < instanceIdsPerRenderer.Length)
    {
      assignedInstanceIds = instanceIdsPerRenderer[rendererIndex] ?? (instanceIdsPerRenderer[rendererIndex] = new HashSet<int>());
    }
    else
    {
      // An index past the array gets a set that is not stored in AssignedInstanceIds.
      assignedInstanceIds = new HashSet<int>();
    }

    assignedInstanceIds.UnionWith(instanceIds);
  }

  public void RemoveAssignedInstances(IProjectObject projectObject, IEnumerable<int> instanceIds, int rendererIndex)
  {
    if (!AssignedInstanceIds.TryGetValue(projectObject, out HashSet<int>[] instanceIdsPerRenderer))
    {
      return;
    }

    if (rendererIndex >= instanceIdsPerRenderer.Length)
    {
      Debug.LogWarning($"Attempting to assign instances to renderer {rendererIndex}"
                       + $" but there are only {instanceIdsPerRenderer.Length} ID sets.");
      return;
    }

    // The loop below removes the whole object entry only when every renderer's set is null or
    // empty.
    HashSet<int> instanceIdsForRenderer = instanceIdsPerRenderer[rendererIndex];
    if (instanceIdsForRenderer.IsNullOrEmpty()) return;

    instanceIdsForRenderer.ExceptWith(instanceIds);

    foreach (HashSet<int> rendererInstanceIds in instanceIdsPerRenderer)
    {
      if (!rendererInstanceIds.IsNullOrEmpty()) return;
    }

    AssignedInstanceIds.Remove(projectObject);
  }

  /// <summary>
  /// Looks for the base color, then the diffuse factor, and falls back to white when the material
  /// has neither.
  /// </summary>
  public static Color GetColorGLTF(Material material)
  {
    if (!material.HasColor(GLTFast.Materials.MaterialProperty.BaseColor))
    {
      // This would be the diffuse color for older gltf versions
      return material.HasColor(GLTFast.Materials.MaterialProperty.DiffuseFactor)
        ? material.GetColor(GLTFast.Materials.MaterialProperty.DiffuseFactor)
        : Color.white;
    }

    return material.GetColor(GLTFast.Materials.MaterialProperty.BaseColor);
  }

  /// <summary>
  /// Writes to the same property that GetColorGLTF would read; a material with neither property is
  /// left unchanged.
  /// </summary>
  public static void SetColorGLTF(Material material, Color color)
  {
    if (material.HasColor(GLTFast.Materials.MaterialProperty.BaseColor))
    {
      material.SetColor(GLTFast.Materials.MaterialProperty.BaseColor, color);
    }
    else if (material.HasColor(GLTFast.Materials.MaterialProperty.DiffuseFactor))
    {
      material.SetColor(GLTFast.Materials.MaterialProperty.DiffuseFactor, color);
    }
  }

  public static void SetDoubleSided(Material material, bool isDoubleSided)
  {
    material.doubleSidedGI = isDoubleSided;
    // Unity cull values: 0 turns culling off, 2 culls back faces.
    material.SetInt(GLTFast.Materials.MaterialProperty.Cull, isDoubleSided ? 0 : 2);
  }

  /// <summary>
  /// Unions every non-empty set into a new set. Returns null for a null or empty array, and an
  /// empty set when every entry is empty.
  /// </summary>
  public static HashSet<int> Flatten(HashSet<int>[] sets)
  {
    if (sets.IsNullOrEmpty()) return null;

    HashSet<int> result = new HashSet<int>();
    foreach (HashSet<int> set in sets)
    {
      if (set.IsNullOrEmpty()) continue;
      result.UnionWith(set);
    }

    return result;
  }
}
