using System;
using System.IO;
using System.Linq;
using UnityEngine;
using VALVIDEX.Controller;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// In the project scene as the start builds it: schedule files of each kind imported, the
/// programme exported to TSV from the menu bar and imported back with the folder watch, the task timeline (Gantt), and
/// the task inspector and relationships panels.
/// </summary>
public class ProgrammeJobsTests : IDisposable
{
    const string Email = "k12a.programme@example.com";

    public void Dispose() => ProgramRun.Close();

    static string[] SentPaths(int tenantId, string projectGuid) => ProgramRun.Events(Email, tenantId, projectGuid)
        .Select(e => (string)e["Key"]).Where(k => k.Contains("/programme/")).Select(k => k.Split('/').Last()).ToArray();

    /// <summary>Opens a new project of the user's and loads a schedule file of the given number of tasks into it.</summary>
    static (int, string, ProgrammeController) ProjectWithProgramme(string tenant, string project, int tasks)
    {
        var tenantId = ProgramRun.CreateTenant(Email, tenant);
        var projectGuid = ProgramRun.CreateProject(Email, tenantId, project);
        ProgramRun.OpenProject(Email, tenantId, project);
        var programmes = (ProgrammeController)Injector.Resolve<IProgrammeController>();
        ProgramRun.Command($"answer \"{ProgrammeFixtures.ScheduleFile("Plan.xer", ProgrammeFixtures.Xer(project, tasks))}\"");
        Object.FindObjectOfType<ProgrammeMenuView>().LoadProgrammeButton.onClick.Invoke();
        Assert.True(HeadlessPlayer.RunUntil(() => programmes.IncludedTasks.Count == tasks, 1000, 10));
        return (tenantId, projectGuid, programmes);
    }

    [Fact]
    public void APrimaveraFileLoadsAsItsWbsTasksAndLinkWhileAProjectFileFailsItsConversionAndAnIfcFileIsRefused()
    {
        var tenantId = ProgramRun.CreateTenant(Email, "k12a Imports");
        var projectGuid = ProgramRun.CreateProject(Email, tenantId, "k12a Quay");
        ProgramRun.OpenProject(Email, tenantId, "k12a Quay");
        var menu = Object.FindObjectOfType<ProgrammeMenuView>();
        var programmes = (ProgrammeController)Injector.Resolve<IProgrammeController>();

        // The user's Primavera export: three activities in two WBS nodes under the project's own node, the deck after the cut.
        var xer = ProgrammeFixtures.XerCalendar.Concat(new[] { "%T\tPROJWBS", "%F\twbs_id\tproj_node_flag\twbs_name\tparent_wbs_id", "%R\t10\tY\tQuay\t",
            "%R\t11\tN\tPiling\t10", "%R\t12\tN\tDeck\t10", "%T\tTASK", "%F\ttask_id\twbs_id\tclndr_id\ttask_name\ttarget_start_date\ttarget_end_date",
            "%R\t1\t11\t1\tDrive piles\t2026-03-02 08:00\t2026-03-06 16:00", "%R\t2\t11\t1\tCut piles\t2026-03-09 08:00\t2026-03-10 16:00",
            "%R\t3\t12\t1\tPour deck\t2026-03-11 08:00\t2026-03-13 16:00", "%T\tTASKPRED", "%F\ttask_id\tpred_task_id", "%R\t3\t2" });
        ProgramRun.Command($"answer \"{ProgrammeFixtures.ScheduleFile("Quay.xer", string.Join("\r\n", xer))}\"");
        menu.LoadProgrammeButton.onClick.Invoke();
        Assert.True(HeadlessPlayer.RunUntil(() => programmes.IncludedTasks.Count == 5 && menu.RefreshProgrammeButton.gameObject.activeSelf, 1000, 10));
        Assert.Equal(new[] { "Drive piles Piling 02 08:00-06 16:00", "Cut piles Piling 09 08:00-10 16:00", "Pour deck Deck 11 08:00-13 16:00", "Piling  02 08:00-10 16:00", "Deck  11 08:00-13 16:00" },
            programmes.IncludedTasks.Select(t => $"{t.Name} {t.ParentTask?.Name} {t.StartDateTime.ToString("dd HH:mm")}-{t.FinishDateTime.ToString("dd HH:mm")}"));
        Assert.Equal("Cut piles", programmes.IncludedTasks[2].Predecessors.Single().Name);
        // In the Gantt the user opens the Piling node with a click at its arrow: its tasks show under it, above the Deck node.
        ProgramRun.Command($"click LayoutModeToggle");
        TaskTimelineLabelView piling = null;
        Assert.True(HeadlessPlayer.RunUntil(() => (piling = GanttLabels().FirstOrDefault(l => l.Label.text == "Piling")) != null, 1000, 10));
        ProgramRun.ClickAt(piling.ChevronToggle);
        Assert.True(HeadlessPlayer.RunUntil(() => GanttLabels().Length == 4, 1000, 10));
        Assert.Equal(new[] { "Piling", "Drive piles", "Cut piles", "Deck" }, GanttLabels().Select(l => l.Label.text));

        // A Project file is binary, which the conversion cannot read: the refresh fails and the programme stays.
        ProgramRun.Command($"answer \"{ProgrammeFixtures.ScheduleFile("Quay.mpp", "k12a binary")}\"");
        menu.RefreshProgrammeButton.onClick.Invoke();
        IRootNotification failed = null;
        Assert.True(HeadlessPlayer.RunUntil(() => (failed = Notifications.All.LastOrDefault(n => n.Text == "Refresh Programme: Quay.mpp")) != null
            && failed.SubNotifications.Any(s => s.Text == "Programme Refresh Failed"), 1000, 10));
        Assert.Contains(failed.SubNotifications, s => s.Text == "Failed to run Conversion");

        // The file picker offers .ifc files, but the loader converts none: the refresh fails and the programme stays.
        ProgramRun.Command($"answer \"{ProgrammeFixtures.ScheduleFile("Plan.ifc", "ISO-10303-21;")}\"");
        menu.RefreshProgrammeButton.onClick.Invoke();
        IRootNotification refused = null;
        Assert.True(HeadlessPlayer.RunUntil(() => (refused = Notifications.All.LastOrDefault(n => n.Text == "Refresh Programme: Plan.ifc")) != null
            && refused.SubNotifications.Any(s => s.Text == "Programme Refresh Failed"), 1000, 10));
        Assert.Contains(refused.SubNotifications, s => s.Text == "Invalid File Type .ifc");
        Assert.Equal(5, programmes.IncludedTasks.Count);
        Assert.Equal(new[] { "new" }, SentPaths(tenantId, projectGuid));
    }

    /// <summary>The relationships panel's rows, as the values the user reads on each.</summary>
    static string[][] RelationshipRows(DynamicInfoView panel) => panel.Items.Select(row => row.GetComponentsInChildren<TBInputLabel>()
        .Select(l => l.text).Where(t => !string.IsNullOrEmpty(t)).ToArray()).OrderBy(r => r.Last()).ToArray();

    [Fact]
    public void TheTaskInspectorShowsTheActiveTaskAndTheRelationshipsPanelListsItsNeighboursAndMakesAClickedOneActive()
    {
        var (_, _, programmes) = ProjectWithProgramme("k12a Inspector", "k12a Berth", 3);
        var inspector = Object.FindObjectsOfType<InspectorView>().Single(v => v.GetComponent<TaskInspectorInstaller>() != null);
        var relationships = Object.FindObjectsOfType<DynamicInfoView>().Single(v => v.GetComponent<TaskRelationshipsViewInstaller>() != null);
        var active = Injector.Resolve<IActiveTask>();
        // The user picks the second phase (as a click on its row in the programme tree does).
        var (first, second, third) = (programmes.IncludedTasks[0], programmes.IncludedTasks[1], programmes.IncludedTasks[2]);
        active.Value = second;
        Assert.True(HeadlessPlayer.RunUntil(() => inspector.Header.NameDisplayField.text == second.Name && inspector.HasPanel("Task"), 1000, 10));
        Assert.Same(second, Object.FindObjectOfType<TaskInspectorPanel>().Target);
        string Date(DateTime? date) => date?.ToString(TaskRelationshipsViewController.DateTimeFormat);
        Assert.True(HeadlessPlayer.RunUntil(() => relationships.Items.Count == 2, 1000, 10));
        Assert.Equal(new[] { new[] { first.Name, Date(first.StartDateTime), Date(first.FinishDateTime), "Precessor" }, new[] { third.Name, Date(third.StartDateTime), Date(third.FinishDateTime), "Successor" } },
            RelationshipRows(relationships));

        // A click on the successor's row makes it the active task, which the inspector and the panel then show.
        relationships.Items.Single(r => r.GetComponentsInChildren<TBInputLabel>().Any(l => l.text == "Successor")).Toggle.isOn = true;
        Assert.Same(third, active.Value);
        Assert.True(HeadlessPlayer.RunUntil(() => inspector.Header.NameDisplayField.text == third.Name, 1000, 10));
        Assert.Equal(new[] { new[] { second.Name, Date(second.StartDateTime), Date(second.FinishDateTime), "Precessor" } }, RelationshipRows(relationships));
    }

    /// <summary>A task deleted in the Gantt's edit mode leaves its neighbours: the relationships panel of the next
    /// task, active meanwhile, lists its successor alone, no longer the deleted task as its predecessor.</summary>
    [Fact]
    public void ATaskDeletedInTheGanttIsNoLongerTheNextTasksPredecessor()
    {
        var tenantId = ProgramRun.CreateTenant(Email, "k31 Deletes");
        ProgramRun.CreateProject(Email, tenantId, "k31 Jetty");
        ProgramRun.OpenProject(Email, tenantId, "k31 Jetty");
        var programmes = ProgramRun.CreateProgramme(3);
        var (second, third) = (programmes.IncludedTasks[1], programmes.IncludedTasks[2]);
        Injector.Resolve<IActiveTask>().Value = second;
        var mode = Object.FindObjectOfType<TaskTimelineModeView>();
        mode.LayoutModeToggle.isOn = false;
        mode.EditTasksToggle.isOn = true;
        TaskTimelineLabelView first = null;
        Assert.True(HeadlessPlayer.RunUntil(() => (first = GanttLabels().FirstOrDefault(l => l.Label.text == "Phase 1")) != null && first.DeleteButton.gameObject.activeInHierarchy, 1000, 10));
        first.DeleteButton.onClick.Invoke();
        ProgramRun.Click(ProgramRun.Popup("Delete Phase 1?"), "Delete");
        Assert.True(HeadlessPlayer.RunUntil(() => programmes.IncludedTasks.Count == 2, 1000, 10));
        var relationships = Object.FindObjectsOfType<DynamicInfoView>().Single(v => v.GetComponent<TaskRelationshipsViewInstaller>() != null);
        Assert.Equal(new[] { third.Name + " Successor" }, RelationshipRows(relationships).Select(r => r.First() + " " + r.Last()));
    }

    static TaskTimelineLabelView[] GanttLabels() => Object.FindObjectsOfType<TaskTimelineLabelView>()
        .Where(r => r.gameObject.activeInHierarchy && r.CurrentRow >= 0).OrderBy(r => r.CurrentRow).ToArray();

    [Fact]
    public void TheGanttShowsTheTasksZoomsItsSpanWithTheScrollbarAndCreatesATaskDraggedAcrossItsTrack()
    {
        var (tenantId, projectGuid, programmes) = ProjectWithProgramme("k12a Gantt", "k12a Slipway", 3);
        var labels = Object.FindObjectOfType<TaskTimelineLabelsView>();
        // The timeline opens in Cake mode, one row packing the consecutive phases; the user turns the layout toggle to Gantt.
        Assert.True(HeadlessPlayer.RunUntil(() => labels.TaskTimelineRows.AllRows.Count == 1, 1000, 10));
        Object.FindObjectOfType<TaskTimelineModeView>().LayoutModeToggle.isOn = false;
        Assert.True(HeadlessPlayer.RunUntil(() => labels.TaskTimelineRows.AllRows.Select(r => r.Label.LabelName).SequenceEqual(new[] { "Phase 1", "Phase 2", "Phase 3" })
            && GanttLabels().FirstOrDefault()?.Label.text == "Phase 1", 1000, 10));

        // A click on the second label row's name makes its task the active one.
        const string second = "Labels/List/Viewport/Content/ListItem(Clone)/Label#2";
        var name = Player.Commands.Find(second).GetComponent<TBInputLabel>().text;
        Assert.NotEqual(name, Injector.Resolve<IActiveTask>().Value?.Name);
        ProgramRun.Command($"click {second}");
        Assert.Equal(name, Injector.Resolve<IActiveTask>().Value?.Name);

        // The user drags the scrollbar's handles to the middle half of the project's span: the Gantt shows that half.
        var track = Object.FindObjectOfType<TaskCreationTrack>(true);
        var project = Injector.Resolve<IProjectTimeline>().ProjectDateRange.Value;
        Object.FindObjectOfType<HorizontalMinMaxScrollbar>().SetTargetBounds(new Range<double>(0.25, 0.75), false);
        Assert.Equal(project.Lerp(0.25), track.TimeSpanView.StartDateTime);
        Assert.Equal(project.Lerp(0.75), track.TimeSpanView.FinishDateTime);

        // In edit mode the user drags across the creation track from its middle by a quarter of its width: a task of those dates.
        Object.FindObjectOfType<TaskTimelineModeView>().EditTasksToggle.isOn = true;
        Assert.True(track.gameObject.activeInHierarchy);
        ProgramRun.Command($"drag CreationTrack {((RectTransform)track.transform).GetWorldRect().width / 4} 0");
        ProgrammeTask created = null;
        Assert.True(HeadlessPlayer.RunUntil(() => (created = programmes.IncludedTasks.FirstOrDefault(t => t.Name == "New Task")) != null, 1000, 10));
        Assert.True(created.StartDateTime >= track.TimeSpanView.StartDateTime && created.FinishDateTime <= track.TimeSpanView.FinishDateTime.AddDays(1));
        // The programme's creation, then the task's.
        Assert.Equal(new[] { "new", "new" }, SentPaths(tenantId, projectGuid));
    }

    /// <summary>With task editing on, a click at each task's label makes its task the active one and creates none
    /// (the creation track lay over the labels); a drag from the creation track's own point, under the time scale, creates one. A drag
    /// at a task's bar, beside its label row, asks to move its dates.</summary>
    [Fact]
    public void WithTaskEditingOnAClickAtALabelCreatesNoTaskAndADragAtTheCreationTrackDoes()
    {
        var (_, _, programmes) = ProjectWithProgramme("h59c Gantt", "h59c Slipway", 5);
        var mode = Object.FindObjectOfType<TaskTimelineModeView>();
        mode.LayoutModeToggle.isOn = false;
        Assert.True(HeadlessPlayer.RunUntil(() => GanttLabels().Length == 5, 1000, 10));
        mode.EditTasksToggle.isOn = true;
        foreach (var label in GanttLabels())
        {
            ProgramRun.ClickAt(label.Label);
            Assert.Equal(label.Label.text, Injector.Resolve<IActiveTask>().Value?.Name);
        }
        var track = ((RectTransform)Object.FindObjectOfType<TaskCreationTrack>().transform).GetWorldRect();
        ProgramRun.Command($"drag {track.center.x} {track.center.y} {track.width / 4} 0");
        Assert.True(HeadlessPlayer.RunUntil(() => programmes.IncludedTasks.Count == 6, 1000, 10));
        // A drag at the new task's bar, beside its label under the time scale's span of its dates, asks to move them (the bars lay elsewhere).
        var (created, scale) = (GanttLabels().Single(l => l.Label.text == "New Task"), ((RectTransform)mode.transform.parent.GetComponentInChildren<TimeScaleView>().transform).GetWorldRect());
        var range = Object.FindObjectOfType<TaskTimelineLabelsView>().TaskTimelineRows.AllRows[created.CurrentRow].Bars.Single().TaskRange;
        ProgramRun.Command($"drag {scale.x + scale.width * (float)(range.min + range.max) / 2} {created.RectTransform.GetWorldRect().center.y} {scale.width / 10} 0");
        Assert.True(HeadlessPlayer.RunUntil(() => ProgramRun.Popup("Edit Task Dates?") != null, 1000, 10));
    }

    static Deets.IFieldView Field(UserInputView popup, string label) => popup?.Fields.FirstOrDefault(f => f.Label?.Text == label);

    [Fact]
    public void TheProgrammeExportedFromTheMenuBarIsImportedBackEditedAndTheFolderWatchPicksUpALaterEdit()
    {
        var (tenantId, projectGuid, programmes) = ProjectWithProgramme("k12c Exports", "k12c Wharf", 2);
        var folder = Directory.CreateTempSubdirectory().FullName;
        LorsaniaFoldersBuilder.ProgrammeExportFolder.Value = folder;
        // The menu bar's export waits for the project's models to have loaded (the project has none).
        Assert.True(HeadlessPlayer.RunUntil(() => Injector.Resolve<IProjectObjectController>().AllProjectObjectsLoaded.Value, 1000, 10));
        Object.FindObjectOfType<ProgrammeMenuView>().ExportProgrammeButton.onClick.Invoke();
        var exported = ProgramRun.Popup("Export Succeeded");
        Assert.NotNull(exported);

        // The user renames the first task in the exported file and imports it from the popup.
        var path = Path.Combine(folder, "k12c Wharf", "tasks.tsv");
        var rows = File.ReadAllLines(path).Select(line => line.Split('\t')).ToList();
        int Column(string name) => Array.IndexOf(rows[0], name);
        rows[1][Column("ActionName")] = "Update";
        rows[1][Column("Name")] = "k12c Piling";
        File.WriteAllLines(path, rows.Select(row => string.Join('\t', row)));
        ProgramRun.Click(exported, "Import");
        Assert.True(HeadlessPlayer.RunUntil(() => Field(ProgramRun.Popup("Programme Import"), "Updates") != null, 1000, 10));

        // With the summary open, the user also deletes the second task in the file: the folder watch refreshes it.
        rows[2][Column("ActionName")] = "Delete";
        File.WriteAllLines(path, rows.Select(row => string.Join('\t', row)));
        Assert.True(HeadlessPlayer.RunUntil(() => Field(ProgramRun.Popup("Programme Import"), "Deletions") != null, 1000, 10));
        ProgramRun.Click(ProgramRun.Popup("Programme Import"), "Import");
        Assert.True(HeadlessPlayer.RunUntil(() => programmes.IncludedTasks.Count == 1, 1000, 10));
        Assert.Equal("k12c Piling", programmes.IncludedTasks[0].Name);
        Assert.Equal(new[] { "new", "edit", "remove" }, SentPaths(tenantId, projectGuid));
    }
}
