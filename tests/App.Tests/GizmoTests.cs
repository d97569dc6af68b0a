/*
 * Checks that Ctrl+G drops a raised, selected model straight down onto the map's ground and sends
 * its new transform. ProgramRun creates the tenant, the project and the placed model, then opens
 * the project. The test waits for both the model and the map before selecting, and waits until the
 * gizmo reports the selection. It then lifts the model 7 units and sends the key chord across a
 * few frames. Finally it checks the render bounds and the x/z position, and polls the backend for
 * the transform event whose altitude must match the new height.
 */
using System;
using System.Linq;
using UnityEngine;
using VALVIDEX.Utility;
using Xunit;

/// <summary>In the project scene as the start builds it: the transform gizmo's ground snap (Ctrl+G).</summary>
public class GizmoTests : IDisposable
{
    const string Email = "h14giz.gizmo@example.com";

    public void Dispose() => ProgramRun.Close();

    [Fact]
    public void CtrlGDropsTheSelectedRaisedModelOntoTheGroundAndSendsItsTransform()
    {
        var tenantId = ProgramRun.CreateTenant(Email, "h14giz Ground");
        var projectGuid = ProgramRun.CreateProject(Email, tenantId, "h14giz Quay");
        var guid = ProgramRun.PlaceModel(Email, tenantId, projectGuid, "Tower.trb");
        ProgramRun.OpenProject(Email, tenantId, "h14giz Quay");
        var tower = ProgramRun.WaitForModel(guid);
        ProgramRun.WaitForMap();
        Injector.Resolve<ISelection>().Add(tower);
        var gizmo = Injector.Resolve<RuntimeGizmos.ITransformGizmo>();
        // The gizmo has to hold the selection before the key press, or Ctrl+G would have nothing
        // to drop.
        Assert.True(HeadlessPlayer.RunUntil(() => gizmo.HasSelection, 100, 10));
        var start = tower.transform.position;
        // The 7-unit lift gives the drop a distance to cover, and the saved start keeps x and z
        // for the straight-down check.
        tower.transform.position = start + new Vector3(0, 7, 0);

        // Control stays down across the G tap and two more frames, so the chord is read as pressed
        // together before Control is released.
        Input.PressKey(KeyCode.LeftControl);
        Input.TapKey(KeyCode.G);
        HeadlessPlayer.Frames(2);
        Input.ReleaseKey(KeyCode.LeftControl);
        HeadlessPlayer.Frame();

        // Its bottom on the map's ground (elevation 0), right under where it was.
        Assert.True(((ITransformableObject)tower).Renderers.TryGetBounds(out var bounds));
        // The lowest point of the combined renderer bounds must sit at height 0 to two decimal
        // places; the pivot height itself is not asserted.
        Assert.Equal(0, bounds.min.y, 2);
        Assert.Equal((start.x, start.z), (tower.transform.position.x, tower.transform.position.z));
        Newtonsoft.Json.Linq.JToken sent = null;
        // Polls the backend's event list for the last event keyed to this object's transform,
        // keeping it in sent for the altitude check.
        Assert.True(HeadlessPlayer.RunUntil(() => (sent = ProgramRun.Events(Email, tenantId, projectGuid).LastOrDefault(e => (string)e["Key"] == $"{projectGuid}/object/{guid}/transform")) != null, 1000, 10));
        // The sent altitude is compared with the world y to two decimals, so the ground at
        // elevation 0 and world height 0 coincide here.
        Assert.Equal(tower.transform.position.y, (double)Newtonsoft.Json.Linq.JObject.Parse((string)sent["DataJson"])["Transform"]["Position"]["Altitude"], 2);
    }
}
