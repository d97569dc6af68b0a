/*
 * Lets the user turn the sub-selected parts of one project object into a new prefab. The
 * controller listens for sub-selection changes and offers a context action while the selection
 * qualifies. That action opens a tab view, creates a gizmo layer and a pivot transform, and seeds
 * the view with a suggested name. The view then calls back through IPrefabCreateViewEventReceiver
 * for name edits, pivot moves, thumbnails and toggles, and each callback rechecks whether creation
 * is allowed. CreatePrefab copies the view's state and closes the view, then runs a coroutine that
 * converts only the selected entities and creates a BIM object, a prefab resource definition, or
 * both.
 */
using Esri.HPFramework;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Lorsania;
using UnityEngine;
using UnityEngine.Events;
using WinDocky;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;

public class PrefabCreateController : IDisposable, IPrefabCreateViewEventReceiver
{
    #region Dependencies
    /// <summary>
    /// Width and height in pixels of the square screenshot that TakeThumbnail requests.
    /// </summary>
    public const int ThumbnailResolution = 256;

    public readonly ISelection Selection;
    public readonly ISubSelection SubSelection;
    public readonly ISelectionContextActions SelectionContextActions;
    public readonly IPrefabThumbnails Thumbnails;
    /// <summary>
    /// Invoked on each thumbnail request, so the camera is looked up at that moment rather than
    /// stored.
    /// </summary>
    public readonly ICamera.GetCameraDelegate CameraGetter;
    public readonly IPrefabDefinitionsCreateController PrefabDefinitionsController;
    public readonly IProjectObjectManager ProjectObjectManager;
    public readonly IProjectObjectDataController ProjectObjectDataController;
    public readonly ISvfModelDownloader ConvertedModelDownloader;
    public readonly ICoroutineRunner CoroutineRunner;
    public readonly ITransformGizmoController TransformGizmoController;
    public readonly ISelectionBounds SelectionBounds;
    #endregion Dependencies

    #region Constructors
    public PrefabCreateController(
        ISelection selection,
        ISubSelection subSelection,
        ISelectionContextActions selectionContextActions,
        IPrefabThumbnails thumbnails,
        ICamera.GetCameraDelegate cameraGetter,
        IPrefabDefinitionsCreateController prefabDefinitionsController,
        IProjectObjectManager projectObjectManager,
        IProjectObjectDataController projectObjectDataController,
        ISvfModelDownloader convertedModelDownloader,
        ICoroutineRunner coroutineRunner,
        ITransformGizmoController transformGizmoController,
        ISelectionBounds selectionBounds)
    {
        Selection = selection;
        SubSelection = subSelection;
        SelectionContextActions = selectionContextActions;
        Thumbnails = thumbnails;
        CameraGetter = cameraGetter;
        PrefabDefinitionsController = prefabDefinitionsController;
        ProjectObjectManager = projectObjectManager;
        ProjectObjectDataController = projectObjectDataController;
        ConvertedModelDownloader = convertedModelDownloader;
        CoroutineRunner = coroutineRunner;
        TransformGizmoController = transformGizmoController;
        SelectionBounds = selectionBounds;

        // Dispose removes this handler; until then SubSelection holds a delegate that references
        // this instance.
        SubSelection.OnSubSelectionChanged.OnDelayedEvent += OnSubSelectionChanged;
    }
    #endregion Constructors

    #region IDisposable Implementation
    /// <summary>
    /// Virtual, so overrides should call the base method to detach the sub-selection handler.
    /// </summary>
    public virtual void Dispose()
    {
        SubSelection.OnSubSelectionChanged.OnDelayedEvent -= OnSubSelectionChanged;
    }
    #endregion IDisposable Implementation

    #region Allow Create
    private void OnSubSelectionChanged(ObjectSubSelection subSelection)
    {
        CheckPrefabConditions();
    }

    /// <summary>
    /// Offers the action only while exactly one object is sub-selected, that object still exists,
    /// at least one instance ID is selected under it, and CanOpenWindow accepts it. Otherwise the
    /// open view is hidden and the action is withdrawn.
    /// </summary>
    private void CheckPrefabConditions()
    {
        if (SubSelection.Targets.Count == 1 && !SourceObject.IsNullOrDestroyed() && SubObjectIDs.Count > 0 && CanOpenWindow(SourceObject))
        {
            if (!_prefabCreateView.IsNullOrDestroyed(true))
            {
                // Keeps an open view's count in step with the new selection. It counts entity IDs,
                // which are collected into a set, so duplicates mapped from several instance IDs
                // count once.
                _prefabCreateView.ObjectCount = SubObjectEntityIds.Count;
            }

            // A new action is built on each passing check. Features.BIM.Enforce takes it by ref
            // and so can replace it before AddIfNew registers it.
            _createPrefabAction = new NamedAction("Create Prefab from Sub-Selection", OpenPrefabViewWithSelection);
            Features.BIM.Enforce(ref _createPrefabAction);
            SelectionContextActions.AddIfNew(_createPrefabAction);
        }
        else
        {
            CloseCreatePrefabView();
            SelectionContextActions.Remove(_createPrefabAction);
        }
    }

    /// <summary>
    /// Accepts an object only when its data is not trim BIM and it has a BIM properties handler.
    /// Callers must pass a non-null object, because its Data is read directly.
    /// </summary>
    public static bool CanOpenWindow(IProjectObject projectObject)
    {
        return projectObject.Data.IsTrimBim() == false && projectObject.BimPropertiesHandler != null;
    }
    #endregion Allow Create

    #region Open Prefab View
    /// <summary>
    /// Callback of the context action. It opens or reuses the tab view, adds a gizmo layer, puts
    /// the pivot on the source object's transform, and fills in the name and count before computing
    /// whether creation is allowed.
    /// </summary>
    public void OpenPrefabViewWithSelection()
    {
        if (SourceObject.IsNullOrDestroyed() || SubObjectIDs.Count == 0)
        {
            return;
        }

        // The name is computed before the view opens. It carries a random suffix, so it usually
        // passes the uniqueness check in IsValidName.
        var prefabName = GetValidName(SourceObject.Data.ModelFileName);

        OpenCreatePrefabView();

        // OnHide removes this layer and clears the field.
        _transformGizmoLayer = TransformGizmoController.CreateLayer();

        // The pivot GameObject is created once. After that it is only deactivated in OnHide and
        // reactivated here.
        if (_pivotTransform == null)
        {
            _pivotTransform = new GameObject("Create Prefab Pivot").transform;
        }
        else
        {
            _pivotTransform.gameObject.SetActive(true);
        }
        ResetPivot();

        _prefabCreateView.PrefabName = prefabName;
        _prefabCreateView.ObjectCount = SubObjectEntityIds.Count;
        // Clears any thumbnail from an earlier session, so a new one must be taken before a
        // resource prefab can be created.
        _prefabCreateView.DestroyThumbnail();

        UpdateCanCreatePrefab();
    }

    private void OpenCreatePrefabView()
    {
        // Finds or creates the tab content for PrefabCreateTabGUID. Making this controller the
        // event receiver routes the view's callbacks to the methods below.
        TabContentManager.Instance.GetOrCreateContentInstance(PrefabCreateTabGUID, out var prefabCreateView);
        _prefabCreateView = prefabCreateView.GetComponent<IPrefabCreateView>();
        _prefabCreateView.EventReceiver = this;
    }

    /// <summary>
    /// Returns early when no view is held, so CheckPrefabConditions and CreatePrefab can both call
    /// it safely in any order.
    /// </summary>
    private void CloseCreatePrefabView()
    {
        if (_prefabCreateView.IsNullOrDestroyed(true))
        {
            return;
        }
        _prefabCreateView.Hide();
        _prefabCreateView = null;
    }
    #endregion Open Prefab View

    #region Naming
    /// <summary>
    /// Refreshes the create state first. UpdateCanCreatePrefab reads the view's PrefabName, not
    /// this argument, and the result returned here reports on the argument only.
    /// </summary>
    public bool ValidateNameInput(string name)
    {
        UpdateCanCreatePrefab();

        return IsValidName(name);
    }

    /// <summary>
    /// A name is valid when it contains non-whitespace characters and no existing project object is
    /// found under it. Null or whitespace-only names fail without a lookup.
    /// </summary>
    private bool IsValidName(string name)
    {
        if (string.IsNullOrWhiteSpace(name))
        {
            return false;
        }

        // The ModelName is acquired and then disposed when the lookup ends.
        using (var modelName = ModelName.Acquire(name))
        {
            return ProjectObjectManager.TryFindProjectObject(modelName, out _) == false;
        }
    }

    /// <summary>
    /// Blank input becomes "Prefab"; other input is replaced by ModelName's
    /// ExtensionlessVersionless form. Then a hyphen and the first 8 characters of a new GUID are
    /// appended, for example "Prefab-1a2b3c4d". Those characters are hex digits, because the
    /// default GUID format starts with 8 of them.
    /// </summary>
    private string GetValidName(string name)
    {
        if (string.IsNullOrWhiteSpace(name))
        {
            name = "Prefab";
        }
        else
        {
            using (var modelName = ModelName.Acquire(name)) name = modelName.ExtensionlessVersionless;
        }
        name = $"{name}-{Guid.NewGuid().ToString().Substring(0, 8)}";

        return name;
    }

    #endregion Naming

    #region Pivot
    /// <summary>
    /// Removes the gizmo layer and deactivates the pivot but keeps the pivot object for the next
    /// OpenPrefabViewWithSelection.
    /// </summary>
    public void OnHide()
    {
        if (_transformGizmoLayer != null)
        {
            TransformGizmoController.RemoveLayer(_transformGizmoLayer);
            _transformGizmoLayer = null;
        }

        if (_pivotTransform != null)
        {
            _pivotTransform.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Copies the source object's position and rotation to the pivot. It needs a live source and an
    /// existing pivot, both of which OpenPrefabViewWithSelection sets up.
    /// </summary>
    public void ResetPivot()
    {
        var sourceTransform = SourceObject.transform;
        _pivotTransform.SetPositionAndRotation(sourceTransform.position, sourceTransform.rotation);
    }

    /// <summary>
    /// Moves only the position, keeping the rotation. When no bounds are available the pivot stays
    /// where it is.
    /// </summary>
    public void CenterPivot()
    {
        if (SelectionBounds.TryGetBounds(out var bounds))
        {
            _pivotTransform.position = bounds.center;
        }
    }
    #endregion Pivot

    #region Thumbnail
    public void TakeThumbnail()
    {
        try
        {
            // Copied into a new list because SubObjectIDs reads the live sub-selection, which can
            // change before the screenshot is made.
            List<int> subObjectIDs = new(SubObjectIDs);

            // Renders the source object limited to the sub-selected instances. The callback turns
            // the result into an RGBA32 texture, replaces the view's thumbnail and rechecks the
            // create state.
            CameraGetter().CreateScreenshot(ThumbnailResolution, ThumbnailResolution, SourceObject, subObjectIDs, (VbTransform transform, RenderTexture render) =>
            {
                var texture = render.ToTexture2D(TextureFormat.RGBA32, true);

                // Destroys the previous texture before the new one is assigned, so a replaced
                // thumbnail is not left behind.
                _prefabCreateView.DestroyThumbnail();
                _prefabCreateView.Thumbnail = texture;

                UpdateCanCreatePrefab();
            });
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }
    #endregion Thumbnail

    #region Event Receiver
    /// <summary>
    /// Both toggles only trigger a recheck; UpdateCanCreatePrefab reads their values back from the
    /// view.
    /// </summary>
    public void OnCreateBimChanged(bool isOn)
    {
        UpdateCanCreatePrefab();
    }

    public void OnCreateResourceChanged(bool isOn)
    {
        UpdateCanCreatePrefab();
    }

    /// <summary>
    /// Needs an open view and gizmo layer. The local function also adds the pivot to the gizmo or
    /// removes it, but only after the source, selection and name checks pass.
    /// </summary>
    private void UpdateCanCreatePrefab()
    {
        bool CanCreatePrefab()
        {
            if (SourceObject.IsNullOrDestroyed() || SubObjectIDs.Count == 0 || !IsValidName(_prefabCreateView.PrefabName))
            {
                return false;
            }

            // Creating a resource needs a pivot the user can move, plus a thumbnail. Creating BIM
            // only needs neither, so the pivot leaves the gizmo.
            if (_prefabCreateView.CreateResource)
            {
                _transformGizmoLayer.AddTarget(_pivotTransform);

                return _prefabCreateView.HasThumbnail;
            }
            else
            {
                _transformGizmoLayer.RemoveTarget(_pivotTransform);

                return true;
            }
        }

        _prefabCreateView.CanCreatePrefab = CanCreatePrefab();
    }
    #endregion Event Receiver

    #region Create Prefab
    /// <summary>
    /// Every value the coroutine needs is read from the view before the view is closed, because
    /// closing drops the reference to it.
    /// </summary>
    public void CreatePrefab()
    {
        var sourceObject = SourceObject;
        var subObjectIDs = SubObjectIDs;

        if (sourceObject.IsNullOrDestroyed() || subObjectIDs.Count == 0)
        {
            return;
        }

        // Reads the shared set that the property clears and refills on every read.
        var subObjectEntityIds = SubObjectEntityIds;
        var displayName = _prefabCreateView.PrefabName;
        Logger.IfEnabled?.LogFormat(displayName, $"Creating Prefab of {sourceObject.Data.ModelObjectName}:\n" +
            $"- Instance IDs: {subObjectIDs.DeepToString(", ")}\n" +
            $"- Entity IDs: {(subObjectEntityIds).DeepToString()}");

        // Ownership of the texture passes to the coroutine, which either saves it with the
        // resource or destroys it. Clearing the view's reference leaves the coroutine as the only
        // holder.
        var thumbnail = _prefabCreateView.Thumbnail;
        _prefabCreateView.Thumbnail = null;

        var createBim = _prefabCreateView.CreateBim;
        var createResource = _prefabCreateView.CreateResource;

        CoroutineRunner.StartCoroutine(CreatePrefabCoroutine(sourceObject, subObjectEntityIds, displayName, thumbnail, createBim, createResource));
        // The coroutine reads _pivotTransform later. This controller never destroys that object,
        // only deactivates it.
        CloseCreatePrefabView();
    }

    /// <summary>
    /// Copies the source data with its entity IDs narrowed to the selection and waits for a
    /// conversion limited to those entities. If the conversion succeeds, it creates the requested
    /// outputs. The notification is set to deactivate on both the success and the failure path.
    /// </summary>
    private IEnumerator CreatePrefabCoroutine(IProjectObject sourceObject, HashSet<int> subObjectEntityIds, string displayName, Texture2D thumbnail, bool createBim, bool createResource)
    {
        var data = new ProjectObjectData(sourceObject.Data)
        {
            EntityIds = new(subObjectEntityIds),
        };

        // A blank name falls back to the model file name without its extension. ".prefab" is then
        // appended unless already present, so "Pump-1a2b3c4d" becomes "Pump-1a2b3c4d.prefab".
        if (string.IsNullOrEmpty(displayName))
        {
            displayName = Path.GetFileNameWithoutExtension(data.ModelFileName);
        }
        if (!displayName.EndsWith(".prefab"))
        {
            displayName = displayName + ".prefab";
        }

        var notification = Notifications.Create($"Creating Prefab {displayName}", NotificationStatus.InProcess);
        var payload = new LoadPayload(data, notification);

        var conversionSettings = new SvfConversionRequest()
        {
            bucketPrefix = LorsaniaCloud.ConvertAPI.BucketPrefix,
            urn = payload.ProjectObjectData.ModelUrn,
            entityIds = data.EntityIds,
        };

        // Starts false and is read after Convert returns to decide success. The using statement
        // releases it when the coroutine ends.
        using var completion = PooledReference<bool>.Acquire(false);

        Logger.IfEnabled?.LogFormat(displayName, $"Converting Model");
        yield return ConvertedModelDownloader.Convert(payload, conversionSettings, completion);

        if (completion)
        {
            var createNotification = payload.Notification.AddSubNotification("Creating Prefab");
            Logger.IfEnabled?.LogFormat(data.ModelObjectName, $"Conversion Complete: Create BIM {createBim}, Create Resource {createResource}" +
                $"\n- Entity IDs: {data.EntityIds.DeepToString()}");

            if (createBim)
            {
                CreatePrefabBim(sourceObject, data, displayName, subObjectEntityIds);
            }

            if (createResource)
            {
                var sourceTransform = sourceObject.transform;
                var pivotTransform = _pivotTransform;
                // Pivot offset in the source's local space, including scale, plus the stored local
                // pivot offset. For example, a pivot 2 units above an unrotated, unscaled source
                // at the origin with a zero stored offset gives (0, 2, 0).
                var localPivotPosition = sourceTransform.InverseTransformPoint(pivotTransform.position) + data.LocalPivotPosition.ToVector3();
                // Pivot rotation relative to the source's rotation. For example, an unrotated
                // pivot on a source turned 90° about Y gives −90° about Y.
                var localPivotRotation = Quaternion.Inverse(sourceTransform.rotation) * pivotTransform.rotation;
                var scale = sourceTransform.localScale.ToVbVector3();

                CreatePrefabResource(data, localPivotPosition, localPivotRotation, scale, displayName, thumbnail);
            }
            else
            {
                // Without a resource the thumbnail has no owner, so it is destroyed here.
                Extensions.Destroy(thumbnail);
            }

            createNotification.Set("Created Prefab", NotificationStatus.Complete);
            Logger.IfEnabled?.LogFormat(displayName, "Created Prefab");
        }
        else
        {
            payload.Notification.AddSubNotification("Prefab Creation Failed", NotificationStatus.Failed);
        }

        payload.Notification.DeactivateAfterTime(false);
    }

    /// <summary>
    /// Creates a new project object from the narrowed data under the display name. A Custom pivot
    /// mode is changed to World before creation.
    /// </summary>
    private void CreatePrefabBim(IProjectObject sourceObject, ProjectObjectData data, string displayName, HashSet<int> subObjectEntityIds)
    {
        var pivotMode = data.PivotMode;
        if (pivotMode is PivotMode.Custom)
        {
            pivotMode = PivotMode.World;
        }

        var projectObjectData = new ProjectObjectCreateData(data.Transform, data.Scale, pivotMode, data)
        {
            ModelFileName = displayName,
        };

        ProjectObjectDataController.Create(projectObjectData, null, null);
    }

    private void CreatePrefabResource(ProjectObjectData data, Vector3 localPivotPosition, Quaternion localPivotRotation, VbVector3 scale, string displayName, Texture2D thumbnail)
    {
        // Changing the extension points the definition at the .glb form of the model file, so
        // "Plant.rvt" becomes "Plant.glb".
        var definition = PrefabDefinitionsController.Create(data.Transform, scale, data.PivotMode, localPivotPosition.ToVbVector3(), localPivotRotation.ToVbQuaternion(),
            Path.ChangeExtension(data.ModelFileName, ".glb"), data.ModelUrn, data.ModelBucketKey, data.ModelObjectName, data.HasAssetData, data.IsTerrainCutting,
            dataSourceName: null, resourceTaskAssignmentGuid: null, displayName, data.GUID,
            data.EntityIds, null, null);
        Logger.IfEnabled?.LogFormat(data.ModelObjectName, "Saving Thumbnail");
        // The thumbnail is stored under the new definition's GUID, which links the two.
        Thumbnails.SaveTexture(definition.GUID, thumbnail);
    }
    #endregion Create Prefab

    #region Private Properties
    private NamedAction _createPrefabAction;
    /// <summary>
    /// The sole sub-selection target; CheckPrefabConditions requires exactly one target before
    /// acting.
    /// </summary>
    private IProjectObject SourceObject => SubSelection.OneTarget;
    /// <summary>
    /// Instance IDs selected under the source, including nested ones. This is null when GetOrCreate
    /// returns null.
    /// </summary>
    private IReadOnlyList<int> SubObjectIDs => SubSelection.GetOrCreate(SourceObject)?.RecursivelySelectedInstanceIDReadOnlyList;
    private readonly HashSet<int> SubObjectEntityIdSet = new();
    /// <summary>
    /// Every read reuses one set: the getter clears and refills it, so a result kept from an
    /// earlier read changes on the next read. The set is empty when the source or its model linker
    /// is null.
    /// </summary>
    private HashSet<int> SubObjectEntityIds
    {
        get
        {
            SubObjectEntityIdSet.Clear();
            SourceObject?.ModelLinker?.InstanceIdsToEntityIds(SubObjectIDs, SubObjectEntityIdSet);
            
            return SubObjectEntityIdSet;
        }
    }
    private IPrefabCreateView _prefabCreateView;
    private TransformGizmoController.Layer _transformGizmoLayer;
    private Transform _pivotTransform;
    #endregion Private Properties

    #region Static Data
    public static readonly FormattedLogger Logger = FormattedLogger.NamedWithTwoParameters(nameof(PrefabCreateController), false);
    /// <summary>
    /// Identifies the tab content that OpenCreatePrefabView finds or creates.
    /// </summary>
    public const string PrefabCreateTabGUID = "c45752c6-200d-4575-88d1-34494b7ce33d";
    #endregion Static Data
}
