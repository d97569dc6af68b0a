using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Security.Claims;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Player;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// Issue 10 job 5, the project scene: behind the licence check (the test's own licensed token, handed in by the test's
/// sign-in host as the program receives tokens), with the tenant connected and a project chosen as ProjectControllerPC
/// loads it, the project scene builds as the start builds it: every binding of its scene context resolves and every
/// view it binds wakes.
/// </summary>
public class ProjectSceneTests
{
    const string Email = "site.lead@example.com";

    static readonly string s_Token = LicensedSignIn.Token(Email);

    [Fact]
    public void BehindTheLicenceCheckAChosenProjectsSceneBuildsWithEveryBindingResolvedAndEveryViewWoken()
    {
        HeadlessPlayer.Init();
        // Up until the process exits, so the scene's dropped hub connection logs nothing into later tests.
        var backend = BackendServer.Start();
        AppDomain.CurrentDomain.ProcessExit += (_, _) => backend.Dispose();
        backend.Use();
        using var signIn = LicensedSignIn.Host(s_Token);
        var tenantId = (int)LicensedSignIn.Post(backend, s_Token, "api/tenants", new { TenantName = "Ring Road" })["tenantId"];
        var guid = Guid.NewGuid().ToString();
        LicensedSignIn.Post(backend, s_Token, $"api/tenants/{tenantId}/events", new[] { new ProjectCreateData { guid = guid, name = "North Bridge", createUserId = Email }.BuildEvent(guid, guid) });
        LocalPrefs.Int.Get("TenantSettings.LastTenantId", int.MinValue).Value = tenantId;
        var exceptions = new List<string>();
        Application.LogCallback log = (message, stack, type) => { if (type == LogType.Exception) exceptions.Add(message + "\n" + stack); };
        Application.logMessageReceived += log;
        try
        {
            ScenesPC.InitScenes();
            Scenes.BuildProjectContext();
            Scenes.Register();
            // The project menu is tested in ProjectMenuSceneTests: here a blank one stands between sign-in and the project.
            UnityEngine.SceneManagement.SceneManager.RegisterBuilder(IScenes.ProjectMenu, _ => { });
            UnityEngine.SceneManagement.SceneManager.LoadScene(IScenes.LoginMenu);
            HeadlessPlayer.Frame();
            var login = Object.FindObjectOfType<LoginView>();
            Assert.True(HeadlessPlayer.RunUntil(() => login.RegionDropdown.options.Count > 0, 500, 10));
            login.SigninButton.onClick.Invoke();
            Assert.True(HeadlessPlayer.RunUntil(() => Injector.Resolve<IMainToken>().IsAuthenticated(), 1000, 10));
            var projects = Injector.Resolve<ProjectControllerPC>();
            bool connected = false;
            projects.OnConnected += () => connected = true;
            login.ContinueButton.onClick.Invoke();
            Assert.True(HeadlessPlayer.RunUntil(() => connected && projects.ProjectDataController.ProjectDatas.Count == 1, 1000, 10));

            exceptions.Clear();
            projects.LoadProject(projects.ProjectDataController.ProjectDatas.Single());

            Zenject.SceneContext context = null;
            Assert.True(HeadlessPlayer.RunUntil(() => (context = Object.FindObjectsOfType<Zenject.SceneContext>().SingleOrDefault(c => c.gameObject.scene.name == IScenes.ProjectScene)) != null && !projects.IsLoadingScene, 1000, 10));
            HeadlessPlayer.Frames(5);
            Assert.True(context.HasResolved);
            Assert.Equal("North Bridge", projects.ProjectData.name);
            var bindings = (IEnumerable<object>)typeof(Zenject.DiContainer).GetField("_ordered", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(context.Container);
            foreach (var binding in bindings.Where(b => (bool)b.GetType().GetField("Single").GetValue(b)).ToArray())
            {
                var resolved = context.Container.Resolve(((List<Type>)binding.GetType().GetField("Contracts").GetValue(binding))[0]);
                if (resolved is MonoBehaviour view)
                    Assert.True((bool)typeof(MonoBehaviour).GetField("m_Awoken", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(view), view.GetType().Name + " " + view.name);
            }
            Assert.Empty(exceptions);
        }
        finally
        {
            Application.logMessageReceived -= log;
            ProgramTeardown.Close();
        }
    }
}
