/*
 * Each test creates a tenant and project, opens the project through ProgramRun with a programme
 * (and, for the link tests, the tower model) placed first, then drives scene components and
 * services resolved from Injector and asserts on what they show or send. Load and LoadWithTower
 * are the shared entry: they poll HeadlessPlayer.RunUntil until the controller's included tasks,
 * and the tower, are ready, so tasks must not be read before they return. Tasks are found by
 * UniqueId and panels by GameObject name, and setting the IActiveTask value is what fills the task
 * panels. xUnit disposes each instance after its test, closing the run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProgrammeDatabase;
using TELSANIA.Constants;
using UnityEngine;
using VALVIDEX.Controller;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// In the project scene as the start builds it: the task and stream timelines kept in step and the
/// task histogram, the active task's budget and PDS panels, the PDS filter popup, the task's manual BIM links, the 4D
/// scene mode and the warning that time moves while it is off.
/// </summary>
public class TimelineJobsTests : IDisposable
{
    /// <summary>
    /// All tests share this email; each one creates its own tenant and project names under it.
    /// </summary>
    const string Email = "k12b.timeline@example.com";

    /// <summary>
    /// xUnit builds a new instance per test and disposes it afterwards, so the run is closed after
    /// every test, whether it passed or failed.
    /// </summary>
    public void Dispose() => ProgramRun.Close();

    /// <summary>Two phases from Monday, as the conversion service made them of a schedule file.</summary>
    static Programme Plan() => new Programme("Plan", null, ProgrammeFixtures.Monday, ProgrammeFixtures.Monday.AddDays(20), ProgrammeFixtures.Calendar(), 2) { Created = false };

    /// <summary>Opens the project, into which another user's program loaded the programme; the loaded programme's controller.</summary>
    static ProgrammeController Load(int tenantId, string projectGuid, string project, Programme programme)
    {
        // The programme is placed before OpenProject, so it is already in the project when the
        // scene opens.
        ProgramRun.PlaceProgramme(Email, tenantId, projectGuid, programme);
        ProgramRun.OpenProject(Email, tenantId, project);
        // Cast to the concrete controller; a different registered implementation would throw
        // InvalidCastException here.
        var programmes = (ProgrammeController)Injector.Resolve<IProgrammeController>();
        // Loading is asynchronous, so this waits until the included task count matches the
        // programme's; the assertion fails if it never does.
        Assert.True(HeadlessPlayer.RunUntil(() => programmes.IncludedTasks.Count == programme.Tasks.Count, 1000, 10));
        return programmes;
    }

    /// <summary>
    /// Single throws unless exactly one included task has the UniqueId, so a task left out of the
    /// load fails the test here.
    /// </summary>
    static ProgrammeTask Task(ProgrammeController programmes, int uniqueId) => programmes.IncludedTasks.Single(t => t.UniqueId == uniqueId);

    /// <summary>
    /// FindObjectsOfType returns only active objects, and Single demands exactly one with the
    /// GameObject name.
    /// </summary>
    static T Panel<T>(string name) where T : Component => Object.FindObjectsOfType<T>().Single(p => p.name == name);

    /// <summary>The values a row of a task panel shows.</summary>
    static string[] Values(TBNodeItem row) => row.GetComponentsInChildren<TBInputLabel>(true).Where(l => l.name.StartsWith("TaskInfoValue")).Select(l => l.text).ToArray();

    /// <summary>
    /// The cost centre is attached only to the second task, so making the first task active must
    /// leave the panel empty.
    /// </summary>
    [Fact]
    public void TheBudgetPanelListsTheActiveTasksCostsFromTheProgrammeDatabase()
    {
        var tenantId = ProgramRun.CreateTenant(Email, "k12b Budget");
        var projectGuid = ProgramRun.CreateProject(Email, tenantId, "k12b Quay");
        var plan = Plan();
        var costed = plan.Tasks[1].UniqueId;
        // The fourth list passed to SetProgrammeDatabaseData holds cost centres, keyed to a task
        // by taskId.
        plan.SetProgrammeDatabaseData(null, null, null, new List<CostCentre> { new() { costCentreName = "Crane hire", taskId = costed, rate = 12.5f, rateUnit = "hour", allocValue = 400 } }, null, null);
        var programmes = Load(tenantId, projectGuid, "k12b Quay", plan);
        var budget = Panel<DynamicInfoView>("BudgetView");

        // No wait follows, so the panel must rebuild within this assignment.
        Injector.Resolve<IActiveTask>().Value = Task(programmes, costed);
        // One row: the name, the label "Cost Centre", the rate 12.5 as currency with " per hour"
        // from rateUnit, and allocValue 400 as currency.
        Assert.Equal(new[] { "Crane hire", "Cost Centre", $"{12.5.ToCurrencyString()} per hour", 400.0.ToCurrencyString() }, Values(budget.Items.Single()));
        Injector.Resolve<IActiveTask>().Value = Task(programmes, plan.Tasks[0].UniqueId);
        Assert.Empty(budget.Items);
    }

    [Fact]
    public void ThePdsPanelShowsTheActiveTasksFieldsAndTheFilterPopupAppliesAFilterThatKeepsTheMatchingTasks()
    {
        var tenantId = ProgramRun.CreateTenant(Email, "k12b Structure");
        var projectGuid = ProgramRun.CreateProject(Email, tenantId, "k12b Wharf");
        var plan = Plan();
        int north = plan.Tasks[0].UniqueId, south = plan.Tasks[1].UniqueId;
        // Both tasks share Trade = Steel and differ only in Zone, so a Zone = South filter can
        // keep just the south task.
        plan.SetProgrammeDatabaseData(null, null, new List<TaskPdsField>
        {
            new() { TaskId = north, Name = "Zone", Value = "North" }, new() { TaskId = north, Name = "Trade", Value = "Steel" },
            new() { TaskId = south, Name = "Zone", Value = "South" }, new() { TaskId = south, Name = "Trade", Value = "Steel" },
        }, null, null, null);
        var programmes = Load(tenantId, projectGuid, "k12b Wharf", plan);

        Injector.Resolve<IActiveTask>().Value = Task(programmes, south);
        // Each row's values are joined by a space, name then value, in the order the fields were
        // given for the task.
        Assert.Equal(new[] { "Zone South", "Trade Steel" }, Panel<DynamicInfoView>("PdsView").Items.Select(r => string.Join(" ", Values(r))));

        // The task filter's PDS toggle opens the popup on the filter, with one blank row; the user picks Zone = South.
        PdsFilterSetList applied = null;
        // The callback stores the applied set, so it stays null unless Apply is pressed.
        Injector.Resolve<IProjectDataStructureFilterController>().EditFilter(null, set => applied = set, null);
        PDSFilterView popup = null;
        Assert.True(HeadlessPlayer.RunUntil(() => (popup = Object.FindObjectOfType<PDSFilterView>()) != null, 1000, 10));
        // The popup must hold exactly one filter set with exactly one item row; the cast requires
        // that set to be a PDSFilterViewSet.
        var row = ((PDSFilterViewSet)popup.FilterSets.Single()).ContentRoot.GetComponentsInChildren<PDSFilterViewSetItem>().Single();
        // A click on a dropdown's field lists its values in rows; a click on a row picks it.
        foreach (var (dropdown, value) in new[] { (row.NameDropdown, "Zone"), (row.ValueDropDown, "South") })
        {
            UnityEngine.EventSystems.EventSystem.Ensure().Click(dropdown.Input.gameObject);
            // Exactly one listed item's text must equal the value; the list exists only after the
            // click on the field.
            var item = dropdown.GetComponentsInChildren<SearchableDropdownItem>().Single(i => i.GetComponentInChildren<TMPro.TMP_Text>().text == value);
            UnityEngine.EventSystems.EventSystem.Ensure().Click(item.GetComponentInChildren<UnityEngine.UI.Toggle>().gameObject);
        }
        popup.ApplyButton.onClick.Invoke();
        // Unity's overloaded == reports a destroyed object as null, so this waits for the popup to
        // close.
        Assert.True(HeadlessPlayer.RunUntil(() => popup == null, 1000, 10));
        // The applied set's Filter is used as the predicate; a null set here would mean the
        // callback never ran.
        Assert.Equal(new[] { south }, programmes.IncludedTasks.Where(applied.Filter).Select(t => t.UniqueId));
    }

    /// <summary>Opens the project with the tower placed and the programme loaded; returns once every model has loaded.</summary>
    static (ProgrammeController, IProjectObject) LoadWithTower(int tenantId, string projectGuid, string project, Programme programme)
    {
        // The model is placed before the project opens, so the tower loads with the scene.
        var towerGuid = ProgramRun.PlaceModel(Email, tenantId, projectGuid, "Tower.trb");
        var programmes = Load(tenantId, projectGuid, project, programme);
        IProjectObject tower = null;
        // The tower needs its ModelLinker and every project object must be loaded before parts can
        // be picked and linked.
        Assert.True(HeadlessPlayer.RunUntil(() => Injector.Resolve<IProjectObjectManager>().TryGetProjectObject(towerGuid, out tower) && tower.ModelLinker != null
            && Injector.Resolve<IProjectObjectController>().AllProjectObjectsLoaded.Value, 1000, 10));
        return (programmes, tower);
    }

    [Fact]
    public void TwoPartsPickedInTheSceneAreSavedAsTheActiveTasksManualLinksAndDeleted()
    {
        var tenantId = ProgramRun.CreateTenant(Email, "k12b Links");
        var projectGuid = ProgramRun.CreateProject(Email, tenantId, "k12b Pier");
        var plan = Plan();
        var (programmes, tower) = LoadWithTower(tenantId, projectGuid, "k12b Pier", plan);
        // The second task is used; it has no manual links yet.
        var task = Task(programmes, plan.Tasks[1].UniqueId);
        var editor = Panel<BimLinksView>("BimLinksView").ManualLinksEditor;
        Injector.Resolve<IActiveTask>().Value = task;
        Assert.True(editor.CanAdd);

        // The user picks two of the tower's parts in the scene, adds them and saves.
        Injector.Resolve<ISelection>().SetContents(tower);
        // Sub-ids 0 and 1 are two of the tower's parts, which is why two linked instances are
        // expected once saved.
        Injector.Resolve<ISubSelection>().GetOrCreate(tower).SelectedIds.ApplySelection(SelectionType.Set, new[] { 0, 1 });
        editor.AddButton.onClick.Invoke();
        // Accept is enabled only after Add has processed the selection, so this waits for it.
        Assert.True(HeadlessPlayer.RunUntil(() => editor.CanAccept, 1000, 10));
        editor.AcceptButton.onClick.Invoke();
        Assert.True(HeadlessPlayer.RunUntil(() => ProgramRun.Popup("Save BIM Links?") != null, 1000, 10));
        ProgramRun.Click(ProgramRun.Popup("Save BIM Links?"), "Save");
        // The null-conditional lets the wait run while the task has no links yet.
        Assert.True(HeadlessPlayer.RunUntil(() => task.ManualBimLinks?.LinkedInstances.Count == 2, 1000, 10));
        // The last recorded event for the project must be the save request, its Key ending in
        // /assignmanualbimlinks.
        Assert.EndsWith("/assignmanualbimlinks", (string)ProgramRun.Events(Email, tenantId, projectGuid).Last()["Key"]);

        editor.AddButton.onClick.Invoke();
        // Add reopens the editor on the saved links so Delete can remove them.
        editor.DeleteButton.onClick.Invoke();
        Assert.True(HeadlessPlayer.RunUntil(() => ProgramRun.Popup("Delete BIM Links?") != null, 1000, 10));
        ProgramRun.Click(ProgramRun.Popup("Delete BIM Links?"), "Delete");
        // After confirming, the task's links are cleared to null, not to an empty set.
        Assert.True(HeadlessPlayer.RunUntil(() => task.ManualBimLinks == null, 1000, 10));
    }

    /// <summary>After Add the behaviour dropdown shows the new link's own LinkOnly; Construction picked there
    /// is what Save sends, and with it the task inspector's Visualisation Edit starts edit mode.</summary>
    [Fact]
    public void ANewManualLinksDropdownShowsItsBehaviourAndTheOnePickedThereIsSavedSoVisualisationEditStarts()
    {
        var tenantId = ProgramRun.CreateTenant(Email, "h50f Links");
        var projectGuid = ProgramRun.CreateProject(Email, tenantId, "h50f Jetty");
        var plan = Plan();
        var (programmes, tower) = LoadWithTower(tenantId, projectGuid, "h50f Jetty", plan);
        Injector.Resolve<IActiveTask>().Value = Task(programmes, plan.Tasks[0].UniqueId);
        Injector.Resolve<ISelection>().SetContents(tower);
        Injector.Resolve<ISubSelection>().GetOrCreate(tower).SelectedIds.ApplySelection(SelectionType.Set, new[] { 0 });
        // Commands address controls by a path of GameObject names.
        ProgramRun.Command($"click ManualLinksEditor/AddButton");
        // A fresh link's dropdown caption reads LinkOnly before anything is picked.
        Assert.Equal("LinkOnly", Panel<BimLinksView>("BimLinksView").ManualLinksEditor.BehaviorTypeDropdown.DropdownField.captionText.text);

        // Dropdown option 0 is the one picked; the wait below expects it saved as BehaviourType 1.
        ProgramRun.Command($"choose ManualLinksEditor/BehaviorTypeDropdown 0");
        ProgramRun.Command($"click ManualLinksEditor/AcceptButton");
        Assert.True(HeadlessPlayer.RunUntil(() => ProgramRun.Popup("Save BIM Links?") != null, 1000, 10));
        ProgramRun.Click(ProgramRun.Popup("Save BIM Links?"), "Save");
        // Waits for any event whose DataJson carries "BehaviourType":1.
        Assert.True(HeadlessPlayer.RunUntil(() => ProgramRun.Events(Email, tenantId, projectGuid).Any(e => ((string)e["DataJson"]).Contains("\"BehaviourType\":1")), 1000, 10));
        // Item2 of the helper's result is the Visualisation Edit control; edit mode starts only
        // because the saved behaviour is not LinkOnly.
        ProgrammeGapsTests.TaskInspectorEdit().Item2.Click();
        Assert.True(Injector.Resolve<IBimCvsPrefs>().IsEditing.Value);
    }

    [Fact]
    public void SyncedTimelinesShareTheUnionOfTheirRangesAndOneTimeTillTheSyncIsOffAndTheHistogramHasABarPerDay()
    {
        var tenantId = ProgramRun.CreateTenant(Email, "k12b Sync");
        var projectGuid = ProgramRun.CreateProject(Email, tenantId, "k12b Lock");
        Load(tenantId, projectGuid, "k12b Lock", Plan());
        var project = Injector.Resolve<IProjectTimeline>();
        var stream = Injector.Resolve<IStreamTimeline>();
        // The project range is ready once it starts on the programme's first Monday.
        Assert.True(HeadlessPlayer.RunUntil(() => project.ProjectDateRange.Value.StartDateTime == ProgrammeFixtures.Monday, 1000, 10));
        DateTimePeriod projectRange = project.ProjectDateRange.Value, streamRange = stream.StreamDateRange.Value;
        var bars = Injector.Resolve<IHistogram>().NormalisedList;
        // One bar per calendar day, both ends included: a range from a Monday to 20 days later
        // gives 21 bars.
        Assert.Equal((projectRange.FinishDateTime.Date - projectRange.StartDateTime.Date).Days + 1, bars.Count);
        // Bars are normalised so the highest equals 1.
        Assert.Equal(1f, bars.Max());
        // The task timeline draws them in its histogram, a quad a day, and its tasks' bars (with their sprite's texture).
        static int Drawn(UnityEngine.UI.Graphic graphic)
        {
            var mesh = new UnityEngine.UI.VertexHelper();
            // Calls the protected OnPopulateMesh through reflection so the vertex count is known
            // without rendering.
            typeof(UnityEngine.UI.Graphic).GetMethod("OnPopulateMesh", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic, new[] { typeof(UnityEngine.UI.VertexHelper) }).Invoke(graphic, new object[] { mesh });
            return mesh.currentVertCount;
        }
        // Four vertices make one quad, so the histogram must draw exactly one quad per bar.
        Assert.Equal(bars.Count * 4, Drawn(Object.FindObjectOfType<TaskTimelineBarsView>().transform.parent.GetComponentInChildren<HistogramView>()));
        // The first bar view that has bars must produce vertices.
        Assert.True(Drawn(Object.FindObjectsOfType<TaskTimelineBarView>().First(b => b.MaskableGraphic.GetBars().Any()).MaskableGraphic) > 0);

        var sync = Object.FindObjectOfType<TimelineSyncToggle>().Toggle;
        // Setting isOn raises the toggle's change event at once, so the asserts need no wait.
        sync.isOn = true;
        // Synced, both timelines take the union of the ranges captured before.
        Assert.Equal(projectRange.Encapsulate(streamRange), project.ProjectDateRange.Value);
        Assert.Equal(projectRange.Encapsulate(streamRange), stream.StreamDateRange.Value);
        project.CurrentDateTime.Value = ProgrammeFixtures.Monday.AddDays(4);
        // The time set on the project timeline reaches the stream timeline straight away.
        Assert.Equal(ProgrammeFixtures.Monday.AddDays(4), stream.CurrentDateTime.Value);
        sync.isOn = false;
        // Turning the sync off restores each timeline's own range.
        Assert.Equal(projectRange, project.ProjectDateRange.Value);
        Assert.Equal(streamRange, stream.StreamDateRange.Value);
    }

    [Fact]
    public void AProgrammeRefreshedWhileTheTimelinesAreSyncedLeavesEachItsOwnRangeWhenTheSyncIsOff()
    {
        var tenantId = ProgramRun.CreateTenant(Email, "k12b Resync");
        ProgramRun.CreateProject(Email, tenantId, "k12b Mole");
        ProgramRun.OpenProject(Email, tenantId, "k12b Mole");
        var programmes = (ProgrammeController)Injector.Resolve<IProgrammeController>();
        var menu = Object.FindObjectOfType<ProgrammeMenuView>();
        // The path of a two-phase schedule file is supplied before the load button is pressed.
        ProgramRun.Command($"answer \"{ProgrammeFixtures.ScheduleFile("Mole.xer", ProgrammeFixtures.Xer("Mole", 2))}\"");
        menu.LoadProgrammeButton.onClick.Invoke();
        // Also waits for the refresh button, which must be shown before the refresh below.
        Assert.True(HeadlessPlayer.RunUntil(() => programmes.IncludedTasks.Count == 2 && menu.RefreshProgrammeButton.gameObject.activeSelf, 1000, 10));
        var stream = Injector.Resolve<IStreamTimeline>();
        var streamRange = stream.StreamDateRange.Value;
        var sync = Object.FindObjectOfType<TimelineSyncToggle>().Toggle;
        sync.isOn = true;
        // The union with the project range differs from the stream's own range.
        Assert.NotEqual(streamRange, stream.StreamDateRange.Value);

        // The user refreshes the programme from its file, now of three phases, then turns the sync off.
        ProgramRun.Command($"answer \"{ProgrammeFixtures.ScheduleFile("Mole.xer", ProgrammeFixtures.Xer("Mole", 3))}\"");
        menu.RefreshProgrammeButton.onClick.Invoke();
        Assert.True(HeadlessPlayer.RunUntil(() => programmes.IncludedTasks.Count == 3, 1000, 10));
        // Lets pending updates from the refresh run before the sync is turned off.
        HeadlessPlayer.Frames(5);
        sync.isOn = false;
        // The stream returns to the range it had before syncing, not to one worked out from the
        // refreshed programme.
        Assert.Equal(streamRange, stream.StreamDateRange.Value);
    }

    [Fact]
    public void MovingTheTimeOutside4DModeWarnsAndTurningOnTheControlFromTheWarningEnters4DMode()
    {
        var tenantId = ProgramRun.CreateTenant(Email, "k12b Modes");
        var projectGuid = ProgramRun.CreateProject(Email, tenantId, "k12b Berth");
        Load(tenantId, projectGuid, "k12b Berth", Plan());
        var state = Injector.Resolve<ISceneViewState>();
        var timeline = Injector.Resolve<IProjectTimeline>();
        // All mode is active, so 4D mode is off and the timeline controls are hidden.
        state.AllModeActive.Value = true;
        Assert.False(state.FourDeeModeActive.Value);
        Assert.False(timeline.ControlsVisibility.Value);
        HeadlessPlayer.Frames(2);
        // After two frames no warning has appeared: changing modes alone does not raise it.
        Assert.Null(ProgramRun.Popup("4D Bim Linked is Disabled"));

        timeline.CurrentDateTime.Value = ProgrammeFixtures.Monday.AddDays(3);
        // Moving the time while 4D is off raises the warning.
        Assert.True(HeadlessPlayer.RunUntil(() => ProgramRun.Popup("4D Bim Linked is Disabled") != null, 1000, 10));
        ProgramRun.Click(ProgramRun.Popup("4D Bim Linked is Disabled"), "Turn on control");
        // The warning's button switches to 4D mode, turns All mode off and turns the controls
        // toggle on.
        Assert.True(state.FourDeeModeActive.Value);
        Assert.False(state.AllModeActive.Value);
        Assert.True(timeline.ControlsVisibilityToggle.Value);
    }

    [Fact]
    public void TurningThe4DModeOffWithItsToggleHidesTheTimelineControls()
    {
        var tenantId = ProgramRun.CreateTenant(Email, "k12b Off");
        var projectGuid = ProgramRun.CreateProject(Email, tenantId, "k12b Jetty");
        Load(tenantId, projectGuid, "k12b Jetty", Plan());
        var toggle = Object.FindObjectOfType<SceneViewStateToggle4D>().GetComponent<UnityEngine.UI.Toggle>();
        var timeline = Injector.Resolve<IProjectTimeline>();
        // Turning the 4D toggle on shows the timeline controls.
        toggle.isOn = true;
        Assert.True(timeline.ControlsVisibility.Value);

        // Off again, no mode is active: the BIMs no longer follow the timeline.
        toggle.isOn = false;
        // With the toggle off, 4D mode is inactive and the controls are hidden again.
        Assert.False(Injector.Resolve<ISceneViewState>().FourDeeModeActive.Value);
        Assert.False(timeline.ControlsVisibility.Value);
    }
}
