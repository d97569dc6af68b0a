using System;
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// Live as built (SensGrid), in the project scene as the start builds it: the SensGrid projects, devices and
/// alerts menus, the live as built on/off events, the alert inspector and an alert pushed over SignalR.
/// </summary>
public class LiveAsBuiltTests : IDisposable
{
    public void Dispose() => ProgramRun.Close();

    /// <summary>The SensGrid service holds this answer for the route (its stand-in stores what is put).</summary>
    internal static void SensGrid(string route, object answer)
    {
        using var client = new HttpClient();
        client.PutAsync($"{ProgramRun.Backend.Url}/sensgrid/lab/api/{route}", new StringContent(JsonConvert.SerializeObject(answer))).Result.EnsureSuccessStatusCode();
    }

    /// <summary>SensGrid holds one project (the only one the user sees) with one tiltmeter, which has raised one amber tilt alert.</summary>
    static void SensGridProject(long sgTenant, long sgProject, string name, long device, string deviceName)
    {
        SensGrid("projects", new[] { new { TenantId = sgTenant, TenantName = "m16a Monitoring", PrjId = sgProject, Name = name, TimeZoneName = "UTC" } });
        SensGrid($"prjinstru/types/tenant/{sgTenant}/{sgProject}", new[] { new { PrjInsTypeId = 5, TypeNameAlias = "Tiltmeter" } });
        SensGrid($"dx/prjinstru/{sgTenant}/{sgProject}", new { data = new[] { new { TenantId = sgTenant, PrjId = sgProject, PrjInstruId = device, PrjInsTypeId = 5, DisplayName = deviceName, InstruName = deviceName } } });
        SensGrid($"prjalerttypes/{sgTenant}/{sgProject}", new[] { new { PrjAlertTypeId = 3, Name = "Tilt", Code = "T-AMBER", AlertColor = "#FFA500" } });
        SensGrid($"dx/prjalert/{sgTenant}/{sgProject}", new { data = new[] { new { PrjInstruId = device, PrjAlertTypeId = 3, TriggeredOn = "2026-12-01T08:00:00Z", TriggeredBy = "m16a sensor", Message = "Tilt over amber" } } });
    }

    static SelectableMenuDeets Menu(string name)
    {
        ProgramRun.Show(name);
        return Object.FindObjectsOfType<SelectableMenuDeets>().Single(m => m.name == name);
    }

    static SelectableMenuItemData Row(SelectableMenuDeets menu, string name)
    {
        SelectableMenuItemData item = null;
        Assert.True(HeadlessPlayer.RunUntil(() => (item = menu.Model.Items.FirstOrDefault(i => i.Name == name)) != null, 1000, 10), string.Join(",", menu.Model.Items.Select(i => i.Name)));
        return item;
    }

    /// <summary>The rows the menu shows, in their order.</summary>
    static string Rows(SelectableMenuDeets menu) => string.Join(",", ProgramRun.Rows(menu));

    static string[] LaBSent(string email, int tenantId) => ProgramRun.Events(email, tenantId)
        .Where(e => (string)e["ObjectType"] == LaBEventData.Type).Select(e => ((string)e["Key"]).Split('/', 2)[1] + " " + JObject.Parse((string)e["DataJson"])["IsActive"]).ToArray();

    [Fact]
    public void ASensGridProjectAndDeviceTurnedOnListTheirAlertsWhichTheInspectorShowsAndAnAlertPushedOverSignalRJoins()
    {
        const string email = "m16a.lab@example.com";
        const long sgTenant = 1601, sgProject = 16011, device = 160111;
        SensGridProject(sgTenant, sgProject, "m16a Tunnel", device, "m16a TM-1");
        var tenantId = ProgramRun.CreateTenant(email, "m16a Live");
        ProgramRun.CreateProject(email, tenantId, "m16a Portal");
        ProgramRun.OpenProject(email, tenantId, "m16a Portal");

        // The user turns the SensGrid project on, then its device: each goes out as a live as built event and comes back.
        ProgramRun.ClickRow(Menu("LabProjectsMenu"), "m16a Tunnel", 2);
        ProgramRun.ClickRow(Menu("LabDevicesMenu"), "m16a TM-1", 2);
        var alerts = Menu("LabAlertsMenu");
        var alert = Row(alerts, "Tilt\nT-AMBER");
        Assert.Equal(new[] { $"liveasbuilt/{sgTenant}-{sgProject}/project True", $"liveasbuilt/{sgTenant}-{sgProject}-{device}/instrument True" }, LaBSent(email, tenantId));

        // The alert selected, the inspector shows it.
        alert.Click();
        var inspector = InspectorTests.SelectionInspector();
        Assert.True(HeadlessPlayer.RunUntil(() => inspector.HasPanel("Latest Alert"), 1000, 10));
        Assert.Contains(inspector.GetComponentsInChildren<Deets.TextFieldView>(), f => f.Value == "Tilt over amber");
        var selected = (LorsaniaSensGridAlert)alert.Selectable;
        Assert.Same(selected.DatumAlert, selected.StreamObject.CurrentAlert.Value);

        // SensGrid raises another alert on the device: it is pushed over SignalR, joins the alerts and is toasted.
        string toast = null;
        Injector.Resolve<IToast>().OnNewToastCreated += t => toast = t.Message;
        LicensedSignIn.Post(ProgramRun.Backend, LicensedSignIn.Token(email), $"sensgrid/lab/api/dx/prjAlert/{sgTenant}/{sgProject}",
            new { PrjInstruId = device, PrjAlertTypeId = 3, TriggeredOn = DateTime.UtcNow.ToString("o"), TriggeredBy = "m16a sensor", Message = "Tilt over red" });
        Assert.True(HeadlessPlayer.RunUntil(() => alerts.Model.Items.Count(i => i.Name == "Tilt\nT-AMBER") == 2 && toast == "New Alert: Tilt : T-AMBER", 1000, 10));
    }

    [Fact]
    public void AProjectAndDeviceTurnedOnEarlierAreOnWhenTheSceneOpensAndTheDeviceTurnedOffDropsItsAlerts()
    {
        const string email = "m16a.laboff@example.com";
        const long sgTenant = 1601, sgProject = 16012, device = 160121;
        SensGridProject(sgTenant, sgProject, "m16a Viaduct", device, "m16a TM-2");
        // Its device has also raised an alert of a type the project's alert types do not hold (yet).
        SensGrid($"dx/prjalert/{sgTenant}/{sgProject}", new { data = new[] { new { PrjInstruId = device, PrjAlertTypeId = 3, TriggeredOn = "2026-12-01T08:00:00Z" }, new { PrjInstruId = device, PrjAlertTypeId = 99, TriggeredOn = "2026-12-02T08:00:00Z" } } });
        var tenantId = ProgramRun.CreateTenant(email, "m16a Live Off");
        var projectGuid = ProgramRun.CreateProject(email, tenantId, "m16a Abutment");
        // Another user's program turned the SensGrid project and its device on.
        IEventData[] on = { new LaBProjectData { TenantId = sgTenant, ProjectId = sgProject, IsActive = true }, new LaBInstrumentData { TenantId = sgTenant, ProjectId = sgProject, InstrumentId = device, IsActive = true } };
        LicensedSignIn.Post(ProgramRun.Backend, LicensedSignIn.Token(email), $"api/tenants/{tenantId}/events", on.Select(d => d.BuildEvent(projectGuid, ((LaBEventData)d).ObjectId)).ToArray());
        ProgramRun.OpenProject(email, tenantId, "m16a Abutment");
        var alerts = Menu("LabAlertsMenu");
        Assert.True(HeadlessPlayer.RunUntil(() => Rows(alerts) == "Missing Type\n,Tilt\nT-AMBER", 1000, 10), Rows(alerts));
        // Sorted by type, descending, the known type comes first.
        alerts.SortComparers.ToggleFilter.GetComponentsInChildren<TBSortToggle>().Where(t => t != alerts.SortComparers.ToggleFilter.TemplateToggle).ElementAt(2).State.Value = TBSortToggle.SortState.Descending;
        Assert.True(HeadlessPlayer.RunUntil(() => Rows(alerts) == "Tilt\nT-AMBER,Missing Type\n", 1000, 10), Rows(alerts));
        var devices = Menu("LabDevicesMenu");
        Assert.True(HeadlessPlayer.RunUntil(() => ProgramRun.Rows(devices, "Details").SequenceEqual(new[] { "Active: Tiltmeter" }), 1000, 10));

        // The user turns the device off (double-click, then the dialog's Deactivate): the event goes out and its alert leaves.
        ProgramRun.ClickRow(devices, "m16a TM-2", 2);
        ProgramRun.Click(ProgramRun.Popup("Deactivate m16a TM-2?"), "Deactivate");
        Assert.True(HeadlessPlayer.RunUntil(() => Rows(alerts) == "" && ProgramRun.Rows(devices, "Details").SequenceEqual(new[] { "Tiltmeter" }), 1000, 10));
        Assert.Equal($"liveasbuilt/{sgTenant}-{sgProject}-{device}/instrument False", LaBSent(email, tenantId).Last());
    }
}
