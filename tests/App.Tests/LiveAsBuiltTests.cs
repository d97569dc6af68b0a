using System;
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// Issue 16 job 5, live as built (SensGrid), in the project scene as the start builds it: the SensGrid projects, devices and
/// alerts menus, the live as built on/off events, the alert inspector and an alert pushed over SignalR.
/// </summary>
public class LiveAsBuiltTests : IDisposable
{
    public void Dispose() => ProgramRun.Close();

    /// <summary>The SensGrid service holds this answer for the route (its stand-in stores what is put).</summary>
    static void SensGrid(string route, object answer)
    {
        using var client = new HttpClient();
        client.PutAsync($"{ProgramRun.Backend.Url}/sensgrid/lab/api/{route}", new StringContent(JsonConvert.SerializeObject(answer))).Result.EnsureSuccessStatusCode();
    }

    static SelectableMenuDeets Menu(string name) => Object.FindObjectsOfType<SelectableMenuDeets>().Single(m => m.name == name);

    static SelectableMenuItemData Row(SelectableMenuDeets menu, string name)
    {
        SelectableMenuItemData item = null;
        Assert.True(HeadlessPlayer.RunUntil(() => (item = menu.Model.Items.FirstOrDefault(i => i.Name == name)) != null, 1000, 10), string.Join(",", menu.Model.Items.Select(i => i.Name)));
        return item;
    }

    static string[] LaBSent(string email, int tenantId) => ProgramRun.Events(email, tenantId)
        .Where(e => (string)e["ObjectType"] == LaBEventData.Type).Select(e => ((string)e["Key"]).Split('/', 2)[1] + " " + JObject.Parse((string)e["DataJson"])["IsActive"]).ToArray();

    [Fact]
    public void ASensGridProjectAndDeviceTurnedOnListTheirAlertsWhichTheInspectorShowsAndAnAlertPushedOverSignalRJoins()
    {
        const string email = "m16a.lab@example.com";
        const long sgTenant = 1601, sgProject = 16011, device = 160111;
        SensGrid("projects", new[] { new { TenantId = sgTenant, TenantName = "m16a Monitoring", PrjId = sgProject, Name = "m16a Tunnel", TimeZoneName = "UTC" } });
        SensGrid($"prjinstru/types/tenant/{sgTenant}/{sgProject}", new[] { new { PrjInsTypeId = 5, TypeNameAlias = "Tiltmeter" } });
        SensGrid($"dx/prjinstru/{sgTenant}/{sgProject}", new { data = new[] { new { TenantId = sgTenant, PrjId = sgProject, PrjInstruId = device, PrjInsTypeId = 5, DisplayName = "m16a TM-1", InstruName = "TM-1" } } });
        SensGrid($"prjalerttypes/{sgTenant}/{sgProject}", new[] { new { PrjAlertTypeId = 3, Name = "Tilt", Code = "T-AMBER", AlertColor = "#FFA500" } });
        SensGrid($"dx/prjalert/{sgTenant}/{sgProject}", new { data = new[] { new { PrjInstruId = device, PrjAlertTypeId = 3, TriggeredOn = "2026-12-01T08:00:00Z", TriggeredBy = "m16a sensor", Message = "Tilt over amber" } } });
        var tenantId = ProgramRun.CreateTenant(email, "m16a Live");
        ProgramRun.CreateProject(email, tenantId, "m16a Portal");
        ProgramRun.OpenProject(email, tenantId, "m16a Portal");

        // The user turns the SensGrid project on, then its device: each goes out as a live as built event and comes back.
        Row(Menu("LabProjectsMenu"), "m16a Tunnel").DoubleClick();
        Row(Menu("LabDevicesMenu"), "m16a TM-1").DoubleClick();
        var alerts = Menu("LabAlertsMenu");
        var alert = Row(alerts, "Tilt\nT-AMBER");
        Assert.Equal(new[] { $"liveasbuilt/{sgTenant}-{sgProject}/project True", $"liveasbuilt/{sgTenant}-{sgProject}-{device}/instrument True" }, LaBSent(email, tenantId));

        // The alert selected, the inspector shows it.
        alert.Click();
        var inspector = Object.FindObjectsOfType<InspectorView>().Single(v => v.GetComponent<SelectionInspectorInstaller>() != null);
        Assert.True(HeadlessPlayer.RunUntil(() => inspector.HasPanel("Latest Alert"), 1000, 10));
        Assert.Contains(inspector.GetComponentsInChildren<Deets.TextFieldView>(), f => f.Value == "Tilt over amber");

        // SensGrid raises another alert on the device: it is pushed over SignalR and joins the alerts.
        LicensedSignIn.Post(ProgramRun.Backend, LicensedSignIn.Token(email), $"sensgrid/lab/api/dx/prjAlert/{sgTenant}/{sgProject}",
            new { PrjInstruId = device, PrjAlertTypeId = 3, TriggeredOn = DateTime.UtcNow.ToString("o"), TriggeredBy = "m16a sensor", Message = "Tilt over red" });
        Assert.True(HeadlessPlayer.RunUntil(() => alerts.Model.Items.Count(i => i.Name == "Tilt\nT-AMBER") == 2, 1000, 10));
    }
}
