/*
 * Provides per-project local preferences: a stored local view state and a stored default view
 * state, plus flags named after camera position, visibility set, selection, task, date and section
 * tool. Each preference is created on first access and cached in its field. Keys join a fixed
 * prefix, the property name and the project's data guid, so each project keeps its own values. A
 * cached preference keeps the guid that was current when it was first read.
 */
using static LocalPrefs;
using static ICamera;

public class ViewStateSettings : IViewStateSettings
{
    public readonly IProjectController ProjectController;
    public readonly ICameraMode CameraMode;
    public readonly GetCameraDelegate GetCamera;
    public readonly ISectionToolController SectionToolController;

    public const string PrefKeyPrefix = "ViewStateSettings.";
    private ILocalPref<ViewState> _localViewState;
    private ILocalPref<ViewState> _defaultViewState;
    private ILocalPref<bool> _cameraPosition;
    private ILocalPref<bool> _visibilitySet;
    private ILocalPref<bool> _selection;
    private ILocalPref<bool> _task;
    private ILocalPref<bool> _date;
    private ILocalPref<bool> _sectionTool;

    /// <summary>
    /// The default is built from the project's stored location and the current camera state, and
    /// only at the first access.
    /// </summary>
    public ILocalPref<ViewState> LocalViewState => _localViewState ??=
        Json<ViewState>.Get(PrefKeyPrefix + nameof(LocalViewState) + ProjectController.ProjectDataGuid, GetDefaultViewState());

    private ViewState GetDefaultViewState()
    {
        var data = ProjectController.ProjectData;
        // The position takes longitude, latitude and altitude in that order, and the rotation
        // takes heading, pitch and roll. The orbit argument is true only when the camera control
        // mode is Orbit.
        return new ViewState(
            string.Empty,
            string.Empty,
            string.Empty,
            null,
            null,
            new VbTransform(new VbPosition(data.longitude, data.latitude, data.altitude),
                            new VbRotation(data.heading, data.pitch, data.roll)),
            GetCamera().GetOrthographicSize(),
            CameraMode.IsOrthographic.Value,
            CameraMode.ControlMode.Value == CameraControlMode.Orbit,
            VbPosition.NaN,
            SectionToolController.GetSectionToolTransform);
    }
    /// <summary>
    /// Its default is null, so an unset value means no default view state has been stored.
    /// </summary>
    public ILocalPref<ViewState> DefaultViewState => _defaultViewState ??=
        Json<ViewState>.Get(PrefKeyPrefix + nameof(DefaultViewState) + ProjectController.ProjectDataGuid, null);
    /// <summary>
    /// Every boolean flag below defaults to true.
    /// </summary>
    public ILocalPref<bool> CameraPosition => _cameraPosition ??=
        Bool.Get(PrefKeyPrefix + nameof(CameraPosition) + ProjectController.ProjectDataGuid, true);
    /// <summary>
    /// nameof puts the VisbilitySet spelling into the stored key, so renaming the property would
    /// change the key and lose values already saved.
    /// </summary>
    public ILocalPref<bool> VisbilitySet => _visibilitySet ??=
        Bool.Get(PrefKeyPrefix + nameof(VisbilitySet) + ProjectController.ProjectDataGuid, true);
    public ILocalPref<bool> Selection => _selection ??=
        Bool.Get(PrefKeyPrefix + nameof(Selection) + ProjectController.ProjectDataGuid, true);
    public ILocalPref<bool> Task => _task ??=
        Bool.Get(PrefKeyPrefix + nameof(Task) + ProjectController.ProjectDataGuid, true);
    public ILocalPref<bool> Date => _date ??=
        Bool.Get(PrefKeyPrefix + nameof(Date) + ProjectController.ProjectDataGuid, true);
    public ILocalPref<bool> SectionTool => _sectionTool ??=
        Bool.Get(PrefKeyPrefix + nameof(SectionTool) + ProjectController.ProjectDataGuid, true);

    public ViewStateSettings(IProjectController projectController, ICameraMode cameraMode, GetCameraDelegate getCamera, ISectionToolController sectionToolController)
    {
        ProjectController = projectController;
        CameraMode = cameraMode;
        GetCamera = getCamera;
        SectionToolController = sectionToolController;
    }
}
