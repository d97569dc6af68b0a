using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using VALVIDEX.Controller;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// In the project scene as the start builds it: the scene's All / 4D / scene filter modes
/// and the elements each shows at a time, the warning and inspector panel of task elements in conflict, the task labels'
/// rename and remove, the task filter's search and BIM selection mode, the focus on the active task, the date range
/// picked in the calendar, the BIM links that select the linked elements and the search set built in its editor.
/// </summary>
public class TaskFilterJobsTests : IDisposable
{
    const string Email = "m12b.filter@example.com";

    public void Dispose() => ProgramRun.Close();

    /// <summary>Two phases from Monday, as the conversion service made them of a schedule file.</summary>
    static Programme Plan() => new Programme("Plan", null, ProgrammeFixtures.Monday, ProgrammeFixtures.Monday.AddDays(20), ProgrammeFixtures.Calendar(), 2) { Created = false };

    /// <summary>Opens the project with the tower placed and the programme loaded into it by another user's program;
    /// returns once every model has loaded.</summary>
    static (ProgrammeController, IProjectObject) LoadWithTower(string tenant, string project, Programme programme)
    {
        var tenantId = ProgramRun.CreateTenant(Email, tenant);
        var projectGuid = ProgramRun.CreateProject(Email, tenantId, project);
        var towerGuid = ProgramRun.PlaceModel(Email, tenantId, projectGuid, "Tower.trb");
        ProgramRun.PlaceProgramme(Email, tenantId, projectGuid, programme);
        ProgramRun.OpenProject(Email, tenantId, project);
        var programmes = (ProgrammeController)Injector.Resolve<IProgrammeController>();
        IProjectObject tower = null;
        Assert.True(HeadlessPlayer.RunUntil(() => programmes.IncludedTasks.Count == programme.Tasks.Count
            && Injector.Resolve<IProjectObjectManager>().TryGetProjectObject(towerGuid, out tower) && tower.ModelLinker != null
            && Injector.Resolve<IProjectObjectController>().AllProjectObjectsLoaded.Value, 1000, 10));
        return (programmes, tower);
    }

    /// <summary>Links the task to the tower's parts, as the manual links editor saves them.</summary>
    static void Link(ProgrammeTask task, IProjectObject tower, params int[] parts) => Injector.Resolve<IProgrammeDataController>().TaskAssignManualBimLinks(task.UniqueId,
        new TaskManualBimLinks(tower.name, TaskIfcBehaviourType.ContractModelDisplay, tower.ModelLinker.GetSaveInstanceIds(parts)));

    /// <summary>Selects the model and opens the search set editor from the active task's BIM links view.</summary>
    static SearchSetEditor OpenSearchSetEditor(IProjectObject tower)
    {
        Injector.Resolve<ISelection>().SetContents(tower);
        Injector.Resolve<ISubSelection>().GetOrCreate(tower);
        var links = Object.FindObjectOfType<BimLinksView>().SearchSetLinksEditor;
        Assert.True(HeadlessPlayer.RunUntil(() => links.CanAdd, 1000, 10));
        links.EditorButton.onClick.Invoke();
        SearchSetEditor editor = null;
        Assert.True(HeadlessPlayer.RunUntil(() => (editor = Object.FindObjectOfType<SearchSetEditor>()) != null, 1000, 10));
        return editor;
    }

    static void Toggle<T>(bool on) where T : Component => Object.FindObjectOfType<T>().GetComponent<UnityEngine.UI.Toggle>().isOn = on;

    [Fact]
    public void FourDModeShowsTheElementsOfTasksUnderWayAndDoneAndTheSceneFilterShowsThoseOfTasksInConflictAfterItsWarning()
    {
        // The second phase starts on the Wednesday, within the first.
        var plan = Plan();
        plan.Tasks[1].StartDateTime = ProgrammeFixtures.Monday.AddDays(2).AddHours(8);
        var (programmes, tower) = LoadWithTower("m12b Filter", "m12b Dock", plan);
        var (first, second) = (programmes.IncludedTasks[0], programmes.IncludedTasks[1]);
        var linker = tower.ModelLinker.VisibilityMaskSet;
        Link(first, tower, 0, 1);
        Assert.Null(ProgramRun.Popup("Element Conflict Notice"));
        // The second phase's links share the first's slab: the user is told.
        Link(second, tower, 1, 2);
        Assert.True(HeadlessPlayer.RunUntil(() => ProgramRun.Popup("Element Conflict Notice") != null, 1000, 10));
        ProgramRun.Click(ProgramRun.Popup("Element Conflict Notice"), "Okay");
        // The slab picked in the scene shows its conflict in the selection inspector.
        Injector.Resolve<ISelection>().SetContents(tower);
        Injector.Resolve<ISubSelection>().GetOrCreate(tower).SelectedIds.ApplySelection(SelectionType.Set, new[] { 1 });
        var inspector = InspectorTests.SelectionInspector();
        Assert.True(HeadlessPlayer.RunUntil(() => inspector.HasPanel("Conflicts"), 1000, 10));
        Injector.Resolve<ISelection>().Clear();

        // In 4D mode, on the first day only the first phase's parts show; near the end, the second's and what the first built.
        Toggle<SceneViewStateToggle4D>(true);
        var timeline = Injector.Resolve<IProjectTimeline>();
        timeline.CurrentDateTime.Value = first.StartDateTime.Value.AddHours(1);
        Assert.True(HeadlessPlayer.RunUntil(() => linker.GetOnInstances().SequenceEqual(new[] { 0, 1 }), 1000, 10));
        timeline.CurrentDateTime.Value = second.FinishDateTime.Value.AddHours(-1);
        Assert.True(HeadlessPlayer.RunUntil(() => linker.GetOnInstances().SequenceEqual(new[] { 0, 1, 2 }), 1000, 10));
        // All mode shows the whole tower.
        Toggle<SceneViewStateToggleAll>(true);
        Assert.False(Injector.Resolve<ISceneViewState>().FourDeeModeActive.Value);
        Assert.Equal(tower.ModelLinker.InstanceCount, linker.GetOnInstances().Count);

        // The scene filter of linked elements in conflict shows the shared slab alone.
        var settings = Injector.Resolve<ISceneFilterSettings>();
        settings.UnlinkedElements.Value = false;
        settings.ElementConflictState.Value = ElementConflictState.Conflicting;
        Toggle<SceneViewStateToggleSceneFilter>(true);
        Assert.Equal(new[] { 1 }, linker.GetOnInstances());
        settings.ElementConflictState.Value = ElementConflictState.NotConflicting;
        Assert.Equal(new[] { 0, 2 }, linker.GetOnInstances());
        // The modes and settings are kept in the preferences: back to their first state.
        settings.UnlinkedElements.Value = true;
        settings.ElementConflictState.Value = ElementConflictState.Any;
        Toggle<SceneViewStateToggleAll>(true);
    }

    /// <summary>In 4D mode a part of the proposed model shows while its task is under way, at its finish too, and goes
    /// once the time moves on from that finish.</summary>
    [Fact]
    public void InFourDModeAProposedPartGoesWhenTheTimeMovesOnFromItsTasksFinish()
    {
        var (programmes, tower) = LoadWithTower("m74g Proposed", "m74g Pier", Plan());
        var first = programmes.IncludedTasks[0];
        Injector.Resolve<IProgrammeDataController>().TaskAssignManualBimLinks(first.UniqueId,
            new TaskManualBimLinks(tower.name, TaskIfcBehaviourType.ProposedModelDisplay, tower.ModelLinker.GetSaveInstanceIds(new[] { 0 })));
        var linker = tower.ModelLinker.VisibilityMaskSet;
        Toggle<SceneViewStateToggle4D>(true);
        var timeline = Injector.Resolve<IProjectTimeline>();
        timeline.CurrentDateTime.Value = first.StartDateTime.Value.AddHours(1);
        Assert.True(HeadlessPlayer.RunUntil(() => linker.GetOnInstances().Contains(0), 1000, 10));
        timeline.CurrentDateTime.Value = first.FinishDateTime.Value;
        HeadlessPlayer.Frames(5);
        Assert.Contains(0, linker.GetOnInstances());
        timeline.CurrentDateTime.Value = first.FinishDateTime.Value.AddHours(1);
        Assert.True(HeadlessPlayer.RunUntil(() => !linker.GetOnInstances().Contains(0), 1000, 10));
        Toggle<SceneViewStateToggleAll>(true);
    }

    [Fact]
    public void InBimSelectionModeTheGanttKeepsTheTasksLinkedToThePartsPickedInTheScene()
    {
        var (programmes, tower) = LoadWithTower("m12b Picks", "m12b Pier", Plan());
        var (first, second) = (programmes.IncludedTasks[0], programmes.IncludedTasks[1]);
        Link(first, tower, 0);
        Link(second, tower, 1, 2);
        Assert.True(HeadlessPlayer.RunUntil(() => first.HasManualBimLinks && second.HasManualBimLinks, 1000, 10));
        Object.FindObjectOfType<TaskTimelineModeView>().LayoutModeToggle.isOn = false;
        Object.FindObjectOfType<VALVIDEX.Programme.UI.TimelineFilterModeView>().Dropdown.value = 2;
        var rows = Object.FindObjectOfType<TaskTimelineLabelsView>().TaskTimelineRows;
        Assert.True(HeadlessPlayer.RunUntil(() => rows.AllRows.Count == 2, 1000, 10));

        // The user picks the slab in the scene: the Gantt keeps the second phase, whose links hold it.
        Injector.Resolve<ISelection>().SetContents(tower);
        Injector.Resolve<ISubSelection>().GetOrCreate(tower).SelectedIds.ApplySelection(SelectionType.Set, new[] { 2 });
        Assert.True(HeadlessPlayer.RunUntil(() => rows.AllRows.Select(r => r.Label.LabelName).SequenceEqual(new[] { second.Name }), 1000, 10));
    }

    [Fact]
    public void TheSelectButtonsOfTheIfcManualAndSearchSetLinksSelectTheLinkedPartsOfTheModel()
    {
        // The schedule file links the first phase to the tower's wall by its IFC id.
        var plan = new Programme("Plan", null, ProgrammeFixtures.Monday, ProgrammeFixtures.Monday.AddDays(20), ProgrammeFixtures.Calendar(), 3) { Created = false };
        plan.SetProgrammeDatabaseData(new List<ProgrammeDatabase.TaskIfcModelProductLinks> { new() { TaskId = plan.Tasks[0].UniqueId, ModelName = "Tower.trb",
            BehaviourType = TaskIfcBehaviourType.ContractModelDisplay, IfcProducts = new[] { App.Tests.TrimBimTestModel.WallGuid.ToString() } } }, null, null, null, null, null);
        var (programmes, tower) = LoadWithTower("m12b Links", "m12b Quay", plan);
        var (first, second, third) = (programmes.IncludedTasks[0], programmes.IncludedTasks[1], programmes.IncludedTasks[2]);
        Link(second, tower, 1, 2);
        Injector.Resolve<IProgrammeDataController>().TaskAssignSearchSetBimLinks(third.UniqueId,
            new TaskSearchSetBimLinks(tower.name, TaskIfcBehaviourType.ContractModelDisplay, tower.ModelLinker.GetSaveInstanceIds(new[] { 3 }), new PropertySearchSet()));
        Assert.True(HeadlessPlayer.RunUntil(() => second.HasManualBimLinks && third.HasSearchSetBimLinks, 1000, 10));
        var view = Object.FindObjectOfType<BimLinksView>();
        var active = Injector.Resolve<IActiveTask>();
        var subSelection = Injector.Resolve<ISubSelection>();
        int[] Selected() => subSelection.TryGet(tower, out var selected) ? selected.SelectedIds.OrderBy(i => i).ToArray() : null;

        active.Value = first;
        Assert.True(view.IFCLinksEditor.CanSelect);
        Assert.False(view.ManualLinksEditor.CanSelect);
        view.IFCLinksEditor.SelectButton.onClick.Invoke();
        Assert.Equal(new object[] { tower }, Injector.Resolve<ISelection>().Cast<object>());
        Assert.Equal(new[] { 0 }, Selected());

        active.Value = second;
        Assert.False(view.IFCLinksEditor.CanSelect);
        Assert.True(view.ManualLinksEditor.CanSelect);
        view.ManualLinksEditor.SelectButton.onClick.Invoke();
        Assert.Equal(new[] { 1, 2 }, Selected());

        // With nothing selected, the search set's Select picks the parts it matched.
        Injector.Resolve<ISelection>().Clear();
        active.Value = third;
        Assert.False(view.ManualLinksEditor.CanSelect);
        Assert.True(view.SearchSetLinksEditor.CanSelect);
        view.SearchSetLinksEditor.SelectButton.onClick.Invoke();
        Assert.Equal(new[] { 3 }, Selected());
    }

    /// <summary>Opens a new project of the user's and creates a programme of three tasks in it through its popup.</summary>
    static (int, string, ProgrammeController) CreateProgramme(string tenant, string project)
    {
        var tenantId = ProgramRun.CreateTenant(Email, tenant);
        var projectGuid = ProgramRun.CreateProject(Email, tenantId, project);
        ProgramRun.OpenProject(Email, tenantId, project);
        var programmes = ProgramRun.CreateProgramme(3);
        return (tenantId, projectGuid, programmes);
    }

    static TaskTimelineLabelView GanttLabel(string name) => Object.FindObjectsOfType<TaskTimelineLabelView>()
        .FirstOrDefault(r => r.gameObject.activeInHierarchy && r.CurrentRow >= 0 && r.Label.text == name);

    [Fact]
    public void TheGanttLabelsRenameAndRemoveCreatedTasksTheSearchKeepsTheMatchingOnesAndTheFocusButtonScrollsToTheActiveTask()
    {
        var (tenantId, projectGuid, programmes) = CreateProgramme("m12b Gantt", "m12b Slip");
        var (first, second, third) = (programmes.IncludedTasks[0], programmes.IncludedTasks[1], programmes.IncludedTasks[2]);
        var mode = Object.FindObjectOfType<TaskTimelineModeView>();
        mode.LayoutModeToggle.isOn = false;
        mode.EditTasksToggle.isOn = true;

        // In edit mode the user renames the first task from its label and removes the second through its dialog.
        TaskTimelineLabelView label = null;
        Assert.True(HeadlessPlayer.RunUntil(() => (label = GanttLabel(first.Name)) != null && label.RenameButton.gameObject.activeSelf, 1000, 10));
        label.RenameButton.onClick.Invoke();
        label.Label.text = "m12b Piling";
        label.Label.onEndEdit.Invoke("m12b Piling");
        Assert.True(HeadlessPlayer.RunUntil(() => first.Name == "m12b Piling", 1000, 10));
        var title = $"Delete {second.Name}?";
        GanttLabel(second.Name).DeleteButton.onClick.Invoke();
        Assert.True(HeadlessPlayer.RunUntil(() => ProgramRun.Popup(title) != null, 1000, 10));
        ProgramRun.Click(ProgramRun.Popup(title), "Delete");
        Assert.True(HeadlessPlayer.RunUntil(() => programmes.IncludedTasks.Count == 2, 1000, 10));
        Assert.Equal(new[] { "new", "rename", "remove" }, ProgramRun.Events(Email, tenantId, projectGuid)
            .Select(e => (string)e["Key"]).Where(k => k.Contains("/programme/")).Select(k => k.Split('/').Last()));

        // The filter's search keeps the matching task's row.
        var rows = Object.FindObjectOfType<TaskTimelineLabelsView>().TaskTimelineRows;
        var search = Object.FindObjectOfType<TaskFilterSettingsView>().TaskSearchInput;
        search.text = "Piling";
        Assert.True(HeadlessPlayer.RunUntil(() => rows.AllRows.Select(r => r.Label.LabelName).SequenceEqual(new[] { "m12b Piling" }), 1000, 10));
        search.text = "";
        Assert.True(HeadlessPlayer.RunUntil(() => rows.AllRows.Count == 2, 1000, 10));

        // With the Gantt zoomed to the project's first quarter, the focus button brings the active last task into view.
        var span = Object.FindObjectOfType<TaskCreationTrack>(true).TimeSpanView;
        Object.FindObjectOfType<HorizontalMinMaxScrollbar>().SetTargetBounds(new Range<double>(0, 0.25), false);
        Assert.True(span.FinishDateTime < third.StartDateTime.Value);
        Injector.Resolve<IActiveTask>().Value = third;
        HeadlessPlayer.Frames(2);
        Object.FindObjectOfType<VALVIDEX.Programme.UI.TimelineFocusActiveTaskButton>().GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
        Assert.True(HeadlessPlayer.RunUntil(() => span.StartDateTime < third.StartDateTime.Value && third.StartDateTime.Value < span.FinishDateTime, 1000, 10));
    }

    [Fact]
    public void ADoubleClickOnTheScrollbarsStartHandlePicksTheGanttsFirstDayInTheCalendar()
    {
        CreateProgramme("m12b Range", "m12b Lock");
        var span = Object.FindObjectOfType<TaskCreationTrack>(true).TimeSpanView;
        var (start, finish) = (span.StartDateTime, span.FinishDateTime);
        var handle = (UnityEngine.EventSystems.IPointerClickHandler)Object.FindObjectOfType<HorizontalMinMaxScrollbar>().MinHandle;
        handle.OnPointerClick(new(UnityEngine.EventSystems.EventSystem.current) { clickCount = 2, button = UnityEngine.EventSystems.PointerEventData.InputButton.Left });
        Lorsania.CalendarView calendar = null;
        Assert.True(HeadlessPlayer.RunUntil(() => (calendar = Object.FindObjectOfType<Lorsania.CalendarView>()) != null, 1000, 10));

        // The user clicks the project's fourth day in the month shown and accepts: the Gantt starts on that day.
        var day = start.Date.AddDays(3);
        calendar.GetComponentsInChildren<Lorsania.CalendarViewItem>().First(i => i.Date == day && i.Button.gameObject.activeSelf).Button.Button.onClick.Invoke();
        calendar.AcceptButton.onClick.Invoke();
        Assert.Equal(day, span.StartDateTime);
        Assert.Equal(finish, span.FinishDateTime);
    }

    [Fact]
    public void ASearchSetBuiltInItsEditorOnTheSelectedModelIsSavedAsTheActiveTasksLinks()
    {
        var plan = Plan();
        var (programmes, tower) = LoadWithTower("m12b Search", "m12b Wharf", plan);
        var task = programmes.IncludedTasks[1];
        Injector.Resolve<IActiveTask>().Value = task;
        var editor = OpenSearchSetEditor(tower);

        // The user adds a clause of all those that must match: the slab's length is 300.
        editor.TopFilterGroup.AddItemButton.onClick.Invoke();
        var clause = editor.TopFilterGroup.ContentRect.GetComponentInChildren<SearchSetEditorItem>();
        clause.PropertiesDropdown.DropdownChanged(clause.PropertiesDropdown.AllValues.ToList().FindIndex(v => v.StartsWith("Pset_Slab.Length")));
        clause.ValuesDropdown.DropdownChanged(clause.ValuesDropdown.AllValues.ToList().FindIndex(v => v.StartsWith("300")));
        editor.SaveButton.onClick.Invoke();
        Assert.True(HeadlessPlayer.RunUntil(() => ProgramRun.Popup("Are you sure you want to apply search set?") != null, 1000, 10));
        ProgramRun.Click(ProgramRun.Popup("Are you sure you want to apply search set?"), "Apply");
        Assert.True(HeadlessPlayer.RunUntil(() => task.HasSearchSetBimLinks, 1000, 10));
        Assert.Equal(new[] { 1, 4 }, task.SearchSetBimLinks.GetLinkedInstances(tower).OrderBy(i => i));
    }

    [Fact]
    public void AClausesPropertyChangedAfterItsValueWasChosenLeavesItWithoutAValue()
    {
        var (programmes, tower) = LoadWithTower("m12b Clause", "m12b Slipway", Plan());
        Injector.Resolve<IActiveTask>().Value = programmes.IncludedTasks[1];
        var editor = OpenSearchSetEditor(tower);

        editor.TopFilterGroup.AddItemButton.onClick.Invoke();
        var clause = editor.TopFilterGroup.ContentRect.GetComponentInChildren<SearchSetEditorItem>();
        var properties = clause.PropertiesDropdown.AllValues.ToList();
        clause.PropertiesDropdown.DropdownChanged(properties.FindIndex(v => v.StartsWith("Pset_Slab.Length")));
        clause.ValuesDropdown.DropdownChanged(clause.ValuesDropdown.AllValues.ToList().FindIndex(v => v.StartsWith("300")));
        var length = clause.ValueValue;
        Assert.StartsWith("300", length);
        Assert.True(editor.Controller.BuiltSearchSet.Valid());

        // Another property, whose values do not hold the length's: the clause keeps no value.
        clause.PropertiesDropdown.DropdownChanged(properties.FindIndex(v => !v.StartsWith("Pset_Slab.Length")));
        Assert.Null(editor.Controller.BuiltSearchSet.allOfThese.Single().PropertyValue);
        Assert.False(editor.Controller.BuiltSearchSet.Valid());
        Assert.DoesNotContain(length, clause.ValuesDropdown.AllValues);
        Assert.Null(clause.ValueValue);
    }

    /// <summary>In a Primavera programme's WBS tree, a search that keeps only a task inside a node leaves no row of
    /// the nodes it hides, and the focus button on a task two nodes deep opens both nodes above it.</summary>
    [Fact]
    public void TheSearchForANestedTaskLeavesNoRowsOfHiddenNodesAndTheFocusOnATaskTwoNodesDeepOpensBoth()
    {
        var tenantId = ProgramRun.CreateTenant(Email, "m74 Tree");
        ProgramRun.CreateProject(Email, tenantId, "m74 Wharf");
        ProgramRun.OpenProject(Email, tenantId, "m74 Wharf");
        var programmes = (ProgrammeController)Injector.Resolve<IProgrammeController>();
        // Drive piles lies in the Sheet node inside the Piling node, Cut piles in Piling, Pour deck in the Deck node.
        var xer = ProgrammeFixtures.XerCalendar.Concat(new[] { "%T\tPROJWBS", "%F\twbs_id\tproj_node_flag\twbs_name\tparent_wbs_id", "%R\t10\tY\tWharf\t",
            "%R\t11\tN\tPiling\t10", "%R\t13\tN\tSheet\t11", "%R\t12\tN\tDeck\t10", "%T\tTASK", "%F\ttask_id\twbs_id\tclndr_id\ttask_name\ttarget_start_date\ttarget_end_date",
            "%R\t1\t13\t1\tDrive piles\t2026-03-02 08:00\t2026-03-06 16:00", "%R\t2\t11\t1\tCut piles\t2026-03-09 08:00\t2026-03-10 16:00",
            "%R\t3\t12\t1\tPour deck\t2026-03-11 08:00\t2026-03-13 16:00" });
        ProgramRun.Command($"answer \"{ProgrammeFixtures.ScheduleFile("Wharf.xer", string.Join("\r\n", xer))}\"");
        Object.FindObjectOfType<ProgrammeMenuView>().LoadProgrammeButton.onClick.Invoke();
        Assert.True(HeadlessPlayer.RunUntil(() => programmes.IncludedTasks.Count == 6, 1000, 10));
        Object.FindObjectOfType<TaskTimelineModeView>().LayoutModeToggle.isOn = false;
        var rows = Object.FindObjectOfType<TaskTimelineLabelsView>().TaskTimelineRows;
        string[] Names() => rows.AllRows.Select(r => r.Label.LabelName).ToArray();
        Assert.True(HeadlessPlayer.RunUntil(() => Names().SequenceEqual(new[] { "Piling", "Deck" }), 1000, 10));

        // The search keeps Pour deck alone, without its node: the Gantt keeps no row of Piling or Deck.
        var search = Object.FindObjectOfType<TaskFilterSettingsView>().TaskSearchInput;
        search.text = "Pour";
        Assert.True(HeadlessPlayer.RunUntil(() => Names().Length == 0, 1000, 10), string.Join(", ", Names()));
        search.text = "";
        Assert.True(HeadlessPlayer.RunUntil(() => Names().SequenceEqual(new[] { "Piling", "Deck" }), 1000, 10));

        // With Drive piles the active task, the focus button opens Piling and then Sheet: its row shows under both.
        Injector.Resolve<IActiveTask>().Value = programmes.IncludedTasks.Single(t => t.Name == "Drive piles");
        HeadlessPlayer.Frames(2);
        Object.FindObjectOfType<VALVIDEX.Programme.UI.TimelineFocusActiveTaskButton>().GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
        Assert.True(HeadlessPlayer.RunUntil(() => Names().SequenceEqual(new[] { "Piling", "Sheet", "Drive piles", "Cut piles", "Deck" }), 1000, 10),
            string.Join(", ", Names()));
    }
}
