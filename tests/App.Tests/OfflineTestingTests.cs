using System;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// The offline testing panel creates a project and loads it from its dropdown; a new
/// project's location is picked by a click on the project menu's map.
/// </summary>
public class OfflineTestingTests : IDisposable
{
    public void Dispose() => ProgramRun.Close();

    static T Field<T>(object panel, string name) => (T)typeof(OfflineTestingController).GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(panel);

    [Fact]
    public void TheOfflinePanelCreatesAProjectClonesItAndLoadsItFromItsDropdownOverTheOpenOne()
    {
        // Signed in and gone offline to the project menu, the testing scene opened over it.
        ProgramRun.SignIn("m11a.offline@example.com").OfflineButton.onClick.Invoke();
        var projects = Injector.Resolve<ProjectControllerPC>();
        Assert.True(HeadlessPlayer.RunUntil(() => Object.FindObjectOfType<ProjectMenuView>() != null && !projects.IsLoadingScene, 1000, 10));
        UnityEngine.SceneManagement.SceneManager.LoadScene(Player.Scenes.Testing, UnityEngine.SceneManagement.LoadSceneMode.Additive);
        HeadlessPlayer.Frames(5);
        var panel = Object.FindObjectOfType<OfflineTestingController>();
        var dropdown = Field<TMPro.TMP_Dropdown>(panel, "_dropdown");
        var name = Field<TMPro.TMP_InputField>(panel, "_projectNameInput");

        // The project the panel creates opens.
        name.text = "m11a Quarry";
        Field<Button>(panel, "_createButton").onClick.Invoke();
        Assert.True(HeadlessPlayer.RunUntil(() => projects.ProjectData?.name == "m11a Quarry" && !projects.IsLoadingScene, 1000, 10));
        HeadlessPlayer.Frames(5);

        // Chosen in the dropdown, it is cloned under the typed name: the clone's create event names its parent.
        dropdown.value = dropdown.options.FindIndex(o => o.text == "m11a Quarry");
        var parent = projects.ProjectData.guid;
        var events = Injector.Resolve<IEventSourcingApiController>().CurrentOrTestAPI.EventService;
        IEvent clone = null;
        EventReceivedDelegate received = e => clone ??= e.DataJson?.Contains("m11a Quarry Copy") == true ? e : null;
        events.OnEventReceived += received;
        name.text = "m11a Quarry Copy";
        Field<Button>(panel, "_cloneButton").onClick.Invoke();
        Assert.True(HeadlessPlayer.RunUntil(() => clone != null, 1000, 10));
        events.OnEventReceived -= received;
        Assert.Contains(parent, clone.DataJson);
        Assert.NotEqual(parent, clone.ProjectId);

        // Loaded again from the dropdown, it replaces the open project scene.
        Field<Button>(panel, "_loadButton").onClick.Invoke();
        Assert.True(HeadlessPlayer.RunUntil(() => projects.IsLoadingScene, 1000, 10));
        Assert.True(HeadlessPlayer.RunUntil(() => !projects.IsLoadingScene, 1000, 10));
        Assert.Single(Object.FindObjectsOfType<Zenject.SceneContext>(), c => c.gameObject.scene.name == IScenes.ProjectScene);
    }

    /// <summary>Opened by name at the start, no user identified, the panel's lock covers its project
    /// controls, so a typed name and a click on Create reach nothing and nothing throws.</summary>
    [Fact]
    public void BeforeTheUserIsIdentifiedThePanelsLockKeepsCreateFromRunning()
    {
        ProgramRun.Start(Player.Scenes.Testing);
        HeadlessPlayer.Frames(5);
        var exceptions = new System.Collections.Generic.List<string>();
        Application.LogCallback log = (message, stack, type) => { if (type == LogType.Exception) exceptions.Add(message + "\n" + stack); };
        Application.logMessageReceived += log;
        ProgramRun.Command($"type _projectNameInput m11a Yard");
        ProgramRun.Command($"click _createButton");
        HeadlessPlayer.Frames(2);
        Application.logMessageReceived -= log;
        Assert.Empty(exceptions);
        Assert.Equal("", Field<TMPro.TMP_InputField>(Object.FindObjectOfType<OfflineTestingController>(), "_projectNameInput").text);
    }

    /// <summary>Opened by name at the start, the panel's Login signs in (behind the licence check, with the
    /// test's licensed sign-in host), which unlocks it, and Create makes the typed project and opens it.</summary>
    [Fact]
    public void OpenedByNameAtTheStartThePanelSignsInAndCreateOpensTheProject() => SignInAndCreate("t40d.testing@example.com", "t40d Yard");

    /// <summary>Opened by name at the start, the panel's Login with a token holding no licence is refused
    /// in a popup window that shows its title.</summary>
    [Fact]
    public void OpenedByNameAtTheStartThePanelsLoginIsRefusedInAPopupWindowWithItsTitle()
    {
        ProgramRun.Start(Player.Scenes.Testing);
        using var signIn = LicensedSignIn.Host(new System.IdentityModel.Tokens.Jwt.JwtSecurityTokenHandler().WriteToken(
            new System.IdentityModel.Tokens.Jwt.JwtSecurityToken(claims: new[] { new System.Security.Claims.Claim("email", "t50e@example.com") })));
        Assert.True(HeadlessPlayer.RunUntil(() => Injector.Resolve<IRegions>().Auths != null, 1000, 10));
        ProgramRun.Command($"click _loginButton");
        const string title = "Invalid License: t50e@example.com";
        Assert.True(HeadlessPlayer.RunUntil(() => ProgramRun.Popup(title)?.PopupContent.Window?.Label.text == title, 1000, 10));
        Assert.False(Injector.Resolve<IMainToken>().IsAuthenticated());
    }

    /// <summary>With the project it created open, the panel's Create makes a second one, lists and opens it.</summary>
    [Fact]
    public void WithTheProjectItCreatedOpenThePanelsCreateListsAndOpensASecondProject()
    {
        var projects = SignInAndCreate("t50f.testing@example.com", "t50f Caisson");
        ProgramRun.Command($"type _projectNameInput t50f Dredge");
        ProgramRun.Command($"click _createButton");
        Assert.True(HeadlessPlayer.RunUntil(() => projects.ProjectData?.name == "t50f Dredge" && !projects.IsLoadingScene, 1000, 10));
        Assert.Contains(Field<TMPro.TMP_Dropdown>(Object.FindObjectOfType<OfflineTestingController>(), "_dropdown").options, o => o.text == "t50f Dredge");
    }

    /// <summary>The project the panel creates opens under no popup, so a click at the screen's middle reaches
    /// the scene's pointer receiver and one at Login's point reaches Login. The panel lies over none of the
    /// scene's parts; the task inspector's tab (Focus, Maximise, Close) takes a click at each part's point.</summary>
    [Fact]
    public void AProjectOpenedFromThePanelTakesClicksAtTheSceneAndAtLogin()
    {
        SignInAndCreate("h56a.testing@example.com", "h56a Wharf");
        var login = Field<Button>(Object.FindObjectOfType<OfflineTestingController>(), "_loginButton");
        var events = EventSystem.Ensure();
        Assert.NotNull(events.ObjectAt(new Vector2(960, 540)).GetComponent<PointerManagerView>());
        Assert.True(events.ObjectAt(((RectTransform)login.transform).GetWorldRect().center).transform.IsChildOf(login.transform));
        foreach (var part in Object.FindObjectsOfType<WinDocky.Tab>().Single(t => t.Content.name == "TaskInspectorTab").GetComponentsInChildren<Button>())
            Assert.True(events.ObjectAt(((RectTransform)part.transform).GetWorldRect().center).transform.IsChildOf(part.transform), part.name);
    }

    static ProjectControllerPC SignInAndCreate(string email, string name)
    {
        ProgramRun.Start(Player.Scenes.Testing);
        using var signIn = LicensedSignIn.Host(LicensedSignIn.Token(email));
        // The user clicks Login once the start has loaded the regions, then Create, each at its point.
        Assert.True(HeadlessPlayer.RunUntil(() => Injector.Resolve<IRegions>().Auths != null, 1000, 10));
        var panel = Object.FindObjectOfType<OfflineTestingController>();
        ProgramRun.ClickAt(Field<Button>(panel, "_loginButton"));
        Assert.True(HeadlessPlayer.RunUntil(() => Field<CanvasGroup>(panel, "_canvasGroup").interactable, 1000, 10));
        ProgramRun.Command($"type _projectNameInput {name}");
        ProgramRun.ClickAt(Field<Button>(panel, "_createButton"));
        var projects = Injector.Resolve<ProjectControllerPC>();
        Assert.True(HeadlessPlayer.RunUntil(() => projects.ProjectData?.name == name && !projects.IsLoadingScene, 1000, 10));
        return projects;
    }

    /// <summary>The project chosen in the panel and loaded over the open one gets a map and a camera of its
    /// own (the open one's were made while the testing scene was active, so they lay in that scene): the load logs no
    /// exception, and a left drag of the ground pans the camera by the pointer's ground travel.</summary>
    [Fact]
    public void LoadedFromThePanelOverTheOpenProjectAProjectHasItsOwnMapAndCameraThatADragPans()
    {
        var projects = SignInAndCreate("t44c.testing@example.com", "t44c Pier");
        ProgramRun.WaitForMap();
        var exceptions = new System.Collections.Generic.List<string>();
        Application.LogCallback log = (message, stack, type) => { if (message.Contains("Exception")) exceptions.Add(message); };
        Application.logMessageReceived += log;
        ProgramRun.Command($"choose _dropdown 1");
        ProgramRun.Command($"click _loadButton");
        Assert.True(HeadlessPlayer.RunUntil(() => projects.IsLoadingScene, 1000, 10));
        Assert.True(HeadlessPlayer.RunUntil(() => !projects.IsLoadingScene, 1000, 10));
        ProgramRun.WaitForMap();
        Application.logMessageReceived -= log;
        Assert.Empty(exceptions);
        var map = GisExtensions.ArcGISMapComponent;
        var grabbed = ProjectMenuProjectsTests.Ground(map, 900, 500);
        ProgramRun.Command($"drag 900 500 20 -30");
        Assert.InRange(Unity.Mathematics.math.length(grabbed - ProjectMenuProjectsTests.Ground(map, 920, 470)), 0, 0.5);
    }

    [Fact]
    public void AClickOnTheMapOfTheCreatePanelPutsTheNewProjectWhereTheGroundWasHit()
    {
        const string email = "m11a.map@example.com";
        var menu = ProgramRun.OpenProjectMenu(email, ProgramRun.CreateTenant(email, "m11a Outback"));
        menu.CreateContentToggle.isOn = true;
        Assert.Equal("-25.3471011", menu.LatitudeInputField.text);

        // A click where the ground 1 km north of the shown location lies on screen.
        var map = Object.FindObjectOfType<ProjectLocationMapArcGIS>();
        // Once the map has placed them, the camera stands at its start height (10 km) above the location.
        Vector3 location = default;
        Assert.True(HeadlessPlayer.RunUntil(() => { map.GetProjectLocation(out location); return Vector3.Distance(map.Camera.transform.position, location) > 9000; }, 1000, 10));
        Vector2 screen = map.Camera.WorldToScreenPoint(location + new Vector3(0, 0, 1000));
        var pointer = new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left, position = screen, pressPosition = screen, pointerId = -1 };
        var receiver = Object.FindObjectOfType<PointerManagerView>();
        receiver.OnPointerDown(pointer);
        receiver.OnPointerUp(pointer);
        Assert.Equal(-25.3381, double.Parse(menu.LatitudeInputField.text, System.Globalization.CultureInfo.InvariantCulture), 3);
        Assert.Equal(131.0368, double.Parse(menu.LongitudeInputField.text, System.Globalization.CultureInfo.InvariantCulture), 3);
    }
}
