/*
 * Drives timeline playback. A coroutine moves the shared current time each frame by a speed-scaled
 * number of seconds, forward or in reverse, inside the playback bounds. At a bound it wraps around
 * when repeat is on and stops otherwise. The previous and next frame buttons jump to the nearest
 * visible keyframe before or after the current time, looking at the selected objects or, when
 * nothing is selected, at all filtered objects. The playback bounds mirror the stream date range,
 * and the speed is cached from the controls. Playback stops when something else changes the
 * current time between frames.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using VALVIDEX.Controller;
using UnityEngine;
using static LorsaniaSensGridInstrument;

public class StreamTimelinePlaybackController : IDisposable
{
    public readonly ISensGridModels SensGridModels;
    public readonly IStreamTimelinePlaybackControls PlaybackControls;
    public readonly IStreamTimeline StreamTimeline;
    public readonly ICoroutineRunner CoroutineRunner;
    public readonly IInstrumentsTimelineFilter Filter;
    public readonly IStreamedObjectSelection StreamedObjectSelection;

    /// <summary>
    /// Holds the running playback coroutine so a later toggle-off can stop it.
    /// </summary>
    private Coroutine _playbackCoroutine;

    /// <summary>
    /// Reads and writes the shared timeline value, so every playback step reaches all of its
    /// listeners.
    /// </summary>
    private DateTime CurrentDateTime
    {
        get => StreamTimeline.CurrentDateTime.Value;
        set => StreamTimeline.CurrentDateTime.Value = value;
    }

    private bool _playbackEnabled;
    private float _playbackSpeed;

    public StreamTimelinePlaybackController(
        ISensGridModels sensGridModels,
        IStreamTimelinePlaybackControls playbackControls,
        IStreamTimeline streamTimeline,
        ICoroutineRunner coroutineRunner,
        IInstrumentsTimelineFilter filter,
        IStreamedObjectSelection streamedObjectSelection)
    {
        SensGridModels = sensGridModels;
        PlaybackControls = playbackControls;
        StreamTimeline = streamTimeline;
        CoroutineRunner = coroutineRunner;
        Filter = filter;
        StreamedObjectSelection = streamedObjectSelection;

        PlaybackControls.OnPlaybackToggled.OnValueChangedTo += OnPlaybackToggled;
        PlaybackControls.OnPreviousFramePressed += OnPreviousFramePressed;
        PlaybackControls.OnNextFramePressed += OnNextFramePressed;
        PlaybackControls.PlaybackSpeed.InvokeAndRegisterOnValueChanged(OnPlaybackSpeedChanged);
        StreamTimeline.StreamDateRange.InvokeAndRegisterOnValueChangedTo(SetStreamTimelineBounds);
    }

    public void Dispose()
    {
        PlaybackControls.OnPlaybackToggled.OnValueChangedTo -= OnPlaybackToggled;
        PlaybackControls.OnPreviousFramePressed -= OnPreviousFramePressed;
        PlaybackControls.OnNextFramePressed -= OnNextFramePressed;
        PlaybackControls.PlaybackSpeed.OnValueChanged -= OnPlaybackSpeedChanged;
        StreamTimeline.StreamDateRange.OnValueChangedTo -= SetStreamTimelineBounds;
    }

    private void SetStreamTimelineBounds(DateTimePeriod dateTimePeriod)
    {
        PlaybackControls.StreamPlaybackBounds.SetValue(dateTimePeriod);
    }

    private void OnPlaybackToggled(bool enabled)
    {
        // Ignores repeated values, so a second coroutine is never started while one is running.
        if (_playbackEnabled == enabled)
        {
            return;
        }

        _playbackEnabled = enabled;

        if (_playbackEnabled)
        {
            // The flag is set before the coroutine starts because its loop reads _playbackEnabled.
            _playbackCoroutine = CoroutineRunner.StartCoroutine(Playback());
        }
        else if (_playbackCoroutine != null)
        {
            CoroutineRunner.StopCoroutine(_playbackCoroutine);
        }
    }

    private IEnumerator Playback()
    {
        // Clamps the start into the bounds, then restarts from the far end when playback would
        // begin right at the end it is moving towards.
        var current = PlaybackControls.StreamPlaybackBounds.Value.Clamp(CurrentDateTime);

        if (!PlaybackControls.OnReversePlaybackToggled.Value)
        {
            if (current >= PlaybackControls.StreamPlaybackBounds.Value.Lerp(0.99))
            {
                current = PlaybackControls.StreamPlaybackBounds.Value.StartDateTime;
            }
        }
        else
        {
            if (current <= PlaybackControls.StreamPlaybackBounds.Value.Lerp(0.01))
            {
                current = PlaybackControls.StreamPlaybackBounds.Value.FinishDateTime;
            }
        }

        while (_playbackEnabled)
        {
            // Example: Hour speed gives 3600, and with a 0.016 s frame that advances 57.6 s of
            // stream time per frame.
            var deltaSeconds = _playbackSpeed * Time.deltaTime;

            if (PlaybackControls.OnReversePlaybackToggled.Value)
            {
                deltaSeconds *= -1;
            }

            current = current.AddSeconds(deltaSeconds);

            // At or beyond either bound, repeat moves the time to the start when playing forward
            // or to the finish when playing in reverse. Without repeat, the toggle is turned off,
            // which ends playback.
            if (current >= PlaybackControls.StreamPlaybackBounds.Value.FinishDateTime
                || current <= PlaybackControls.StreamPlaybackBounds.Value.StartDateTime)
            {
                if (PlaybackControls.OnRepeatPlaybackToggled.Value)
                {
                    current = !PlaybackControls.OnReversePlaybackToggled.Value
                        ? PlaybackControls.StreamPlaybackBounds.Value.StartDateTime
                        : PlaybackControls.StreamPlaybackBounds.Value.FinishDateTime;
                }
                else
                {
                    PlaybackControls.OnPlaybackToggled.SetValue(false);
                }
            }

            // The time is written and then playback waits one frame. If the value has changed
            // after that frame, another source moved the time, and playback ends instead of
            // overwriting it.
            CurrentDateTime = current;
            yield return null;

            if (CurrentDateTime != current)
            {
                break;
            }
        }

        // Resets the toggle so the controls show playback as stopped, whether the loop ended
        // through the flag or because the time was moved externally.
        PlaybackControls.OnPlaybackToggled.SetValue(false);
    }

    private void OnPreviousFramePressed()
    {
        // The start bound is the fallback result when no earlier visible keyframe exists.
        var boundaryTime = PlaybackControls.StreamPlaybackBounds.Value.StartDateTime;
        var currentDateTime = PlaybackControls.StreamPlaybackBounds.Value.Clamp(CurrentDateTime);
        StreamTimeline.CurrentDateTime.Value = FindClosestKeyframe(boundaryTime, currentDateTime, false);
    }

    private void OnNextFramePressed()
    {
        // The finish bound is the fallback result when no later visible keyframe exists.
        var boundaryTime = PlaybackControls.StreamPlaybackBounds.Value.FinishDateTime;
        var currentDateTime = PlaybackControls.StreamPlaybackBounds.Value.Clamp(CurrentDateTime);
        StreamTimeline.CurrentDateTime.Value = FindClosestKeyframe(boundaryTime, currentDateTime, true);
    }

    /// <summary>
    /// Begins with the boundary as the best time. For each object, it scans from the entry next to
    /// the object's reference timestamp in the search direction and keeps the first visible
    /// keyframe that lies strictly past the current time, if that keyframe is closer than the best
    /// so far. Example: searching forward at 10:00 with a 12:00 boundary, candidates at 10:30 and
    /// 10:05 give 10:05.
    /// </summary>
    private DateTime FindClosestKeyframe(DateTime boundaryTime, DateTime currentDateTime, bool searchForward)
    {
        var closestTime = boundaryTime;

        // An empty selection falls back to all filtered objects.
        foreach (var activeObj in ((ICollection)StreamedObjectSelection).IsNullOrEmpty() ? (IEnumerable<StreamObject>)SensGridModels.FilteredObjects : StreamedObjectSelection)
        {
            if (activeObj?.Item.Data.Count == 0)
            {
                continue;
            }

            var referenceTimestamp = GetReferenceTimestamp(activeObj, currentDateTime);

            if (!referenceTimestamp.HasValue)
            {
                continue;
            }

            var data = activeObj.Item.Data;
            // If the reference timestamp is not in the data, FindIndex returns -1. Searching
            // forward, that starts the scan at 0 and covers the whole list. Searching backward, it
            // gives -2 and the scan yields nothing.
            var startIndex = data.FindIndex(d => d.Timestamp == referenceTimestamp) +
                             (searchForward ? 1 : -1);

            foreach (var keyframe in IterateKeyframes(data, startIndex, searchForward))
            {
                if (!IsKeyframeVisible(keyframe) ||
                    !IsTimestampInRange(keyframe.Timestamp, currentDateTime, searchForward))
                {
                    continue;
                }

                // Only the first visible, in-range keyframe of each object is compared, and the
                // scan of this object stops whether or not it wins.
                if (!IsCloser(keyframe.Timestamp, closestTime, searchForward))
                {
                    break;
                }

                closestTime = keyframe.Timestamp;
                break;
            }
        }

        return closestTime;
    }

    /// <summary>
    /// Picks the current keyframe or current alert timestamp, whichever is nearer the current time
    /// in ticks. A tie goes to the keyframe, and null means neither exists.
    /// </summary>
    private static DateTime? GetReferenceTimestamp(StreamObject activeObj, DateTime currentDateTime)
    {
        var currentKeyframeTimestamp = activeObj.Current?.Value?.Timestamp;
        var currentAlertTimestamp = activeObj.CurrentAlert?.Value?.Timestamp;

        if (!currentKeyframeTimestamp.HasValue && !currentAlertTimestamp.HasValue)
        {
            return null;
        }

        if (currentKeyframeTimestamp.HasValue && currentAlertTimestamp.HasValue)
        {
            var keyframeTicksDelta = Math.Abs((currentKeyframeTimestamp.Value - currentDateTime).Ticks);
            var alertTicksDelta = Math.Abs((currentAlertTimestamp.Value - currentDateTime).Ticks);

            return keyframeTicksDelta > alertTicksDelta
                ? currentAlertTimestamp
                : currentKeyframeTimestamp;
        }

        return currentKeyframeTimestamp ?? currentAlertTimestamp;
    }

    /// <summary>
    /// Clamps the start index into the list and yields entries lazily in the chosen direction.
    /// </summary>
    private static IEnumerable<Datum> IterateKeyframes(EventfulList<Datum> data, int startIndex, bool searchForward)
    {
        if (searchForward)
        {
            for (var i = Math.Max(startIndex, 0); i < data.Count; i++)
            {
                yield return data[i];
            }
        }
        else
        {
            for (var i = Math.Min(startIndex, data.Count - 1); i >= 0; i--)
            {
                yield return data[i];
            }
        }
    }

    /// <summary>
    /// A non-alert without alarms needs ShowNonAlarmAlerts, a non-alert with alarms needs
    /// ShowAlarms, and a DatumAlert needs ShowAlerts.
    /// </summary>
    private bool IsKeyframeVisible(Datum keyframe)
    {
        var isAlert = keyframe is DatumAlert;

        if (Filter.ShowNonAlarmAlerts.Value && !isAlert && !keyframe.HasAlarms)
        {
            return true;
        }

        if (Filter.ShowAlarms.Value && !isAlert && keyframe.HasAlarms)
        {
            return true;
        }

        return Filter.ShowAlerts.Value && isAlert;
    }

    private bool IsTimestampInRange(DateTime timestamp, DateTime currentDateTime, bool searchForward)
    {
        // The comparison is strict, so a keyframe exactly at the current time is skipped and each
        // press moves the time.
        return searchForward ? timestamp > currentDateTime : timestamp < currentDateTime;
    }

    private bool IsCloser(DateTime candidateTime, DateTime closestTime, bool searchForward)
    {
        return searchForward ? candidateTime < closestTime : candidateTime > closestTime;
    }

    private void OnPlaybackSpeedChanged()
    {
        // Converts the speed into stream seconds per real second. A month is counted as 30 days, a
        // year as 365 days, and any other value as 1.
        _playbackSpeed = PlaybackControls.PlaybackSpeed.Value switch
        {
            TimelinePlaybackSpeed.Second => 1f,
            TimelinePlaybackSpeed.Minute => 60f,
            TimelinePlaybackSpeed.Hour => 60 * 60f,
            TimelinePlaybackSpeed.Day => 24 * 60 * 60f,
            TimelinePlaybackSpeed.Week => 7 * 24 * 60 * 60f,
            TimelinePlaybackSpeed.Month => 30 * 24 * 60 * 60f,
            TimelinePlaybackSpeed.Year => 365 * 24 * 60 * 60f,
            _ => 1f
        };
    }
}
