/*
 * End-to-end tests of the resource timeline in the running program. Each test publishes two glTF
 * resources to the backend library, creates a tenant and a project, and opens the project with a
 * one-task programme. It then drops the digger and drives the timeline through its views, injected
 * services, synthetic pointer events and key presses. OpenWithDigger calls Drop, Apply creates
 * keyframes from the editor's button, ClickKeyframe turns a date into a screen point, and Press
 * emulates keys across frames. Sent reads the programme events the backend stored for the project,
 * so a test can confirm a change was sent. Dispose closes the program after each test.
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
/// In the project scene as the start builds it: the resource timeline's rows (labels, selection, isolation),
/// and its keyframes applied, reverted, made from the preview, selected (a click, a Shift range), dragged, deleted,
/// interpolated, copied and pasted.
/// </summary>
public class ResourceTimelineTests : IDisposable
{
    /// <summary>
    /// The same account creates the tenant, opens the project and is used to look up the sent
    /// events.
    /// </summary>
    const string Email = "m12a.keyframes@example.com";

    /// <summary>
    /// xUnit builds a new instance for each test and disposes it afterwards, so every test starts
    /// with a freshly opened program.
    /// </summary>
    public void Dispose() => ProgramRun.Close();

    /// <summary>The resource library's excavator and roller with their model, as the library's maintainers publish them.</summary>
    static void PublishLibrary()
    {
        using var client = new System.Net.Http.HttpClient();
        // Blocks on the PUT and throws unless the backend answers with a success status. The path
        // is escaped into the filePath query.
        void Put(string path, System.Net.Http.HttpContent content) => client.PutAsync($"{ProgramRun.Backend.Url}/resources/vb_get_file?filePath={Uri.EscapeDataString(path)}", content).Result.EnsureSuccessStatusCode();
        // Each resource gets a minimal glTF 2.0 document with one mesh whose buffer is embedded as
        // a data URI, stored under plant/m12a-name/name.gltf.
        foreach (var name in new[] { "digger", "roller" })
            Put($"plant/m12a-{name}/{name}.gltf", new System.Net.Http.StringContent(@"{""asset"":{""version"":""2.0""},""scenes"":[{""nodes"":[0]}],""nodes"":[{""mesh"":0}],""meshes"":[{""primitives"":[{""attributes"":{""POSITION"":0}}]}],
""accessors"":[{""bufferView"":0,""componentType"":5126,""count"":3,""type"":""VEC3""}],""bufferViews"":[{""buffer"":0,""byteLength"":36}],
""buffers"":[{""byteLength"":36,""uri"":""data:application/octet-stream;base64,AAAAAAAAAAAAAAAAAACAPwAAAAAAAAAAAAAAAAAAgD8AAAAA""}]}"));
        // The manifest's paths and ModelFileName values match the files put above. Drop finds the
        // rows by these Name values.
        Put("manifest.json", new System.Net.Http.StringContent(@"{""files"":[{""path"":""plant/m12a-digger"",""Name"":""m12a Digger"",""Guid"":""m12a-digger"",""ModelFileName"":""digger.gltf"",""date"":""2026-01-01T00:00:00Z""},
{""path"":""plant/m12a-roller"",""Name"":""m12a Roller"",""Guid"":""m12a-roller"",""ModelFileName"":""roller.gltf"",""date"":""2026-01-01T00:00:00Z""}]}"));
    }

    /// <summary>The programme events sent for the project's resources, as "batch", "assign"...</summary>
    static string[] Sent(int tenantId, string projectGuid) => ProgramRun.Events(Email, tenantId, projectGuid)
        .Select(e => (string)e["Key"]).Where(k => k.Contains("/instance/")).ToArray();

    /// <summary>Opens a new project with a programme of one task, made the active one, and drops the library's digger
    /// in front of the camera; the digger's assignment to the task, once its instance is scattered.</summary>
    static (int, string, ResourceTaskAssignment) OpenWithDigger(string tenant, string project)
    {
        // The library is published again for every test, because each test runs in a newly opened
        // program.
        PublishLibrary();
        var tenantId = ProgramRun.CreateTenant(Email, tenant);
        var projectGuid = ProgramRun.CreateProject(Email, tenantId, project);
        ProgramRun.OpenProject(Email, tenantId, project);
        // A programme of one task, so IncludedTasks[0] is the only task.
        var programmes = ProgramRun.CreateProgramme(1);
        var task = programmes.IncludedTasks[0];
        Injector.Resolve<IActiveTask>().Value = task;
        // One day after the task start keeps the current time inside the task, where keyframes can
        // be made.
        Injector.Resolve<IProjectTimeline>().CurrentDateTime.Value = task.StartDateTime.Value.AddDays(1);
        // The warning that the time moved with 4D off (unless an earlier test muted it) goes, as the user dismisses it, before the
        // windows' toggles are clicked.
        if (ProgramRun.Popup("4D Bim Linked is Disabled") is { } warning) ProgramRun.Click(warning, "Dismiss");
        // One frame lets the dismissed popup close before later clicks reach the windows.
        HeadlessPlayer.Frames(1);

        // The digger is the first object scattered in the new project, hence the count of 1.
        return (tenantId, projectGuid, Drop("m12a Digger", 1));
    }

    /// <summary>The library's resource dragged onto the ground in front of the camera; its assignment to the active task, once
    /// its instance is the scene's nth scattered object, with the resource timeline shown again.</summary>
    static ResourceTaskAssignment Drop(string name, int n)
    {
        ProgramRun.Show("LibraryResourcesMenu");
        var library = Object.FindObjectsOfType<SelectableMenuDeets>().Single(m => m.name == "LibraryResourcesMenu");
        SelectableMenuItemData row = null;
        // The assignment inside the lambda keeps the row once the library has loaded it.
        Assert.True(HeadlessPlayer.RunUntil(() => (row = library.Model.Items.FirstOrDefault(i => i.Name == name)) != null, 1000, 10));
        PrefabMaterialJobsTests.Drop(row);
        var scattered = Injector.Resolve<IDistributableObjects>();
        // A second drop passes 2, so the wait ends only when the new instance has been added.
        Assert.True(HeadlessPlayer.RunUntil(() => scattered.AllObjects.Count == n, 1000, 10));
        ProgramRun.Show("ResourceTimeline");
        // Single fails if the active task has no assignment for the resource, or more than one.
        return Injector.Resolve<IActiveTask>().Value.ResourceAssignments.Single(a => a.Resource.Name == name);
    }

    /// <summary>
    /// Pooled rows that are inactive or have a negative CurrentRow are skipped. Single fails when
    /// more than one resource row is shown, so tests calling Row keep to one resource.
    /// </summary>
    static ResourceTimelineRowView Row() => Object.FindObjectsOfType<ResourceTimelineRowView>().Single(r => r.gameObject.activeInHierarchy && r.CurrentRow >= 0);

    /// <summary>The user selects the instance in the scene, moves the timeline on by these days and applies: the keyframe's
    /// date, once its diamond is drawn in the row.</summary>
    static DateTime Apply(ResourceTaskAssignment assignment, int days)
    {
        // Selecting the instance makes it the keyframe editor's target.
        Injector.Resolve<ISelection>().ApplySelection(SelectionType.Set, assignment.Instances[0]);
        var timeline = Injector.Resolve<IProjectTimeline>();
        // The date is taken from midnight of the current day, so the keyframe lands at midnight.
        // For example, day D at 14:00 with days 2 gives day D+2 at 00:00.
        var date = timeline.CurrentDateTime.Value.Date.AddDays(days);
        timeline.CurrentDateTime.Value = date;
        var apply = Object.FindObjectOfType<ResourceKeyframeApplyButtonView>();
        var editor = Injector.Resolve<IResourceKeyframeEditor>();
        // The wait ensures the editor already targets the new date and the button reads "Create
        // Keyframe". Clicking earlier could update an old keyframe instead of creating one.
        Assert.True(HeadlessPlayer.RunUntil(() => editor.Target.Value?.DateTime == date && apply.ApplyButton.IsInteractable && apply.ApplyButtonLabel.text == "Create Keyframe", 1000, 10),
            $"{editor.Target.Value?.DateTime} {apply.ApplyButton.IsInteractable} {apply.ApplyButtonLabel.text}");
        apply.ApplyButton.Click();
        Assert.True(HeadlessPlayer.RunUntil(() => Row().ResourceKeyframeView.KeyframeDates.Contains(date), 1000, 10), string.Join(",", Row().ResourceKeyframeView.KeyframeDates));
        return date;
    }

    /// <summary>A left click on the row's diamond of that date, as the canvas has drawn it, or a drag from it by this many
    /// points to the right.</summary>
    static void ClickKeyframe(DateTime date, float drag = 0)
    {
        var view = Row().ResourceKeyframeView;
        // Rebuilding at PreRender brings the layout up to date before the corners are read.
        view.Rebuild(UnityEngine.UI.CanvasUpdate.PreRender);
        var corners = new Vector3[4];
        ((RectTransform)view.transform).GetWorldCorners(corners);
        // InverseLerp gives the date's fraction across the visible bounds. For example, a date 2.5
        // days into a 10-day view gives 0.25 of the row's width, at the row's vertical middle.
        var along = Object.FindObjectOfType<ResourceTimelineRowsView>().TimeSpanView.ViewBounds.Value.InverseLerp(date);
        var at = new Vector2(Mathf.Lerp(corners[0].x, corners[2].x, (float)along), (corners[0].y + corners[2].y) / 2);
        var pointer = new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current) { position = at, pressPosition = at };
        view.OnPointerDown(pointer);
        // For a drag, the same event is marked dragging and moved right by drag points.
        // OnPointerUp then fires at the moved position; no begin-drag call is made.
        if (drag != 0)
        {
            pointer.dragging = true;
            pointer.position = at + new Vector2(drag, 0);
            view.OnDrag(pointer);
        }
        view.OnPointerUp(pointer);
    }

    /// <summary>A key pressed as the user does, with Control held or not: the start's key input view reads the keys each frame.</summary>
    static void Press(KeyCode key, bool control = false)
    {
        // Control goes down before the key and comes up after it, so the key view sees both held
        // in the same frame.
        if (control) Input.PressKey(KeyCode.LeftControl);
        Input.PressKey(key);
        HeadlessPlayer.Frame();
        Input.ReleaseKey(key);
        if (control) Input.ReleaseKey(KeyCode.LeftControl);
        // The frame after release lets the next Press start with every key up.
        HeadlessPlayer.Frame();
    }

    [Fact]
    public void TheDroppedResourceHasARowAndTheApplyButtonKeepsTheSelectedInstanceAsAKeyframeDrawnInIt()
    {
        var (tenantId, projectGuid, assignment) = OpenWithDigger("m12a Rows", "m12a Cutting");
        // The query is lazy and re-evaluated on each poll, so labels created after this line are
        // still found.
        var labels = Object.FindObjectsOfType<ResourceTimelineLabelView>().Where(l => l.gameObject.activeInHierarchy && l.CurrentRow >= 0);
        Assert.True(HeadlessPlayer.RunUntil(() => labels.Any(l => l.Label.text == "m12a Digger"), 1000, 10), string.Join(",", labels.Select(l => l.Label.text)));
        // The count is taken first, so the test does not assume the row starts empty.
        var before = Row().ResourceKeyframeView.KeyframeDates.Count;

        Apply(assignment, 2);
        Assert.Equal(before + 1, Row().ResourceKeyframeView.KeyframeDates.Count);
        // With a keyframe now at the current date, the same button offers an update.
        Assert.Equal("Update Keyframe", Object.FindObjectOfType<ResourceKeyframeApplyButtonView>().ApplyButtonLabel.text);
        // A batch event shows the new keyframe was sent to the backend.
        Assert.True(HeadlessPlayer.RunUntil(() => Sent(tenantId, projectGuid).Any(k => k.Contains("/batch/")), 1000, 10), string.Join(",", Sent(tenantId, projectGuid)));
    }

    /// <summary>
    /// Blank rows are dropped and the rest are ordered by row index.
    /// </summary>
    static string[] Labels() => Object.FindObjectsOfType<ResourceTimelineLabelView>().Where(l => l.gameObject.activeInHierarchy && l.CurrentRow >= 0 && l.Data.Value is { IsBlank: false })
        .OrderBy(l => l.CurrentRow).Select(l => l.Label.text).ToArray();

    [Fact]
    public void AResourcesLabelClickedSelectsItsInstanceAndTheIsolationToggleKeepsOnlyItsRow()
    {
        var (_, _, digger) = OpenWithDigger("m12a Isolate", "m12a Causeway");
        var roller = Drop("m12a Roller", 2);
        // Both lists are sorted before comparing, so the order of the rows does not matter.
        Assert.True(HeadlessPlayer.RunUntil(() => Labels().OrderBy(l => l).SequenceEqual(new[] { "m12a Digger", "m12a Roller" }), 1000, 10), string.Join(",", Labels()));

        // A click at a label's name, in its row's left quarter, selects its resource (the read-only name lay over the
        // button that selects): the digger's, then the roller's.
        foreach (var (name, assignment) in new[] { ("m12a Digger", digger), ("m12a Roller", roller) })
        {
            var label = Object.FindObjectsOfType<ResourceTimelineLabelView>().Single(l => l.gameObject.activeInHierarchy && l.Label.text == name);
            var row = ((RectTransform)label.transform).GetWorldRect();
            // The point is a quarter of the way across the label and halfway up it.
            ProgramRun.Command($"click {row.xMin + row.width / 4} {row.center.y}");
            // The selection must hold exactly this one instance. Cast<object> lets the comparison
            // use an object array.
            Assert.Equal(new object[] { assignment.Instances[0] }, Injector.Resolve<IResourceInstanceSelection>().Cast<object>());
            Assert.True(HeadlessPlayer.RunUntil(() => label.MainButton.IsOn, 1000, 10));
        }
        // The roller was selected last, so isolation should leave only its row.
        Object.FindObjectOfType<ResourceTimelineModeView>().ResourceIsolationToggle.isOn = true;
        Assert.True(HeadlessPlayer.RunUntil(() => Labels().SequenceEqual(new[] { "m12a Roller" }), 1000, 10), string.Join(",", Labels()));
    }

    [Fact]
    public void AKeyframeClickedInTheRowIsSelectedAndTheDeleteKeyDeletesItThroughItsDialog()
    {
        var (tenantId, projectGuid, assignment) = OpenWithDigger("m12a Delete", "m12a Embankment");
        var date = Apply(assignment, 2);
        // Events are counted here so the wait at the end sees that the deletion sent a new one.
        var sent = Sent(tenantId, projectGuid).Length;

        ClickKeyframe(date);
        var selection = Injector.Resolve<IResourceKeyframeSelection>();
        // On failure, the message lists the selected dates.
        Assert.True(selection.Contains(assignment, ResourceKeyframeItemType.Keyframe, date), string.Join(",", selection.Select(k => k.DateTime)));
        Press(KeyCode.Delete);
        UserInputView dialog = null;
        Assert.True(HeadlessPlayer.RunUntil(() => (dialog = ProgramRun.Popup("Delete Key Frame")) != null, 1000, 10));
        ProgramRun.Click(dialog, "Delete");
        // The deletion also empties the keyframe selection.
        Assert.True(HeadlessPlayer.RunUntil(() => !Row().ResourceKeyframeView.KeyframeDates.Contains(date) && selection.Count == 0, 1000, 10), string.Join(",", Row().ResourceKeyframeView.KeyframeDates));
        Assert.True(HeadlessPlayer.RunUntil(() => Sent(tenantId, projectGuid).Length > sent, 1000, 10));
    }

    [Fact]
    public void ThePreviewDiamondAtTheCurrentDayIsClickedToKeepAKeyframeThereAndSelectIt()
    {
        var (tenantId, projectGuid, assignment) = OpenWithDigger("m12a Preview", "m12a Groyne");
        var timeline = Injector.Resolve<IProjectTimeline>();
        var date = timeline.CurrentDateTime.Value.Date.AddDays(2);
        timeline.CurrentDateTime.Value = date;
        // One frame lets the row's preview move to the new day.
        HeadlessPlayer.Frame();
        var sent = Sent(tenantId, projectGuid).Length;

        // A default pointer event is enough, because the preview keeps its keyframe at the current
        // day.
        Row().ResourceKeyframePreview.OnPointerUp(new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current));
        Assert.True(HeadlessPlayer.RunUntil(() => Row().ResourceKeyframeView.KeyframeDates.Contains(date), 1000, 10), string.Join(",", Row().ResourceKeyframeView.KeyframeDates));
        // The new keyframe is also the one selected.
        Assert.True(Injector.Resolve<IResourceKeyframeSelection>().Contains(assignment, ResourceKeyframeItemType.Keyframe, date));
        Assert.True(HeadlessPlayer.RunUntil(() => Sent(tenantId, projectGuid).Length > sent, 1000, 10));
    }

    [Fact]
    public void AnInstanceMovedInTheInspectorIsRevertedToItsKeyframeThroughTheApplyButtonsDropdown()
    {
        var (_, _, assignment) = OpenWithDigger("m12a Revert", "m12a Pier");
        Apply(assignment, 2);
        // The digger is the only scattered object, so Single picks its transform.
        var digger = ((Component)Injector.Resolve<IDistributableObjects>().AllObjects.Single()).transform;
        var kept = digger.position;

        // The instance still selected, the user types a new X in the inspector's transform panel (on the grid).
        var inspector = InspectorTests.SelectionInspector();
        Deets.BinaryToggleField space = null;
        // The wait covers the Transform panel and its toggle field, both built after the selection
        // changes.
        Assert.True(HeadlessPlayer.RunUntil(() => inspector.HasPanel("Transform") && (space = inspector.GetComponentInChildren<Deets.BinaryToggleField>()) != null, 1000, 10));
        space.Toggle.isOn = true;
        Deets.VectorFieldView position = null;
        // The vector field is found by its first value being named X.
        Assert.True(HeadlessPlayer.RunUntil(() => (position = inspector.GetComponentsInChildren<Deets.VectorFieldView>().FirstOrDefault(v => v.Value?.Values.FirstOrDefault()?.Name == "X")) != null, 1000, 10));
        var x = position.GetComponentsInChildren<Deets.InputFieldView>().First(f => f.Label.Text == "X");
        x.InputField.text = "12";
        // Setting the text alone does not raise onEndEdit, so the edit is committed by invoking
        // it.
        x.InputField.onEndEdit.Invoke("12");
        var apply = Object.FindObjectOfType<ResourceKeyframeApplyButtonView>();
        // The instance has moved, and the button now offers "Update Keyframe" for the changed
        // state.
        Assert.True(HeadlessPlayer.RunUntil(() => digger.position != kept && apply.ApplyButton.IsInteractable && apply.ApplyButtonLabel.text == "Update Keyframe", 1000, 10), digger.position.ToString());

        // The test expects entry 0 of the dropdown to revert the instance. After that, the
        // position is back and there is nothing left to apply.
        apply.Dropdown.value = 0;
        Assert.True(HeadlessPlayer.RunUntil(() => digger.position == kept && !apply.ApplyButton.IsInteractable, 1000, 10), digger.position.ToString());
    }

    [Fact]
    public void AKeyframeClickedWithShiftHeldSelectsTheRangeFromTheOneClickedBefore()
    {
        var (_, _, assignment) = OpenWithDigger("m12a Range", "m12a Mole");
        // The tuple is evaluated left to right, and each Apply moves the timeline on from the
        // last. From day D this gives first at D+2, middle at D+3 and last at D+4.
        var (first, middle, last) = (Apply(assignment, 2), Apply(assignment, 1), Apply(assignment, 1));

        ClickKeyframe(first);
        // Shift is held only around the second click, which makes that click a range.
        Input.PressKey(KeyCode.LeftShift);
        ClickKeyframe(last);
        Input.ReleaseKey(KeyCode.LeftShift);
        // (The range adds the first clicked again: the selection holds it twice, as keyframes compare by reference.)
        Assert.Equal(new[] { first, middle, last }, Injector.Resolve<IResourceKeyframeSelection>().Select(k => k.DateTime).Distinct().OrderBy(d => d));
    }

    [Fact]
    public void AKeyframeDraggedAlongTheRowMovesThroughItsDialogWithinItsTask()
    {
        var (tenantId, projectGuid, assignment) = OpenWithDigger("m12a Move", "m12a Breakwater");
        var date = Apply(assignment, 2);
        var sent = Sent(tenantId, projectGuid).Length;

        // 2000 points to the right drags the keyframe well past the task's finish.
        ClickKeyframe(date, drag: 2000);
        UserInputView dialog = null;
        Assert.True(HeadlessPlayer.RunUntil(() => (dialog = ProgramRun.Popup("Move Keyframe?")) != null, 1000, 10));
        ProgramRun.Click(dialog, "Move");
        // Dragged far past the task's end, the keyframe stops at it, and stays selected there.
        var finish = assignment.Task.FinishDateTime.Value;
        // The old date must be gone, and the latest diamond must sit at the task's finish as
        // RoundKeyframeDate rounds it.
        Assert.True(HeadlessPlayer.RunUntil(() => !Row().ResourceKeyframeView.KeyframeDates.Contains(date) && Row().ResourceKeyframeView.KeyframeDates.Max() == assignment.RoundKeyframeDate(finish), 1000, 10),
            finish + ": " + string.Join(",", Row().ResourceKeyframeView.KeyframeDates));
        // The moved keyframe stays selected at its clamped date.
        Assert.True(Injector.Resolve<IResourceKeyframeSelection>().Contains(assignment, ResourceKeyframeItemType.Keyframe, assignment.RoundKeyframeDate(finish)));
        Assert.True(HeadlessPlayer.RunUntil(() => Sent(tenantId, projectGuid).Length > sent, 1000, 10));
    }

    [Fact]
    public void TheInterpolationToggleLinksTheSelectedKeyframeToTheOneBefore()
    {
        var (tenantId, projectGuid, assignment) = OpenWithDigger("m12a Interpolate", "m12a Spillway");
        Apply(assignment, 2);
        // The second keyframe is three days after the first, so it has a keyframe before it.
        var date = Apply(assignment, 3);
        var sent = Sent(tenantId, projectGuid).Length;

        ClickKeyframe(date);
        var toggle = Object.FindObjectOfType<ResourceKeyframeInterpolationToggle>().Toggle;
        // The toggle becomes interactable only once the keyframe is selected.
        Assert.True(HeadlessPlayer.RunUntil(() => toggle.interactable, 1000, 10));
        // The starting state is recorded so the test works whichever way the flag began.
        var interpolated = toggle.isOn;
        toggle.isOn = !interpolated;
        Assert.True(HeadlessPlayer.RunUntil(() => toggle.isOn != interpolated && Sent(tenantId, projectGuid).Length > sent, 1000, 10), $"{toggle.isOn} {interpolated}");
        // The flags string is built only for the failure message below.
        var flags = string.Join(",", Enumerable.Range(0, assignment.Instances[0].KeyFrames.Count).Select(i => assignment.Instances[0].KeyFrames[i].DateTime + "=" + assignment.Instances[0].KeyFrames[i].Interpolate));
        // The keyframe found at or before the day before the selected date is the earlier one. Its
        // Interpolate flag must be the one that flipped.
        Assert.True(assignment.Instances[0].KeyFrames.TryGetAtOrBefore(date.AddDays(-1), out var keyframe) && keyframe.Interpolate != interpolated, interpolated + " " + flags);
    }

    [Fact]
    public void AKeyframeCopiedWithControlCIsPastedWithControlVAtTheCurrentTimeReplacingTheInstancesKeyframes()
    {
        var (tenantId, projectGuid, assignment) = OpenWithDigger("m12a Clipboard", "m12a Jetty");
        var date = Apply(assignment, 2);
        ClickKeyframe(date);
        Press(KeyCode.C, control: true);
        // Control+C on the selected diamond leaves exactly one keyframe in the clipboard.
        Assert.Equal(1, Injector.Resolve<IResourceKeyframeClipboard>().Value.KeyFrameCount);

        // The instance selected, the timeline moved on four days, Ctrl+V asks where and how to paste.
        Injector.Resolve<ISelection>().ApplySelection(SelectionType.Set, assignment.Instances[0]);
        var timeline = Injector.Resolve<IProjectTimeline>();
        timeline.CurrentDateTime.Value = date.AddDays(4);
        // The wait ensures the editor targets the new day before pasting, since the paste goes to
        // the current time.
        Assert.True(HeadlessPlayer.RunUntil(() => Injector.Resolve<IResourceKeyframeEditor>().Target.Value?.DateTime == date.AddDays(4), 1000, 10));
        Press(KeyCode.V, control: true);
        UserInputView dialog = null;
        Assert.True(HeadlessPlayer.RunUntil(() => (dialog = ProgramRun.Popup(ResourceKeyframeClipboard.PasteDialogueHeader)) != null, 1000, 10));
        ProgramRun.Click(dialog, "Paste");
        // Only the pasted date remains, so the paste replaced the instance's earlier keyframe
        // rather than adding to it.
        Assert.True(HeadlessPlayer.RunUntil(() => Row().ResourceKeyframeView.KeyframeDates.SequenceEqual(new[] { date.AddDays(4) }), 1000, 10), string.Join(",", Row().ResourceKeyframeView.KeyframeDates));
    }
}
