using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// In the project scene as the start builds it: a selection set's inspector panel; a path
/// drawn on a model with snapping; the section plane placed on a model and its settings; a selection set made from a
/// picked part; focus on the selection with F.
/// </summary>
public class SectionZoneJobsTests : IDisposable
{
    const string Email = "m14a.section@example.com";

    public void Dispose() => ProgramRun.Close();

    /// <summary>Opens a project in which another user's program placed the tower model; the placed object.</summary>
    static IProjectObject OpenWithTower(string tenant, string project) => OpenWithTower(tenant, project, out _, out _);

    static IProjectObject OpenWithTower(string tenant, string project, out int tenantId, out string projectGuid)
    {
        tenantId = ProgramRun.CreateTenant(Email, tenant);
        projectGuid = ProgramRun.CreateProject(Email, tenantId, project);
        var guid = ProgramRun.PlaceModel(Email, tenantId, projectGuid, "Tower.trb");
        ProgramRun.OpenProject(Email, tenantId, project);
        var tower = ProgramRun.WaitForModel(guid);
        return tower;
    }

    /// <summary>A point on the model's first face and the face's normal, with the main camera ten metres in front of it, looking at it.</summary>
    static (Vector3 point, Vector3 normal) AimAt(IProjectObject model)
    {
        var collider = model.ColliderToRenderer.Keys.OfType<MeshCollider>().First(c => c.sharedMesh != null && c.sharedMesh.triangles.Length >= 3);
        var (v, t) = (collider.sharedMesh.vertices, collider.sharedMesh.triangles);
        Vector3 a = collider.transform.TransformPoint(v[t[0]]), b = collider.transform.TransformPoint(v[t[1]]), c = collider.transform.TransformPoint(v[t[2]]);
        var (point, normal) = ((a + b + c) / 3, Vector3.Cross(b - a, c - a).normalized);
        Camera.main.transform.position = point + normal * 10;
        Camera.main.transform.LookAt(point);
        return (point, normal);
    }

    /// <summary>The toolbar's section toggle starts placing the plane, which follows the pointer over the
    /// model; a click places it there and cuts the scene; the settings panel's Cut BIM Models field stops the models' cut;
    /// the toggle turned off clears the plane and the cut.</summary>
    [Fact]
    public void TheSectionToggleStartsThePlaneAClickOnTheModelPlacesItAndCutsAndTheSettingsFieldStopsTheModelsCut()
    {
        var tower = OpenWithTower("m14a Section", "m14a Dock");
        var settings = Injector.Resolve<ISectioningSettings>();
        var (point, normal) = AimAt(tower);
        var screen = (Vector2)Camera.main.WorldToScreenPoint(point);
        Input.SetMousePosition(screen);

        Object.FindObjectOfType<SectioningPlaneToggle>().Toggle.isOn = true;
        var plane = Object.FindObjectsOfType<SectioningPlane>(true).Single();
        Assert.True(HeadlessPlayer.RunUntil(() => plane.gameObject.activeSelf && (plane.transform.position - point).magnitude < 1e-3f, 100, 10), plane.transform.position + " " + point);
        Assert.False(settings.IsClipping.Value);

        SceneToolsTests.Pointer(screen);
        Assert.True(settings.IsClipping.Value);
        Assert.True((settings.ClippingData.Value.Position - (point - normal * 0.01f)).magnitude < 1e-3f);
        Assert.True((settings.ClippingData.Value.Direction - normal).magnitude < 1e-3f);
        Assert.True(Shader.IsKeywordEnabled("_CLIPPING_ON") && Shader.IsKeywordEnabled("_BIM_CLIPPING_ON"));
        Assert.False(plane.IsBeingPlaced);
        Assert.Empty(Injector.Resolve<ISectioningSelection>());

        // The settings panel's Cut BIM Models field.
        var cutBim = Object.FindObjectOfType<SectioningSettingsView>().GetComponentsInChildren<Deets.FieldView>()
            .Single(f => f.Field.Name == "Cut BIM Models").GetComponentInChildren<UnityEngine.UI.Toggle>();
        cutBim.isOn = false;
        Assert.False(settings.CutBim.Value);
        Assert.False(Shader.IsKeywordEnabled("_BIM_CLIPPING_ON"));
        Assert.True(Shader.IsKeywordEnabled("_CLIPPING_ON"));
        cutBim.isOn = true;

        Object.FindObjectOfType<SectioningPlaneToggle>().Toggle.isOn = false;
        Assert.False(settings.IsClipping.Value);
        Assert.False(plane.gameObject.activeSelf);
        Assert.False(Shader.IsKeywordEnabled("_CLIPPING_ON"));
    }

    /// <summary>F turns the camera's view onto the selected model: the camera keeps its rotation and
    /// moves to frame the selection's bounds in the middle of the view.</summary>
    [Fact]
    public void FMovesTheCameraToFrameTheSelectedModel()
    {
        var tower = OpenWithTower("m14a Focus", "m14a Slip");
        Injector.Resolve<ISelection>().ApplySelection(SelectionType.Set, tower);
        Assert.True(Injector.Resolve<ISelectionBounds>().TryGetBounds(out var bounds));
        var camera = Camera.main.transform;
        var far = camera.position = bounds.center + new Vector3(300, 40, -200);
        var rotation = camera.rotation;

        Input.TapKey(KeyCode.F);
        Assert.True(HeadlessPlayer.RunUntil(() => camera.position != far, 100, 10));
        var seen = Camera.main.WorldToViewportPoint(bounds.center);
        Assert.True(Mathf.Abs(seen.x - 0.5f) < 1e-3f && Mathf.Abs(seen.y - 0.5f) < 1e-3f && seen.z > 0, seen.ToString());
        // Every corner of the bounds is in view, the nearest at the edge of the frame's 70 per cent.
        var corners = new[] { -1, 1 }.SelectMany(x => new[] { -1, 1 }.SelectMany(y => new[] { -1, 1 }.Select(z => Camera.main.WorldToViewportPoint(bounds.center + Vector3.Scale(bounds.extents, new Vector3(x, y, z)))))).ToArray();
        Assert.All(corners, c => Assert.True(c.x > 0 && c.x < 1 && c.y > 0 && c.y < 1 && c.z > 0, c.ToString()));
        Assert.True(Quaternion.Angle(rotation, camera.rotation) < 0.01f);
    }

    /// <summary>A focus camera of the base kind, which takes no rotation from the map, frames the selection
    /// along its camera's own view: the camera keeps its rotation and the bounds' center comes to the view's middle.</summary>
    [Fact]
    public void ABaseFocusCameraFramesTheSelectionAlongItsCamerasOwnView()
    {
        var tower = OpenWithTower("m14a Base Focus", "m14a Berth");
        Injector.Resolve<ISelection>().ApplySelection(SelectionType.Set, tower);
        Assert.True(Injector.Resolve<ISelectionBounds>().TryGetBounds(out var bounds));
        var holder = new GameObject("base focus");
        holder.SetActive(false);
        try
        {
            var camera = holder.AddComponent<Camera>();
            var focus = holder.AddComponent<FocusCamera>();
            Injector.Inject(focus);
            typeof(FocusCamera).GetProperty(nameof(FocusCamera.Camera)).SetValue(focus, camera);
            var far = holder.transform.position = bounds.center + new Vector3(300, 40, -200);
            var rotation = holder.transform.rotation = Quaternion.Euler(20, -40, 0);
            holder.SetActive(true);

            focus.FocusSelectedObject();
            Assert.True(HeadlessPlayer.RunUntil(() => holder.transform.position != far, 100, 10));
            var seen = camera.WorldToViewportPoint(bounds.center);
            Assert.True(Mathf.Abs(seen.x - 0.5f) < 1e-3f && Mathf.Abs(seen.y - 0.5f) < 1e-3f && seen.z > 0, seen.ToString());
            Assert.True(Quaternion.Angle(rotation, holder.transform.rotation) < 0.01f);
        }
        finally { Object.DestroyImmediate(holder); }
    }

    /// <summary>A part picked in the selected model makes a selection set through the context menu: the
    /// set is sent and the selection sets window opens as a tab, listing it.</summary>
    [Fact]
    public void APickedPartMakesASelectionSetFromTheContextMenuWhichIsSentAndListedInTheOpenedSetsWindow()
    {
        var tower = OpenWithTower("m14a Sets", "m14a Mole", out var tenantId, out var projectGuid);
        var screen = (Vector2)Camera.main.WorldToScreenPoint(AimAt(tower).point);
        SceneToolsTests.Pointer(screen);
        SceneToolsTests.Pointer(screen);
        Assert.True(Injector.Resolve<ISubSelection>().TryGet(tower, out var parts));
        var actions = Injector.Resolve<ISelectionContextActions>();
        Assert.True(HeadlessPlayer.RunUntil(() => actions.Any(a => a.Name == "Create Selection Set from Sub-Selection"), 100, 10));
        actions.First(a => a.Name == "Create Selection Set from Sub-Selection").Action();

        var sets = Injector.Resolve<ISelectionSetDataController>().SelectionSets;
        Assert.True(HeadlessPlayer.RunUntil(() => sets.Count == 1, 1000, 10));
        var set = sets[0];
        Assert.Equal(("Selection Set", parts.SelectedIds.Count), (set.Name, set.EntityCount));
        Assert.True(HeadlessPlayer.RunUntil(() => ProgramRun.Events(Email, tenantId, projectGuid).Any(e => ((string)e["Key"]).StartsWith($"{projectGuid}/selectionSet/{set.Guid}")), 1000, 10));
        Assert.True(WinDocky.TabContentManager.Instance.TryGetExistingContentInstance("0093384e-d309-4c8b-8adb-1b58a4c930a1", out var tab));
        var menu = tab.GetComponentInChildren<SelectableMenuDeets>();
        Assert.True(HeadlessPlayer.RunUntil(() => ProgramRun.Rows(menu).Contains("Selection Set"), 1000, 10));
    }

    /// <summary>The paths window's Create Path starts the path tool, which draws a path on the
    /// model: each click a few pixels off a corner of the model's face snaps to the corner; Enter completes the path, which
    /// is made and sent with those corners and listed in the window.</summary>
    [Fact]
    public void ThePathToolsClicksSnapToTheModelsCornersAndEnterMakesAndSendsThePath()
    {
        var tower = OpenWithTower("m14a Path", "m14a Berth", out var tenantId, out var projectGuid);
        // A programme of one task, made active: a path is drawn in the active task.
        var programmes = ProgramRun.CreateProgramme(1);
        Injector.Resolve<IActiveTask>().Value = programmes.IncludedTasks[0];
        var collider = tower.ColliderToRenderer.Keys.OfType<MeshCollider>().First(c => c.sharedMesh != null && c.sharedMesh.triangles.Length >= 3);
        var (v, t) = (collider.sharedMesh.vertices, collider.sharedMesh.triangles);
        var corners = new[] { collider.transform.TransformPoint(v[t[0]]), collider.transform.TransformPoint(v[t[1]]) };
        var middle = (corners[0] + corners[1] + collider.transform.TransformPoint(v[t[2]])) / 3;
        var snap = Injector.Resolve<ISnapSettings>();
        (snap.Enabled.Value, snap.Vertex.Value, snap.Edge.Value) = (false, true, false);
        ProgramRun.Show("PathsMenu");
        var menu = Object.FindObjectsOfType<SelectableMenuDeets>().Single(m => m.name == "PathsMenu");
        menu.Actions.GetComponentsInChildren<Deets.LabelledButton>().Single(b => b.Text == "Create Path").Click();
        Assert.True(HeadlessPlayer.RunUntil(() => Injector.Resolve<IToolController>().CurrentTool is PathTool, 1000, 10));
        // The snap settings show while the tool draws; Ctrl+1 turns snapping on.
        var snapView = Object.FindObjectOfType<SnapSettingsView>();
        Assert.False(snapView.EnabledToggle.isOn || snapView.VertexToggle.interactable);
        Input.PressKey(KeyCode.LeftControl);
        Input.TapKey(KeyCode.Alpha1);
        HeadlessPlayer.Frames(2);
        Input.ReleaseKey(KeyCode.LeftControl);
        Assert.True(snapView.EnabledToggle.isOn && snapView.VertexToggle.interactable);

        foreach (var corner in corners)
        {
            AimAt(tower);
            // Four pixels from the corner, towards the face's middle.
            var at = (Vector2)Camera.main.WorldToScreenPoint(corner);
            at += ((Vector2)Camera.main.WorldToScreenPoint(middle) - at).normalized * 4;
            Input.SetMousePosition(at);
            HeadlessPlayer.Frames(2);
            SceneToolsTests.Pointer(at);
        }
        Input.TapKey(KeyCode.Return);
        var paths = Injector.Resolve<IPathDataController>().AllPaths;
        Assert.True(HeadlessPlayer.RunUntil(() => paths.Count == 1, 1000, 10));
        var path = paths.Values.Single();
        var placed = path.Positions.Select(p => path.transform.TransformPoint(p)).ToArray();
        Assert.Equal(2, placed.Length);
        // Compared on the ground plan: the height goes through the geographic position, whose altitude comes back up to a quarter metre off.
        Vector2 Plan(Vector3 p) => new(p.x, p.z);
        Assert.True((Plan(placed[0]) - Plan(corners[0])).magnitude < 1e-3f && (Plan(placed[1]) - Plan(corners[1])).magnitude < 1e-3f, string.Join(" ", placed) + " / " + string.Join(" ", corners));
        Assert.Equal(new HashSet<int> { programmes.IncludedTasks[0].UniqueId }, path.TaskIds);
        Assert.True(HeadlessPlayer.RunUntil(() => ProgramRun.Events(Email, tenantId, projectGuid).Any(e => ((string)e["Key"]).Contains(path.GUID)), 1000, 10));
        Assert.True(HeadlessPlayer.RunUntil(() => menu.Model.Items.SingleOrDefault()?.Name == "Path 1", 1000, 10));
    }

    /// <summary>A path that another user's program made up a slope, 2 wide, is drawn as a ribbon that lies
    /// level across the path, 2 wide, and whose normals face up out of the slope.</summary>
    [Fact]
    public void ASlopedPathIsDrawnAsALevelRibbonOfItsWidthFacingUp()
    {
        var tenantId = ProgramRun.CreateTenant(Email, "m14a Slope");
        var projectGuid = ProgramRun.CreateProject(Email, tenantId, "m14a Ramp");
        var guid = Guid.NewGuid().ToString();
        IEventData ramp = new Quanovia.Runtime.Common.PathCreateData("Ramp", new VBColor32(0, 0, 255, 255), new HashSet<int>(), new VbTransform(new VbPosition(0, 0, 0), VbRotation.Default),
            new List<VbVector3> { Vector3.zero.ToVbVector3(), new Vector3(10, 5, 0).ToVbVector3() }, 2, false, false, false);
        LicensedSignIn.Post(ProgramRun.Backend, LicensedSignIn.Token(Email), $"api/tenants/{tenantId}/events", new[] { ramp.BuildEvent(projectGuid, guid) });
        ProgramRun.OpenProject(Email, tenantId, "m14a Ramp");

        var pathObjects = Injector.Resolve<IPathController>().GuidToPath;
        Mesh mesh = null;
        Assert.True(HeadlessPlayer.RunUntil(() => pathObjects.TryGetValue(guid, out var pathObject)
            && (mesh = ((Component)pathObject).GetComponentInChildren<VALVIDEX.PathRenderer>(true)?.Filter.sharedMesh) != null, 1000, 10));
        // One left and one right vertex at each of the two points.
        var vertices = mesh.vertices;
        Assert.Equal(4, vertices.Length);
        for (int i = 0; i < 4; i += 2)
        {
            Assert.True(Mathf.Abs(vertices[i].y - vertices[i + 1].y) < 1e-4f && Mathf.Abs(Vector3.Distance(vertices[i], vertices[i + 1]) - 2) < 1e-4f, string.Join(" ", vertices));
        }
        Assert.True(mesh.normals.Length == 4 && mesh.normals.All(n => n.y > 0.5f), string.Join(" ", mesh.normals));
    }

    /// <summary>The polygon zone's toggle starts the polygon tool; three clicks on the model's face, Enter
    /// closes the loop, the pointer raised draws the height and a click finishes the zone, which is made and sent.</summary>
    [Fact]
    public void ThePolygonToolsClicksEnterAndAHeightClickMakeAndSendAPolygonZone()
    {
        var tower = OpenWithTower("h14nav Zone", "h14nav Wharf", out var tenantId, out var projectGuid);
        var programmes = ProgramRun.CreateProgramme(1);
        Injector.Resolve<IActiveTask>().Value = programmes.IncludedTasks[0];
        // The model's broadest triangle (the greatest height over its longest side): the model's meshes are built on worker
        // threads, so which collider comes first varies from run to run, and the first one's first triangle may be a sliver
        // of the rebar whose corners lie within the tool's pick radius of each other on screen.
        var corners = tower.ColliderToRenderer.Keys.OfType<MeshCollider>().Where(c => c.sharedMesh != null).SelectMany(c => c.sharedMesh.triangles.Chunk(3)
            .Select(t => t.Select(i => c.transform.TransformPoint(c.sharedMesh.vertices[i])).ToArray()))
            .MaxBy(f => Vector3.Cross(f[1] - f[0], f[2] - f[0]).magnitude / Mathf.Max((f[1] - f[0]).magnitude, (f[2] - f[1]).magnitude, (f[0] - f[2]).magnitude));
        var middle = (corners[0] + corners[1] + corners[2]) / 3;
        var normal = Vector3.Cross(corners[1] - corners[0], corners[2] - corners[0]).normalized;
        // From a little off the face's normal (from straight above there is no height to draw), twice as far off as the
        // face is wide.
        var size = Mathf.Max((corners[1] - corners[0]).magnitude, (corners[2] - corners[0]).magnitude);
        Camera.main.transform.position = middle + (normal + new Vector3(0.3f, 0.1f, 0.2f)) * size * 2;
        Camera.main.transform.LookAt(middle);
        Injector.Resolve<IShapeTools>().UsingPolyTool.Value = true;
        Assert.True(HeadlessPlayer.RunUntil(() => Injector.Resolve<IToolController>().CurrentTool is PolygonTool, 1000, 10));

        foreach (var corner in corners)
        {
            var at = (Vector2)Camera.main.WorldToScreenPoint(Vector3.Lerp(middle, corner, 0.8f));
            Input.SetMousePosition(at);
            HeadlessPlayer.Frames(2);
            SceneToolsTests.Pointer(at);
        }
        Input.TapKey(KeyCode.Return);
        Assert.True(HeadlessPlayer.RunUntil(() => ((PolygonTool)Injector.Resolve<IToolController>().CurrentTool).IsDrawingHeight, 100, 10));
        // The height is drawn looking level at a point a quarter of the face's width above its middle.
        Camera.main.transform.position = middle + Vector3.up * size / 4 + new Vector3(3, 0, 2) * size;
        Camera.main.transform.LookAt(middle + Vector3.up * size / 4);
        var top = (Vector2)Camera.main.WorldToScreenPoint(middle + Vector3.up * size / 4);
        Input.SetMousePosition(top);
        HeadlessPlayer.Frames(2);
        SceneToolsTests.Pointer(top);

        var zones = Injector.Resolve<IWorkZoneDataController>().PolygonZones;
        Assert.True(HeadlessPlayer.RunUntil(() => zones.Count == 1, 1000, 10));
        var zone = zones.Values.Single();
        Assert.Equal(3, zone.Positions.Count);
        // Raised above the 0.01 m the tool starts with (the clicks land on the model's surfaces, up to a quarter of the face's width below the pointer).
        Assert.True(zone.Height > 0.02f, zone.Height.ToString());
        Assert.True(HeadlessPlayer.RunUntil(() => ProgramRun.Events(Email, tenantId, projectGuid).Any(e => ((string)e["Key"]).Contains(zone.GUID)), 1000, 10));
    }

    /// <summary>The selection inspector's panel of a selected selection set: its name typed in the name
    /// field renames the set and sends the new name.</summary>
    [Fact]
    public void ASelectedSetsInspectorPanelRenamesItFromItsNameFieldAndSendsTheName()
    {
        var tenantId = ProgramRun.CreateTenant(Email, "m14a Inspect");
        var projectGuid = ProgramRun.CreateProject(Email, tenantId, "m14a Pier");
        LicensedSignIn.Post(ProgramRun.Backend, LicensedSignIn.Token(Email), $"api/tenants/{tenantId}/events", new[] { ((IEventData)new Quanovia.Runtime.Common.SelectionSetCreateData(
            new Dictionary<string, List<int>>(), "Piles", 0)).BuildEvent(projectGuid, Guid.NewGuid().ToString()) });
        ProgramRun.OpenProject(Email, tenantId, "m14a Pier");
        var sets = Injector.Resolve<ISelectionSetDataController>().SelectionSets;
        Assert.True(HeadlessPlayer.RunUntil(() => sets.Count == 1, 1000, 10));

        Injector.Resolve<ISelection>().ApplySelection(SelectionType.Set, sets[0]);
        var inspector = InspectorTests.SelectionInspector();
        Deets.InputFieldView name = null;
        Assert.True(HeadlessPlayer.RunUntil(() => inspector.HasPanel("Selection Set") && (name = inspector.GetComponentsInChildren<Deets.InputFieldView>().FirstOrDefault(f => f.InputField.text == "Piles")) != null, 1000, 10));
        name.InputField.text = "Piles north";
        name.InputField.onEndEdit.Invoke("Piles north");

        Assert.True(HeadlessPlayer.RunUntil(() => sets[0].Name == "Piles north", 1000, 10));
        Assert.True(HeadlessPlayer.RunUntil(() => ProgramRun.Events(Email, tenantId, projectGuid).Any(e => ((string)e["DataJson"])?.Contains("Piles north") == true), 1000, 10));
    }
}
