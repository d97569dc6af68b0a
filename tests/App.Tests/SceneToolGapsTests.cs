using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using RuntimeGizmos;
using UnityEngine;
using UnityEngine.EventSystems;
using VALVIDEX.Utility;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// In the project scene as the start builds it: the marquee within a selected model's parts;
/// the gizmo's space and pivot toggles with the preferences' translation snap; the distance and area measurement tools;
/// a measurement another user's program removed and put back;
/// the preferences' field of view and zoom sensitivity, the orbit camera and the default camera location's buttons.
/// </summary>
public class SceneToolGapsTests : IDisposable
{
    const string Email = "h14aud.gaps@example.com";

    public void Dispose() => ProgramRun.Close();

    /// <summary>Opens a project in which another user's program placed the tower model; the placed object.</summary>
    static (int tenantId, string projectGuid, IProjectObject tower) OpenWithTower(string tenant, string project)
    {
        var tenantId = ProgramRun.CreateTenant(Email, tenant);
        var projectGuid = ProgramRun.CreateProject(Email, tenantId, project);
        var guid = ProgramRun.PlaceModel(Email, tenantId, projectGuid, "Tower.trb");
        ProgramRun.OpenProject(Email, tenantId, project);
        var tower = ProgramRun.WaitForModel(guid);
        ProgramRun.WaitForMap();
        return (tenantId, projectGuid, tower);
    }

    /// <summary>The corners of the model's broadest triangle (its meshes are built on worker threads, so which comes first
    /// varies), or of the part's, with the main camera looking straight at its middle from twice its width.</summary>
    static Vector3[] AimAtBroadestFace(IProjectObject model, Renderer part = null)
    {
        var corners = model.ColliderToRenderer.Where(p => part == null || p.Value == part).Select(p => p.Key).OfType<MeshCollider>().Where(c => c.sharedMesh != null).SelectMany(c => c.sharedMesh.triangles.Chunk(3)
            .Select(t => t.Select(i => c.transform.TransformPoint(c.sharedMesh.vertices[i])).ToArray()))
            .MaxBy(f => Vector3.Cross(f[1] - f[0], f[2] - f[0]).magnitude / Mathf.Max((f[1] - f[0]).magnitude, (f[2] - f[1]).magnitude, (f[0] - f[2]).magnitude));
        var middle = (corners[0] + corners[1] + corners[2]) / 3;
        var size = Mathf.Max((corners[1] - corners[0]).magnitude, (corners[2] - corners[0]).magnitude);
        Camera.main.transform.position = middle + Vector3.Cross(corners[1] - corners[0], corners[2] - corners[0]).normalized * size * 2;
        Camera.main.transform.LookAt(middle);
        return corners;
    }

    /// <summary>Space held, a marquee drag between two screen points.</summary>
    static void Marquee(Vector2 from, Vector2 to)
    {
        ProgramRun.Command($"hold space");
        SceneToolsTests.Pointer(from, to);
        ProgramRun.Command($"release space");
        HeadlessPlayer.Frame();
    }

    /// <summary>With a model selected the marquee picks its parts: a small box round a point of its wall
    /// (its mapped part) picks the wall's instances; a box off the model picks none, which leaves nothing selected.</summary>
    [Fact]
    public void WithAModelSelectedTheMarqueePicksThePartsWithinItsBox()
    {
        var (_, _, tower) = OpenWithTower("h14aud Parts", "h14aud Quay");
        var wall = Enumerable.Range(0, tower.Renderers.Length).Single(i => tower.Data.ModelMapping.Mapping[i].Length > 0);
        var corners = AimAtBroadestFace(tower, tower.Renderers[wall]);
        var screen = (Vector2)Camera.main.WorldToScreenPoint((corners[0] + corners[1] + corners[2]) / 3);
        SceneToolsTests.Pointer(screen);
        Assert.Equal(new ISelectable[] { tower }, Injector.Resolve<ISelection>().ToArray());

        Marquee(screen - new Vector2(3, 3), screen + new Vector2(3, 3));
        Assert.True(Injector.Resolve<ISubSelection>().TryGet(tower, out var parts));
        Assert.Equal(tower.Data.ModelMapping.Mapping[wall].Select(m => m.instanceId).Distinct().OrderBy(i => i), parts.SelectedIds.OrderBy(i => i));
        Marquee(Vector2.zero, new Vector2(3, 3));
        Assert.Empty(parts.SelectedIds);
        Assert.Empty(Injector.Resolve<ISelection>());
    }

    /// <summary>The preferences' Translation Snap typed as 2 and the gizmo toggles set to world space
    /// and the selection's centre (its type toggles turn each other off): a drag along the world's right handle, from the centre of the turned model's bounds, moves
    /// it along the world's x axis in 2 m steps and sends its transform; the field of view slider sets the camera's.</summary>
    [Fact]
    public void ThePreferencesStepAndTheGizmoToggleForWorldSpaceAtTheCentreMoveTheTurnedModelAlongTheWorldsAxisInThoseSteps()
    {
        var (tenantId, projectGuid, tower) = OpenWithTower("h14aud Gizmo", "h14aud Wharf");
        var preferences = Injector.Resolve<IPreferences>();
        var mode = Injector.Resolve<ITransformGizmoMode>();
        var was = (preferences.Step.Value, preferences.CameraFov.Value, mode.Space.Value, mode.Pivot.Value);
        try
        {
            Injector.Resolve<IPreferencesPopup>().Show();
            PreferencesView view = null;
            Assert.True(HeadlessPlayer.RunUntil(() => (view = Object.FindObjectOfType<PreferencesView>()) != null, 1000, 10));
            view.Step.InputField.text = "2";
            view.Step.InputField.onEndEdit.Invoke("2");
            Assert.Equal(2f, preferences.Step.Value);
            view.CameraFov.value = 55;
            Assert.Equal(55f, Camera.main.fieldOfView);
            // A click beside the preferences lands on their blocker, which closes them.
            ProgramRun.Command($"click 1 1");

            var toggles = Object.FindObjectOfType<TransformGizmoModeView>();
            toggles.WorldOrLocalSpaceToggle.isOn = false;
            toggles.PivotOrCentreToggle.isOn = false;
            Assert.Equal((TransformSpace.World, TransformPivot.Center), (mode.Space.Value, mode.Pivot.Value));
            // One gizmo type at a time: Rotate turns Move off, and Move Rotate, each clicked at its point (they lay under
            // the world/local toggle), once the closed preferences' blocker has gone at the end of its frame.
            HeadlessPlayer.Frames(1);
            ProgramRun.ClickAt(toggles.RotateToggle);
            Assert.Equal((TransformType.Rotate, false), (mode.Type.Value, toggles.MoveToggle.isOn));
            ProgramRun.ClickAt(toggles.MoveToggle);
            Assert.False(toggles.RotateToggle.isOn);

            var model = tower.transform;
            model.rotation = Quaternion.AngleAxis(90, Vector3.up) * model.rotation;
            Injector.Resolve<ISelection>().Add(tower);
            Assert.True(HeadlessPlayer.RunUntil(() => Injector.Resolve<ITransformGizmo>().HasSelection, 100, 10));
            Assert.True(((ITransformableObject)tower).Renderers.TryGetBounds(out var bounds));
            var (centre, start) = (bounds.center, model.position);
            var camera = Camera.main.transform;
            camera.position = centre + new Vector3(30, 25, -50);
            camera.LookAt(centre);
            var onHandle = 0.2f * Vector3.Distance(camera.position, centre);
            GizmoDragTests.Drag(centre + Vector3.right * onHandle, centre + Vector3.right * (onHandle + 4.6f));
            Assert.True((model.position - (start + new Vector3(4, 0, 0))).magnitude < 1e-3f, model.position + " from " + start);
            Assert.True(HeadlessPlayer.RunUntil(() => ProgramRun.Events(Email, tenantId, projectGuid).Any(e => (string)e["Key"] == $"{projectGuid}/object/{tower.Data.GUID}/transform"), 1000, 10));
        }
        finally
        {
            (preferences.Step.Value, preferences.CameraFov.Value, mode.Space.Value, mode.Pivot.Value) = was;
        }
    }

    /// <summary>The measurements window's Create Distance starts the distance tool, whose two clicks
    /// on the model make a distance measurement, and its Create Surface Area the area tool, whose three clicks and Enter make
    /// a surface area, numbered in turn, each sent, labelled with its length or area and listed in the window; the visibility
    /// settings hide and show them.</summary>
    [Fact]
    public void TheDistanceAndAreaToolsClicksOnTheModelMakeLabelledMeasurementsWhichAreSent()
    {
        var (tenantId, projectGuid, tower) = OpenWithTower("h14aud Measure", "h14aud Mole");
        Injector.Resolve<IActiveTask>().Value = ProgramRun.CreateProgramme(1).IncludedTasks[0];
        var corners = AimAtBroadestFace(tower);
        var middle = (corners[0] + corners[1] + corners[2]) / 3;
        var points = corners.Select(c => Vector3.Lerp(middle, c, 0.6f)).ToArray();
        var tools = Injector.Resolve<IShapeTools>();
        var data = (VALVIDEX.MeasurementDataController)Injector.Resolve<IMeasurementDataController>();
        var shown = ((VALVIDEX.MeasurementController)Injector.Resolve<IMeasurementController>()).GuidToMeasurement;
        string Label(string guid, int item) => string.Join("", ((Component)shown[guid].UIItems[item]).GetComponentsInChildren<TMPro.TMP_Text>(true).Select(t => t.text));
        string[] Sent() => ProgramRun.Events(Email, tenantId, projectGuid).Select(e => (string)e["Key"]).ToArray();

        ProgramRun.Show("MeasurementsMenu");
        var menu = Object.FindObjectsOfType<SelectableMenuDeets>().Single(m => m.name == "MeasurementsMenu");
        void Create(string action) => menu.Actions.GetComponentsInChildren<Deets.LabelledButton>().Single(b => b.Text == action).Click();
        Create("Create Distance");
        Assert.True(HeadlessPlayer.RunUntil(() => Injector.Resolve<IToolController>().CurrentTool is DistanceMeasurementTool, 1000, 10));
        SceneToolsTests.Pointer(Camera.main.WorldToScreenPoint(points[0]));
        SceneToolsTests.Pointer(Camera.main.WorldToScreenPoint(points[1]));
        Assert.True(HeadlessPlayer.RunUntil(() => data.Distances.Count == 1 && shown.ContainsKey(data.Distances.Keys.Single()), 1000, 10));
        var (distanceGuid, distance) = data.Distances.Single();
        Assert.Equal("Distance Measurement 1", distance.Name);
        Assert.True(Mathf.Abs(distance.Length - Vector3.Distance(points[0], points[1])) < 1e-2f, distance.Length + " " + Vector3.Distance(points[0], points[1]));
        Assert.Equal("~" + LocalisationUnits.Displaying.DisplayDistance(Math.Abs(distance.Length)) + "D", Label(distanceGuid, 0));
        Assert.False(tools.UsingDistanceTool.Value);

        Create("Create Surface Area");
        Assert.True(HeadlessPlayer.RunUntil(() => Injector.Resolve<IToolController>().CurrentTool is AreaMeasurementTool, 1000, 10));
        foreach (var point in points) SceneToolsTests.Pointer(Camera.main.WorldToScreenPoint(point));
        Input.TapKey(KeyCode.Return);
        Assert.True(HeadlessPlayer.RunUntil(() => data.SurfaceAreas.Count == 1 && shown.ContainsKey(data.SurfaceAreas.Keys.Single()), 1000, 10));
        var (areaGuid, area) = data.SurfaceAreas.Single();
        Assert.Equal("Area Measurement 2", area.Name);
        var expected = Vector3.Cross(points[1] - points[0], points[2] - points[0]).magnitude / 2;
        Assert.True(Mathf.Abs(area.SurfaceArea - expected) < expected * 0.05f, area.SurfaceArea + " " + expected);
        Assert.Equal("~" + LocalisationUnits.Displaying.DisplayArea(area.SurfaceArea) + "S", Label(areaGuid, 0));
        Assert.True(HeadlessPlayer.RunUntil(() => Sent().Any(k => k.Contains(distanceGuid)) && Sent().Any(k => k.Contains(areaGuid)), 1000, 10));
        Assert.Equal(new[] { "Area Measurement 2", "Distance Measurement 1" }, menu.Model.Items.Select(i => i.Name).OrderBy(n => n));
        // The visibility settings' measurements toggle hides them and shows them again.
        var settings = Object.FindObjectOfType<VisibilitySettingsView>();
        settings.MeasurementsToggle.isOn = false;
        Assert.False(shown[distanceGuid].Enabled || shown[areaGuid].Enabled);
        settings.MeasurementsToggle.isOn = true;
        Assert.True(shown[distanceGuid].Enabled && shown[areaGuid].Enabled);
    }

    /// <summary>Another user's program made a distance measurement, removed it and put it back: the project opened has
    /// it, shown in the scene and listed in the measurements window.</summary>
    [Fact]
    public void AMeasurementRemovedAndPutBackByAnotherUsersProgramIsInTheOpenedProject()
    {
        var tenantId = ProgramRun.CreateTenant(Email, "h4aud Restore");
        var projectGuid = ProgramRun.CreateProject(Email, tenantId, "h4aud Jetty");
        var measurement = Guid.NewGuid().ToString();
        LicensedSignIn.Post(ProgramRun.Backend, LicensedSignIn.Token(Email), $"api/tenants/{tenantId}/events", new IEventData[]
        {
            new Quanovia.Runtime.Common.MeasurementCreateDistanceData("Distance Measurement 1", new VBColor32(0, 0, 255, 75), new System.Collections.Generic.HashSet<int>(),
                new VbTransform(new VbPosition(0, 0, 0), VbRotation.Default), new System.Collections.Generic.List<Vector3> { new(0, 0, 0), new(4, 0, 0) }),
            new Quanovia.Runtime.Common.MeasurementRemoveData(true), new Quanovia.Runtime.Common.MeasurementRemoveData(false)
        }.Select(e => e.BuildEvent(projectGuid, measurement)));
        ProgramRun.OpenProject(Email, tenantId, "h4aud Jetty");
        ProgramRun.WaitForMap();
        var shown = ((VALVIDEX.MeasurementController)Injector.Resolve<IMeasurementController>()).GuidToMeasurement;
        Assert.True(HeadlessPlayer.RunUntil(() => shown.ContainsKey(measurement), 1000, 10));
        Assert.True(((VALVIDEX.MeasurementDataController)Injector.Resolve<IMeasurementDataController>()).Distances.ContainsKey(measurement));
        ProgramRun.Show("MeasurementsMenu");
        var menu = Object.FindObjectsOfType<SelectableMenuDeets>().Single(m => m.name == "MeasurementsMenu");
        Assert.Equal(new[] { "Distance Measurement 1" }, menu.Model.Items.Select(i => i.Name));
    }

    /// <summary>The default camera location's Set button asks, then sends the camera's place as the
    /// project's; its Go To button moves the camera away from elsewhere, and, pressed again there, back to that place.</summary>
    [Fact]
    public void TheDefaultLocationsSetButtonSendsTheCamerasPlaceAndGoToPressedTwiceReturnsThere()
    {
        var tenantId = ProgramRun.CreateTenant(Email, "h14aud Home");
        var projectGuid = ProgramRun.CreateProject(Email, tenantId, "h14aud Slip");
        ProgramRun.OpenProject(Email, tenantId, "h14aud Slip");
        ProgramRun.WaitForMap();
        var buttons = Object.FindObjectsOfType<DefaultCameraLocationButton>();
        var camera = Camera.main.transform;
        var home = camera.position += new Vector3(40, 25, -30);
        camera.rotation = Quaternion.Euler(35, 60, 0);

        buttons.Single(b => b.Function == DefaultCameraLocationButton.DefaultCameraLocationFunction.Set).Button.onClick.Invoke();
        UserInputView dialog = null;
        Assert.True(HeadlessPlayer.RunUntil(() => (dialog = ProgramRun.Popup("Set Default Camera Location")) != null, 1000, 10));
        ProgramRun.Click(dialog, "Set Default");
        var project = Injector.Resolve<IProjectControllerPC>();
        var sentAt = home.ToVbPosition();
        Assert.True(HeadlessPlayer.RunUntil(() => project.ProjectData.hasCameraTransform, 1000, 10));
        Assert.True(Vector3.Distance(project.ProjectData.transform.Position.ToWorldPosition(), home) < 1e-2f, project.ProjectData.transform.Position.ToWorldPosition() + " " + home);
        var sent = JObject.Parse((string)ProgramRun.Events(Email, tenantId).Last(e => ((string)e["Key"]).StartsWith(projectGuid) && ((string)e["Key"]).EndsWith("/transform"))["DataJson"]);
        Assert.Equal(sentAt.Longitude, (double)sent["Transform"]["Position"]["Longitude"], 1e-9);

        // Go To: to the camera's place kept for the project (none saved: the project's location), and, pressed there, to
        // the project's location.
        camera.position = home + new Vector3(500, 100, 200);
        var goTo = buttons.Single(b => b.Function == DefaultCameraLocationButton.DefaultCameraLocationFunction.GoTo).Button;
        var kept = Injector.Resolve<IViewStateSettings>().LocalViewState.Value.CameraTransform.Position.ToWorldPosition();
        goTo.onClick.Invoke();
        Assert.True(Vector3.Distance(camera.position, kept) < 1e-2f, camera.position + " " + kept);
        camera.position += new Vector3(0.05f, 0, 0);
        goTo.onClick.Invoke();
        var data = project.ProjectData;
        var located = new VbPosition(data.longitude, data.latitude, data.altitude).ToWorldPosition();
        Assert.True(Vector3.Distance(camera.position, located) < 1e-2f, camera.position + " " + located);
    }

    /// <summary>In orbit mode a scroll over the model zooms toward the point under the pointer by the zoom
    /// sensitivity set in the preferences; an Alt+middle drag then orbits the camera round that point at the same distance.</summary>
    [Fact]
    public void InOrbitModeAScrollZoomsTowardThePointerByThePreferencesSensitivityAndAnAltDragOrbitsRoundIt()
    {
        var (_, _, tower) = OpenWithTower("h14aud Orbit", "h14aud Jetty");
        var preferences = Injector.Resolve<IPreferences>();
        var mode = Injector.Resolve<ICameraMode>();
        var was = (preferences.Zoom.Value, mode.ControlMode.Value);
        try
        {
            Injector.Resolve<IPreferencesPopup>().Show();
            PreferencesView settings = null;
            Assert.True(HeadlessPlayer.RunUntil(() => (settings = Object.FindObjectOfType<PreferencesView>()) != null, 1000, 10));
            settings.ZoomSensitivity.value = 0.05f;
            Assert.Equal(0.05f, preferences.Zoom.Value);
            ProgramRun.Command($"click 1 1");
            mode.ControlMode.Value = CameraControlMode.Orbit;
            var orbit = Camera.main.GetComponent<OrbitCamera>();
            var corners = AimAtBroadestFace(tower);
            var point = (corners[0] + corners[1] + corners[2]) / 3;
            HeadlessPlayer.Frames(2);
            var camera = Camera.main.transform;
            var from = camera.position;
            var screen = (Vector2)Camera.main.WorldToScreenPoint(point);
            ProgramRun.Command($"scroll {screen.x} {screen.y} 1");
            HeadlessPlayer.Frame();
            Assert.True((orbit.TargetWorldPosition - point).magnitude < 1e-2f, orbit.TargetWorldPosition + " " + point);
            var zoomed = point + (from - point) * (1 + orbit.zoomScrollRate * 0.05f * 10);
            Assert.True(HeadlessPlayer.RunUntil(() => (camera.position - zoomed).magnitude < 1e-2f, 1000, 10), camera.position + " " + zoomed);

            // Alt held, the middle button pressed over the model, the mouse moved over a few frames, released: up the screen
            // when looking down, down it when looking up (the pitch stops at straight up or down, and the face aimed at
            // may be seen from below: whichever meshes were built first).
            Input.ResetInputAxes(); // the mouse axes follow the mouse's moves, no value set on them before
            ProgramRun.Command($"hold alt");
            ProgramRun.Command($"drag middle {screen.x} {screen.y} 0 {(camera.forward.y < 0 ? 12 : -12)} 3");
            ProgramRun.Command($"release alt");
            HeadlessPlayer.Frame();
            Assert.True((orbit.TargetWorldPosition - point).magnitude < 1e-2f, orbit.TargetWorldPosition + " " + point);
            Assert.True(Mathf.Abs((camera.position - point).magnitude - (zoomed - point).magnitude) < 1e-2f, (camera.position - point).magnitude + " " + (zoomed - point).magnitude);
            Assert.True(Vector3.Angle(camera.position - point, zoomed - point) > 1, camera.position + " " + zoomed);
        }
        finally
        {
            Input.ReleaseKey(KeyCode.Mouse2);
            Input.ReleaseKey(KeyCode.LeftAlt);
            (preferences.Zoom.Value, mode.ControlMode.Value) = was;
        }
    }

    /// <summary>A clicked model's selection context menu (the selection inspector's Actions panel) offers
    /// Remove Selection; its button asks, and the model is removed and its removal sent.</summary>
    [Fact]
    public void AClickedModelsContextMenuRemovesItThroughItsDialog()
    {
        var (tenantId, projectGuid, tower) = OpenWithTower("h14aud Actions", "h14aud Pier");
        var corners = AimAtBroadestFace(tower);
        SceneToolsTests.Pointer(Camera.main.WorldToScreenPoint((corners[0] + corners[1] + corners[2]) / 3));
        var inspector = InspectorTests.SelectionInspector();
        Deets.LabelledButton remove = null;
        Assert.True(HeadlessPlayer.RunUntil(() => (remove = inspector.GetComponentsInChildren<Deets.LabelledButton>().FirstOrDefault(b => b.Text == "Remove Selection")) != null, 1000, 10));
        remove.Click();
        UserInputView dialog = null;
        Assert.True(HeadlessPlayer.RunUntil(() => (dialog = ProgramRun.Popup("Remove Tower.trb?")) != null, 1000, 10));
        dialog.AcceptButton.Click();
        Assert.True(HeadlessPlayer.RunUntil(() => !Injector.Resolve<IProjectObjectManager>().ProjectObjects.Contains(tower), 1000, 10));
        Assert.Empty(Injector.Resolve<ISelection>());
        Assert.True(HeadlessPlayer.RunUntil(() => ProgramRun.Events(Email, tenantId, projectGuid).Any(e => (string)e["Key"] == $"{projectGuid}/object/{tower.Data.GUID}/remove"), 1000, 10));
    }
}
