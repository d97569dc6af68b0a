/*
 * Each test opens its own tenant and project, some seeded with events posted through the backend.
 * It selects a thing through the injected selection services and acts on the inspector's field
 * views by typing or clicking. It then polls with HeadlessPlayer.RunUntil until the thing and
 * ProgramRun's event log show the change. Every lookup waits the same way, because panels and
 * fields appear only after frames pass and can be rebuilt. Dispose puts back the process-wide
 * transform space and closes the run, so each test starts from a closed program.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Quanovia.Runtime.Common;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// In the project scene as the start builds it: the selection inspector's panels that no other test
/// reaches (the transform of a location marker, an annotation, a zone and an XR view's ground anchor; the marker's
/// settings; the shape panels of a distance and an area measurement, a box zone and a path; a view state's and a
/// sequence's panel as their windows' rows choose them; a sequence's camera keyframe; a visibility set's quality; a model's
/// mesh details); editing a field changes the thing and sends its event.
/// </summary>
public class InspectorPanelsTests : IDisposable
{
    /// <summary>
    /// One user for every test. The tenant and project names differ per test, so each test reads
    /// only its own events.
    /// </summary>
    const string Email = "h14insp.panels@example.com";
    /// <summary>
    /// Read when the instance is built. xUnit builds one per test, so Dispose restores the space as
    /// it stood before that test, which TypeGridX switches to the grid.
    /// </summary>
    readonly CoordinateSpaces m_Space = TransformInspectorData.Space.Value;

    // The transform panel's Grid/Lat-Long choice is shared by every panel of the process: put back as it was found.
    public void Dispose()
    {
        TransformInspectorData.Space.Value = m_Space;
        // Closing after every test means the next Open starts the program again.
        ProgramRun.Close();
    }

    /// <summary>Another user's program made the project with these things in it; the project is open.</summary>
    static (int tenantId, string projectGuid) Open(string name, params (string guid, IEventData data)[] things)
    {
        // For example, Open("Markers") makes tenant "h14insp Markers" and project "h14insp Markers
        // Site", the name OpenProject then looks up.
        var tenantId = ProgramRun.CreateTenant(Email, "h14insp " + name);
        var projectGuid = ProgramRun.CreateProject(Email, tenantId, "h14insp " + name + " Site");
        // Events are posted only when there are things, and before the project opens, so it loads
        // with them already present.
        if (things.Length > 0)
            LicensedSignIn.Post(ProgramRun.Backend, LicensedSignIn.Token(Email), $"api/tenants/{tenantId}/events", things.Select(t => t.data.BuildEvent(projectGuid, t.guid)));
        ProgramRun.OpenProject(Email, tenantId, "h14insp " + name + " Site");
        return (tenantId, projectGuid);
    }

    /// <summary>
    /// Same inspector as InspectorTests, shared so both classes find it the same way.
    /// </summary>
    static InspectorView Inspector() => InspectorTests.SelectionInspector();

    /// <summary>
    /// Joins every active labelled field as Label=Value, giving for example "Length=5"; fields that
    /// are not text fields show an empty value. Used both to check read-only values and as a
    /// failure message.
    /// </summary>
    static string Shown(InspectorView inspector) => string.Join(",", inspector.GetComponentsInChildren<Deets.FieldView>()
        .Where(f => f.gameObject.activeInHierarchy && f.Label != null).Select(f => $"{f.Label.Text}={(f as Deets.TextFieldView)?.Value}"));

    /// <summary>
    /// Setting text alone does not raise onEndEdit, so the event is raised by hand as a finished
    /// edit would.
    /// </summary>
    static void Type(Deets.InputFieldView field, string text)
    {
        field.InputField.text = text;
        field.InputField.onEndEdit.Invoke(text);
    }

    /// <summary>The user switches the selection's transform panel to the grid and types an X.</summary>
    static void TypeGridX(InspectorView inspector, string x)
    {
        Deets.BinaryToggleField space = null;
        // Waits for the Transform panel and its toggle. Turning the toggle on switches the panel
        // to the grid.
        Assert.True(HeadlessPlayer.RunUntil(() => inspector.HasPanel("Transform") && (space = inspector.GetComponentInChildren<Deets.BinaryToggleField>()) != null, 1000, 10));
        space.Toggle.isOn = true;
        Deets.VectorFieldView position = null;
        // The vector looked up after the switch is the one whose first value is named X.
        Assert.True(HeadlessPlayer.RunUntil(() => (position = inspector.GetComponentsInChildren<Deets.VectorFieldView>().FirstOrDefault(v => v.Value?.Values.FirstOrDefault()?.Name == "X")) != null, 1000, 10));
        Type(position.GetComponentsInChildren<Deets.InputFieldView>().First(f => f.Label.Text == "X"), x);
    }

    static Deets.InputFieldView Field(InspectorView inspector, string panel, string name)
    {
        Deets.InputFieldView field = null;
        // Finds the input by its field's name, not its label. A timeout reports the fields shown
        // at that moment.
        Assert.True(HeadlessPlayer.RunUntil(() => inspector.HasPanel(panel) && (field = inspector.GetComponentsInChildren<Deets.InputFieldView>().FirstOrDefault(f => f.Field.Name == name)) != null, 1000, 10), Shown(inspector));
        return field;
    }

    static void ClickApply(InspectorView inspector)
    {
        Deets.LabelledButton apply = null;
        // Clicks only once a button labelled Apply is interactable.
        Assert.True(HeadlessPlayer.RunUntil(() => (apply = inspector.GetComponentsInChildren<Deets.LabelledButton>().FirstOrDefault(b => b.Text == "Apply" && b.IsInteractable)) != null, 1000, 10));
        apply.Click();
    }

    [Fact]
    public void ASelectedMarkersPanelsRenameItFromItsNameFieldAndMoveItFromTheTransformsX()
    {
        Open("Markers");
        List<LocationMarker> saved = null;
        // One marker "Gate" at (1, 2, 3). The callback keeps the latest saved list, which later
        // asserts read.
        Injector.Resolve<ILocationMarkerCoordinator>().SetAndTrack(new List<LocationMarker> { new("Gate", new VbTransform(new VbPosition(1, 2, 3), VbRotation.Default)) }, markers => saved = markers);
        var marker = Injector.Resolve<ILocationMarkers>().AllMarkers.Single();
        // The marker's scene view, whose label and position show the edits.
        var view = Object.FindObjectsOfType<LocationMarkerView>().Single(v => v.Marker == marker);
        Injector.Resolve<ILocationMarkerSelection>().ApplySelection(SelectionType.Set, marker);
        var inspector = Inspector();

        // The marker's name field is "Image Target Name" on the "Image Target Settings" panel.
        Type(Field(inspector, "Image Target Settings", "Image Target Name"), "West gate");
        // Both the scene label and the saved list must carry the new name.
        Assert.True(HeadlessPlayer.RunUntil(() => view.LabelText.text == "West gate" && saved?.Single().Name == "West gate", 1000, 10));

        TypeGridX(inspector, "7");
        Assert.True(HeadlessPlayer.RunUntil(() => Mathf.Abs(view.transform.position.x - 7) < 1e-3f, 1000, 10), view.transform.position.ToString());
        // The saved position must differ from (1, 2, 3); its new value is not checked.
        Assert.True(HeadlessPlayer.RunUntil(() => !saved.Single().Transform.Position.Equals(new VbPosition(1, 2, 3)), 1000, 10));
    }

    [Fact]
    public void ASelectedAnnotationsTransformPanelMovesItAndSendsItsTransform()
    {
        var guid = Guid.NewGuid().ToString();
        var (tenantId, projectGuid) = Open("Notes", (guid, new AnnotationCreateData { title = "Kerb", description = "", color = new VBColor32(0, 0, 255, 255), fontSize = 12, taskId = int.MinValue, vbPosition = new VbPosition(0, 0, 0) }));
        var notes = Injector.Resolve<IAnnotations>();
        AnnotationPC note = null;
        // Waits until the annotation is loaded with a scene object, so its starting position can
        // be read.
        Assert.True(HeadlessPlayer.RunUntil(() => notes.TryGetValue(guid, out note) && note.Object != null, 1000, 10));
        var at = note.Object.GetPosition();

        Injector.Resolve<ISelection>().ApplySelection(SelectionType.Set, note);
        TypeGridX(Inspector(), "9");

        // The transform event's key is "{project}/annotation/{guid}/transform".
        Assert.True(HeadlessPlayer.RunUntil(() => ProgramRun.Events(Email, tenantId, projectGuid).Any(e => (string)e["Key"] == $"{projectGuid}/annotation/{guid}/transform"), 1000, 10));
        Assert.NotEqual(at, note.Object.GetPosition());
    }

    [Fact]
    public void ASelectedMeasurementsPanelShowsItsLengthOrAreaAndItsNameIsAppliedAndSent()
    {
        var (guid, area) = (Guid.NewGuid().ToString(), Guid.NewGuid().ToString());
        // A distance from (0,0,0) to (3,4,0), whose length is √(9+16) = 5, and a 3 by 4 rectangle,
        // whose area is 12.
        var (tenantId, projectGuid) = Open("Measure", (guid, new MeasurementCreateDistanceData("Span", new VBColor32(255, 0, 0, 255), new HashSet<int>(),
            new VbTransform(new VbPosition(0, 0, 0), VbRotation.Default), new List<Vector3> { Vector3.zero, new Vector3(3, 4, 0) })),
            (area, new MeasurementCreateSurfaceAreaData("Slab", new VBColor32(255, 0, 0, 255), new HashSet<int>(),
            new VbTransform(new VbPosition(0, 0, 0), VbRotation.Default), new List<Vector3> { Vector3.zero, new(3, 0, 0), new(3, 0, 4), new(0, 0, 4) })));
        // The concrete controller is the one with the guid-to-measurement map.
        var measurements = ((VALVIDEX.MeasurementController)Injector.Resolve<IMeasurementController>()).GuidToMeasurement;
        Assert.True(HeadlessPlayer.RunUntil(() => measurements.ContainsKey(guid) && measurements.ContainsKey(area), 1000, 10));
        var span = measurements[guid].Data;

        Injector.Resolve<ISelection>().ApplySelection(SelectionType.Set, span);
        var inspector = Inspector();
        var name = Field(inspector, "Measurement", "Name");
        Assert.Contains("Length=5", Shown(inspector));
        Type(name, "Span east");
        ClickApply(inspector);

        Assert.True(HeadlessPlayer.RunUntil(() => span.Name == "Span east", 1000, 10));
        // The name must reach the backend: an event for this guid whose DataJson contains "Span
        // east".
        Assert.True(HeadlessPlayer.RunUntil(() => ProgramRun.Events(Email, tenantId, projectGuid).Any(e => ((string)e["Key"]).Contains(guid) && ((string)e["DataJson"])?.Contains("Span east") == true), 1000, 10));

        Injector.Resolve<ISelection>().ApplySelection(SelectionType.Set, measurements[area].Data);
        // The field is looked up again inside the poll, as selecting the area measurement rebuilds
        // the panel.
        Assert.True(HeadlessPlayer.RunUntil(() => Field(inspector, "Measurement", "Name").InputField.text == "Slab" && Shown(inspector).Contains("Area=12"), 1000, 10), Shown(inspector));
    }

    [Fact]
    public void ASelectedBoxZonesPanelAppliesATypedHeightItsTransformPanelMovesItAndItsColourPickerRecoloursItEachWithItsEvent()
    {
        var guid = Guid.NewGuid().ToString();
        var (tenantId, projectGuid) = Open("Zones", (guid, new WorkZoneCreateBoxData("Laydown", new VBColor32(0, 255, 0, 255), new HashSet<int>(), new VbTransform(new VbPosition(0, 0, 0), VbRotation.Default),
            new List<Vector3> { Vector3.zero, new(4, 0, 0), new(4, 0, 3), new(0, 0, 3) }, 2, 4, 3)));
        var controller = Injector.Resolve<IWorkZoneDataController>();
        // The zone's scene object, which the transform panel moves, is made once the map is laid.
        BoxZoneData zone = null;
        // Waits until the zone is loaded and its transform exists.
        Assert.True(HeadlessPlayer.RunUntil(() => controller.BoxZones.TryGetValue(guid, out zone) && !zone.transform.IsNullOrDestroyed(), 1000, 10));
        // Keys of this zone's events in order. The count is 2 after the height edit, 3 after the
        // move and 4 after the colour, one more for each edit.
        string[] Sent() => ProgramRun.Events(Email, tenantId, projectGuid).Select(e => (string)e["Key"]).Where(k => k.Contains(guid)).ToArray();

        Injector.Resolve<ISelection>().ApplySelection(SelectionType.Set, zone);
        var inspector = Inspector();
        Type(Field(inspector, "Box Work Zone", "Height"), "5");
        // The edit's event, back from the backend, rebuilds the inspector's panels: the next field is typed after that.
        var edited = false;
        // Subscribed before Apply so the edit's echo is not missed.
        controller.OnEditBox += _ => edited = true;
        ClickApply(inspector);
        Assert.True(HeadlessPlayer.RunUntil(() => zone.Height == 5 && Sent().Length == 2 && edited, 1000, 10), string.Join(",", Sent()));

        TypeGridX(inspector, "6");
        Assert.True(HeadlessPlayer.RunUntil(() => Sent().Length == 3, 1000, 10), string.Join(",", Sent()));
        // X must equal 6 to three decimals.
        Assert.Equal(6, zone.transform.position.x, 3);

        // Its colour field opens the colour picker, whose sliders make it red; Apply sends it.
        Deets.ColorPickerFieldView colour = null;
        Assert.True(HeadlessPlayer.RunUntil(() => (colour = inspector.GetComponentInChildren<Deets.ColorPickerFieldView>()) != null, 1000, 10), Shown(inspector));
        colour.OpenPickerButton.onClick.Invoke();
        var picker = Object.FindObjectOfType<ColourPickerView>();
        (picker.Red.value, picker.Green.value) = (1, 0);
        ClickApply(inspector);
        Assert.True(HeadlessPlayer.RunUntil(() => (zone.Color.r, zone.Color.g, zone.Color.b) == (255, 0, 0) && Sent().Length == 4, 1000, 10), $"{zone.Color.r},{zone.Color.g},{zone.Color.b} {string.Join(",", Sent())}");
    }

    [Fact]
    public void ASelectedModelsMeshDetailsPanelShowsItsVertexAndTriangleTotals()
    {
        var tenantId = ProgramRun.CreateTenant(Email, "h14insp Meshes");
        var projectGuid = ProgramRun.CreateProject(Email, tenantId, "h14insp Meshes Site");
        var modelGuid = ProgramRun.PlaceModel(Email, tenantId, projectGuid, "Tower.trb");
        ProgramRun.OpenProject(Email, tenantId, "h14insp Meshes Site");
        var tower = ProgramRun.WaitForModel(modelGuid);
        // One mesh per renderer of the model.
        var meshes = Enumerable.Range(0, tower.SubObjectMaterials.RendererCount).Select(i => tower.SubObjectMaterials.GetRendererInfo(i).Mesh).ToArray();
        var vertices = meshes.Sum(m => m.vertexCount);
        // Index counts are summed as long over every submesh, then divided by 3; for example, 36
        // and 24 indices give 20.
        var triangles = meshes.Sum(m => Enumerable.Range(0, m.subMeshCount).Sum(s => (long)m.GetIndexCount(s))) / 3;
        Assert.True(vertices > 0);

        Injector.Resolve<ISelection>().ApplySelection(SelectionType.Set, tower);
        var inspector = Inspector();
        // N0 formats with the current culture's group separators. The two totals must appear side
        // by side, vertex count first.
        Assert.True(HeadlessPlayer.RunUntil(() => inspector.HasPanel("Mesh Details") && Shown(inspector).Contains($"Total Vertex Count={vertices:N0},Total Triangle Count={triangles:N0}"), 1000, 10), Shown(inspector));
    }

    [Fact]
    public void ASelectedPathsPanelAppliesATypedWidthAndSendsTheShape()
    {
        var guid = Guid.NewGuid().ToString();
        // A two-point path 10 long, width 2.
        var (tenantId, projectGuid) = Open("Paths", (guid, new PathCreateData("Haul road", new VBColor32(0, 0, 255, 255), new HashSet<int>(), new VbTransform(new VbPosition(0, 0, 0), VbRotation.Default),
            new List<VbVector3> { Vector3.zero.ToVbVector3(), new Vector3(10, 0, 0).ToVbVector3() }, 2, false, false, false)));
        var paths = Injector.Resolve<IPathDataController>().AllPaths;
        Assert.True(HeadlessPlayer.RunUntil(() => paths.ContainsKey(guid), 1000, 10));
        var path = paths[guid];

        Injector.Resolve<ISelection>().ApplySelection(SelectionType.Set, path);
        var inspector = Inspector();
        Type(Field(inspector, "Path", "Width"), "3");
        ClickApply(inspector);

        Assert.True(HeadlessPlayer.RunUntil(() => path.Width == 3, 1000, 10), path.Width.ToString());
        // Exactly two events: the path's creation and the applied shape.
        Assert.True(HeadlessPlayer.RunUntil(() => ProgramRun.Events(Email, tenantId, projectGuid).Count(e => ((string)e["Key"]).Contains(guid)) == 2, 1000, 10));
    }

    /// <summary>The window's row of this name, clicked; the field of the inspector's panel that shows the name.</summary>
    static Deets.InputFieldView Choose(SelectableMenuDeets window, string name, string panel)
    {
        SelectableMenuItemData row = null;
        // Rows are read from the window's model by name and clicked there.
        Assert.True(HeadlessPlayer.RunUntil(() => (row = window.Model.Items.FirstOrDefault(i => i.Name == name)) != null, 1000, 10));
        row.Click();
        var inspector = Inspector();
        Deets.InputFieldView field = null;
        // The name field is found by text equal to the row's name, since it is the only input
        // showing it.
        Assert.True(HeadlessPlayer.RunUntil(() => inspector.HasPanel(panel) && (field = inspector.GetComponentsInChildren<Deets.InputFieldView>().FirstOrDefault(f => f.InputField.text == name)) != null, 1000, 10), Shown(inspector));
        return field;
    }

    [Fact]
    public void AViewStateAndASequenceChosenInTheirWindowsAreRenamedFromTheirPanelsAndTheNamesSent()
    {
        var (tenantId, projectGuid) = Open("Views");
        ProgramRun.WaitForMap();
        var views = ViewStateTests.Window<ViewStatesMenuInstaller>();
        // The test expects the new view state to be named "View State 1" and the new sequence
        // "Sequence".
        views.Actions.NamedActions.Single(a => a.Name == "Create New View State").Action.Invoke();
        Type(Choose(views, "View State 1", "View State"), "Gate");
        Assert.True(HeadlessPlayer.RunUntil(() => views.Model.Items.Any(i => i.Name == "Gate"), 1000, 10));

        var sequences = ViewStateTests.Window<SequencesMenuInstaller>();
        sequences.Actions.NamedActions.Single(a => a.Name == "Create New Sequence").Action.Invoke();
        Type(Choose(sequences, "Sequence", "Sequence"), "Approach");
        Assert.True(HeadlessPlayer.RunUntil(() => sequences.Model.Items.Any(i => i.Name == "Approach"), 1000, 10));

        var sent = ProgramRun.Events(Email, tenantId, projectGuid).Select(e => (string)e["Key"]).ToArray();
        // Each rename must appear as a key under its kind ending in "/rename".
        Assert.Contains(sent, k => k.Contains("/viewstate/") && k.EndsWith("/rename"));
        Assert.Contains(sent, k => k.Contains("/sequence/") && k.EndsWith("/rename"));
    }

    [Fact]
    public void AnXrViewsGroundAnchorMovesFromItsTransformPanelAndItsModelsVisibilitySetTakesTheQualityChosenInItsPanel()
    {
        var tenantId = ProgramRun.CreateTenant(Email, "h14insp Xr");
        var projectGuid = ProgramRun.CreateProject(Email, tenantId, "h14insp Xr Site");
        var modelGuid = ProgramRun.PlaceModel(Email, tenantId, projectGuid, "Tower.trb");
        ProgramRun.OpenProject(Email, tenantId, "h14insp Xr Site");
        ProgramRun.WaitForMap();
        var tower = ProgramRun.WaitForModel(modelGuid);
        var editor = SequenceJobsTests.CreateXrView();
        var active = Injector.Resolve<IActiveArView>();
        editor.SelectGroundButton.onClick.Invoke();
        var anchor = Injector.Resolve<IArGroundAnchor>();
        // The anchor starts at (2, 0, 3). The transform panel then shows it, and typing 8 must
        // move its world x to within 1e-3 of 8.
        anchor.Position.Value = new Vector3(2, 0, 3).ToVbPosition();
        var inspector = Inspector();

        TypeGridX(inspector, "8");
        Assert.True(HeadlessPlayer.RunUntil(() => Mathf.Abs(anchor.Position.Value.ToWorldPosition().x - 8) < 1e-3f, 1000, 10), anchor.Position.Value.ToWorldPosition().ToString());

        VisibilitySet set = null;
        // Waits for the active view's visibility set for the placed model before selecting it.
        Assert.True(HeadlessPlayer.RunUntil(() => (set = active.CurrentVisibilitySets.FirstOrDefault(s => s.projectObjectGUID == modelGuid)) != null, 1000, 10));
        Injector.Resolve<ISelection>().ApplySelection(SelectionType.Set, set);
        Deets.DropdownFieldDataView quality = null;
        Assert.True(HeadlessPlayer.RunUntil(() => inspector.HasPanel("Visibility Set") && (quality = inspector.GetComponentInChildren<Deets.DropdownFieldDataView>()) != null, 1000, 10), Shown(inspector));
        // Picks the option by the enum's index, then expects simplify to hold that quality's
        // float.
        quality.DropdownField.value = EnumNames<VisibilitySetQuality>.GetIndex(VisibilitySetQuality.LowRendering);
        Assert.True(HeadlessPlayer.RunUntil(() => set.simplify == VisibilitySetQuality.LowRendering.ToFloat(), 1000, 10), set.simplify.ToString());
    }

    [Fact]
    public void ASelectedCameraKeyframesPanelUpdatesItToWhereTheCameraIsNowAndSendsIt()
    {
        var (tenantId, projectGuid) = Open("Keyframes");
        ProgramRun.WaitForMap();
        var window = ViewStateTests.Window<SequencesMenuInstaller>();
        window.Actions.NamedActions.Single(a => a.Name == "Create New Sequence").Action.Invoke();
        var data = Injector.Resolve<ISequencesDataController>();
        // Exactly one sequence, the one just created.
        Assert.True(HeadlessPlayer.RunUntil(() => data.Sequences.Count == 1, 1000, 10));
        var sequence = data.Sequences.Values.Single();
        // Opened in the editor, whose camera track's click keys the camera where it stands, and whose keyframe's click selects it.
        Injector.Resolve<IActiveSequence>().Value = sequence;
        var camera = Object.FindObjectOfType<MainCamera>().transform;
        camera.position = new Vector3(1, 2, 3);
        // A camera keyframe at the start time, taken from the camera at (1, 2, 3).
        data.Transform(sequence.guid, SequencesView.StartTime, VbTransformExtensions.From(camera.position));
        Assert.True(HeadlessPlayer.RunUntil(() => sequence.Positions.Count == 1, 1000, 10));
        Injector.Resolve<ISequenceKeyframeSelection>().ApplySelection(SelectionType.Set, new SequenceCameraKeyframe { DateTime = SequencesView.StartTime });
        var inspector = Inspector();
        Deets.LabelledButton update = null;
        Assert.True(HeadlessPlayer.RunUntil(() => inspector.HasPanel("Sequence Keyframe") && (update = inspector.GetComponentsInChildren<Deets.LabelledButton>().FirstOrDefault(b => b.Text == "Update Keyframe")) != null, 1000, 10), Shown(inspector));

        // The camera is moved before the click, so the keyframe must follow it to (4, 5, 6).
        camera.position = new Vector3(4, 5, 6);
        update.Click();
        // Still one keyframe, within 0.01 of the new point.
        Assert.True(HeadlessPlayer.RunUntil(() => sequence.Positions.Count == 1 && Vector3.Distance(sequence.Positions[0].Position.ToWorldPosition(), new Vector3(4, 5, 6)) < 0.01f, 1000, 10));
        // Split('/') on "{project}/sequence/{guid}/transform" gives the action at index 3. The
        // update appears as transformremove then transform.
        Assert.True(HeadlessPlayer.RunUntil(() => ProgramRun.Events(Email, tenantId, projectGuid).Select(e => (string)e["Key"]).Where(k => k.Contains("/sequence/")).Select(k => k.Split('/')[3])
            .SequenceEqual(new[] { "new", "transform", "transformremove", "transform" }), 1000, 10));
    }
}
