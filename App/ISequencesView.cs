/*
 * Sequence playback view with two track bars, one for camera keyframes and one for date-time
 * keyframes. User actions come out as events: play toggle, stop, previous and next keyframe,
 * settings, export, and the camera track and timeline toggles. Callers drive it through methods
 * that start or stop playback, set the label, duration, pointer and current date time, and enable
 * controls. Playback speed and current date time are read-only observable values.
 */
using System;

public interface ISequencesView
{
	event Action<bool> OnPlayback;
	event Action<bool> OnCameraTrackToggled;
	event Action<bool> OnTimelineToggled;
	event Action OnPlaybackStop;
	event Action OnPreviousKeyFrame;
	event Action OnNextKeyFrame;
	event Action OnSettings;
	event Action OnExport;

	ISequencesViewTrackBar CameraBar { get; }
	ISequencesViewTrackBar DateTimeBar { get; }
	IReadOnlyEventfulValue<float> PlaybackSpeed { get; }
	IReadOnlyEventfulValue<DateTime> CurrentDateTime { get; }

	void Close();
	void StopPlayback();
	void StartPlayback();
	void SetContentTimelineMode(bool isOn);
	void UpdateTimelineDuration(DateTime duration);
	void SetTrackPlaybackPointerPositionAndText(DateTime dateTime);
	void SetSequenceLabel(string sequenceName);
	void ResetTimelineDuration();
	void SetPlayButtonInteractable(bool isEnabled);
	void SetCameraTrackEnabled(bool isEnabled);
	void FrameDuration();
	void SetCurrentDateTime(System.DateTime dateTime);
	void SetTimelineToggledEnabled(bool isEnabled);
}
