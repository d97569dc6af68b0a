using System;
using System.Linq;
using UnityEngine;
using VALVIDEX.Controller;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// Parts that show later take a click at their point: the calendar popup's days, arrows and Accept, and rows
/// added at runtime (GIS layers, history, device vitals, a BIM links group's rows), each list's rows one below another.
/// </summary>
public class LaterPartsPointTests : IDisposable
{
    public void Dispose() => ProgramRun.Close();

    /// <summary>The calendar open on top: its window's parts all take their points; its month arrows clicked to the date's month, then
    /// the date's day and Accept.</summary>
    static void PickAt(DateTime date)
    {
        Lorsania.CalendarView calendar = null;
        Assert.True(HeadlessPlayer.RunUntil(() => (calendar = Object.FindObjectsOfType<Lorsania.CalendarView>().LastOrDefault(c => c.isActiveAndEnabled)) != null, 1000, 10));
        Assert.Equal("", ClickSweep.Sweep(ClickSweep.Window(calendar)));
        while (calendar.CurrentCalendarDate.Month != date.Month) ProgramRun.ClickAt(calendar.CurrentCalendarDate < date ? calendar.NextMonthButton : calendar.PrevMonthButton);
        ProgramRun.ClickAt(calendar.GetComponentsInChildren<Lorsania.CalendarViewItem>().Single(i => i.Button.gameObject.activeSelf && i.Date.Day == date.Day).Button.Button);
        Assert.Equal(date, calendar.CurrentSelectedDate);
        ProgramRun.ClickAt(calendar.AcceptButton);
        ProgramRun.Command($"frames 1");
    }

    [Fact]
    public void AProgrammesDatesArePickedInTheCalendarByPointAnEndBeforeItsStartRefused()
    {
        const string email = "h56i.calendar@example.com";
        var tenantId = ProgramRun.CreateTenant(email, "h56i Calendar");
        ProgramRun.CreateProject(email, tenantId, "h56i Berth");
        ProgramRun.OpenProject(email, tenantId, "h56i Berth");
        ProgramRun.ClickAt(Object.FindObjectOfType<ProgrammeMenuView>().CreateProgrammeButton);
        CreateProgrammeView popup = null;
        Assert.True(HeadlessPlayer.RunUntil(() => (popup = Object.FindObjectOfType<CreateProgrammeView>()) != null, 1000, 10));
        ProgramRun.Command($"frames 1");
        ProgramRun.ClickAt(popup.TasksInput);
        ProgramRun.Command($"type TasksInput 2");
        // The start's calendar leads into the end's: an end before the start is refused at Accept, then picked a month on.
        ProgramRun.ClickAt(popup.StartDateCalendarButton);
        var start = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 10);
        PickAt(start);
        PickAt(start.AddDays(-5));
        ProgramRun.ClickAt(popup.AcceptButton);
        Assert.True(popup.CalendarEndError.activeSelf);
        ProgramRun.ClickAt(popup.EndDateCalendarButton);
        var end = start.AddMonths(1);
        PickAt(end);
        ProgramRun.ClickAt(popup.AcceptButton);
        var programmes = Injector.Resolve<IProgrammeTasks>();
        Assert.True(HeadlessPlayer.RunUntil(() => programmes.CurrentProgramme.Value != null, 1000, 10));
        Assert.Equal((start, end), (((DateTime)programmes.CurrentProgramme.Value.StartDateTime).Date, ((DateTime)programmes.CurrentProgramme.Value.FinishDateTime).Date));
    }

    [Fact]
    public void RowsAddedAtRuntimeLieOneBelowAnotherAndTakeTheirPoints()
    {
        const string email = "h56i.rows@example.com";
        var tenantId = ProgramRun.CreateTenant(email, "h56i Rows");
        var projectGuid = ProgramRun.CreateProject(email, tenantId, "h56i Jetty");
        ProgramRun.OpenProject(email, tenantId, "h56i Jetty");
        ProgramRun.WaitForMap();
        // Two GIS layers, by URL and by file; two history rows from another user's moves; a BIM links group's two rows shown.
        var gis = Object.FindObjectOfType<GisLayerView>();
        GisLayerViewItem[] Layers() => gis.ContentRoot.GetComponentsInChildren<GisLayerViewItem>();
        gis.PickUrlButton.Button.onClick.Invoke();
        (gis.NameField.Text, gis.UrlField.Text) = ("Parcels", "https://gis.example.com/arcgis/rest/services/Parcels/MapServer");
        ProgramRun.Click(ProgramRun.Popup("Add Layer"), "Add");
        Assert.True(HeadlessPlayer.RunUntil(() => Layers().Length == 1, 1000, 10));
        gis.PickFileButton.Button.onClick.Invoke();
        gis.FilePickerField.Value = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "h56i site.slpk");
        ProgramRun.Click(ProgramRun.Popup("Add Layer File"), "Add");
        foreach (var guid in new[] { Guid.NewGuid().ToString(), Guid.NewGuid().ToString() })
            LicensedSignIn.Post(ProgramRun.Backend, LicensedSignIn.Token("h56i.site@example.com"), $"api/tenants/{tenantId}/events",
                new[] { ((IEventData)new ProjectObjectTransformData(new VbTransform(new VbPosition(1, 2, 3), VbRotation.Default))).BuildEvent(projectGuid, guid) });
        HistoryItemView[] history = null;
        Assert.True(HeadlessPlayer.RunUntil(() => Layers().Length == 2 && (history = Object.FindObjectsOfType<HistoryItemView>().Where(r => r.gameObject.activeInHierarchy).ToArray()).Length == 2, 1000, 10));
        var bim = Object.FindObjectsOfType<BimLinksView>().Single(p => p.name == "BimLinksView");
        bim.AddManualItem("Wall", "1"); bim.AddManualItem("Slab", "2");
        ProgramRun.ClickAt(bim.ManualDropdown.CollapsableToggle);
        var vitals = Object.FindObjectOfType<DeviceVitalsView>();
        foreach (var group in vitals.GetComponentsInChildren<TBNodeItemParent>()) ProgramRun.ClickAt(group.CollapsableToggle);
        Assert.Equal("", string.Concat(new Component[] { gis, history[0], vitals, bim }.Select(view => ClickSweep.Sweep(ClickSweep.Window(view)))));
        // A layer's eye and a history row by point.
        ProgramRun.ClickAt(Layers()[1].VisibilityToggle);
        Assert.False(Layers()[1].VisibilityToggle.isOn);
        ProgramRun.ClickAt(history[1]);
        Assert.StartsWith($"object {history[1].objectIdText.text} was", Object.FindObjectOfType<HistoryView>().GetComponentsInChildren<TMPro.TMP_Text>().Single(t => t.name == "_descriptionText").text);
    }
}
