/*
 * Mirrors resource project objects into resource assignment models and reports model-loading
 * progress. Initialize subscribes to create, transform and remove events from the project object
 * data controller and to GIS data creation; Dispose unsubscribes the same handlers. When GIS data
 * arrives, every non-removed resource object is loaded once the resource library is initialised,
 * and each later creation loads its model with a notification. Instantiate, move and remove
 * requests go through the data controller and register undo events in the undo group current at
 * call time.
 */
using System;
using UnityEngine;
using TELSANIA.Resources;
using Zenject;

namespace VALVIDEX.Placement
{
    public class ResourceProjectObjectController : IResourceProjectObjectController, IInitializable, IDisposable
    {
        public readonly IResourceModelLoader ModelLoader;
        public readonly IResourceAssignmentModels AssignmentModels;
        public readonly IResourceLibrary ResourceLibrary;
        public readonly IProjectObjectDataController ProjectObjectDataController;
        public readonly IUndoRedoEventSourcedController UndoRedo;
        public readonly IGisLayerController GisLayerController;

        /// <summary>
        /// Created lazily and reused; both the GIS handler and UpdateLoadingNotification create it
        /// if missing.
        /// </summary>
        private IRootNotification _loadingNotification;
        /// <summary>
        /// This counter rises when a load starts and _loadedCount rises when a model arrives;
        /// neither is reset, so progress accumulates across batches.
        /// </summary>
        private int _totalToLoad;
        private int _loadedCount;

        public ResourceProjectObjectController (IResourceModelLoader modelLoader, IResourceAssignmentModels assignmentModels, IResourceLibrary resourceLibrary, IProjectObjectDataController projectObjectDataController, IUndoRedoEventSourcedController undoRedo, IGisLayerController gisLayerController)
        {
            ModelLoader = modelLoader;
            AssignmentModels = assignmentModels;
            ResourceLibrary = resourceLibrary;
            ProjectObjectDataController = projectObjectDataController;
            UndoRedo = undoRedo;
            GisLayerController = gisLayerController;
        }

        /// <summary>
        /// Must run before project objects or GIS data are created, or those events are missed.
        /// </summary>
        public void Initialize()
        {
            ProjectObjectDataController.OnProjectObjectCreated += LoadResourceProjectObject;
            ProjectObjectDataController.OnProjectObjectTransformed += TransformResourceProjectObject;
            ProjectObjectDataController.OnProjectObjectRemoved += RemovResourceProjectObject;
            GisLayerController.OnProjectGisDataCreated += OnProjectGisDataCreated;
        }

        public void Dispose()
        {
            ProjectObjectDataController.OnProjectObjectCreated -= LoadResourceProjectObject;
            ProjectObjectDataController.OnProjectObjectTransformed -= TransformResourceProjectObject;
            ProjectObjectDataController.OnProjectObjectRemoved -= RemovResourceProjectObject;
            GisLayerController.OnProjectGisDataCreated -= OnProjectGisDataCreated;
        }
        
        /// <summary>
        /// Each GIS data creation schedules a full load of resource objects for when the resource
        /// library is initialised. The notification is created first so it exists while waiting.
        /// </summary>
        void OnProjectGisDataCreated(ProjectGisData _)
        {
            if (_loadingNotification == null)
            {
                _loadingNotification = Notifications.Create("", NotificationStatus.Running);
            }

            // once GIS has be initialized, lod finish loading main project
            ResourceLibrary.OnInitialized(LoadResourceProjectObjects);
        }

        /// <summary>
        /// Loads without per-model notifications, then refreshes the progress text once.
        /// </summary>
        void LoadResourceProjectObjects ()
        {
            // load all resource objects
            foreach (var projectObjectData in ProjectObjectDataController.ProjectObjects.Values)
            {
                if (!projectObjectData.Removed && projectObjectData.IsResource)
                {
                    LoadResourceModel(projectObjectData, false);
                }
            }

            UpdateLoadingNotification();
        }
        
        /// <summary>
        /// A newly created resource loads with its own notification and also updates the shared
        /// progress.
        /// </summary>
        void LoadResourceProjectObject(ProjectObjectData data)
        {
            if (data.IsResource)
            {
                LoadResourceModel(data, true);
                UpdateLoadingNotification();
            }
        }

        /// <summary>
        /// Nothing is counted or loaded until the resource library is initialised; earlier objects
        /// are covered by the full load scheduled on GIS data creation.
        /// </summary>
        void LoadResourceModel (ProjectObjectData data, bool withNotification)
        {
            if (!ResourceLibrary.IsInitialized)
                return;

            _totalToLoad++;

            string taskAssignmentGuid = data.ResourceTaskAssignmentGuid;

            VbTransform vbTransform = data.Transform;
            // The transform is recorded before any download starts, even when the resource GUID
            // later turns out empty.
            AssignmentModels.SetAssignmentTransform(taskAssignmentGuid, vbTransform);
            var modelData = new ResourceModelData(data);
            string guid = modelData.ResourceDataGUID;
            if (string.IsNullOrEmpty(guid))
                return;

            // resolve resource data and then load it
            ResourceLibrary.TryGetItem(guid, out modelData.ResourceData);
            // The callback attaches the loaded model to its assignment and advances the loaded
            // count.
            ModelLoader.DownloadAndLoad(modelData, model =>
                {
                    AssignmentModels.SetAssignmentModel(taskAssignmentGuid, model);
                    _loadedCount++;
                    UpdateLoadingNotification();
                },
                withNotification);
        }

        /// <summary>
        /// The bool argument is not used; only resource objects update their assignment transform.
        /// </summary>
        void TransformResourceProjectObject(ProjectObjectData data, bool ignore)
        {
            if (data.IsResource)
            {
                AssignmentModels.SetAssignmentTransform(data.ResourceTaskAssignmentGuid, data.Transform);
            }
        }

        void RemovResourceProjectObject(ProjectObjectData data)
        {
            if (data.IsResource)
            {
                AssignmentModels.RemoveAssignment(data.ResourceTaskAssignmentGuid);
            }
        }

        /// <summary>
        /// Creation goes through the data controller, and its callback registers a remove event, so
        /// undoing the creation removes the object.
        /// </summary>
        public void Instantiate(ProjectObjectData data)
        {
            // Forward data to data controller's event
            var createData = new ProjectObjectCreateData(
                data.Transform,
                VbVector3.One,
                PivotMode.None,
                data);

            // Captured now because the callback may run after the current undo group has changed.
            var undoRedoGroup = IUndoRedoGroup.Current;
            ProjectObjectDataController.Create(createData, null, (result) =>
            {
                var undoData = new ProjectObjectRemoveData(true);
                UndoRedo.RegisterEvent(result, undoData, undoRedoGroup);
            });
        }

        public void Instantiate(ProjectObjectDataPrefab data)
        {
            // Forward data to data controller's event
            var createData = new PrefabInstanceCreateData(data);

            var undoRedoGroup = IUndoRedoGroup.Current;
            ProjectObjectDataController.Create(createData, null, (result) =>
            {
                var undoData = new ProjectObjectRemoveData(true);
                UndoRedo.RegisterEvent(result, undoData, undoRedoGroup);
            });
        }

        /// <summary>
        /// Returns false when no resource object has this assignment GUID; otherwise only the
        /// position changes, and the old transform is kept for undo.
        /// </summary>
        public bool TryMoveExistingInstance(string resourceTaskAssignmentGuid, Vector3 worldPosition)
        {
            if (!TryGetProjectObjectData(resourceTaskAssignmentGuid, out var objectData))
                return false;

            var undoRedoGroup = IUndoRedoGroup.Current;
            VbTransform oldTransform = objectData.Transform;

            var newTransform = oldTransform;
            newTransform.Position = worldPosition.ToVbPosition();

            ProjectObjectDataController.SetTransform(newTransform, objectData, (result) =>
            {
                var undoData = new ProjectObjectTransformData(oldTransform);
                UndoRedo.RegisterEvent(result, undoData, undoRedoGroup);
            }, null);

            return true;
        }

        public void RemoveExistingInstance(string resourceTaskAssignmentGuid)
        {
            if (TryGetProjectObjectData(resourceTaskAssignmentGuid, out var objectData))
                ProjectObjectDataController.SetRemoved(true, objectData, UndoRedo);
        }

        /// <summary>
        /// A linear scan over all project objects, where the first resource with a matching
        /// assignment GUID wins.
        /// </summary>
        bool TryGetProjectObjectData(string resourceTaskAssignmentGuid, out ProjectObjectData data)
        {
            foreach (var objectData in ProjectObjectDataController.ProjectObjects.Values)
            {
                if (objectData.IsResource && objectData.ResourceTaskAssignmentGuid == resourceTaskAssignmentGuid)
                {
                    data = objectData;
                    return true;
                }
            }

            data = null;
            return false;
        }

        /// <summary>
        /// With 3 of 5 loaded, it shows "Loading Resources 3 / 5" and keeps the notification
        /// active. At 5 / 5, it is marked completed and handed to DeactivateAfterTime.
        /// </summary>
        void UpdateLoadingNotification()
        {
            if (_loadingNotification == null)
            {
                _loadingNotification = Notifications.Create("", NotificationStatus.Running);
            }

            _loadingNotification.Text = $"Loading Resources {_loadedCount} / {_totalToLoad}";
            if (_loadedCount >= _totalToLoad)
            {
                _loadingNotification.Status = NotificationStatus.Completed;
                _loadingNotification.DeactivateAfterTime(false);
                return;
            }

            _loadingNotification.Status = NotificationStatus.Running;
            _loadingNotification.CancelDeactivateAfterTime();
            _loadingNotification.IsActive = true;
        }

    }
}
