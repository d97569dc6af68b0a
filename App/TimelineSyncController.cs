/*
 * Synchronizes the project and stream timelines while the sync flag is on and a programme is
 * loaded. While on, both date ranges are set to one combined range and the current time is
 * mirrored between them. Each range's own value is recorded, so turning sync off or disposing puts
 * it back. Programme creation and removal queue a re-check of whether sync may stay on.
 */
using System;
using VALVIDEX.Controller;

public class TimelineSyncController : IDisposable
{
    public readonly ITimelineSync TimelineSync;
    public readonly IProjectTimeline ProjectTimeline;
    public readonly IStreamTimeline StreamTimeline;
    public readonly IProgrammeController ProgrammeController;
    public readonly IProgrammeDataController ProgrammeDataController;

    /// <summary>
    /// Each timeline's own range before combining; these values are restored on disable.
    /// </summary>
    private DateTimePeriod _originalProjectDates;
    private DateTimePeriod _originalStreamDates;
    /// <summary>
    /// True only while CalculateCombinedDates writes both ranges, so the range handlers skip those
    /// writes.
    /// </summary>
    private bool _isSettingDates;
    private bool _isEnabled;

    public TimelineSyncController(ITimelineSync timelineSync, IProjectTimeline projectTimeline, IStreamTimeline streamTimeline, IProgrammeController programmeController, IProgrammeDataController programmeDataController)
    {
        TimelineSync = timelineSync;
        ProjectTimeline = projectTimeline;
        StreamTimeline = streamTimeline;
        ProgrammeController = programmeController;
        ProgrammeDataController = programmeDataController;

        // The ranges as they start are the recorded ones, so the first (disabled) call keeps them.
        _originalProjectDates = ProjectTimeline.ProjectDateRange.Value;
        _originalStreamDates = StreamTimeline.StreamDateRange.Value;
        TimelineSync.IsEnabled.InvokeAndRegisterOnValueChanged(OnEnabledChanged);
    }

    public void Dispose()
    {
        SetEnabled(false);
        TimelineSync.IsEnabled.OnValueChanged -= OnEnabledChanged;
    }

    private void OnEnabledChanged()
    {
        // Sync needs both the flag and a current programme; if either is missing, the disable path
        // runs.
        SetEnabled(TimelineSync.IsEnabled && ProgrammeDataController.CurrentProgramme != null);
    }

    private void SetEnabled(bool enabled)
    {
        if (enabled)
        {
            // A re-check while sync is already on (a programme created meanwhile) keeps the
            // handlers and recorded ranges it has.
            if (_isEnabled) return;
            _isEnabled = true;

            ProjectTimeline.ProjectDateRange.OnValueChangedTo += OnProjectDatesChanged;
            StreamTimeline.StreamDateRange.OnValueChangedTo += OnStreamDatesChanged;
            ProjectTimeline.CurrentDateTime.OnValueChangedTo += OnCurrentDateTimeChanged;
            StreamTimeline.CurrentDateTime.OnValueChangedTo += OnCurrentDateTimeChanged;

            ProgrammeController.OnProgrammeCreated += OnProgrammeCreated;
            ProgrammeController.OnProgrammeRemoved += OnProgrammeRemoved;

            // Captured before combining, so the values restored later are the uncombined ones.
            _originalProjectDates = ProjectTimeline.ProjectDateRange.Value;
            _originalStreamDates = StreamTimeline.StreamDateRange.Value;

            CalculateCombinedDates();
            // At enable, the stream's current time is written to both timelines.
            OnCurrentDateTimeChanged(StreamTimeline.CurrentDateTime);

            return;
        }

        // The disable path also runs when sync was never on. In that case it puts back the ranges
        // recorded at construction.
        _isEnabled = false;
        ProjectTimeline.ProjectDateRange.OnValueChangedTo -= OnProjectDatesChanged;
        StreamTimeline.StreamDateRange.OnValueChangedTo -= OnStreamDatesChanged;
        ProjectTimeline.CurrentDateTime.OnValueChangedTo -= OnCurrentDateTimeChanged;
        StreamTimeline.CurrentDateTime.OnValueChangedTo -= OnCurrentDateTimeChanged;

        ProgrammeController.OnProgrammeCreated -= OnProgrammeCreated;
        ProgrammeController.OnProgrammeRemoved -= OnProgrammeRemoved;

        // Restores the latest uncombined ranges, including external changes recorded while sync
        // was on.
        ProjectTimeline.ProjectDateRange.Value = _originalProjectDates;
        StreamTimeline.StreamDateRange.Value = _originalStreamDates;
    }

    private void OnProjectDatesChanged(DateTimePeriod dates)
    {
        if (_isSettingDates) return;

        // An outside change to one range becomes that timeline's own range, and then both ranges
        // are recombined.
        _originalProjectDates = dates;
        CalculateCombinedDates();
    }

    private void OnStreamDatesChanged(DateTimePeriod dates)
    {
        if (_isSettingDates) return;

        _originalStreamDates = dates;
        CalculateCombinedDates();
    }

    private void CalculateCombinedDates()
    {
        // Without this guard, writing the combined range would fire both range handlers, which
        // would record the combined range as each timeline's own and lose the originals.
        _isSettingDates = true;
        DateTimePeriod projectDates = ProjectTimeline.ProjectDateRange.Value;
        DateTimePeriod streamDates = StreamTimeline.StreamDateRange.Value;
        // Both timelines receive this same value, so after the call their ranges are equal.
        DateTimePeriod combinedDates = projectDates.Encapsulate(streamDates);
        ProjectTimeline.ProjectDateRange.Value = combinedDates;
        StreamTimeline.StreamDateRange.Value = combinedDates;
        _isSettingDates = false;
    }
    private void OnCurrentDateTimeChanged(DateTime current)
    {
        // A time change on either timeline is written to both, so both show the same moment.
        ProjectTimeline.CurrentDateTime.Value = current;
        StreamTimeline.CurrentDateTime.Value = current;
    }

    private void OnProgrammeCreated(Programme programme)
    {
        // Re-checks later through DelayCall; if there is no current programme by then, sync turns
        // off and the ranges are restored.
        DelayCall.AddUnique(OnEnabledChanged);
    }

    private void OnProgrammeRemoved(Programme programme, bool isProgrammeRefresh)
    {
        DelayCall.AddUnique(OnEnabledChanged); // If they transition between the same programmes we don't want to assume the timeline sync will exists.
    }
}
