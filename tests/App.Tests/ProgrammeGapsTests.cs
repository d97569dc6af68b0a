using System;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using VALVIDEX.Controller;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// What no other test drives, in the project scene as the start builds it: a task's bar dragged along the
/// Gantt in edit mode; the wheel over the Gantt zooming and panning its span; a task's manual BIM links replaced in the links editor and the replacement undone; a linked task's BIM link
/// visualisation style edited in the task inspector; a reset visualised task's parts regathered; the task filter's BIM link button.
/// </summary>
public class ProgrammeGapsTests : IDisposable
{
    const string Email = "h12aud.gaps@example.com";

    public void Dispose() => ProgramRun.Close();

    static string[] SentPaths(int tenantId, string projectGuid) => ProgramRun.Events(Email, tenantId, projectGuid)
        .Select(e => (string)e["Key"]).Where(k => k.Contains("/programme/")).Select(k => k.Split('/').Last()).ToArray();

    /// <summary>Opens a new project of the user's with a programme of three tasks created through its popup, the Gantt laid
    /// out a row per task.</summary>
    static (int, string, ProgrammeController) OpenWithProgramme(string tenant, string project)
    {
        var tenantId = ProgramRun.CreateTenant(Email, tenant);
        var projectGuid = ProgramRun.CreateProject(Email, tenantId, project);
        ProgramRun.OpenProject(Email, tenantId, project);
        var programmes = ProgramRun.CreateProgramme(3);
        Object.FindObjectOfType<TaskTimelineModeView>().LayoutModeToggle.isOn = false;
        Assert.True(HeadlessPlayer.RunUntil(() => Object.FindObjectOfType<TaskTimelineLabelsView>().TaskTimelineRows.AllRows.Count == 3, 1000, 10));
        return (tenantId, projectGuid, programmes);
    }

    /// <summary>A pointer at this fraction along the row.</summary>
    static PointerEventData Pointer(TaskTimelineBarView row, double fraction)
    {
        var rect = ((RectTransform)row.transform).GetWorldRect();
        return new(EventSystem.current) { button = PointerEventData.InputButton.Left, position = new Vector2(rect.x + rect.width * (float)fraction, rect.y + rect.height / 2) };
    }

    [Fact]
    public void ATasksBarDraggedAlongTheGanttInEditModeMovesItsDatesThroughItsDialog()
    {
        var (tenantId, projectGuid, programmes) = OpenWithProgramme("h12aud Edit", "h12aud Dock");
        var task = programmes.IncludedTasks[1];
        var (start, finish) = (task.StartDateTime.Value, task.FinishDateTime.Value);
        Object.FindObjectOfType<TaskTimelineModeView>().EditTasksToggle.isOn = true;
        TaskTimelineBarView row = null;
        Assert.True(HeadlessPlayer.RunUntil(() => (row = Object.FindObjectsOfType<TaskTimelineBarView>().FirstOrDefault(r => r.gameObject.activeInHierarchy && r.CurrentRow == 1)) != null, 1000, 10));

        // The user grabs the middle of the second task's bar and drags it right by a tenth of the span.
        var range = Object.FindObjectOfType<TaskTimelineLabelsView>().TaskTimelineRows.AllRows[1].Bars.Single().TaskRange;
        var middle = (range.min + range.max) / 2;
        row.OnPointerDown(Pointer(row, middle));
        row.OnDrag(Pointer(row, middle + 0.1));
        row.OnPointerUp(Pointer(row, middle + 0.1));
        Assert.True(HeadlessPlayer.RunUntil(() => ProgramRun.Popup("Edit Task Dates?") != null, 1000, 10));
        ProgramRun.Click(ProgramRun.Popup("Edit Task Dates?"), "Edit");
        Assert.True(HeadlessPlayer.RunUntil(() => task.StartDateTime > start && task.FinishDateTime > finish, 1000, 10), $"{task.StartDateTime} {task.FinishDateTime}");
        Assert.Equal(new[] { "new", "edit" }, SentPaths(tenantId, projectGuid));
    }

    /// <summary>Opens a new project with the tower placed and a programme of two tasks created, the first linked to the
    /// tower's first part with this behaviour, as the manual links editor saves them; returns once the model has loaded.</summary>
    static (int, string, IProjectObject, ProgrammeTask) OpenWithLinkedTask(string tenant, string project, TaskIfcBehaviourType behaviour)
    {
        var tenantId = ProgramRun.CreateTenant(Email, tenant);
        var projectGuid = ProgramRun.CreateProject(Email, tenantId, project);
        var towerGuid = ProgramRun.PlaceModel(Email, tenantId, projectGuid, "Tower.trb");
        ProgramRun.OpenProject(Email, tenantId, project);
        var programmes = ProgramRun.CreateProgramme(2);
        IProjectObject tower = null;
        Assert.True(HeadlessPlayer.RunUntil(() => Injector.Resolve<IProjectObjectManager>().TryGetProjectObject(towerGuid, out tower) && tower.ModelLinker != null
            && Injector.Resolve<IProjectObjectController>().AllProjectObjectsLoaded.Value, 1000, 10));
        var task = programmes.IncludedTasks[0];
        Injector.Resolve<IProgrammeDataController>().TaskAssignManualBimLinks(task.UniqueId,
            new TaskManualBimLinks(tower.name, behaviour, tower.ModelLinker.GetSaveInstanceIds(new[] { 0 })));
        Assert.True(HeadlessPlayer.RunUntil(() => task.HasManualBimLinks, 1000, 10));
        return (tenantId, projectGuid, tower, task);
    }

    [Fact]
    public void ATasksManualLinksAreReplacedByThePartsPickedInTheSceneAndTheUndoButtonBringsTheOldLinksBack()
    {
        var (tenantId, projectGuid, tower, task) = OpenWithLinkedTask("h12aud Links", "h12aud Pier", TaskIfcBehaviourType.ContractModelDisplay);
        var editor = Object.FindObjectsOfType<BimLinksView>().Single(p => p.name == "BimLinksView").ManualLinksEditor;
        Injector.Resolve<IActiveTask>().Value = task;

        // The user picks two other parts in the scene, adds them and saves over the old links, keeping their behaviour.
        Injector.Resolve<ISelection>().SetContents(tower);
        Injector.Resolve<ISubSelection>().GetOrCreate(tower).SelectedIds.ApplySelection(SelectionType.Set, new[] { 2, 3 });
        editor.AddButton.onClick.Invoke();
        Assert.True(HeadlessPlayer.RunUntil(() => editor.CanAccept, 1000, 10));
        editor.AcceptButton.onClick.Invoke();
        Assert.True(HeadlessPlayer.RunUntil(() => ProgramRun.Popup("Save BIM Links?") != null, 1000, 10));
        // The popup opens in front of the scene's windows, its Save taking a click at its point.
        ProgramRun.ClickAt(ProgramRun.Popup("Save BIM Links?"), "Save");
        Assert.True(HeadlessPlayer.RunUntil(() => task.ManualBimLinks.GetLinkedInstances(tower).OrderBy(i => i).SequenceEqual(new[] { 2, 3 }), 1000, 10));
        Assert.Equal(TaskIfcBehaviourType.ContractModelDisplay, task.ManualBimLinks.BehaviourType);

        Object.FindObjectOfType<UndoRedoButtons>().UndoButton.onClick.Invoke();
        Assert.True(HeadlessPlayer.RunUntil(() => task.ManualBimLinks.GetLinkedInstances(tower).SequenceEqual(new[] { 0 }), 1000, 10));
        Assert.Equal(3, ProgramRun.Events(Email, tenantId, projectGuid).Count(e => ((string)e["Key"]).EndsWith("/assignmanualbimlinks")));
    }

    [Fact]
    public void TheWheelOverTheGanttsBarsZoomsItsSpanWithControlHeldAndPansItWithShiftHeld()
    {
        OpenWithProgramme("h12aud Wheel", "h12aud Lock");
        var span = Object.FindObjectOfType<TaskCreationTrack>(true).TimeSpanView;
        var scroll = (AdvancedScrollRect)Object.FindObjectOfType<TaskTimelineModeView>().RowScrollRect;
        var bounds = scroll.Scrollbar.NormalizedBounds;
        var project = span.ViewBounds.Value;
        const string bars = "TaskTimeline/RowScrollRect/Viewport/Content";

        // Control and a wheel turn of 500 over the middle of the bars: 500 steps in of 1/2000 each, about the middle.
        ProgramRun.Command($"hold ctrl");
        ProgramRun.Command($"scroll {bars} 500");
        ProgramRun.Command($"release ctrl");
        var zoomed = Math.Pow(1 - 1 / 2000.0, 500);
        // The scrollbar eases towards its target: each step is read once the bounds stop moving.
        var last = bounds.Value;
        bool Settled() { var moved = bounds.Value != last; last = bounds.Value; return !moved; }
        HeadlessPlayer.Frame();
        Assert.True(HeadlessPlayer.RunUntil(Settled, 1000, 10) && Math.Abs(bounds.Value.Size() - zoomed) < 1e-4, bounds.Value.ToString());
        Assert.True(span.StartDateTime > project.StartDateTime && span.FinishDateTime < project.FinishDateTime);

        // Shift and a wheel turn back of 300 pans right by a tenth of the free space's share, the span keeping its length.
        var (before, length) = (bounds.Value, span.FinishDateTime - span.StartDateTime);
        ProgramRun.Command($"hold shift");
        ProgramRun.Command($"scroll {bars} -300");
        ProgramRun.Command($"release shift");
        HeadlessPlayer.Frame();
        Assert.True(HeadlessPlayer.RunUntil(Settled, 1000, 10) && Math.Abs(bounds.Value.min - before.min - 0.1 * zoomed * (1 - zoomed)) < 1e-4, bounds.Value.ToString());
        Assert.True((span.FinishDateTime - span.StartDateTime - length).Duration() < TimeSpan.FromMinutes(1));
    }

    static void Press(InspectorView inspector, string button) => inspector.GetComponentsInChildren<Deets.LabelledButton>().Single(b => b.Text == button).Button.onClick.Invoke();

    [Fact]
    public void ALinkedTasksVisualisationStyleIsEditedInTheTaskInspectorAndAppliedAsAnEvent()
    {
        var (tenantId, projectGuid, _, task) = OpenWithLinkedTask("h12aud Styles", "h12aud Quay", TaskIfcBehaviourType.Construction);
        Injector.Resolve<IActiveTask>().Value = task;
        var inspector = Object.FindObjectsOfType<InspectorView>().Single(v => v.GetComponent<TaskInspectorInstaller>() != null);
        Assert.True(HeadlessPlayer.RunUntil(() => inspector.HasPanel("Visualisation") && inspector.GetComponentsInChildren<Deets.LabelledButton>().Any(b => b.Text == "Edit" && b.IsInteractable), 1000, 10));

        // The user presses Edit, picks the Grow style and applies it.
        Press(inspector, "Edit");
        TMPro.TMP_Dropdown style = null;
        Assert.True(HeadlessPlayer.RunUntil(() => (style = inspector.GetComponentsInChildren<Deets.DropdownFieldDataView>().FirstOrDefault()?.DropdownField) != null && style.interactable
            && inspector.GetComponentsInChildren<Deets.LabelledButton>().Any(b => b.Text == "Apply" && b.IsInteractable), 1000, 10));
        style.value = style.options.FindIndex(o => o.text == "Grow");
        Press(inspector, "Apply");
        BimLinkVisualisationSetData applied = null;
        Assert.True(HeadlessPlayer.RunUntil(() => Injector.Resolve<IBimLinkVisualisations>().TryGet(task.UniqueId, out applied) && applied.Style == BimLinkVisualisationStyle.Grow
            && !Injector.Resolve<IBimCvsPrefs>().IsEditing.Value, 1000, 10));
        Assert.True(HeadlessPlayer.RunUntil(() => ProgramRun.Events(Email, tenantId, projectGuid).Any(e => ((string)e["Key"]).Contains(BimLinkVisualisationEventData.Type)), 1000, 10),
            string.Join(",", ProgramRun.Events(Email, tenantId, projectGuid).Select(e => (string)e["Key"])));
    }

    /// <summary>A linked task's Move visualisation marks its two parts in the model; after the task is reset, the parts it is
    /// marked for regathered without the first leave that part unmarked and the other marked.</summary>
    [Fact]
    public void APartLeftOutWhenAResetVisualisedTaskIsRegatheredIsLeftUnmarked()
    {
        var (_, _, tower, task) = OpenWithLinkedTask("h4cvs Links", "h4cvs Slip", TaskIfcBehaviourType.Construction);
        Assert.True(BimCvsSettings.TryCreateFor(tower, out var model));
        var settings = model.GetOrCreateAndMarkSettings(new CvsTask(task, new BimLinkVisualisationSetData { Style = BimLinkVisualisationStyle.Move }), new() { 0, 1 }, true);
        var during = task.StartDateTime.Value + (task.FinishDateTime.Value - task.StartDateTime.Value) / 2;
        var marks = tower.SubObjectRenderFlags.TextureData;
        var unmarked = (marks[0], marks[1]);
        model.Apply(during, out _);
        Assert.True(marks[0] != unmarked.Item1 && marks[1] != unmarked.Item2, $"{marks[0]} {marks[1]}");

        settings.Reset();
        settings.Mark(new() { 1 }, true);
        model.Apply(during, out _);
        Assert.Equal(unmarked.Item1, marks[0]);
        Assert.NotEqual(unmarked.Item2, marks[1]);
    }

    /// <summary>The task inspector's fields lie one below another under its header, each taking a click at its point.</summary>
    [Fact]
    public void TheTaskInspectorsEditButtonAndStyleDropdownEachTakeAClickAtTheirPoints()
    {
        var (_, _, _, task) = OpenWithLinkedTask("h50c Rows", "h50c Wharf", TaskIfcBehaviourType.Construction);
        Injector.Resolve<IActiveTask>().Value = task;
        var (inspector, edit) = TaskInspectorEdit();

        ProgramRun.ClickAt(edit.Button);
        Assert.True(HeadlessPlayer.RunUntil(() => Injector.Resolve<IBimCvsPrefs>().IsEditing.Value, 1000, 10));
        // Edit refreshes the inspector, a panel a frame; then the style dropdown below the buttons opens at its point.
        HeadlessPlayer.Frames(10);
        var style = inspector.GetComponentInChildren<Deets.DropdownFieldDataView>().DropdownField;
        ProgramRun.ClickAt(style);
        Assert.True(style.IsExpanded && style.interactable);
    }

    /// <summary>The task inspector and its Visualisation Edit button, once the button takes clicks.</summary>
    internal static (InspectorView, Deets.LabelledButton) TaskInspectorEdit()
    {
        var inspector = Object.FindObjectsOfType<InspectorView>().Single(v => v.GetComponent<TaskInspectorInstaller>() != null);
        Deets.LabelledButton edit = null;
        Assert.True(HeadlessPlayer.RunUntil(() => (edit = inspector.GetComponentsInChildren<Deets.LabelledButton>().FirstOrDefault(b => b.Text == "Edit" && b.IsInteractable)) != null, 1000, 10));
        return (inspector, edit);
    }

    [Fact]
    public void TheTaskFiltersBimLinkButtonCyclesTheGanttThroughTheLinkedTasksTheUnlinkedOnesAndAll()
    {
        var (_, _, _, linked) = OpenWithLinkedTask("h12aud Filter", "h12aud Mole", TaskIfcBehaviourType.ContractModelDisplay);
        var unlinked = ((ProgrammeController)Injector.Resolve<IProgrammeController>()).IncludedTasks[1];
        Object.FindObjectOfType<TaskTimelineModeView>().LayoutModeToggle.isOn = false;
        var rows = Object.FindObjectOfType<TaskTimelineLabelsView>().TaskTimelineRows;
        Assert.True(HeadlessPlayer.RunUntil(() => rows.AllRows.Count == 2, 1000, 10));
        var button = Object.FindObjectsOfType<TaskFilterSettingsView>().Single(v => v.transform.parent.name == "TaskTimeline").BimLinkFilter.Button;

        // Each click moves the button on: linked tasks only, unlinked only, then all again (as the filter started).
        foreach (var shown in new[] { new[] { linked.Name }, new[] { unlinked.Name }, new[] { linked.Name, unlinked.Name } })
        {
            button.onClick.Invoke();
            Assert.True(HeadlessPlayer.RunUntil(() => rows.AllRows.Select(r => r.Label.LabelName).OrderBy(n => n).SequenceEqual(shown), 1000, 10), string.Join(",", rows.AllRows.Select(r => r.Label.LabelName)));
        }
    }
}
