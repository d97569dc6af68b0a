using System;
using System.IO;
using System.Linq;
using Esri.ArcGISMapsSDK.Components;
using Esri.GameEngine.Map;
using UnityEngine;
using Xunit;
using static ProgramRun;
using Object = UnityEngine.Object;

/// <summary>
/// In the project scene as the start builds it: the GIS map and its load timeout, the map layers panel
/// and its GIS events, the GIS settings and coordinate conversion.
/// </summary>
public class GisJobsTests : IDisposable
{
    public void Dispose() => ProgramRun.Close();

    /// <summary>Another user's program made or updated a project at this location.</summary>
    static string SendProject(string email, int tenantId, ProjectCreateData project)
    {
        (project.createUserId, project.latitude, project.longitude) = (email, 51.5, -0.12);
        LicensedSignIn.Post(Backend, LicensedSignIn.Token(email), $"api/tenants/{tenantId}/events", new[] { project.BuildEvent(project.guid, project.guid) });
        return project.guid;
    }

    /// <summary>The map has loaded: its root is placed and the project's GIS data set up on it.</summary>
    static bool MapLoaded() => GisExtensions.HasHPRoot && !GisExtensions.HPRoot.WorldMatrix.Equals(Unity.Mathematics.double4x4.identity)
        && Injector.Resolve<IGisDataController>().ProjectGisData != null;

    [Fact]
    public void TheMapIsSetAtTheProjectsLocationAndAMapThatDoesNotLoadOffersToReloadOrReturnToTheMenu()
    {
        const string email = "k16a.map@example.com";
        var tenantId = CreateTenant(email, "k16a Maps");
        var projectGuid = SendProject(email, tenantId, new ProjectCreateData { guid = Guid.NewGuid().ToString(), name = "k16a Quay" });
        OpenProject(email, tenantId, "k16a Quay");
        Assert.True(HeadlessPlayer.RunUntil(MapLoaded, 1500, 10));
        var map = GisExtensions.ArcGISMapComponent;
        Assert.Equal((ArcGISMapType.Global, -0.12, 51.5), (map.MapType, map.OriginPosition.X, map.OriginPosition.Y));
        Assert.Equal(NamedResources.GetBaseMapData("Imagery").Url, map.Basemap);
        Assert.Equal("Terrain 3D", map.MapElevation.ElevationSources.Single().Name);
        Assert.Same(map.transform, Camera.main.transform.parent);

        // Another user's program gives the project a custom base map, whose host answers 404: the map is left
        // undrawn.
        SendProject(email, tenantId, new ProjectUpdateData { guid = projectGuid, name = "k16a Quay", useCustomGisData = true, customGisData = new CustomGisData { BaseMap = Backend.Url + "/gis/k16a/MapServer" } });
        UserInputView popup = null;
        Assert.True(HeadlessPlayer.RunUntil(() => (popup = Popup(GisMapLoadTimeoutController.Heading)) != null, 3000, 10));
        Assert.Equal(ArcGISMapType.Local, map.MapType);
        Assert.EndsWith(GisMapLoadTimeoutController.CustomGISMessage.Split("\n")[1], popup.GetComponentsInChildren<Deets.LabelledFieldView>().First().LabelText.text);
        Assert.Equal(Backend.Url + "/gis/k16a/MapServer", popup.GetComponentsInChildren<Deets.InputFieldView>().First().Text);
        var buttons = popup.OtherButtons.Prepend(popup.AcceptButton).Where(b => b != null).Select(b => b.Text).ToArray();
        Assert.Contains(GisMapLoadTimeoutController.ButtonReloadProject, buttons);
        Assert.Contains(GisMapLoadTimeoutController.ButtonReturnToMenu, buttons);
    }

    /// <summary>Another user's program moves the project while it opens, before its map exists: the map is
    /// made at the new location and handling the move fails nowhere.</summary>
    [Fact]
    public void AProjectMovedByAnotherUserBeforeItsMapExistsGetsItsMapAtTheNewLocation()
    {
        const string email = "k16a.moved@example.com";
        var tenantId = CreateTenant(email, "k16a Moved");
        var projectGuid = SendProject(email, tenantId, new ProjectCreateData { guid = Guid.NewGuid().ToString(), name = "k16a Wharf" });
        OpenProjectMenu(email, tenantId);
        var projects = Injector.Resolve<ProjectControllerPC>();
        Assert.True(HeadlessPlayer.RunUntil(() => projects.ProjectDataController.ProjectDatas.Any(p => p.name == "k16a Wharf"), 1000, 10));
        // What fails in handling an event is only written to the error output.
        var errors = new StringWriter();
        var output = Console.Error;
        Console.SetError(errors);
        try
        {
            projects.LoadProject(projects.ProjectDataController.ProjectDatas.Single(p => p.name == "k16a Wharf"));
            LicensedSignIn.Post(Backend, LicensedSignIn.Token(email), $"api/tenants/{tenantId}/events", new[] { new ProjectUpdateData { guid = projectGuid, name = "k16a Wharf", createUserId = email, latitude = 48.85, longitude = 2.35 }.BuildEvent(projectGuid, projectGuid) });
            Assert.True(HeadlessPlayer.RunUntil(() => Object.FindObjectsOfType<Zenject.SceneContext>().Any(c => c.gameObject.scene.name == IScenes.ProjectScene) && !projects.IsLoadingScene, 3000, 10));
            Assert.True(HeadlessPlayer.RunUntil(MapLoaded, 1500, 10));
        }
        finally { Console.SetError(output); }
        Assert.Equal((2.35, 48.85), (GisExtensions.ArcGISMapComponent.OriginPosition.X, GisExtensions.ArcGISMapComponent.OriginPosition.Y));
        Assert.DoesNotContain("Exception", errors.ToString());
    }

    /// <summary>A left drag of the ground pans the globe by the pointer's ground travel: the point grabbed
    /// stays under the pointer, at latitude -25 and at 52, and the camera stays at its height.</summary>
    [Theory]
    [InlineData(-25, 131, "Outback")]
    [InlineData(52, 5, "Polder")]
    public void ALeftDragOfTheGroundKeepsThePointGrabbedUnderThePointer(double latitude, double longitude, string name)
    {
        const string email = "t41a.pan@example.com";
        var tenantId = CreateTenant(email, "t41a Pan " + name);
        var guid = Guid.NewGuid().ToString();
        LicensedSignIn.Post(Backend, LicensedSignIn.Token(email), $"api/tenants/{tenantId}/events", new[] { new ProjectCreateData { guid = guid, name = name, createUserId = email, latitude = latitude, longitude = longitude }.BuildEvent(guid, guid) });
        OpenProject(email, tenantId, name);
        WaitForMap();
        var map = GisExtensions.ArcGISMapComponent;
        var grabbed = ProjectMenuProjectsTests.Ground(map, 900, 500);
        Command($"drag 900 500 20 -30");
        var under = ProjectMenuProjectsTests.Ground(map, 920, 470);
        Assert.InRange(Unity.Mathematics.math.length(grabbed - under), 0, 0.5);
        Assert.InRange(map.View.WorldToGeographic(Camera.main.GetComponent<Esri.HPFramework.HPTransform>().UniversePosition).Z, 999, 1001);
    }

    /// <summary>Held W flies the map's camera forward on every frame the key is down, not on its press alone.</summary>
    [Fact]
    public void HoldingWMovesTheMapsCameraOnEveryFrameItIsHeld()
    {
        const string email = "m74f.fly@example.com";
        var tenantId = CreateTenant(email, "m74f Fly");
        CreateProject(email, tenantId, "m74f Field");
        OpenProject(email, tenantId, "m74f Field");
        WaitForMap();
        var camera = Camera.main.GetComponent<Esri.HPFramework.HPTransform>();
        Command($"hold w");
        try
        {
            HeadlessPlayer.Frames(3);
            for (var i = 0; i < 4; i++)
            {
                var before = camera.UniversePosition;
                HeadlessPlayer.Frame();
                Assert.NotEqual(before, camera.UniversePosition);
            }
        }
        finally
        {
            Command($"release w");
        }
    }

    [Fact]
    public void LayersAddedByUrlAndFileGoToTheMapAndAreReorderedFadedHiddenAndRemovedThroughGisEvents()
    {
        const string email = "k16a.layers@example.com";
        var tenantId = CreateTenant(email, "k16a Layers");
        var projectGuid = SendProject(email, tenantId, new ProjectCreateData { guid = Guid.NewGuid().ToString(), name = "k16a Wharf" });
        OpenProject(email, tenantId, "k16a Wharf");
        Assert.True(HeadlessPlayer.RunUntil(MapLoaded, 1500, 10));
        var data = Injector.Resolve<IGisDataController>();
        var view = Object.FindObjectOfType<GisLayerView>();
        var map = GisExtensions.ArcGISMapComponent;
        const string url = "https://gis.example.com/arcgis/rest/services/Parcels/MapServer";

        view.PickUrlButton.Button.onClick.Invoke();
        view.NameField.Text = "Parcels";
        view.UrlField.Text = url;
        Click(Popup("Add Layer"), "Add");
        Assert.True(HeadlessPlayer.RunUntil(() => data.ProjectGisData.Layers.Count == 1 && map.Layers.Any(l => l.Source == url), 1000, 10));
        var file = Path.Combine(Path.GetTempPath(), "k16a site.slpk");
        view.PickFileButton.Button.onClick.Invoke();
        view.FilePickerField.Value = file;
        Click(Popup("Add Layer File"), "Add");
        Assert.True(HeadlessPlayer.RunUntil(() => data.ProjectGisData.Layers.Count == 2 && map.Layers.Any(l => l.Source == file), 1000, 10));
        GisLayerViewItem Item(string name) => view.ContentRoot.GetComponentsInChildren<GisLayerViewItem>().Single(i => i.NameInput.text == name);
        Assert.Equal(new[] { "Parcels", "k16a site" }, view.ContentRoot.GetComponentsInChildren<GisLayerViewItem>().Select(i => i.NameInput.text));

        Item("k16a site").UpButton.onClick.Invoke();
        Assert.True(HeadlessPlayer.RunUntil(() => view.ContentRoot.GetComponentsInChildren<GisLayerViewItem>().Select(i => i.NameInput.text).SequenceEqual(new[] { "k16a site", "Parcels" }), 1000, 10));
        Item("Parcels").OpacitySlider.value = 40;
        Item("Parcels").VisibilityToggle.isOn = false;
        Assert.Equal((0.4f, false), (map.Layers.Single(l => l.Source == url).Opacity, map.Layers.Single(l => l.Source == url).IsVisible));

        Item("k16a site").DeleteButton.onClick.Invoke();
        Click(Popup("Remove Layer?"), "Remove");
        Assert.True(HeadlessPlayer.RunUntil(() => data.ProjectGisData.Layers.Count == 1 && map.Layers.All(l => l.Source != file), 1000, 10));
        var layersSent = ProgramRun.Events(email, tenantId, projectGuid).Where(e => ((string)e["Key"]).EndsWith("/layers")).ToArray();
        Assert.Equal(4, layersSent.Length);
    }
    [Fact]
    public void SettingsTurnOnOsmBuildingsAndGoogleTilesFromTheKeyServiceSetNormalsAndPositionsConvertWithTheMap()
    {
        const string email = "k16a.settings@example.com";
        const string tiles = "https://tile.example.com/v1/3dtiles/root.json?key=k16a";
        // The key service's answer for the photorealistic tiles asset.
        using (var client = new System.Net.Http.HttpClient())
            client.PutAsync(Backend.Url + "/consumption/GetCesiumIonAsset", new System.Net.Http.StringContent("{\"options\":{\"url\":\"" + tiles + "\"}}")).Result.EnsureSuccessStatusCode();
        var tenantId = CreateTenant(email, "k16a Settings");
        var projectGuid = SendProject(email, tenantId, new ProjectCreateData { guid = Guid.NewGuid().ToString(), name = "k16a Pier" });
        OpenProject(email, tenantId, "k16a Pier");
        Assert.True(HeadlessPlayer.RunUntil(MapLoaded, 1500, 10));
        var view = Object.FindObjectOfType<GisLayerView>();
        var map = GisExtensions.ArcGISMapComponent;

        // The settings' toggles write their fields' values, as their toggles do when clicked.
        view.OsmBuildingsToggle.Value.Value.Value = true;
        view.Google3dTilesToggle.Value.Value.Value = true;
        Assert.True(map.Layers.Single(l => l.Name == "OsmBuildings").IsVisible);
        Assert.True(map.Layers.Single(l => l.Source == tiles).IsVisible);
        view.OsmBuildingsToggle.Value.Value.Value = false;
        Assert.False(map.Layers.Single(l => l.Name == "OsmBuildings").IsVisible);
        // The normals toggle's change goes out as a GIS event.
        view.NormalToggle.Value.Value.Value = !view.NormalToggle.Value.Value.Value.ValueOrDefault();
        Assert.True(HeadlessPlayer.RunUntil(() => ProgramRun.Events(email, tenantId, projectGuid).Any(e => ((string)e["Key"]).EndsWith("/normals")), 500, 10));

        // A point 100 m east and 50 m up of the project's origin, in the map's world space and back.
        var converter = Injector.Resolve<GisCoordinateConverter>();
        var east = new VbPosition(-0.12 + 100 / (6378137 * Math.Cos(51.5 * Math.PI / 180) * Math.PI / 180), 51.5, 50);
        var world = converter.ToWorldPosition(east);
        Assert.True(Vector3.Distance(new Vector3(100, 50, 0), world) < 0.5f, world.ToString());
        var back = converter.ToVbPosition(converter.ToUniversePosition(world));
        Assert.Equal((Math.Round(east.Longitude, 6), east.Latitude, 50d), (Math.Round(back.Longitude, 6), Math.Round(back.Latitude, 6), Math.Round(back.Altitude, 1)));

        // An object placed by its universe position alone, moved far along its parallel, is turned as its
        // heading, pitch and roll say at the place it moved to.
        var bare = new GameObject("k16a bare");
        bare.transform.SetParent(GisExtensions.HPRootContainerTransform, false);
        var hp = bare.AddComponent<Esri.HPFramework.HPTransform>();
        converter.Apply(new VbTransform(east, VbRotation.Default), bare.transform);
        var far = new VbPosition(29.88, 51.5, 50);
        converter.Apply(new VbTransform(far, VbRotation.Default), bare.transform);
        var turned = converter.ToUniverseRotation(VbRotation.Default, converter.ToUniversePosition(far));
        Assert.True(Math.Abs(Unity.Mathematics.math.dot(hp.UniverseRotation.value, turned.value)) > 0.99999f, hp.UniverseRotation + " " + turned);
        Object.Destroy(bare);
    }
}
