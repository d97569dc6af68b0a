using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Quanovia.Runtime.Common;
using UnityEngine;
using VALVIDEX.Controller;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// In the project scene as the start builds it: a programme created, loaded, refreshed and removed
/// through the programme menu, its events reaching the backend; the programme tree's rows and task selection.
/// </summary>
public class ProgrammeSceneTests : IDisposable
{
    const string Email = "j12a.programme@example.com";

    public void Dispose() => ProgramRun.Close();

    static string[] SentPaths(int tenantId, string projectGuid)
    {
        return ProgramRun.Events(Email, tenantId, projectGuid)
            .Select(e => (string)e["Key"]).Where(k => k.Contains("/programme/")).Select(k => k.Split('/').Last()).ToArray();
    }

    [Fact]
    public void AProgrammeIsCreatedThroughItsPopupAndRemovedThroughItsDialog()
    {
        var tenantId = ProgramRun.CreateTenant(Email, "j12a Programmes");
        var projectGuid = ProgramRun.CreateProject(Email, tenantId, "j12a Dock");
        ProgramRun.OpenProject(Email, tenantId, "j12a Dock");
        var menu = Object.FindObjectOfType<ProgrammeMenuView>();
        var programmes = (ProgrammeController)Injector.Resolve<IProgrammeController>();
        Assert.True(menu.CreateProgrammeButton.gameObject.activeSelf);

        // By point, Create Programme, the popup's name and task count, and Accept.
        ProgramRun.ClickAt(menu.CreateProgrammeButton);
        CreateProgrammeView popup = null;
        Assert.True(HeadlessPlayer.RunUntil(() => (popup = Object.FindObjectOfType<CreateProgrammeView>()) != null, 1000, 10));
        Assert.Equal("j12a Dock", popup.ProgrammeNameInput.text);
        HeadlessPlayer.Frames(1);
        ProgramRun.ClickAt(popup.ProgrammeNameInput);
        ProgramRun.Command($"type ProgrammeNameInput j12a Works");
        // Letters typed as the task count: its number field takes none, and Accept shows the count's error.
        ProgramRun.ClickAt(popup.TasksInput);
        ProgramRun.Command($"type TasksInput abc\\n");
        ProgramRun.ClickAt(popup.AcceptButton);
        Assert.True(popup.TasksError.activeSelf);
        ProgramRun.ClickAt(popup.TasksInput);
        ProgramRun.Command($"type TasksInput 3");
        ProgramRun.ClickAt(popup.AcceptButton);
        Assert.True(HeadlessPlayer.RunUntil(() => programmes.IncludedTasks.Count == 3, 1000, 10));
        Assert.Equal("j12a Works", Injector.Resolve<IProgrammeTasks>().CurrentProgramme.Value.Name);
        Assert.True(menu.RemoveProgrammeButton.gameObject.activeSelf);
        Assert.False(menu.CreateProgrammeButton.gameObject.activeSelf);

        menu.RemoveProgrammeButton.onClick.Invoke();
        UserInputView dialog = null;
        Assert.True(HeadlessPlayer.RunUntil(() => (dialog = Object.FindObjectsOfType<UserInputView>().FirstOrDefault(p => p.Title == "Remove Programme?")) != null, 1000, 10));
        dialog.AcceptButton.Click();
        Assert.True(HeadlessPlayer.RunUntil(() => programmes.IncludedTasks.Count == 0 && menu.CreateProgrammeButton.gameObject.activeSelf, 1000, 10));
        Assert.Equal(new[] { "new", "remove" }, SentPaths(tenantId, projectGuid));
    }

    [Fact]
    public void AProgrammeLoadedFromAScheduleFileIsRefreshedFromItsNewVersionAndASecondProgramSeesTheRefreshedOne()
    {
        var tenantId = ProgramRun.CreateTenant(Email, "j12a Schedules");
        var projectGuid = ProgramRun.CreateProject(Email, tenantId, "j12a Mole");
        ProgramRun.OpenProject(Email, tenantId, "j12a Mole");
        var menu = Object.FindObjectOfType<ProgrammeMenuView>();
        var programmes = (ProgrammeController)Injector.Resolve<IProgrammeController>();

        ProgramRun.Command($"answer \"{ProgrammeFixtures.ScheduleFile("Plan.xer", ProgrammeFixtures.Xer("j12a plan, first issue", 2))}\"");
        menu.LoadProgrammeButton.onClick.Invoke();
        Assert.True(HeadlessPlayer.RunUntil(() => programmes.IncludedTasks.Count == 2 && menu.RefreshProgrammeButton.gameObject.activeSelf, 1000, 10));
        // A task the user drags in the Gantt is kept by the refresh in the same session, and its delete after it.
        var mode = Object.FindObjectOfType<TaskTimelineModeView>();
        (mode.LayoutModeToggle.isOn, mode.EditTasksToggle.isOn) = (false, true);
        ProgramRun.Command($"drag CreationTrack {((RectTransform)Object.FindObjectOfType<TaskCreationTrack>().transform).GetWorldRect().width / 4} 0");
        Assert.True(HeadlessPlayer.RunUntil(() => programmes.IncludedTasks.Count == 3, 1000, 10));
        ProgramRun.Command($"answer \"{ProgrammeFixtures.ScheduleFile("Plan.xer", ProgrammeFixtures.Xer("j12a plan, second issue", 4))}\"");
        menu.RefreshProgrammeButton.onClick.Invoke();
        Assert.True(HeadlessPlayer.RunUntil(() => programmes.IncludedTasks.Count == 5, 1000, 10));
        Assert.Equal(new[] { "new", "new", "refresh" }, SentPaths(tenantId, projectGuid));
        TaskTimelineLabelView task = null;
        Assert.True(HeadlessPlayer.RunUntil(() => (task = Object.FindObjectsOfType<TaskTimelineLabelView>().FirstOrDefault(l => l.Label.text == "New Task" && l.DeleteButton.gameObject.activeInHierarchy)) != null, 1000, 10));
        task.DeleteButton.onClick.Invoke();
        ProgramRun.Click(ProgramRun.Popup("Delete New Task?"), "Delete");
        Assert.True(HeadlessPlayer.RunUntil(() => programmes.IncludedTasks.Count == 4, 1000, 10));

        ProgramRun.Close();
        ProgramRun.OpenProject(Email, tenantId, "j12a Mole");
        programmes = (ProgrammeController)Injector.Resolve<IProgrammeController>();
        Assert.True(HeadlessPlayer.RunUntil(() => programmes.IncludedTasks.Count == 4, 1000, 10));
    }

    /// <summary>The Tasks row (the fifth) opens to show the created tasks' row under it, which opens to show them.</summary>
    static void OpenTasks()
    {
        foreach (var section in new[] { 4, 5 })
        {
            Assert.True(HeadlessPlayer.RunUntil(() => Row(section) != null, 1000, 10));
            Row(section).ExpansionToggle.isOn = true;
        }
    }

    static ProgrammeViewItem Row(int index) => Object.FindObjectsOfType<ProgrammeViewItem>().FirstOrDefault(r => r.gameObject.activeInHierarchy && r.Node != null && r.CurrentRow == index);

    [Fact]
    public void TheProgrammeTreeShowsARowPerTaskAndAClickOnARowMakesItsTaskActive()
    {
        var tenantId = ProgramRun.CreateTenant(Email, "j12a Tree");
        ProgramRun.CreateProject(Email, tenantId, "j12a Jetty");
        ProgramRun.OpenProject(Email, tenantId, "j12a Jetty");
        var programmes = (ProgrammeController)Injector.Resolve<IProgrammeController>();
        ProgramRun.Command($"answer \"{ProgrammeFixtures.ScheduleFile("Tree.xer", ProgrammeFixtures.Xer("j12a tree", 12))}\"");
        Object.FindObjectOfType<ProgrammeMenuView>().LoadProgrammeButton.onClick.Invoke();
        Assert.True(HeadlessPlayer.RunUntil(() => programmes.IncludedTasks.Count == 12, 1000, 10));
        // The tree's rows: the programme's sections and, once the user opens the task section, a row per task.
        var tree = Object.FindObjectOfType<ProgrammeView>();
        var names = programmes.IncludedTasks.Select(t => t.Name).ToArray();
        var section = tree.Items.FindIndex(i => i.Name == "Tasks");
        Assert.True(HeadlessPlayer.RunUntil(() => Row(section)?.NameInput.text == "Tasks", 1000, 10));
        Row(section).ExpansionToggle.isOn = true;
        Assert.True(HeadlessPlayer.RunUntil(() => names.All(n => tree.Items.Any(i => i.Name == n)), 1000, 10), string.Join(",", tree.Items.Select(i => i.Name)));

        // Once the tree has redrawn, the user turns the wheel down by three rows and clicks the eighth task's row, out of view
        // before (the rows' buttons counted from the first row in view).
        HeadlessPlayer.Frames(2);
        var task = programmes.IncludedTasks[7];
        var row = tree.Items.FindIndex(i => i.Name == task.Name);
        ProgramRun.Command($"scroll ProgrammeView/List -3");
        Assert.True(HeadlessPlayer.RunUntil(() => Row(row)?.NameInput.text == task.Name && Row(2) == null, 1000, 10));
        ProgramRun.Command($"click SelectionButton#{row - 2}");
        Assert.Same(task, Injector.Resolve<IActiveTask>().Value);
    }

    /// <summary>A wheel over a row's name scrolls the tree; the programme removed and a shorter one loaded, its
    /// first row is back at the top of the view.</summary>
    [Fact]
    public void AWheelOverARowsNameScrollsTheTreeAndAShorterProgrammeShowsItsFirstRow()
    {
        var tenantId = ProgramRun.CreateTenant(Email, "t62h Wheel");
        ProgramRun.CreateProject(Email, tenantId, "t62h Pier");
        ProgramRun.OpenProject(Email, tenantId, "t62h Pier");
        var programmes = ProgramRun.CreateProgramme(12);
        var tree = Object.FindObjectOfType<ProgrammeView>();
        OpenTasks();
        Assert.True(HeadlessPlayer.RunUntil(() => tree.Items.Count > 12 && Row(2) != null, 1000, 10));
        var name = ((RectTransform)Row(2).NameInput.transform).GetWorldRect().center;
        ProgramRun.Command($"scroll {name.x} {name.y} -3");
        Assert.True(HeadlessPlayer.RunUntil(() => Row(0) == null && Row(12) != null, 1000, 10));

        var menu = Object.FindObjectOfType<ProgrammeMenuView>();
        ProgramRun.ClickAt(menu.RemoveProgrammeButton);
        ProgramRun.ClickAt(ProgramRun.Popup("Remove Programme?"), "Remove");
        Assert.True(HeadlessPlayer.RunUntil(() => menu.LoadProgrammeButton.gameObject.activeInHierarchy, 1000, 10));
        ProgramRun.Command($"answer \"{ProgrammeFixtures.ScheduleFile("Short.xer", ProgrammeFixtures.Xer("t62h short", 2))}\"");
        ProgramRun.ClickAt(menu.LoadProgrammeButton);
        Assert.True(HeadlessPlayer.RunUntil(() => programmes.IncludedTasks.Count == 2 && Row(0) != null, 1000, 10));
        Assert.Equal(((RectTransform)tree.ListView.transform).GetWorldRect().yMax, ((RectTransform)Row(0).transform).GetWorldRect().yMax, 1);
    }

    /// <summary>A task's row is clicked at screen points, as a user does: at its name it selects the task (its
    /// eye untouched), at its eye it hides it.</summary>
    [Fact]
    public void AClickAtATaskRowsNameSelectsItsTaskAndAtItsEyeHidesIt()
    {
        var tenantId = ProgramRun.CreateTenant(Email, "t40c Rows");
        ProgramRun.CreateProject(Email, tenantId, "t40c Quay");
        ProgramRun.OpenProject(Email, tenantId, "t40c Quay");
        var programmes = ProgramRun.CreateProgramme(4);
        var tree = Object.FindObjectOfType<ProgrammeView>();
        var task = programmes.IncludedTasks[2];
        OpenTasks();
        Assert.True(HeadlessPlayer.RunUntil(() => Row(tree.Items.FindIndex(i => i.Name == task.Name))?.NameInput.text == task.Name, 1000, 10));
        var row = Row(tree.Items.FindIndex(i => i.Name == task.Name));

        ProgramRun.ClickAt(row.NameInput);
        Assert.Same(task, Injector.Resolve<IActiveTask>().Value);
        Assert.Contains(task, programmes.IncludedTasks);
        ProgramRun.ClickAt(row.VisibilityToggle);
        Assert.True(HeadlessPlayer.RunUntil(() => !programmes.IncludedTasks.Contains(task), 1000, 10));
    }

    /// <summary>With the local import menu listing the model and a programme open, a click at the first hierarchy
    /// row's name selects the model (the import menu's and the task timeline's rows lay over it).</summary>
    [Fact]
    public void AClickAtTheFirstHierarchyRowsNameSelectsItsModelWithTheImportMenuAndAProgrammeOpen()
    {
        var tenantId = ProgramRun.CreateTenant(Email, "h44b Windows");
        var projectGuid = ProgramRun.CreateProject(Email, tenantId, "h44b Quay");
        var guid = ProgramRun.PlaceModel(Email, tenantId, projectGuid, "Quay.trb");
        var file = new ProjectFileUploadData("Quay.trb", ProjectFileUploader.BucketKey, "Quay.trb", Email, DateTime.UtcNow, 3, Guid.NewGuid());
        LicensedSignIn.Post(ProgramRun.Backend, LicensedSignIn.Token(Email), $"api/tenants/{tenantId}/events", new[] { ((IEventData)file).BuildEvent(projectGuid, file.Guid) });
        ProgramRun.OpenProject(Email, tenantId, "h44b Quay");
        var model = ProgramRun.WaitForModel(guid);
        ProgramRun.CreateProgramme(4);
        var import = Object.FindObjectsOfType<SelectableMenuDeets>().Single(m => m.name == "LocalImportMenu");
        HierarchyViewItemPC row = null;
        Assert.True(HeadlessPlayer.RunUntil(() => ProgramRun.Rows(import).SequenceEqual(new[] { "Quay.trb" })
            && (row = Object.FindObjectsOfType<HierarchyViewItemPC>().FirstOrDefault(r => r.gameObject.activeInHierarchy && r.Node != null && r.CurrentRow == 0)) != null, 1000, 10));
        ProgramRun.ClickAt(row.Name);
        Assert.Equal(new ISelectable[] { (ISelectable)model }, Injector.Resolve<ISelection>().ToArray());
    }

    /// <summary>A click at the first local import row's point, then at the scene, places that row's model, and a
    /// click at the first note row selects that note (the rows' toggle graphics lay over their buttons, the next row's parts over them).</summary>
    [Fact]
    public void AClickAtALocalImportRowThenAtTheSceneImportsItsModelAndAClickAtANoteRowSelectsTheNote()
    {
        var tenantId = ProgramRun.CreateTenant(Email, "h47c Rows");
        var projectGuid = ProgramRun.CreateProject(Email, tenantId, "h47c Wharf");
        var files = new[] { "Pier.trb", "Wharf.trb" }.Select(f => new ProjectFileUploadData(f, ProjectFileUploader.BucketKey, f, Email, DateTime.UtcNow, 3, Guid.NewGuid()));
        var notes = new[] { "Apron", "Crane" }.Select(t => new AnnotationCreateData { title = t, description = "", color = new VBColor32(0, 0, 255, 255), fontSize = 12, taskId = int.MinValue, vbPosition = new VbPosition(0, 0, 0) });
        LicensedSignIn.Post(ProgramRun.Backend, LicensedSignIn.Token(Email), $"api/tenants/{tenantId}/events", files.Select(f => ((IEventData)f).BuildEvent(projectGuid, f.Guid))
            .Concat(notes.Select(n => ((IEventData)n).BuildEvent(projectGuid, Guid.NewGuid().ToString()))));
        ProgramRun.OpenProject(Email, tenantId, "h47c Wharf");
        ProgramRun.WaitForMap();
        string ClickFirstRow(string menu)
        {
            ProgramRun.Show(menu);
            var list = Object.FindObjectsOfType<SelectableMenuDeets>().Single(m => m.name == menu);
            Assert.True(HeadlessPlayer.RunUntil(() => ProgramRun.Rows(list).Length == 2, 1000, 10), menu);
            var name = ProgramRun.Rows(list)[0];
            ProgramRun.ClickAt(list.GetComponentsInChildren<SelectableMenuItemView>().Single(r => r.transform.Find("Name").GetComponent<TMPro.TMP_Text>().text == name));
            return name;
        }

        var model = ClickFirstRow("LocalImportMenu");
        ProgramRun.ClickAt(Object.FindObjectOfType<SceneDropZone>());
        string[] Placed() => ProgramRun.Events(Email, tenantId, projectGuid).Where(e => ((string)e["Key"]).Contains("/project-file-object/"))
            .Select(e => (string)JObject.Parse((string)e["DataJson"])["ModelFileName"]).ToArray();
        Assert.True(HeadlessPlayer.RunUntil(() => Placed().Length > 0, 1000, 10));
        Assert.Equal(new[] { model }, Placed());
        var note = ClickFirstRow("AnnotationsMenu");
        Assert.Equal(note, Assert.IsType<AnnotationPC>(Injector.Resolve<ISelection>().SingleOrDefault()).title);
    }
}
