/*
 * Drives the lifecycle of project objects: it queues their downloads through the loader, registers
 * finished ones with the manager, and raises events around loading, transformation, keyframing and
 * removal. Data changes arrive through protected handlers for transform, removal, terrain cutting
 * and geolocation, which look up the live object by its data and act on it. When the project's GIS
 * data is created, every stored project object that is not removed is loaded in one batch. That
 * batch's progress goes to a notification and, if one exists, the loading screen.
 * AllProjectObjectsLoaded turns true when the batch finishes or turns out empty. Initialize and
 * Dispose pair the subscription to project data changes.
 */
using System;
using System.Collections.Generic;
using VALVIDEX.Api.Forge.OSS;
using UnityEngine.Scripting;
using Zenject;

public class ProjectObjectController : IProjectObjectController, IInitializable, IDisposable
{
    public readonly ICoroutineRunner CoroutineHost;
    public readonly IProjectObjectDataController DataController;
    public readonly IGisLayerController GisLayerController;
    public readonly IProjectObjectLoader ProjectObjectLoader;
    public readonly IProjectObjectManager ProjectObjectManager;
    public readonly ISafeMode SafeMode;
    public readonly IProjectLoadingScreenView ProjectLoadingScreenView;

    /// <summary>
    /// Set to true when a batch from LoadProjectObjects completes or has nothing to load; this
    /// class never sets it back to false.
    /// </summary>
    public EventfulValue<bool> AllProjectObjectsLoaded { get; } = new EventfulValue<bool>();
    
    // called before loading
    public event Action<ProjectObjectData> OnProjectObjectLoading = a => { };

    // called when loading fails
    public event Action<ProjectObjectData> OnProjectObjectLoadingFailed = a => { };
    
    // called when removed before loading has completed
    public event Action<ProjectObjectData> OnProjectObjectLoadingRemoved = a => { };

    // Called after loading
    public event Action<IProjectObject> OnProjectObjectLoaded = a => { };

    // Called before transformation
    public event Action<IProjectObject> OnProjectObjectTransforming = a => { };

    /// <remarks>
    /// <see cref="TransformableUtils.Transformed(IHasTransform)"/> will be called first.
    /// Any post processing of <see cref="IProjectObject"/> after transformation should be done here.
    /// </remarks>
    public event Action<IProjectObject> OnProjectObjectTransformed = a => { };

    /// <summary>
    /// Trigger after keyframe is executed
    /// </summary>
    public event Action<IProjectObject> OnProjectObjectKeyframed = a => { };

    /// <summary>
    /// Trigger after <see cref="ProjectObjectData.IsRemoved"/> has been set to true.
    ///  Any post processing of <see cref="IProjectObject"/> after removal should be done here.
    /// </summary>
    public event Action<IProjectObject> OnProjectObjectRemoved = a => { };

    
    
    /// <summary>
    /// [Preserve] keeps Unity's code stripping from removing this constructor, which the dependency
    /// injector calls by reflection.
    /// </summary>
    [Preserve]
    public ProjectObjectController(
        ICoroutineRunner coroutineHost,
        IProjectObjectDataController dataController,
        IGisLayerController gisLayerController,
        IProjectObjectLoader projectObjectLoader,
        IProjectObjectManager projectObjectManager,
        ISafeMode safeMode,
        IProjectLoadingScreenView projectLoadingScreenView = null
        )
    {
        CoroutineHost = coroutineHost;
        DataController = dataController;
        GisLayerController = gisLayerController;
        ProjectObjectLoader = projectObjectLoader;
        ProjectObjectManager = projectObjectManager;
        SafeMode = safeMode;
        // The loading screen view is optional; LoadProjectObjects null-checks it before every use.
        ProjectLoadingScreenView = projectLoadingScreenView;
    }
    
    public virtual void Initialize()
    {
        GisLayerController.OnProjectDataChanged += OnCurrentProjectUpdated;
    }

    public virtual void Dispose()
    {
        GisLayerController.OnProjectDataChanged -= OnCurrentProjectUpdated;
    }

    /// <summary>
    /// Only local project changes matter; objects pivoted on the project are re-geolocated with the
    /// new grid offset, and the rest keep their placement.
    /// </summary>
    private void OnCurrentProjectUpdated(ProjectData projectData, bool isLocal)
    {
        if (!isLocal) return;
        
        var projectObjects = ProjectObjectManager.ProjectObjects;
        for (int i = 0; i < projectObjects.Count; i++)
        {
            var projectObject = projectObjects[i];
            if (projectObject.Data.PivotMode == PivotMode.Project)
            {
                projectObject.ReGeoLocate(projectData.gridOffset, isLocal);
            }
        }
    }

    #region Data

    public void LoadProjectObject(ProjectObjectData data)
    {
        // Non-project objects are ignored; otherwise the shared OnLoadComplete is used, so no
        // batch progress is tracked.
        if (data.IsNonProjectObject) return;

        LoadProjectObject(data, OnLoadComplete);
    }
    
    public void ReloadProjectObjectData(ProjectObjectData data)
    {
        // Tears down the live object, or raises OnProjectObjectLoadingRemoved and cancels a
        // pending load, before queuing a fresh load of the same data.
        OnProjectObjectRemovedInternal(data);
        LoadProjectObject(data);
    }

    public void RemoveProjectObjectData(ProjectObjectData data, IUndoRedoEventSourcedController undoRedo)
    {
        // Only flags the data as removed through the data controller, with undo/redo; the live
        // object is not touched here.
        DataController.SetRemoved(true, data, undoRedo);
    }
    
    protected void OnProjectObjectTransformedInternal(ProjectObjectData data, bool ignore)
    {
        // Skipped when the caller passes ignore, and silently when the object is not loaded.
        if (data.IsNonProjectObject || ignore) return;

        if (ProjectObjectManager.TryGetProjectObject(data, out var projectObject))
        {
            OnProjectObjectTransforming(projectObject);

            // Transformed runs between the two events, so listeners see the object before and
            // after it applies its new transform.
            projectObject.Transformed();
            
            OnProjectObjectTransformed(projectObject);
        }
    }
    
    protected void OnProjectObjectRemovedInternal(ProjectObjectData data)
    {
        if (data.IsNonProjectObject) return;

        if (ProjectObjectManager.TryGetProjectObject(data, out var projectObject))
        {
            // Listeners are raised while the object is still registered; it is then unregistered
            // and only last told it was removed.
            OnProjectObjectRemoved(projectObject);

            ProjectObjectManager.Remove(projectObject);
            
            projectObject.Removed();
        }
        else
        {
            // Not found in the manager means it is still loading or never loaded, so the
            // loading-removed event fires instead.
            OnProjectObjectLoadingRemoved(data);
        }
        
        // Cancelling is tried in both branches, whether or not a load is still pending.
        ProjectObjectLoader.TryCancelLoad(data);
    }
    
    protected void OnProjectObjectTerrainCuttingSet(ProjectObjectData data)
    {
        if (ProjectObjectManager.TryGetProjectObject(data, out var projectObject))
        {
            // Syncs terrain-cutting membership with the data's flag; objects not yet loaded are
            // skipped.
            projectObject.References.TerrainCutting.AddOrRemove(data.IsTerrainCutting, projectObject);
        }
    }
    
    protected void OnProjectObjectGeoLocationSet(ProjectObjectData data, bool isLocal)
    {
        // Geolocation changes that are not local are ignored.
        if (!isLocal) return;
        
        if (ProjectObjectManager.TryGetProjectObject(data, out var projectObject))
        {
            projectObject.ApplyGeoData(data.GeoLocation, isLocal);
        }
    }
    #endregion
    
    #region Gis
    
    protected void OnProjectGisDataCreated(ProjectGisData a)
    {
        // SafeMode.Value decides whether the batch really loads or only reports each object as
        // loading and then failed.
        LoadProjectObjects(DataController.ProjectObjects.Values, SafeMode.Value);
    }

    /// <summary>
    /// Callers : OnProjectGisDataCreated
    /// </summary>
    private void LoadProjectObjects(ICollection<ProjectObjectData> datas, bool safeModeLoad = false)
    {
        // One notification tracks the whole batch, and its text is mirrored to the loading screen
        // status when a screen is available.
        var notification = Notifications.Create("Loading BIMs");

        ProjectLoadingScreenData loadingScreen = null;
        if (ProjectLoadingScreenView != null && ProjectLoadingScreenView.TryGetData(out loadingScreen))
        {
            loadingScreen.Status.Value = notification.Text;
        }
        
        var startTime = DateTime.Now;
        notification.AddSubNotification("Started at " + startTime.ToShortTimeString());

        int loadedObjects = 0;
        int totalObjectCount = 0;
        if (datas != null)
        {
            foreach (var projectObjectData in datas)
            {
                if (projectObjectData.IsNonProjectObject ||
                    projectObjectData.Removed) continue;

                // In safe mode nothing is queued or counted, so totalObjectCount stays 0 and the
                // batch is closed at once below.
                if (safeModeLoad)
                {
                    OnProjectObjectLoading(projectObjectData);
                    OnProjectObjectLoadingFailed(projectObjectData);
                }
                else
                {
                    // The local OnLoadComplete is passed, so each completion also advances this
                    // batch's counters.
                    LoadProjectObject(projectObjectData, OnLoadComplete);
                    totalObjectCount++;
                }
            }
        }

        void UpdateLoadProgress()
        {
            // For example, 3 of 10 finished shows "Loading BIMs 3/10", and the same pair drives
            // the loading screen progress.
            notification.Text = $"Loading BIMs {loadedObjects}/{totalObjectCount}";

            if (ProjectLoadingScreenView != null && ProjectLoadingScreenView.TryGetData(out var data))
            {
                data.Status.Value = notification.Text;
                data.Progress.Value = ProjectLoadingScreenData.CalculateBimLoadingProgress(loadedObjects, totalObjectCount);
            }
        }

        void OnLoadComplete(IProjectObject projectObject, ProjectObjectData data, bool success)
        {
            // The shared completion runs first, so each object is registered or torn down before
            // it is counted.
            this.OnLoadComplete(projectObject, data, success);

            loadedObjects++;
            UpdateLoadProgress();

            // With a total of 10, completions 1 to 9 return here, and the 10th records end time
            // and duration, sets the flag and notifies the loading screen.
            if (loadedObjects < totalObjectCount) return;
            var endTime = DateTime.Now;
            notification.AddSubNotification("Finished at " + endTime.ToShortTimeString(), NotificationStatus.Complete);
            var duration = endTime - startTime;
            // The escaped colons are literal in the TimeSpan format, so 65 seconds prints
            // 00:01:05.
            notification.AddSubNotification($"Duration {duration:hh\\:mm\\:ss}", NotificationStatus.Complete);
            UpdateLoadProgress();
            notification.Status = NotificationStatus.Complete;
            notification.DeactivateAfterTime(false);
            AllProjectObjectsLoaded.SetValue(true);
            if (loadingScreen != null) loadingScreen.InvokeOnLoadingComplete();
        }

        // With nothing queued (no data, everything skipped, or safe mode) no completion will
        // arrive, so the batch is finished here directly.
        if (totalObjectCount == 0)
        {
            notification.CompleteLastSubNotification();
            notification.Set("No BIMs to Load", NotificationStatus.Complete);
            notification.DeactivateAfterTime(false);
            AllProjectObjectsLoaded.SetValue(true);
            
            if (loadingScreen != null) loadingScreen.InvokeOnLoadingComplete();
        }

        else UpdateLoadProgress();
    }
    
    public void LoadProjectObject(ProjectObjectData data, LoadCompleteDelegate loadCompleteDelegate)
    {
        // Events start as no-op lambdas, so they are raised without null checks.
        OnProjectObjectLoading(data);

        var rootNotification = Notifications.Create(data.ModelFileName);

        // Each load gets its own notification named after the model file; the loader calls
        // loadCompleteDelegate when it finishes.
        ProjectObjectLoader.QueueDownload(data, rootNotification, loadCompleteDelegate);
    }

    public void OnLoadComplete(IProjectObject projectObject, ProjectObjectData data, bool success)
    {
        if (success)
        {
            // A load can finish after its data was flagged removed; the object is then reported
            // removed and torn down rather than registered.
            if (data.Removed)
            {
                OnProjectObjectRemoved(projectObject);

                // The cast to UnityEngine.Object makes Unity's overloaded != also treat destroyed
                // objects as null.
                if ((UnityEngine.Object)projectObject != null)
                {
                    projectObject.Removed();
                }
            }
            else
            {
                // Registered before OnProjectObjectLoaded fires, so listeners can already find it
                // through the manager.
                ProjectObjectManager.Add(projectObject);
                OnProjectObjectLoaded(projectObject);
            }
        }
        else
        {
            OnProjectObjectLoadingFailed(data);

            if ((UnityEngine.Object)projectObject != null)
            {
                projectObject.Removed();
            }
        }
        
        // The loader is told the load ended whatever the outcome.
        ProjectObjectLoader.CompletedLoad(data);
    }

    #endregion
}
