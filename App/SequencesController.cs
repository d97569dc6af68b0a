/*
 * Edits a sequence's camera and project-time keyframes on a timeline, plays them back, and can
 * export the playback as a recording. SequenceEditor subscribes to the view, the data controller
 * and the selection, and rebuilds every trackbar item whenever the editing sequence's keyframes
 * change. Each rebuilt item gets drag handling from KeyframeDragger, which moves a selected group
 * by one shared, clamped offset and then rewrites the keys through the data controller. When the
 * playhead time changes, KeyframeInterpolator writes the interpolated camera transform and project
 * time. Playback is a coroutine that advances the playhead each frame, and export wraps that
 * playback with the recording controller.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using Unity.Mathematics;
using UnityEngine;

public class SequencesController
{
    #region SerialisationData

    /// <summary>
    /// Position and rotation data for a camera keyframe. HasData is true only when both Position
    /// and Rotation differ from their default values, and JsonIgnore keeps it out of Newtonsoft
    /// output.
    /// </summary>
    public struct SequenceCameraKeyframeCopyData
    {
        public VbPosition Position;
        public VbRotation Rotation;

        [JsonIgnore] public readonly bool HasData => (Position != default) && (Rotation != default);
    }

    /// <summary>
    /// Project-time data for a keyframe. HasData is false when ProjectTime is default(DateTime),
    /// and JsonIgnore keeps the flag out of the serialised JSON.
    /// </summary>
    public struct SequenceProjectTimeCopyData
    {
        public DateTime ProjectTime;

        [JsonIgnore] public readonly bool HasData => ProjectTime != default;
    }

    #endregion

    #region Dragger

    /// <summary>
    /// Gives a trackbar item drag behaviour that moves it together with the other selected items,
    /// and asks the user to confirm before any keyframe data is changed.
    /// </summary>
    public class KeyframeDragger : IKeyframeDragger
    {
        public readonly ISequencesDataController DataController;

        public KeyframeDragger(ISequencesDataController dataController) => DataController = dataController;

        /// <summary>
        /// Registers three handlers on the target, and they share the captured allItems. Begin
        /// builds the group and previews the move, dragging rebuilds the group and re-previews from
        /// the stored positions, and end opens the confirmation dialog. The dialog's Move button
        /// rewrites the keys in the data controller, and both of its buttons put the anchors back
        /// at the stored ViewPos.
        /// </summary>
        public void ConfigureItemDrag(Sequence editingSequence, ISequencesViewTrackBarItem target, bool isCamera,
            string headingText, Func<ISequencesViewTrackBarItem, List<ISequencesViewTrackBarItem>> getItems)
        {
            // Stays null until OnBeginDragging runs, so a dragging or end event that arrives
            // without a begin for this target does nothing.
            ICollection<ISequencesViewTrackBarItem> allItems = null;

            target.OnBeginDragging += drag =>
            {
                // Find items
                var items = getItems(target);

                // Get all items
                allItems = GetAllItems(items, target);

                // Drag
                DragItems(allItems, drag);
            };

            target.OnDragging += drag =>
            {
                if (allItems.IsNullOrEmptyT()) return;

                // Find items
                var items = getItems(target);

                // Get all items
                allItems = GetAllItems(items, target);

                // Drag all
                DragItems(allItems, drag);
            };

            target.OnEndDragging += drag =>
            {
                if (allItems.IsNullOrEmptyT()) return;

                // Drag items
                var actualDrag = DragItems(allItems, drag);

                // Show are you sure dialog
                var dialog = IPopupFactory<IUserInputView>.Create();
                // The count in the title is taken from the group as it stood at the final drag
                // event.
                dialog.Title = $"Move {allItems.Count} {headingText}?";
                dialog.AddButton("Move",
                    () =>
                    {
                        // Remove old keys
                        RemoveOldKeys(editingSequence, isCamera, allItems);

                        // Add new keys, shifting along by the drag
                        AddNewKeys(editingSequence, isCamera, allItems, actualDrag);

                        // Reset item positions
                        RevertItemPositions(allItems);
                    }, false, false, true);
                dialog.AddCancelButton("Cancel", () => RevertItemPositions(allItems));
            };
        }

        /// <summary>
        /// DragItem only moves anchors and never writes ViewPos, so resetting each anchor to
        /// ViewPos fully undoes the visual preview.
        /// </summary>
        private static void RevertItemPositions(ICollection<ISequencesViewTrackBarItem> allItems)
        {
            foreach (var item in allItems) item.SetAnchor(item.SequenceKeyframe.ViewPos);
        }

        /// <summary>
        /// Copies the selected items and appends the trigger item if it is missing. An item dragged
        /// while another one is selected therefore moves along with the selection, for example
        /// selection {A} plus trigger B gives {A, B}.
        /// </summary>
        private ICollection<ISequencesViewTrackBarItem> GetAllItems(ICollection<ISequencesViewTrackBarItem> items,
            ISequencesViewTrackBarItem trigger)
        {
            var allItems = new List<ISequencesViewTrackBarItem>(items);
            if (!allItems.Contains(trigger)) allItems.Add(trigger);

            return allItems;
        }

        /// <summary>
        /// Each item can only shrink the offset's magnitude, so the whole group moves by the
        /// smallest offset every member allows. Example: items at 0.2 and 0.9 with a drag of +0.3
        /// give 0.3 and then 0.1, so both items move by 0.1. The value returned is the offset
        /// actually applied.
        /// </summary>
        private float DragItems(ICollection<ISequencesViewTrackBarItem> allItems, float drag)
        {
            // Find max drag
            foreach (var item in allItems)
            {
                // Each try measures from the item's stored ViewPos, so the drag value is always
                // the total offset since the drag began, not a per-frame delta.
                var actualDrag = TryDragItem(item, drag);
                if (Mathf.Abs(actualDrag) < Mathf.Abs(drag)) drag = actualDrag;
            }

            // Move
            foreach (var item in allItems) DragItem(item, drag);
            return drag;
        }

        private float TryDragItem(ISequencesViewTrackBarItem item, float drag)
        {
            // Clamp to min or max
            var viewPos = item.SequenceKeyframe.ViewPos;
            // Clamps the target position to [0, 1] and returns the offset that reaches it.
            // Example: viewPos 0.9 with drag 0.3 clamps to 1.0 and returns 0.1.
            return Mathf.Clamp01(viewPos + drag) - viewPos;
        }

        /// <summary>
        /// Moves only the item's on-screen anchor. The keyframe's ViewPos and DateTime stay as they
        /// were until the move is confirmed.
        /// </summary>
        private void DragItem(ISequencesViewTrackBarItem item, float actualDrag)
        {
            var newViewPos = item.SequenceKeyframe.ViewPos + actualDrag;
            item.SetAnchor(newViewPos);
        }

        /// <summary>
        /// Keys are removed by the sequence guid and each item's original DateTime, from the camera
        /// transforms or the project times depending on isCamera.
        /// </summary>
        private void RemoveOldKeys(Sequence editingSequence, bool isCamera,
            ICollection<ISequencesViewTrackBarItem> allItems)
        {
            foreach (var item in allItems)
                if (isCamera)
                    DataController.RemoveTransform(editingSequence.guid, item.SequenceKeyframe.DateTime);
                else
                    DataController.RemoveProjectTime(editingSequence.guid, item.SequenceKeyframe.DateTime);
        }

        /// <summary>
        /// The new time is derived from the original ViewPos plus the confirmed offset. A camera
        /// key is re-added only when both a position and a rotation are found at exactly the old
        /// time, and a result above -1 from TryGetExact counts as found.
        /// </summary>
        private void AddNewKeys(Sequence editingSequence, bool isCamera,
            ICollection<ISequencesViewTrackBarItem> allItems, float actualDrag)
        {
            foreach (var item in allItems)
            {
                var oldTime = item.SequenceKeyframe.DateTime;
                var newTime = SequencesView.GetDateTimeFromViewPos(item.SequenceKeyframe.ViewPos + actualDrag);

                if (isCamera)
                {
                    if (editingSequence.Positions.TryGetExact(oldTime, out var oldPosition) > -1 &&
                        editingSequence.Rotations.TryGetExact(oldTime, out var oldRotation) > -1)
                        DataController.Transform(editingSequence.guid, newTime,
                            new VbTransform(oldPosition.Position, oldRotation.Rotation));
                }
                else
                {
                    if (editingSequence.ProjectTimes.TryGetExact(oldTime, out var oldProjectTime) > -1)
                        DataController.ProjectTime(editingSequence.guid, newTime, oldProjectTime.ProjectTime);
                }
            }
        }
    }

    #endregion

    #region Interpolator

    /// <summary>
    /// Turns a time on the sequence timeline into values: it sets the project timeline's current
    /// date-time and the main camera's transform.
    /// </summary>
    public class KeyframeInterpolator : IKeyframeInterpolator
    {
        public readonly IProjectTimeline ProjectTimeline;
        public readonly IMainCamera MainCamera;

        public KeyframeInterpolator(IProjectTimeline projectTimeline, IMainCamera mainCamera)
        {
            ProjectTimeline = projectTimeline;
            MainCamera = mainCamera;
        }

        /// <summary>
        /// Before the first key the first key's value is used, and inside a segment the value is
        /// interpolated between its two keys. At or past the last key the loop ends with
        /// sequenceIndex equal to Count - 1 and the last value is used. A single key skips the loop
        /// and that key is used, while an empty list sets nothing, because 0 never equals -1.
        /// </summary>
        public void InterpolateProjectTime(DateTime dateTime, KeyFrameList<ProjectTimeKeyFrame> projectTimes)
        {
            var sequenceIndex = 0;

            // Before the first key the project time holds at the first key's value.
            if (projectTimes.Count > 0 && dateTime < (DateTime)projectTimes[0].DateTime)
            {
                ProjectTimeline.CurrentDateTime.Value = projectTimes[0].ProjectTime;
                return;
            }

            // The index is declared outside the loop so the edge check below can tell whether any
            // segment matched. A break always leaves the index below Count - 1.
            for (; sequenceIndex < projectTimes.Count - 1; sequenceIndex++)
            {
                var projectTimeA = projectTimes[sequenceIndex];
                var projectTimeB = projectTimes[sequenceIndex + 1];
                var keyFrameA = projectTimeA.DateTime;
                var keyFrameB = projectTimeB.DateTime;
                var start = (DateTime)keyFrameA;
                var end = (DateTime)keyFrameB;

                // Segments are half-open, so a time exactly on a key belongs to the segment that
                // starts there. A time exactly on the last key matches no segment and falls to the
                // edge case.
                if (start <= dateTime && dateTime < end)
                {
                    var t = DateTimeExtensions.InverseLerp(start, end, dateTime);
                    var newProjectTime =
                        Interpolators.ProjectTimeInterpolator.InterpolateFrames(projectTimeA, projectTimeB, t);
                    ProjectTimeline.CurrentDateTime.Value = newProjectTime.ProjectTime;
                    break;
                }
            }

            // Catch edge
            if (sequenceIndex == projectTimes.Count - 1)
                // Use last known, because no more
                ProjectTimeline.CurrentDateTime.Value = projectTimes[sequenceIndex].ProjectTime;
        }

        /// <summary>
        /// Both lists must be non-empty. Positions decide the segment, and rotations are read at
        /// the same indices, so the two tracks are paired by index rather than by time.
        /// </summary>
        public void InterpolateCamera(DateTime dateTime, KeyFrameList<PositionKeyFrame> positions,
            KeyFrameList<RotationKeyFrame> rotations)
        {
            if (positions.Count <= 0 || rotations.Count <= 0) return; //No Keyframe End Set

            if (positions.Count > 0 && dateTime < (DateTime)positions[0].DateTime)
            {
                SetCameraTransform(positions[0].Position, rotations[0].Rotation);
                return;
            }

            int sequenceIndex;
            for (sequenceIndex = 0; sequenceIndex < positions.Count - 1; sequenceIndex++)
            {
                var positionA = positions[sequenceIndex];
                var positionB = positions[sequenceIndex + 1];

                var keyFrameA = positionA.DateTime;
                var keyFrameB = positionB.DateTime;

                var start = (DateTime)keyFrameA;
                var end = (DateTime)keyFrameB;

                if (start <= dateTime && dateTime < end)
                {
                    // These neighbours are the control points for the spline's tangents. Example
                    // with 4 keys: segment 0 has no first and uses positions[2] as last, while
                    // segment 2 uses positions[1] as first and has no last, because 2 < 2 fails.
                    PositionKeyFrame first = null; // First
                    PositionKeyFrame last = null; // Final

                    // Get nearby key frames
                    if (sequenceIndex > 0) first = positions[sequenceIndex - 1];
                    if (sequenceIndex < positions.Count - 2) last = positions[sequenceIndex + 2];

                    var t = DateTimeExtensions.InverseLerp(start, end, dateTime);
                    // Position follows a cubic Hermite spline through the neighbouring keys, while
                    // rotation is interpolated only between the pair of rotations at the segment's
                    // indices.
                    var newPosition = CubicHermiteSpline(t, first, positionA, positionB, last);

                    // Get new interpolated rotation ...
                    var newRotation =
                        Interpolators.RotationInterpolator.InterpolateFrames(rotations[sequenceIndex],
                            rotations[sequenceIndex + 1], t);

                    // Set transform
                    SetCameraTransform(newPosition, newRotation.Rotation);

                    break;
                }
            }

            // Catch edge
            if (sequenceIndex == positions.Count - 1)
                // Use last known, because no more.
                SetCameraTransform(positions[sequenceIndex].Position, rotations[sequenceIndex].Rotation);
        }

        private void SetCameraTransform(VbPosition position, VbRotation rotation)
        {
            // Builds a transform from the two values and applies it straight to the main camera.
            new VbTransform(position, rotation).Apply(MainCamera.Camera, true);
        }

        /// <summary>
        /// Converts the keyframe positions to double3 universe positions, passes missing neighbours
        /// through as null, and converts the spline result back to a VbPosition.
        /// </summary>
        private static VbPosition CubicHermiteSpline(
            double t,
            PositionKeyFrame first,
            PositionKeyFrame start,
            PositionKeyFrame end,
            PositionKeyFrame last)
        {
            double3? f = first?.Position.ToUniversePosition();
            double3 p0 = start.Position.ToUniversePosition();
            double3 p1 = end.Position.ToUniversePosition();
            double3? l = last?.Position.ToUniversePosition();

            return SplineUtilities.CubicHermiteSpline(t, f, p0, p1, l).ToVbPosition();
        }
    }

    #endregion

    #region SequenceEditor

    // SoC: This is to handle changes to the archive, not MOVE
    // MOVE should just provide the api to make these changes, not handle them
    public class SequenceEditor : IDisposable
    {
        /// <summary>
        /// Every collaborator is injected through the constructor and kept read-only, and the
        /// constructor's event subscriptions are undone one by one in Dispose.
        /// </summary>
        public readonly ISequencesView View;
        public readonly ISequencesEvents Events;
        public readonly ISequenceRecordingController RecordingController;
        public readonly ISequencesDataController DataController;
        public readonly IMainCamera MainCamera;
        public readonly IProjectTimeline ProjectTimeline;
        public readonly ISelectionTypeController SelectionType;
        public readonly IKeyframeDragger KeyframeDragger;
        public readonly IKeyframeInterpolator Interpolator;
        public readonly ICoroutineRunner Coroutines;
        public readonly IPreferencesPopup PreferencesPopup;
        public readonly IActiveSequence ActiveSequence;
        public readonly IExportTimelineView ExportTimelineView;
        public readonly IBimCvsPrefs BimCvsPrefs;
        public readonly ISequenceKeyframeSelection Selection;

        /// <summary>
        /// Maps each keyframe object created in AddKeyframeButton to its trackbar item. It turns
        /// selection events into item highlighting and selected keyframes back into draggable
        /// items, and it is cleared on every rebuild.
        /// </summary>
        private readonly Dictionary<SequenceKeyframe, ISequencesViewTrackBarItem> _sequenceKeyframes = new();

        /// <summary>
        /// Holds the distinct keyframe times from both tracks, sorted ascending after each rebuild.
        /// Next/previous keyframe navigation steps through this list.
        /// </summary>
        private readonly List<DateTime> CurrentDateTimes = new();
        /// <summary>
        /// Non-null only while an export is running. StartExport sets it and StopExport clears it.
        /// </summary>
        private ISequenceRecordingView _recordingView;
        private DateTime _recordingStartTime;
        private bool _isExporting;
        private Coroutine _advanceTime;
        /// <summary>
        /// The latest keyframe time across both tracks. ClearKeyframes resets it to
        /// DateTime.MinValue and each rebuild raises it again, and playback stops here.
        /// </summary>
        private DateTime _endDateTime;

        /// <summary>
        /// Read from ActiveSequence on every access, so it becomes null as soon as the active
        /// sequence is cleared.
        /// </summary>
        public Sequence EditingSequence => ActiveSequence.Value;

        public SequenceEditor(ISequencesView view, ISequencesEvents events, ISequenceRecordingController recordingController,
            ISequencesDataController dataController, IMainCamera mainCamera, IProjectTimeline projectTimeline,
            ISelectionTypeController selectionType, IKeyframeDragger keyframeDragger, IKeyframeInterpolator interpolator,
            ICoroutineRunner coroutines, IPreferencesPopup preferencesPopup, IActiveSequence activeSequence,
            IExportTimelineView exportTimelineView, IBimCvsPrefs bimCvsPrefs, ISequenceKeyframeSelection selection)
        {
            View = view;
            Events = events;
            RecordingController = recordingController;
            DataController = dataController;
            MainCamera = mainCamera;
            ProjectTimeline = projectTimeline;
            SelectionType = selectionType;
            KeyframeDragger = keyframeDragger;
            Interpolator = interpolator;
            Coroutines = coroutines;
            PreferencesPopup = preferencesPopup;
            ActiveSequence = activeSequence;
            ExportTimelineView = exportTimelineView;
            BimCvsPrefs = bimCvsPrefs;
            Selection = selection;

            // Events
            ActiveSequence.OnValueChanged  += OnSequenceChanged;
            View.CurrentDateTime.OnValueChanged += TimePositionChanged; //Updated Current date and time for Mission

            //View Events
            View.CameraBar.OnNewKeyframeCreate += AddCameraKeyframe;
            View.DateTimeBar.OnNewKeyframeCreate += AddProjectKeyframe;

            View.OnCameraTrackToggled += OnCameraTrackToggled;
            View.OnTimelineToggled += OnTimelineToggled;
            View.OnPlayback += OnPlayback;
            View.OnPlaybackStop += OnPlaybackStop;
            View.OnNextKeyFrame += OnNextKeyFrame;
            View.OnPreviousKeyFrame += OnPreviousKeyFrame;
            View.OnSettings += OpenSettings;
            View.OnExport += OnPlaybackExport;

            DataController.OnKeyframesChanged += OnKeyframesChanged;
            DataController.Sequences.OnItemRemoved += OnItemRemoved;

            Selection.OnItemAdded += OnSelectionAdded;
            Selection.OnItemRemoved += OnSelectionRemoved;

            // The aspect ratio is forced while editing, released during an export and in Dispose,
            // and forced again when an export stops.
            MainCamera.ForceAspectRatio(true);
        }
        
        /// <summary>
        /// Mirrors the constructor: every handler is detached, the forced aspect ratio is released,
        /// the export timeline is hidden and the selection and item map are emptied.
        /// </summary>
        public void Dispose()
        {
            ActiveSequence.OnValueChanged  -= OnSequenceChanged;
            View.CurrentDateTime.OnValueChanged -= TimePositionChanged; //Updated Current date and time for Mission

            //View Events
            View.CameraBar.OnNewKeyframeCreate  -= AddCameraKeyframe;
            View.DateTimeBar.OnNewKeyframeCreate -= AddProjectKeyframe;

            View.OnCameraTrackToggled -= OnCameraTrackToggled;
            View.OnTimelineToggled -= OnTimelineToggled;
            View.OnPlayback -= OnPlayback;
            View.OnPlaybackStop -= OnPlaybackStop;
            View.OnNextKeyFrame -= OnNextKeyFrame;
            View.OnPreviousKeyFrame -= OnPreviousKeyFrame;
            View.OnSettings -= OpenSettings;
            View.OnExport -= OnPlaybackExport;

            DataController.OnKeyframesChanged -= OnKeyframesChanged;
            DataController.Sequences.OnItemRemoved -= OnItemRemoved;

            Selection.OnItemAdded -= OnSelectionAdded;
            Selection.OnItemRemoved -= OnSelectionRemoved;

            MainCamera.ForceAspectRatio(false);

            ExportTimelineView.SetViewActive(false);

            Selection.Clear();
            _sequenceKeyframes.Clear();
        }

        private void OnSelectionAdded(SequenceKeyframe sequenceKeyframe)
        {
            // Only keyframes that have a trackbar item in the current map are highlighted.
            // Selecting one also moves the playhead to that keyframe's time.
            if (_sequenceKeyframes.TryGetValue(sequenceKeyframe, out var item))
            {
                item.Select();
                SetViewDateTime(item.SequenceKeyframe.DateTime);
            }
        }

        private void OnSelectionRemoved(SequenceKeyframe sequenceKeyframe)
        {
            if (_sequenceKeyframes.TryGetValue(sequenceKeyframe, out var item))
                item.Deselect();
        }

        /// <summary>
        /// Ignores removals of other sequences. When the sequence being edited is removed, a
        /// running export is cancelled with its file deleted, and then the view closes.
        /// </summary>
        private void OnItemRemoved(KeyValuePair<string, Sequence> sequencePair)
        {
            // Abandon if editing
            if (sequencePair.Value != EditingSequence) return;

            if (_isExporting) OnExportCancelOrError();
            View.Close();
        }

        /// <summary>
        /// A new non-null sequence is loaded for editing, while clearing the active sequence stops
        /// the playback coroutine and reports playback as off.
        /// </summary>
        private void OnSequenceChanged(){
            if (ActiveSequence.Value != null)
                EditSequence(ActiveSequence.Value);
            else  OnPlayback(false);
        }

        /// <summary>
        /// Resets playback, selection and the playhead, and sets the view's controls from the
        /// sequence's flags. OnKeyframesChanged then rebuilds the trackbars, which also extends the
        /// timeline duration key by key, and FrameDuration runs only after that rebuild.
        /// </summary>
        public void EditSequence(Sequence sequence)
        {
            View.StopPlayback();
            ClearKeyframes();
            Selection.Clear();
            View.SetContentTimelineMode(true);
            View.SetCurrentDateTime(SequencesView.StartTime);
            View.SetSequenceLabel(EditingSequence.name);
            View.SetPlayButtonInteractable(EditingSequence.HasKeyFrames);
            View.SetCameraTrackEnabled(EditingSequence.cameraTrackEnabled);
            View.SetTimelineToggledEnabled(EditingSequence.exportTimelineEnabled);

            RefreshExportTimeline();
            OnKeyframesChanged(EditingSequence);
            View.FrameDuration();
        }
        
        /// <summary>
        /// Playback coroutine that moves the playhead forward each frame by Time.deltaTime
        /// multiplied by PlaybackSpeed, in seconds. Example: a delta of 0.02 at speed 2 advances
        /// 0.04 s per frame. If the playhead is already at or past the end, it waits a single frame
        /// before finishing.
        /// </summary>
        private IEnumerator AdvanceTime()
        {
            if (CurrentDateTime >= _endDateTime)
            {
                yield return null;
            }
            else
            {
                while (CurrentDateTime < _endDateTime)
                {
                    yield return null;
                    if (Time.deltaTime == 0) continue; // Not sure why this is sometimes needed
                    var nextDateTime = CurrentDateTime.AddSeconds(Time.deltaTime * View.PlaybackSpeed.Value);

                    // Clamping the last step makes the playhead land exactly on the end time,
                    // which also ends the loop.
                    if (nextDateTime > _endDateTime) nextDateTime = _endDateTime;
                    SetViewDateTime(nextDateTime);
                }
            }

            // Edge: if recording wait before finish
            if (_isExporting)
            {
                do
                {
                    yield return null;
                } while (RecordingController.IsWaitingCapture);

                StopExport(false);
            }
            else
            {
                View.StopPlayback();
            }
        }

        /// <summary>
        /// Moves the playhead and, during an export, updates the progress popup. Progress is the
        /// current time's seconds from default(DateTime) divided by the end time's seconds. The
        /// remaining time is elapsed / progress - elapsed, so a progress of 0.25 after 10 s of
        /// recording estimates 30 s remaining.
        /// </summary>
        private void SetViewDateTime(DateTime dateTime)
        {
            View.SetCurrentDateTime(dateTime);
            if (_isExporting)
            {
                var progress =
                    (float)((CurrentDateTime - default(DateTime)).TotalSeconds /
                            (_endDateTime - default(DateTime)).TotalSeconds);
                var elapsedTime = DateTime.Now - _recordingStartTime;
                var remainingTime = TimeSpan.FromTicks((long)(elapsedTime.Ticks / progress)) - elapsedTime;
                _recordingView.SetProgress(progress * 100, remainingTime);
            }
        }

        /// <summary>
        /// Play at or past the end rewinds to the start and restarts playback through the view, and
        /// otherwise starts the single playback coroutine. Stop halts that coroutine and forgets
        /// its handle. Both cases report the new state through Events.OnPlaybackSet.
        /// </summary>
        private void OnPlayback(bool play)
        {
            if (play)
            {
                if (CurrentDateTime >= _endDateTime)
                {
                    OnPlaybackStop();
                    View.StartPlayback();
                }
                else
                {
                    Coroutines.StartUniqueCoroutine(ref _advanceTime, AdvanceTime());
                }
            }
            else
            {
                if (_advanceTime != null)
                {
                    Coroutines.StopCoroutine(_advanceTime);
                    _advanceTime = null;
                }
            }

            Events.OnPlaybackSet(play);
        }

        /// <summary>
        /// Stops playback and rewinds the playhead to SequencesView.StartTime.
        /// </summary>
        private void OnPlaybackStop()
        {
            View.StopPlayback();
            View.SetCurrentDateTime(SequencesView.StartTime);
        }

        private void OpenSettings()
        {
            PreferencesPopup.Show();
        }

        /// <summary>
        /// Export needs the recording controller's consent and at least one keyframe, and the
        /// playhead is rewound first. At most one warning is shown: the camera-track warning takes
        /// priority over the BIM visualisation one. In either dialog the Export button starts the
        /// export and Cancel does nothing.
        /// </summary>
        private void OnPlaybackExport()
        {
            if (!RecordingController.CanExport() || !EditingSequence.HasKeyFrames) return;

            OnPlaybackStop();

            // Check and warn
            if (!EditingSequence.cameraTrackEnabled || EditingSequence.Positions.Count < 1)
            {
                var popup = IPopupFactory<IUserInputView>.Create();
                popup.Title = "Warning";
                popup.AddMultiLineTextField("Camera Track Warning").Set(
                    "Camera Track is disabled or has no Keyframes.",
                    "Starting the export lock the camera to its current location.");
                popup.AddButton("Export", StartExport, false, false, true);
                popup.AddCancelButton("Cancel", null);
                return;
            }

            if (!BimCvsPrefs.EnableVisualisation.Value)
            {
                var popup = IPopupFactory<IUserInputView>.Create();
                popup.Title = "Warning";
                popup.AddMultiLineTextField("BIM Visualisation Styles").Set(
                    "BIM Visualisation Styles are currently off.",
                    "Sequence will be recorded without BIM Visualisation Styles.");
                popup.AddButton("Export", StartExport, false, false, true);
                popup.AddCancelButton("Cancel", null);
                return;
            }

            StartExport();
        }

        /// <summary>
        /// Releases the forced aspect ratio for the recording, starts the recording with a
        /// cancel/error callback, and opens a progress popup. The wall-clock start time saved here
        /// feeds the remaining-time estimate, and playback then starts with _isExporting set.
        /// </summary>
        private void StartExport()
        {
            MainCamera.ForceAspectRatio(false);

            var name = EditingSequence.name;

            // Create recording
            RecordingController.StartExport(name, OnExportCancelOrError);

            _recordingView = IPopupFactory<ISequenceRecordingView>.Create();
            _recordingView.SetHeader(name);
            _recordingView.SetProgress(0, default);
            _recordingView.OnCancel += OnExportCancelOrError;
            _recordingStartTime = DateTime.Now;

            // Start playback
            Events.OnPlaybackSet(true);
            View.StartPlayback();

            _isExporting = true;
        }
        
        /// <summary>
        /// Needs at least two project-time keys. It takes the earliest and latest project-time
        /// values, not keyframe times, and skips unset (default) values. Example: values t2, unset,
        /// t1 with t1 &lt; t2 give the range t1 to t2, while all set values being equal returns
        /// false.
        /// </summary>
        private bool TryGetDateRange(out DateTimePeriod dateRange)
        {
            dateRange = default;

            // Edge: No valid keyframes
            if (EditingSequence.ProjectTimes.Count <= 1) return false;

            DateTime? earliestTime = null;
            DateTime? latestTime = null;

            // Loop keyframes and find a valid start and end
            foreach (var f in EditingSequence.ProjectTimes)
            {
                // Ignore not-set
                if (f.ProjectTime == default) continue;

                // Set earliest?
                if (earliestTime == null || f.ProjectTime < earliestTime) earliestTime = f.ProjectTime;
                // Set latest?
                if (latestTime == null || f.ProjectTime > latestTime) latestTime = f.ProjectTime;
            }

            // Edge: (Somehow) null
            if (!earliestTime.HasValue || !latestTime.HasValue) return false;

            // Edge: Not actually a range
            if (earliestTime < latestTime)
            {
                dateRange = new DateTimePeriod(earliestTime.Value, latestTime.Value);
                return true;
            }

            return false;
        }
        
        private void OnExportCancelOrError()
        {
            StopExport(true);
        }

        /// <summary>
        /// Restores the aspect ratio, stops playback and hides and detaches the progress popup. The
        /// file is deleted on cancel or error (true) and kept on a normal finish (false). Because
        /// it reads _recordingView, it must only run while an export is active.
        /// </summary>
        private void StopExport(bool deleteFile)
        {
            MainCamera.ForceAspectRatio(true);

            _isExporting = false;
            View.StopPlayback();
            _recordingView.OnCancel -= OnExportCancelOrError;
            _recordingView.Hide();
            _recordingView = null;

            RecordingController.StopExport(deleteFile);
            Events.OnPlaybackSet(false);
        }

        /// <summary>
        /// Relies on CurrentDateTimes being sorted ascending and jumps to the first strictly later
        /// time. At or after the last keyframe nothing happens.
        /// </summary>
        private void OnNextKeyFrame()
        {
            // Move forward 
            for (var i = 0; i < CurrentDateTimes.Count; i++)
            {
                if (CurrentDateTimes[i] > CurrentDateTime)
                {
                    SetViewDateTime(CurrentDateTimes[i]);
                    return;
                }
            }
        }

        /// <summary>
        /// Scans from the end for the last strictly earlier time, and does nothing at or before the
        /// first keyframe.
        /// </summary>
        private void OnPreviousKeyFrame()
        {
            // Move backwards
            for (var i = CurrentDateTimes.Count - 1; i >= 0; i--)
            {
                if (CurrentDateTimes[i] < CurrentDateTime)
                {
                    SetViewDateTime(CurrentDateTimes[i]);
                    return;
                }
            }
        }
        
        /// <summary>
        /// Resets the end time so the next rebuild can grow it from scratch. The editor's own data
        /// is cleared even when the view is already destroyed, and only the view calls are skipped.
        /// </summary>
        private void ClearKeyframes()
        {
            _endDateTime = DateTime.MinValue;
            _sequenceKeyframes.Clear();
            CurrentDateTimes.Clear();
            Selection.Clear();

            // Edge: Ignore destroyed
            if (View.IsNullOrDestroyed(true)) return;

            //otherwise clear keyframes
            View.ResetTimelineDuration();
            View.CameraBar.ClearKeyframes();
            View.DateTimeBar.ClearKeyframes();
        }

        private DateTime CurrentDateTime => View.CurrentDateTime.Value;

        /// <summary>
        /// The camera follows its keys only while the camera track is enabled, but the project time
        /// is always interpolated. An empty project-time list leaves the project time unchanged.
        /// </summary>
        private void TimePositionChanged()
        {
            // Do interpolation
            if (EditingSequence.cameraTrackEnabled)
                Interpolator.InterpolateCamera(CurrentDateTime, EditingSequence.Positions, EditingSequence.Rotations);
            Interpolator.InterpolateProjectTime(CurrentDateTime, EditingSequence.ProjectTimes);
        }


        
        /// <summary>
        /// Converts the clicked view position to a time, trims it with the position track's Trim,
        /// and stores the main camera's current transform there. The trackbar is not updated here
        /// and is rebuilt only through OnKeyframesChanged.
        /// </summary>
        private void AddCameraKeyframe(float viewPos)
        {
            // Calculate date time (and trim)
            var dateTime = SequencesView.GetDateTimeFromViewPos(viewPos);
            dateTime = EditingSequence.Positions.Trim.TrimDate(dateTime);

            // Get transform
            var transform = VbTransformExtensions.From(MainCamera.Camera);

            // Add keyframe
            DataController.Transform(EditingSequence.guid, dateTime, transform);
        }

        /// <summary>
        /// Same as the camera case, but trims with the project-time track's Trim and stores the
        /// project timeline's current value.
        /// </summary>
        private void AddProjectKeyframe(float viewPos)
        {
            // Calculate date time (and trim)
            var dateTime = SequencesView.GetDateTimeFromViewPos(viewPos);
            dateTime = EditingSequence.ProjectTimes.Trim.TrimDate(dateTime);

            // Get project time
            var projectTime = ProjectTimeline.CurrentDateTime.Value;

            // Add keyframe
            DataController.ProjectTime(EditingSequence.guid, dateTime, projectTime);
        }

        /// <summary>
        /// Only the flag changes. TimePositionChanged checks it on the next playhead change.
        /// </summary>
        private void OnCameraTrackToggled(bool isOn)
        {
            EditingSequence.cameraTrackEnabled = isOn;
        }


        /// <summary>
        /// Visibility of the export timeline depends on this flag, so the view is refreshed
        /// straight away.
        /// </summary>
        private void OnTimelineToggled(bool isOn)
        {
            EditingSequence.exportTimelineEnabled = isOn;
            RefreshExportTimeline();
        }


        /// <summary>
        /// The range and the first key's project time are pushed to the export timeline only when a
        /// valid range exists. The view is shown only when the sequence enables it and the range is
        /// valid, and hidden otherwise.
        /// </summary>
        private void RefreshExportTimeline()
        {
            if (EditingSequence == null) return;

            // Get range
            var validRange = TryGetDateRange(out var dateRange);

            // Refresh data?
            if (validRange) ExportTimelineView.SetRange(dateRange, EditingSequence.ProjectTimes[0].ProjectTime);

            // Edge: Ignore if not active
            if (EditingSequence.exportTimelineEnabled && validRange)
                ExportTimelineView.SetViewActive(true);
            else ExportTimelineView.SetViewActive(false);
        }

        /// <summary>
        /// Any change to the editing sequence rebuilds every item from scratch. Only Positions
        /// produce camera-track buttons. Sorting after both tracks are added gives next/previous
        /// navigation one ordered list.
        /// </summary>
        private void OnKeyframesChanged(Sequence sequence)
        {
            // Ignore?
            if (sequence != EditingSequence) return;

            ClearKeyframes();

            // Add data
            AddKeyframeTimesAndButtons(sequence.Positions, View.CameraBar);
            AddKeyframeTimesAndButtons(sequence.ProjectTimes, View.DateTimeBar);
            CurrentDateTimes.Sort();

            // Set play button
            View.SetPlayButtonInteractable(sequence.HasKeyFrames);

            // Changes?
            RefreshExportTimeline();
        }

        /// <summary>
        /// Adds a button for each key. A time shared by both tracks enters CurrentDateTimes once,
        /// and the end time grows to the latest key seen.
        /// </summary>
        private void AddKeyframeTimesAndButtons<T>(KeyFrameList<T> keyframes, ISequencesViewTrackBar bar) where T : KeyFrame<T>, new ()
        {
            for (var i = 0; i < keyframes.Count; i++)
            {
                // Get data
                WrappedDateTime dateTime = keyframes[i].DateTime;
                AddKeyframeButton(dateTime, bar);

                if (!CurrentDateTimes.Contains(dateTime)) CurrentDateTimes.Add(dateTime);
                if (dateTime > _endDateTime) _endDateTime = dateTime;
            }
        }

        /// <summary>
        /// Extends the timeline duration to include this time, then creates a keyframe object of
        /// the subtype matching the bar and registers its item in the map. Clicking the item
        /// applies the current selection type, and dragging gathers the selection through
        /// GetSelectedItems.
        /// </summary>
        private void AddKeyframeButton(DateTime dateTime, ISequencesViewTrackBar bar)
        {
            //Add to the total duration of the timeline
            View.UpdateTimelineDuration(dateTime);

            var viewPos = (float)SequencesView.GetViewPosFromDateTime(dateTime);

            //Sort buttons
            var isCamera = bar == View.CameraBar;
            SequenceKeyframe keyFrame;

            if (isCamera)
                keyFrame = new SequenceCameraKeyframe
                {
                    DateTime = dateTime,
                    ViewPos = viewPos
                };
            else
                keyFrame = new SequenceProjectTimeKeyframe
                {
                    DateTime = dateTime,
                    ViewPos = viewPos
                };

            var item = bar.AddKeyframe(keyFrame);
            _sequenceKeyframes[keyFrame] = item;

            item.OnClick += () =>
            {
                Selection.ApplySelection(SelectionType.CurrentType, item.SequenceKeyframe);
            };

            // Configure dragging
            var headingText = isCamera ? "Camera Keyframes" : "Project Time Keyframes";

            KeyframeDragger.ConfigureItemDrag(EditingSequence, item, isCamera, headingText, GetSelectedItems);
        }

        /// <summary>
        /// Adds the dragged item's keyframe to the selection if it is new, then maps every selected
        /// keyframe back to its trackbar item. Keyframes that have no item in the map are skipped.
        /// </summary>
        private List<ISequencesViewTrackBarItem> GetSelectedItems(ISequencesViewTrackBarItem targetItem)
        {
            Selection.AddIfNew(targetItem.SequenceKeyframe);

            var items = new List<ISequencesViewTrackBarItem>();

            foreach (var sequenceKeyframe in Selection)
                if (_sequenceKeyframes.TryGetValue(sequenceKeyframe, out var found))
                    items.Add(found);

            return items;
        }
    }

    #endregion

    /// <summary>
    /// Contract used by SequenceEditor to give each trackbar item its drag-and-confirm behaviour.
    /// </summary>
    public interface IKeyframeDragger
    {
        void ConfigureItemDrag(Sequence editingSequence, ISequencesViewTrackBarItem target, bool isCamera, string headingText, Func<ISequencesViewTrackBarItem, List<ISequencesViewTrackBarItem>> getItems);
    }

    /// <summary>
    /// Contract used by SequenceEditor to apply the camera and project-time values for a playhead
    /// time.
    /// </summary>
    public interface IKeyframeInterpolator
    {
        void InterpolateCamera(DateTime dateTime, KeyFrameList<PositionKeyFrame> positions, KeyFrameList<RotationKeyFrame> rotations);
        void InterpolateProjectTime(DateTime dateTime, KeyFrameList<ProjectTimeKeyFrame> projectTimes);
    }
}
