/*
 * Drives the sequence timeline UI. It forwards button and toggle presses as events, and converts
 * between times on the track and positions normalized to the visible window. The track starts at
 * DateTime.MinValue and runs for DefaultTrackDuration. The scrollbar selects a sub-range of the
 * track as the static ViewBounds, and the playhead, keyframe anchors and duration bar are
 * recomputed against that window whenever it changes. Awake wires the controls, Start subscribes
 * to the time picker and scrollbar, and OnDestroy unsubscribes and clears the active sequence.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using WinDocky;
using Zenject;
using Vector3 = UnityEngine.Vector3;

public class SequencesView : MonoBehaviour, ISequencesView {
    public const float DefaultTrackDuration = 900f; // 15 minutes

    /// <summary>
    /// Track times are offsets from DateTime.MinValue, so a DateTime here reads as elapsed time
    /// rather than a calendar date.
    /// </summary>
    public static readonly DateTime StartTime = DateTime.MinValue;
    public static readonly DateTime EndTime = StartTime.AddSeconds(DefaultTrackDuration);
    public static readonly DateTimePeriod SequenceDateRange = new DateTimePeriod(StartTime, EndTime);
    /// <summary>
    /// Static and mutable: the visible window is shared by every instance and by the static helpers
    /// below, and is replaced whenever the scrollbar moves.
    /// </summary>
    public static DateTimePeriod ViewBounds = SequenceDateRange;
    private readonly EventfulValue<DateTime> _currentDateTime = new EventfulValue<DateTime>(StartTime);
    /// <summary>
    /// Holds the end of the recorded content as a point on the track, not a span; StartTime means
    /// an empty track.
    /// </summary>
    private DateTime _currentTrackDuration = StartTime;
    
    [Inject]
    public readonly IActiveSequence ActiveSequence;

    [field: SerializeField, Header("Tab Content")]
    public TabContent TabContent { get; private set; }

    [field: SerializeField, Header("Buttons")]
    public Button PreviousKeyFrameButton { get; private set; }
    [field: SerializeField]
    public Button NextKeyFrameButton { get; private set; }
    [field: SerializeField]
    public Button StopPlaybackButton { get; private set; }
    [field: SerializeField]
    public Button SettingsButton { get; private set; }
    [field: SerializeField]
    public Button ExportButton { get; private set; }
    
    [field: SerializeField, Header("Toggles")]
    public Toggle PlaybackToggle { get; private set; }
    [field: SerializeField]
    public TBToggle CameraTrackToggle { get; private set; }
    [field: SerializeField]
    public TBToggle EnableTimelineToggle { get; private set; }

    [field: SerializeField, Header("Sequence View Track Bars")]
    public SequencesViewTrackBar CameraBar { get; private set; }
    ISequencesViewTrackBar ISequencesView.CameraBar => CameraBar;
    
    [field: SerializeField]
    public SequencesViewTrackBar DateTimeBar { get; private set; }
    ISequencesViewTrackBar ISequencesView.DateTimeBar => DateTimeBar;

    [field: SerializeField, Header("Texts")]
    public TMP_Text DurationText { get; private set; }
    [field: SerializeField]
    public TBInputLabel SequenceLabel { get; private set; }
    
    [field: SerializeField, Header("Graphics")]
    public RectTransform TrackDurationBar { get; private set; }

    [field: SerializeField, Header("Time Controls")]
    public TimePick TimePick { get; private set; }
    [field: SerializeField]
    public TimeScaleView TimeScaleView { get; private set; }
    [field: SerializeField]
    public HorizontalMinMaxScrollbar Scrollbar { get; private set; }
    [field: SerializeField]
    public PlaybackSpeedControls PlaybackSpeedControls { get; private set; }

    public event Action<bool> OnPlayback = _ => { };
    public event Action<bool> OnCameraTrackToggled = _ => { };
    public event Action<bool> OnTimelineToggled = _ => { };
    public event Action OnPlaybackStop = () => { };
    public event Action OnPreviousKeyFrame = () => { };
    public event Action OnNextKeyFrame = () => { };
    public event Action OnSettings = () => { };
    public event Action OnExport = () => { };
    public IReadOnlyEventfulValue<DateTime> CurrentDateTime => _currentDateTime;
    public IReadOnlyEventfulValue<float> PlaybackSpeed => this.PlaybackSpeedControls.Speed;
    private Feature Feature => Features.Sequences;

    public static string GetTimeSpanText(TimeSpan timeSpan) {
        // Shows minutes, seconds and hundredths and drops hours; for example, 90.5 seconds gives
        // 01:30.50.
        return timeSpan.ToString(@"mm\:ss\.ff");
    }

    /// <summary>
    /// Positions are normalized to the visible window, not to the whole track: with ViewBounds
    /// covering 0 to 300 s, a position of 0.5 gives 150 s.
    /// </summary>
    public static TimeSpan GetTimeSpanFromViewPos(float viewPos) {
        return ViewBounds.Lerp(viewPos) - StartTime;
    }

    public static DateTime GetDateTimeFromViewPos(float viewPos) {
        return ViewBounds.Lerp(viewPos);
    }

    public static double GetViewPosFromDateTime(DateTime datetime) {
        return ViewBounds.InverseLerp(datetime);
    }
    
    /// <summary>
    /// Each control only forwards to an event, and the empty default handlers mean no null checks
    /// are needed.
    /// </summary>
    protected virtual void Awake () {
        PlaybackToggle.onValueChanged.AddListener(isOn => OnPlayback(isOn));
        CameraTrackToggle.onValueChanged.AddListener(isOn => this.OnCameraTrackToggled(isOn));
        EnableTimelineToggle.onValueChanged.AddListener(isOn => this.OnTimelineToggled(isOn));
        StopPlaybackButton.onClick.AddListener(() => this.OnPlaybackStop());
        NextKeyFrameButton.onClick.AddListener(() => this.OnNextKeyFrame());
        PreviousKeyFrameButton.onClick.AddListener(() => this.OnPreviousKeyFrame());
        SettingsButton.onClick.AddListener(() => this.OnSettings());
        ExportButton.onClick.AddListener(() => this.OnExport());
    }

    protected virtual void Start () {
        TimePick.OnSetCurrentDateTime += OnTimePickChanged;
        Scrollbar.NormalizedBounds.OnValueChanged += OnNormalizedBoundsChanged;

        var minHandleSeparationTime = TimeSpan.FromSeconds(30).Ticks;
        var trackTotalDurationTime = (EndTime - StartTime).Ticks;

        // With a 900 s track, 30 s gives 30/900 ≈ 0.033, so the view cannot be zoomed below 30
        // seconds; the double cast keeps the division from truncating to 0.
        Scrollbar.MinHandleSeparation = minHandleSeparationTime / (double)trackTotalDurationTime;
                                                         
        FeatureEnforcer.Enforce(Feature, ExportButton);
    }

    private void OnDestroy () {
        TimePick.OnSetCurrentDateTime -= OnTimePickChanged;
        Scrollbar.NormalizedBounds.OnValueChanged -= OnNormalizedBoundsChanged;
        
        ActiveSequence.Value = null;
    }

    /// <summary>
    /// Closes the owning tab when there is one; otherwise it destroys this GameObject directly.
    /// </summary>
    public void Close () {
        if (TabContent != null && TabContent.Tab != null) {
            TabContent.Tab.Close();
        }
        else {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// The time picker reports a position within the visible window, which is mapped back to a
    /// track time.
    /// </summary>
    void OnTimePickChanged (float viewBoundsPos) {
        SetCurrentDateTime(ViewBounds.Lerp(viewBoundsPos));
    }

    public void SetCurrentDateTime (DateTime dateTime) {
        _currentDateTime.Value = dateTime;
        SetTrackPlaybackPointerPositionAndText(_currentDateTime.Value);
    }
    
    public void SetSequenceLabel(string sequenceName) {
        SequenceLabel.text = sequenceName;
    }

    /// <summary>
    /// Builds the new window by mapping the scrollbar's normalized min and max over the full track;
    /// for example, 0.2 to 0.4 gives 180 s to 360 s. Everything placed in view coordinates is then
    /// recomputed: the playhead, the time scale, the keyframe anchors and the duration bar.
    /// </summary>
    private void OnNormalizedBoundsChanged () {
        var normalizedBounds = Scrollbar.NormalizedBounds.Value;
        ViewBounds = new DateTimePeriod(
            SequenceDateRange.Lerp(normalizedBounds.min),
            SequenceDateRange.Lerp(normalizedBounds.max));
        
        TimePick.CurrentDateTimeChanged(ViewBounds.InverseLerp(_currentDateTime.Value));
        TimeScaleView.SetDateRange(ViewBounds);

        UpdateKeyframeAnchors(CameraBar.Keyframes);
        UpdateKeyframeAnchors(DateTimeBar.Keyframes);
        SetTimelineDuration(_currentTrackDuration);
    }
    
    private static void UpdateKeyframeAnchors(IReadOnlyList<ISequencesViewTrackBarItem> keyframes) {
        foreach (var keyframe in keyframes) {
            // Stores the recomputed position on the keyframe itself, so other readers of ViewPos
            // see the new window.
            keyframe.SequenceKeyframe.ViewPos = (float)ViewBounds.InverseLerp(keyframe.SequenceKeyframe.DateTime);
            keyframe.SetAnchor(keyframe.SequenceKeyframe.ViewPos);
        }
    }

    public void StopPlayback () {
        if (PlaybackToggle.isOn) PlaybackToggle.isOn = false;
    }

    public void StartPlayback () {
        if (!PlaybackToggle.isOn) PlaybackToggle.isOn = true;
    }

    public void SetContentTimelineMode (bool isOn) {
        // Moves the playhead and the time text back to the track start.
        SetTrackPlaybackPointerPositionAndText(StartTime);
    }

    public void ResetTimelineDuration () {
        // StartTime as the duration means an empty track, so the duration bar shrinks to the start
        // of the track.
        SetTimelineDuration(StartTime);
    }

    public void FrameDuration () {
        // Zooms the scrollbar so the track runs from the start to the current duration; an empty
        // sequence shows the whole track.
        var end = SequenceDateRange.InverseLerp(_currentTrackDuration);
        // For example, a duration of 180 s gives 180/900 = 0.2, so the view spans 0 to 0.2 of the
        // track.
        Scrollbar.SetTargetBounds(new Range<double>(0, end > 0 ? end : 1));
    }

    public void UpdateTimelineDuration (DateTime duration) {
        // Only grows the duration; a time earlier than the current end is ignored, so
        // ResetTimelineDuration is needed to shrink it.
        if (_currentTrackDuration < duration)
            SetTimelineDuration(duration);
    }

    private void SetTimelineDuration (DateTime duration) {
        _currentTrackDuration = duration;
        // The bar's right anchor is in view coordinates, so it has to be recomputed whenever
        // ViewBounds changes, as OnNormalizedBoundsChanged does.
        TrackDurationBar.anchorMax = new Vector2((float)GetViewPosFromDateTime(duration), TrackDurationBar.anchorMax.y);
    }

    public void SetTrackPlaybackPointerPositionAndText (DateTime dateTime) {
        // The text shows elapsed time from the track start, so 75 s reads 01:15.00; the pointer
        // uses the position inside the visible window.
        var timeSpan = dateTime - StartTime;
        DurationText.text = GetTimeSpanText(timeSpan);

        var normalizedTime = ViewBounds.InverseLerp(dateTime);
        TimePick.CurrentDateTimeChanged(normalizedTime);
    }

    public void SetPlayButtonInteractable (bool isInteractable) {
        PlaybackToggle.SetInteractable(isInteractable);
    }

    public void SetCameraTrackEnabled(bool isEnabled) {
        // Sets the toggle without notifying its listeners, so syncing the UI from data does not
        // raise OnCameraTrackToggled.
        CameraTrackToggle.SetIsOnWithoutNotify(isEnabled);
    }
    
    public void SetTimelineToggledEnabled(bool isEnabled) {
        EnableTimelineToggle.SetIsOnWithoutNotify(isEnabled);
    }
}
