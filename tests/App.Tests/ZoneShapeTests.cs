using System;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// In the project scene as the start builds it: a box zone and a cylinder zone drawn with their tools,
/// started from the work zones window's actions; a zone another user's program removed and put back.
/// </summary>
public class ZoneShapeTests : IDisposable
{
    const string Email = "h14zone.zones@example.com";

    public void Dispose() => ProgramRun.Close();

    /// <summary>The user's left click at the screen point of a world point.</summary>
    static void Click(Vector3 world) => SceneToolsTests.Pointer(Camera.main.WorldToScreenPoint(world));

    /// <summary>Draws the height: the camera level at the height over the face, looking at it, and a click in the middle of the view.</summary>
    static void RaiseTo(Vector3 face, float height)
    {
        Camera.main.transform.position = face + new Vector3(8, height, 6);
        Camera.main.transform.LookAt(face + Vector3.up * height);
        Click(face + Vector3.up * height);
    }

    /// <summary>The work zones window's Create Box starts the box tool; clicks on the model's face draw its
    /// length and width, the pointer raised its height, and a click makes and sends it. Create Cylinder likewise: the two
    /// clicks span the base circle's diameter, centred between them.</summary>
    [Fact]
    public void TheWorkZonesActionsDrawABoxAndACylinderOnTheModelWhichAreMadeAndSent()
    {
        var tenantId = ProgramRun.CreateTenant(Email, "h14zone Zones");
        var projectGuid = ProgramRun.CreateProject(Email, tenantId, "h14zone Basin");
        var guid = ProgramRun.PlaceModel(Email, tenantId, projectGuid, "Tower.trb");
        ProgramRun.OpenProject(Email, tenantId, "h14zone Basin");
        var tower = ProgramRun.WaitForModel(guid);
        ProgramRun.WaitForMap();
        // The wall's face: four metres square and level, with a hole a metre square; the clicks keep off the hole.
        var face = tower.ColliderToRenderer.Keys.OfType<MeshCollider>().Single(c => Mathf.Abs(c.bounds.size.x - 4) < 1e-3f && c.bounds.size.y < 1e-3f).bounds;
        Vector3 On(float x, float z) => face.min + new Vector3(x, 0, z);
        void Above()
        {
            Camera.main.transform.position = face.center + new Vector3(1, 6, -2);
            Camera.main.transform.LookAt(face.center);
        }
        ProgramRun.Show("WorkZonesMenu");
        var menu = Object.FindObjectsOfType<SelectableMenuDeets>().Single(m => m.name == "WorkZonesMenu");
        var tools = Injector.Resolve<IToolController>();
        var zones = Injector.Resolve<IWorkZoneDataController>();
        Vector2 Plan(Vector3 p) => new(p.x, p.z);

        // The box: two clicks draw its length, a third its width, the pointer raised draws its height and a click ends it.
        menu.Actions.GetComponentsInChildren<Deets.LabelledButton>().Single(b => b.Text == "Create Box").Click();
        Assert.True(HeadlessPlayer.RunUntil(() => tools.CurrentTool is BoxTool, 1000, 10));
        Above();
        Click(On(0.5f, 0.5f));
        Click(On(3.5f, 0.5f));
        Click(On(3.5f, 2.5f));
        Assert.True(HeadlessPlayer.RunUntil(() => ((BoxTool)tools.CurrentTool).IsDrawingHeight, 100, 10));
        RaiseTo(face.center, 1.5f);
        Assert.True(HeadlessPlayer.RunUntil(() => zones.BoxZones.Count == 1, 1000, 10));
        var box = zones.BoxZones.Values.Single();
        Assert.True(Mathf.Abs(box.Length - 3) < 1e-2f && Mathf.Abs(box.Width - 2) < 1e-2f && Mathf.Abs(box.Height - 1.5f) < 1e-2f, $"{box.Length} {box.Width} {box.Height}");
        Assert.True((Plan(box.transform.position) - Plan(On(2, 1.5f))).magnitude < 1e-2f, box.transform.position + " " + On(2, 1.5f));
        Assert.True(HeadlessPlayer.RunUntil(() => ProgramRun.Events(Email, tenantId, projectGuid).Any(e => ((string)e["Key"]).Contains(box.GUID)), 1000, 10));
        Assert.Null(tools.CurrentTool);

        // The cylinder: two clicks on its edge draw its base circle, the pointer raised draws its height and a click ends it.
        menu.Actions.GetComponentsInChildren<Deets.LabelledButton>().Single(b => b.Text == "Create Cylinder").Click();
        Assert.True(HeadlessPlayer.RunUntil(() => tools.CurrentTool is CylinderTool, 1000, 10));
        Above();
        Click(On(0.5f, 0.5f));
        Click(On(3.5f, 0.5f));
        Assert.True(HeadlessPlayer.RunUntil(() => ((CylinderTool)tools.CurrentTool).IsDrawingHeight, 100, 10));
        RaiseTo(face.center, 2);
        Assert.True(HeadlessPlayer.RunUntil(() => zones.CylinderZones.Count == 1, 1000, 10));
        var cylinder = zones.CylinderZones.Values.Single();
        Assert.True(Mathf.Abs(cylinder.Radius - 1.5f) < 1e-2f && Mathf.Abs(cylinder.Height - 2) < 1e-2f, $"{cylinder.Radius} {cylinder.Height}");
        Assert.True((Plan(cylinder.transform.position) - Plan(On(2, 0.5f))).magnitude < 1e-2f, cylinder.transform.position + " " + On(2, 0.5f));
        Assert.True(HeadlessPlayer.RunUntil(() => ProgramRun.Events(Email, tenantId, projectGuid).Any(e => ((string)e["Key"]).Contains(cylinder.GUID)), 1000, 10));
        Assert.Null(tools.CurrentTool);
        // Both listed in the window.
        string Rows() => string.Join(",", ProgramRun.Rows(menu).OrderBy(n => n));
        Assert.True(HeadlessPlayer.RunUntil(() => Rows() == "Box Zone 1,Cylinder Zone 1", 1000, 10), Rows());

        // The box's row double-clicked opens the selection inspector's tab on it; once it is open, a double click edits
        // the box's shape with its tool.
        ProgramRun.ClickRow(menu, "Box Zone 1", 2);
        Assert.True(HeadlessPlayer.RunUntil(() => SelectionInspectorController.IsOpen() && InspectorTests.SelectionInspector().GetComponentInChildren<ShapeFieldView>() != null, 100, 10));
        ProgramRun.ClickRow(menu, "Box Zone 1", 2);
        Assert.True(HeadlessPlayer.RunUntil(() => tools.CurrentTool is BoxTool, 100, 10));
    }

    /// <summary>Another user's program made a polygon zone, removed it and put it back: the project opened has it,
    /// shown in the scene and listed in the work zones window.</summary>
    [Fact]
    public void AZoneRemovedAndPutBackByAnotherUsersProgramIsInTheOpenedProject()
    {
        var tenantId = ProgramRun.CreateTenant(Email, "h4zone Restore");
        var projectGuid = ProgramRun.CreateProject(Email, tenantId, "h4zone Wharf");
        var zone = Guid.NewGuid().ToString();
        LicensedSignIn.Post(ProgramRun.Backend, LicensedSignIn.Token(Email), $"api/tenants/{tenantId}/events", new IEventData[]
        {
            new WorkZoneCreatePolygonData("Polygon Zone 1", new VBColor32(255, 127, 0, 75), new System.Collections.Generic.HashSet<int>(), new VbTransform(new VbPosition(0, 0, 0), VbRotation.Default),
                new System.Collections.Generic.List<Vector3> { new(0, 0, 0), new(4, 0, 0), new(4, 0, 4) }, 2),
            new WorkZoneRemoveData(true), new WorkZoneRemoveData(false)
        }.Select(e => e.BuildEvent(projectGuid, zone)));
        ProgramRun.OpenProject(Email, tenantId, "h4zone Wharf");
        ProgramRun.WaitForMap();
        Assert.True(HeadlessPlayer.RunUntil(() => Injector.Resolve<IWorkZoneController>().AllWorkZones.ContainsKey(zone), 1000, 10));
        Assert.True(Injector.Resolve<IWorkZoneDataController>().PolygonZones.ContainsKey(zone));
        ProgramRun.Show("WorkZonesMenu");
        var menu = Object.FindObjectsOfType<SelectableMenuDeets>().Single(m => m.name == "WorkZonesMenu");
        Assert.Equal(new[] { "Polygon Zone 1" }, ProgramRun.Rows(menu));
    }
}
