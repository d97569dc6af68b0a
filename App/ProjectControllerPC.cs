/*
 * Drives the PC project lifecycle on top of ProjectController's shared state: creating, updating,
 * cloning, loading and reloading projects. CreateProject records the guid it gets back, and the
 * OnProjectCreated handler subscribed in the constructor opens that project once the data
 * controller reports it. LoadProject swaps scenes behind a temporary placeholder scene, fetches
 * the project's events, loads the project scene and raises OnCurrentProjectLoaded. On any
 * exception it falls back to the project menu with an error popup. ReloadProjectScene tears the
 * project scene down behind the loading screen, refreshes the tenant and passes the same project,
 * found again by guid, to LoadProject.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using Zenject;

public class ProjectControllerPC : ProjectController, IProjectControllerPC
{
	/// <summary>
	/// Guid returned by the latest CreateProject; OnProjectCreated opens only the project with this
	/// guid and then clears it.
	/// </summary>
	private string _awaitingGuid;

	public event Action<ProjectData> OnCurrentProjectLoaded = _ => { };
	public event Action OnCloneFailed = () => { };
	public readonly ICurrentProjectUserPermissions CurrentProjectUserPermissions;
	public IAuthenticationApi MainToken => AuthTokens.MainToken;

	public ProjectControllerPC(
		IAuthTokens authTokens,
		IAdminMode adminMode,
		IEventSourcingApiController eventSourcingApi,
		IProjectDataController projectDataController,
		ISceneManager sceneManager,
		ITenantSettings tenantSettings,
		IUserpilotAPI userpilotAPI,
		ICurrentProjectUserPermissions currentProjectUserPermissions)
		: base(authTokens, adminMode, eventSourcingApi, projectDataController, sceneManager, tenantSettings, userpilotAPI)
	{
		CurrentProjectUserPermissions = currentProjectUserPermissions;
		ProjectDataController.OnProjectCreated += OnProjectCreated;
	}

	public override void Dispose()
	{
		base.Dispose();
		// Removes the handler subscribed in the constructor.
		ProjectDataController.OnProjectCreated -= OnProjectCreated;
	}

	public void CreateProject(ProjectCreateData data)
	{
		// The creator of a new project is given admin permissions on it before the project exists.
		CurrentProjectUserPermissions.Value = UserAccessPermissions.Admin;

		data.createUserId = MainToken.GetUserId();
		data.createTimestamp = DateTime.UtcNow.ToString("o");
		// New projects are stamped with data format version 2, and the same number indexes
		// BuildDataFormatVersionNames for its display name.
		data.currentDataFormatVersion = 2;
		data.currentDataFormatVersionName = LorsaniaVersions.BuildDataFormatVersionNames[data.currentDataFormatVersion];

		_awaitingGuid = ProjectDataController.CreateNewProject(data);
	}
	private void OnProjectCreated(ProjectData projectData)
	{
		if (projectData.guid == _awaitingGuid)
		{
			_awaitingGuid = null;
			LoadProject(projectData);
		}
	}

	public void UpdateCurrentProject(ProjectUpdateData data)
	{
		// Any guid in the caller's data is overwritten, so updates always go to the current
		// project.
		data.guid = ProjectDataGuid;
		ProjectDataController.UpdateProject(data);
	}

	public void SetCurrentProjectUsers(ProjectUsersData users)
	{
		ProjectDataController.SetProjectUsers(ProjectDataGuid, users);
	}

	public void SetProjectCameraTransform(VbTransform vbTransform)
	{
		ProjectDataController.TransformProjectCamera(ProjectDataGuid, vbTransform);
	}


	//Methods
	//------------------------------

	protected override async Task LoadObjectTypes()
	{
		var viewService = EventSourcingApi.CurrentApi.ViewService;
		// Both type sets load in parallel, and Init runs only after both have finished; a failure
		// in either is rethrown by the await.
		await Task.WhenAll
		(
			viewService.LoadObjectTypes(new[] { "project" }),
			viewService.LoadObjectTypesForTenant(1, new[] { "tooltip" })
		);
		ProjectDataController.Init();
	}

	protected override Task Reset()
	{
		ProjectDataController.Detach();
		return base.Reset();
	}

	public async void LoadProject(ProjectData projectData)
	{
		if (CheckIsLoadingScene())
			return;
		try
		{
			//Close Main Menu
			SceneManager.CreateScene("LoadProject");
			// The placeholder scene created just above stays loaded while the menu and any open
			// project scene are unloaded, and is unloaded only after the new project scene is in.
			await SceneManager.UnloadScene(IScenes.ProjectMenu);
			// A project loaded over an open one (from the offline testing panel) closes that one first, with its map and the
			// camera parented to it: made while the testing scene was active, they lie in that scene, not the project scene.
			Injector.TryResolve<IProjectObjectManager>()?.RemoveAll();
			if (GisExtensions.ArcGISMapComponent != null) UnityEngine.Object.Destroy(GisExtensions.ArcGISMapComponent.gameObject);
			await SceneManager.UnloadScene(IScenes.ProjectScene);
			// ProjectData is replaced only after the old project scene is gone, and must be set
			// before LogProjectLoad, which reads it through ProjectMetadata.
			ProjectData = projectData;

			LogProjectLoad();

			//Load Project Data
			await EventSourcingApi.CurrentApi.LoadProject(ProjectData.guid);

			//Load Project Scene
			await SceneManager.LoadScene(IScenes.ProjectScene);
			await SceneManager.UnloadScene("LoadProject");

			ProjectDataController.SetLastAccessTime(projectData.guid, MainToken.GetUserId());
			OnCurrentProjectLoaded(ProjectData);

			IsLoadingScene = false;
		}
		catch (Exception e)
		{
			// On failure the loading flag is cleared before returning to the menu, and the popup
			// shows the exception type plus its message when that message is not empty.
			Log.Exception(e);
			IProjectLoadingScreenView.Current?.Hide();

			IsLoadingScene = false;
			await ReturnToProjectMenu();
			await SceneManager.UnloadScene("LoadProject");

			var popup = IPopupFactory<IUserInputView>.Create();
			popup.Title = $"Error Loading Project - {projectData.name}";
			popup.AddLabel(e.GetType().Name);
			if (!string.IsNullOrEmpty(e.Message))
				popup.AddLabel(e.Message);
			popup.AddButton("OK", () => { });
		}
	}

	/// <summary>
	/// Metadata attached to load and unload events; it reads the current tenant and ProjectData, so
	/// a project must be set.
	/// </summary>
	private Dictionary<string, object> ProjectMetadata() => new Dictionary<string, object>
	{
		{ "tenant_id", TenantSettings.CurrentTenant.Value.tenantId},
		{ "tenant_name", TenantSettings.CurrentTenant.Value.tenantName},
		{ "project_guid", ProjectData.guid},
		{ "project_name", ProjectData.name},
	};
	private void LogProjectLoad() => LogProjectEvent("load_project", ProjectMetadata());
	protected override void LogProjectUnload() => LogProjectEvent("unload_project", ProjectMetadata());

	public async void CloneProject(string newProjectName, ProjectData projectData)
	{
		try
		{
			await EventSourcingApi.CurrentApi.ViewService.LoadProject(projectData.guid);

			var newProjectData = new ProjectCreateData();
			projectData.CopyTo(newProjectData);
			newProjectData.name = newProjectName;
			newProjectData.parentProjectGuid = projectData.guid;
			// Creator and timestamp are set after CopyTo, so they replace whatever CopyTo copied.
			newProjectData.createUserId = MainToken.GetUserId();
			newProjectData.createTimestamp = DateTime.UtcNow.ToString("o");

			// Unlike CreateProject, this guid is not stored in _awaitingGuid, so OnProjectCreated
			// does not open the clone.
			string newProjectDataGuid = ProjectDataController.CreateNewProject(newProjectData);

			if (projectData.hasCameraTransform)
				ProjectDataController.TransformProjectCamera(newProjectDataGuid, projectData.transform);

			// A false result and a thrown exception are both reported through OnCloneFailed.
			if (!await EventSourcingApi.CurrentApi.CloneProjectEventsAsync(projectData.guid, newProjectDataGuid))
				OnCloneFailed();
		}
		catch (Exception e)
		{
			Log.Exception(e);
			OnCloneFailed();
		}
	}

	protected override async Task ReloadProjectScene()
	{
		//Respawn Current Project
		{
			if (CheckIsLoadingScene())
				return;

			bool isLoadingScreenVisible = false;
			var loadingScreen = Injector.TryResolve<IProjectLoadingScreenView>();
			// With a loading screen, teardown waits until its show callback has set
			// isLoadingScreenVisible, polling every 10 ms; without one it goes ahead at once.
			if (loadingScreen is not null)
			{
				loadingScreen.Show(new ProjectLoadingScreenData(() => isLoadingScreenVisible = true, TenantSettings.CurrentTenant.Value.tenantName, ProjectData.name));
				if (loadingScreen.TryGetData(out var data))
				{
					data.Status.Value = "Reloading";
				}
				while (!isLoadingScreenVisible)
				{
					await Task.Delay(10);
				}
			}

			Injector.Resolve<IProjectObjectManager>().RemoveAll();
			SceneManager.CreateScene("ReloadProjectScene");
			await SceneManager.UnloadScene(IScenes.ProjectScene);
			// The guid is kept so that the project can be found again in ProjectDatas after
			// SetCurrentTenant.
			var projectDataGuid = ProjectData.guid;
			try
			{
				await SetCurrentTenant();
			}
			finally
			{
				// Cleared even if SetCurrentTenant throws, since LoadProject below begins with the
				// same CheckIsLoadingScene guard.
				IsLoadingScene = false;
			}
			var reloadedProjectData = ProjectDataController.ProjectDatas.Find(x => x.guid == projectDataGuid);
			if (reloadedProjectData == null)
			{
				IProjectLoadingScreenView.Current?.Hide();
				await ReturnToProjectMenu();
				await SceneManager.UnloadScene("ReloadProjectScene");
				return;
			}
			// LoadProject is not awaited. It creates its own placeholder scene before its first
			// await, so this placeholder can be unloaded right away.
			LoadProject(reloadedProjectData);
			await SceneManager.UnloadScene("ReloadProjectScene");
		}
	}
}
