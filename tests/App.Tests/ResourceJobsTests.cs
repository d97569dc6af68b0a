/*
 * Runs resource workflows end to end in the fully built project scene. Each test creates a tenant
 * and a project, and most first put files into the backend's resource library with Put. It then
 * opens the project and drives menus, context actions, popups, keys and the inspector as a user
 * would. Results are checked in the program's own state, such as menu rows, task assignments and
 * scattered objects. They are also checked in the event log the backend keeps for the project,
 * read back through ProgramRun.Events and Sent. Loading, sending and UI refreshes finish over
 * later frames, so most checks wait with HeadlessPlayer.RunUntil and fail the assert if the
 * condition never holds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using TELSANIA.Resources;
using VALVIDEX.Controller;
using WinDocky;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// In the project scene as the start builds it: resources from the library into the
/// project and the scene, automations, prefabs, materials and distributable objects.
/// </summary>
public class ResourceJobsTests : IDisposable
{
    const string Email = "k13b.resources@example.com";

    /// <summary>
    /// xUnit makes a new instance for each test and disposes it afterwards. The program a test
    /// opened is therefore closed after it, whether it passed or failed.
    /// </summary>
    public void Dispose() => ProgramRun.Close();

    /// <summary>The programme events sent for the project, as "resource/new", "task/assign"...</summary>
    static string[] Sent(int tenantId, string projectGuid) => ProgramRun.Events(Email, tenantId, projectGuid)
        .Select(e => ((string)e["Key"]).Split('/')).Where(k => k.Length > 3 && k[1] == "programme").Select(k => k[^3] + "/" + k[^1]).ToArray();

    /// <summary>The resource library's crane with its model and thumbnail, as the library's maintainers publish it.</summary>
    internal static void PublishLibrary()
    {
        // The model and thumbnail go up under plant/k13b-crane, the path the manifest below gives.
        // The manifest names them with ModelFileName and ThumbnailFileName.
        Put("plant/k13b-crane/crane.gltf", new System.Net.Http.StringContent(@"{""asset"":{""version"":""2.0""},""scenes"":[{""nodes"":[0]}],""nodes"":[{""mesh"":0}],""meshes"":[{""primitives"":[{""attributes"":{""POSITION"":0}}]}],
""accessors"":[{""bufferView"":0,""componentType"":5126,""count"":3,""type"":""VEC3""}],""bufferViews"":[{""buffer"":0,""byteLength"":36}],
""buffers"":[{""byteLength"":36,""uri"":""data:application/octet-stream;base64,AAAAAAAAAAAAAAAAAACAPwAAAAAAAAAAAAAAAAAAgD8AAAAA""}]}"));
        Put("plant/k13b-crane/crane.png", new System.Net.Http.ByteArrayContent(Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNkYPhfDwAChwGA60e6kgAAAABJRU5ErkJggg==")));
        // The manifest's Name is the row text tests look for in the library menu ("k13b Crane"),
        // and its Guid is the resource's id.
        Put("manifest.json", new System.Net.Http.StringContent(@"{""files"":[{""path"":""plant/k13b-crane"",""Name"":""k13b Crane"",""Guid"":""k13b-crane"",""ModelFileName"":""crane.gltf"",""ThumbnailFileName"":""crane.png"",""date"":""2026-01-01T00:00:00Z""}]}"));
    }

    /// <summary>Stores a file in the backend stand-in's resource library.</summary>
    static void Put(string path, System.Net.Http.HttpContent content)
    {
        using var client = new System.Net.Http.HttpClient();
        // The path is escaped as one query value, slashes included. .Result blocks until the
        // response arrives, and EnsureSuccessStatusCode throws on a refused put, so the test fails
        // during setup.
        client.PutAsync($"{ProgramRun.Backend.Url}/resources/vb_get_file?filePath={Uri.EscapeDataString(path)}", content).Result.EnsureSuccessStatusCode();
    }

    /// <summary>The Delete key as the user presses it: the start's key input view reads the keys each frame.</summary>
    static void PressDelete()
    {
        Input.PressKey(KeyCode.Delete);
        // The key is held for one frame so the key input view's per-frame read sees it down.
        // Without the frame, the press and release would both happen before any read.
        HeadlessPlayer.Frame();
        Input.ReleaseKey(KeyCode.Delete);
    }

    static SelectableMenuDeets Menu(string name)
    {
        // The window is shown first. Single then throws if no menu, or more than one, has that
        // name.
        ProgramRun.Show(name);
        return Object.FindObjectsOfType<SelectableMenuDeets>().Single(m => m.name == name);
    }

    static SelectableMenuItemData Row(SelectableMenuDeets menu, string name)
    {
        SelectableMenuItemData item = null;
        // Menus fill as events arrive, so the row is waited for. On a timeout the message lists
        // the names that were there. The first row with the name is returned.
        Assert.True(HeadlessPlayer.RunUntil(() => (item = menu.Model.Items.FirstOrDefault(i => i.Name == name)) != null, 1000, 10), string.Join(",", menu.Model.Items.Select(i => i.Name)));
        return item;
    }

    /// <summary>Opens a new project and creates its programme of one task through the programme menu; the task.</summary>
    static (int, string, ProgrammeTask) OpenWithProgramme(string tenant, string project)
    {
        var tenantId = ProgramRun.CreateTenant(Email, tenant);
        var projectGuid = ProgramRun.CreateProject(Email, tenantId, project);
        ProgramRun.OpenProject(Email, tenantId, project);
        // One task is asked for; the helper returns the tenant id, the project guid and that task.
        var programmes = ProgramRun.CreateProgramme(1);
        return (tenantId, projectGuid, programmes.IncludedTasks[0]);
    }

    [Fact]
    public void ALibraryResourceDoubleClickedJoinsTheProjectIsDroppedAndScatteredInTheSceneAndRemoved()
    {
        // Published before the project opens, so the library menu lists the crane.
        PublishLibrary();
        var (tenantId, projectGuid, task) = OpenWithProgramme("k13b Resources", "k13b Yard");

        // A click count of 2 on the library row adds the resource to the project, which sends
        // resource/new.
        ProgramRun.ClickRow(Menu("LibraryResourcesMenu"), "k13b Crane", 2);
        var row = Row(Menu("ProjectResourcesMenu"), "k13b Crane");
        Assert.Contains("resource/new", Sent(tenantId, projectGuid));

        // The user makes the task active and, once the map is drawn, drops the project resource onto its ground in front of the camera.
        Injector.Resolve<IActiveTask>().Value = task;
        // Waits for the map so the raycast and the drop hit drawn ground.
        ProgramRun.WaitForMap();
        // A ray through the screen centre must hit something within the far clip plane. Its point
        // is where the dropped instance is expected, checked below to within one unit.
        Assert.True(Physics.Raycast(Camera.main.ScreenPointToRay(new Vector2(Screen.width / 2f, Screen.height / 2f)), out var ground, Camera.main.farClipPlane));
        PrefabMaterialJobsTests.Drop(row);
        var assignment = ((ProgrammeResource)row.Selectable).GetTaskAssignment(task);
        // The assignment is fetched again on each pass, because it is made only after the drop has
        // been handled.
        Assert.True(HeadlessPlayer.RunUntil(() => (assignment = ((ProgrammeResource)row.Selectable).GetTaskAssignment(task)) != null && assignment.Instances.Count > 0, 1000, 10));
        Assert.Contains("task/assign", Sent(tenantId, projectGuid));
        // Its model loaded, the task's instance is scattered where it was dropped.
        var scattered = Injector.Resolve<IDistributableObjects>();
        List<IDistributableObject> clones = null;
        // TryGetClones finds the scattered objects made for this assignment once its model has
        // loaded; exactly one is expected.
        Assert.True(HeadlessPlayer.RunUntil(() => scattered.TryGetClones(assignment, out clones) && clones.Count == 1, 1000, 10));
        Assert.True(Vector3.Distance(((Component)clones[0]).transform.position, ground.point) < 1, ((Component)clones[0]).transform.position.ToString());

        // Selected in the scene, the instance is removed from the project through the context menu's dialog.
        Injector.Resolve<ISelection>().ApplySelection(SelectionType.Set, assignment.Instances[0]);
        var actions = Injector.Resolve<ISelectionContextActions>();
        // The context actions are refilled after the selection changes, so the wait ends when
        // Remove Resource appears.
        Assert.True(HeadlessPlayer.RunUntil(() => actions.Any(a => a.Name == "Remove Resource"), 1000, 10), string.Join(",", actions.Select(a => a.Name)));
        actions.First(a => a.Name == "Remove Resource").Action();
        UserInputView dialog = null;
        Assert.True(HeadlessPlayer.RunUntil(() => (dialog = ProgramRun.Popup("Remove k13b Crane")) != null, 1000, 10));
        var toggles = dialog.GetComponentsInChildren<Deets.ToggleFieldView>();
        // Every toggle in the dialog is set off except the last, which is set on.
        foreach (var toggle in toggles) toggle.Set(toggle == toggles.Last());
        ProgramRun.Click(dialog, "Remove");
        // Unity's overloaded equality makes dialog == null true once the popup's object is
        // destroyed, so this waits for the close and the resource/remove event together.
        Assert.True(HeadlessPlayer.RunUntil(() => dialog == null && Sent(tenantId, projectGuid).Contains("resource/remove"), 1000, 10), "the dialog closes");
        // Removal empties both the project resources menu and the scattered objects. Menu is
        // called on each pass, so the window is shown again.
        Assert.True(HeadlessPlayer.RunUntil(() => !Menu("ProjectResourcesMenu").Model.Items.Any() && scattered.AllObjects.Count == 0, 1000, 10));
    }

    /// <summary>A library resource whose model fails to load has its downloaded copy removed, so the next load
    /// fetches the model again instead of reusing the bad copy.</summary>
    [Fact]
    public void ALibraryResourceWhoseModelFailsToLoadHasItsDownloadedCopyRemoved()
    {
        // The model file's content is not a model, and this manifest gives no thumbnail.
        Put("plant/k76-hoist/hoist.gltf", new System.Net.Http.StringContent("not a model"));
        Put("manifest.json", new System.Net.Http.StringContent(@"{""files"":[{""path"":""plant/k76-hoist"",""Name"":""k76 Hoist"",""Guid"":""k76-hoist"",""ModelFileName"":""hoist.gltf"",""date"":""2026-01-01T00:00:00Z""}]}"));
        var (_, _, task) = OpenWithProgramme("k76 Resources", "k76 Yard");
        ProgramRun.ClickRow(Menu("LibraryResourcesMenu"), "k76 Hoist", 2);
        var row = Row(Menu("ProjectResourcesMenu"), "k76 Hoist");
        Injector.Resolve<IActiveTask>().Value = task;
        ProgramRun.WaitForMap();
        // The drop makes the program download and load the model, which fails.
        PrefabMaterialJobsTests.Drop(row);

        Assert.True(HeadlessPlayer.RunUntil(() => Notifications.All.Any(n => n.SubNotifications.Any(s => s.Text == "Failed to Load Resource Model, Please reload the Project")), 1000, 10),
            string.Join(",", Notifications.All.SelectMany(n => n.SubNotifications).Select(s => s.Text)));
        // The downloaded copy would sit at the library's Directory joined with the manifest path
        // and model file name. Its absence shows the failed file was deleted.
        Assert.False(System.IO.File.Exists(System.IO.Path.Combine(Injector.Resolve<IResourceLibrary>().Directory, "plant/k76-hoist/hoist.gltf")));
    }

    /// <summary>The project resource dropped a second time while its task is active moves the task's instance to
    /// the new point; no second instance of the same assignment is made.</summary>
    [Fact]
    public void AProjectResourceDroppedAgainOnItsTaskMovesItsInstanceAndMakesNoSecondOne()
    {
        PublishLibrary();
        var (tenantId, projectGuid, task) = OpenWithProgramme("k13c Resources", "k13c Yard");
        ProgramRun.ClickRow(Menu("LibraryResourcesMenu"), "k13b Crane", 2);
        var row = Row(Menu("ProjectResourcesMenu"), "k13b Crane");
        Injector.Resolve<IActiveTask>().Value = task;
        ProgramRun.WaitForMap();
        // Live dictionary of the project's objects, read again on every wait below.
        var objects = Injector.Resolve<IProjectObjectDataController>().ProjectObjects;
        ResourceTaskAssignment assignment = null;
        string instance = null;
        PrefabMaterialJobsTests.Drop(row);
        // Waits for the assignment and for the project object that carries its GUID, then keeps
        // that object's GUID in instance.
        Assert.True(HeadlessPlayer.RunUntil(() => (assignment = ((ProgrammeResource)row.Selectable).GetTaskAssignment(task)) != null
            && (instance = objects.Values.FirstOrDefault(o => o.ResourceTaskAssignmentGuid == assignment.GUID)?.GUID) != null, 1000, 10));
        // Counts events under the project's object keys whose data names the assignment. Creating
        // an instance gives one, and so does moving it, as long as the data names the assignment.
        int Made() => ProgramRun.Events(Email, tenantId, projectGuid).Count(e => ((string)e["Key"]).StartsWith($"{projectGuid}/object/") && ((string)e["DataJson"]).Contains(assignment.GUID));
        Assert.Equal(1, Made());

        // The second drop on the same active task moves the existing instance.
        PrefabMaterialJobsTests.Drop(row);
        // The move shows as a transform event for the same instance GUID.
        Assert.True(HeadlessPlayer.RunUntil(() => ProgramRun.Events(Email, tenantId, projectGuid).Any(e => (string)e["Key"] == $"{projectGuid}/object/{instance}/transform"), 1000, 10));
        // The condition is never true, so this just runs frames, giving any second creation event
        // time to arrive before counting again. Its result is ignored.
        HeadlessPlayer.RunUntil(() => false, 50, 10);
        Assert.Equal(1, Made());
        // The program's own state also holds one object for the assignment, not two.
        Assert.Single(objects.Values, o => o.ResourceTaskAssignmentGuid == assignment.GUID);
    }

    static string TempFile(string name, string text)
    {
        // Each call gets a new directory named by a fresh GUID, so names like saved.ghx never
        // collide between tests. With null text only the directory is made, and the path is left
        // for the program to write.
        var path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid().ToString("N"), name);
        System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));
        if (text != null) System.IO.File.WriteAllText(path, text);
        return path;
    }

    [Fact]
    public void AnAutomationDefinitionIsCreatedThroughItsMenuPublishedDownloadedAndDeletedThroughItsEditForm()
    {
        var tenantId = ProgramRun.CreateTenant(Email, "k13b Automations");
        ProgramRun.CreateProject(Email, tenantId, "k13b Wall");
        ProgramRun.OpenProject(Email, tenantId, "k13b Wall");
        var menu = Menu("AutomationsMenu");
        // The menu action is invoked directly rather than clicked.
        menu.Model.Actions.Single(a => a.Name == "Create Automation Definition").Action();
        var popup = ProgramRun.Popup("New Automation Definition");
        // The first input field of the popup is the definition's name.
        popup.GetComponentsInChildren<Deets.InputFieldView>().First().Text = "k13b_Retaining Wall";
        // The answer is given before the picker button is pressed, as for the download below, so
        // the picker gets this file's path.
        ProgramRun.Command($"answer \"{TempFile("wall.ghx", "<k13b definition/>")}\"");
        popup.GetComponentInChildren<Deets.PickerFieldView>().OpenPickerButton.onClick.Invoke();
        ProgramRun.Click(popup, "Submit");
        // The definition is named with an underscore ("k13b_Retaining Wall"), but the menu row
        // shows a space. Rows are found by the spaced name and definitions by the underscored one.
        var row = Row(menu, "k13b Retaining Wall");
        // A new definition starts as a draft.
        Assert.Equal("Draft: Successful", row.Details.Value);

        // Published, downloaded and edited through the definitions controller, as its context actions do (those are tested
        // below); its edit form deletes it.
        var definitions = Injector.Resolve<Automation.IAutomationDefinitionsController>();
        var definition = definitions.Items.Single(d => d.Name == "k13b_Retaining Wall");
        // Once published, the row's Details is empty, which the wait checks.
        definitions.SetDefinitionVisible(definition, true);
        Assert.True(HeadlessPlayer.RunUntil(() => Row(menu, "k13b Retaining Wall").Details.Value == null, 1000, 10));
        var saved = TempFile("saved.ghx", null);
        ProgramRun.Command($"answer \"{saved}\"");
        // The file written to the answered path must hold the text uploaded at creation.
        definitions.DownloadDefinition(definition);
        Assert.True(HeadlessPlayer.RunUntil(() => System.IO.File.Exists(saved), 1000, 10));
        Assert.Equal("<k13b definition/>", System.IO.File.ReadAllText(saved));
        definitions.EditDefinition(definition);
        // The edit popup's title carries the definition's name, and its Delete button removes the
        // definition from the menu.
        ProgramRun.Click(ProgramRun.Popup("Edit Automation Definition k13b_Retaining Wall"), "Delete");
        Assert.True(HeadlessPlayer.RunUntil(() => !menu.Model.Items.Any(i => i.Name == "k13b Retaining Wall"), 1000, 10));
    }

    [Fact]
    public void APrefabDefinitionMadeByAnotherProgramIsListedInTheLibraryAndDeletedWithTheDeleteKey()
    {
        var tenantId = ProgramRun.CreateTenant(Email, "k13b Prefabs");
        var projectGuid = ProgramRun.CreateProject(Email, tenantId, "k13b Precast");
        var guid = Guid.NewGuid().ToString();
        // The creation event is posted before the project opens, so the program loads it with the
        // project as if another program had made it.
        LicensedSignIn.Post(ProgramRun.Backend, LicensedSignIn.Token(Email), $"api/tenants/{tenantId}/events", new[] { ((IEventData)new PrefabDefinitionCreateData(guid,
            new VbTransform(new VbPosition(0, 0, 0), VbRotation.Default), new VbVector3(1, 1, 1), PivotMode.Default, new VbVector3(0, 0, 0), new VbQuaternion(0, 0, 0, 1),
            "Tower.svf", null, "models", "Tower.svf", false, false, "Bim360.Bucket", null, "k13b Stair Core", null, new List<int> { 1, 2 })).BuildEvent(projectGuid, guid) });
        ProgramRun.OpenProject(Email, tenantId, "k13b Precast");

        var library = Menu("LibraryResourcesMenu");
        // Clicking the row selects it, so the Delete key acts on this definition.
        Row(library, "k13b Stair Core").Click();
        PressDelete();
        UserInputView dialog = null;
        Assert.True(HeadlessPlayer.RunUntil(() => (dialog = Object.FindObjectsOfType<UserInputView>().LastOrDefault(p => p.Title.Contains("k13b Stair Core"))) != null, 1000, 10));
        // No instance of this definition was placed, so the dialog reports zero.
        Assert.Contains(dialog.GetComponentsInChildren<Deets.MultiLineTextFieldView>(), f => f.Value == "Number of instances: 0");
        dialog.AcceptButton.Click();
        Assert.True(HeadlessPlayer.RunUntil(() => dialog == null && !library.Model.Items.Any(i => i.Name == "k13b Stair Core"), 1000, 10), "the dialog closes");
        // Deleting sends a remove event keyed by the definition's GUID.
        Assert.Contains(ProgramRun.Events(Email, tenantId, projectGuid), e => ((string)e["Key"]).EndsWith($"{guid}/remove"));
    }

    [Fact]
    public void AMaterialCopyMadeByAnotherProgramIsListedBesideItsLibraryMaterialAndDeletedWithTheDeleteKey()
    {
        // The materials library's manifest lists one library material, whose guid the copy below
        // names as its source.
        using (var client = new System.Net.Http.HttpClient())
            client.PutAsync($"{ProgramRun.Backend.Url}/materials/vb_get_file?filePath=manifest.json", new System.Net.Http.StringContent(
                @"{""files"":[{""path"":""k13b-brick.gltf"",""date"":""2026-01-01T00:00:00Z"",""name"":""k13b Brick"",""guid"":""k13b-brick""}]}")).Result.EnsureSuccessStatusCode();
        var tenantId = ProgramRun.CreateTenant(Email, "k13b Materials");
        var projectGuid = ProgramRun.CreateProject(Email, tenantId, "k13b Facade");
        var copy = Guid.NewGuid().ToString();
        // The copy's SourceGuid is the library material's guid, which places it beside that
        // material in the menu.
        LicensedSignIn.Post(ProgramRun.Backend, LicensedSignIn.Token(Email), $"api/tenants/{tenantId}/events", new[] { ((IEventData)new MaterialCreateData
            { InstanceGuid = copy, SourceGuid = "k13b-brick", Name = "k13b Red Brick", Color = new VBColor32(200, 0, 0, 255) }).BuildEvent(projectGuid, copy) });
        ProgramRun.OpenProject(Email, tenantId, "k13b Facade");
        var menu = Menu("MaterialsMenu");
        // Waits for the library material first, then selects the copy.
        Row(menu, "k13b Brick");
        Row(menu, "k13b Red Brick").Click();
        PressDelete();
        UserInputView dialog = null;
        Assert.True(HeadlessPlayer.RunUntil(() => (dialog = Object.FindObjectsOfType<UserInputView>().LastOrDefault(p => p.Title.Contains("k13b Red Brick"))) != null, 1000, 10));
        dialog.AcceptButton.Click();
        Assert.True(HeadlessPlayer.RunUntil(() => dialog == null && !menu.Model.Items.Any(i => i.Name == "k13b Red Brick"), 1000, 10));
        // Besides its creation, the copy gets another event keyed by its GUID, sent when it is
        // deleted.
        Assert.Contains(ProgramRun.Events(Email, tenantId, projectGuid), e => ((string)e["Key"]).Contains(copy) && !((string)e["Key"]).EndsWith("/new"));
    }

    static NamedAction ContextAction(string name)
    {
        var actions = Injector.Resolve<ISelectionContextActions>();
        // Waits for the selection's actions to include the name; on a timeout the message lists
        // the ones present.
        Assert.True(HeadlessPlayer.RunUntil(() => actions.Any(a => a.Name == name), 1000, 10), string.Join(",", actions.Select(a => a.Name)));
        return actions.First(a => a.Name == name);
    }

    [Fact]
    public void ALibraryResourceIsMobilizedToTheTaskAndToTheProjectAndThenAssignedThroughTheContextMenu()
    {
        PublishLibrary();
        var (tenantId, projectGuid, task) = OpenWithProgramme("k13b Mobilize", "k13b Quay");
        Injector.Resolve<IActiveTask>().Value = task;
        var library = Menu("LibraryResourcesMenu");
        Row(library, "k13b Crane").Click();
        // With the task active, this action adds the resource to the project and assigns it to the
        // task.
        ContextAction("Mobilize Resource to Task").Action();
        Assert.True(HeadlessPlayer.RunUntil(() => task.ResourceAssignments.Count == 1, 1000, 10));
        Row(library, "k13b Crane").Click();
        // This action adds a second, unassigned project resource. Two project rows and three
        // events follow, in the order checked below.
        ContextAction("Mobilize Resource to Project").Action();
        var project = Menu("ProjectResourcesMenu");
        Assert.True(HeadlessPlayer.RunUntil(() => project.Model.Items.Count == 2, 1000, 10));
        // programme/new is left out because OpenWithProgramme sent it when creating the programme.
        Assert.Equal(new[] { "resource/new", "task/assign", "resource/new" }, Sent(tenantId, projectGuid).Where(k => k != "programme/new"));

        // The resource not in the task yet is selected in the project's window and assigned to it.
        project.Model.Items.Single(i => i.Selectable is ProgrammeResource).Click();
        // The one ProgrammeResource row is the unassigned one; assigning it gives the task its
        // second assignment and a second task/assign.
        ContextAction("Assign to Task").Action();
        Assert.True(HeadlessPlayer.RunUntil(() => task.ResourceAssignments.Count == 2, 1000, 10));
        Assert.Equal(2, Sent(tenantId, projectGuid).Count(k => k == "task/assign"));
    }

    /// <summary>With no active task (the project's programme has no tasks yet), a library resource double clicked
    /// and one mobilized to the project are each sent as a new project resource.</summary>
    [Fact]
    public void WithNoActiveTaskALibraryResourceDoubleClickedOrMobilizedToTheProjectIsSent()
    {
        PublishLibrary();
        var tenantId = ProgramRun.CreateTenant(Email, "h62e No Task");
        var projectGuid = ProgramRun.CreateProject(Email, tenantId, "h62e Field");
        // Created is false, and Tasks and TaskCalendars are cleared, so the programme placed
        // before opening has no task to make active.
        var plan = new Programme("Plan", null, ProgrammeFixtures.Monday, ProgrammeFixtures.Monday.AddDays(20), ProgrammeFixtures.Calendar(), 1) { Created = false };
        plan.Tasks.Clear();
        plan.TaskCalendars.Clear();
        ProgramRun.PlaceProgramme(Email, tenantId, projectGuid, plan);
        ProgramRun.OpenProject(Email, tenantId, "h62e Field");
        // The programme loads after the project opens, so it is waited for before checking there
        // is no active task.
        Assert.True(HeadlessPlayer.RunUntil(() => Injector.Resolve<IProgrammeDataEventController>().CurrentProgramme != null, 1000, 10));
        Assert.Null(Injector.Resolve<IActiveTask>().Value);
        var library = Menu("LibraryResourcesMenu");
        // Both ways of adding are used in turn: a double click, then the context action.
        ProgramRun.ClickRow(library, "k13b Crane", 2);
        Row(library, "k13b Crane").Click();
        ContextAction("Mobilize Resource to Project").Action();
        Assert.True(HeadlessPlayer.RunUntil(() => Menu("ProjectResourcesMenu").Model.Items.Count == 2, 1000, 10));
        // With no active task, neither add sends task/assign; two resource/new events are the
        // whole log apart from the programme's.
        Assert.Equal(new[] { "resource/new", "resource/new" }, Sent(tenantId, projectGuid).Where(k => k != "programme/new"));
    }

    /// <summary>A deployed resource's panel shows its Work Zone field with the project's zones; the zone picked in
    /// its list is the task assignment's, which is sent. In a task the resource is not in, the field has no zones.</summary>
    [Fact]
    public void ADeployedResourcesWorkZoneFieldListsTheProjectsZonesAndThePickedOneIsSent()
    {
        PublishLibrary();
        var tenantId = ProgramRun.CreateTenant(Email, "h47g Zones");
        var projectGuid = ProgramRun.CreateProject(Email, tenantId, "h47g Yard");
        ProgramRun.OpenProject(Email, tenantId, "h47g Yard");
        // Two tasks, so the last step can switch to one the resource is not in.
        var programmes = ProgramRun.CreateProgramme(2);
        var task = programmes.IncludedTasks[0];
        Injector.Resolve<IActiveTask>().Value = task;
        ProgramRun.WaitForMap();
        // Two polygon zones drawn with the work zones window's tool: three corners, Return, a height click.
        foreach (var y in new[] { 650, 350 })
        {
            ProgramRun.Show("WorkZonesMenu");
            ProgramRun.Command($"click WorkZonesMenu/Actions/ContentRoot/ButtonTemplate(Clone)/Button#3");
            HeadlessPlayer.Frames(5);
            // For y = 650 the clicks fall at (1250, 650), (1450, 650) and (1350, 800), then
            // Return, then (1353, 802). The second zone uses y = 350.
            foreach (var at in new[] { $"1250 {y}", $"1450 {y}", $"1350 {y + 150}", "return", $"1353 {y + 152}" }) ProgramRun.Command($"{(at == "return" ? "key" : "click")} {at}");
            HeadlessPlayer.Frames(10);
        }
        var zones = Injector.Resolve<IWorkZoneDataController>().PolygonZones;
        // The zones are numbered in drawing order, Polygon Zone 1 and Polygon Zone 2, as the
        // field's list asserts below.
        Assert.True(HeadlessPlayer.RunUntil(() => zones.Count == 2, 1000, 10), string.Join(",", zones.Values.Select(z => z.Name)));
        Row(Menu("LibraryResourcesMenu"), "k13b Crane").Click();
        ContextAction("Mobilize Resource to Task").Action();
        Assert.True(HeadlessPlayer.RunUntil(() => task.ResourceAssignments.Count == 1, 1000, 10));

        // Selected, the resource's deployment panel's Zones header opens on its Work Zone field; its list's second row is picked.
        var assignment = task.ResourceAssignments.Single();
        // The resource, not one of its instances, is selected, so the inspector shows its
        // deployment panel.
        Injector.Resolve<ISelection>().ApplySelection(SelectionType.Set, assignment.Resource);
        var inspector = InspectorTests.SelectionInspector();
        Deets.HeaderFieldView header = null;
        Assert.True(HeadlessPlayer.RunUntil(() => (header = inspector.GetComponentsInChildren<Deets.HeaderFieldView>().FirstOrDefault(h => h.Label?.Text == "Zones")) != null, 1000, 10));
        // A click at the header's point reaches its chevron (the sweep's collapsible states); the state is set as the sweep does.
        ProgramRun.Command($"frames 1");
        // Waited a frame first so the header's layout has settled before its rect is read.
        var chevron = ((RectTransform)header.CollapsableToggle.transform).GetWorldRect().center;
        // The chevron's own object must be topmost at its centre, or the later click there would
        // land elsewhere.
        Assert.Equal(header.CollapsableToggle.gameObject, UnityEngine.EventSystems.EventSystem.Ensure().ObjectAt(chevron));
        header.CollapsableToggle.isOn = true;
        Deets.SearchableDropdownFieldView field = null;
        Assert.True(HeadlessPlayer.RunUntil(() => (field = inspector.GetComponentInChildren<Deets.SearchableDropdownFieldView>()) != null, 1000, 10));
        Assert.Equal(new[] { "Polygon Zone 1", "Polygon Zone 2" }, field.DropdownField.AllValues);
        // Its list lies below it on the screen, a zone picked by a click at its row's point; its clear button lies
        // beside its input, so a click at the Zones chevron closes the header and keeps the zone.
        ProgramRun.ClickAt(field.DropdownField.Input);
        // The second list item is Polygon Zone 2. Its centre must be on screen, or the click below
        // would miss it.
        var row = ((RectTransform)Player.Commands.Find("Dropdown/List/Viewport/Content/ListItem(Clone)/_toggle#2").transform).GetWorldRect().center;
        Assert.True(new Rect(0, 0, Screen.width, Screen.height).Contains(row), $"{row}");
        ProgramRun.Command($"click {row.x} {row.y}");
        var zone = zones.Values.Single(z => z.Name == "Polygon Zone 2").GUID;
        // Picking the zone sets it on the assignment and sends an assign event whose data holds
        // the zone's GUID.
        Assert.True(HeadlessPlayer.RunUntil(() => assignment.WorkZoneGUID == zone && ProgramRun.Events(Email, tenantId, projectGuid).Any(e => ((string)e["Key"]).EndsWith("/assign") && ((string)e["DataJson"]).Contains(zone)), 1000, 10));
        ProgramRun.Command($"click {chevron.x} {chevron.y}");
        // The chevron click closes the header and leaves the zone set.
        Assert.True(!header.CollapsableToggle.isOn && assignment.WorkZoneGUID == zone);

        // In the other task, which the resource is not in, the field is emptied and disabled.
        Injector.Resolve<IActiveTask>().Value = programmes.IncludedTasks[1];
        // A missing value list counts as empty.
        Assert.True(HeadlessPlayer.RunUntil(() => (field.DropdownField.AllValues?.Count ?? 0) == 0 && !field.DropdownField.IsInteractable, 1000, 10));
    }

    const string MountEmail = "k13c.mount@example.com";

    [Fact]
    public void AResourceInstanceIsMountedOnAnotherThroughTheInspectorsMountPickerAndItsKeyframeIsSent()
    {
        PublishLibrary();
        var tenantId = ProgramRun.CreateTenant(MountEmail, "k13c Mount");
        var projectGuid = ProgramRun.CreateProject(MountEmail, tenantId, "k13c Dock");
        ProgramRun.OpenProject(MountEmail, tenantId, "k13c Dock");
        var programmes = ProgramRun.CreateProgramme(1);
        var task = programmes.IncludedTasks[0];
        Injector.Resolve<IActiveTask>().Value = task;

        // Two cranes dragged from the library onto the map's ground in front of the camera.
        var row = Row(Menu("LibraryResourcesMenu"), "k13b Crane");
        var scattered = Injector.Resolve<IDistributableObjects>();
        // Dropped one at a time, each drop is waited on until the count reaches n, so the first
        // and last objects below are the two drops in order.
        for (var n = 1; n <= 2; n++)
        {
            PrefabMaterialJobsTests.Drop(row);
            Assert.True(HeadlessPlayer.RunUntil(() => scattered.AllObjects.Count == n, 1000, 10));
        }
        // The first dropped crane carries the second.
        var (carrier, carried) = (scattered.AllObjects.First(), scattered.AllObjects.Last());

        // The carried crane selected, the inspector's mount panel picks the other's mount point from its list.
        Injector.Resolve<ISelection>().ApplySelection(SelectionType.Set, carried.Resource);
        var inspector = InspectorTests.SelectionInspector();
        Deets.ObjectSelectorFieldView picker = null;
        // The mount panel is found by its picker's title; the wait ends once the panel and the
        // picker both exist.
        Assert.True(HeadlessPlayer.RunUntil(() => inspector.HasPanel("Resource Mount") && (picker = inspector.GetComponentsInChildren<Deets.ObjectSelectorFieldView>()
            .FirstOrDefault(p => p.Eventful.Value?.PickerTitle.Value == "Pick Available Mount Point")) != null, 1000, 10));
        picker.ObjectSelectorButton.onClick.Invoke();
        // The row names the first crane's mount point, index 0 of k13b Crane.
        ProgramRun.ClickRow(Object.FindObjectOfType<ObjectSelectorMenu>(), "k13b Crane[0].DefaultMount");

        // Moving the timeline on asks to keep the change as a keyframe, which is sent.
        var timeline = Injector.Resolve<IProjectTimeline>();
        // Changing the timeline's date by one day makes the program ask whether to keep the mount
        // as a keyframe.
        timeline.CurrentDateTime.Value = timeline.CurrentDateTime.Value.AddDays(1);
        UserInputView ask = null;
        Assert.True(HeadlessPlayer.RunUntil(() => (ask = ProgramRun.Popup("Create Keyframe?")) != null, 1000, 10));
        ProgramRun.Click(ask, "Create Keyframe");
        // The keyframe goes out as an event whose key contains /instance/0/batch/; on a timeout
        // the message lists every key.
        Assert.True(HeadlessPlayer.RunUntil(() => ProgramRun.Events(MountEmail, tenantId, projectGuid).Any(e => ((string)e["Key"]).Contains("/instance/0/batch/")), 1000, 10),
            string.Join(",", ProgramRun.Events(MountEmail, tenantId, projectGuid).Select(e => (string)e["Key"])));
        // The carried crane's mount parent ends up owned by the first crane.
        Assert.True(HeadlessPlayer.RunUntil(() => carried.MountPoints.CurrentParent?.Owner == carrier, 1000, 10));
    }

    /// <summary>Two of a crane's instances mounted on the first at offsets apart on every axis, the mount panel's
    /// rotation turns them both.</summary>
    [Fact]
    public void TwoCranesMountedAtDifferentOffsetsAreBothTurnedWhenTheMountPanelsRotationIsEdited()
    {
        PublishLibrary();
        var tenantId = ProgramRun.CreateTenant(MountEmail, "h3m Turn");
        ProgramRun.CreateProject(MountEmail, tenantId, "h3m Quay");
        ProgramRun.OpenProject(MountEmail, tenantId, "h3m Quay");
        var task = ProgramRun.CreateProgramme(1).IncludedTasks[0];
        Injector.Resolve<IActiveTask>().Value = task;

        // A crane dropped from the library, its allocation to the task raised to three in its deployment panel.
        PrefabMaterialJobsTests.Drop(Row(Menu("LibraryResourcesMenu"), "k13b Crane"));
        var scattered = Injector.Resolve<IDistributableObjects>();
        Assert.True(HeadlessPlayer.RunUntil(() => scattered.AllObjects.Count == 1, 1000, 10));
        var assignment = task.ResourceAssignments.Single();
        var selection = Injector.Resolve<ISelection>();
        selection.ApplySelection(SelectionType.Set, assignment.Resource);
        var inspector = InspectorTests.SelectionInspector();
        Deets.HeaderFieldView header = null;
        Assert.True(HeadlessPlayer.RunUntil(() => (header = inspector.GetComponentsInChildren<Deets.HeaderFieldView>().FirstOrDefault(h => h.Label?.Text == "Allocation")) != null, 1000, 10));
        // The Allocation header is opened so its count field is built.
        header.CollapsableToggle.isOn = true;
        Deets.InputFieldView count = null;
        Assert.True(HeadlessPlayer.RunUntil(() => (count = inspector.GetComponentsInChildren<Deets.InputFieldView>().FirstOrDefault(f => f.Label.Text == "Allocation Count")) != null, 1000, 10));
        count.InputField.text = "3";
        // Setting text alone doesn't end the edit, so onEndEdit is invoked with the same value to
        // apply it.
        count.InputField.onEndEdit.Invoke("3");
        // The count must reach three both in the scene and in the assignment's instances.
        Assert.True(HeadlessPlayer.RunUntil(() => scattered.AllObjects.Count == 3 && assignment.Instances.Count == 3, 1000, 10), scattered.AllObjects.Count + " " + assignment.Instances.Count);

        // The second and third stand apart from each other on every axis; both selected, the inspector's mount panel
        // mounts them on the first's mount point.
        var (first, second) = (scattered.AllObjects.Single(o => o.Resource == assignment.Instances[1]), scattered.AllObjects.Single(o => o.Resource == assignment.Instances[2]));
        ((Component)first).transform.position += new Vector3(1, 2, 3);
        ((Component)second).transform.position += new Vector3(4, 5, 6);
        selection.ApplySelection(SelectionType.Set, first.Resource);
        // Set then Add leaves both instances selected, so the mount picker applies to both.
        selection.ApplySelection(SelectionType.Add, second.Resource);
        Deets.ObjectSelectorFieldView picker = null;
        Assert.True(HeadlessPlayer.RunUntil(() => inspector.HasPanel("Resource Mount") && (picker = inspector.GetComponentsInChildren<Deets.ObjectSelectorFieldView>()
            .FirstOrDefault(p => p.Eventful.Value?.PickerTitle.Value == "Pick Available Mount Point")) != null, 1000, 10));
        picker.ObjectSelectorButton.onClick.Invoke();
        ProgramRun.ClickRow(Object.FindObjectOfType<ObjectSelectorMenu>(), "k13b Crane[0].DefaultMount");

        // The user types 90 into the Y of the panel's rotation offset.
        Deets.InputFieldView y = null;
        // Within the Resource Mount panel the second vector field is the rotation offset, and its
        // Y input is taken. The wait also needs it interactable, which it is only once the mount
        // is set.
        Assert.True(HeadlessPlayer.RunUntil(() => (y = inspector.GetComponentsInChildren<Deets.VectorFieldView>().Where(v => v.GetComponentInParent<InspectorViewPanel>().Name == "Resource Mount")
            .ElementAtOrDefault(1)?.GetComponentsInChildren<Deets.InputFieldView>().FirstOrDefault(f => f.Label.Text == "Y")) != null && y.InputField.interactable, 1000, 10));
        y.InputField.text = "90";
        y.InputField.onEndEdit.Invoke("90");
        // DeltaAngle folds wraparound, so 89.999 or -270 both count as 90. Both cranes must turn
        // although they stand at different offsets.
        Assert.True(HeadlessPlayer.RunUntil(() => new[] { first, second }.All(c => Mathf.Abs(Mathf.DeltaAngle(((Component)c).transform.eulerAngles.y, 90)) < 0.01f), 1000, 10),
            string.Join(",", new[] { first, second }.Select(c => ((Component)c).transform.eulerAngles)));
    }

    [Fact]
    public void ASelectedAutomationDefinitionIsPublishedAndSetBackToDraftThroughItsContextActions()
    {
        const string email = "k13c.automations@example.com";
        var tenantId = ProgramRun.CreateTenant(email, "k13c Automations");
        ProgramRun.CreateProject(email, tenantId, "k13c Culvert");
        ProgramRun.OpenProject(email, tenantId, "k13c Culvert");
        // An automation's context actions are the selection inspector's, once its tab is open.
        InspectorTests.SelectionInspector();
        var menu = Menu("AutomationsMenu");
        menu.Model.Actions.Single(a => a.Name == "Create Automation Definition").Action();
        var popup = ProgramRun.Popup("New Automation Definition");
        popup.GetComponentsInChildren<Deets.InputFieldView>().First().Text = "k13c_Culvert";
        ProgramRun.Command($"answer \"{TempFile("culvert.ghx", "<k13c definition/>")}\"");
        popup.GetComponentInChildren<Deets.PickerFieldView>().OpenPickerButton.onClick.Invoke();
        ProgramRun.Click(popup, "Submit");
        Row(menu, "k13c Culvert").Click();
        ContextAction("Publish Automation Definition").Action();
        // Publishing clears Details, and setting the definition back to draft restores "Draft:
        // Successful".
        Assert.True(HeadlessPlayer.RunUntil(() => Row(menu, "k13c Culvert").Details.Value == null, 1000, 10));
        // The row is clicked again so the second action applies to a selected definition.
        Row(menu, "k13c Culvert").Click();
        ContextAction("Set Automation Definition as Draft").Action();
        Assert.True(HeadlessPlayer.RunUntil(() => Row(menu, "k13c Culvert").Details.Value == "Draft: Successful", 1000, 10));
    }
}
