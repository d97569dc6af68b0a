/*
 * Connects the project controller, the project menu bar and the CRS lookup to the update-project
 * popup. The constructor subscribes to project load and update and to the menu's update press, and
 * Dispose removes those three handlers. Each press builds a new popup and hooks its events to the
 * project controller and to local handlers. _currentCRSData holds the CRS last returned by a
 * lookup; it is reset whenever the view reports a manual offset or CRS clear and supplies the code
 * sent on accept.
 */
using System;

public class UpdateProjectViewController : IDisposable
{
    public readonly IProjectMenuBarView ProjectMenuBarView;
    public readonly IProjectControllerPC ProjectController;
    public readonly ICRSLookupController CRSLookupController;
    /// <summary>
    /// Null until the first press; replaced by a new popup on each press, and the handlers below
    /// are attached to that new instance only.
    /// </summary>
    public IUpdateProjectView UpdateProjectView { get; private set; }

    /// <summary>
    /// A default value means no CRS is chosen; IsValid separates it from a real lookup result.
    /// </summary>
    private CRSData _currentCRSData;

    public UpdateProjectViewController(IProjectControllerPC projectController, IProjectMenuBarView projectMenuBarView , ICRSLookupController crsLookupController)
    {
        ProjectController = projectController;
        ProjectMenuBarView = projectMenuBarView;
        CRSLookupController = crsLookupController;
        ProjectController.OnCurrentProjectLoaded += UpdateView;
        ProjectController.OnCurrentProjectUpdated += UpdateView;
        ProjectMenuBarView.OnUpdateProjectPressed += OnShow;
    }

    public void Dispose()
    {
        ProjectController.OnCurrentProjectLoaded -= UpdateView;
        ProjectController.OnCurrentProjectUpdated -= UpdateView;
        ProjectMenuBarView.OnUpdateProjectPressed -= OnShow;
    }

    private void OnShow()
    {
        UpdateProjectView = IPopupFactory<IUpdateProjectView>.Create();
        UpdateProjectView.OnAcceptButtonClick += ProjectController.UpdateCurrentProject;
        UpdateProjectView.CheckNameIsNotUnique += ProjectController.CheckNameIsNotUnique;
        UpdateProjectView.OnClearCRS += HandleOffsetManuallyChanged;
        UpdateProjectView.OnLookupCRSCodeChanged += HandleLookupCRSCodeChanged;
        UpdateProjectView.OnCRSLookupClicked += HandleOnCrsLookupClicked;
        UpdateProjectView.OnLatLongChanged += HandleLatLongChanged;
        UpdateProjectView.GetCRSCode += GetCRSCode;
        if (ProjectController.ProjectData != null)
        {
            // The lambda reads ProjectData when DelayCall runs it, not when it is queued here.
            DelayCall.AddUnique(() => UpdateView(ProjectController.ProjectData));
        }
    }

    private void HandleOnCrsLookupClicked()
    {
        double latitudeDD = UpdateProjectView.GetCurrentLatitude();
        double longitudeDD = UpdateProjectView.GetCurrentLongitude();
        // The current CRS code is passed as the default query, and SetCRS receives the result.
        CRSLookupController.ActivateLookup(latitudeDD, longitudeDD, SetCRS, GetDefaultQueryParam());
    }

    private void HandleOffsetManuallyChanged()
    {
        // Raised by the view through OnClearCRS whenever the CRS field is cleared or relabelled
        // after an offset change.
        _currentCRSData = default;
    }

    private void HandleLatLongChanged(double latitude, double longitude)
    {
        // The coordinates themselves are unused; a still-valid CRS is looked up again, which
        // rereads latitude and longitude from the view.
        if (_currentCRSData.IsValid)
        {
            HandleLookupCRSCodeChanged(_currentCRSData.Code);
        }
    }

    private string GetCRSCode()
    {
        if (!_currentCRSData.IsValid) return "";
        return _currentCRSData.Code;
    }
    
    private void HandleLookupCRSCodeChanged(string code)
    {
        // Label the view writes after manual offset edits; it is not a code, so no lookup is made.
        if(code == "< User Defined >")
            return;
        // ClearOffSets raises OnClearCRS, which resets _currentCRSData before the lookup; a
        // successful lookup stores it again through SetCRS.
        UpdateProjectView.ClearOffSets();
        string sanitizedInput = CRSLookupController.GetSanitizedInput(code);
        if (string.IsNullOrEmpty(sanitizedInput))
        {
            Toast.AddErrorToast("No CRS code found.", Toast.ToastDuration.Long);
            return;
        }
        double latitudeDD = UpdateProjectView.GetCurrentLatitude();
        double longitudeDD = UpdateProjectView.GetCurrentLongitude();
        CRSLookupController.GetOffsetFromCode(sanitizedInput, latitudeDD, longitudeDD, SetCRS, error =>
        {
            Toast.AddErrorToast(error, Toast.ToastDuration.Long);
        });
    }

    private void SetCRS(CRSData data)
    {
        // Stored before the view is updated; SetGridOffset raises no view events, so this value is
        // not reset by the write.
        _currentCRSData = data;
        UpdateProjectView.SetGridOffset(_currentCRSData);
    }
    private string GetDefaultQueryParam()
    {
        if(_currentCRSData.IsValid)
        {
            return _currentCRSData.Code ?? "";
        }

        return string.Empty;
    }
    /// <summary>
    /// Adapter for project events that pass a second flag, which is ignored.
    /// </summary>
    private void UpdateView(ProjectData projectData, bool __) => UpdateView(projectData);

    private void UpdateView(ProjectData? projectData)
    {
        // Covers both a popup never shown and one already destroyed.
        if (!UpdateProjectView.IsNullOrDestroyed())
        {
            UpdateProjectView.SetDefaultValues(projectData);   
        }
    }
}
