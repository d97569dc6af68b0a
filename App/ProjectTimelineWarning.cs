using System;
using UnityEngine;

/// <summary>
/// Warns when the current time changes while 4D BIM linking is off, at most once per 60 seconds.
/// </summary>
public class ProjectTimelineWarning : IDisposable
{
    public readonly IProjectTimeline ProjectTimeline;
    public readonly IWarningPrefs WarningPrefs;
    public readonly ISceneViewState SceneViewState;

    private IUserInputView _userInputView;
    private double _nextShowTime;
    private const double _showInterval = 60;
    private bool _firstChange = true;

    public ProjectTimelineWarning(IProjectTimeline projectTimeline, IWarningPrefs warningPrefs, ISceneViewState sceneViewState)
    {
        ProjectTimeline = projectTimeline;
        WarningPrefs = warningPrefs;
        SceneViewState = sceneViewState;

        ProjectTimeline.ProjectDateRange.OnValueChanging += ProjectDateRange_OnValueChanged;
        ProjectTimeline.CurrentDateTime.OnValueChanged += CurrentDateTime_OnValueChanged;
    }

    public void Dispose()
    {
        ProjectTimeline.ProjectDateRange.OnValueChanging -= ProjectDateRange_OnValueChanged;
        ProjectTimeline.CurrentDateTime.OnValueChanged -= CurrentDateTime_OnValueChanged;
    }

    private void ProjectDateRange_OnValueChanged(ref DateTimePeriod range)
    {
        // A new date range moves the current time to its start once as a side effect (the timeline's own handler does it,
        // before others hear of the range); that first change is ignored.
        _firstChange = !range.Equals(ProjectTimeline.ProjectDateRange.Value) && range.StartDateTime != ProjectTimeline.CurrentDateTime.Value;
    }

    private void CurrentDateTime_OnValueChanged()
    {
        if (_firstChange)
        {
            _firstChange = false;
            return;
        }

        // Skipped when a popup is open, the warning is muted, 4D linking is on, the timeline controls
        // are visible or the interval is still running.
        if (_userInputView != null || WarningPrefs.MuteTimelineWarning || SceneViewState.FourDeeModeActive.Value || ProjectTimeline.ControlsVisibility.Value || Time.realtimeSinceStartupAsDouble < _nextShowTime)
        {
            return;
        }

        _userInputView = IPopupFactory<IUserInputView>.Create();
        _userInputView.Title = "4D Bim Linked is Disabled";
        _userInputView.AddLabel("BIMs will not update as time changes.");
        _userInputView.AddToggleField("Don't show this warning again?")
            .Set(WarningPrefs.MuteTimelineWarning, (val) => WarningPrefs.MuteTimelineWarning = val);
        _userInputView.AddButton("Turn on control", () =>
        {
            SceneViewState.FourDeeModeActive.Value = true;
            // Both buttons restart the 60-second quiet interval and free the slot for a new popup.
            _nextShowTime = Time.realtimeSinceStartup + _showInterval;
            _userInputView = null;
        }, false, false);
        _userInputView.AddCancelButton("Dismiss", () =>
        {
            _nextShowTime = Time.realtimeSinceStartup + _showInterval;
            _userInputView = null;
        });
    }
}
