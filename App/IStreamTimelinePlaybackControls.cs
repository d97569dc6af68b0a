/*
 * Stream timeline playback controls: an observable playing flag and playback bounds, plus local
 * preferences for reverse, repeat and playback speed. Previous and next frame calls come with
 * matching events, and speed can be stepped down or up.
 */
using System;
using static LocalPrefs;

public interface IStreamTimelinePlaybackControls
{
	EventfulValue<bool> OnPlaybackToggled { get; }
	EventfulValue<DateTimePeriod> StreamPlaybackBounds { get; }
	ILocalPref<bool> OnReversePlaybackToggled { get; }
	ILocalPref<bool> OnRepeatPlaybackToggled { get; }
	ILocalPref<TimelinePlaybackSpeed> PlaybackSpeed { get; }

	event Action OnPreviousFramePressed;
	event Action OnNextFramePressed;

	void PreviousFrame();
	void NextFrame();
	void DecreaseSpeed();
	void IncreaseSpeed();
}
