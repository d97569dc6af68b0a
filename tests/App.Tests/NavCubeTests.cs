using System;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// In the project scene as the start builds it: the nav cube's click-to-face.
/// </summary>
public class NavCubeTests : IDisposable
{
    const string Email = "h14nav.cube@example.com";

    public void Dispose() => ProgramRun.Close();

    /// <summary>The camera turned this way (again, until no pending placement of the camera undoes it).</summary>
    static void Turn(Quaternion rotation) =>
        Assert.True(HeadlessPlayer.RunUntil(() => { var held = Camera.main.transform.rotation == rotation; Camera.main.transform.rotation = rotation; return held; }, 1000, 10));

    /// <summary>Where the nav cube, as the canvas drew it for the camera's view, shows the middle of its face on this side.</summary>
    static Vector2 Face(NavCube cube, Vector3 side)
    {
        HeadlessPlayer.Frame();
        cube.Rebuild(UnityEngine.UI.CanvasUpdate.PreRender);
        return cube.transform.TransformPoint(Quaternion.Inverse(Camera.main.transform.rotation) * side * cube.Size);
    }

    /// <summary>A click on the nav cube's top face turns the camera to look straight down; in orbit mode, orthographic, a click
    /// on its south face turns the camera to look north.</summary>
    [Fact]
    public void AClickOnANavCubeFaceTurnsTheCameraToLookAtThatSide()
    {
        var tenantId = ProgramRun.CreateTenant(Email, "h14nav Cube");
        ProgramRun.CreateProject(Email, tenantId, "h14nav Quay");
        ProgramRun.OpenProject(Email, tenantId, "h14nav Quay");
        var camera = Camera.main.transform;
        var cube = Object.FindObjectOfType<NavCube>();
        // The map drawn: its set-up puts the camera at the project's view, in that view's camera mode, late.
        var map = Injector.Resolve<IGisStatus>().DrawStatus;
        Assert.True(HeadlessPlayer.RunUntil(() => map.Value == Esri.GameEngine.MapView.ArcGISDrawStatus.Completed, 1500, 10));
        Turn(Quaternion.Euler(30, 40, 0));
        SceneToolsTests.Pointer(Face(cube, Vector3.up));
        Assert.True(HeadlessPlayer.RunUntil(() => Vector3.Angle(camera.forward, Vector3.down) < 0.01f, 1000, 10), camera.forward.ToString());

        var mode = Injector.Resolve<ICameraMode>();
        var was = mode.ControlMode.Value;
        try
        {
            mode.ControlMode.Value = CameraControlMode.Orbit;
            mode.IsOrthographic.Value = true;
            Turn(Quaternion.Euler(20, -30, 0));
            SceneToolsTests.Pointer(Face(cube, Vector3.back));
            Assert.True(HeadlessPlayer.RunUntil(() => Vector3.Angle(camera.forward, Vector3.forward) < 0.01f, 1000, 10), camera.forward.ToString());
            Assert.True(Camera.main.orthographic);
        }
        finally
        {
            mode.ControlMode.Value = was;
        }
    }
}
