/*
 * Captures and restores saved views of the project: camera pose and mode, orbit target, which BIM
 * instances are shown, active task, timeline date and section tool. CreateNewViewState gathers the
 * current state, takes a thumbnail and hands both to the data controller. That controller's
 * screenshot and delete events flow back here to fill or prune Screenshots. SetViewState applies
 * every part, while SetViewStateWithPrefs applies only the parts enabled in settings. The
 * constructor subscribes to several controllers and Dispose unsubscribes them; on application
 * close the current state is stored as the local view state.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>Handles loading and creating ViewState instances. Also provides methods to set the visibility of BIM objects.</summary>
public partial class ViewStateController : IViewStateController, IDisposable
{
    public readonly IViewStateDataController DataController;
    public readonly IViewStateScreenshotController ScreenshotController;
    public readonly IViewStateSelection ViewStateSelection;
    public readonly ICamera.GetCameraDelegate GetCamera;
    public readonly IActiveTask ActiveTask;
    public readonly IProjectObjectManager ProjectObjectManager;
    public readonly IProjectObjectController ProjectObjectController;
    public readonly ISelection Selection;
    public readonly ISubSelection SubSelection;
    public readonly IProjectTimeline ProjectTimeline;
    public readonly VALVIDEX.Controller.IProgrammeDataController ProgrammeController;
    public readonly IViewStateSettings Settings;
    public readonly IGisLayerController GisLayerController;
    public readonly IApplicationEvents ApplicationEvents;
    public readonly IOrbitCamera OrbitCamera;
    public readonly ICameraMode CameraMode;
    public readonly ISectionToolController SectionToolController;
    public readonly ISectioningSettings SectionSettings;

    /// <summary>
    /// Thumbnails keyed by view state Guid. They are filled through the screenshot controller's
    /// load callback and removed when their view state is deleted.
    /// </summary>
    public EventfulDictionary<string, Texture2D> Screenshots { get; } = new EventfulDictionary<string, Texture2D>();

    public const int ThumbnailWidth = 400;
    /// <summary>
    /// 400 by 226 is close to a 16:9 aspect (400 / 226 ≈ 1.77).
    /// </summary>
    public const int ThumbnailHeight = 226;

    /// <summary>
    /// The last view state whose visibility was applied, reused for BIM objects that finish loading
    /// afterwards.
    /// </summary>
    private ViewState _currentVisibilityState;
    /// <summary>
    /// Set on the first date range change so that task and date are restored only once.
    /// </summary>
    private bool _initialised;

    public ViewStateController(
        IViewStateDataController dataController,
        IViewStateScreenshotController screenshotController,
        IViewStateSelection viewStateSelection,
        ICamera.GetCameraDelegate getCamera,
        IActiveTask activeTask,
        IProjectObjectManager projectObjectManager,
        IProjectObjectController projectObjectController,
        ISelection selection,
        ISubSelection subSelection,
        IProjectTimeline projectTimeline,
        VALVIDEX.Controller.IProgrammeDataController programmeController,
        IViewStateSettings settings,
        IGisLayerController gisLayerController,
        IApplicationEvents applicationEvents,
        IOrbitCamera orbitCamera,
        ICameraMode cameraMode,
        ISectionToolController sectioningPlane,
        ISectioningSettings sectionSettings)
    {
        DataController = dataController;
        ScreenshotController = screenshotController;
        ViewStateSelection = viewStateSelection;
        GetCamera = getCamera;
        ActiveTask = activeTask;
        ProjectObjectManager = projectObjectManager;
        ProjectObjectController = projectObjectController;
        Selection = selection;
        SubSelection = subSelection;
        ProjectTimeline = projectTimeline;
        ProgrammeController = programmeController;
        Settings = settings;
        GisLayerController = gisLayerController;
        ApplicationEvents = applicationEvents;
        OrbitCamera = orbitCamera;
        CameraMode = cameraMode;
        SectionToolController = sectioningPlane;
        SectionSettings = sectionSettings;

        GisLayerController.OnProjectGisDataCreated += OnProjectGisDataCreated;
        ApplicationEvents.OnApplicationClosed += SetLocalViewState;

        ProjectTimeline.ProjectDateRange.OnValueChanged += OnDateRangeChanged;
        ProjectObjectController.OnProjectObjectLoaded += OnProjectObjectCreated;

        DataController.OnViewStateScreenshotData += OnViewStateScreenshotData;
        DataController.OnViewStateDeleteData += OnViewStateDeleteData;

        // Starts from the default view state, which may be null, so objects loaded before any
        // SetVisibility call still get its visibility.
        _currentVisibilityState = Settings.DefaultViewState.Value;

        // View states that were already loaded raised no screenshot event for this instance, so
        // their screenshots are loaded here.
        foreach (var viewState in DataController.ViewStates.Values)
        {
            if (viewState.ScreenshotData != null)
                OnViewStateScreenshotData(viewState, viewState.ScreenshotData);
        }
    }

    public void Dispose()
    {
        GisLayerController.OnProjectGisDataCreated -= OnProjectGisDataCreated;
        ApplicationEvents.OnApplicationClosed -= SetLocalViewState;

        ProjectTimeline.ProjectDateRange.OnValueChanged -= OnDateRangeChanged;
        ProjectObjectController.OnProjectObjectLoaded -= OnProjectObjectCreated;

        DataController.OnViewStateScreenshotData -= OnViewStateScreenshotData;
        DataController.OnViewStateDeleteData -= OnViewStateDeleteData;
    }

    /// <summary>
    /// Prefers the default view state and falls back to the local one stored at the last close.
    /// Settings.DefaultViewState itself may be null, and so may the result.
    /// </summary>
    ViewState GetCurrentViewState => Settings.DefaultViewState?.Value ?? Settings.LocalViewState.Value;

    private void OnProjectGisDataCreated(ProjectGisData _)
    {
        // Camera and section tool are restored when GIS project data is created, while task and
        // date wait for the first date range change.
        SetCameraPosition(GetCurrentViewState);
        SetSectionTool(GetCurrentViewState);
    }

    private void OnDateRangeChanged()
    {
        // Later date range changes leave the current task and date alone.
        if (!_initialised)
        {
            SetTask(GetCurrentViewState);
            SetDateTime(GetCurrentViewState);
            _initialised = true;
        }
    }

    public void CreateNewViewState(string name, Action onCreated = null)
    {
        // Everything except the camera transform is read now, before the screenshot callback runs,
        // so those values describe the moment of the call.
        var taskRef = GetTask();
        var timeReference = GetTimeReference();
        var visibilityData = GetVisibilityData();

        var orthographicSize = GetCamera().GetOrthographicSize();
        var isOrthographic = CameraMode.IsOrthographic.Value;
        var isOrbitMode = CameraMode.ControlMode.Value == CameraControlMode.Orbit;
        var orbitTarget = OrbitCamera.TargetWorldPosition.ToVbPosition();
        var createDate = DateTime.Now.ToString();
        VbTransform sectionToolTransform = SectionToolController.GetSectionToolTransform;

        GetCamera().CreateScreenshot(ThumbnailWidth, ThumbnailHeight, delegate (VbTransform _, RenderTexture texture)
        {
            // The camera transform, unlike the other values, is read only when the screenshot
            // callback runs.
            var createData = new ViewStateCreateData(name, taskRef, timeReference,
                GetCamera().GetCameraTransform(), orthographicSize, isOrthographic, isOrbitMode, orbitTarget, createDate, sectionToolTransform);
            var guid = DataController.CreateNewViewState(createData, visibilityData);

            // Make sure you do onCreated before OnViewStateScreenshotData gets called to load in the new viewState
            onCreated?.Invoke();
            // The data controller's CreateNewViewStateScreenshot is passed as the callback that
            // receives the result for this guid.
            ScreenshotController.CreateNewViewStateScreenshot(guid, texture, DataController.CreateNewViewStateScreenshot);
        });
    }

    private void OnViewStateScreenshotData(ViewState viewState, ViewStateScreenshotData data) =>
        ScreenshotController.LoadViewStateScreenshot(viewState.Guid, data, (guid, texture) => Screenshots[guid] = texture);

    private void OnViewStateDeleteData(ViewState viewState)
    {
        // Deleting the view state that is the default also clears the default, so it no longer
        // points at a removed entry.
        if (Settings.DefaultViewState.Value != null && Settings.DefaultViewState.Value.Guid == viewState.Guid)
            Settings.DefaultViewState.Value = null;
        ViewStateSelection.Remove(viewState);
        Screenshots.Remove(viewState.Guid);
        ScreenshotController.DeleteViewStateScreenshot(viewState.Guid);
    }

    private TaskReference GetTask()
    {
        return TaskReference.FromTask(ActiveTask.Value);
    }

    private ProgrammeTimeReference GetTimeReference()
    {
        return ProgrammeTimeReference.CreateReference(ProgrammeController.CurrentProgramme, ProjectTimeline.CurrentDateTime.Value);
    }

    private List<ViewStateVisibilityData> GetVisibilityData()
    {
        var list = new List<ViewStateVisibilityData>();

        foreach (var bimModel in ProjectObjectManager.BimInstances)
        {
            // Takes the instance indices currently on for the controller's visibility mask and
            // converts them to entity IDs, recorded per model GUID.
            var onIdxs = bimModel.ModelLinker.VisibilityMaskSet.GetOnInstances(ProjectObjectModelLinker.VisibilityMaskForController);
            var entityIds = new HashSet<int>();
            bimModel.ModelLinker.InstanceIdsToEntityIds(onIdxs, entityIds);

            list.Add(new ViewStateVisibilityData(bimModel.Data.GUID, entityIds));
        }

        return list;
    }

    public void SetViewState(ViewState viewState)
    {
        // Camera first, then visibility, task, date and section tool. Each step checks its own
        // preconditions and skips without error when they fail.
        SetCameraPosition(viewState);
        SetVisibility(viewState);

        SetTask(viewState);
        SetDateTime(viewState);
        SetSectionTool(viewState);
    }

    public void SetViewStateWithPrefs(ViewState viewState)
    {
        // Each part is gated by its own settings flag, so with every flag off nothing changes.
        if (Settings.CameraPosition.Value)
            SetCameraPosition(viewState);
        if (Settings.VisbilitySet.Value)
            SetVisibility(viewState);
        if (Settings.Task.Value)
            SetTask(viewState);
        if (Settings.Date.Value)
            SetDateTime(viewState);
        if (Settings.SectionTool.Value)
            SetSectionTool(viewState);
    }

    public void SetCameraPosition(ViewState viewState)
    {
        // Also covers null, so a missing default or local view state makes this a no-op.
        if (!IsCameraTransformValid(viewState))
            return;

        // When the mode view is hidden, the saved control mode is ignored and RTS is used.
        var cameraMode = CameraMode.IsModeViewVisible.Value ? viewState.CameraControlMode : CameraControlMode.RTS;

        CameraMode.IsOrthographic.SetValue(viewState.IsOrthographic);
        CameraMode.ControlMode.SetValue(cameraMode);
        OrbitCamera.SetOrthographicSize(viewState.OrthographicSize);
        // A NaN component marks an absent orbit target, and the current target is then left as it
        // is.
        if (viewState.OrbitTarget.HasAnyNaN == false)
        {
            // Deferred through DelayCall.AddUnique, so the camera is checked again for destruction
            // before the target is set.
            DelayCall.AddUnique(() =>
            {
                if (OrbitCamera.IsNullOrDestroyed() == false)
                    OrbitCamera.TargetWorldPosition = viewState.OrbitTarget.ToWorldPosition();
            });
        }

        GetCamera().FocusToCameraLocation(viewState.CameraTransform.Position, viewState.CameraTransform.Rotation);
    }

    public void SetVisibility(ViewState viewState)
    {
        // Recorded even when the state has no BIM data. OnProjectObjectCreated then skips such
        // empty states.
        _currentVisibilityState = viewState;

        // With no BIM visibility data, the visibility of the models already loaded is left
        // untouched.
        if (viewState.BimVisibility.IsNullOrEmpty())
            return;

        foreach (var bimModel in ProjectObjectManager.BimInstances)
        {
            SetVisibility(bimModel, viewState);
        }
   }

    private void SetVisibility(IProjectObject projectObject, ViewState viewState)
    {
        // Models are matched by GUID. A model listed in the view state has its saved entities
        // shown, and a model missing from it is hidden entirely for the controller mask.
        var bimModel = viewState.BimVisibility.Find(bimModel => 
            bimModel.ProjectObjectId == projectObject.Data.GUID);

        if (bimModel != null)
        {
            var pooledIndices = PooledList<int>.Acquire();
            projectObject.ModelLinker.EntityIdsToInstanceIds(bimModel.EntityIds, pooledIndices);
            projectObject.ModelLinker.SetInstancesShown(
                ProjectObjectModelLinker.VisibilityMaskForController,
                pooledIndices,
                true);
        }
        else
        {
            projectObject.ModelLinker.Hide(ProjectObjectModelLinker.VisibilityMaskForController);
        }
    }

    private void OnProjectObjectCreated(IProjectObject projectObject)
    {
        // Applied only when the visibility setting is on and the current state has BIM data. The
        // work is deferred with DelayCall.
        if (Settings.VisbilitySet.Value && _currentVisibilityState != null && !_currentVisibilityState.BimVisibility.IsNullOrEmpty())
        {
            DelayCall.AddUnique(() =>
            {
                SetVisibility(projectObject, _currentVisibilityState);
            });
        }
    }

    public void SetTask(ViewState viewState)
    {
        // Applies only if the saved task reference belongs to the current programme and its task
        // ID is still in that programme's task map.
        if (IsTaskValid(viewState) && 
            ProgrammeController.CurrentProgramme.TaskMap.TryGetValue(viewState.TaskReference.UniqueTaskId, out var task))
        {
            ActiveTask.SetValue(task);
        }
    }

    public void SetDateTime(ViewState viewState)
    {
        // dateTime is only meaningful when the check passes, since it is filled by the TryParse
        // inside IsDateTimeValid.
        if (IsDateTimeValid(viewState, out var dateTime))
        {
            ProjectTimeline.CurrentDateTime.SetValue(dateTime);
        }
    }

    public void SetSectionTool(ViewState viewState)
    {
        // A saved section tool is placed. Without one, an active clip is cleared; otherwise
        // nothing changes.
        if (viewState.HasSectionTool)
        {
            viewState.SectionToolTransform.ToUnity(out var toolPosition, out var toolRotation);

            SectionToolController.SetSectionToolTransform(toolPosition, toolRotation);
        }
        else if (SectionSettings.IsClipping)
        {
            SectionToolController.ClearTool();
        }
    }

    private bool IsCameraTransformValid(ViewState viewState)
    {
        if (viewState == null)
            return false;
        _ = viewState.CameraTransform; // This will throw if malformed
        return true;
    }

    private bool IsTaskValid(ViewState viewState)
    {
        return viewState.TaskReference != null &&
               ProgrammeController.CurrentProgramme != null &&
               viewState.TaskReference.ProgrammeGuid == ProgrammeController.CurrentProgramme.UniqueId;
    }

    private bool IsDateTimeValid(ViewState viewState, out DateTime dateTime)
    {
        dateTime = default;
        // All of these must hold: the reference exists, its programme matches the current one, the
        // string parses, and the date lies between the programme's start and finish inclusive. For
        // example, a date one day after the finish is rejected and the timeline stays where it is.
        return viewState.ProgrammeTimeReference != null &&
               ProgrammeController.CurrentProgramme != null &&
               viewState.ProgrammeTimeReference.ProgrammeGuid == ProgrammeController.CurrentProgramme.UniqueId &&
               DateTime.TryParse(viewState.ProgrammeTimeReference.DateTime, out dateTime) &&
               dateTime >= ProgrammeController.CurrentProgramme.StartDateTime &&
               dateTime <= ProgrammeController.CurrentProgramme.FinishDateTime;
    }

    /// <summary>
    /// Runs on application close. The three leading string arguments are empty, and BIM visibility
    /// is not recorded.
    /// </summary>
    public void SetLocalViewState()
    {
        var taskRef = GetTask();
        var timeReference = GetTimeReference();

        var cameraTransform = GetCamera().GetCameraTransform();
        var orthographicSize = GetCamera().GetOrthographicSize();
        var isOrthographic = CameraMode.IsOrthographic.Value;
        var isOrbitMode = CameraMode.ControlMode.Value == CameraControlMode.Orbit;
        var orbitTarget = OrbitCamera.TargetWorldPosition.ToVbPosition();
        var sectionToolTransform = SectionToolController.GetSectionToolTransform;

        ViewState viewState = new ViewState(string.Empty, string.Empty, string.Empty, taskRef, timeReference,
            cameraTransform, orthographicSize, isOrthographic, isOrbitMode, orbitTarget, sectionToolTransform);
        Settings.LocalViewState.Value = viewState;
    }
}
