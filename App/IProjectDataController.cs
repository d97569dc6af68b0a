/*
 * Projects are looked up by guid among ProjectDatas. CreateNewProject returns a string, and the
 * change methods address a project either by its guid or by its data.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// All projects the user can see, kept in step with "project" events.
/// </summary>
public interface IProjectDataController
{
    List<ProjectData> ProjectDatas { get; }

    event Action<ProjectData> OnProjectCreated;
    event Action<ProjectData> OnProjectVersion;
    event Action<ProjectData, bool> OnProjectUpdated;
    event Action<ProjectData> OnProjectUsers;
    event Action<ProjectData> OnProjectRemoved;

    void Init();
    void Detach();
    bool IsProjectNameValidAndUnique(string projectName);
    ProjectData FindProjectWithGUID(string guid);
    string CreateNewProject(ProjectCreateData data);
    /// <summary>
    /// This is the only method here that takes a success callback, and that callback receives an
    /// IEvent.
    /// </summary>
    void UpdateProjectVersion(string projectDataGuid, int dataFormatVersion, Action<IEvent> onSuccess);
    void TransformProjectCamera(string projectDataGuid, VbTransform transform);
    void UpdateProject(ProjectUpdateData data);
    /// <summary>
    /// Takes a flag, so the same call covers both setting and clearing the removed state.
    /// </summary>
    void SetProjectRemoved(string guid, bool isRemoved);
    void SetProjectUsers(string projectDataGuid, ProjectUsersData users);
    void SetLastAccessTime(string projectDataGuid, string userId);
    void RemoveProjectData(ProjectData projectData);
}
