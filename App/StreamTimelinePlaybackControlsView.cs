/*
 * Wires the playback toolbar's buttons and toggles to the injected timeline, filter and
 * playback-control services. Awake attaches every listener and binding, and OnDestroy detaches the
 * same set. The date label follows StreamTimeline.CurrentDateTime, and the speed label follows
 * PlaybackControls.PlaybackSpeed. The date button opens a calendar limited to the stream's date
 * range. The start and end buttons jump the current time to the playback bounds rather than to the
 * calendar range.
 */
using System;
using Deets;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Zenject;

public class StreamTimelinePlaybackControlsView : MonoBehaviour
{
    [field: Header("Date Button")]
    [field: SerializeField] public Button DateButton { get; private set; }
    [field: SerializeField] public TMPro.TMP_Text DateButtonText { get; private set; }
    [field: Header("Playback Controls")]
    [field: SerializeField] public Toggle LiveToggle { get; private set; }
    [field: SerializeField] public Toggle PlayToggle { get; private set; }
    [field: SerializeField] public Toggle RepeatToggle { get; private set; }
    [field: SerializeField] public Toggle ReversePlaybackToggle { get; private set; }
    [field: SerializeField] public Button StartTimelineButton { get; private set; }
    [field: SerializeField] public Button EndTimelineButton { get; private set; }
    [field: SerializeField] public Button PreviousKeyframeButton { get; private set; }
    [field: SerializeField] public Button NextKeyframeButton { get; private set; }
    [field: Header("Playback Speed")]
    [field: SerializeField] public TMPro.TMP_Text PlaybackSpeedText { get; private set; }
    [field: SerializeField] public Button DecreaseSpeedButton { get; private set; }
    [field: SerializeField] public Button IncreaseSpeedButton { get; private set; }
    
    /// <summary>
    /// These are filled in by injection before Awake runs, and Awake dereferences all three.
    /// </summary>
    [Inject] public readonly IStreamTimeline StreamTimeline;
    [Inject] public readonly IStreamTimelineFilter StreamTimelineFilter;
    [Inject] public readonly IStreamTimelinePlaybackControls PlaybackControls;

    protected virtual void Awake()
    {
        StreamTimeline.CurrentDateTime.OnValueChangedTo += OnCurrentDateTimeChanged;
        PlaybackControls.PlaybackSpeed.OnValueChanged += OnPlaybackSpeedChanged;
        
        DateButton.onClick.AddListener(OnDateButtonClicked);
        
        // Bind ties each toggle to a shared value. Play and live use plain eventful values, while
        // repeat and reverse use the per-project prefs, so those two toggles restore their last
        // state for the project.
        PlayToggle.Bind(PlaybackControls.OnPlaybackToggled);
        LiveToggle.Bind(StreamTimelineFilter.LiveMode);
        RepeatToggle.Bind(PlaybackControls.OnRepeatPlaybackToggled);
        ReversePlaybackToggle.Bind(PlaybackControls.OnReversePlaybackToggled);
        
        NextKeyframeButton.onClick.AddListener(PlaybackControls.NextFrame);
        PreviousKeyframeButton.onClick.AddListener(PlaybackControls.PreviousFrame);
        StartTimelineButton.onClick.AddListener(OnStartTimePressed);
        EndTimelineButton.onClick.AddListener(OnEndTimePressed);
        
        DecreaseSpeedButton.onClick.AddListener(PlaybackControls.DecreaseSpeed);
        IncreaseSpeedButton.onClick.AddListener(PlaybackControls.IncreaseSpeed);
        
        // The speed event fires only on change, so this call writes the label once for the value
        // already stored.
        OnPlaybackSpeedChanged();
    }

    /// <summary>
    /// Removes exactly what Awake added, so a destroyed view leaves no handlers on the longer-lived
    /// services.
    /// </summary>
    protected virtual void OnDestroy()
    {
        StreamTimeline.CurrentDateTime.OnValueChangedTo -= OnCurrentDateTimeChanged;
        PlaybackControls.PlaybackSpeed.OnValueChanged -= OnPlaybackSpeedChanged;
        
        DateButton.onClick.RemoveListener(OnDateButtonClicked);
        
        PlayToggle.UnBind(PlaybackControls.OnPlaybackToggled);
        LiveToggle.UnBind(StreamTimelineFilter.LiveMode);
        RepeatToggle.UnBind(PlaybackControls.OnRepeatPlaybackToggled);
        ReversePlaybackToggle.UnBind(PlaybackControls.OnReversePlaybackToggled);
        
        NextKeyframeButton.onClick.RemoveListener(PlaybackControls.NextFrame);
        PreviousKeyframeButton.onClick.RemoveListener(PlaybackControls.PreviousFrame);
        StartTimelineButton.onClick.RemoveListener(OnStartTimePressed);
        EndTimelineButton.onClick.RemoveListener(OnEndTimePressed);
        
        DecreaseSpeedButton.onClick.RemoveListener(PlaybackControls.DecreaseSpeed);
        IncreaseSpeedButton.onClick.RemoveListener(PlaybackControls.IncreaseSpeed);
    }

    private void OnCurrentDateTimeChanged(DateTime currentDateTime)
    {
        // In a .NET custom format, "/" becomes the current culture's date separator, and "HH"
        // gives a 24-hour clock.
        DateButtonText.text = currentDateTime.ToString(@"dd/MM/yy HH:mm");
    }

    private void OnDateButtonClicked()
    {
        // A new calendar popup is created on every click, and the selection callback hides it
        // again.
        var calendarView = IPopupFactory<ICalendarView>.Create();
        
        ShowCalendar(
            calendarView, 
            null, 
            StreamTimeline.CurrentDateTime, 
            date =>
            {
                // Only the picked day is kept, and the time is reset to 08:00 on that day whatever
                // time was selected.
                StreamTimeline.CurrentDateTime.Value = date.Date.AddHours(8);
                calendarView.Hide();
            });
    }
    
    private void ShowCalendar(ICalendarView calendarView, string title, DateTime startDate, Action<DateTime> onDateSelected)
    {
        // The title is passed through unchanged, which is null from the date button. Selection is
        // limited to StreamDateRange start and finish.
        calendarView.Set(title, startDate, onDateSelected, StreamTimeline.StreamDateRange.Value.StartDateTime, StreamTimeline.StreamDateRange.Value.FinishDateTime);
    }
    
    private void OnStartTimePressed()
    {
        // Uses StreamPlaybackBounds, not StreamDateRange, so the jump target can differ from the
        // calendar limits.
        StreamTimeline.CurrentDateTime.Value = PlaybackControls.StreamPlaybackBounds.Value.StartDateTime;
    }

    private void OnEndTimePressed()
    {
        StreamTimeline.CurrentDateTime.Value = PlaybackControls.StreamPlaybackBounds.Value.FinishDateTime;
    }

    private void OnPlaybackSpeedChanged()
    {
        // The label text comes from the DisplayNameAttribute of the enum value rather than from
        // the enum name.
        PlaybackSpeedText.text = Deets.DisplayNameAttribute.Get(PlaybackControls.PlaybackSpeed.Value);
    }
}
