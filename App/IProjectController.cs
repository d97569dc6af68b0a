using System;
using System.Threading.Tasks;

/// <summary>
/// The current project and the moves between the login, project menu and project scenes.
/// </summary>
public interface IProjectController
{
    ProjectData ProjectData { get; }
    string ProjectDataGuid { get; }
    bool IsLoadingScene { get; }

    event Action OnTenantsLoaded;
    event Action OnConnecting;
    event Action OnConnected;
    event Action<ProjectData, bool> OnCurrentProjectUpdated;
    event Action<ProjectData> OnCurrentProjectUsers;

    bool CheckNameIsNotUnique(string name);
    bool UserCanAccessProject(string user, ProjectData project);
    void LoadProjectMenu();
    Task ReturnToProjectLogin(bool clearAuthToken = false);
    Task ReturnToProjectMenu();
    Task ReloadCurrentScene();
}
