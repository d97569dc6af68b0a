using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using RuntimeGizmos;
using UnityEngine;
using Xunit;

/// <summary>In the project scene as the start builds it: dragging the transform gizmo's handles.</summary>
public class GizmoDragTests : IDisposable
{
    const string Email = "h14drag.gizmo@example.com";

    public void Dispose() => ProgramRun.Close();

    /// <summary>The user's left-button drag (the start's command) from one world point to another as the main camera shows them.</summary>
    internal static void Drag(Vector3 from, Vector3 to)
    {
        SceneToolsTests.Pointer(Camera.main.WorldToScreenPoint(from), Camera.main.WorldToScreenPoint(to));
        HeadlessPlayer.Frame();
    }

    /// <summary>In Rotate mode a drag round the selected model's up handle turns it about its up axis in rotation-snap steps;
    /// in Move mode (local space) a drag along its right handle moves it along its own, turned, right axis in movement-snap
    /// steps; each drag's transform reaches the backend.</summary>
    [Fact]
    public void DraggingTheGizmosHandlesTurnsTheSelectedModelThenMovesItAlongItsOwnAxisInSnappedSteps()
    {
        var tenantId = ProgramRun.CreateTenant(Email, "h14drag Drag");
        var projectGuid = ProgramRun.CreateProject(Email, tenantId, "h14drag Wharf");
        var guid = ProgramRun.PlaceModel(Email, tenantId, projectGuid, "Tower.trb");
        ProgramRun.OpenProject(Email, tenantId, "h14drag Wharf");
        var tower = ProgramRun.WaitForModel(guid);
        ProgramRun.WaitForMap();
        Injector.Resolve<ISelection>().Add(tower);
        Assert.True(HeadlessPlayer.RunUntil(() => Injector.Resolve<ITransformGizmo>().HasSelection, 100, 10));
        var model = tower.transform;
        var pivot = model.position;
        var camera = Camera.main.transform;
        camera.position = pivot + new Vector3(30, 25, -50);
        camera.LookAt(pivot);
        var onHandle = 0.2f * Vector3.Distance(camera.position, pivot);
        JToken[] Sent() => ProgramRun.Events(Email, tenantId, projectGuid).Where(e => (string)e["Key"] == $"{projectGuid}/object/{guid}/transform").ToArray();

        var mode = Injector.Resolve<ITransformGizmoMode>();
        var was = mode.Type.Value;
        try
        {
            // Round the up handle by 92 degrees on the plane about it: turned by 90 (5-degree steps).
            mode.Type.Value = TransformType.Rotate;
            var (up, right, rotation) = (model.up, model.right, model.rotation);
            var press = pivot + up * onHandle;
            var ray = Camera.main.ScreenPointToRay(Camera.main.WorldToScreenPoint(press));
            Assert.True(new Plane(up, pivot).Raycast(ray, out var enter));
            Drag(press, pivot + Quaternion.AngleAxis(92, up) * (ray.GetPoint(enter) - pivot));
            Assert.True(Quaternion.Angle(Quaternion.AngleAxis(90, up) * rotation, model.rotation) < 0.01f, model.rotation.eulerAngles.ToString());
            Assert.True((model.position - pivot).magnitude < 1e-3f);
            Assert.True(HeadlessPlayer.RunUntil(() => Sent().Length == 1, 1000, 10));

            // Along the turned right handle by 3.4 m: moved 3 m (1 m steps) along it.
            mode.Type.Value = TransformType.Move;
            var turned = model.right;
            Assert.True(Vector3.Angle(Quaternion.AngleAxis(90, up) * right, turned) < 0.01f);
            Drag(pivot + turned * onHandle, pivot + turned * (onHandle + 3.4f));
            Assert.True((model.position - (pivot + turned * 3)).magnitude < 1e-3f, model.position.ToString());
            Assert.True(HeadlessPlayer.RunUntil(() => Sent().Length == 2, 1000, 10));
            var at = JObject.Parse((string)Sent()[1]["DataJson"])["Transform"]["Position"];
            var sentAt = Injector.Resolve<GisCoordinateConverter>().ToWorldPosition(new VbPosition((double)at["Longitude"], (double)at["Latitude"], (double)at["Altitude"]));
            Assert.True(Vector3.Distance(model.position, sentAt) < 0.05f, sentAt.ToString());
        }
        finally
        {
            mode.Type.Value = was;
        }
    }
}
