/*
 * Loads project model files into the scene and wraps each result in a ProjectObject, reporting
 * progress through root and sub notifications. QueueDownload picks a download route from the
 * object's data and records a cancellation source in _activeLoads until TryCancelLoad or
 * CompletedLoad removes and disposes it. QueueLoad hands a Load coroutine to the runner built in
 * Initialize, so Initialize has to run before QueueLoad or Dispose. Every route, including
 * unsupported and failed ones, ends in CompletedLoadingFunction. That method builds the
 * ProjectObject, stops at each cancellation check, applies the pivot mode and only shows the
 * renderers once payload.Complete has been called.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using VALVIDEX.Utility;
using GLTFast;
using Newtonsoft.Json;
using Unity.Collections;
using UnityEngine;
using Zenject;
using Object = UnityEngine.Object;

public class ProjectObjectLoader : IProjectObjectLoader, IInitializable, Zenject.IInitializable, IDisposable
{
    [Inject] public readonly IProjectController ProjectController;
    [Inject] public readonly IAssetReferences AssetReferences;
    [Inject] public readonly IDirectModelDownloader ModelDownloader;
    [Inject] public readonly IBim360ModelDownloader Bim360ModelDownloader;
    [Inject] public readonly IPrefabDefinitions PrefabDefinitions;
    [Inject] public readonly ICoroutineRunner Coroutines;
    /// <summary>
    /// Maps each object being downloaded to its cancellation source. QueueDownload adds entries,
    /// and TryCancelLoad or CompletedLoad removes them. A second QueueDownload for the same data
    /// overwrites the stored source.
    /// </summary>
    private readonly Dictionary<ProjectObjectData, CancellationTokenSource> _activeLoads = new Dictionary<ProjectObjectData, CancellationTokenSource>();

    public static readonly FormattedLogger Logger = FormattedLogger.NamedWithTwoParameters("ProjectObjectLoader");

    private IEnumeratorRunner LoadRunner { get; set; }

    private const string IgnoreUnsupportedMessage = "Ignoring Trim Bim (not supported on this platform)";

    public void Initialize()
    {
        // LoadRunner stays null until this runs, and both QueueLoad and Dispose use it.
        LoadRunner = new IEnumeratorRunner(1, Coroutines);
    }

    public void Dispose()
    {
        LoadRunner.Dispose();
    }

    public void QueueLoad(LoadPayload payload, string notificationSuffix)
    {
        Logger.IfEnabled?.LogFormat(payload.ProjectObjectData.ModelFileName, "QueueLoad");
        // Calling Load only creates the enumerator; none of its body runs until the runner steps
        // it.
        LoadRunner.Queue(Load(payload, notificationSuffix));
    }

    public void QueueDownload(ProjectObjectData projectObjectData, IRootNotification notification, LoadCompleteDelegate onComplete)
    {
        Logger.IfEnabled?.LogFormat(projectObjectData.ModelFileName, "Downloading");

        var cancellationTokenSource = new CancellationTokenSource();
        // The source is registered before dispatch, so TryCancelLoad can reach a download that is
        // still waiting in a downloader's queue.
        _activeLoads[projectObjectData] = cancellationTokenSource;

        var payload = new LoadPayload(projectObjectData, notification, onComplete, null, cancellationTokenSource.Token);
        
        // The checks run in this order and the first match wins, so a Trim Bim object with
        // download info still takes the Trim Bim route.
        if (projectObjectData.IsNonProjectObject)
        {
            // This branch only warns: nothing is queued and the payload is not completed here.
            Debug.LogWarning("ProjectObjectLoader shouldn't be handling resources since they're now handled by ResourceModelLoader. " + projectObjectData.ModelFileName);
        }
        else if (projectObjectData.DataSourceName == "Brimeto.Connect")
        {
            QueueDownloadBrimetoConnect(projectObjectData, payload);
        }
        else if (projectObjectData.IsTrimBim())
        {
            QueueDownloadTrimBim(projectObjectData, payload);
        }
        else if (projectObjectData.HasDownloadInfo)
        {
            Logger.IfEnabled?.LogFormat(projectObjectData.ModelFileName, "Downloading Directly");
            ModelDownloader.QueueDownload(payload);
        }
        else
        {
            Logger.IfEnabled?.LogFormat(projectObjectData.ModelFileName, "Converting Bim360 and Downloading");
            // Objects without direct download info fall through to the convert-and-download route.
            Bim360ModelDownloader.QueueConvertAndDownload(payload);
        }
    }

    public bool TryCancelLoad(ProjectObjectData projectObjectData)
    {
        Logger.IfEnabled?.LogFormat(projectObjectData.ModelFileName, "TryCancelLoad");
        // Returns false when nothing is registered for this data, for example after an earlier
        // cancel or CompletedLoad.
        if (!_activeLoads.Remove(projectObjectData, out var cancellationTokenSource))
        {
            return false;
        }
        
        // Cancel runs before Dispose so that anything observing the token sees the cancellation.
        cancellationTokenSource.Cancel();
        cancellationTokenSource.Dispose();
        return true;
    }

    public void CompletedLoad(ProjectObjectData data)
    {
        Logger.IfEnabled?.LogFormat(data.ModelFileName, "CompletedLoad");
        // An unknown key is ignored, so calling this after TryCancelLoad has no effect.
        if (!_activeLoads.Remove(data, out var cancellationTokenSource))
        {
            return;
        }
        
        cancellationTokenSource.Dispose();
    }

    /// <summary>
    /// The base version logs the object as unsupported and completes it with no model and success
    /// false. That yields a "Failed Import" object and a failed sub-notification; subclasses may
    /// override it.
    /// </summary>
    protected virtual void QueueDownloadBrimetoConnect(ProjectObjectData projectObjectData, LoadPayload payload)
    {
        Logger.IfEnabled?.LogFormat(projectObjectData.ModelFileName, IgnoreUnsupportedMessage);
        var subNotification = payload.Notification.AddSubNotification(IgnoreUnsupportedMessage, NotificationStatus.InProgress);
        // This runs straight on the coroutine runner rather than through LoadRunner's queue.
        Coroutines.StartCoroutine(CompletedLoadingFunction(null, false, payload, subNotification));
    }

    protected virtual void QueueDownloadTrimBim(ProjectObjectData projectObjectData, LoadPayload payload)
    {
        Logger.IfEnabled?.LogFormat(projectObjectData.ModelFileName, IgnoreUnsupportedMessage);
        var subNotification = payload.Notification.AddSubNotification(IgnoreUnsupportedMessage, NotificationStatus.InProgress);
        Coroutines.StartCoroutine(CompletedLoadingFunction(null, false, payload, subNotification));
    }

    private IEnumerator Load(LoadPayload payload, string notificationSuffix)
    {
        var projectObjectData = payload.ProjectObjectData;
        Logger.IfEnabled?.LogFormat(projectObjectData.ModelFileName, $"Loading {notificationSuffix}");
        // The suffix appears in both the log and the notification text, and the same text is set
        // to Success once the branch below finishes.
        var notification = payload.Notification.AddSubNotification($"Loading {notificationSuffix}", NotificationStatus.InProgress);
        
        if (projectObjectData.IsNonProjectObject)
        {
            Debug.LogWarning("ProjectObjectLoader shouldn't be handling resources since they're now handled by ResourceModelLoader. " + projectObjectData.ModelFileName);
            yield return CompletedLoadingFunction(null, false, payload, notification);
        }
        else if (projectObjectData.IsTrimBim())
        {
            yield return LoadTrimBim(payload, notification);
        }
        else
        {
            Logger.IfEnabled?.LogFormat(projectObjectData.ModelFileName, "Loading GLTFast");
            yield return LoadGltFast(payload);
        }

        Logger.IfEnabled?.LogFormat(projectObjectData.ModelFileName, $"Loading {notificationSuffix} Complete");
        notification.Set($"Loading {notificationSuffix}", NotificationStatus.Success);
    }

    protected virtual IEnumerator LoadTrimBim(LoadPayload payload, ISubNotification notification)
    {
        Logger.IfEnabled?.LogFormat(payload.ProjectObjectData.ModelFileName, IgnoreUnsupportedMessage);
        yield return CompletedLoadingFunction(null, false, payload, notification);
    }

    private IEnumerator LoadGltFast(LoadPayload payload)
    {
        var subNotification = payload.Notification.AddSubNotification("Loading Model", NotificationStatus.InProgress);
        var projectObjectData = payload.ProjectObjectData;
        // ModelMapping is cleared first, so a mapping from an earlier load is not reused when none
        // is read this time.
        projectObjectData.ModelMapping = null;
        if (projectObjectData.ShouldHaveMapping)
        {
            try
            {
                var mappingText = FileUtilities.ReadAllText(projectObjectData.MappingFilePath);
                projectObjectData.ModelMapping = JsonConvert.DeserializeObject<VBModelMapping>(mappingText);
            }
            catch (Exception e)
            {
                // A missing or malformed mapping file is only logged and loading continues;
                // RemoveGlbCentreOffset later reads ModelMapping.Offset and skips the offset
                // when it is absent.
                Debug.LogException(e);
            }
        }

        // The outer object is named after the model file, and glTF content goes under the
        // "LoadedModel" child. That child is GetChild(0) of the outer object, which the rotation
        // correction relies on.
        var model = new GameObject
        {
            name = projectObjectData.ModelFileName
        };
        var loadingModel = new GameObject
        {
            name = "LoadedModel",
            tag = "LoadedModel"
        };
        loadingModel.transform.SetParent(model.transform);
        var gltFastAssetComponent = loadingModel.AddComponent<VbGltfAsset>();
        // Renderers start hidden and stay so until CompletedLoadingFunction enables them at the
        // end of a successful path.
        gltFastAssetComponent.disableRenderers = true;

        var loadTask = gltFastAssetComponent.Load(projectObjectData.ModelFilePath, null, 
            VALVIDEX.Placement.SharedDeferAgent.Instance, null, null, payload.Cancellation);
        // The task is polled once per frame instead of being waited on, so the coroutine yields
        // control while the import runs. Reading Result after IsCompleted does not block.
        while (!loadTask.IsCompleted)
        {
            yield return null;
        }

        var success = loadTask.Result;

        // Automation objects skip the 180 degree turn; only other objects that loaded successfully
        // are rotated.
        if (success && projectObjectData is not Automation.AutomationObjectData)
        {
            Logger.IfEnabled?.LogFormat(projectObjectData.ModelFileName, "ApplyGltFastRotationCorrection");
            ApplyGltFastRotationCorrection(model.transform);
        }

        yield return CompletedLoadingFunction(model, success, payload, subNotification);
        // Expire runs after the completion coroutine ends, on success, failure and cancellation
        // alike, because a yield break inside the nested coroutine only ends that coroutine.
        payload.Expire();
    }

    private static void ApplyGltFastRotationCorrection(Transform transform)
    {
        // Child 0 is the "LoadedModel" object created in LoadGltFast, and it is turned 180 degrees
        // about its own Y axis.
        var t = transform.GetChild(0);//This Transform is not "mesh data". just child of route transform.
        t.Rotate(0.0f, 180.0f, 0.0f, Space.Self);
    }

    /// <summary>
    /// Creating the component through this factory lets subclasses attach a derived ProjectObject
    /// type.
    /// </summary>
    protected virtual ProjectObject AddProjectObjectComponent(GameObject gameObject)
    {
        return gameObject.AddComponent<ProjectObject>();
    }

    /// <summary>
    /// Receives a null gameObject on unsupported or failed routes, and success tells it whether the
    /// import worked.
    /// </summary>
    protected IEnumerator CompletedLoadingFunction(GameObject gameObject, bool success, LoadPayload payload, ISubNotification subNotification)
    {
        //Call garbage collector so model object memory can be released before we added new object.
        GC.Collect(0, GCCollectionMode.Forced, false);
        // Create the project object and add the renderers
        if (gameObject == null)
        {
            // A placeholder ensures a ProjectObject exists, so payload.Complete always receives a
            // component even on failure.
            gameObject = new GameObject("Failed Import");
        }

        var projectObject = AddProjectObjectComponent(gameObject);

        var rendererList = ObjectPool.AcquireList<Renderer>();
        gameObject.GetComponentsInChildren(true, rendererList);

        // A load that fails, or that succeeds with no renderers (for example an empty model),
        // completes with false and marks the sub-notification Failed.
        if (!success || rendererList.Count <= 0)
        {
            subNotification.Set("Failed to Load Model", NotificationStatus.Failed);
            payload.Complete(projectObject, false);
            yield break;
        }

        // Each cancellation check follows a step that yields frames, so a cancel made during that
        // step stops the rest of the setup.
        if (payload.CheckAndHandleCancellation(projectObject))
        {
            yield break;
        }

        foreach (var renderer in rendererList)
        {
            renderer.enabled = false;
        }

        yield return rendererList.SplitHugeMeshes();

        if (payload.CheckAndHandleCancellation(projectObject))
        {
            yield break;
        }

        yield return null;
        // Later steps use this array copy, because the pooled list goes back to the pool on the
        // next line.
        var renderers = rendererList.ToArray();
        ObjectPool.Release(rendererList);

        var projectObjectData = payload.ProjectObjectData;
        yield return projectObject.Initialize(projectObjectData, renderers);

        if (payload.CheckAndHandleCancellation(projectObject))
        {
            yield break;
        }

        //Call garbage collector so loading model can be released before we finish.
        GC.Collect(0, GCCollectionMode.Forced, false);
        subNotification.Set("Loaded Model", NotificationStatus.Success);

        // Prefabs take their pivot from the prefab definition and skip the property initialisation
        // that other objects get below.
        if (projectObjectData is ProjectObjectDataPrefab)
        {
            //Since this should be a Prefab, read the prefab meta data and apply the pivot into the prefab
            if (PrefabDefinitions.TryGetDefinition(((ProjectObjectDataPrefab)projectObjectData).DefinitionGUID, out var prefabDefinition))
            {
                // The definition's pivot is also written to the data, so the data reflects the
                // offset that was applied.
                projectObjectData.PivotOffset = prefabDefinition.PrefabData.PivotOffset;
                ApplyPivotOffset(renderers, projectObjectData.PivotOffset.ToVector3());
            }

            // This is a prefab. Skip loading these properties as the renderers have been flagged as prefabs instead
            GC.Collect(0, GCCollectionMode.Forced, false);
            payload.Complete(projectObject, true);
        
            foreach (var renderer in renderers)
            {
                renderer.enabled = true;
            }
            
            yield break;
        }

        // Trim Bim objects only geolocate in Bim360 mode, and Bounds mode does no centring for
        // them.
        if (projectObjectData.IsTrimBim())
        {
            if (projectObjectData.PivotMode == PivotMode.Bim360)
            {
                Geolocate(projectObjectData, projectObject);
            }

            yield return projectObject.InitializeProperties(payload);

            if (payload.CheckAndHandleCancellation(projectObject))
            {
                yield break;
            }
        }
        else
        {
            // Automation objects in Default pivot mode use the mapping file's offset, read in
            // LoadGltFast, in place of Geolocate or Centre.
            if (projectObjectData is Automation.AutomationObjectData && projectObjectData.PivotMode == PivotMode.Default)
            {
                RemoveGlbCentreOffset(projectObjectData, renderers);
                yield return projectObject.InitializeProperties(payload);
            }
            else
            {
                if (projectObjectData.PivotMode == PivotMode.Bim360)
                {
                    Geolocate(projectObjectData, projectObject);
                }
                else if (projectObjectData.PivotMode == PivotMode.Bounds)
                {
                    Centre(projectObjectData, gameObject, renderers);
                }

                yield return projectObject.InitializeProperties(payload);
            }

            if (payload.CheckAndHandleCancellation(projectObject))
            {
                yield break;
            }

            // IFC models get one more property pass, followed by its own cancellation check.
            if (projectObjectData.IsIfc())
            {
                yield return projectObject.InitIfcProperties(payload);

                if (payload.CheckAndHandleCancellation(projectObject))
                {
                    yield break;
                }
            }
        }

        //Call garbage collector so loading model can be released before we finish.
        GC.Collect(0, GCCollectionMode.Forced, false);
        // Complete is called before the renderers are enabled, so the model stays hidden until the
        // payload has its ProjectObject.
        payload.Complete(projectObject, true);

        foreach (var renderer in renderers)
        {
            renderer.enabled = true;
        }
    }

    private void Geolocate(ProjectObjectData projectObjectData, IProjectObject projectObject)
    {
        // Falls back to a zero grid offset when the controller has no project data.
        var gridOffset = ProjectController.ProjectData?.gridOffset ?? VbVector3d.Zero;
        projectObject.GeoLocate(gridOffset, projectObjectData.IsLocal);
    }

    /// <summary>
    /// The offset comes from the first available source: the cached local pivot, then the stored
    /// PivotOffset, then the renderer bounds. For example, bounds centred at (2, 0.5, 3) with min y
    /// 0 and the object at the origin give newPivot (2, 0, 3) and offset (-2, 0, -3), and both are
    /// cached on the data.
    /// </summary>
    private void Centre(ProjectObjectData data, GameObject gameObject, Renderer[] renderers)
    {
        Vector3 offset;
        // Once a pivot has been cached, later loads of the same data reuse it instead of measuring
        // bounds again.
        if (data.LocalPivotPosition != VbVector3.Zero)
        {
            var worldPivot = gameObject.transform.TransformPoint(data.LocalPivotPosition.ToVector3());
            offset = gameObject.transform.position - worldPivot;
        }
        else if (data.PivotOffset != VbVector3.Zero)
        {
            offset = data.PivotOffset.ToVector3();
        }
        else
        {
            // When no bounds can be found, nothing is moved and nothing is cached.
            if (!HierarchyUtils.TryGetBounds(renderers, out var bounds))
                return;
            
            var newPivot = new Vector3(bounds.center.x, bounds.min.y, bounds.center.z);
            offset = gameObject.transform.position - newPivot;

            data.PivotOffset = offset.ToVbVector3();
            data.LocalPivotPosition = gameObject.transform.InverseTransformPoint(newPivot).ToVbVector3();
        }

        ApplyPivotOffset(renderers, offset);
    }

    private void RemoveGlbCentreOffset(ProjectObjectData data, Renderer[] renderers)
    {
        if (data.ModelMapping == null)
        {
            return;
        }

        var mappingOffset = data.ModelMapping.Offset;
        // X is negated while Y and Z are kept. For example, a mapping offset of [1, 2, 3] gives
        // (-1, 2, 3), and LocalPivotPosition becomes (1, -2, -3).
        var offset = new Vector3(-(float)mappingOffset[0], (float)mappingOffset[1], (float)mappingOffset[2]);
        data.PivotOffset = offset.ToVbVector3();
        data.LocalPivotPosition = (-offset).ToVbVector3();

        ApplyPivotOffset(renderers, offset);
    }

    /// <summary>
    /// Moves one root transform in world space rather than each renderer, so the renderers keep
    /// their positions relative to each other.
    /// </summary>
    public static void ApplyPivotOffset(Renderer[] renderers, Vector3 offset)
    {
        var root = FindRootTransform(renderers);
        if (root != null)
        {
            root.Translate(offset, Space.World);
        }
    }

    public static void ApplyPivotRotation(Renderer[] renderers, Vector3 point, Quaternion rotation)
    {
        var root = FindRootTransform(renderers);
        if (root != null)
        {
            // RotateAround needs an angle and an axis, so the quaternion is converted to that form
            // first.
            rotation.ToAngleAxis(out var angle, out var axis);
            root.RotateAround(point, axis, angle);
        }
    }
    
    /// <summary>
    /// Returns the transform of the first renderer whose parent has no Renderer, ignoring any later
    /// ones. It returns null when the array is empty or no renderer qualifies.
    /// </summary>
    private static Transform FindRootTransform(Renderer[] renderers)
    {
        Transform root = null;
        for (int i = 0; i < renderers.Length; i++)
        {
            var t = renderers[i].transform;
            if (t.parent.GetComponent<Renderer>() == null)
            {
                root = t;
                break;
            }
        }

        return root;
    }
}
