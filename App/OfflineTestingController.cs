/*
 * Drives a testing panel where the user logs in, then picks, creates, clones or loads a project.
 * The panel stays non-interactive until the token reports a user identity; Startup then
 * initialises the project list and fills the dropdown. The dropdown's first entry is "None", so
 * entry n maps to project n-1, and choosing a project reveals the clone and load buttons. The guid
 * of the last loaded project is stored and preselected whenever the options are rebuilt.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class OfflineTestingController : MonoBehaviour
{
    [Zenject.Inject]
    public readonly IMainToken MainToken;
    [Zenject.Inject]
    public readonly IAuthTokens AuthTokens;
    [Zenject.Inject]
    public readonly IEventSourcingApiController EventSourcingApi;
    [Zenject.Inject]
    public readonly IProjectControllerPC ProjectController;
    [Zenject.Inject]
    public readonly IProjectDataController ProjectDataController;

    [SerializeField]
    private double _latitude;
    [SerializeField]
    private double _longitude;
    [SerializeField]
    private VbVector3d _gridOffset = VbVector3d.Zero;

    [SerializeField]
    private CanvasGroup _canvasGroup;

    [SerializeField]
    private TextMeshProUGUI _userText;
    [SerializeField]
    private Button _loginButton;

    [SerializeField]
    private TextMeshProUGUI _currentProjectName;
    [SerializeField]
    private TMP_InputField _projectNameInput;
    [SerializeField]
    private Button _createButton;
    [SerializeField]
    private TMP_Dropdown _dropdown;
    [SerializeField]
    private Button _cloneButton;
    [SerializeField]
    private Button _loadButton;

    /// <summary>
    /// Stored under a fixed key. Load writes it, and RefreshOptions reads it to preselect a
    /// project.
    /// </summary>
    public static LocalPrefs.String LastProjectGuid = LocalPrefs.String.Get("OfflineTestingController.LastProjectGuid");

    private ProjectData _currentProject = null;

    private void Start()
    {
        _loginButton.onClick.AddListener(Login);

        _canvasGroup.interactable = false;

        _createButton.onClick.AddListener(CreateNew);
        _dropdown.onValueChanged.AddListener(DropdownChanged);
        _cloneButton.onClick.AddListener(Clone);
        _loadButton.onClick.AddListener(Load);

        ResetProject();
        // Last, as a user already identified is replayed at once: Startup unlocks the panel set up above.
        MainToken.AddListener(Authenticated, UserIdentified, Refreshing, Refreshed);
    }

    private void OnDestroy()
    {
        MainToken.RemoveListener(Authenticated, UserIdentified, Refreshing, Refreshed);
    }

    private void Login()
    {
        MainToken.BeginAuthentication();
    }

    private void Authenticated()
    {
        _userText.text = "Authenticated";
    }

    private void UserIdentified()
    {
        _userText.text = MainToken.GetUserId();
        Startup();
    }

    private void Refreshing()
    {
        _userText.text = "Refreshing";
    }

    private void Refreshed()
    {
        _userText.text = "Refreshed";
    }

    private void Startup()
    {
        // The property is read only for whatever its getter does; the value is discarded.
        _ = EventSourcingApi.CurrentOrTestAPI;

        ProjectDataController.Init();
        ProjectDataController.OnProjectCreated += OnProjectCreated;

        RefreshOptions();

        _canvasGroup.interactable = true;
    }

    private void OnProjectCreated(ProjectData projectData)
    {
        RefreshOptions();
    }

    private void DropdownChanged(int value)
    {
        // Index 0 is the "None" entry, which clears the selection and hides the clone and load
        // buttons.
        if (value > 0)
        {
            ProjectData projectData = ProjectDataController.ProjectDatas[value - 1];
            SetProject(projectData);
            return;
        }

        ResetProject();
    }

    private void SetProject(ProjectData project)
    {
        _cloneButton.gameObject.SetActive(true);
        _loadButton.gameObject.SetActive(true);
        _currentProject = project;
        _currentProjectName.text = project.name;
    }

    private void ResetProject()
    {
        _cloneButton.gameObject.SetActive(false);
        _loadButton.gameObject.SetActive(false);
        _currentProject = null;
        _currentProjectName.text = "Choose a project";
    }

    private void Clone()
    {
        string projectName = _projectNameInput.text;
        // Cloning needs both a non-blank name and a chosen project; otherwise the click does
        // nothing.
        if (string.IsNullOrWhiteSpace(projectName) || _currentProject == null)
        {
            return;
        }
        ProjectController.CloneProject(projectName, _currentProject);
    }

    private void Load()
    {
        if (_currentProject == null)
        {
            return;
        }

        // Auth token startup runs only when the main token is authenticated. The guid is saved
        // before loading, so the next RefreshOptions preselects this project.
        if (MainToken.IsAuthenticated())
        {
            AuthTokens.Startup();
        }
        LastProjectGuid.Value = _currentProject.guid;
        ProjectController.LoadProject(_currentProject);
    }

    private void CreateNew()
    {
        string name = _projectNameInput.text;
        if (string.IsNullOrWhiteSpace(name))
        {
            return;
        }

        // Names are compared ignoring case, so an existing "Site" blocks creating "site". A
        // duplicate name makes the click do nothing.
        if (ProjectDataController.ProjectDatas.Find(x => name.Equals(x.name, StringComparison.OrdinalIgnoreCase)) != null)
        {
            return;
        }

        ProjectController.CreateProject(new ProjectCreateData
        {
            name = name,
            latitude = _latitude,
            longitude = _longitude,
            gridOffset = _gridOffset
        });
    }

    private void RefreshOptions()
    {
        _dropdown.ClearOptions();

        var list = ProjectDataController.ProjectDatas;
        var options = list.ConvertAll(x => x.name);
        options.Insert(0, "None");

        _dropdown.AddOptions(options);
        // FindIndex gives -1 when no project matches the stored guid, so the dropdown lands on 0,
        // "None"; a match at list index 2 selects entry 3. Assigning the value raises
        // onValueChanged when it differs, which runs DropdownChanged.
        int index = list.FindIndex(data => data.guid == LastProjectGuid.Value);
        _dropdown.value = index + 1;
        _dropdown.RefreshShownValue();
    }
}
