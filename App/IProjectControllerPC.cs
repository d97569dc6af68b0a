/*
 * Adds project creation, cloning, updating, user assignment, camera transform setting and loading
 * to the base project controller, with events for a loaded project and a failed clone.
 */
using System;
using UnityEngine;

public interface IProjectControllerPC : IProjectController
{
    event Action<ProjectData> OnCurrentProjectLoaded;
    /// <summary>
    /// CloneProject returns nothing, so this event is the only way this contract reports a failed
    /// clone.
    /// </summary>
    event Action OnCloneFailed;

    void CreateProject(ProjectCreateData data);
    void CloneProject(string newProjectName, ProjectData projectData);
    void UpdateCurrentProject(ProjectUpdateData data);
    void SetCurrentProjectUsers(ProjectUsersData users);
    void SetProjectCameraTransform(VbTransform vbTransform);
    void LoadProject(ProjectData projectData);
}
