using System;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using VALVIDEX.Programme.UI;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// In the project scene as the start builds it: the task timeline's non-working mode set from its
/// toggle, the Gantt's time scale as it is zoomed, the stream's date range ruler and the export timeline's scale and labels over a sequence's dates.
/// </summary>
public class TimelineScaleTests : IDisposable
{
    const string Email = "h12nw.scale@example.com";

    public void Dispose() => ProgramRun.Close();

    [Fact]
    public void TheNonWorkingToggleSetsTheTaskTimelinesModeAndLeavesItAloneWhileHidden()
    {
        var tenantId = ProgramRun.CreateTenant(Email, "h12nw Shifts");
        ProgramRun.CreateProject(Email, tenantId, "h12nw Dock");
        ProgramRun.OpenProject(Email, tenantId, "h12nw Dock");
        var toggle = Object.FindObjectOfType<TimelineNonWorkingModeToggle>();
        var timeline = Object.FindObjectOfType<TaskTimelineModeView>().TaskTimeline;
        Assert.False(timeline.NonWorkingMode.Value);

        toggle.Toggle.isOn = true;
        Assert.True(timeline.NonWorkingMode.Value);
        timeline.NonWorkingMode.Value = false;
        Assert.False(toggle.Toggle.isOn);

        // Hidden, the toggle is detached: neither side follows the other till it shows again.
        toggle.gameObject.SetActive(false);
        toggle.Toggle.isOn = true;
        Assert.False(timeline.NonWorkingMode.Value);
        toggle.gameObject.SetActive(true);
        Assert.False(toggle.Toggle.isOn);
    }

    /// <summary>A click on the date track at this fraction along it.</summary>
    static void ClickDateTrack(SequencesView view, float fraction)
    {
        var corners = new Vector3[4];
        view.DateTimeBar.Content.GetWorldCorners(corners);
        view.DateTimeBar.OnPointerClick(new PointerEventData(EventSystem.current) { position = Vector3.Lerp(corners[0], corners[2], fraction) });
    }

    [Fact]
    public void TheExportTimelineShowsTheSequencesDatesInTheFormatOfTheScaleTheirSpanChoosesAndItsPickFollowsTheProjectDate()
    {
        var tenantId = ProgramRun.CreateTenant(Email, "h12nw Export");
        ProgramRun.CreateProject(Email, tenantId, "h12nw Reel");
        ProgramRun.OpenProject(Email, tenantId, "h12nw Reel");
        var window = ViewStateTests.Window<SequencesMenuInstaller>();
        window.Actions.NamedActions.Single(a => a.Name == "Create New Sequence").Action.Invoke();
        var sequences = Injector.Resolve<ISequencesDataController>().Sequences;
        Assert.True(HeadlessPlayer.RunUntil(() => sequences.Count == 1, 1000, 10));
        var sequence = sequences.Values.Single();
        // Opened in its editor as the sequence inspector's Edit does.
        SequenceEditorTab.Open();
        Injector.Resolve<IActiveSequence>().Value = sequence;
        var view = Object.FindObjectOfType<SequencesView>();

        // Date keyframes ten days apart (at 8 o'clock) clicked on the date track, then the export timeline turned on.
        var timeline = Injector.Resolve<IProjectTimeline>();
        var start = timeline.ProjectDateRange.Value.StartDateTime.Date.AddHours(8);
        timeline.CurrentDateTime.Value = start;
        ClickDateTrack(view, 0);
        timeline.CurrentDateTime.Value = start.AddDays(10);
        ClickDateTrack(view, 3 / 900f);
        Assert.True(HeadlessPlayer.RunUntil(() => sequence.ProjectTimes.Count == 2, 1000, 10));
        view.EnableTimelineToggle.isOn = true;
        var export = Object.FindObjectOfType<ExportTimelineView>();
        Assert.True(export.Content.activeSelf);

        // Ten days are shown in days: each end and the pick (at the project's date) give the date and the hour.
        static string Day(DateTime d) => $"{d:ddd dd MMM yy} - {d:HH}:00";
        Assert.Equal(Day(start), export.TimeScaleView.LeftTimeLabel.text);
        Assert.Equal(Day(start.AddDays(10)), export.TimeScaleView.RightTimeLabel.text);
        Assert.Equal(Day(start.AddDays(10)), export.TimelinePick.TimeLabel.text);
        timeline.CurrentDateTime.Value = start.AddDays(5);
        Assert.Equal(0.5f, export.TimelinePick.Pick.anchorMin.x, 3);
        Assert.Equal(Day(start.AddDays(5)), export.TimelinePick.TimeLabel.text);

        // Turned off, the export timeline hides, its pick goes back to the first keyframe and no longer follows the project.
        view.EnableTimelineToggle.isOn = false;
        timeline.CurrentDateTime.Value = start.AddDays(2);
        Assert.False(export.Content.activeSelf);
        Assert.Equal(Day(start), export.TimelinePick.TimeLabel.text);
    }

    [Fact]
    public void TheGanttsTimeScaleTakesTheUnitItsZoomCallsForAndLabelsTheSpanAndTicksInIt()
    {
        var tenantId = ProgramRun.CreateTenant(Email, "h12nw Ruler");
        ProgramRun.CreateProject(Email, tenantId, "h12nw Jetty");
        ProgramRun.OpenProject(Email, tenantId, "h12nw Jetty");
        var scale = Object.FindObjectOfType<TimeScaleView>();
        var scrollbar = scale.transform.parent.GetComponentInChildren<HorizontalMinMaxScrollbar>();
        var start = Injector.Resolve<IProjectTimeline>().ProjectDateRange.Value.StartDateTime;
        string[] Ticks() => scale.ContentRect.GetComponentsInChildren<TMPro.TMP_Text>().Select(t => t.text).ToArray();

        // The project's hundred days are shown in months: the ends give the years.
        Assert.True(HeadlessPlayer.RunUntil(() => scale.LeftTimeLabel.gameObject.activeSelf && scale.LeftTimeLabel.text == $"{start:yyyy}", 1000, 10));
        // Zoomed to five days, in days: the ends give the month, the ticks the days.
        scrollbar.SetTargetBounds(new Range<double>(0, 0.05), false);
        Assert.True(HeadlessPlayer.RunUntil(() => scale.LeftTimeLabel.text == $"{start:MMM yyyy}", 1000, 10));
        Assert.Contains($"{start:MMM dd}", Ticks());
        // Zoomed to a day, in hours: the ends give the day.
        scrollbar.SetTargetBounds(new Range<double>(0, 0.01), false);
        Assert.True(HeadlessPlayer.RunUntil(() => scale.LeftTimeLabel.text == $"{start:ddd dd MMM yyyy}", 1000, 10));
        Assert.Contains($"{start:h:mm:tt}", Ticks());
    }

    [Fact]
    public void TheStreamRulersPickStandsAtTheStreamsTimeAndItsDayLabelsNameEachMonthOnce()
    {
        var tenantId = ProgramRun.CreateTenant(Email, "h12nw Gauge");
        ProgramRun.CreateProject(Email, tenantId, "h12nw Weir");
        ProgramRun.OpenProject(Email, tenantId, "h12nw Weir");
        ProgramRun.Show("StreamTimeline");
        var ruler = Object.FindObjectOfType<TimelineBoundsView>();
        foreach (var rect in new[] { ruler.rectTransform, ruler.ContentRect }) rect.sizeDelta = new Vector2(900, 30);

        // The stream goes to noon on 3 March: a week's range to noon on the 4th, in days from 25 February.
        Injector.Resolve<IStreamTimeline>().GoToDateWithOffset(new DateTime(2026, 3, 3, 12, 0, 0));
        Assert.Equal(6 / 7f, (ruler.Pick.anchorMin.x + ruler.Pick.anchorMax.x) / 2, 3);
        static string Month(int month, int day) => $"{new DateTime(2026, month, day):MMM dd}";
        var expected = new[] { Month(2, 25), "26", "27", "28", Month(3, 1), "02", "03", "04", "05" }.OrderBy(t => t);
        Assert.True(HeadlessPlayer.RunUntil(() => ruler.ContentRect.GetComponentsInChildren<TMPro.TMP_Text>().Select(t => t.text).OrderBy(t => t).SequenceEqual(expected), 1000, 10));
    }
}
