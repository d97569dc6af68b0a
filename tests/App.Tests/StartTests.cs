using System;
using System.Linq;
using Player;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// The start's jobs through the scenes as the start builds them, against the backend stand-in: start-up, config and
/// region, sign-in (refused by the licence check: the stand-in's tokens carry no licence) and the version check.
/// One backend serves every test; each test starts the program afresh (project context, scenes) and leaves none of it.
/// </summary>
public class StartTests : IDisposable
{
    const string Email = "someone@example.com";
    static BackendServer s_Backend;

    /// <summary>Starts the backend once (two regions; this version listed as blocked) and points the program at it;
    /// then builds the project context, registers the scenes and loads the login menu, as the start does.</summary>
    static LoginView LoadLoginMenu()
    {
        HeadlessPlayer.Init();
        if (s_Backend == null)
        {
            s_Backend = BackendServer.Start("--SignInEmail=" + Email);
            AppDomain.CurrentDomain.ProcessExit += (_, _) => s_Backend.Dispose();
            Put("config/regions.json", "[" + Region("local", "Local") + "," + Region("second", "Second") + "]");
            Put("config/versions.json", "{\"LatestVersion\":{\"Version\":\"9.0.0\",\"URL\":\"https://example.com/download\"},\"DeprecatedVersions\":[{\"Version\":\"" + Application.version + "\",\"IsBlocked\":true}]}");
            LocalPrefs.String.Get("Regions.RegionName").Value = "";
        }
        s_Backend.Use();
        ScenesPC.InitScenes();
        Scenes.BuildProjectContext();
        Scenes.Register();
        UnityEngine.SceneManagement.SceneManager.LoadScene(IScenes.LoginMenu);
        HeadlessPlayer.Frame();
        var view = Object.FindObjectOfType<LoginView>();
        Assert.True(HeadlessPlayer.RunUntil(() => view.RegionDropdown.options.Count == 2, 500, 10));
        return view;
    }

    public void Dispose() => ProgramRun.Close();

    static string Region(string name, string display) =>
        $"{{\"Name\":\"{name}\",\"DisplayName\":\"{display}\",\"TenantDetails\":{{\"Name\":\"{name}\",\"DisplayName\":\"{display}\",\"TenantId\":\"{name}\",\"ClientId\":\"client\",\"TenantName\":\"{name}\",\"PolicyName\":\"signin\"}}}}";

    static void Put(string path, string json)
    {
        using var client = new System.Net.Http.HttpClient();
        client.PutAsync(s_Backend.Url + "/" + path, new System.Net.Http.StringContent(json)).Result.EnsureSuccessStatusCode();
    }

    static UserInputView Popup(string title) => Object.FindObjectsOfType<UserInputView>().FirstOrDefault(p => p.Title == title);

    [Fact]
    public void StartUpInstallsTheProjectContextAndTheLoginMenuShowsItsView()
    {
        var view = LoadLoginMenu();

        // The kernel is added once every NonLazy service of the context has been built.
        Assert.NotNull(Zenject.ProjectContext.Instance.GetComponent<Zenject.MonoKernel>());
        Assert.True(view.isActiveAndEnabled);
        Assert.True(view.SigninButton.gameObject.activeInHierarchy);
        Assert.False(view.ContinueButton.gameObject.activeInHierarchy);
    }

    [Fact]
    public void ChoosingARegionSetsTheTenantEnvironmentAndKeepsItForTheNextStart()
    {
        var view = LoadLoginMenu();
        Assert.Equal("Local", view.RegionDropdown.options[view.RegionDropdown.value].text);

        view.RegionDropdown.value = 1;
        Assert.Equal("second", Tenants.Current.Name);

        Dispose();
        view = LoadLoginMenu();
        Assert.Equal("Second", view.RegionDropdown.options[view.RegionDropdown.value].text);
        view.RegionDropdown.value = 0;
    }

    [Fact]
    public void SignInWithATokenWithoutLicenceIsRefusedAndShowsInvalidLicense()
    {
        var view = LoadLoginMenu();

        view.SigninButton.onClick.Invoke();

        Assert.True(HeadlessPlayer.RunUntil(() => Popup("Invalid License: " + Email) != null, 1000, 10));
        Assert.False(Injector.Resolve<IMainToken>().IsAuthenticated());
        Assert.False(view.ContinueButton.gameObject.activeInHierarchy);
    }

    [Fact]
    public void ATokenWithoutAnEmailFailsBeforeTheLicenceCheck()
    {
        var view = LoadLoginMenu();
        var mainToken = Injector.Resolve<IMainToken>();
        bool received = false;
        Action onReceived = () => received = true;
        using var other = BackendServer.Start("--SignInEmail=nobody");
        StandInHosts.Set("b2clogin.com", other.Url);
        mainToken.OnTokenReceived += onReceived;
        try
        {
            view.SigninButton.onClick.Invoke();
            Assert.True(HeadlessPlayer.RunUntil(() => received, 1000, 10));
            HeadlessPlayer.Frames(5);
        }
        finally { StandInHosts.Set("b2clogin.com", s_Backend.Url); mainToken.OnTokenReceived -= onReceived; }

        Assert.False(mainToken.IsAuthenticated());
        Assert.Null(Popup("Invalid License: nobody"));
        Assert.Equal("", view.UserText.text);
    }

    [Fact]
    public void TheLoginMenuShowsTheDeprecationNoticeForAListedVersion()
    {
        LoadLoginMenu();
        var title = $"Lorsania Builder v{Application.version} has been deprecated";

        Assert.True(HeadlessPlayer.RunUntil(() => Popup(title) != null, 500, 10));
        // The title shows in the popup's window.
        var window = Popup(title).PopupContent.Window;
        Assert.Equal(title, window.Label.text);
        // The release is blocked: its window shows no ×, a click where the × would be leaves it open, and
        // only its Exit leaves it, quitting.
        Assert.False(window.CloseButton.gameObject.activeSelf);
        var quits = 0;
        Func<bool> veto = () => { quits++; return false; };
        Application.wantsToQuit += veto;
        try
        {
            ProgramRun.ClickAt(window.CloseButton);
            Assert.Equal((0, true), (quits, Popup(title) != null));
            ProgramRun.ClickAt(Popup(title), "Exit Application");
            Assert.Equal(1, quits);
        }
        finally { Application.wantsToQuit -= veto; }
    }

    /// <summary>Started from another folder, the start works in its own, where the new programme's calendar lies.</summary>
    [Fact]
    public void TheStartStartedElsewhereWorksInItsOwnFolderWhereTheProgrammesCalendarLies()
    {
        var (folder, input) = (Environment.CurrentDirectory, Console.In);
        Environment.CurrentDirectory = System.IO.Path.GetTempPath();
        Console.SetIn(new System.IO.StringReader("quit\n"));
        try
        {
            Player.Program.Main(new string[0]);
            Assert.True(System.IO.File.Exists(System.IO.Path.Combine(ProgrammeController.ProgrammeDirectoryPath, "DefaultCalendar.json")), Environment.CurrentDirectory);
        }
        finally { Environment.CurrentDirectory = folder; Console.SetIn(input); }
    }
}
