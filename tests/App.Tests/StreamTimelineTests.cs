using System;
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json;
using UnityEngine;
using Xunit;
using static ProgramRun;
using Object = UnityEngine.Object;

/// <summary>
/// In the project scene as the start builds it: the stream timeline of live devices (live mode,
/// playback, following a device, its path's keyframes, deactivating a twin project); the ArcGIS sign-in's set-up with its
/// local redirect listener.
/// </summary>
public class StreamTimelineTests : IDisposable
{
    /// <summary>
    /// xUnit makes a new instance for each fact and disposes it afterwards, so every test opens its
    /// project in a freshly started program.
    /// </summary>
    public void Dispose() => ProgramRun.Close();

    const long SgTenant = 1616, SgProject = 1602, Instrument = 7;

    /// <summary>The SensGrid service lists this answer at the path.</summary>
    static void SensGrid(string path, object answer)
    {
        using var client = new HttpClient();
        // Result blocks until the put is done, and EnsureSuccessStatusCode makes a refused seed
        // fail the test at once rather than later as a timeout.
        client.PutAsync($"{Backend.Url}/sensgrid/lab/api/{path}", new StringContent(JsonConvert.SerializeObject(answer))).Result.EnsureSuccessStatusCode();
    }

    /// <summary>A SensGrid project (in the machine's time zone) with a rover that read its position three times, ten minutes apart, three hours ago;
    /// another user's program turned on live as built for both; the project is open and the rover's readings loaded.</summary>
    static (int tenantId, string projectGuid, StreamObject rover) OpenWithRover(string email, string tenant)
    {
        // Starting three hours back puts all three readings, at 0, 10 and 20 minutes, in the past:
        // the last is two hours forty minutes ago.
        var start = DateTime.UtcNow.AddHours(-3);
        SensGrid("projects", new[] { new { TenantId = SgTenant, PrjId = SgProject, Name = "m16b Tunnel", TimeZoneName = TimeZoneInfo.Local.Id } });
        SensGrid($"PrjInstru/types/tenant/{SgTenant}/{SgProject}", new[] { new { PrjInsTypeId = 1 } });
        SensGrid($"dx/prjinstru/{SgTenant}/{SgProject}", new { data = new[] { new { TenantId = SgTenant, PrjId = SgProject, PrjInstruId = Instrument, PrjInsTypeId = 1, DisplayName = "m16b Rover" } } });
        // Readings get dataId 1 to 3, round-trip ("o") timestamps and latitudes 51.500, 51.501 and
        // 51.502 at a fixed longitude, so a later reading always lies further north.
        SensGrid($"instrudata/{SgTenant}/{SgProject}/{Instrument}", new { columns = new object[0],
            data = Enumerable.Range(0, 3).Select(i => new { dataId = i + 1, instrumentDateTime = start.AddMinutes(10 * i).ToString("o"), latitude = 51.5 + i * 0.001, longitude = -0.12 }) });
        // The tenant and project are created for this email; the events below are posted with a
        // licensed token, as another user's program would.
        var tenantId = CreateTenant(email, tenant);
        var projectGuid = CreateProject(email, tenantId, "m16b Shaft");
        // Two events, one turning the SensGrid project on and one its instrument, each keyed by
        // its ObjectIdFor id and built for the twin project's guid.
        LicensedSignIn.Post(Backend, LicensedSignIn.Token(email), $"api/tenants/{tenantId}/events", new[]
        {
            ((IEventData)new LaBProjectData { TenantId = SgTenant, ProjectId = SgProject, IsActive = true }).BuildEvent(projectGuid, LaBProjectData.ObjectIdFor(SgTenant, SgProject)),
            ((IEventData)new LaBInstrumentData { TenantId = SgTenant, ProjectId = SgProject, InstrumentId = Instrument, IsActive = true }).BuildEvent(projectGuid, LaBInstrumentData.ObjectIdFor(SgTenant, SgProject, Instrument)),
        });
        OpenProject(email, tenantId, "m16b Shaft");
        Show("StreamTimeline");
        var models = Injector.Resolve<ISensGridModels>();
        // Waits until exactly one device passes the filter and it holds all three readings.
        Assert.True(HeadlessPlayer.RunUntil(() => models.FilteredObjects.Count == 1 && models.FilteredObjects.Single().Item.Data.Count == 3, 1500, 10));
        return (tenantId, projectGuid, models.FilteredObjects.Single());
    }

    [Fact]
    public void TheRoversReadingsPlayInLiveModeStepAndPlaybackAndTheCameraFollowsTheRover()
    {
        var (_, _, rover) = OpenWithRover("m16b.stream@example.com", "m16b Stream");
        var timeline = Injector.Resolve<IStreamTimeline>();
        var controls = Object.FindObjectOfType<StreamTimelinePlaybackControlsView>();
        var readings = rover.Item.Data.ToArray();

        // Live mode: the time goes to the range's end, where the rover shows its latest reading.
        controls.LiveToggle.isOn = true;
        // Live mode puts the current time at the range's finish; the rover's current reading is
        // then dataId 3, the last one.
        Assert.Equal((true, timeline.StreamDateRange.Value.FinishDateTime, 3L), (timeline.IsLive.Value, timeline.CurrentDateTime.Value, rover.Current.Value.Id));
        // A step back goes to the reading before the rover's current one, which leaves live mode.
        controls.PreviousKeyframeButton.onClick.Invoke();
        // readings[1] is the second reading (dataId 2, start plus ten minutes); stepping back to
        // it turns the live toggle off.
        Assert.Equal((false, readings[1].Timestamp, 2L), (controls.LiveToggle.isOn, timeline.CurrentDateTime.Value, rover.Current.Value.Id));

        // The rover's label selects it; the inspector's Follow follows it: playing moves it, and the camera with it.
        InspectorTests.SelectionInspector();
        var label = Object.FindObjectsOfType<StreamTimelineLabelView>().Single(l => l.Data.Value?.LabelName == "m16b Rover");
        label.MainButton.OnClick.Invoke();
        Deets.LabelledButton follow = null;
        // The assignment inside the condition keeps the active Follow button that was found, so it
        // can be clicked below.
        Assert.True(HeadlessPlayer.RunUntil(() => (follow = Object.FindObjectsOfType<Deets.LabelledButton>().FirstOrDefault(b => b.Text == "Follow" && b.gameObject.activeInHierarchy)) != null, 1000, 10));
        follow.Button.onClick.Invoke();
        Assert.True(Injector.Resolve<IStreamObjectFollower>().IsFollowingObject(rover));
        HeadlessPlayer.Frames(5);
        // The camera's position is taken before playing so the assertion below can tell it moved.
        var camera = Camera.main.transform.position;
        controls.PlayToggle.isOn = true;
        // Playing from the second reading must bring the rover north of latitude 51.501, towards
        // the third reading.
        Assert.True(HeadlessPlayer.RunUntil(() => rover.Current.Value.Latitude > readings[1].Latitude && Camera.main.transform.position != camera, 1000, 10));
        Assert.True(timeline.CurrentDateTime.Value > readings[1].Timestamp);
        // Playback is stopped so the timeline does not keep advancing.
        controls.PlayToggle.isOn = false;
    }

    [Fact]
    public void TheSelectedRoversPathKeyframeSetsTheTimeAndDeactivatingTheTwinProjectTakesItsRoverOff()
    {
        const string email = "m16b.path@example.com";
        var (tenantId, projectGuid, rover) = OpenWithRover(email, "m16b Path");
        var timeline = Injector.Resolve<IStreamTimeline>();
        var selection = Injector.Resolve<ISelection>();

        // The selected rover's path has a keyframe per reading; picking one sets the time to it and selects the rover again.
        Injector.Resolve<IStreamedObjectSelection>().SetContents(rover);
        StreamObjectPathKeyframe[] keyframes = null;
        Assert.True(HeadlessPlayer.RunUntil(() => (keyframes = Object.FindObjectsOfType<StreamObjectPathKeyframe>()).Length == 3, 1000, 10));
        // Keyframes are matched to readings by their date, one keyframe per reading.
        var first = keyframes.Single(k => k.DateTime == rover.Item.Data[0].Timestamp);
        selection.SetContents(first);
        // Selecting the keyframe sets the time to its reading, and the selection becomes the
        // rover, not the keyframe.
        Assert.Equal((rover.Item.Data[0].Timestamp, (ISelectable)rover), (timeline.CurrentDateTime.Value, selection.Single()));

        // The twin project chosen in the twin projects menu and deleted is deactivated: the event goes out, the rover goes.
        var project = Injector.Resolve<ISensGridModels>().ActiveProjects.Single();
        Injector.Resolve<ILorsaniaSensGridProjectSelection>().SetContents(project);
        // The key is held for one frame before it is released so the press is seen in that frame.
        Input.PressKey(KeyCode.Delete);
        HeadlessPlayer.Frame();
        Input.ReleaseKey(KeyCode.Delete);
        UserInputView dialog = null;
        // The dialog names the SensGrid project (m16b Tunnel), not the twin project.
        Assert.True(HeadlessPlayer.RunUntil(() => (dialog = Popup("Deactivate m16b Tunnel?")) != null, 1000, 10));
        Click(dialog, "Deactivate");
        var models = Injector.Resolve<ISensGridModels>();
        Assert.True(HeadlessPlayer.RunUntil(() => models.ActiveProjects.Count == 0 && models.FilteredObjects.Count == 0, 1000, 10));
        // The deactivation is checked on the backend: an event whose key holds the project's
        // object id and whose data sets IsActive to false.
        Assert.Contains(ProgramRun.Events(email, tenantId, projectGuid), e => ((string)e["Key"]).Contains(LaBProjectData.ObjectIdFor(SgTenant, SgProject)) && ((string)e["DataJson"]).Contains("\"IsActive\":false"));
    }

    [Fact]
    public void ADeviceWhoseLatestEntryIsAnAlertTakesItsLatestReadingAsCurrent()
    {
        const string email = "m16b.alert@example.com";
        // This test uses its own SensGrid project and instrument ids, distinct from the rover's.
        const long sgProject = 1603, instrument = 8;
        var start = DateTime.UtcNow.AddHours(-3);
        SensGrid("projects", new[] { new { TenantId = SgTenant, PrjId = sgProject, Name = "m16b Culvert", TimeZoneName = TimeZoneInfo.Local.Id } });
        SensGrid($"PrjInstru/types/tenant/{SgTenant}/{sgProject}", new[] { new { PrjInsTypeId = 1 } });
        SensGrid($"dx/prjinstru/{SgTenant}/{sgProject}", new { data = new[] { new { TenantId = SgTenant, PrjId = sgProject, PrjInstruId = instrument, PrjInsTypeId = 1, DisplayName = "m16b Tilt" } } });
        SensGrid($"instrudata/{SgTenant}/{sgProject}/{instrument}", new { columns = new object[0],
            data = Enumerable.Range(0, 3).Select(i => new { dataId = i + 1, instrumentDateTime = start.AddMinutes(10 * i).ToString("o"), latitude = 51.5 + i * 0.001, longitude = -0.12 }) });
        // The device raised an alert after its last reading.
        SensGrid($"prjalerttypes/{SgTenant}/{sgProject}", new[] { new { PrjAlertTypeId = 3, Name = "Tilt", Code = "T-AMBER", AlertColor = "#FFA500" } });
        // The alert is triggered at start plus thirty minutes, ten minutes after the last reading.
        SensGrid($"dx/prjalert/{SgTenant}/{sgProject}", new { data = new[] { new { PrjInstruId = instrument, PrjAlertTypeId = 3, TriggeredOn = start.AddMinutes(30).ToString("o"), TriggeredBy = "m16b sensor", Message = "Tilt over amber" } } });
        var tenantId = CreateTenant(email, "m16b Alert");
        var projectGuid = CreateProject(email, tenantId, "m16b Adit");
        LicensedSignIn.Post(Backend, LicensedSignIn.Token(email), $"api/tenants/{tenantId}/events", new[]
        {
            ((IEventData)new LaBProjectData { TenantId = SgTenant, ProjectId = sgProject, IsActive = true }).BuildEvent(projectGuid, LaBProjectData.ObjectIdFor(SgTenant, sgProject)),
            ((IEventData)new LaBInstrumentData { TenantId = SgTenant, ProjectId = sgProject, InstrumentId = instrument, IsActive = true }).BuildEvent(projectGuid, LaBInstrumentData.ObjectIdFor(SgTenant, sgProject, instrument)),
        });
        OpenProject(email, tenantId, "m16b Adit");
        Show("StreamTimeline");
        var models = Injector.Resolve<ISensGridModels>();
        // Four entries: the three readings and the alert.
        Assert.True(HeadlessPlayer.RunUntil(() => models.FilteredObjects.Count == 1 && models.FilteredObjects.Single().Item.Data.Count == 4, 1500, 10));
        var device = models.FilteredObjects.Single();
        // The index ^1 takes the last entry, which must be the alert.
        Assert.IsType<LorsaniaSensGridInstrument.StaticAlertDatum>(device.Item.Data[^1]);

        // Its position is its latest reading, the one before the alert.
        Assert.True(HeadlessPlayer.RunUntil(() => device.Current.Value != null, 200, 10));
        // The current position skips the alert and takes reading dataId 3.
        Assert.Equal(3L, device.Current.Value.Id);
    }

    [Fact]
    public void TheRoverTurnedOffAndOnAgainTakesItsLatestReadingAsCurrentAgain()
    {
        var (_, _, rover) = OpenWithRover("m16b.again@example.com", "m16b Again");
        // The rover has to have a current reading first, so the check after turning it on again
        // shows that it comes back.
        Assert.True(HeadlessPlayer.RunUntil(() => rover.Current.Value != null, 200, 10));
        Show("LabDevicesMenu");
        var devices = Object.FindObjectsOfType<SelectableMenuDeets>().Single(m => m.name == "LabDevicesMenu");

        // The user turns the rover off (double-click, then the dialog's Deactivate) and on again (double-click).
        ClickRow(devices, "m16b Rover", 2);
        Click(Popup("Deactivate m16b Rover?"), "Deactivate");
        // Deactivation empties the rover's readings and clears its current one.
        Assert.True(HeadlessPlayer.RunUntil(() => rover.Item.Data.Count == 0 && rover.Current.Value == null, 1000, 10));
        ClickRow(devices, "m16b Rover", 2);
        Assert.True(HeadlessPlayer.RunUntil(() => rover.Item.Data.Count == 3, 1500, 10));
        Assert.True(HeadlessPlayer.RunUntil(() => rover.Current.Value != null, 200, 10));
        Assert.Equal(3L, rover.Current.Value.Id);
    }

    [Fact]
    public void ACustomBaseMapOnAnArcGisPortalSetsUpItsSignInWithTheRedirectOnTheFirstFreeLocalPort()
    {
        const string email = "m16b.signin@example.com", portal = "https://m16b.maps.arcgis.com";
        // Another program listens on the first of the redirect ports.
        using var busy = new System.Net.HttpListener();
        busy.Prefixes.Add("http://localhost:4450/arcgis/");
        busy.Start();
        var tenantId = CreateTenant(email, "m16b SignIn");
        var guid = Guid.NewGuid().ToString();
        // Each project event uses the project guid for both of BuildEvent's arguments.
        void Send(ProjectCreateData data) => LicensedSignIn.Post(Backend, LicensedSignIn.Token(email), $"api/tenants/{tenantId}/events", new[] { data.BuildEvent(guid, guid) });
        Send(new ProjectCreateData { guid = guid, name = "m16b Mole", createUserId = email, latitude = 51.5, longitude = -0.12 });
        OpenProject(email, tenantId, "m16b Mole");
        // Waits until the HP root exists with a world matrix other than identity and the project's
        // GIS data has loaded.
        Assert.True(HeadlessPlayer.RunUntil(() => GisExtensions.HasHPRoot && !GisExtensions.HPRoot.WorldMatrix.Equals(Unity.Mathematics.double4x4.identity)
            && Injector.Resolve<IGisDataController>().ProjectGisData != null, 1500, 10));
        // Another user's program gives the project a custom base map that the portal's sign-in guards.
        Send(new ProjectUpdateData { guid = guid, name = "m16b Mole", createUserId = email, latitude = 51.5, longitude = -0.12, useCustomGisData = true,
            customGisData = new CustomGisData { BaseMap = portal + "/arcgis/rest/services/Site/MapServer" } });
        Esri.GameEngine.Authentication.ArcGISOAuthUserConfiguration config = null;
        // TryFind is polled until an OAuth configuration for the portal's URL appears.
        Assert.True(HeadlessPlayer.RunUntil(() => Esri.ArcGISMapsSDK.Authentication.ArcGISAuthenticationManager.OAuthUserConfigurations.TryFind(c => c.PortalURL == portal, out config), 500, 10));
        // The client id is the one configured for the arcgis.com domain, the redirect is on 4451
        // because 4450 is taken, and PKCE is enabled.
        Assert.Equal((LorsaniaCloud.GisAuthConfigs.First(c => c.Domain == "arcgis.com").ClientID, "http://localhost:4451/arcgis", true), (config.ClientId, config.RedirectURI, config.EnablePKCE));
        // The map component is switched to a local map whose base map signs in with OAuth2 using
        // PKCE.
        Assert.Equal((Esri.GameEngine.Map.ArcGISMapType.Local, Esri.ArcGISMapsSDK.Authentication.ArcGISAuthenticationType.OAuth2UsingPKCE),
            (GisExtensions.ArcGISMapComponent.MapType, GisExtensions.ArcGISMapComponent.BasemapAuthenticationType));
    }
}
