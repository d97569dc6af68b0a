/*
 * Moves the app between the login, project menu and project scenes, and connects to the backend
 * for the selected tenant. Each scene transition first calls CheckIsLoadingScene, so only one
 * transition runs at a time. Reaching the project menu runs Startup, which loads tenant settings,
 * connects through SetCurrentTenant and then watches for tenant changes. Switching tenants or
 * leaving a project or menu scene calls Reset, which clears the tenant, the project data and the
 * current API state. Subclasses supply object-type loading, project scene reload and unload
 * logging.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;

public abstract class ProjectController : IProjectController, IDisposable
{
    public readonly IAuthTokens AuthTokens;
    public readonly IAdminMode AdminMode;
    public readonly IEventSourcingApiController EventSourcingApi;
    public readonly IProjectDataController ProjectDataController;
    public readonly ISceneManager SceneManager;
    public readonly ITenantSettings TenantSettings;

    public readonly IUserpilotAPI UserpilotAPI;

    public ProjectData ProjectData { get; protected set; }
    /// <summary>
    /// Null when no project is open.
    /// </summary>
    public string ProjectDataGuid => ProjectData?.guid;

    public bool IsLoadingScene { get; protected set; }
    /// <summary>
    /// Test-and-set guard: the first caller gets false and claims the flag, and any later caller
    /// gets true and must return until the flag is cleared.
    /// </summary>
    protected bool CheckIsLoadingScene()
    {
        if (IsLoadingScene) return true;
        IsLoadingScene = true;
        return false;
    }

    /// <summary>
    /// Tenant the backend is currently connected for; default means none, and SetCurrentTenant uses
    /// this to decide whether to Reset first.
    /// </summary>
    private LorsaniaTenant _currentTenant;

    /// <summary>
    /// Each event starts with an empty handler, so it can be raised without a null check.
    /// </summary>
    public event Action OnTenantsLoaded = () => { };
    public event Action OnConnecting = () => { };
    public event Action OnConnected = () => { };

    public event Action<ProjectData, bool> OnCurrentProjectUpdated = (_, _) => { };
    public event Action<ProjectData> OnCurrentProjectUsers = _ => { };

    public ProjectController(IAuthTokens authTokens, IAdminMode adminMode, IEventSourcingApiController eventSourcingApi, IProjectDataController projectDataController, ISceneManager sceneManager, ITenantSettings tenantSettings, IUserpilotAPI userpilotAPI)
    {
        AuthTokens = authTokens;
        AdminMode = adminMode;
        EventSourcingApi = eventSourcingApi;
        ProjectDataController = projectDataController;
        SceneManager = sceneManager;
        TenantSettings = tenantSettings;
        UserpilotAPI = userpilotAPI;

        // These handlers stay subscribed for the controller's lifetime; Dispose removes them.
        ProjectDataController.OnProjectUpdated += OnProjectUpdated;
        ProjectDataController.OnProjectUsers += OnProjectUsers;
    }

    public virtual void Dispose()
    {
        ProjectDataController.OnProjectUpdated -= OnProjectUpdated;
        ProjectDataController.OnProjectUsers -= OnProjectUsers;
    }

    /// <summary>
    /// True when any loaded project already has the name, ignoring case; for example, 'Plant'
    /// matches 'PLANT'.
    /// </summary>
    public bool CheckNameIsNotUnique(string name) => 
        ProjectDataController.ProjectDatas.FindIndex(projectData => projectData.name.Equals(name, StringComparison.OrdinalIgnoreCase)) > -1;

    /// <summary>
    /// Admin mode grants access to every project; otherwise the project's own Allows check decides.
    /// </summary>
    public bool UserCanAccessProject(string user, ProjectData project) => 
        AdminMode.Value || project.Allows(user);

    private void OnProjectUpdated(ProjectData projectData, bool isLocal)
    {
        // Reference equality means only events about the exact object held in ProjectData are
        // forwarded, not events about an equal copy.
        if (ReferenceEquals(projectData, ProjectData)) OnCurrentProjectUpdated(projectData, isLocal);
    }

    private void OnProjectUsers(ProjectData projectData)
    {
        if (ReferenceEquals(projectData, ProjectData)) OnCurrentProjectUsers(projectData);
    }

    private async Task Startup()
    {
        try
        {
            // Removing the handler first keeps repeated Startup calls from stacking subscriptions,
            // and tenant changes during TenantSettings.Startup do not start a second connect.
            TenantSettings.CurrentTenant.OnValueChanged -= OnCurrentTenantChanged;
            await TenantSettings.Startup();
            var tenant = TenantSettings.CurrentTenant.Value;
            // With no tenant chosen, listeners are only told that tenants are loaded; otherwise
            // the stored tenant is connected at once.
            if (tenant.Equals(default(LorsaniaTenant))) OnTenantsLoaded();
            else await SetCurrentTenant();

            TenantSettings.CurrentTenant.OnValueChanged += OnCurrentTenantChanged;
        }
        catch (Exception exception)
        {
            // The error is logged, shown as a connection failure and rethrown; the tenant handler
            // is not subscribed again on this path.
            UnityEngine.Debug.LogException(exception);
            var message = "Could not communicate with the servers";
            ConnectionError.TrySetFailure(message);
            throw new ApplicationException(message);
        }
    }

    private async void OnCurrentTenantChanged()
    {
        await SetCurrentTenant();
    }

    protected async Task SetCurrentTenant()
    {
        // Raised first, so listeners see tenants as loaded before any reset or connect.
        OnTenantsLoaded();

        // Only an already connected tenant needs a Reset; on the first connect _currentTenant is
        // still default.
        if (!_currentTenant.Equals(default(LorsaniaTenant))) await Reset();

        _currentTenant = TenantSettings.CurrentTenant.Value;

        if (_currentTenant.Equals(default(LorsaniaTenant)))
        {
            Log.Warning("Somehow the user has selected no tenant. This should not happen!");
            return;
        }

        OnConnecting();

        try
        {
            // The API is started before object types load, and OnConnected is raised only when
            // both succeed.
            await EventSourcingApi.AutoStartup();
            await LoadObjectTypes();
        }
        catch (Exception exception)
        {
            UnityEngine.Debug.LogException(exception);
            var message = "Could not establish a Server Connection";
            ConnectionError.TrySetFailure(message);
            throw new ApplicationException(message);
        }

        OnConnected();
    }

    protected virtual async Task Reset()
    {
        // Clearing the tenant means the next SetCurrentTenant sees no previous connection.
        _currentTenant = default;
        ProjectData = default;
        if (EventSourcingApi.CurrentApi is not null) await EventSourcingApi.CurrentApi.Reset();
    }

    public async void LoadProjectMenu()
    {
        if (CheckIsLoadingScene()) return;

        // The temporary scene is created before the login scene unloads and is removed once the
        // project menu is loaded.
        SceneManager.CreateScene("LoadProjectMenu");

        await SceneManager.UnloadScene(IScenes.LoginMenu);
        await SceneManager.LoadScene(IScenes.ProjectMenu);
        await SceneManager.UnloadScene("LoadProjectMenu");

        try
        {
            await Startup();
        }
        finally
        {
            // Releasing the guard in finally lets later transitions run even when Startup throws.
            IsLoadingScene = false;
        }
    }

    public async Task ReturnToProjectLogin(bool clearAuthToken = false)
    {
        if (CheckIsLoadingScene()) return;

        SceneManager.CreateScene("ReturnToProjectLogin");

        await UnloadCurrentScene();
        // Tokens are cleared after the current scene unloads and before the login scene loads.
        if (clearAuthToken) AuthTokens.ClearAllTokens();
        await SceneManager.LoadScene(IScenes.LoginMenu);
        await SceneManager.UnloadScene("ReturnToProjectLogin");

        IsLoadingScene = false;
    }

    public async Task ReturnToProjectMenu()
    {
        if (CheckIsLoadingScene()) return;

        SceneManager.CreateScene("ReturnToProjectMenu");

        await UnloadCurrentScene();
        await SceneManager.LoadScene(IScenes.ProjectMenu);
        await SceneManager.UnloadScene("ReturnToProjectMenu");

        try
        {
            await Startup();
        }
        finally
        {
            IsLoadingScene = false;
        }
    }

    /// <summary>
    /// Sends the current scene name to the matching transition; an unknown name is only logged.
    /// </summary>
    public async Task ReloadCurrentScene()
    {
        var sceneName = SceneManager.GetCurrentSceneName();
        if (sceneName == IScenes.ProjectScene)
        {
            await ReloadProjectScene();
        }
        else if (sceneName == IScenes.ProjectMenu)
        {
            await ReturnToProjectMenu();
        }
        else if (sceneName == IScenes.LoginMenu)
        {
            await ReturnToProjectLogin();
        }
        else
        {
            Log.Message("Scene not found: " + sceneName);
        }
    }

    private async Task UnloadCurrentScene()
    {
        var sceneName = SceneManager.GetCurrentSceneName();
        if (sceneName == IScenes.ProjectScene)
        {
            // Project objects are removed before the scene unloads; the ?. skips this when no
            // manager is registered.
            Injector.TryResolve<IProjectObjectManager>()?.RemoveAll();
            await SceneManager.UnloadScene(IScenes.ProjectScene);
            LogProjectUnload();
            // Reset runs after LogProjectUnload, so the logging can still read ProjectData before
            // Reset clears it.
            await Reset();
        }
        else if (sceneName == IScenes.ProjectMenu)
        {
            await SceneManager.UnloadScene(IScenes.ProjectMenu);
            await Reset();
        }
        else if (sceneName == IScenes.LoginMenu)
        {
            // Leaving the login menu needs no Reset because no tenant work is done there.
            await SceneManager.UnloadScene(IScenes.LoginMenu);
        }
        else
        {
            Log.Message("Scene not found: " + sceneName);
        }
    }

    protected void LogProjectEvent(string eventName, Dictionary<string, object> metadata)
    {
        // Writes the event name and the indented JSON metadata to the log, then sends the same
        // event to UserpilotAPI with the main access token.
        Log.Message(eventName + ": " + JsonConvert.SerializeObject(metadata, Formatting.Indented));
        UserpilotAPI.Track(AuthTokens.MainToken.GetAccessToken(), eventName, metadata);
    }

    protected abstract Task LoadObjectTypes();
    protected abstract Task ReloadProjectScene();
    protected abstract void LogProjectUnload();
}
