/*
 * Runs two in-process program instances against a locally started backend and checks that events
 * cross between them: by hub push, by a pull event, after the server restarts, and that a send
 * held by a pause fails across a reconnect. Each test gets its instances from TwoPrograms, which
 * starts a token endpoint, signs both in, creates a tenant on the first and opens the project on
 * both. The constructor starts the backend on a fresh data folder. Everything built is put in
 * m_Disposables, which Dispose walks before stopping the backend, clearing stored prefs and
 * deleting the folder.
 */
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Claims;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Player;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// Live events, against the backend stand-in: two program instances, each with the services as GlobalInstaller
/// binds them (AADToken, TenantSettings, Current/TooltipTenantEventSignalR, UnityEventService, UnityViewService,
/// EventSourcingApiController) and the project scene's ViewStateDataController and EventServiceMonitorController.
/// Behind the licence check: the sign-in host is the test's own token endpoint, which renews the stored token with
/// one carrying licence claims.
/// </summary>
public class LiveEventsTests : IDisposable
{
    const string Email = "live@example.com", Project = "p-live";
    /// <summary>
    /// A fresh GUID-named temp folder per test instance, so tests share no stored events; the
    /// restart test hands the same folder back so what the server kept survives.
    /// </summary>
    readonly string m_Data = Path.Combine(Path.GetTempPath(), "live-events-" + Guid.NewGuid().ToString("N"));
    /// <summary>
    /// Filled as objects are built and disposed in that order by Dispose.
    /// </summary>
    readonly List<IDisposable> m_Disposables = new();
    BackendServer m_Backend;
    // One redirect listener for the run, as a program has one (it keeps its port; no code comes to it here).
    static readonly OAuthServerHttpListener s_Listener = new OAuthServerHttpListener();

    /// <summary>
    /// Wrappers that let a GameObject or any cleanup action sit in m_Disposables.
    /// </summary>
    sealed record Destroyer(GameObject Go) : IDisposable { public void Dispose() => Object.DestroyImmediate(Go); }
    sealed record Closer(Action Close) : IDisposable { public void Dispose() => Close(); }
    /// <summary>
    /// An analytics sink whose calls do nothing, handed to AADToken.
    /// </summary>
    class NoAnalytics : IUserpilotAPI { public void Identify(string accessToken) { } public void Track(string accessToken, string eventName, Dictionary<string, object> metadata) { } }

    /// <summary>The test's token endpoint: a refresh gets an unsigned token with the email and a licence.</summary>
    sealed class LicensedTokens : IDisposable
    {
        readonly HttpListener m_Listener = new();
        public readonly string Url;

        public LicensedTokens()
        {
            // Port 0 lets the OS choose a free loopback port; the probe is stopped so HttpListener
            // can bind that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            m_Listener.Prefixes.Add(Url + "/");
            m_Listener.Start();
            Task.Run(async () =>
            {
                while (m_Listener.IsListening)
                {
                    HttpListenerContext c;
                    // Close makes GetContextAsync throw, which ends the loop.
                    try { c = await m_Listener.GetContextAsync(); } catch (Exception) { return; }
                    // Reads the body as a url-encoded form; each pair is split at '=' and its
                    // value decoded.
                    var form = new StreamReader(c.Request.InputStream).ReadToEnd().Split('&').Select(p => p.Split('=')).ToDictionary(p => p[0], p => WebUtility.UrlDecode(p[1]));
                    // The refresh_token value becomes the email claim; the instances seed Email as
                    // their refresh token, so renewed tokens carry it.
                    var jwt = new JwtSecurityTokenHandler().WriteToken(new JwtSecurityToken(claims: new[]
                        { new Claim("email", form["refresh_token"]), new Claim("iddLicenses", "TBB"), new Claim("iddPolicies", "{\"Application\":\"Full\"}") }));
                    // The same refresh token is returned, so every later renewal keeps the email.
                    var body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new { token_type = "Bearer", expires_in = 3600, access_token = jwt, refresh_token = form["refresh_token"], id_token = jwt }));
                    c.Response.ContentType = "application/json";
                    c.Response.OutputStream.Write(body);
                    c.Response.Close();
                }
            });
        }

        public void Dispose() => m_Listener.Close();
    }

    /// <summary>One running program's live-event services, joined as GlobalInstaller and the project scene join them.</summary>
    sealed class Instance
    {
        public readonly AADToken Token;
        public readonly TenantSettings Tenant;
        public readonly UnityEventService Events;
        public readonly EventSourcingApiController EventSourcing;
        public readonly ViewStateDataController ViewStates;
        public readonly CoroutineRunner Runner;

        public Instance(LiveEventsTests test, LicensedTokens tokens)
        {
            // Runs the instance's coroutines; its GameObject is destroyed on Dispose.
            Runner = new GameObject("Program").AddComponent<CoroutineRunner>();
            test.m_Disposables.Add(new Destroyer(Runner.gameObject));
            var regions = new Regions();
            regions.RegionName.Value = "";
            var offline = new OfflineMode();
            // The token kept from the last start; on the region's arrival AADToken renews it at the sign-in host.
            LocalPrefs.String.Get("aadTokenStore").Value = JsonConvert.SerializeObject(new TokenStore
                { token_type = "Bearer", expires_in = 3600, access_token = "old", refresh_token = Email, code_verifier = "v", email = Email, date_received = DateTime.Now });
            StandInHosts.Set("b2clogin.com", tokens.Url);
            Token = new AADToken(s_Listener, new LoginPrefs(), Runner, new Licensing(new LicensesPC()), regions, new NoAnalytics());
            new ConfigApi(regions, Runner).StartLoadRegionAuths();
            // Waits for both the renewed token and the events API URL resolving to the backend.
            Assert.True(HeadlessPlayer.RunUntil(() => Token.IsAuthenticated() && LorsaniaCloud.EventsAPI.Negotiate(0).StartsWith(test.m_Backend.Url), 1000, 10));
            StandInHosts.Set("b2clogin.com", test.m_Backend.Url);

            Tenant = new TenantSettings(offline, new LorsaniaTenantsAPI(Token));
            var tooltipHub = new TooltipTenantEventSignalR(new TooltipTenantIdProvider(), Token);
            var tenantHub = new CurrentTenantEventSignalR(Tenant, Token);
            Events = new UnityEventService(Tenant, Token, offline, Runner, tooltipHub, tenantHub);
            // The hubs close before the test's server stops, so no dropped connection logs into later tests.
            test.m_Disposables.Add(new Closer(() => { var closed = System.Threading.Tasks.Task.WhenAll(tooltipHub.Reset(), tenantHub.Reset()); HeadlessPlayer.RunUntil(() => closed.IsCompleted, 1000, 10); }));
            EventSourcing = new EventSourcingApiController(Events, new UnityViewService(Tenant, Token, Events), new EventCallbacks(), new ProjectStringGuid(Project), offline, Token);
            // Built on the same API the events arrive through, so received view-state events show
            // up in ViewStates.
            ViewStates = new ViewStateDataController(EventSourcing.CurrentApi);
        }

        /// <summary>Chooses the tenant kept from the last choice, connects and loads the project, as ProjectController does.</summary>
        public void Open()
        {
            // Order matters: the tenant must be chosen (TenantId no longer int.MinValue) before
            // connecting, and loading the project comes last, after which the events service must
            // be connected.
            Run(Tenant.Startup());
            Assert.NotEqual(int.MinValue, Tenant.TenantId);
            Run(EventSourcing.AutoStartup());
            Run(EventSourcing.CurrentApi.LoadProject(Project));
            Assert.True(Events.IsConnected);
        }
    }

    static void Run(Task task)
    {
        // Steps the headless player until the task finishes; GetResult then rethrows any exception
        // the task ended with.
        Assert.True(HeadlessPlayer.RunUntil(() => task.IsCompleted, 1000, 10));
        task.GetAwaiter().GetResult();
    }

    public LiveEventsTests()
    {
        HeadlessPlayer.Init();
        // Event logging follows the LogEvents pref and is off by default.
        IEventService.LogEvents = LocalPrefs.Bool.Get("LogEvents", false);
        m_Backend = BackendServer.Start("--DataDir=" + m_Data);
        m_Backend.Use();
    }

    /// <summary>
    /// Registered objects go first, so the hubs close while the server still runs. The stored token
    /// and last tenant id are then cleared so the next test starts from the token Instance seeds.
    /// </summary>
    public void Dispose()
    {
        foreach (var d in m_Disposables) d.Dispose();
        m_Backend.Dispose();
        LocalPrefs.String.Get("aadTokenStore").DeleteStoredValue();
        LocalPrefs.Int.Get("TenantSettings.LastTenantId").DeleteStoredValue();
        if (Directory.Exists(m_Data)) Directory.Delete(m_Data, true);
    }

    /// <summary>Two signed-in programs in one tenant, both with the project open.</summary>
    (Instance a, Instance b) TwoPrograms()
    {
        // One token endpoint serves both instances.
        var tokens = new LicensedTokens();
        m_Disposables.Add(tokens);
        var a = new Instance(this, tokens);
        // Only the first instance creates the tenant. The second is built afterwards, so its
        // Startup, which chooses the tenant kept from the last choice, lands in the same tenant.
        a.Tenant.CreateNewTenant("Live");
        Assert.True(HeadlessPlayer.RunUntil(() => a.Tenant.TenantId != int.MinValue, 1000, 10));
        var b = new Instance(this, tokens);
        a.Open();
        b.Open();
        return (a, b);
    }

    [Fact]
    public void AnEventSentByOneProgramReachesAnother()
    {
        var (a, b) = TwoPrograms();

        // Created on b; a must receive it by push with its name intact, and b must see it too.
        var guid = b.ViewStates.CreateNewViewState(new ViewStateCreateData { Name = "North" }, new List<ViewStateVisibilityData>());

        Assert.True(HeadlessPlayer.RunUntil(() => a.ViewStates.ViewStates.ContainsKey(guid), 1000, 10));
        Assert.Equal("North", a.ViewStates.ViewStates[guid].Name);
        Assert.True(HeadlessPlayer.RunUntil(() => b.ViewStates.ViewStates.ContainsKey(guid), 1000, 10));
    }

    [Fact]
    public void APullEventBringsAnEventTheHubDidNotPush()
    {
        var (a, b) = TwoPrograms();
        using var saucy = new Lorsania.SaucyDataController(a.EventSourcing.CurrentApi);
        var api = b.EventSourcing.CurrentApi;
        var guid = Guid.NewGuid().ToString();
        // Prepared rather than sent directly so MuteSignalR can be set, keeping the hub from
        // pushing it to a; the send callback yields the stored id.
        Assert.True(api.TryPrepareEvent(guid, new ViewStateCreateData { Name = "Quiet" }, out var quiet));
        quiet.MuteSignalR = true;
        ulong id = 0;
        api.SendEvent(quiet, e => id = e.Id, null);
        Assert.True(HeadlessPlayer.RunUntil(() => id != 0, 1000, 10));
        // Twenty more frames give a stray push time to arrive; a must still lack the view state.
        HeadlessPlayer.Frames(20);
        Assert.False(a.ViewStates.ViewStates.ContainsKey(guid));

        // A pull event carrying the stored id makes a fetch the event it never got.
        api.SendEvent(guid, new PullEventData(id), null, null);

        Assert.True(HeadlessPlayer.RunUntil(() => a.ViewStates.ViewStates.ContainsKey(guid), 1000, 10));
        Assert.Equal("Quiet", a.ViewStates.ViewStates[guid].Name);
    }

    /// <summary>The project scene's popup factory with its prefab: a UserInputView whose field list holds a multi-line text field.</summary>
    static GameObject Popups()
    {
        // The root stays inactive while the serialized fields are set, since Unity defers Awake on
        // inactive objects, so the factory finds them filled when activated.
        var root = new GameObject("Popups", typeof(RectTransform));
        root.SetActive(false);
        var factory = root.AddComponent<UserInputViewFactory>();
        var prefab = PrefabAsset.Create("UserInputView", typeof(RectTransform)).AddComponent<UserInputView>();
        var content = prefab.gameObject.AddComponent<WinDocky.PopupContent>();
        Serialized.Set(content, "Transform", prefab.transform);
        Serialized.Set(prefab, "PopupContent", content);
        var fields = ScriptableObject.CreateInstance<Deets.FieldViewList>();
        Serialized.Set(fields, "FieldViews", new List<Deets.FieldView> { PrefabAsset.Create("Text", typeof(RectTransform)).AddComponent<Deets.MultiLineTextFieldView>() });
        Serialized.Set(fields, "LabelledFieldView", PrefabAsset.Create("Label", typeof(RectTransform)).AddComponent<Deets.LabelledFieldView>());
        Serialized.Set(prefab, "FieldPrefabs", fields);
        Serialized.Set(factory, "Prefab", prefab);
        root.SetActive(true);
        return root;
    }

    [Fact]
    public void AfterTheServerDropsTheConnectionWatchReconnectsAndPullsTheMissedEvents()
    {
        var (a, b) = TwoPrograms();
        var popups = Popups();
        var watch = new EventServiceMonitorController(a.EventSourcing, null, a.Runner);
        // The warning popup found by title, or null once it has closed.
        UserInputView Warning() => popups.GetComponentsInChildren<UserInputView>().FirstOrDefault(p => p.Title == "Connection Lost");
        try
        {
            // The port is kept so the restarted server answers at the URL the instances already
            // use.
            var port = new Uri(m_Backend.Url).Port;
            m_Backend.Dispose();
            // The fixed step is raised only while waiting for the warning and reset to 0 right
            // after.
            HeadlessPlayer.FixedStep = 0.5f;
            Assert.True(HeadlessPlayer.RunUntil(() => Warning() != null, 1000, 10));
            HeadlessPlayer.FixedStep = 0;

            // The server comes back with what it kept; the other program reconnects and sends while this one is away.
            m_Backend = BackendServer.Start(port.ToString(), "--DataDir=" + m_Data);
            // b reconnects and sends while a is still disconnected, so a misses the push.
            Run(b.EventSourcing.CurrentApi.Reconnect());
            var guid = b.ViewStates.CreateNewViewState(new ViewStateCreateData { Name = "North" }, new List<ViewStateVisibilityData>());
            Assert.True(HeadlessPlayer.RunUntil(() => b.ViewStates.ViewStates.ContainsKey(guid), 1000, 10));
            Assert.False(a.ViewStates.ViewStates.ContainsKey(guid));

            // Reconnect is clicked on the warning; a must then hold the missed view state, with
            // the warning gone.
            Warning().GetComponentsInChildren<Deets.LabelledButton>().Single(x => x.Text == "Reconnect").Click();

            Assert.True(HeadlessPlayer.RunUntil(() => a.ViewStates.ViewStates.ContainsKey(guid) && Warning() == null, 1000, 10));
            Assert.True(a.Events.IsConnected);
            // A rename after reconnecting checks that live pushes to a resume.
            b.ViewStates.RenameViewState(guid, "South");
            Assert.True(HeadlessPlayer.RunUntil(() => a.ViewStates.ViewStates[guid].Name == "South", 1000, 10));
        }
        finally
        {
            // Also reset here, with the monitor and popups cleaned up, in case an assertion threw.
            HeadlessPlayer.FixedStep = 0;
            watch.Dispose();
            Object.DestroyImmediate(popups);
        }
    }

    [Fact]
    public void AnEventStillQueuedWhenTheProgramReconnectsIsReportedAsFailed()
    {
        var (a, _) = TwoPrograms();
        var api = a.EventSourcing.CurrentApi;
        // Sending waits while the service is paused, as it is during a sequence recording.
        var recording = new object();
        api.EventService.Pause(recording);
        var failed = false;
        // The last argument is the failure callback.
        api.SendEvent(Guid.NewGuid().ToString(), new ViewStateCreateData { Name = "North" }, null, () => failed = true);
        // Five frames while paused: still queued, not failed.
        HeadlessPlayer.Frames(5);
        Assert.False(failed);

        // Reconnect finishes while the event is queued. After UnPause, with no frames run, the
        // failure callback must already have fired.
        Run(api.Reconnect());
        api.EventService.UnPause(recording);

        Assert.True(failed);
    }
}
