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
/// Issue 10 job 5, the project menu: behind the licence check (the test's own licensed token, handed in by the test's
/// sign-in host as the program receives tokens), the login menu's Continue loads the project menu as the start builds
/// it; every binding of its scene context resolves, every view it binds wakes, and the chosen tenant's projects come
/// from the backend stand-in.
/// </summary>
public class ProjectMenuSceneTests
{
    const string Email = "planner@example.com";

    static readonly string s_Token = LicensedSignIn.Token(Email);

    [Fact]
    public void BehindTheLicenceCheckTheProjectMenuBuildsAndListsTheTenantsProjectsFromTheBackend()
    {
        HeadlessPlayer.Init();
        // The backend outlives the test, as the program's hub connection does (its drop would be reported later).
        var backend = BackendServer.Start();
        AppDomain.CurrentDomain.ProcessExit += (_, _) => backend.Dispose();
        backend.Use();
        using var signIn = LicensedSignIn.Host(s_Token);
        // Another user's program made the tenant and a project in it.
        var tenantId = (int)LicensedSignIn.Post(backend, s_Token, "api/tenants", new { TenantName = "Harbour Works" })["tenantId"];
        var guid = Guid.NewGuid().ToString();
        LicensedSignIn.Post(backend, s_Token, $"api/tenants/{tenantId}/events", new[] { new ProjectCreateData { guid = guid, name = "Quay Wall", createUserId = Email }.BuildEvent(guid, guid) });
        LocalPrefs.Int.Get("TenantSettings.LastTenantId", int.MinValue).Value = int.MinValue;
        var errors = new List<string>();
        Application.LogCallback log = (message, stack, type) => { if (type is LogType.Exception or LogType.Error) errors.Add(message + "\n" + stack); };
        Application.logMessageReceived += log;
        bool hostsSet = false;
        Action onHostsSet = () => hostsSet = true;
        LorsaniaCloud.OnHostsSet += onHostsSet;
        try
        {
            // The start's [RuntimeInitializeOnLoadMethod] methods that the scenes rest on: the scene names and the delayed calls.
            ScenesPC.InitScenes();
            if (Object.FindObjectOfType<DelayCall>() == null) typeof(DelayCall).GetMethod("Initialize", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
            Scenes.BuildProjectContext();
            Scenes.Register();
            UnityEngine.SceneManagement.SceneManager.LoadScene(IScenes.LoginMenu);
            HeadlessPlayer.Frame();
            var login = Object.FindObjectOfType<LoginView>();
            Assert.True(HeadlessPlayer.RunUntil(() => login.RegionDropdown.options.Count > 0, 500, 10));
            login.SigninButton.onClick.Invoke();
            Assert.True(HeadlessPlayer.RunUntil(() => hostsSet && Injector.Resolve<IMainToken>().IsAuthenticated(), 1000, 10));
            login.ContinueButton.onClick.Invoke();

            // No tenant chosen yet: the menu asks for one.
            UserInputView popup = null;
            Assert.True(HeadlessPlayer.RunUntil(() => (popup = Object.FindObjectsOfType<UserInputView>().FirstOrDefault(p => p.Title == "No active tenant")) != null, 1000, 10));
            popup.Fields.OfType<Deets.IDropdownFieldView>().Single().Value = 0;
            popup.AcceptButton.Click();
            var menu = Object.FindObjectOfType<ProjectMenuView>();
            Assert.True(HeadlessPlayer.RunUntil(() => menu.ProjectItemsList.RowCount == 1, 1000, 10));

            var context = Object.FindObjectsOfType<Zenject.SceneContext>().Single();
            var bindings = (IEnumerable<object>)typeof(Zenject.DiContainer).GetField("_ordered", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(context.Container);
            foreach (var binding in bindings)
            {
                var resolved = context.Container.Resolve((Type)binding.GetType().GetField("ConcreteType").GetValue(binding));
                if (resolved is MonoBehaviour view)
                    Assert.True((bool)typeof(MonoBehaviour).GetField("m_Awoken", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(view), view.name);
            }
            Assert.Equal("Harbour Works", Injector.Resolve<ITenantSettings>().CurrentTenant.Value.tenantName);
            Assert.Equal(new[] { "Quay Wall" }, Injector.Resolve<ProjectMenuControllerPC>().ListedProjectData.Select(p => p.name));
            Assert.Equal(Email, menu.UserLabel.text);
            Assert.True(errors.Count == 0, string.Join("\n", errors));
        }
        finally
        {
            Application.logMessageReceived -= log;
            LorsaniaCloud.OnHostsSet -= onHostsSet;
            HeadlessPlayer.Frames(2);
            ProgramTeardown.Close();
        }
    }
}
