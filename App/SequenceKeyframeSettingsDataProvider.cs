/*
 * Builds the Sequence Keyframe panel for the selected keyframes of the active sequence and carries
 * out its actions. ProvideData stores the targets, picks the settings type and fills its actions.
 * It then listens to the camera and project-time clipboards so the panel is repopulated when
 * copied data changes, and Dispose drops those listeners. A single keyframe gets Delete, Copy,
 * Update and Paste, a single non-camera keyframe also gets a project-time picker, and several
 * keyframes get only Delete. Edits remove the value stored at the keyframe's time and write the
 * new value at that same time.
 */
using Deets;
using System;
using System.Collections.Generic;
using UnityEngine.Events;

public class SequenceKeyframeSettingsDataProvider : IInspectorDataProvider, IDisposable
{
    public readonly ISequenceKeyframeDeleteController DeleteController;
    public readonly ISequencesDataController SequencesDataController;
    public readonly IActiveSequence ActiveSequence;
    public readonly VALVIDEX.Controller.IProgrammeDataEventController EventController;
    public readonly IMainCamera MainCamera;
    public readonly IProjectTimeline ProjectTimeline;

    private NamedAction _deleteAction;
    private readonly NamedAction CopyAction;
    private readonly NamedAction PasteAction;
    private readonly NamedAction UpdateAction;

    public Feature Feature => Features.Sequences;

    private List<SequenceKeyframe> _sequenceKeyframes = new List<SequenceKeyframe>();
    private InspectorData _currentData;

    /// <summary>
    /// This is null unless exactly one keyframe is selected, which makes the single-keyframe
    /// handlers return without acting.
    /// </summary>
    private SequenceKeyframe PrimaryKeyframe => _sequenceKeyframes.Count == 1 ? _sequenceKeyframes[0] : null;

    public SequenceKeyframeSettingsDataProvider(
        ISequenceKeyframeDeleteController deleteController,
        ISequencesDataController sequencesDataController,
        IActiveSequence activeSequence,
        VALVIDEX.Controller.IProgrammeDataEventController programmeController,
        IMainCamera mainCamera,
        IProjectTimeline projectTimeline)
    {
        DeleteController = deleteController;
        SequencesDataController = sequencesDataController;
        ActiveSequence = activeSequence;
        EventController = programmeController;
        MainCamera = mainCamera;
        ProjectTimeline = projectTimeline;

        PasteAction = new NamedAction("Paste Keyframe", OnPaste);
        CopyAction = new NamedAction("Copy Keyframe", OnCopy);
        UpdateAction = new NamedAction("Update Keyframe", OnUpdate);
    }
    public void Dispose()
    {
        Clipboard<SequencesController.SequenceCameraKeyframeCopyData>.OnDataChanged -= RefreshView;
        Clipboard<SequencesController.SequenceProjectTimeCopyData>.OnDataChanged -= RefreshView;
    }

    public void ProvideData(InspectorData data)
    {
        _currentData = data;
        // Listeners are removed before the target check, so a target that does not convert leaves
        // none attached, and repeated calls do not stack them.
        Clipboard<SequencesController.SequenceCameraKeyframeCopyData>.OnDataChanged -= RefreshView;
        Clipboard<SequencesController.SequenceProjectTimeCopyData>.OnDataChanged -= RefreshView;

        if (!data.Targets.TryConvertAll(out _sequenceKeyframes))
        {
            return;
        }

        // GetSettingsData can return null, which PopulateView ignores.
        var currentData = new EventfulValue<SequenceKeyframeSettingsData>(GetSettingsData());
        PopulateView(currentData.Value);

        Clipboard<SequencesController.SequenceCameraKeyframeCopyData>.OnDataChanged += RefreshView;
        Clipboard<SequencesController.SequenceProjectTimeCopyData>.OnDataChanged += RefreshView;
    }

    private SequenceKeyframeSettingsData GetSettingsData()
    {
        if (ActiveSequence.Value == null || _sequenceKeyframes.IsNullOrEmpty())
        {
            return null;
        }

        // For example, one non-camera keyframe gets the picker subclass, while one camera keyframe
        // or any multi-selection gets the base type.
        SequenceKeyframeSettingsData settingsData =
            _sequenceKeyframes.Count == 1 && PrimaryKeyframe is not SequenceCameraKeyframe
                ? _currentData.GetOrCreate<SequenceProjectTimeKeyframeSettingsData>()
                : _currentData.GetOrCreate<SequenceKeyframeSettingsData>();

        return settingsData;
    }

    private void RefreshView()
    {
        // A clipboard change that arrives before the first ProvideData call has no inspector data
        // to refresh.
        if (_currentData == null)
        {
            return;
        }

        var currentData = new EventfulValue<SequenceKeyframeSettingsData>(GetSettingsData());

        PopulateView(currentData.Value);
        // Unlike ProvideData, a refresh raises the value-changed event so the panel redraws with
        // the new Paste state.
        currentData.InvokeOnValueChanged();
    }

    private void PopulateView(SequenceKeyframeSettingsData data)
    {
        if (ActiveSequence.Value == null || _sequenceKeyframes.IsNullOrEmpty() || data == null)
        {
            return;
        }

        // Delete is rebuilt on every population so its label follows the current count.
        InitializeDeleteAction();

        // Multi-selections show only Delete, because Copy, Update and Paste each act on one
        // keyframe.
        if (_sequenceKeyframes.Count > 1)
        {
            data.Actions.SetContents(new[] { _deleteAction });
            return;
        }

        if (data is SequenceProjectTimeKeyframeSettingsData projectTimeData)
        {
            HandleProjectTimeKeyframe(projectTimeData);
        }

        SetSingleKeyframeActions(data);
    }

    private void InitializeDeleteAction()
    {
        // For example, three keyframes give "Delete Keyframes" and one keyframe gives "Delete
        // Keyframe".
        string pluralSuffix = _sequenceKeyframes.Count > 1 ? "s" : "";
        _deleteAction = new NamedAction($"Delete Keyframe{pluralSuffix}", OnDeleteSelectedKeyframes);
        Feature.Enforce(ref _deleteAction);
    }

    private void HandleProjectTimeKeyframe(SequenceProjectTimeKeyframeSettingsData data)
    {
        // The frame is looked up by the keyframe's own time, and its ProjectTime seeds a picker
        // bounded by the current programme's start and finish.
        ActiveSequence.Value.ProjectTimes.TryGetExact(PrimaryKeyframe.DateTime, out var projectFrame);

        data.ProjectTime = new PickerFieldData(
            new PickerFieldDateData(
                projectFrame.ProjectTime,
                EventController.CurrentProgramme.StartDateTime,
                EventController.CurrentProgramme.FinishDateTime));

        // A picker change writes the new project time at this keyframe's time.
        data.ProjectTime.DateData.Value.OnValueChangedTo += OnDateTimeChanged;

        Feature.Enforce(data)?.AddReadonly(nameof(data.ProjectTime));
    }

    private void SetSingleKeyframeActions(SequenceKeyframeSettingsData data)
    {
        // Paste is possible only when the clipboard for this keyframe's kind holds data; any other
        // keyframe kind can never paste.
        bool canPaste = PrimaryKeyframe switch
        {
            SequenceCameraKeyframe _ => Clipboard<SequencesController.SequenceCameraKeyframeCopyData>.Data.HasData,
            SequenceProjectTimeKeyframe _ => Clipboard<SequencesController.SequenceProjectTimeCopyData>.Data.HasData,
            _ => false
        };

        // The Paste entry stays in the list whether or not there is anything to paste.
        var pasteAction = PasteAction.WithoutActionIf(!canPaste);

        data.Actions.SetContents(new[] { _deleteAction, CopyAction, UpdateAction, pasteAction });
    }

    private void OnDateTimeChanged(DateTime newProjectTime)
    {
        if (ActiveSequence.Value == null || PrimaryKeyframe == null)
        {
            return;
        }

        string guid = ActiveSequence.Value.guid;
        SetKeyframeDateTime(guid, PrimaryKeyframe.DateTime, newProjectTime);
    }

    private void OnDeleteSelectedKeyframes()
    {
        if (ActiveSequence.Value == null || _sequenceKeyframes.IsNullOrEmpty())
        {
            return;
        }

        DeleteController.RequestDelete(_sequenceKeyframes);
    }

    private void OnCopy()
    {
        if (PrimaryKeyframe == null || ActiveSequence.Value == null)
        {
            return;
        }

        switch (PrimaryKeyframe)
        {
            case SequenceCameraKeyframe cameraKeyframe:
                HandleCameraCopy(cameraKeyframe);
                break;
            case SequenceProjectTimeKeyframe projectTimeKeyframe:
                HandleProjectTimeCopy(projectTimeKeyframe);
                break;
        }
    }

    private void HandleCameraCopy(SequenceCameraKeyframe keyframe)
    {
        var sequence = ActiveSequence.Value;

        // A result above -1 counts as found. Both a position and a rotation frame must exist
        // exactly at the keyframe's time, otherwise the clipboard is left unchanged.
        if (sequence.Positions.TryGetExact(keyframe.DateTime, out var positionFrame) > -1 &&
            sequence.Rotations.TryGetExact(keyframe.DateTime, out var rotationFrame) > -1)
        {
            Clipboard<SequencesController.SequenceCameraKeyframeCopyData>.Data =
                new SequencesController.SequenceCameraKeyframeCopyData
                {
                    Position = positionFrame.Position,
                    Rotation = rotationFrame.Rotation
                };
        }
    }

    private void HandleProjectTimeCopy(SequenceProjectTimeKeyframe keyframe)
    {
        var sequence = ActiveSequence.Value;

        if (sequence.ProjectTimes.TryGetExact(keyframe.DateTime, out var projectTimeFrame) > -1)
        {
            Clipboard<SequencesController.SequenceProjectTimeCopyData>.Data =
                new SequencesController.SequenceProjectTimeCopyData
                {
                    ProjectTime = projectTimeFrame.ProjectTime
                };
        }
    }

    private void OnPaste()
    {
        if (ActiveSequence.Value == null || PrimaryKeyframe == null)
        {
            return;
        }

        string guid = ActiveSequence.Value.guid;

        switch (PrimaryKeyframe)
        {
            case SequenceCameraKeyframe _:
                PasteCameraData(guid);
                break;

            case SequenceProjectTimeKeyframe _:
                PasteProjectTimeData(guid);
                break;
        }
    }

    private void PasteCameraData(string guid)
    {
        var copiedCamera = Clipboard<SequencesController.SequenceCameraKeyframeCopyData>.Data;

        // The old transform at this time is removed first, so the keyframe keeps its time while
        // its position and rotation are replaced.
        SequencesDataController.RemoveTransform(guid, PrimaryKeyframe.DateTime);
        SequencesDataController.Transform(
            guid,
            PrimaryKeyframe.DateTime,
            new VbTransform(copiedCamera.Position, copiedCamera.Rotation));
    }

    private void OnUpdate()
    {
        if (PrimaryKeyframe == null || ActiveSequence.Value == null)
        {
            return;
        }

        string guid = ActiveSequence.Value.guid;

        switch (PrimaryKeyframe)
        {
            case SequenceCameraKeyframe _:
                {
                    // Update captures the main camera's current transform and stores it in place
                    // of the keyframe's transform at the same time.
                    var vbTransform = VbTransformExtensions.From(MainCamera.Camera);
                    SequencesDataController.RemoveTransform(guid, PrimaryKeyframe.DateTime);
                    SequencesDataController.Transform(
                        guid,
                        PrimaryKeyframe.DateTime,
                        vbTransform);
                    break;
                }

            case SequenceProjectTimeKeyframe _:
                SequencesDataController.RemoveProjectTime(guid, PrimaryKeyframe.DateTime);
                // The timeline's current date becomes this keyframe's project time.
                SequencesDataController.ProjectTime(guid, PrimaryKeyframe.DateTime, ProjectTimeline.CurrentDateTime);
                break;
        }
    }

    private void PasteProjectTimeData(string guid)
    {
        // The keyframe's own time must lie within the current programme's start and finish,
        // otherwise the paste does nothing.
        if (!IsValidDateTime(PrimaryKeyframe.DateTime))
        {
            return;
        }

        var copiedProjectTime = Clipboard<SequencesController.SequenceProjectTimeCopyData>.Data;

        SetKeyframeDateTime(guid, PrimaryKeyframe.DateTime, copiedProjectTime.ProjectTime);
    }

    private void SetKeyframeDateTime(string guid, DateTime keyframeDate, DateTime keyframeProjectDate)
    {
        // Both picker edits and pastes reach this method, so the state is checked again here.
        if (ActiveSequence.Value == null || PrimaryKeyframe == null)
        {
            return;
        }

        SequencesDataController.RemoveProjectTime(guid, keyframeDate);
        SequencesDataController.ProjectTime(guid, keyframeDate, keyframeProjectDate);
    }

    private bool IsValidDateTime(DateTime dateTime)
    {
        if (EventController.CurrentProgramme == null)
        {
            return false;
        }
        var percentage = DateTimeExtensions.InverseLerp(EventController.CurrentProgramme.StartDateTime,
            EventController.CurrentProgramme.FinishDateTime, dateTime);
        // For example, with a programme running from day 0 to day 10, day 5 gives 0.5 and passes,
        // while day 12 gives 1.2 and fails. Both bounds themselves pass.
        return percentage >= 0 && percentage <= 1.0;
    }
}
