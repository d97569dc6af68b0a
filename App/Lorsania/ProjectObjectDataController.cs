/*
 * Keeps an in-memory map from GUID to ProjectObjectData that is built and updated only through
 * event-sourcing callbacks. The constructor registers one handler per event data type. It then
 * replays current events for the "automation", "project-file-object" and "object" types. Create
 * handlers turn event data into ProjectObjectData and store it. The other handlers look the object
 * up by the event's ObjectId, update one field and raise a matching C# event. The public Create
 * and Set methods only send events and never touch the maps, and Dispose unregisters each handler
 * type.
 */
#nullable enable
using System;
using System.Collections.Generic;
using Automation;

namespace Lorsania
{
    public class ProjectObjectDataController : IProjectObjectDataController, IDisposable
    {
        public delegate ProjectObjectData AutomationToProjectObjectDataDelegate(
            IEvent<AutomationObjectCreateData> iEvent);

        public delegate ProjectObjectData ProjectFileToProjectObjectDataDelegate(
            IEvent<ProjectFileObjectCreateData> iEvent);

        /// <summary>
        /// Converters for automation and project-file create events, supplied through the
        /// constructor because those events carry their own data types.
        /// </summary>
        public readonly AutomationToProjectObjectDataDelegate AutomationToProjectObjectData;
        public readonly ProjectFileToProjectObjectDataDelegate ProjectFileToProjectObjectData;
        public readonly IEventSourcingApi EventSourcingApi;

        public IDictionary<string, ProjectObjectData> ProjectObjects { get; } =
            new Dictionary<string, ProjectObjectData>();

        /// <summary>
        /// Objects taken out by a remove event are kept here. AddProjectObject takes them back out
        /// when a create arrives for the same GUID.
        /// </summary>
        public IDictionary<string, ProjectObjectData> RemovedProjectObjects { get; } =
            new Dictionary<string, ProjectObjectData>();

        /// <summary>
        /// Each event starts with an empty handler, so it can be invoked without a null check.
        /// </summary>
        public event Action<ProjectObjectData> OnProjectObjectCreated = _ => { };

        public event IProjectObjectDataController.ObjectTransformedDelegate OnProjectObjectTransformed =
            delegate { };

        public event Action<ProjectObjectData> OnProjectObjectRemoved = _ => { };
        public event Action<ProjectObjectData> OnProjectObjectTerrainCuttingSet = _ => { };
        public event Action<ProjectObjectData, bool> OnProjectObjectGeoLocationSet = delegate { };

        public ProjectObjectDataController(AutomationToProjectObjectDataDelegate automationToProjectObjectData,
            ProjectFileToProjectObjectDataDelegate projectFileToProjectObjectData, IEventSourcingApi eventSourcingApi)
        {
            AutomationToProjectObjectData = automationToProjectObjectData;
            ProjectFileToProjectObjectData = projectFileToProjectObjectData;
            this.EventSourcingApi = eventSourcingApi;
            this.EventSourcingApi.Callbacks.Add<ProjectObjectCreateData>(ProjectObjectCreated);
            this.EventSourcingApi.Callbacks.Add<ProjectObjectTransformData>(ProjectObjectTransformed);
            this.EventSourcingApi.Callbacks.Add<ProjectObjectRemoveData>(ProjectObjectRemoved);
            this.EventSourcingApi.Callbacks.Add<ProjectObjectTerrainCuttingData>(ProjectObjectTerrainCuttingSet);
            this.EventSourcingApi.Callbacks.Add<ProjectObjectGeoLocationData>(ProjectObjectGeoLocationSet);
            // Prefab Instances
            this.EventSourcingApi.Callbacks.Add<PrefabInstanceCreateData>(PrefabInstanceCreated);
            // Automation Objects
            this.EventSourcingApi.Callbacks.Add<AutomationObjectCreateData>(OnAutomationObjectCreate);
            // Project File Objects
            this.EventSourcingApi.Callbacks.Add<ProjectFileObjectCreateData>(OnProjectFileObjectCreate);
            // Replay comes after all registrations, so replayed events have handlers registered
            // for them.
            this.EventSourcingApi.PlayCurrentForObjectType("automation");
            this.EventSourcingApi.PlayCurrentForObjectType("project-file-object");
            this.EventSourcingApi.PlayCurrentForObjectType("object");
        }

        public void Dispose()
        {
            // Unregisters each type registered in the constructor; the maps keep their contents.
            this.EventSourcingApi.Callbacks.Remove<ProjectObjectCreateData>();
            this.EventSourcingApi.Callbacks.Remove<ProjectObjectTransformData>();
            this.EventSourcingApi.Callbacks.Remove<ProjectObjectRemoveData>();
            this.EventSourcingApi.Callbacks.Remove<ProjectObjectTerrainCuttingData>();
            this.EventSourcingApi.Callbacks.Remove<ProjectObjectGeoLocationData>();
            this.EventSourcingApi.Callbacks.Remove<PrefabInstanceCreateData>();
            this.EventSourcingApi.Callbacks.Remove<AutomationObjectCreateData>();
            this.EventSourcingApi.Callbacks.Remove<ProjectFileObjectCreateData>();
        }

        private void ProjectObjectCreated(IEvent<ProjectObjectCreateData> iEvent)
        {
            // The event's User and IsLocal flags are passed to the data factory together with the
            // payload.
            var projectObject = iEvent.Data.CreateProjectObjectData(iEvent.User, iEvent.IsLocal);
            AddProjectObject(projectObject);
        }

        private void PrefabInstanceCreated(IEvent<PrefabInstanceCreateData> iEvent)
        {
            var projectObject = iEvent.Data.CreateProjectObjectDataPrefab(iEvent.User, iEvent.IsLocal);
            AddProjectObject(projectObject);
        }

        public void AddProjectObject(ProjectObjectData data)
        {
            // Re-creating a removed GUID takes it out of RemovedProjectObjects. A duplicate GUID
            // overwrites the stored object and logs a warning because the count does not grow, but
            // the created event still fires.
            RemovedProjectObjects.Remove(data.GUID);
            int oldCount = ProjectObjects.Count;
            ProjectObjects[data.GUID] = data;
            if (oldCount == ProjectObjects.Count)
            {
                Log.Warning("ProjectObject already exists with GUID " + data.GUID);
            }

            OnProjectObjectCreated(data);
        }

        private void ProjectObjectTransformed(IEvent<ProjectObjectTransformData> iEvent)
        {
            // Events for ids not in ProjectObjects, including removed ones, are ignored without
            // logging.
            if (!TryGetData(iEvent, out var projectObjectData))
            {
                return;
            }

            var data = iEvent.Data;
            projectObjectData.Transform = data.Transform;
            // The second argument, data.ShouldIgnore(iEvent), is passed to listeners unchanged.
            OnProjectObjectTransformed(projectObjectData, data.ShouldIgnore(iEvent));
        }

        private void ProjectObjectRemoved(IEvent<ProjectObjectRemoveData> iEvent)
        {
            if (!TryGetData(iEvent, out var projectObjectData))
            {
                return;
            }

            string key = iEvent.ObjectId;
            var data = iEvent.Data;
            projectObjectData.Removed = data.Removed;
            // The removed event fires while the object is still in ProjectObjects. Only after that
            // is it moved to RemovedProjectObjects under the same key.
            OnProjectObjectRemoved(projectObjectData);
            ProjectObjects.Remove(key);
            RemovedProjectObjects[key] = projectObjectData;
        }

        private void ProjectObjectTerrainCuttingSet(IEvent<ProjectObjectTerrainCuttingData> iEvent)
        {
            if (!TryGetData(iEvent, out var projectObjectData))
            {
                return;
            }

            var data = iEvent.Data;
            projectObjectData.IsTerrainCutting = data.IsTerrainCutting;
            OnProjectObjectTerrainCuttingSet(projectObjectData);
        }

        private void ProjectObjectGeoLocationSet(IEvent<ProjectObjectGeoLocationData> iEvent)
        {
            if (!TryGetData(iEvent, out var projectObjectData))
            {
                return;
            }

            var data = iEvent.Data;
            projectObjectData.GeoLocation = data.GeoLocation;
            // Listeners also receive whether the event is local.
            OnProjectObjectGeoLocationSet(projectObjectData, iEvent.IsLocal);
        }

        private bool TryGetData(IEvent iEvent, out ProjectObjectData data)
        {
            string id = iEvent.ObjectId;
            // When the id is missing, data is null despite its non-null type, so callers use it
            // only when the result is true.
            return ProjectObjects.TryGetValue(id, out data!);
        }

        public void Create<T>(T data, Action onFailure, Action<IEvent> onSuccess) where T : ProjectObjectCreateData
        {
            // A fresh GUID is written into data before sending and also serves as the event's
            // object id.
            string guid = Guid.NewGuid().ToString();
            data.GUID = guid;
            EventSourcingApi.SendEvent(guid, data, onSuccess, onFailure);
        }

        public void SetTransform(
            VbTransform transform,
            ProjectObjectData? projectObjectData,
            Action<IEvent>? onSuccess,
            Action? onFailure)
        {
            // A null object makes this a no-op, and neither callback runs.
            if (projectObjectData == null)
            {
                return;
            }

            var data = new ProjectObjectTransformData(transform);
            // Only sends the event; the stored Transform changes when ProjectObjectTransformed
            // handles a transform event.
            EventSourcingApi.SendEvent(projectObjectData.GUID, data, onSuccess, onFailure);
        }

        public void SetRemoved(bool removed, ProjectObjectData? projectObjectData,
            IUndoRedoEventSourcedController? undoRedo)
        {
            if (projectObjectData == null)
            {
                return;
            }

            // The group is captured now rather than inside the callback, so the undo is registered
            // in the group that was current when this method was called. No failure callback is
            // passed.
            var currentUndoRedoGroup = IUndoRedoGroup.Current;
            var data = new ProjectObjectRemoveData(removed);
            EventSourcingApi.SendEvent(projectObjectData.GUID, data, iEvent =>
            {
                if (undoRedo != null)
                {
                    projectObjectData.RegisterDeletionUndo(undoRedo, iEvent, currentUndoRedoGroup);
                }
            });
        }

        public void SetTerrainCutting(
            bool set,
            ProjectObjectData? projectObjectData,
            Action<IEvent>? onSuccess,
            Action? onFailure)
        {
            if (projectObjectData == null)
            {
                return;
            }

            var data = new ProjectObjectTerrainCuttingData(set);
            EventSourcingApi.SendEvent(projectObjectData.GUID, data, onSuccess, onFailure);
        }

        public void SetGeoLocation(
            GeoLocatorData geoLocatorData,
            ProjectObjectData? projectObjectData,
            Action<IEvent>? onSuccess,
            Action? onFailure)
        {
            if (projectObjectData == null)
            {
                return;
            }

            // Target-typed new wraps geoLocatorData in the type the constructor expects.
            var data = new ProjectObjectGeoLocationData(new(geoLocatorData));
            EventSourcingApi.SendEvent(projectObjectData.GUID, data, onSuccess, onFailure);
        }

        public void SetPrefabObjectRelink(
            ProjectObjectDataPrefab? prefabData,
            ProjectObjectData relinkableData,
            Action<IEvent>? onSuccess,
            Action? onFailure)
        {
            // Skipped when there is no prefab or the target object is marked removed. The event is
            // sent on the prefab's GUID and names the relinked object as ParentId.
            if (prefabData == null || relinkableData.Removed)
            {
                return;
            }

            var data = new ProjectObjectPrefabRelinkData()
            {
                ParentId = relinkableData.GUID,
            };
            EventSourcingApi.SendEvent(prefabData.GUID, data, onSuccess, onFailure);
        }

        private void OnAutomationObjectCreate(IEvent<AutomationObjectCreateData> iEvent)
        {
            // The injected converter builds the data; storing it and raising created follow the
            // same path as other creates.
            AddProjectObject(AutomationToProjectObjectData(iEvent));
        }

        private void OnProjectFileObjectCreate(IEvent<ProjectFileObjectCreateData> iEvent)
        {
            AddProjectObject(ProjectFileToProjectObjectData(iEvent));
        }
    }
}
