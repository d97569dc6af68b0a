/*
 * Holds the timeline's playback state: play, reverse, repeat and speed. Reverse, repeat and speed
 * are local prefs that are created lazily on first access. Their keys combine the class name, the
 * property name and ProjectController.ProjectDataGuid, so each project keeps its own settings. The
 * frame-step methods only raise events, and the speed methods step the stored
 * TimelinePlaybackSpeed one enum value at a time between Realtime and Day.
 */
using System;
using static LocalPrefs;

public class StreamTimelinePlaybackControls : IStreamTimelinePlaybackControls
{
    private ILocalPref<bool> _onReversePlaybackToggled;
    private ILocalPref<bool> _onRepeatPlaybackToggled;
    private ILocalPref<TimelinePlaybackSpeed> _playbackSpeed;

    public readonly IProjectController ProjectController;

    public EventfulValue<bool> OnPlaybackToggled { get; } =
        new EventfulValue<bool>();
        
    public EventfulValue<DateTimePeriod> StreamPlaybackBounds { get; } = new();

    /// <summary>
    /// Each event starts with an empty handler, so it can be invoked without a null check even when
    /// nobody has subscribed.
    /// </summary>
    public event Action OnStartTimelinePressed = () => { };
    public event Action OnEndTimelinePressed = () => { };
    public event Action OnPreviousFramePressed = () => { };
    public event Action OnNextFramePressed = () => { };
    
    /// <summary>
    /// The key has no separator before the GUID, for example the class name, then
    /// ".OnReversePlaybackToggled", then the GUID. ProjectController must already be set when this
    /// is first read, which the constructor ensures.
    /// </summary>
    public ILocalPref<bool> OnReversePlaybackToggled =>
        _onReversePlaybackToggled ??= Bool.Get(
            $"{nameof(StreamTimelinePlaybackControls)}.{nameof(OnReversePlaybackToggled)}{ProjectController.ProjectDataGuid}",
            false);

    public ILocalPref<bool> OnRepeatPlaybackToggled =>
        _onRepeatPlaybackToggled ??= Bool.Get(
            $"{nameof(StreamTimelinePlaybackControls)}.{nameof(OnRepeatPlaybackToggled)}{ProjectController.ProjectDataGuid}",
            false);

    public ILocalPref<TimelinePlaybackSpeed> PlaybackSpeed =>
        _playbackSpeed ??= Json<TimelinePlaybackSpeed>.Get(
            $"{nameof(StreamTimelinePlaybackControls)}.{nameof(PlaybackSpeed)}{ProjectController.ProjectDataGuid}",
            TimelinePlaybackSpeed.Hour);

    public StreamTimelinePlaybackControls(IProjectController projectController)
    {
        ProjectController = projectController;
    }
    
    public void PreviousFrame()
    {
        OnPreviousFramePressed();
    }

    public void NextFrame()
    {
        OnNextFramePressed();
    }

    /// <summary>
    /// Moves one enum step toward Realtime. At Realtime the guard leaves the value unchanged, so
    /// repeated presses stop there.
    /// </summary>
    public void DecreaseSpeed()
    {
        if (PlaybackSpeed.Value > TimelinePlaybackSpeed.Realtime)
        {
            PlaybackSpeed.Value =
                PlaybackSpeed.Value - 1;
        }
    }

    /// <summary>
    /// Moves one enum step toward Day and stops at Day, mirroring DecreaseSpeed.
    /// </summary>
    public void IncreaseSpeed()
    {
        if (PlaybackSpeed.Value < TimelinePlaybackSpeed.Day)
        {
            PlaybackSpeed.Value =
                PlaybackSpeed.Value + 1;
        }
    }
}
