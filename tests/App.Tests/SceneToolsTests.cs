using System;
using System.Linq;
using Quanovia.Runtime.Common;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// In the project scene as the start builds it: selection, the selection
/// inspector, the transform gizmo, shape tools, measurements, sectioning, annotations and the camera.
/// </summary>
public class SceneToolsTests : IDisposable
{
    const string Email = "k14a.tools@example.com";

    public void Dispose() => ProgramRun.Close();

    /// <summary>Opens a project in which another user's program placed the tower model; the placed object.</summary>
    static (int tenantId, string projectGuid, IProjectObject tower) OpenWithTower(string tenant, string project, params IEventData[] others)
    {
        var tenantId = ProgramRun.CreateTenant(Email, tenant);
        var projectGuid = ProgramRun.CreateProject(Email, tenantId, project);
        var guid = ProgramRun.PlaceModel(Email, tenantId, projectGuid, "Tower.trb");
        if (others.Length > 0)
            LicensedSignIn.Post(ProgramRun.Backend, LicensedSignIn.Token(Email), $"api/tenants/{tenantId}/events", others.Select(o => o.BuildEvent(projectGuid, Guid.NewGuid().ToString())));
        ProgramRun.OpenProject(Email, tenantId, project);
        var tower = ProgramRun.WaitForModel(guid);
        return (tenantId, projectGuid, tower);
    }

    /// <summary>A point on the model's first face, with the main camera turned to look at it from ten metres.</summary>
    static void OpenEmptyProject(string tenant, string project)
    {
        var tenantId = ProgramRun.CreateTenant(Email, tenant);
        ProgramRun.CreateProject(Email, tenantId, project);
        ProgramRun.OpenProject(Email, tenantId, project);
        ProgramRun.WaitForMap();
    }

    /// <summary>A window's action button, then clicks at screen points and the Return key, with frames for the tool to
    /// start and end.</summary>
    static void Use(string menu, string button, params string[] steps)
    {
        ProgramRun.Show(menu);
        ProgramRun.Command($"click {menu}/Actions/ContentRoot/ButtonTemplate(Clone)/Button{button}");
        HeadlessPlayer.Frames(5);
        foreach (var step in steps) ProgramRun.Command($"{(step == "return" ? "key" : "click")} {step}");
        HeadlessPlayer.Frames(10);
    }

    static Vector3 AimAt(IProjectObject model)
    {
        var collider = model.ColliderToRenderer.Keys.OfType<MeshCollider>().First(c => c.sharedMesh != null && c.sharedMesh.triangles.Length >= 3);
        var (v, t) = (collider.sharedMesh.vertices, collider.sharedMesh.triangles);
        Vector3 a = collider.transform.TransformPoint(v[t[0]]), b = collider.transform.TransformPoint(v[t[1]]), c = collider.transform.TransformPoint(v[t[2]]);
        var point = (a + b + c) / 3;
        var camera = Camera.main.transform;
        camera.position = point + Vector3.Cross(b - a, c - a).normalized * 10;
        camera.LookAt(point);
        return point;
    }

    /// <summary>The user's left click at a screen point, or drag from it to another, with the start's commands.</summary>
    internal static void Pointer(Vector2 down, Vector2? up = null) =>
        ProgramRun.Command(up is { } to ? (FormattableString)$"drag {down.x} {down.y} {to.x - down.x} {to.y - down.y}" : $"click {down.x} {down.y}");

    static void PressWith(KeyCode modifier, KeyCode key)
    {
        Input.PressKey(modifier);
        Input.PressKey(key);
        HeadlessPlayer.Frame();
        Input.ReleaseKey(key);
        Input.ReleaseKey(modifier);
        HeadlessPlayer.Frame();
    }

    [Fact]
    public void AClickSelectsAndTintsAModelAClickOnItPicksItsPartCtrlDClearsAndASpaceDragMarqueeSelectsIt()
    {
        var (_, _, tower) = OpenWithTower("k14a Select", "k14a Yard");
        var selection = Injector.Resolve<ISelection>();
        var point = AimAt(tower);
        var screen = (Vector2)Camera.main.WorldToScreenPoint(point);

        Pointer(screen);
        Assert.Equal(new ISelectable[] { tower }, selection.ToArray());
        Assert.Equal(SubObjectRenderFlags.Selected, tower.SubObjectRenderFlags.TextureData[0] & SubObjectRenderFlags.Selected);
        Assert.True(HeadlessPlayer.RunUntil(() => Injector.Resolve<ISelectionContextActions>().Any(a => a.Name == "Remove Selection"), 100, 10));

        // A second click on the selected model picks the clicked part: the bounds shrink to it.
        Pointer(screen);
        Assert.True(Injector.Resolve<ISubSelection>().TryGet(tower, out var parts));
        Assert.NotEmpty(parts.SelectedIds);
        Assert.True(Injector.Resolve<ISelectionBounds>().TryGetBounds(out var bounds));
        Assert.True(bounds.SqrDistance(point) < 1e-4f, bounds + " " + point);

        PressWith(KeyCode.LeftControl, KeyCode.D);
        Assert.Empty(selection);
        Assert.Equal(0, tower.SubObjectRenderFlags.TextureData[0] & SubObjectRenderFlags.Selected);

        // Space held, a drag over the whole view (the camera turned to the model again: it has run frames since).
        ProgramRun.Command($"hold space");
        HeadlessPlayer.Frame();
        AimAt(tower);
        Pointer(Vector2.zero, new Vector2(Screen.width, Screen.height));
        ProgramRun.Command($"release space");
        HeadlessPlayer.Frame();
        Assert.Equal(new ISelectable[] { tower }, selection.ToArray());
    }

    [Fact]
    public void AnArrowKeyBumpsTheSelectedModelByThePreferenceAndSendsItsTransformOnlyInMoveMode()
    {
        var (tenantId, projectGuid, tower) = OpenWithTower("k14a Bump", "k14a Berth");
        Pointer(Camera.main.WorldToScreenPoint(AimAt(tower)));
        var gizmo = Injector.Resolve<RuntimeGizmos.ITransformGizmo>();
        Assert.True(HeadlessPlayer.RunUntil(() => gizmo.HasSelection, 100, 10));
        Injector.Resolve<IPreferences>().Bump.Value = 2;
        var start = tower.transform.position;

        Input.TapKey(KeyCode.RightArrow);
        HeadlessPlayer.Frames(2);
        Assert.Equal(start + new Vector3(2, 0, 0), tower.transform.position);
        // Two metres east, as the model's geographic position.
        Newtonsoft.Json.Linq.JToken sent = null;
        Assert.True(HeadlessPlayer.RunUntil(() => (sent = ProgramRun.Events(Email, tenantId, projectGuid).LastOrDefault(e => (string)e["Key"] == $"{projectGuid}/object/{tower.Data.GUID}/transform")) != null, 1000, 10));
        Assert.Equal(2 / 111319.49, (double)Newtonsoft.Json.Linq.JObject.Parse((string)sent["DataJson"])["Transform"]["Position"]["Longitude"], 1e-7);

        // In rotate mode the arrow keys are left to others.
        Injector.Resolve<ITransformGizmoMode>().Type.Value = RuntimeGizmos.TransformType.Rotate;
        Input.TapKey(KeyCode.UpArrow);
        HeadlessPlayer.Frames(2);
        Assert.Equal(start + new Vector3(2, 0, 0), tower.transform.position);
        Injector.Resolve<ITransformGizmoMode>().Type.Value = RuntimeGizmos.TransformType.Move;
        Injector.Resolve<IPreferences>().Bump.Value = 0.5f;

        // Ctrl+1 turns snapping off and on.
        var snap = Injector.Resolve<ISnapSettings>().Enabled;
        var was = snap.Value;
        PressWith(KeyCode.LeftControl, KeyCode.Alpha1);
        Assert.Equal(!was, snap.Value);
        PressWith(KeyCode.LeftControl, KeyCode.Alpha1);
        Assert.Equal(was, snap.Value);
    }

    [Fact]
    public void AScreenshotOfTheSceneIsWrittenAsAPngNamedAfterTheProjectIntoTheScreenshotFolderPickedInTheFolderLocations()
    {
        OpenWithTower("k14a Shot", "k14a Mole");
        var folder = System.IO.Directory.CreateTempSubdirectory("k14a").FullName;
        var saved = LorsaniaFoldersBuilder.ScreenshotFolder.Value;
        LorsaniaFoldersBuilder.ScreenshotFolder.Value = System.IO.Path.Combine(folder, "gone");
        var button = Object.FindObjectOfType<CameraScreenshotButton>().Button.gameObject;
        try
        {
            // A folder that is not there: the button says so and opens the folder locations, where the user picks one.
            EventSystem.Ensure().Click(button);
            Assert.NotNull(ProgramRun.Popup("Cannot Take Screenshot"));
            var locations = Object.FindObjectOfType<FolderLocationView>();
            Assert.Equal("Folder Locations", locations.GetComponent<WinDocky.PopupContent>().Window.Title);
            UnityFileBrowser.FileBrowser.QueueAnswer(folder);
            EventSystem.Ensure().Click(locations.ScreenshotFolder.OpenPickerButton.gameObject);
            Assert.Equal(folder, LorsaniaFoldersBuilder.ScreenshotFolder.Value);
            EventSystem.Ensure().Click(button);
            string[] files = null;
            Assert.True(HeadlessPlayer.RunUntil(() => (files = System.IO.Directory.GetFiles(folder)).Length == 1, 100, 10));
            Assert.StartsWith("k14a Mole_", System.IO.Path.GetFileName(files[0]));
            Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, System.IO.File.ReadAllBytes(files[0]).Take(4));
        }
        finally
        {
            LorsaniaFoldersBuilder.ScreenshotFolder.Value = saved;
            System.IO.Directory.Delete(folder, true);
        }
    }

    [Fact]
    public void OrbitModeShowsTheSceneOrthographicAndNormalModeInPerspective()
    {
        OpenWithTower("k14a Camera", "k14a Jetty");
        var mode = Injector.Resolve<ICameraMode>();
        mode.ControlMode.Value = CameraControlMode.Orbit;
        mode.IsOrthographic.Value = true;
        Assert.True(Camera.main.orthographic);
        Assert.True(Camera.main.GetComponent<OrbitCamera>().enabled);
        mode.ControlMode.Value = CameraControlMode.Normal;
        Assert.False(Camera.main.orthographic);
        Assert.False(Camera.main.GetComponent<OrbitCamera>().enabled);
    }

    [Fact]
    public void AnotherUsersDistanceMeasurementShowsItsLengthsAndIsRemovedWithTheDeleteKey()
    {
        var tenantId = ProgramRun.CreateTenant(Email, "k14a Measure");
        var projectGuid = ProgramRun.CreateProject(Email, tenantId, "k14a Groyne");
        var guid = Guid.NewGuid().ToString();
        LicensedSignIn.Post(ProgramRun.Backend, LicensedSignIn.Token(Email), $"api/tenants/{tenantId}/events", new[] { ((IEventData)new MeasurementCreateDistanceData("Span", new VBColor32(255, 0, 0, 255),
            new System.Collections.Generic.HashSet<int>(), new VbTransform(new VbPosition(0, 0, 0), VbRotation.Default), new System.Collections.Generic.List<Vector3> { Vector3.zero, new Vector3(3, 4, 0) })).BuildEvent(projectGuid, guid) });
        ProgramRun.OpenProject(Email, tenantId, "k14a Groyne");
        var measurements = ((VALVIDEX.MeasurementController)Injector.Resolve<IMeasurementController>()).GuidToMeasurement;
        Assert.True(HeadlessPlayer.RunUntil(() => measurements.ContainsKey(guid), 1000, 10));
        Assert.Equal(new[] { "~5mD", "~3mX", "~4mY", "~0mZ" }, measurements[guid].UIItems.Select(i => string.Join("", ((Component)i).GetComponentsInChildren<TMPro.TMP_Text>(true).Select(t => t.text))));

        Injector.Resolve<ISelection>().ApplySelection(SelectionType.Set, measurements[guid].Data);
        Input.TapKey(KeyCode.Delete);
        HeadlessPlayer.Frames(2);
        UserInputView dialog = null;
        Assert.True(HeadlessPlayer.RunUntil(() => (dialog = Object.FindObjectsOfType<UserInputView>().FirstOrDefault(p => p.AcceptButton != null)) != null, 1000, 10));
        Assert.Equal("Delete Span?", dialog.Title);
        dialog.AcceptButton.Click();
        Assert.True(HeadlessPlayer.RunUntil(() => !measurements.ContainsKey(guid), 1000, 10));
        Assert.Contains($"{projectGuid}/measurement/{guid}/remove", ProgramRun.Events(Email, tenantId, projectGuid).Select(e => (string)e["Key"]));
    }

    [Fact]
    public void AnnotationsAreListedSortedAndFilteredCreatedOnTheModelEditedLinkedMovedAndDeletedWithTheirEvents()
    {
        AnnotationCreateData Note(string title, byte red) => new() { title = title, description = "", color = new VBColor32(red, 0, 255, 255), fontSize = 12, taskId = int.MinValue, vbPosition = new VbPosition(0, 0, 0) };
        var (tenantId, projectGuid, tower) = OpenWithTower("k14c Notes", "k14c Quay", Note("Zinc", 0), Note("Apron", 255));
        ProgramRun.Show("AnnotationsMenu");
        var menu = Object.FindObjectsOfType<SelectableMenuDeets>().Single(m => m.name == "AnnotationsMenu");
        string Rows() => string.Join(",", ProgramRun.Rows(menu));
        string[] Sent() => ProgramRun.Events(Email, tenantId, projectGuid).Select(e => (string)e["Key"]).Where(k => k.Contains("/annotation/")).Select(k => k.Split('/')[^1]).ToArray();
        // Listed by colour (blue before magenta), then by name.
        Assert.True(HeadlessPlayer.RunUntil(() => Rows() == "Zinc,Apron", 1000, 10), Rows());
        menu.SortComparers.ToggleFilter.GetComponentsInChildren<TBSortToggle>().Where(t => t != menu.SortComparers.ToggleFilter.TemplateToggle).ElementAt(1).State.Value = TBSortToggle.SortState.Ascending;
        Assert.True(HeadlessPlayer.RunUntil(() => Rows() == "Apron,Zinc", 1000, 10), Rows());

        // A programme of one task, made active: no note is in it yet.
        var programmes = ProgramRun.CreateProgramme(1);
        Injector.Resolve<IActiveTask>().Value = programmes.IncludedTasks[0];
        menu.ToggleFilters.ToggleFilter.GetComponentsInChildren<TBToggle>().Where(t => t != menu.ToggleFilters.ToggleFilter.TemplateToggle).ElementAt(1).isOn = true;
        Assert.True(HeadlessPlayer.RunUntil(() => Rows() == "", 1000, 10), Rows());

        // Create: the menu's action, then a click on the model places the note there, in the active task, and selects it.
        var point = AimAt(tower);
        menu.Actions.GetComponentsInChildren<Deets.LabelledButton>().Single(b => b.Text == "Create Annotation").Click();
        Pointer(Camera.main.WorldToScreenPoint(point));
        var selection = Injector.Resolve<ISelection>();
        Assert.True(HeadlessPlayer.RunUntil(() => selection.OfType<AnnotationPC>().Any(), 1000, 10), string.Join(",", Sent()));
        var note = selection.OfType<AnnotationPC>().Single();
        Assert.True((note.Object.GetPosition() - point).magnitude < 1e-3f, note.Object.GetPosition() + " " + point);
        Assert.True(HeadlessPlayer.RunUntil(() => Rows() == "New Annotation", 1000, 10), Rows());

        // Edit: the inspector's title field and its Apply button.
        var inspector = InspectorTests.SelectionInspector();
        Deets.InputFieldView title = null;
        Assert.True(HeadlessPlayer.RunUntil(() => (title = inspector.GetComponentsInChildren<Deets.InputFieldView>().FirstOrDefault(f => f.Field.Name == "Title")) != null, 1000, 10));
        title.InputField.text = "Crane base";
        title.InputField.onEndEdit.Invoke("Crane base");
        Deets.LabelledButton apply = null;
        Assert.True(HeadlessPlayer.RunUntil(() => (apply = inspector.GetComponentsInChildren<Deets.LabelledButton>().FirstOrDefault(b => b.Text == "Apply")) != null, 1000, 10));
        apply.Click();
        Assert.True(HeadlessPlayer.RunUntil(() => Rows() == "Crane base", 1000, 10), Rows());

        // Move: an arrow key bumps the selected note.
        var at = note.Object.GetPosition();
        Input.TapKey(KeyCode.RightArrow);
        Assert.True(HeadlessPlayer.RunUntil(() => Sent().Contains("transform"), 1000, 10), string.Join(",", Sent()));
        Assert.NotEqual(at, note.Object.GetPosition());

        // Link: another note, picked in the menu, joins the active task through the context menu.
        menu.ToggleFilters.ToggleFilter.GetComponentsInChildren<TBToggle>().Where(t => t != menu.ToggleFilters.ToggleFilter.TemplateToggle).ElementAt(0).isOn = true;
        Assert.True(HeadlessPlayer.RunUntil(() => Rows() == "Apron,Crane base,Zinc", 1000, 10), Rows());
        menu.Model.Items.Single(i => i.Name == "Zinc").Click();
        Assert.True(HeadlessPlayer.RunUntil(() => Injector.Resolve<ISelectionContextActions>().Any(a => a.Name == "Add Annotation to Task"), 1000, 10));
        Injector.Resolve<ISelectionContextActions>().First(a => a.Name == "Add Annotation to Task").Action();
        menu.ToggleFilters.ToggleFilter.GetComponentsInChildren<TBToggle>().Where(t => t != menu.ToggleFilters.ToggleFilter.TemplateToggle).ElementAt(1).isOn = true;
        Assert.True(HeadlessPlayer.RunUntil(() => Rows() == "Crane base,Zinc", 1000, 10), Rows());

        // Delete: the Delete key and the dialog.
        selection.ApplySelection(SelectionType.Set, note);
        Input.TapKey(KeyCode.Delete);
        UserInputView dialog = null;
        Assert.True(HeadlessPlayer.RunUntil(() => (dialog = Object.FindObjectsOfType<UserInputView>().FirstOrDefault(p => p.AcceptButton != null)) != null, 1000, 10));
        dialog.AcceptButton.Click();
        Assert.True(HeadlessPlayer.RunUntil(() => Rows() == "Zinc", 1000, 10), Rows());
        Assert.Equal(new[] { "new", "new", "new", "update", "transform", "set-tasks", "remove" }, Sent());
    }

    /// <summary>A location marker, a note and a polygon zone placed by clicks on the map, seen from straight
    /// above, are each selected by a click on them, after a click on bare ground has cleared the selection; Delete then
    /// removes the zone.</summary>
    [Fact]
    public void PlacedMarkersNotesAndPolygonZonesAreSelectedByAClickOnThem()
    {
        var tenantId = ProgramRun.CreateTenant(Email, "h36 Pick");
        ProgramRun.CreateProject(Email, tenantId, "h36 Pier");
        ProgramRun.OpenProject(Email, tenantId, "h36 Pier");
        ProgramRun.WaitForMap();
        var selection = Injector.Resolve<ISelection>();
        ProgramRun.Show("XRViewsMenu");
        ProgramRun.Command($"click XRViewsMenu/Actions/ContentRoot/ButtonTemplate(Clone)/Button");
        ProgramRun.Show("LocationMarkersMenu");
        ProgramRun.Command($"click LocationMarkersMenu/Actions/ContentRoot/ButtonTemplate(Clone)/Button#2");
        ProgramRun.Command($"click 1100 500");
        ProgramRun.Show("AnnotationsMenu");
        ProgramRun.Command($"click AnnotationsMenu/Actions/ContentRoot/ButtonTemplate(Clone)/Button");
        ProgramRun.Command($"click 800 400");
        Assert.True(HeadlessPlayer.RunUntil(() => selection.OfType<AnnotationPC>().Any(), 1000, 10));
        // The zone's tool (it starts in a few frames), its corners, Return, and a height click just beyond the last corner.
        ProgramRun.Show("WorkZonesMenu");
        ProgramRun.Command($"click WorkZonesMenu/Actions/ContentRoot/ButtonTemplate(Clone)/Button#3");
        HeadlessPlayer.Frames(5);
        foreach (var at in new[] { "1250 650", "1450 650", "1350 800", "1353 802" })
        {
            ProgramRun.Command($"click {at}");
            if (at == "1350 800") ProgramRun.Command($"key return");
        }
        var zones = Injector.Resolve<IWorkZoneDataController>().PolygonZones;
        Assert.True(HeadlessPlayer.RunUntil(() => zones.Count == 1, 1000, 10));

        foreach (var (at, type) in new[] { ("1100 500", typeof(LocationMarker)), ("800 400", typeof(AnnotationPC)), ("1350 700", typeof(PolygonZoneData)) })
        {
            ProgramRun.Command($"click 600 700");
            Assert.Empty(selection);
            ProgramRun.Command($"click {at}");
            Assert.IsType(type, selection.SingleOrDefault());
        }
        ProgramRun.Command($"key Delete");
        UserInputView dialog = null;
        Assert.True(HeadlessPlayer.RunUntil(() => (dialog = ProgramRun.Popup("Delete Polygon Zone 1?")) != null, 1000, 10));
        ProgramRun.Click(dialog, "Delete");
        Assert.True(HeadlessPlayer.RunUntil(() => zones.Count == 0, 1000, 10));
    }

    /// <summary>After an unfinished area measurement, refused at Return, is discarded (Escape, Exit), the
    /// distance, path and polygon zone tools each draw their shape on the map.</summary>
    [Fact]
    public void AfterADiscardedMeasurementTheDistancePathAndZoneToolsDraw()
    {
        OpenEmptyProject("h44 Discard", "h44 Slip");
        Use("MeasurementsMenu", "#2", "1250 650", "1450 650", "return");
        ProgramRun.Command($"key escape");
        UserInputView dialog = null;
        Assert.True(HeadlessPlayer.RunUntil(() => (dialog = ProgramRun.Popup("Exit Current Tool?")) != null, 1000, 10));
        ProgramRun.Click(dialog, "Exit");
        Use("MeasurementsMenu", "", "1250 650", "1450 650");
        Use("PathsMenu", "", "1250 650", "1450 650", "1350 800", "return");
        Use("WorkZonesMenu", "#3", "1250 650", "1450 650", "1350 800", "return", "1353 802");
        var measurements = (VALVIDEX.MeasurementDataController)Injector.Resolve<IMeasurementDataController>();
        Assert.True(HeadlessPlayer.RunUntil(() => measurements.Distances.Count == 1 && Injector.Resolve<IPathDataController>().AllPaths.Count == 1
            && Injector.Resolve<IWorkZoneDataController>().PolygonZones.Count == 1, 1000, 10));
        Assert.Empty(measurements.SurfaceAreas);
    }

    /// <summary>While a distance is drawn, Escape in the distance typed at the pointer cancels the typing only;
    /// the next Escape asks whether to exit the tool.</summary>
    [Fact]
    public void EscapeInATypedDistanceCancelsOnlyTheTypingAndTheNextEscapeAsksToExitTheTool()
    {
        OpenEmptyProject("h74 Escape", "h74 Ness");
        Use("MeasurementsMenu", "", "1250 650");
        var typed = Object.FindObjectOfType<ContextualInput>().InputField.Input;
        Input.TapKey(KeyCode.Alpha2);
        HeadlessPlayer.Frames(2);
        Assert.True(typed.isFocused && typed.text == "2", typed.text);

        Input.TapKey(KeyCode.Escape);
        HeadlessPlayer.Frames(5);
        Assert.False(typed.isFocused);
        Assert.Null(ProgramRun.Popup("Exit Current Tool?"));
        Input.TapKey(KeyCode.Escape);
        Assert.True(HeadlessPlayer.RunUntil(() => ProgramRun.Popup("Exit Current Tool?") != null, 100, 10));
    }

    /// <summary>A polygon zone's outline of three corners closes with a click back on its first corner, and the
    /// height click after it makes the zone.</summary>
    [Fact]
    public void APolygonZonesOutlineClosesWithAClickOnItsFirstCorner()
    {
        OpenEmptyProject("h74 Close", "h74 Berth");
        Use("WorkZonesMenu", "#3", "1250 650", "1450 650", "1350 800", "1250 650", "1253 652");
        var zones = Injector.Resolve<IWorkZoneDataController>().PolygonZones;
        Assert.True(HeadlessPlayer.RunUntil(() => zones.Count == 1, 1000, 10));
    }

    /// <summary>The box zone's toggle starts the box tool with its controls shown; Escape cancels it, which
    /// turns the toggle off.</summary>
    [Fact]
    public void TheBoxZoneToggleStartsTheBoxToolAndEscapeCancelsIt()
    {
        OpenWithTower("k14c Zones", "k14c Quay");
        var tools = Injector.Resolve<IToolController>();
        var shapeTools = Injector.Resolve<IShapeTools>();
        shapeTools.UsingBoxTool.Value = true;
        Assert.True(HeadlessPlayer.RunUntil(() => tools.CurrentTool is BoxTool, 1000, 10));
        Assert.True(Injector.Resolve<IShapeToolState>().IsToolActive.Value);
        Input.TapKey(KeyCode.Escape);
        Assert.True(HeadlessPlayer.RunUntil(() => tools.CurrentTool == null && !shapeTools.UsingBoxTool.Value, 1000, 10));
        Assert.False(Injector.Resolve<IShapeToolState>().IsToolActive.Value);
    }

    /// <summary>The sun settings' auto rotation puts the sun where it stands at the project's place at the
    /// timeline's time, and locks the manual rotation.</summary>
    [Fact]
    public void TheSunsAutoRotationPutsItWhereItStandsAtTheProjectsPlaceAndTime()
    {
        var tenantId = ProgramRun.CreateTenant(Email, "k29 Sun");
        // Another user's program made the project in Sydney, where the midday sun stands in the north.
        var guid = Guid.NewGuid().ToString();
        LicensedSignIn.Post(ProgramRun.Backend, LicensedSignIn.Token(Email), $"api/tenants/{tenantId}/events",
            new[] { new ProjectCreateData { guid = guid, name = "k29 Cove", createUserId = Email, latitude = -33.9, longitude = 151.2 }.BuildEvent(guid, guid) });
        ProgramRun.OpenProject(Email, tenantId, "k29 Cove");
        ProgramRun.CreateProgramme(1);
        var timeline = Injector.Resolve<IProjectTimeline>();
        var day = timeline.ProjectDateRange.Value.StartDateTime.Date;
        timeline.CurrentDateTime.Value = day.AddHours(12);
        var settings = Object.FindObjectOfType<VALVIDEX.SunSettingsView>().ItemView;
        Assert.True(settings.TryGetActiveField("Sun Auto Rotation", out var auto));
        Assert.True(settings.TryGetActiveField("Sun Manual Rotation", out var manual));
        EventSystem.Ensure().Click(((Deets.ToggleFieldView)auto).Toggle.gameObject);
        // The setting is the process's preference: it goes back off for the next test.
        try
        {
            Assert.False(manual.FieldIsInteractable);
            var sun = Object.FindObjectOfType<Sun>();
            Assert.True(HeadlessPlayer.RunUntil(() => sun.Position.Altitude > 0 && (sun.Position.Azimuth < 20 || sun.Position.Azimuth > 340), 1000, 10), $"{sun.Position.Altitude} {sun.Position.Azimuth}");
            // At eight in the morning it stands low in the east.
            timeline.CurrentDateTime.Value = day.AddHours(8);
            Assert.True(HeadlessPlayer.RunUntil(() => sun.Position.Altitude is > 0 and < 45 && sun.Position.Azimuth is > 45 and < 120, 1000, 10), $"{sun.Position.Altitude} {sun.Position.Azimuth}");
        }
        finally { Injector.Resolve<ISunSettings>().Auto.Value = false; }
    }
}
