/*
 * Tests that drive the whole program headlessly through its scenes. Each test starts a run through
 * ProgramRun, either by signing in or by opening a project. It then presses the views' buttons and
 * runs frames with HeadlessPlayer.RunUntil until a condition holds. Dispose ends the run after
 * each test, so the next test starts from a fresh program. Log callbacks gather errors only around
 * the step being checked and are removed before the assert. The two connection-error tests point
 * the config at a second backend that shuts itself down once tenants are listed, then point it
 * back at the shared backend.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// Through the start's scenes: opening a project and leaving it, the connection error,
/// the old data clean-up offer and the version notice at login, and the dev console; the demo menu scene.
/// </summary>
public class ProgramFlowTests : IDisposable
{
    /// <summary>
    /// xUnit makes a new instance for each test and disposes it afterwards, so Close runs after
    /// every test, failing ones included.
    /// </summary>
    public void Dispose() => ProgramRun.Close();

    /// <summary>
    /// Returns the scene context whose object lives in the named scene, or null if there is none;
    /// SingleOrDefault throws if two contexts sit in scenes of that name.
    /// </summary>
    static Zenject.SceneContext Scene(string name) => Object.FindObjectsOfType<Zenject.SceneContext>().SingleOrDefault(c => c.gameObject.scene.name == name);

    /// <summary>The demo menu scene, opened by name, lists its data's selectables, creates another and filters them.</summary>
    [Fact]
    public void TheDemoMenuSceneOpensByNameListsItsSelectablesCreatesAnotherAndFiltersThem()
    {
        ProgramRun.SignIn("h29.demo@example.com");
        // Only exceptions are gathered here, and only while the demo scene loads and runs its
        // first frame.
        var exceptions = new System.Collections.Generic.List<string>();
        Application.LogCallback log = (message, stack, type) => { if (type == LogType.Exception) exceptions.Add(message + "\n" + stack); };
        Application.logMessageReceived += log;
        // Loading by name in the default single mode replaces the signed-in login menu's scene.
        UnityEngine.SceneManagement.SceneManager.LoadScene(Player.Scenes.DemoMenu);
        HeadlessPlayer.Frame();
        // The callback is removed before asserting, so messages logged later never reach this
        // list.
        Application.logMessageReceived -= log;
        Assert.Empty(exceptions);
        var menu = Object.FindObjectOfType<SelectableMenuDeets>();
        string Rows() => string.Join(",", ProgramRun.Rows(menu));
        // Rows is polled each frame until the three names show; the joined rows become the failure
        // message.
        Assert.True(HeadlessPlayer.RunUntil(() => Rows() == "Test 0,Test 1,Test 2", 100, 10), Rows());
        menu.Actions.GetComponentsInChildren<Deets.LabelledButton>().Single(b => b.Text == "Create Resource").Click();
        // The new entry is appended last and named after the three before it: Test 0 to Test 2
        // give Test 3.
        Assert.Equal("Test 3", menu.Model.Items.Last().Name);
        // The "Available" toggle is found by its label text and switched on, which should narrow
        // the list to two rows.
        menu.ToggleFilters.ToggleFilter.GetComponentsInChildren<TBToggle>().Single(t => t.GetComponentInChildren<TMPro.TMP_Text>()?.text == "Available").isOn = true;
        Assert.True(HeadlessPlayer.RunUntil(() => Rows() == "Test 0,Test 2", 100, 10), Rows());
    }

    /// <summary>The demo menu, the first scene as the start opens it by name, logs no error (its fields' labels were
    /// filled with placeholders, the fields themselves, which each field then tried to make a child of itself).</summary>
    [Fact]
    public void TheDemoMenuOpenedFirstLogsNoError()
    {
        // A new process: no scene built before has left a field's label unset (the login menu's popups do).
        ((System.Collections.Generic.HashSet<(Type, string)>)typeof(PlaceholderFill).GetField("s_Unset", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).GetValue(null)).Remove((typeof(Deets.FieldView), "Label"));
        var errors = new System.Collections.Generic.List<string>();
        // Unlike the test above, errors count as well as exceptions, with messages only and no
        // stacks.
        Application.LogCallback log = (message, _, type) => { if (type is LogType.Error or LogType.Exception) errors.Add(message); };
        Application.logMessageReceived += log;
        // Starting with the demo scene skips the login menu entirely, and no one signs in.
        ProgramRun.Start(Player.Scenes.DemoMenu);
        HeadlessPlayer.Frames(2);
        Application.logMessageReceived -= log;
        Assert.Empty(errors);
    }

    /// <summary>
    /// Two events go straight to the backend under one AR view id: a create as "Gate", then a
    /// rename. The replayed project should therefore hold a single view named "North Gate".
    /// </summary>
    [Fact]
    public void OpeningAProjectReplaysItsEventsAndLeavingItReturnsToTheMenuAndThenToLogin()
    {
        const string email = "i11c.open@example.com";
        var tenantId = ProgramRun.CreateTenant(email, "i11c Quarry");
        var project = ProgramRun.CreateProject(email, tenantId, "i11c Pit");
        var arView = Guid.NewGuid().ToString();
        LicensedSignIn.Post(ProgramRun.Backend, LicensedSignIn.Token(email), $"api/tenants/{tenantId}/events",
            new[] { ((IEventData)new ArViewCreateData { name = "Gate" }).BuildEvent(project, arView), ((IEventData)new ArViewRenameData("North Gate")).BuildEvent(project, arView) });

        var exceptions = new System.Collections.Generic.List<string>();
        Application.LogCallback log = (message, stack, type) => { if (type == LogType.Exception) exceptions.Add(message + "\n" + stack); };
        Application.logMessageReceived += log;
        var context = ProgramRun.OpenProject(email, tenantId, "i11c Pit");
        Application.logMessageReceived -= log;
        // The exceptions logged while the project opened become the message if its scene context
        // failed to resolve.
        Assert.True(context.HasResolved, string.Join("\n", exceptions));

        // Once the project scene is up, the project menu scene is gone.
        Assert.Null(Scene(IScenes.ProjectMenu));
        // The controller is resolved from the project scene's own container, not from the global
        // injector.
        Assert.Equal("North Gate", ((IProjectArViewDataController)context.Container.Resolve(typeof(IProjectArViewDataController))).ArViews.Single().name);
        var projects = Injector.Resolve<ProjectControllerPC>();
        Object.FindObjectOfType<ExitProjectView>().BackToMainMenuButton.onClick.Invoke();
        ProjectMenuView menu = null;
        // Waiting also for IsLoadingScene to clear means the scene switch has finished, not just
        // that the menu view exists.
        Assert.True(HeadlessPlayer.RunUntil(() => (menu = Object.FindObjectOfType<ProjectMenuView>()) != null && !projects.IsLoadingScene, 1000, 10));
        Assert.Null(Scene(IScenes.ProjectScene));
        // The menu's list fills in later than the view appears, so its single project is waited
        // for separately.
        Assert.True(HeadlessPlayer.RunUntil(() => menu.ProjectItemsList.RowCount == 1, 1000, 10));

        Object.FindObjectOfType<ProjectMenuExitView>().BackToMainLoginButton.onClick.Invoke();
        Assert.True(HeadlessPlayer.RunUntil(() => Object.FindObjectOfType<LoginView>() != null && !projects.IsLoadingScene, 1000, 10));
        Assert.Null(Scene(IScenes.ProjectMenu));
    }

    /// <summary>
    /// The connection error shows while the backend is silent and clears once it answers again.
    /// </summary>
    [Fact]
    public void TheConnectionErrorShowsWhileTheBackendDoesNotAnswerAndClearsWhenItDoes()
    {
        const string email = "i11c.offline@example.com";
        var tenantId = ProgramRun.CreateTenant(email, "i11c Moor");
        ProgramRun.CreateProject(email, tenantId, "i11c Dam");
        var login = ProgramRun.SignIn(email);
        var projects = Injector.Resolve<ProjectControllerPC>();
        // The region's hosts are a second backend's, which stops answering once it has listed the tenants.
        using var other = Player.BackendServer.Start();
        // The remembered tenant is one created on the second backend, so Continue goes to that
        // backend's tenant.
        LocalPrefs.Int.Get("TenantSettings.LastTenantId", int.MinValue).Value = (int)LicensedSignIn.Post(other, LicensedSignIn.Token(email), "api/tenants", new { TenantName = "i11c Moor" })["tenantId"];
        ConfigApi.Url.Value = other.Url + "/config";
        // Hosts are reloaded from the second backend's config, so later requests go to it.
        LoadHosts();
        // The stop handler disposes the second backend and waits until its port refuses
        // connections. It runs on OnTenantsLoaded, so listing tenants succeeds and the requests
        // after that fail.
        Action stop = () => { other.Dispose(); WaitUntilDown(other.Url); };
        projects.OnTenantsLoaded += stop;

        login.ContinueButton.onClick.Invoke();
        ConnectionErrorView error = null;
        var ok = HeadlessPlayer.RunUntil(() => (error = Object.FindObjectOfType<ConnectionErrorView>()) != null && error.ShowOnFailure.activeSelf, 1000, 10);
        // The handler is removed before asserting, so a failed wait cannot leave it attached for
        // later steps.
        projects.OnTenantsLoaded -= stop;
        Assert.True(ok);
        Assert.True(error.ShowOnError.activeSelf);
        Assert.StartsWith("Connection Failed\nCould not communicate with the servers", error.Text.text);

        // The hosts answer again: back at the login menu, Continue lists the projects with no error shown.
        ConfigApi.Url.Value = ProgramRun.Backend.Url + "/config";
        LoadHosts();
        Object.FindObjectOfType<ProjectMenuExitView>().BackToMainLoginButton.onClick.Invoke();
        Assert.True(HeadlessPlayer.RunUntil(() => (login = Object.FindObjectOfType<LoginView>()) != null && login.ContinueButton.gameObject.activeInHierarchy, 1000, 10));
        // The remembered tenant must be the one on the shared backend, or Continue would look for
        // the second backend's tenant.
        LocalPrefs.Int.Get("TenantSettings.LastTenantId", int.MinValue).Value = tenantId;
        login.ContinueButton.onClick.Invoke();
        ProjectMenuView menu = null;
        Assert.True(HeadlessPlayer.RunUntil(() => (menu = Object.FindObjectOfType<ProjectMenuView>()) != null && menu.ProjectItemsList.RowCount == 1, 1000, 10));
        // The error view is looked up again and must have both of its parts hidden.
        error = Object.FindObjectOfType<ConnectionErrorView>();
        Assert.False(error.ShowOnError.activeSelf);
        Assert.False(error.ShowOnFailure.activeSelf);
    }

    /// <summary>Leaving a project while the servers stop answering shows the connection error and leaves the
    /// scene switch free, so the menu's way back to login works once they answer again.</summary>
    [Fact]
    public void LeavingAProjectWhileTheServersStopAnsweringLeavesTheWayBackToLoginOpen()
    {
        // Same shape as the test above, but the backend goes silent while leaving an open project
        // rather than at login.
        const string email = "i76.leave@example.com";
        var tenantId = ProgramRun.CreateTenant(email, "i76 Heath");
        ProgramRun.CreateProject(email, tenantId, "i76 Weir");
        ProgramRun.OpenProject(email, tenantId, "i76 Weir");
        var projects = Injector.Resolve<ProjectControllerPC>();
        // The region's hosts are a second backend's, which stops answering once it has listed the tenants.
        using var other = Player.BackendServer.Start();
        LocalPrefs.Int.Get("TenantSettings.LastTenantId", int.MinValue).Value = (int)LicensedSignIn.Post(other, LicensedSignIn.Token(email), "api/tenants", new { TenantName = "i76 Heath" })["tenantId"];
        ConfigApi.Url.Value = other.Url + "/config";
        LoadHosts();
        Action stop = () => { other.Dispose(); WaitUntilDown(other.Url); };
        projects.OnTenantsLoaded += stop;

        Object.FindObjectOfType<ExitProjectView>().BackToMainMenuButton.onClick.Invoke();
        ConnectionErrorView error = null;
        var ok = HeadlessPlayer.RunUntil(() => (error = Object.FindObjectOfType<ConnectionErrorView>()) != null && error.ShowOnFailure.activeSelf, 1000, 10);
        projects.OnTenantsLoaded -= stop;
        Assert.True(ok);
        Assert.StartsWith("Connection Failed\nCould not communicate with the servers", error.Text.text);

        ConfigApi.Url.Value = ProgramRun.Backend.Url + "/config";
        LoadHosts();
        Object.FindObjectOfType<ProjectMenuExitView>().BackToMainLoginButton.onClick.Invoke();
        Assert.True(HeadlessPlayer.RunUntil(() => Object.FindObjectOfType<LoginView>() != null && !projects.IsLoadingScene, 1000, 10));
        // Reaching login with no scene load pending and the project menu gone shows the scene
        // switch was not left stuck.
        Assert.Null(Scene(IScenes.ProjectMenu));
    }

    /// <summary>
    /// Old cached files are offered for clean-up at login, and a newer version is announced.
    /// </summary>
    [Fact]
    public void AtLoginOldDataIsOfferedForCleanUpAndANewerVersionIsNoticed()
    {
        // The cache folder chosen in the folder locations holds files from before the current app data version; the last
        // clean-up was for an older one.
        var cache = LorsaniaFoldersBuilder.CacheFolder.Value;
        LorsaniaFoldersBuilder.CacheFolder.Value = Directory.CreateTempSubdirectory().FullName;
        var old = Path.Combine(LorsaniaFoldersBuilder.CacheFolder.Value, "Derivatives");
        Directory.CreateDirectory(old);
        File.WriteAllText(Path.Combine(old, "model.svf"), "12345");
        Lorsania.OldDataCleanupController.LastCleanupVersion.Value = "2.5.0";
        // The shared backend's versions.json now names version 99.0. It is reset to "{}" in
        // finally, so later sign-ins see no newer version.
        PutConfig("versions.json", "{\"LatestVersion\":{\"Version\":\"99.0\",\"URL\":\"https://example.com/i11c/download\"}}");
        try
        {
            ProgramRun.SignIn("i11c.login@example.com");

            UserInputView popup = null;
            Assert.True(HeadlessPlayer.RunUntil(() => (popup = Object.FindObjectsOfType<UserInputView>().FirstOrDefault(p => p.Title == "Cleanup Old Cached Files")) != null, 1000, 10));
            popup.AcceptButton.Click();
            // Accepting the popup deletes the old folder and records the current data version as
            // the last clean-up.
            Assert.True(HeadlessPlayer.RunUntil(() => !Directory.Exists(old), 1000, 10));
            Assert.Equal(Lorsania.OldDataCleanupController.CurrentAppDataVersion, Lorsania.OldDataCleanupController.LastCleanupVersion.Value);

            // Passing true includes inactive objects, so the notice is found even if hidden, and
            // its active state is then checked.
            var notice = Object.FindObjectOfType<ApplicationLatestVersionView>(true);
            Assert.True(notice.gameObject.activeSelf);
            Assert.Equal("Lorsania Builder v99.0 is now available", notice.Text.text);
            notice.Button.onClick.Invoke();
            // Clicking the notice opens the URL from versions.json, which the headless player
            // records.
            Assert.Equal("https://example.com/i11c/download", Application.LastOpenedURL);
        }
        finally
        {
            PutConfig("versions.json", "{}");
            LorsaniaFoldersBuilder.CacheFolder.Value = cache;
        }
    }

    [Fact]
    public void TheDevConsoleTogglesOnItsKeyShowsTheLogFromItsFileAndLiveAndSearchesIt()
    {
        // The log file handler, as the start's load-time initializers make it (ProgramRun makes the key input driver).
        if (FileLogHandler.CurrentLogFile == null) Initialize(typeof(FileLogHandler), "InitializeCallbacks");
        ProgramRun.SignIn("i11c.console@example.com");
        // The concrete view is needed to read its Items and InputField.
        var view = (DevConsoleView)Injector.Resolve<IDevConsoleView>();
        // Resolved up front so the finally block can switch it off whatever the outcome.
        var toLog = Injector.Resolve<LogToNotification>();
        Assert.False(view.IsVisible);
        try
        {
            PressConsoleKey();
            Assert.True(view.IsVisible);
            // The file's entries (its first is the oldest), and live messages from then on.
            using (var file = new StreamReader(new FileStream(FileLogHandler.CurrentLogFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                var oldest = file.ReadLine();
                Assert.Contains(view.Items, i => i.Message == oldest);
            }
            Debug.Log("i11cAfterOpening\nsecond line");
            // A two-line message becomes two items, and they lead the list in their own order.
            Assert.Equal(new[] { "i11cAfterOpening", "second line" }, view.Items.Take(2).Select(i => i.Message));

            // A lower-case query matches the mixed-case message, and it filters out everything
            // else, file entries included.
            view.InputField.text = "i11cafteropening";
            Assert.Equal(new[] { "i11cAfterOpening", "second line" }, view.Items.Select(i => i.Message));

            PressConsoleKey();
            Assert.False(view.IsVisible);
        }
        finally
        {
            toLog.IsEnabled = false;
        }
    }

    /// <summary>
    /// Calls a private static parameterless method by name; if there is no such method, GetMethod
    /// gives null and the Invoke throws.
    /// </summary>
    static void Initialize(Type type, string method) =>
        type.GetMethod(method, System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).Invoke(null, null);

    /// <summary>
    /// The modifiers go down before the backquote and are held for two frames. Releasing everything
    /// and running two more frames means the next press starts with all keys up.
    /// </summary>
    static void PressConsoleKey()
    {
        Input.PressKey(KeyCode.LeftControl);
        Input.PressKey(KeyCode.LeftShift);
        Input.PressKey(KeyCode.BackQuote);
        HeadlessPlayer.Frames(2);
        Input.ReleaseKey(KeyCode.BackQuote);
        Input.ReleaseKey(KeyCode.LeftShift);
        Input.ReleaseKey(KeyCode.LeftControl);
        HeadlessPlayer.Frames(2);
    }

    /// <summary>
    /// Replaces a file on the shared backend's config host; a response other than success throws.
    /// </summary>
    static void PutConfig(string file, string json)
    {
        using var client = new System.Net.Http.HttpClient();
        client.PutAsync(ProgramRun.Backend.Url + "/config/" + file, new System.Net.Http.StringContent(json)).Result.EnsureSuccessStatusCode();
    }

    /// <summary>
    /// Tries to connect up to 500 times, 10 ms apart, and returns at the first refusal. If the
    /// server still answers after the last try, it returns without failing.
    /// </summary>
    static void WaitUntilDown(string url)
    {
        var uri = new Uri(url);
        for (var i = 0; i < 500; i++)
        {
            // A connection that opens is disposed at once; only a SocketException counts as down.
            try { using var client = new System.Net.Sockets.TcpClient(uri.Host, uri.Port); }
            catch (System.Net.Sockets.SocketException) { return; }
            System.Threading.Thread.Sleep(10);
        }
    }

    /// <summary>Loads the region's hosts from the config host, as choosing the region does; returns once they are set.</summary>
    static void LoadHosts()
    {
        // The handler is attached before loading starts, so a hosts-set event raised during
        // StartLoadHosts is not missed. It is detached afterwards.
        bool hostsSet = false;
        Action onHostsSet = () => hostsSet = true;
        LorsaniaCloud.OnHostsSet += onHostsSet;
        Injector.Resolve<IConfigApi>().StartLoadHosts();
        Assert.True(HeadlessPlayer.RunUntil(() => hostsSet, 1000, 10));
        LorsaniaCloud.OnHostsSet -= onHostsSet;
    }
}
