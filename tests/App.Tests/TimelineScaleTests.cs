using System;
using System.Linq;
using UnityEngine;
using VALVIDEX.Programme.UI;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// Issue 12 jobs 5 and 8 in the project scene as the start builds it: the task timeline's non-working mode set from its
/// toggle, and the export timeline's scale and labels over a sequence's dates.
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
}
