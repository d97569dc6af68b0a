/*
 * Drives the PC project menu by listening to the menu view, the project data controller and the
 * project controller. It keeps a filtered, sorted list of project rows in the view along with the
 * selected project, its user panel, its map location and the button states. Connection events gate
 * all list work through _initialized. RefreshProjectsList rebuilds the rows from
 * ProjectDataController.ProjectDatas whenever data, filters or sorting change, then restores the
 * remembered selection through DelayCall. Selection feeds UpdateUserView, which sets
 * CurrentProjectUserPermissions; the buttons and user rows then read it. Archive, delete, clone
 * and upgrade flows run through popups and callbacks that come back into the refresh, selection or
 * loading code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Deets;
using Lorsania.Unity;
using UnityEngine;
using Zenject;
using Lorsania.Builder;

/// <summary>
/// Registered with KeyInputManager as a key handler in the constructor and removed in Dispose.
/// Dispose has to unsubscribe every event the constructor subscribes, because each handler
/// references this instance.
/// </summary>
public class ProjectMenuControllerPC : IKeyInputHandler, IDisposable
{
    /// <summary>
    /// Opened in the system browser when the logo is clicked.
    /// </summary>
    private const string Link = "https://www.maker.example/";

    public readonly ITenantSettings TenantSettings;
    public readonly IMainToken MainToken;
    public readonly IAdminMode AdminMode;
    public readonly IEventSourcingApiResolver EventSourcingApiResolver;
    public readonly IProjectUsersView ProjectUsersView;
    public readonly IProjectControllerPC ProjectController;
    public readonly IProjectDataController ProjectDataController;
    public readonly IProjectMenuView ProjectMenuView;
    public readonly IProjectMenuLoadingPanel LoadingPanel;
    public readonly IProjectLoadingScreenView ProjectLoadingScreenView;
    public readonly IProjectLocationMapController LocationMapController;
    public readonly IProjectLocationMapPC LocationMap;
    public readonly IProjectUsersUtilities ProjectUsersUtilities;
    public readonly ICurrentProjectUserPermissions CurrentProjectUserPermissions;
    public readonly INamedResources NamedResources;
    public readonly IAddProjectUserField AddUserField;
    public readonly IFolderLocationPopup FolderLocationPopup;
    public readonly IKeyInputManager KeyInputManager;
    public readonly ISafeMode SafeMode;
    public readonly ICRSLookupController CRSLookupController;
    /// <summary>
    /// Persisted local preference holding the guid of the last selected project. SetSelectedProject
    /// writes it, and the deferred step of RefreshProjectsList reads it to restore the selection
    /// after each rebuild. Being static, it is one key for every instance.
    /// </summary>
    public readonly static LocalPrefs.String SelectedProjectGuid = (LocalPrefs.String)"ProjectMenuControllerPC.SelectedProjectGuid";

    /// <summary>
    /// Projects currently shown as rows, in display order. Rebuilt by RefreshProjectsList and used
    /// for select-all, for restoring the selection and for the last-accessed fallback.
    /// </summary>
    public List<ProjectData> ListedProjectData { get; }

    /// <summary>
    /// Static, so these three collections are shared by every instance of the controller.
    /// AllProjectItems maps each listed project to its row data. Indexing it with a project that is
    /// not in the current list throws KeyNotFoundException, so selection and archive code only use
    /// listed projects.
    /// </summary>
    private readonly static Dictionary<ProjectData, ProjectMenuProjectItemData> AllProjectItems = new Dictionary<ProjectData, ProjectMenuProjectItemData>();
    /// <summary>
    /// Rows in the user panel, keyed by exact email. TryAdd stops a second row for the same email,
    /// and ClearUserView empties this alongside the view.
    /// </summary>
    private readonly static Dictionary<string, ProjectUserItemData> UserEmails = new Dictionary<string, ProjectUserItemData>();
    /// <summary>
    /// Removed projects ticked in the trash view for restore or permanent delete. Cleared on every
    /// list rebuild.
    /// </summary>
    private readonly static List<ProjectData> ArchiveSelectedData = new List<ProjectData>();

    /// <summary>
    /// Sort key for the list. It is null until a sort toggle or OnConnected sets it;
    /// RefreshProjectsList returns early before OnConnected sets _initialized, so it is never used
    /// while null.
    /// </summary>
    private Func<ProjectData, string> _orderByFunc;
    /// <summary>
    /// Set only by the A-Z toggle. The last-accessed sort reuses whatever direction this last held.
    /// </summary>
    private bool _filterAscending;
    private bool _showRemovedProjects;
    /// <summary>
    /// False between OnTenantsLoaded and OnConnected; while false, RefreshProjectsList does
    /// nothing.
    /// </summary>
    private bool _initialized;
    /// <summary>
    /// Set when a project is created from this menu. While true, the one-argument RefreshProjects
    /// overload returns without refreshing.
    /// </summary>
    private bool _createdProject;

    private WordFilter _textFilter;

    private ProjectData _selectedProjectData;

    private string _userID;
    private string _creatorEmail;

    /// <summary>
    /// Clone in progress. The guid is the source project's guid and is matched against
    /// parentProjectGuid of new projects to find and select the clone; the flag also disables the
    /// clone button.
    /// </summary>
    private bool _cloningProject;
    private string _cloningProjectGuid;

    /// <summary>
    /// Captured once at construction, unlike _userID, which OnTenantsLoaded refreshes. Used to
    /// withhold edit actions from the current user's own row.
    /// </summary>
    private readonly string CurrentUserEmail;

    /// <summary>
    /// Coordinates chosen in the create panel, used as the position for CRS lookups and offset
    /// requests.
    /// </summary>
    private double _currentLatitude;
    private double _currentLongitude;

    /// <summary>
    /// Last CRS result. Its Code is queried again whenever the location changes while IsValid is
    /// true.
    /// </summary>
    private CRSData _currentCRSData;

    /// <summary>
    /// True only while a Shift key and a Control key are both held. Copied into SafeMode when
    /// loading starts.
    /// </summary>
    private bool _safeModeActive;
    /// <summary>
    /// Projects sent for permanent delete whose server call has not finished. RefreshProjectsList
    /// hides them so they disappear at once, and each callback removes its own entry.
    /// </summary>
    private List<ProjectData> _pendingToDeleteProjectData;

    /// <summary>
    /// Non-null while the single-project delete dialog is open, so a second click does not open
    /// another. The dialog's OnClose resets it.
    /// </summary>
    private IUserInputView _userInputView;

    KeyInputPriority IKeyInputHandler.KeyPriority => KeyInputPriority.Menu;

    /// <summary>
    /// Only these modifier keys are routed to OnKeyEvent.
    /// </summary>
    KeyCode[] IKeyInputHandler.KeysHandled { get; } = { KeyCode.LeftShift, KeyCode.RightShift, KeyCode.LeftControl, KeyCode.RightControl };

    public ProjectMenuControllerPC(ITenantSettings tenantSettings, IMainToken mainToken, IAdminMode adminMode, IEventSourcingApiResolver eventSourcingApiResolver,
        IProjectUsersView projectUsersView, IProjectControllerPC projectController, IProjectDataController projectDataController, IProjectMenuView projectMenuView,
        IProjectMenuLoadingPanel loadingPanel, IProjectLoadingScreenView projectLoadingScreenView, IProjectLocationMapController locationMapController,
        IProjectLocationMapPC locationMap, IProjectUsersUtilities projectUsersUtilities, ICurrentProjectUserPermissions currentProjectUserPermissions,
        INamedResources namedResources, IAddProjectUserField addUserField, IFolderLocationPopup folderLocationPopup, IKeyInputManager keyInputManager,
        ISafeMode safeMode, ICRSLookupController crsLookupController)
    {
        (TenantSettings, MainToken, AdminMode, EventSourcingApiResolver, ProjectUsersView, ProjectController, ProjectDataController, ProjectMenuView) =
            (tenantSettings, mainToken, adminMode, eventSourcingApiResolver, projectUsersView, projectController, projectDataController, projectMenuView);
        (LoadingPanel, ProjectLoadingScreenView, LocationMapController, LocationMap, ProjectUsersUtilities, CurrentProjectUserPermissions, NamedResources) =
            (loadingPanel, projectLoadingScreenView, locationMapController, locationMap, projectUsersUtilities, currentProjectUserPermissions, namedResources);
        (AddUserField, FolderLocationPopup, KeyInputManager, SafeMode, CRSLookupController) = (addUserField, folderLocationPopup, keyInputManager, safeMode, crsLookupController);
        CurrentUserEmail = MainToken.GetUserId();
        ListedProjectData = new List<ProjectData>();
        _pendingToDeleteProjectData = new List<ProjectData>();

        // Every subscription below has a matching removal in Dispose; keep the two lists in step.
        TenantSettings.CurrentTenant.OnValueChanged += HandleTenantChanged;
        ProjectMenuView.OnAcceptButtonClicked += OnCreateProject;
        ProjectMenuView.OnRenameButtonClicked += OnRenameProject;
        ProjectMenuView.OnCloneButtonClicked += OnCloneProject;
        ProjectMenuView.OnAddressChanged += OnAddressChanged;
        ProjectMenuView.OnLocationChanged += OnLocationChanged;
        ProjectMenuView.OnLogoClicked += OnVALVIDEXLogoClicked;
        ProjectMenuView.OnCreateProjectPanelStateChanged += OnCreateProjectPanelStateChanged;
        ProjectMenuView.OnTextFilterSet += OnTextFilter;
        ProjectMenuView.OnDeletedFilterToggled += OnDeletedFilterToggled;
        ProjectMenuView.OnAZFilterToggled += OnAZFilterToggled;
        ProjectMenuView.OnLastAccessedFilterToggled += OnLastAccessedFilterToggled;
        ProjectMenuView.OnLoadProject += OnLoadProjectClicked;
        ProjectMenuView.OnDeleteProject += OnRemoveProject;
        ProjectMenuView.OnCRSLookupClicked += HandleCRSLookupClicked;
        ProjectMenuView.OnLookupCRSCodeChanged += HandleLookupCRSCodeChanged;
        ProjectMenuView.OnClearCRS += HandleOffsetManuallyChanged;
        ProjectMenuView.GetCRSCode += GetCRSCode;
        ProjectMenuView.OnSelectAllArchivedClicked += HandleSelectAllArchivedClicked;
        ProjectMenuView.OnDeselectAllArchivedClicked += HandleDeselectAllArchivedClicked;
        ProjectMenuView.OnRestoreAllArchivedClicked += HandleRestoreArchivedClicked;
        ProjectMenuView.OnDeleteAllArchivedClicked += HandleDeleteArchivedClicked;
        // These four project data events all go to RefreshProjects. The compiler picks the
        // overload that matches each event's delegate type: one takes only a ProjectData, the
        // other takes an extra bool.
        ProjectDataController.OnProjectCreated += RefreshProjects;
        ProjectDataController.OnProjectUpdated += RefreshProjects;
        ProjectDataController.OnProjectRemoved += RefreshProjects;
        ProjectDataController.OnProjectUsers += RefreshProjects;
        ProjectController.OnTenantsLoaded += OnTenantsLoaded;
        ProjectController.OnConnecting += OnConnecting;
        ProjectController.OnConnected += OnConnected;
        ProjectController.OnCloneFailed += ClearClonedProject;
        ProjectUsersUtilities.OnUsersAdded += AddProjectUsers;
        // Fills the base map dropdown once, from the named images available at construction.
        SetProjectViewDropdown();
        KeyInputManager.AddHandler(this);
    }

    public void Dispose()
    {
        TenantSettings.CurrentTenant.OnValueChanged -= HandleTenantChanged;
        ProjectMenuView.OnAcceptButtonClicked -= OnCreateProject;
        ProjectMenuView.OnRenameButtonClicked -= OnRenameProject;
        ProjectMenuView.OnCloneButtonClicked -= OnCloneProject;

        ProjectMenuView.OnAddressChanged -= OnAddressChanged;
        ProjectMenuView.OnLocationChanged -= OnLocationChanged;
        ProjectMenuView.OnLogoClicked -= OnVALVIDEXLogoClicked;

        ProjectMenuView.OnCreateProjectPanelStateChanged -= OnCreateProjectPanelStateChanged;

        ProjectMenuView.OnTextFilterSet -= OnTextFilter;
        ProjectMenuView.OnDeletedFilterToggled -= OnDeletedFilterToggled;
        ProjectMenuView.OnAZFilterToggled -= OnAZFilterToggled;
        ProjectMenuView.OnLastAccessedFilterToggled -= OnLastAccessedFilterToggled;
        ProjectMenuView.OnLoadProject -= OnLoadProjectClicked;
        ProjectMenuView.OnDeleteProject -= OnRemoveProject;

        ProjectMenuView.OnCRSLookupClicked -= HandleCRSLookupClicked;
        ProjectMenuView.OnLookupCRSCodeChanged -= HandleLookupCRSCodeChanged;
        ProjectMenuView.OnClearCRS -= HandleOffsetManuallyChanged;
        ProjectMenuView.GetCRSCode -= GetCRSCode;

        ProjectMenuView.OnSelectAllArchivedClicked -= HandleSelectAllArchivedClicked;
        ProjectMenuView.OnDeselectAllArchivedClicked -= HandleDeselectAllArchivedClicked;
        ProjectMenuView.OnRestoreAllArchivedClicked -= HandleRestoreArchivedClicked;
        ProjectMenuView.OnDeleteAllArchivedClicked -= HandleDeleteArchivedClicked;

        ProjectDataController.OnProjectCreated -= RefreshProjects;
        ProjectDataController.OnProjectUpdated -= RefreshProjects;
        ProjectDataController.OnProjectRemoved -= RefreshProjects;
        ProjectDataController.OnProjectUsers -= RefreshProjects;

        ProjectController.OnTenantsLoaded -= OnTenantsLoaded;
        ProjectController.OnConnecting -= OnConnecting;
        ProjectController.OnConnected -= OnConnected;

        ProjectController.OnCloneFailed -= ClearClonedProject;

        ProjectUsersUtilities.OnUsersAdded -= AddProjectUsers;

        KeyInputManager.RemoveHandler(this);
    }

    /// <summary>
    /// A tenant switch resets the search text and the trash toggle in the view.
    /// </summary>
    private void HandleTenantChanged()
    {
        ProjectMenuView.ClearSearch();
        ProjectMenuView.ResetTrashToggle();
    }

    /// <summary>
    /// Recomputes safe mode from live key state instead of counting events, so either side of each
    /// modifier counts and releasing any key corrects the value. Example: holding LeftControl and
    /// RightShift gives true; the Up event of RightShift rereads the keys and gives false. Other
    /// keys and phases return before Use, so only these modifier events are consumed.
    /// </summary>
    void IKeyInputHandler.OnKeyEvent(KeyInputEvent keyEvent)
    {
        switch (keyEvent.Key)
        {
            default:
                return;
            case KeyCode.LeftShift or KeyCode.RightShift or KeyCode.LeftControl or KeyCode.RightControl:
                switch (keyEvent.Phase)
                {
                    default:
                        return;
                    case KeyInputPhase.Down or KeyInputPhase.Held or KeyInputPhase.Up:
                    {
                        var shiftDown = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
                        var controlDown = Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl);
                        _safeModeActive = shiftDown && controlDown;
                        break;
                    }
                }
                break;
        }

        keyEvent.Use();
    }

    private void SetProjectViewDropdown()
    {
        // The pooled list goes back to the pool when the using block ends.
        using (ObjectPool.AcquireList<string>(out var labels))
        {
            foreach (var namedImage in NamedResources.NamedImages)
            {
                labels.Add(namedImage.name);
            }

            // SetBaseMap becomes the dropdown's callback. The labels are the names of the named
            // images, which SetBaseMap later looks up by name.
            ProjectMenuView.SetBaseMapDropdown(labels, SetBaseMap);
        }
    }

    /// <summary>
    /// Tenants are loaded but no connection exists yet: state is reset, the menu is blocked and the
    /// loading panel is hidden. Setting _initialized to false makes list refreshes do nothing until
    /// OnConnected.
    /// </summary>
    private void OnTenantsLoaded()
    {
        _initialized = false;
        // Implicit conversion from string to WordFilter, so an empty filter is in place before the
        // first list build.
        _textFilter = "";

        _userID = MainToken.GetUserId();

        SetUserName();
        SetProfilePicture();

        LocationMapController.IsShowingLocationMarker = false;

        ProjectMenuView.SetBlocker(true);
        LoadingPanel.gameObject.SetActive(false);
    }

    private void OnConnecting()
    {
        LocationMapController.IsShowingLocationMarker = false;

        ProjectMenuView.SetBlocker(true);
        LoadingPanel.gameObject.SetActive(true);
    }

    private void OnConnected()
    {
        // Must be set before the call below; otherwise that refresh would return early and the
        // list would stay empty.
        _initialized = true;

        // Sets the last-accessed sort key and builds the first list, keeping the current
        // direction.
        OnLastAccessedFilterToggled(_filterAscending);

        LocationMapController.IsShowingLocationMarker = false;

        ProjectMenuView.SetBlocker(false);
        LoadingPanel.gameObject.SetActive(false);
    }

    private void OnCreateProject(ProjectCreateData data)
    {
        // Only OnConnected unblocks the menu in this class.
        ProjectMenuView.SetBlocker(true);
        _createdProject = true;
        ProjectController.CreateProject(data);
    }

    private void OnRenameProject(string projectName)
    {
        // Ignores the request when nothing is selected, when the name is empty, or when it equals
        // the current name (case-sensitive). A no-op rename therefore sends no update.
        if (_selectedProjectData == null || string.IsNullOrEmpty(projectName) || projectName == _selectedProjectData.name)
        {
            return;
        }

        var updateData = new ProjectUpdateData();
        // The update starts from the selected project through CopyTo, then only the name is
        // overridden.
        _selectedProjectData.CopyTo(updateData);
        updateData.name = projectName;
        ProjectDataController.UpdateProject(updateData);
    }

    private void OnCloneProject(string projectName)
    {
        if (_selectedProjectData == null || string.IsNullOrEmpty(projectName))
        {
            return;
        }

        // The flag and source guid are set before the request so the matching RefreshProjects call
        // can recognise the clone. RefreshButtonStates then disables the clone button until the
        // clone arrives or OnCloneFailed fires.
        _cloningProject = true;
        _cloningProjectGuid = _selectedProjectData.guid;
        RefreshButtonStates();
        ProjectController.CloneProject(projectName, _selectedProjectData);
    }

    /// <summary>
    /// Unlike OnLocationChanged, this also sets the camera altitude and leaves the address field as
    /// it is.
    /// </summary>
    private void OnAddressChanged(double lat, double lon, double altitude)
    {
        _currentLatitude = lat;
        _currentLongitude = lon;

        LocationMap.SetProjectLocation(lat, lon);
        LocationMap.SetCameraAltitude(altitude);

        // A valid CRS is looked up again for the new position so the offsets match it.
        if (_currentCRSData.IsValid)
        {
            HandleLookupCRSCodeChanged(_currentCRSData.Code);
        }
    }

    private void OnLocationChanged(double lat, double lon, bool moveCamera)
    {
        _currentLatitude = lat;
        _currentLongitude = lon;

        // The address text no longer describes a point picked on the map, so it is cleared.
        ProjectMenuView.ClearAddressInputField();

        LocationMap.SetProjectLocation(lat, lon, moveCamera);

        if (_currentCRSData.IsValid)
        {
            HandleLookupCRSCodeChanged(_currentCRSData.Code);
        }
    }

    private void OnVALVIDEXLogoClicked()
    {
        Application.OpenURL(Link);
    }

    /// <summary>
    /// When the create panel opens, its coordinates are prefilled from the map's current project
    /// location.
    /// </summary>
    private void OnCreateProjectPanelStateChanged(bool isOn)
    {
        LocationMapController.OnProjectDataViewEnabled(isOn);

        if (isOn)
        {
            LocationMap.GetProjectLocation(out double latitude, out double longitude);
            ProjectMenuView.SetLocation(latitude, longitude);
        }
    }

    private void SetUserName()
    {
        ProjectMenuView.SetUserLabel(MainToken.GetUserId());
    }

    private void SetProfilePicture()
    {
        // The picture arrives through a callback and goes to the view when it does.
        MainToken.GetProfilePicture((image) => ProjectMenuView.SetProfilePicture(image));
    }

    #region Filters

    private void OnTextFilter(string text)
    {
        // Stored lower-cased; each change rebuilds the list.
        _textFilter = text.ToLower();
        RefreshProjectsList();
    }

    #endregion

    #region Project Items

    /// <summary>
    /// Clone completion is detected here. A new project ends the clone state when its
    /// parentProjectGuid is the cloned source and its creator is the current user.
    /// </summary>
    private void RefreshProjects(ProjectData createdProject)
    {
        if (_createdProject)
        {
            return;
        }

        // The list is rebuilt first so the clone can be found in AllProjectItems.
        RefreshProjectsList();

        if (_cloningProject && createdProject.parentProjectGuid == _cloningProjectGuid && _userID == createdProject.CreateUserId)
        {
            _cloningProject = false;
            _cloningProjectGuid = null;

            ProjectMenuView.ClearCloneInput();
            // If the clone passes the current filters it is selected and scrolled to. Otherwise
            // only the buttons are refreshed, so cloning can be started again.
            if (AllProjectItems.TryGetValue(createdProject, out var createdItem))
            {
                SetSelectedProject(createdProject);
                ProjectMenuView.ScrollToRowItem(createdItem);
            }
            else
            {
                RefreshButtonStates();
            }
        }
    }

    private void ClearClonedProject()
    {
        _cloningProject = false;
        _cloningProjectGuid = null;

        RefreshButtonStates();
    }

    private void RefreshProjects(ProjectData projectData, bool __)
    {
        RefreshProjectsList();
    }

    /// <summary>
    /// Rebuilds every row from scratch. Selection and archive ticks are dropped, projects are
    /// filtered and sorted, rows are added, and the remembered selection is restored afterwards.
    /// </summary>
    private void RefreshProjectsList()
    {
        if (!_initialized)
        {
            return;
        }

        _selectedProjectData = null;

        ListedProjectData.Clear();
        AllProjectItems.Clear();

        ProjectMenuView.ClearView();

        ArchiveSelectedData.Clear();

        // Outside admin mode, only projects whose Allows accepts the current user id are
        // considered.
        IEnumerable<ProjectData> projectDatas = AdminMode.Value == false
            ? ProjectDataController.ProjectDatas.Where(p => p.Allows(_userID))
            : ProjectDataController.ProjectDatas;

        // The last-accessed key is a date formatted as "s" (yyyy-MM-ddTHH:mm:ss), whose text order
        // matches time order. A missing date becomes default(DateTime), the minimum value, and
        // sorts first when ascending.
        projectDatas = _filterAscending ? projectDatas.OrderBy(_orderByFunc) : projectDatas.OrderByDescending(_orderByFunc);

        foreach (var project in projectDatas)
        {
            // Removed projects are listed only for their creator, even in admin mode.
            if (project.isRemoved && project.CreateUserId != _userID)
            {
                continue;
            }

            // Projects awaiting permanent delete stay hidden until their server call returns.
            if (_pendingToDeleteProjectData.Contains(project))
            {
                continue;
            }

            // The trash toggle decides whether only live or only removed projects are shown, never
            // both. The text filter is applied to the project name.
            if (project.isRemoved != _showRemovedProjects || _textFilter.Allows(project.name, true) == false)
            {
                if (_selectedProjectData == project)
                {
                    SetSelectedProject(null);
                }

                continue;
            }

            // The callbacks capture this project, so each row selects or ticks its own project.
            var itemData = new ProjectMenuProjectItemData
            {
                isDeleted = project.isRemoved,
                projectName = project.name,
                isSelected = project == _selectedProjectData,
                onArchiveSelected = (isSelected) => AddOrRemoveDeletedProjectToSelected(project, isSelected),
                onSelected = () => SetSelectedProject(project),
                lastAccessDate = GetLastAccessDate(project, _userID),
                isNewerVersion = project.NeedsApplicationUpdate,
            };
            ListedProjectData.Add(project);
            AllProjectItems[project] = itemData;
            ProjectMenuView.AddItem(itemData);
        }

        // Deferred so the rows exist in the view before selection. It restores the persisted guid
        // when that project is listed; otherwise it falls back to the project the user accessed
        // most recently. That fallback may be null, which clears the selection.
        DelayCall.AddUnique(() =>
        {
            var guid = SelectedProjectGuid.Value;
            var projectData = string.IsNullOrEmpty(guid) ? null : ListedProjectData.Find(project => project.guid == guid);

            if (projectData == null)
            {
                projectData = GetLastAccessedProject();
            }

            SetSelectedProject(projectData);
        });
    }

    /// <summary>
    /// Returns default(DateTime) when the user is not listed on the project or has no recorded
    /// access.
    /// </summary>
    private static DateTime GetLastAccessDate(ProjectData project, string email)
    {
        return project.EmailToUser.TryGetValue(email, out var user) && user.LastAccessDate.HasValue ? user.LastAccessDate.Value : default;
    }

    /// <summary>
    /// Only a non-null selection is persisted, so clearing the selection keeps the remembered guid
    /// for the next rebuild.
    /// </summary>
    private void SetSelectedProject(ProjectData selectedProject)
    {
        var guid = selectedProject?.guid;
        if (guid != null)
        {
            SelectedProjectGuid.Value = guid;
        }

        // Both the previous and the new selection must be keys in AllProjectItems, that is,
        // currently listed, or the indexer throws.
        if (_selectedProjectData != null)
        {
            AllProjectItems[_selectedProjectData].isSelected = false;
        }

        _selectedProjectData = selectedProject;
        var dataCleared = _selectedProjectData == null;

        if (!dataCleared)
        {
            AllProjectItems[_selectedProjectData].isSelected = true;

            LocationMap.SetProjectLocation(_selectedProjectData.latitude, _selectedProjectData.longitude);
            // The camera is placed 250 above the project's altitude; for an altitude of 100 it
            // goes to 350.
            LocationMap.SetCameraAltitude(_selectedProjectData.altitude + 250);

            // Removed projects show an empty user panel.
            if (_selectedProjectData.isRemoved == false)
            {
                UpdateUserView(_selectedProjectData);
            }
            else
            {
                ClearUserView();
            }
        }

        if (_selectedProjectData == null)
        {
            ClearUserView();
        }

        // The marker is shown only while a project is selected.
        LocationMapController.IsShowingLocationMarker = dataCleared == false;

        RefreshButtonStates();
        ProjectMenuView.RefreshItems();
    }

    /// <summary>
    /// Sets every button from the selection, the trash toggle, the clone state and the permissions
    /// last set by UpdateUserView.
    /// </summary>
    private void RefreshButtonStates()
    {
        // A removed project counts as no selection for every action here.
        var noProjectItemSelected = _selectedProjectData == null || _selectedProjectData.isRemoved;
        var hasWritePermissions = CurrentProjectUserPermissions.Value.CanWrite();

        AddUserField.SetInteractable(!noProjectItemSelected);

        // Deleting also requires the current user to be the project's creator.
        ProjectMenuView.SetDeleteButtonInteractable(noProjectItemSelected == false && hasWritePermissions && _selectedProjectData.CreateUserId == _userID);
        ProjectMenuView.SetRenameButtonInteractable(noProjectItemSelected == false && hasWritePermissions && _showRemovedProjects == false);
        ProjectMenuView.SetCloneButtonInteractable(noProjectItemSelected == false && hasWritePermissions && _showRemovedProjects == false && _cloningProject == false);
        ProjectMenuView.SetLoadButtonInteractable(noProjectItemSelected == false && _showRemovedProjects == false);
        // The archive select, restore and delete controls appear only in the trash view and only
        // with write permission.
        ProjectMenuView.SetArchiveContentActive(_showRemovedProjects && hasWritePermissions);
    }

    private void AddOrRemoveDeletedProjectToSelected(ProjectData projectData, bool isSelected)
    {
        AllProjectItems[projectData].isArchiveSelected = isSelected;
        // AddOrRemove adds the project when it is ticked and removes it when unticked. The restore
        // and delete buttons are enabled only while at least one project is ticked.
        ArchiveSelectedData.AddOrRemove(isSelected, projectData);
        RefreshDeleteOrRestoreButtonsState();
    }

    private void HandleSelectAllArchivedClicked()
    {
        foreach (var projectData in ListedProjectData)
        {
            if (projectData.isRemoved)
            {
                AllProjectItems[projectData].isArchiveSelected = true;
                // AddIfNew avoids adding a project that is already ticked.
                ArchiveSelectedData.AddIfNew(projectData);
            }
        }

        RefreshDeleteOrRestoreButtonsState();
        ProjectMenuView.RefreshItems();
    }

    private void HandleDeselectAllArchivedClicked()
    {
        foreach (var projectData in ListedProjectData)
        {
            if (projectData.isRemoved)
            {
                AllProjectItems[projectData].isArchiveSelected = false;
                ArchiveSelectedData.Remove(projectData);
            }
        }

        RefreshDeleteOrRestoreButtonsState();
        ProjectMenuView.RefreshItems();
    }

    /// <summary>
    /// Asks for confirmation, then marks each ticked project as not removed.
    /// </summary>
    private void HandleRestoreArchivedClicked()
    {
        var userInputView = IPopupFactory<IUserInputView>.Create();
        userInputView.Title = "Restore Archived Projects?";
        userInputView.AddMultiLineTextField($"Are you sure you want to restore the selected {ArchiveSelectedData.Count} archived project(s)?");
        userInputView.AddButton("Restore", () =>
        {
            // The guids are copied to an array first. If SetProjectRemoved leads to a list
            // rebuild, that rebuild clears ArchiveSelectedData, and enumerating the live list
            // would then fail.
            foreach (var guid in ArchiveSelectedData.Select((p) => p.guid).ToArray())
            {
                ProjectDataController.SetProjectRemoved(guid, false);
            }

            ArchiveSelectedData.Clear();

            RefreshDeleteOrRestoreButtonsState();
        });
        userInputView.AddCancelButton("Cancel");
    }

    private void HandleDeleteArchivedClicked()
    {
        var userInputView = IPopupFactory<IUserInputView>.Create();
        userInputView.Title = "Delete Archived Projects?";
        userInputView.AddMultiLineTextField($"Are you sure you want to permanently delete the selected {ArchiveSelectedData.Count} archived project(s)? This action cannot be undone.");
        userInputView.AddButton("Delete", () =>
        {
            // A new list, so clearing ArchiveSelectedData below does not empty it. The refresh
            // after the loop hides these projects at once.
            _pendingToDeleteProjectData = new List<ProjectData>(ArchiveSelectedData);
            foreach (var projectData in _pendingToDeleteProjectData)
            {
                // On success the local project data is removed as well. On failure the project
                // only leaves the pending list, so it shows again on the next rebuild.
                TenantSettings.DeleteProject(projectData.guid, projectData.name, () =>
                {
                    ProjectDataController.RemoveProjectData(projectData);

                    _pendingToDeleteProjectData.Remove(projectData);
                    RefreshProjectsList();
                }, () =>
                {
                    _pendingToDeleteProjectData.Remove(projectData);
                    RefreshProjectsList();
                });
            }

            ArchiveSelectedData.Clear();

            RefreshProjectsList();

            RefreshDeleteOrRestoreButtonsState();
        });
        userInputView.AddCancelButton("Cancel");
    }

    #endregion

    #region Project Actions

    /// <summary>
    /// Moves the selected project to the trash after confirmation. The guard keeps a second dialog
    /// from opening while one is up.
    /// </summary>
    private void OnRemoveProject()
    {
        if (_selectedProjectData == null || _userInputView != null)
        {
            return;
        }

        _userInputView = IPopupFactory<IUserInputView>.Create();
        _userInputView.Title = "Delete Project";
        _userInputView.AddMultiLineTextField($"Are you sure you want to delete this project?");
        _userInputView.AddButton("Yes", () =>
        {
            ProjectDataController.SetProjectRemoved(_selectedProjectData.guid, true);
            _selectedProjectData.isRemoved = true;
            // Clearing the selection updates the buttons, the marker and the user panel to show
            // nothing selected.
            SetSelectedProject(null);
        });
        _userInputView.AddButton("No", () => { });
        _userInputView.OnClose += () => { _userInputView = null; };
    }

    #endregion

    #region CRS Lookup

    private void HandleCRSLookupClicked()
    {
        // Opens the lookup at the chosen coordinates, prefilled with the current code. A chosen
        // result is stored through SetCRS.
        CRSLookupController.ActivateLookup(_currentLatitude, _currentLongitude, SetCRS, GetDefaultQueryParam());
    }

    private void HandleLookupCRSCodeChanged(string code)
    {
        // This label is not a code, so it is not looked up.
        if (code == "< User Defined >")
        {
            return;
        }

        // Old offsets are cleared before the lookup, so they stay empty if the lookup fails.
        ProjectMenuView.ClearOffSets();

        // Input that sanitizes to nothing raises an error toast and sends no request.
        if (string.IsNullOrEmpty(CRSLookupController.GetSanitizedInput(code)))
        {
            Toast.AddErrorToast("No CRS code found.", Toast.ToastDuration.Long);
            return;
        }

        // The offset is computed for the current coordinates. Success goes to SetCRS and errors go
        // to a toast.
        CRSLookupController.GetOffsetFromCode(code

            , _currentLatitude
            , _currentLongitude
            , SetCRS
            , (error) => Toast.AddErrorToast(error, Toast.ToastDuration.Long)
        );
    }

    private void HandleOffsetManuallyChanged()
    {
        // A manual edit drops the stored CRS by replacing it with a freshly constructed CRSData.
        // GetCRSCode and the location handlers check that value through IsValid.
        _currentCRSData = new CRSData();
    }

    private string GetCRSCode()
    {
        // The view pulls the code through this; an invalid CRS gives an empty string.
        return _currentCRSData.IsValid ? _currentCRSData.Code : "";
    }

    #endregion

    #region CRS Lookup Helpers

    /// <summary>
    /// Gets the query param that will be applied to the UI field.
    /// </summary>
    private string GetDefaultQueryParam()
    {
        // Also turns a valid CRS with a null Code into an empty string.
        return _currentCRSData.IsValid ? _currentCRSData.Code ?? "" : string.Empty;
    }

    private void SetCRS(CRSData data)
    {
        _currentCRSData = data;
        // The result is stored so later location changes can query its code again.
        ProjectMenuView.SetGridOffset(data);
    }

    #endregion

    #region Filter

    /// <summary>
    /// Sets the sort direction and sorts by name.
    /// </summary>
    private void OnAZFilterToggled(bool isOn)
    {
        _filterAscending = isOn;
        _orderByFunc = (item) => item.name;
        RefreshProjectsList();
    }

    private void OnLastAccessedFilterToggled(bool isOn)
    {
        // Sorts by the current user's last access, formatted as an "s" string; the direction stays
        // as _filterAscending.
        _orderByFunc = (item) => GetLastAccessDate(item, _userID).ToString("s");
        RefreshProjectsList();
    }

    /// <summary>
    /// Leaving the trash view unticks and forgets every ticked project before the rebuild.
    /// </summary>
    private void OnDeletedFilterToggled(bool isOn)
    {
        if (!isOn)
        {
            // These projects were ticked in the list built for the trash view, so they are still
            // keys in AllProjectItems.
            foreach (var projectData in ArchiveSelectedData)
            {
                AllProjectItems[projectData].isArchiveSelected = false;
            }

            ArchiveSelectedData.Clear();
        }

        _showRemovedProjects = isOn;
        RefreshProjectsList();
        RefreshButtonStates();
        RefreshDeleteOrRestoreButtonsState();
    }

    private void RefreshDeleteOrRestoreButtonsState()
    {
        ProjectMenuView.SetRestoreDeleteButtonsInteractable(ArchiveSelectedData.Count > 0);
    }

    #endregion

    #region Loading Project

    /// <summary>
    /// The checks run in order: a project that needs a newer application stops first, then one that
    /// needs a data upgrade, then a missing cache folder. Loading starts only when all of them
    /// pass.
    /// </summary>
    private void OnLoadProjectClicked()
    {
        if (_selectedProjectData == null)
        {
            return;
        }

        if (_selectedProjectData.NeedsApplicationUpdate)
        {
            ShowApplicationUpdateRequiredDialog();
            return;
        }

        if (_selectedProjectData.NeedsProjectUpgrade)
        {
            ShowNeedsProjectUpgradeDialog();
            return;
        }

        if (string.IsNullOrEmpty(LorsaniaFoldersBuilder.CacheFolder.Value))
        {
            ShowNoCacheFolderDialog();
            return;
        }

        StartLoadingProject();
    }

    private void StartLoadingProject()
    {
        ProjectMenuView.SetBlocker(true);

        // Safe mode is taken from the modifier keys held at this moment.
        SafeMode.Value = _safeModeActive;

        // The loading screen receives the load as a callback, together with the tenant and project
        // names. The callback reads _selectedProjectData when it runs.
        ProjectLoadingScreenView.Show(new ProjectLoadingScreenData(() =>
            {
                ProjectController.LoadProject(_selectedProjectData);
            }, TenantSettings.CurrentTenant.Value.tenantName, _selectedProjectData.name
        ));

        if (SafeMode.Value)
        {
            // A local handler waits for the loading screen to hide, shows the notice once and then
            // unsubscribes itself. Closing the notice turns safe mode off again.
            ProjectLoadingScreenView.OnShowHide += ShowPopup;

            void ShowPopup(bool isShowingLoadingScreen)
            {
                // Show events are ignored; only hiding triggers the popup.
                if (isShowingLoadingScreen)
                {
                    return;
                }

                var userInputView = IPopupFactory<IUserInputView>.Create();
                userInputView.Title = "Safe Mode Enabled";
                userInputView.OnClose += () => SafeMode.Value = false;
                userInputView.AddCancelButton("Okay");

                ProjectLoadingScreenView.OnShowHide -= ShowPopup;
            }
        }
    }

    private void ShowApplicationUpdateRequiredDialog()
    {
        // A missing version name is shown as Unknown.
        var version = _selectedProjectData.currentDataFormatVersionName;
        if (string.IsNullOrEmpty(version))
        {
            version = "Unknown";
        }

        var userInputView = IPopupFactory<IUserInputView>.Create();
        userInputView.Title = "Application Update Required";
        userInputView.AddMultiLineTextField($"This project was created with a newer version of Lorsania Builder.\nPlease update to Lorsania Builder v{version} or newer to load this project.");
        userInputView.AddCancelButton("Accept");
    }

    private void ShowNeedsProjectUpgradeDialog()
    {
        var canEditProjects = Features.Projects.CanWrite;
        var hasWritePermissions = CurrentProjectUserPermissions.Value.CanWrite();

        // Projects below data format version 1 are updated to version 2 without a dialog when the
        // user may edit. Loading starts once the update callback fires.
        if (_selectedProjectData.currentDataFormatVersion < 1 && canEditProjects && hasWritePermissions)
        {
            ProjectDataController.UpdateProjectVersion(_selectedProjectData.guid, 2, iEvent =>
            {
                StartLoadingProject();
            });

            return;
        }

        var projectName = _selectedProjectData.name;
        var currentDataFormatVersionName = _selectedProjectData.currentDataFormatVersionName;
        if (string.IsNullOrEmpty(currentDataFormatVersionName))
        {
            // Falls back to the first entry of BuildDataFormatVersionNames when the project has no
            // version name.
            currentDataFormatVersionName = LorsaniaVersions.BuildDataFormatVersionNames[0];
        }

        var nextVersionName = LorsaniaVersions.BuildDataFormatVersionNames[2];
        {
            var userInputView = IPopupFactory<IUserInputView>.Create();
            userInputView.Title = "Project Upgrade Required";
            userInputView.AddMultiLineTextField(projectName);
            userInputView.AddMultiLineTextField($"This project is using the old data format introduced in Lorsania Builder v{currentDataFormatVersionName}.\nOpening it in this version will upgrade it to the new data format introduced in Lorsania Builder v{nextVersionName}.");

            // Users who may edit see a warning and must type the project name before the upgrade
            // button is enabled.
            if (canEditProjects && hasWritePermissions)
            {
                userInputView.AddMultiLineTextField("<b>WARNING</b>: This will affect all users.\nAny users who currently have this project open will be forced to close it." +
                    "\nIt will no longer be possible to load this project with older versions of Lorsania Builder.\nThis operation cannot be undone.");

                var projectNameInput = userInputView.AddInputField("Please enter the project name to continue");
                var upgradeButton = userInputView.AddButton("Upgrade Project", () =>
                {
                    ProjectDataController.UpdateProjectVersion(_selectedProjectData.guid, 2, iEvent =>
                    {
                        StartLoadingProject();
                    });
                });
                upgradeButton.IsInteractable = false;

                projectNameInput.Value.Placeholder.Value = "Project Name...";
                // The comparison ignores case: typing "bridge" for the project "Bridge" enables
                // the button, and any other text disables it again.
                projectNameInput.Value.Text.OnValueChangedTo += (value) =>
                {
                    var text = value.Value;
                    var isProjectName = string.Compare(projectName, text, true) == 0;
                    upgradeButton.IsInteractable = isProjectName;
                };
            }
            else if (canEditProjects == false)
            {
                // Here the licence blocks editing; in the last branch only this project's
                // permissions do.
                userInputView.AddMultiLineTextField("Your license doesn't allow projects to be edited so you cannot upgrade the project version." +
                    "\nPlease contact a user with permission to edit or use a version of Lorsania Builder which is compatible with this project.");
            }
            else
            {
                userInputView.AddMultiLineTextField("You do not have permission to edit this project." +
                    "\nPlease contact a user with permission to edit or use a version of Lorsania Builder which is compatible with this project.");
            }

            userInputView.AddCancelButton("Cancel");
        }
    }

    private void ShowNoCacheFolderDialog()
    {
        // Opens the folder location popup alongside the message so the folder can be set right
        // away.
        FolderLocationPopup.Show();

        var userInputView = IPopupFactory<IUserInputView>.Create();
        userInputView.Title = "No Lorsania Cache Folder Set";
        userInputView.AddMultiLineTextField("The Lorsania Cache folder is not set.\nPlease set the Lorsania Cache folder in Folder Locations.");
        userInputView.AddCancelButton("Okay");
    }

    #endregion

    #region Project Users 

    /// <summary>
    /// Clears the panel first, then continues only for the selected project, matched by guid. Admin
    /// mode or being the creator gives Admin, a listed user gets their own permissions, and anyone
    /// else gets Read. That value drives RefreshButtonStates and the row actions.
    /// </summary>
    public void UpdateUserView(ProjectData data)
    {
        ClearUserView();

        if (_selectedProjectData == null || data.guid != _selectedProjectData.guid)
        {
            return;
        }

        _creatorEmail = data.CreateUserId;

        if (AdminMode.Value || _userID == _creatorEmail)
        {
            // The user is the creator or admin
            CurrentProjectUserPermissions.Value = UserAccessPermissions.Admin;
        }
        else if (data.EmailToUser.TryGetValue(_userID, out ProjectUser permissions))
        {
            // The user is a project user
            CurrentProjectUserPermissions.Value = permissions.Permissions;
        }
        else
        {
            // The user was not found
            CurrentProjectUserPermissions.Value = UserAccessPermissions.Read;
        }

        // Set the creator item
        AddCreatorItem(_creatorEmail);

        // Set the users
        foreach (var user in data.EmailToUser.Values)
        {
            // The creator already has its own row, and users without read permission get no row.
            if (!user.Permissions.CanRead() || user.Email == data.CreateUserId)
            {
                continue;
            }

            AddUserItem(user);
        }
    }

    /// <summary>
    /// Needs a selected project. TryAddUsers merges the new emails into the existing users; only on
    /// success is the full user list sent and the emails recorded in the tenant.
    /// </summary>
    private void AddProjectUsers(List<string> userEmails, UserAccessPermissions permissions)
    {
        if (ProjectUsersUtilities.TryAddUsers(_creatorEmail, userEmails, permissions, _selectedProjectData.EmailToUser, out var users))
        {
            ProjectDataController.SetProjectUsers(_selectedProjectData.guid, new ProjectUsersData(users));
            TenantSettings.AddUsers(ProjectUser.GetEmails(users));
        }
    }

    private void NotifyRemoveUser(string userEmail)
    {
        var userInputView = IPopupFactory<IUserInputView>.Create();
        userInputView.Title = $"Remove User: {userEmail}?";
        userInputView.AddButton("Remove", () => RemoveUser(userEmail));
        userInputView.AddCancelButton("Cancel");
    }

    public void RemoveUser(string userEmail)
    {
        // An unknown email does nothing. Otherwise the full remaining user list is sent as a new
        // ProjectUsersData.
        var users = _selectedProjectData.EmailToUser;
        if (!users.TryGetValue(userEmail, out var user))
        {
            return;
        }

        var remainingUsers = new List<ProjectUser>(users.Values);
        remainingUsers.Remove(user);

        ProjectDataController.SetProjectUsers(_selectedProjectData.guid, new ProjectUsersData(remainingUsers));
    }

    private void AddUserItem(ProjectUser user)
    {
        var data = new ProjectUserItemData
        {
            labelName = user.Email.ToLower(),
            permissions = user.Permissions,
        };

        // Edit callbacks are attached only when the current user has write access, and never to
        // the current user's own row.
        if (CurrentProjectUserPermissions.Value.CanWrite() && user.Email != CurrentUserEmail)
        {
            data.onDelete = () => NotifyRemoveUser(user.Email);
            data.onPermissionsChanged = (permissions) =>
            {
                // Built from all current users, and sent only when SetPermissions returns true.
                var projectUsersData = new ProjectUsersData(_selectedProjectData.EmailToUser.Values);
                if (projectUsersData.SetPermissions(user.Email, permissions))
                {
                    ProjectDataController.SetProjectUsers(_selectedProjectData.guid, projectUsersData);
                }
            };
        }

        // The key is the raw email while the label is lower-cased, so duplicates are detected
        // case-sensitively.
        if (UserEmails.TryAdd(user.Email, data))
        {
            ProjectUsersView.AddItem(data);
        }
    }

    /// <summary>
    /// The creator row always shows Admin and has no delete or permission callbacks.
    /// </summary>
    public void AddCreatorItem(string userEmail)
    {
        var data = new ProjectUserItemData
        {
            labelName = userEmail.ToLower(),
            permissions = UserAccessPermissions.Admin
        };

        ProjectUsersView.AddItem(data);
    }

    /// <summary>
    /// Both are cleared together so stale entries in UserEmails do not block rows after a rebuild.
    /// </summary>
    public void ClearUserView()
    {
        ProjectUsersView.ClearView();
        UserEmails.Clear();
    }

    private ProjectData GetLastAccessedProject()
    {
        // Counts only projects where the current user is listed with read access. The descending
        // order puts a null LastAccessDate last, and an empty result gives null.
        return ListedProjectData
            .Where(project => project.EmailToUser.TryGetValue(_userID, out ProjectUser user) && user.Permissions.CanRead())
            .OrderByDescending(project => project.EmailToUser[_userID].LastAccessDate).FirstOrDefault();
    }

    #endregion

    #region Automatic System

    private void SetBaseMap(string baseMap)
    {
        // global:: reaches the NamedResources type, because the instance field with the same name
        // hides it here.
        var baseMapData = global::NamedResources.GetBaseMapData(baseMap);
        LocationMap.SetBaseMap(baseMapData.Url, baseMapData);
    }

    #endregion
}
