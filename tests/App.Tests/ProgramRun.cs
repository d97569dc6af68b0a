using System;
using System.Linq;
using System.Net;
using System.Reflection;
using Player;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// One test's run of the program as the start builds it, behind the licence check: the scene tests share one backend
/// stand-in (each test's user sees only its own tenants), sign in with the test's licensed token through the login
/// menu, and go on through the program's own scenes. Close ends the run, so the next test starts the program afresh as
/// a new process would: its scenes and project context go, with the statics that outlive them in one process.
/// </summary>
static class ProgramRun
{
    static BackendServer s_Backend;
    static HttpListener s_SignIn;

    /// <summary>The shared backend; it lives until the process exits, as the programs' hub connections do.</summary>
    public static BackendServer Backend
    {
        get
        {
            if (s_Backend == null)
            {
                s_Backend = BackendServer.Start();
                AppDomain.CurrentDomain.ProcessExit += (_, _) => s_Backend.Dispose();
            }
            return s_Backend;
        }
    }

    /// <summary>Another user's program made a tenant with the user in it.</summary>
    public static int CreateTenant(string email, string name) =>
        (int)LicensedSignIn.Post(Backend, LicensedSignIn.Token(email), "api/tenants", new { TenantName = name })["tenantId"];

    /// <summary>Another user's program made a project in the tenant; its guid.</summary>
    public static string CreateProject(string email, int tenantId, string name)
    {
        var guid = Guid.NewGuid().ToString();
        LicensedSignIn.Post(Backend, LicensedSignIn.Token(email), $"api/tenants/{tenantId}/events",
            new[] { new ProjectCreateData { guid = guid, name = name, createUserId = email }.BuildEvent(guid, guid) });
        return guid;
    }

    /// <summary>Another user's program stored a file in the project's files, through the signed upload URL.</summary>
    public static void PutFile(int tenantId, string projectGuid, string blobPath, System.Net.Http.HttpContent content)
    {
        using var client = new System.Net.Http.HttpClient();
        var upload = (string)Newtonsoft.Json.Linq.JObject.Parse(client.GetStringAsync($"{Backend.Url}/files/tenants/{tenantId}/projects/{projectGuid}/writetoken?blobPath={blobPath}").Result)["UploadUrl"];
        client.PutAsync(upload, content).Result.EnsureSuccessStatusCode();
    }

    /// <summary>Another user's program placed the model in the project, having stored its file (a TrimBim test model)
    /// unless told otherwise; the placed object's guid.</summary>
    public static string PlaceModel(string email, int tenantId, string projectGuid, string file, bool storeFile = true)
    {
        if (storeFile) PutFile(tenantId, projectGuid, "models/" + file, new System.Net.Http.ByteArrayContent(App.Tests.TrimBimTestModel.Build()));
        var guid = Guid.NewGuid().ToString();
        LicensedSignIn.Post(Backend, LicensedSignIn.Token(email), $"api/tenants/{tenantId}/events", new[] { ((IEventData)new ProjectObjectCreateData
            { GUID = guid, ModelFileName = file, BucketKey = "models", ObjectName = file, Transform = new VbTransform(new VbPosition(0, 0, 0), VbRotation.Default) }).BuildEvent(projectGuid, guid) });
        return guid;
    }

    /// <summary>Another user's program loaded the programme into the project: its file is in the project's files and its
    /// create event in the project's history, as ProgrammeData.UploadProgramme and ProgrammeDataController.CreateProgramme
    /// leave them.</summary>
    public static void PlaceProgramme(string email, int tenantId, string projectGuid, VALVIDEX.Controller.Programme programme)
    {
        var bytes = System.Text.Encoding.UTF8.GetBytes(Newtonsoft.Json.JsonConvert.SerializeObject(programme));
        var file = VALVIDEX.Controller.ProgrammeFile.WithUniqueIdFromBytes(LorsaniaCloud.ProgrammeAPI.BucketKey, bytes);
        PutFile(tenantId, projectGuid, $"{file.BucketKey}/{file.ObjectKey}", new System.Net.Http.ByteArrayContent(bytes));
        LicensedSignIn.Post(Backend, LicensedSignIn.Token(email), $"api/tenants/{tenantId}/events", new[] { ((IEventData)new ProgrammeCreateData
            { UniqueId = file.UniqueId, BucketKey = file.BucketKey, ObjectId = file.ObjectKey }).BuildEvent(projectGuid, file.UniqueId) });
    }

    /// <summary>The events stored on the backend for the tenant, or for one project of it, as the user reads them.</summary>
    public static Newtonsoft.Json.Linq.JArray Events(string email, int tenantId, string projectGuid = null)
    {
        using var client = new System.Net.Http.HttpClient();
        client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", LicensedSignIn.Token(email));
        return Newtonsoft.Json.Linq.JArray.Parse(client.GetStringAsync($"{Backend.Url}/api/tenants/{tenantId}/events" + (projectGuid == null ? "" : "?projectId=" + projectGuid)).Result);
    }

    /// <summary>The newest open popup with this title.</summary>
    public static UserInputView Popup(string title) => Object.FindObjectsOfType<UserInputView>().LastOrDefault(p => p.Title == title);

    /// <summary>Clicks the popup's button with this text.</summary>
    public static void Click(UserInputView popup, string button) => popup.OtherButtons.Prepend(popup.AcceptButton).First(b => b.Text == button).Click();

    /// <summary>Clicks at the middle of the popup's button with this text, once the popup is laid out, as the user does.</summary>
    public static void ClickAt(UserInputView popup, string button)
    {
        Command($"frames 1");
        ClickAt((Component)popup.OtherButtons.Prepend(popup.AcceptButton).First(b => b.Text == button));
    }

    /// <summary>Clicks at the middle of the part's rect, as the user does: what the UI's raycast hits there gets it.</summary>
    public static void ClickAt(Component part)
    {
        var at = ((RectTransform)part.transform).GetWorldRect().center;
        Command($"click {at.x} {at.y}");
    }

    /// <summary>Types one of the start's commands (player/Commands.cs) as the user does; it reports nothing when it went.</summary>
    public static void Command(FormattableString line)
    {
        var output = new System.IO.StringWriter();
        new Commands(output).Run(line.ToString(System.Globalization.CultureInfo.InvariantCulture));
        Assert.True(output.ToString() == "", output.ToString());
    }

    /// <summary>What the rows of a menu's list (a menu window, an object picker) show, in their order: their names, or
    /// another of their labels.</summary>
    public static string[] Rows(Component menu, string label = "Name") =>
        menu.GetComponentsInChildren<SelectableMenuItemView>().Select(r => r.transform.Find(label).GetComponent<TMPro.TMP_Text>().text).ToArray();

    /// <summary>Clicks the row of the menu's list that shows this name, once it shows, as the user does (twice: a double
    /// click, its clicks a tenth of a second apart at 60 frames a second, so what the first click starts has its frames).</summary>
    public static void ClickRow(Component menu, string name, int clicks = 1)
    {
        var n = 0;
        Assert.True(HeadlessPlayer.RunUntil(() => (n = Array.IndexOf(Rows(menu), name) + 1) > 0, 1000, 10), string.Join(",", Rows(menu)));
        HeadlessPlayer.FixedStep = 1 / 60f;
        try
        {
            for (var i = 0; i < clicks; i++)
            {
                if (i > 0) Command($"frames 4");
                Command($"click {menu.name}/ListView/Viewport/Content/ListViewItem(Clone)/ButtonToggle/Button#{n}");
            }
        }
        finally { HeadlessPlayer.FixedStep = 0; }
    }

    /// <summary>Starts the program as the start does, with the named scene first (the start's SCENE; none: the login
    /// menu), no one signed in.</summary>
    public static void Start(string scene = null)
    {
        HeadlessPlayer.Init();
        Backend.Use();
        // The start's [RuntimeInitializeOnLoadMethod] methods that the scenes rest on: the scene names, the delayed
        // calls and the key input read each frame (the last two outlive the scenes, as in one process).
        ScenesPC.InitScenes();
        if (Object.FindObjectOfType<DelayCall>() == null) typeof(DelayCall).GetMethod("Initialize", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
        if (Object.FindObjectOfType<KeyInputManagerView>() == null) typeof(KeyInputManagerView).GetMethod("Create", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
        Scenes.BuildProjectContext();
        Scenes.Register();
        UnityEngine.SceneManagement.SceneManager.LoadScene(scene ?? IScenes.LoginMenu);
        HeadlessPlayer.Frame();
    }

    /// <summary>Starts the program as the start does and signs in on the login menu with the user's licensed token (through
    /// Sign in, or as signIn does on the login view).</summary>
    public static LoginView SignIn(string email, Action<LoginView> signIn = null)
    {
        bool hostsSet = false;
        Action onHostsSet = () => hostsSet = true;
        LorsaniaCloud.OnHostsSet += onHostsSet;
        Start();
        s_SignIn = LicensedSignIn.Host(LicensedSignIn.Token(email));
        var login = Object.FindObjectOfType<LoginView>();
        Assert.True(HeadlessPlayer.RunUntil(() => login.RegionDropdown.options.Count > 0, 500, 10));
        (signIn ?? (view => view.SigninButton.onClick.Invoke()))(login);
        Assert.True(HeadlessPlayer.RunUntil(() => hostsSet && Injector.Resolve<IMainToken>().IsAuthenticated(), 1000, 10));
        LorsaniaCloud.OnHostsSet -= onHostsSet;
        return login;
    }

    /// <summary>Signs in (through Sign in, or as signIn does on the login view) and continues to the project menu with the
    /// tenant chosen at an earlier start; returns once its projects are listed.</summary>
    public static ProjectMenuView OpenProjectMenu(string email, int tenantId, Action<LoginView> signIn = null)
    {
        LocalPrefs.Int.Get("TenantSettings.LastTenantId", int.MinValue).Value = tenantId;
        SignIn(email, signIn).ContinueButton.onClick.Invoke();
        ProjectMenuView menu = null;
        var projects = Injector.Resolve<ProjectControllerPC>();
        bool connected = false;
        projects.OnConnected += () => connected = true;
        Assert.True(HeadlessPlayer.RunUntil(() => (menu = Object.FindObjectOfType<ProjectMenuView>()) != null && connected, 3000, 10));
        HeadlessPlayer.Frames(5);
        return menu;
    }

    /// <summary>Opens the named project from the project menu; returns once its project scene has loaded.</summary>
    public static Zenject.SceneContext OpenProject(string email, int tenantId, string projectName)
    {
        OpenProjectMenu(email, tenantId);
        var projects = Injector.Resolve<ProjectControllerPC>();
        // What went wrong in a load that returns to the menu is only logged: it is kept for the failure's message.
        var errors = new System.Collections.Generic.List<string>();
        Application.LogCallback log = (message, stack, type) => { if (type is LogType.Error or LogType.Exception) errors.Add(message + " " + stack); };
        Assert.True(HeadlessPlayer.RunUntil(() => projects.ProjectDataController.ProjectDatas.Any(p => p.name == projectName), 1000, 10));
        Application.logMessageReceived += log;
        projects.LoadProject(projects.ProjectDataController.ProjectDatas.Single(p => p.name == projectName));
        Zenject.SceneContext context = null;
        var loaded = HeadlessPlayer.RunUntil(() => (context = Object.FindObjectsOfType<Zenject.SceneContext>().SingleOrDefault(c => c.gameObject.scene.name == IScenes.ProjectScene)) != null && !projects.IsLoadingScene, 3000, 10);
        Application.logMessageReceived -= log;
        Assert.True(loaded,
            $"loading: {projects.IsLoadingScene}; scenes: {string.Join(", ", Enumerable.Range(0, UnityEngine.SceneManagement.SceneManager.sceneCount).Select(i => UnityEngine.SceneManagement.SceneManager.GetSceneAt(i).name))}; logged: {string.Join(" | ", errors)}");
        HeadlessPlayer.Frames(5);
        return context;
    }

    /// <summary>Runs frames until the open project's object of this GUID has its model loaded, linked and given colliders;
    /// returns it.</summary>
    public static IProjectObject WaitForModel(string guid)
    {
        IProjectObject model = null;
        Assert.True(HeadlessPlayer.RunUntil(() => Injector.Resolve<IProjectObjectManager>().TryGetProjectObject(guid, out model) && model.ModelLinker != null && model.ColliderToRenderer.Count > 0, 1000, 10));
        return model;
    }

    /// <summary>Runs frames until the open project's map is set up and drawn: by then its set-up has placed the camera,
    /// which a test's own camera moves must follow.</summary>
    public static void WaitForMap() => Assert.True(HeadlessPlayer.RunUntil(() => Injector.Resolve<IGisStatus>().IsDrawStatusComplete(), 1000, 10));

    /// <summary>Creates a programme of the given number of tasks in the open project through the programme menu's popup.</summary>
    public static ProgrammeController CreateProgramme(int tasks)
    {
        Object.FindObjectOfType<ProgrammeMenuView>().CreateProgrammeButton.onClick.Invoke();
        CreateProgrammeView popup = null;
        Assert.True(HeadlessPlayer.RunUntil(() => (popup = Object.FindObjectOfType<CreateProgrammeView>()) != null, 1000, 10));
        popup.TasksInput.text = tasks.ToString();
        popup.AcceptButton.onClick.Invoke();
        var programmes = (ProgrammeController)Injector.Resolve<IProgrammeController>();
        Assert.True(HeadlessPlayer.RunUntil(() => programmes.IncludedTasks.Count == tasks, 1000, 10));
        return programmes;
    }

    /// <summary>Ends the run; the layouts it saved go too (the project scene's next start loads the default one) unless
    /// they are kept for the next start.</summary>
    public static void Close(bool keepLayouts = false)
    {
        Injector.TryResolve<IAuthTokens>()?.ClearAllTokens();
        for (var i = UnityEngine.SceneManagement.SceneManager.sceneCount - 1; i >= 0; i--)
            foreach (var root in UnityEngine.SceneManagement.SceneManager.GetSceneAt(i).GetRootGameObjects()) Object.DestroyImmediate(root);
        if (!keepLayouts && System.IO.Directory.Exists(WinDocky.CustomLayouts.DirectoryPath)) System.IO.Directory.Delete(WinDocky.CustomLayouts.DirectoryPath, true);
        foreach (var projectContext in Object.FindObjectsOfType<Zenject.ProjectContext>(true)) Object.DestroyImmediate(projectContext.gameObject);
        // The pointer manager is one per process: handlers left on it by what went without removing them (a tool still on
        // when its project closed) go with the run, as a new process starts with none.
        var pointers = (PointerManager)PointerManager.Instance;
        foreach (var list in new[] { pointers.DownHandlers.Select(h => ((object)h.Value, h.Key)), pointers.UpHandlers.Select(h => ((object)h.Value, h.Key)), pointers.DragHandlers.Select(h => ((object)h.Value, h.Key)) })
            foreach (var (handler, priority) in list.ToArray()) pointers.RemoveHandler(priority, handler);
        pointers.ClearPointers();
        // The import windows' bread crumbs are one per process (a later project's window opens where the last one was left).
        foreach (var browser in new[] { typeof(DataSourceViewController<IBrimetoApi>), typeof(DataSourceViewController<IBim360Api>) })
            ((System.Collections.Generic.Stack<NamedAction>)browser.GetField("BreadCrumbStack", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null)).Clear();
        // A refused token's user identification waits for hosts that the next start sets.
        typeof(LorsaniaCloud).GetField(nameof(LorsaniaCloud.OnHostsSet), BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, (Action)(() => { }));
        LocalPrefs.Int.Get("TenantSettings.LastTenantId", int.MinValue).Value = int.MinValue;
        s_SignIn?.Close();
        s_SignIn = null;
        HeadlessPlayer.Frames(2);
        // Work the run left queued for the main thread (a loop that yields until a sign-in that the cleared tokens never
        // give) goes with it, as a new process starts with none: a later test's frames would run it on the thread pool.
        HeadlessPlayer.Context.DropPending();
    }

    /// <summary>Shows the project scene's list window of this name, as the user does: a click at its toggle beside the column
    /// (none when it is shown, or when it is a window with a place of its own), after a frame in which a popup closed before
    /// goes with its blocker (as between the user's lines), and a frame in which the shown window is laid out.</summary>
    public static void Show(string window)
    {
        Command($"frames 1");
        foreach (var toggle in Object.FindObjectsOfType<TabbedWindowToggle>().Where(t => t.WindowToTab.name == window && !t.WindowToTab.activeSelf))
        {
            ClickAt(toggle);
            Assert.True(toggle.WindowToTab.activeSelf, window);
            Command($"frames 1");
        }
    }
}
