/*
 * Keeps a list of projects in step with a lazily resolved event-sourcing stream. Init must run
 * first: it registers a handler for each project payload type and replays stored "project" events
 * to fill ProjectDatas. The public setters only send events. The handlers find the project by the
 * event's object id, ignore unknown ids, update fields and, for most payload types, raise a
 * matching event. Detach unregisters the handlers, drops the resolved API and clears the list,
 * after which Init can start over with a freshly resolved API.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

public class ProjectDataController : IProjectDataController
{
    public readonly IEventSourcingApiResolver EventSourcingApiResolver;

    private IEventSourcingApi _eventSourcingApi;

    /// <summary>
    /// Resolved on first access and cached until Detach sets the field back to null.
    /// </summary>
    public IEventSourcingApi EventSourcingApi => _eventSourcingApi ?? (_eventSourcingApi = EventSourcingApiResolver.Resolve());

    public List<ProjectData> ProjectDatas { get; } = new List<ProjectData>();

    public event Action<ProjectData> OnProjectCreated;
    public event Action<ProjectData> OnProjectVersion;
    public event Action<ProjectData, bool> OnProjectUpdated;
    public event Action<ProjectData> OnProjectUsers;
    public event Action<ProjectData> OnProjectRemoved;

    public ProjectDataController(IEventSourcingApiResolver eventSourcingApiResolver)
    {
        EventSourcingApiResolver = eventSourcingApiResolver;
    }

    public void Init()
    {
        EventSourcingApi.Callbacks.Add<ProjectCreateData>(ProjectCreated);
        EventSourcingApi.Callbacks.Add<ProjectVersionData>(OnProjectVersioned);
        EventSourcingApi.Callbacks.Add<ProjectCameraTransformData>(OnProjectTransformed);
        EventSourcingApi.Callbacks.Add<ProjectUpdateData>(ProjectUpdated);
        EventSourcingApi.Callbacks.Add<ProjectUsersData>(ProjectUsers);
        EventSourcingApi.Callbacks.Add<ProjectRemovedData>(ProjectRemoved);
        EventSourcingApi.Callbacks.Add<ProjectAccessDateData>(LastAccessTime);

        EventSourcingApi.PlayCurrentForObjectType("project");
    }

    public void Detach()
    {
        // If the API was never resolved there are no handlers to remove, and checking the field
        // avoids resolving one just to detach.
        if (_eventSourcingApi != null)
        {
            _eventSourcingApi.Callbacks.Remove<ProjectCreateData>();
            _eventSourcingApi.Callbacks.Remove<ProjectVersionData>();
            _eventSourcingApi.Callbacks.Remove<ProjectCameraTransformData>();
            _eventSourcingApi.Callbacks.Remove<ProjectUpdateData>();
            _eventSourcingApi.Callbacks.Remove<ProjectUsersData>();
            _eventSourcingApi.Callbacks.Remove<ProjectRemovedData>();
            _eventSourcingApi.Callbacks.Remove<ProjectAccessDateData>();
            _eventSourcingApi = null;
        }

        ProjectDatas.Clear();
    }

    public bool IsProjectNameValidAndUnique(string projectName)
    {
        // Requires a non-empty name that no loaded project has exactly. The comparison is
        // case-sensitive, so with an existing "Site" the name "site" still passes.
        return !string.IsNullOrEmpty(projectName) && ProjectDatas.Find(projectData => projectData.name == projectName) == null;
    }

    public ProjectData FindProjectWithGUID(string guid)
    {
        return ProjectDatas.Find(project => project.guid == guid);
    }

    public string CreateNewProject(ProjectCreateData data)
    {
        // Any guid already in data is overwritten with a fresh one, which becomes the event's
        // object id and the returned value.
        data.guid = Guid.NewGuid().ToString();
        EventSourcingApi.SendEvent(data.guid, data);
        return data.guid;
    }

    private void ProjectCreated(IEvent<ProjectCreateData> iEvent)
    {
        // The project is looked up by the guid in the payload, not by the event's object id as in
        // the other handlers.
        var projectData = FindProjectWithGUID(iEvent.Data.guid);
        var firstProjectInitialization = projectData == null;

        if (projectData == null)
        {
            projectData = new ProjectData();
        }
        
        // A repeated create event refreshes an existing project in place; only a new project gets
        // the creator entry and is added to the list.
        projectData.CopyFrom(iEvent);

        if (firstProjectInitialization)
        {
            // A timestamp without an offset is taken as UTC.
            if (!DateTime.TryParse(projectData.createTimestamp, null, System.Globalization.DateTimeStyles.AssumeUniversal, out var createTimestamp))
            {
                // old projects may not have the createTimestamp field
                createTimestamp = DateTime.Now;
            }
            
            // The creator is keyed by CreateUserId exactly as stored, with the parsed creation
            // time as the first access.
            projectData.EmailToUser
                .Add(projectData.CreateUserId, new ProjectUser(projectData.CreateUserId)
                {
                    Permissions = UserAccessPermissions.Creator,
                    LastAccessDate = createTimestamp
                });

            ProjectDatas.Add(projectData);
        }

        // Raised for both new and repeated create events.
        OnProjectCreated?.Invoke(projectData);
    }

    public void UpdateProjectVersion(string projectDataGuid, int dataFormatVersion, Action<IEvent> onSuccess)
    {
        // default value
        if (dataFormatVersion < 0)
        {
            // Any negative version, for example -1, is sent as 2.
            dataFormatVersion = 2;
        }

        // The result of the name lookup is not checked, so an unknown version is sent with
        // whatever name TryGet leaves in the out value.
        LorsaniaVersions.BuildDataFormatVersionNames.TryGet(dataFormatVersion, out var dataFormatVersionName);

        var data = new ProjectVersionData
        {
            currentDataFormatVersion = dataFormatVersion,
            currentDataFormatVersionName = dataFormatVersionName
        };

        // onSuccess is handed to the event API; this class does not call it itself.
        EventSourcingApi.SendEvent(projectDataGuid, data, onSuccess);
    }

    private void OnProjectVersioned(IEvent<ProjectVersionData> iEvent)
    {
        var guid = iEvent.ObjectId;
        var projectData = FindProjectWithGUID(guid);
        if (projectData == null)
        {
            return;
        }

        var eventData = iEvent.Data;
        projectData.currentDataFormatVersion = eventData.currentDataFormatVersion;
        projectData.currentDataFormatVersionName = eventData.currentDataFormatVersionName;

        OnProjectVersion?.Invoke(projectData);
    }

    public void TransformProjectCamera(string projectDataGuid, VbTransform transform)
    {
        var data = new ProjectCameraTransformData()
        {
            Transform = transform
        };
        EventSourcingApi.SendEvent(projectDataGuid, data);
    }

    private void OnProjectTransformed(IEvent<ProjectCameraTransformData> iEvent)
    {
        var guid = iEvent.ObjectId;
        var projectData = FindProjectWithGUID(guid);

        if (projectData == null)
        {
            return;
        }

        var data = iEvent.Data;
        // Unlike the other handlers, this one raises no event.
        projectData.hasCameraTransform = true;
        projectData.transform = data.Transform;
    }

    public void UpdateProject(ProjectUpdateData data)
    {
        EventSourcingApi.SendEvent(data.guid, data);
    }

    private void ProjectUpdated(IEvent<ProjectUpdateData> iEvent)
    {
        var guid = iEvent.ObjectId;
        var projectData = FindProjectWithGUID(guid);

        if (projectData == null)
        {
            return;
        }

        var data = iEvent.Data;

        projectData.name = data.name;
        projectData.latitude = data.latitude;
        projectData.longitude = data.longitude;
        projectData.gridOffset = data.gridOffset;
        projectData.useCustomGisData = data.useCustomGisData;
        projectData.customGisData = data.customGisData;
        projectData.defaultBaseMap = data.defaultBaseMap;
        projectData.crsCode = data.crsCode;

        // The event's IsLocal flag is passed through along with the project.
        OnProjectUpdated?.Invoke(projectData, iEvent.IsLocal);
    }

    public void SetProjectRemoved(string guid, bool isRemoved)
    {
        var data = new ProjectRemovedData()
        {
            GUID = guid,
            IsRemoved = isRemoved
        };
        EventSourcingApi.SendEvent(guid, data);
    }

    private void ProjectRemoved(IEvent<ProjectRemovedData> iEvent)
    {
        var guid = iEvent.ObjectId;
        var projectData = FindProjectWithGUID(guid);

        if (projectData == null)
        {
            return;
        }

        var data = iEvent.Data;

        // Removal only sets a flag; the project stays in ProjectDatas.
        projectData.isRemoved = data.IsRemoved;

        OnProjectRemoved?.Invoke(projectData);
    }

    public void SetProjectUsers(string projectDataGuid, ProjectUsersData users)
    {
        EventSourcingApi.SendEvent(projectDataGuid, users);
    }

    private void ProjectUsers(IEvent<ProjectUsersData> iEvent)
    {
        var guid = iEvent.ObjectId;
        var projectData = FindProjectWithGUID(guid);

        if (projectData == null)
        {
            return;
        }

        var users = iEvent.Data;

        // Starts from every user already known; whoever is still in this set after the loop is not
        // listed in the event.
        var projectUserEmails = ObjectPool.AcquireSet<string>();
        projectUserEmails.UnionWith(projectData.EmailToUser.Keys);

        var userEmail = projectData.CreateUserId;
        projectUserEmails.Remove(userEmail);

        // The creator's entry is ensured and set to Creator first, using CreateUserId as stored,
        // without lowercasing.
        if (!projectData.EmailToUser.TryGetValue(userEmail, out var user))
        {
            projectData.EmailToUser.Add(userEmail, user = new ProjectUser(userEmail));
        }

        user.Permissions = UserAccessPermissions.Creator;

        for (int i = 0; i < users.userEmails.Count; i++)
        {
            // Listed emails are lowercased before lookup, so they match entries keyed in lower
            // case. If the creator appears in the list, their Creator permission is overwritten
            // here.
            userEmail = users.userEmails[i].ToLower();
            projectUserEmails.Remove(userEmail);

            if (!projectData.EmailToUser.TryGetValue(userEmail, out user))
            {
                projectData.EmailToUser.Add(userEmail, user = new ProjectUser(userEmail));
            }

            // accessPermissions is read by position alongside userEmails, and a missing or shorter
            // list gives Editor. For example, emails [A, d] with one permission give a the value
            // accessPermissions[0] and give d Editor.
            if (users.accessPermissions != null && i < users.accessPermissions.Count)
            {
                user.Permissions = users.accessPermissions[i];
            }
            else
            {
                user.Permissions = UserAccessPermissions.Editor;
            }
        }

        // Users no longer listed keep their entry, with its access date, but drop to None.
        foreach (var userId in projectUserEmails)
        {
            if (projectData.EmailToUser.TryGetValue(userId, out user))
            {
                user.Permissions = UserAccessPermissions.None;
            }
        }

        // The pooled set goes back to the pool before listeners run.
        ObjectPool.Release(projectUserEmails);

        OnProjectUsers?.Invoke(projectData);
    }

    public void SetLastAccessTime(string projectDataGuid, string userId)
    {
        var data = new ProjectAccessDateData()
        {
            userId = userId,
        };

        EventSourcingApi.SendEvent(projectDataGuid, data);
    }

    [SuppressMessage("ReSharper", "InconsistentNaming")]
    private void LastAccessTime(IEvent<ProjectAccessDateData> iEvent)
    {
        var guid = iEvent.ObjectId;
        var projectData = FindProjectWithGUID(guid);

        if (projectData == null)
        {
            return;
        }

        var data = iEvent.Data;
        // The event's own timestamp overwrites any timestamp in the payload before parsing.
        data.timestamp = iEvent.Timestamp;

        if (!DateTime.TryParse(data.timestamp, null, System.Globalization.DateTimeStyles.AssumeUniversal, out var lastAccessDate))
        {
            // An unparsable timestamp falls back to local DateTime.Now.
            lastAccessDate = DateTime.Now;
        }

        // An access by a user with no entry adds one: Creator if the id equals CreateUserId,
        // otherwise None. The id is not lowercased here.
        if (!projectData.EmailToUser.TryGetValue(data.userId, out var user))
        {
            user = new ProjectUser(data.userId)
            {
                Permissions = data.userId == projectData.CreateUserId
                    ? UserAccessPermissions.Creator
                    : UserAccessPermissions.None
            };
            projectData.EmailToUser.Add(data.userId, user);
        }

        // No event is raised for an access date change.
        user.LastAccessDate = lastAccessDate;
    }

    public void RemoveProjectData(ProjectData projectData)
    {
        // Removes the project from the local list only; no event is sent.
        ProjectDatas.Remove(projectData);
    }
}
