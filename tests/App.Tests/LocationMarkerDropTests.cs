using System;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// Issue 14 job 9 (location markers: place) in the project scene as the start builds it: the XR editor's image targets
/// window adds a marker to the selection, a click on the scene drops it where it lands.
/// </summary>
public class LocationMarkerDropTests : IDisposable
{
    const string Email = "h14marker.place@example.com";

    public void Dispose() => ProgramRun.Close();

    [Fact]
    public void AnAddedImageTargetIsPlacedWhereTheClickOnTheSceneLandsSavedWithItsViewAndUndone()
    {
        var tenantId = ProgramRun.CreateTenant(Email, "h14marker Targets");
        var projectGuid = ProgramRun.CreateProject(Email, tenantId, "h14marker Wharf");
        ProgramRun.OpenProject(Email, tenantId, "h14marker Wharf");
        ProgramRun.WaitForMap();
        var editor = SequenceJobsTests.CreateXrView();
        var active = Injector.Resolve<IActiveArView>();
        editor.EditName.text = "h14marker Wharf View";

        // Add Image Target: a new, unplaced marker becomes the selection.
        ViewStateTests.Window<LocationMarkerMenuInstaller>().Actions.NamedActions.Single(a => a.Name == "Add Image Target").Action.Invoke();
        var marker = Injector.Resolve<ILocationMarkerSelection>().Single();
        Assert.True(marker.Transform.IsNaN);

        // A click on the scene, whose ray meets the map's ground in front of the camera, drops it where the ray lands.
        ProgramRun.Command($"click SceneDropZone");
        // The click the drop used is released all the same: no button stays down for the scene's next click or drag.
        Assert.Empty(Injector.Resolve<IPointerManager>().IdToPointerDown);
        // (The ray now meets the marker first, lying on the ground.)
        var hit = Physics.RaycastAll(Camera.main.ScreenPointToRay(Input.mousePosition), Camera.main.farClipPlane).Single(h => h.collider.name == "GroundTile");
        var markers = Injector.Resolve<ILocationMarkers>().AllMarkers;
        Assert.Same(marker, markers.Single());
        Assert.Equal("Image Target 1", marker.Name);
        Assert.True(Vector3.Distance(hit.point, marker.Transform.Position.ToWorldPosition()) < 0.01f, $"{hit.point} {marker.Transform}");
        // Its label over the scene (issue 29) bears its name.
        var labels = Object.FindObjectOfType<LocationMarkerLabelsView>().MarkerToLabel;
        Assert.Equal("Image Target 1", labels[marker].Label.text);

        // Saved with its XR view (which takes the editor's marker list a frame later), the marker reaches the backend; undo
        // takes the placing back.
        Assert.True(HeadlessPlayer.RunUntil(() => active.Value.locationMarkers?.Count == 1, 1000, 10));
        editor.SaveButton.onClick.Invoke();
        Assert.True(HeadlessPlayer.RunUntil(() => ProgramRun.Events(Email, tenantId, projectGuid)
            .Any(e => ((string)e["Key"]).EndsWith("/update") && ((string)e["DataJson"]).Contains("Image Target 1")), 1000, 10));
        Injector.Resolve<IUndoRedo>().Undo();
        Assert.Empty(markers);
        Assert.Empty(labels);
    }
}
