using System;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// In the project scene as the start builds it: the XR editor's image targets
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
        // Its label over the scene bears its name.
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

    /// <summary>An image target selected by a click and deleted with the Delete key comes back at its
    /// place with Ctrl+Z, where a click selects it, and goes again with Ctrl+Y; the other one stays.</summary>
    [Fact]
    public void AnImageTargetDeletedWithTheDeleteKeyIsUndoneAndRedone()
    {
        var tenantId = ProgramRun.CreateTenant(Email, "i40a Targets");
        ProgramRun.CreateProject(Email, tenantId, "i40a Wharf");
        ProgramRun.OpenProject(Email, tenantId, "i40a Wharf");
        ProgramRun.WaitForMap();
        ProgramRun.Show("XRViewsMenu");
        ProgramRun.Command($"click XRViewsMenu/Actions/ContentRoot/ButtonTemplate(Clone)/Button");
        foreach (var at in new[] { "1100 500", "700 500" })
        {
            ProgramRun.Show("LocationMarkersMenu");
            ProgramRun.Command($"click LocationMarkersMenu/Actions/ContentRoot/ButtonTemplate(Clone)/Button#2");
            ProgramRun.Command($"click {at}");
        }
        var markers = Injector.Resolve<ILocationMarkers>().AllMarkers;
        var (first, second) = (markers.Single(m => m.Name == "Image Target 1"), markers.Single(m => m.Name == "Image Target 2"));
        var place = first.Transform.Position;
        ProgramRun.Command($"click 1100 500");
        ProgramRun.Command($"key Delete");
        UserInputView dialog = null;
        Assert.True(HeadlessPlayer.RunUntil(() => (dialog = ProgramRun.Popup("Delete Image Target 1?")) != null, 1000, 10));
        ProgramRun.Click(dialog, "Delete");
        Assert.Same(second, markers.Single());
        ProgramRun.Command($"key ctrl+z");
        Assert.True(HeadlessPlayer.RunUntil(() => markers.SequenceEqual(new[] { second, first }), 1000, 10));
        Assert.Equal(place, first.Transform.Position);
        // A click there selects it again.
        var exceptions = new System.Collections.Generic.List<string>();
        Application.LogCallback log = (message, stack, type) => { if (type == LogType.Exception) exceptions.Add(message); };
        Application.logMessageReceived += log;
        ProgramRun.Command($"click 600 700");
        ProgramRun.Command($"click 1100 500");
        Application.logMessageReceived -= log;
        Assert.Empty(exceptions);
        Assert.Same(first, Injector.Resolve<ILocationMarkerSelection>().Single());
        ProgramRun.Command($"key ctrl+y");
        Assert.True(HeadlessPlayer.RunUntil(() => markers.SequenceEqual(new[] { second }), 1000, 10));
    }
}
