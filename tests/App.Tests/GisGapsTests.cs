using System;
using System.IO;
using System.Linq;
using Esri.ArcGISMapsSDK.Components;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static ProgramRun;
using Object = UnityEngine.Object;

/// <summary>
/// In the project scene as the start builds it, on the paths the other GIS tests leave: the
/// map-load timeout's return to the menu; an elevation layer from a file, another user's layers coming back, a layer
/// edited; the POI base map, quality and elevation settings kept on the device; a model set down on the map's ground.
/// </summary>
public class GisGapsTests : IDisposable
{
    public void Dispose() => ProgramRun.Close();

    /// <summary>The map has loaded: its root is placed and the project's GIS data set up on it.</summary>
    static bool MapLoaded() => GisExtensions.HasHPRoot && !GisExtensions.HPRoot.WorldMatrix.Equals(Unity.Mathematics.double4x4.identity)
        && Injector.Resolve<IGisDataController>().ProjectGisData != null;

    [Fact]
    public void AMapThatDoesNotLoadIsLeftForTheProjectMenuWithTheProjectUnchanged()
    {
        const string email = "h16aud.return@example.com";
        var tenantId = CreateTenant(email, "h16aud Return");
        var guid = Guid.NewGuid().ToString();
        // Another user's program made the project with a custom base map, whose host answers 404.
        LicensedSignIn.Post(Backend, LicensedSignIn.Token(email), $"api/tenants/{tenantId}/events", new[] { new ProjectCreateData { guid = guid, name = "h16aud Spit",
            createUserId = email, latitude = 51.5, longitude = -0.12, useCustomGisData = true, customGisData = new CustomGisData { BaseMap = Backend.Url + "/gis/h16aud/MapServer" } }.BuildEvent(guid, guid) });
        OpenProject(email, tenantId, "h16aud Spit");
        UserInputView popup = null;
        Assert.True(HeadlessPlayer.RunUntil(() => (popup = Popup(GisMapLoadTimeoutController.Heading)) != null, 3000, 10));

        Click(popup, GisMapLoadTimeoutController.ButtonReturnToMenu);
        var projects = Injector.Resolve<ProjectControllerPC>();
        Assert.True(HeadlessPlayer.RunUntil(() => Object.FindObjectOfType<ProjectMenuView>() != null && !projects.IsLoadingScene
            && !Object.FindObjectsOfType<Zenject.SceneContext>().Any(c => c.gameObject.scene.name == IScenes.ProjectScene), 3000, 10));
        // The project keeps its custom base map.
        var project = ProgramRun.Events(email, tenantId, guid).Select(e => Newtonsoft.Json.Linq.JObject.Parse((string)e["DataJson"])).Last(d => d["name"] != null);
        Assert.Equal((true, Backend.Url + "/gis/h16aud/MapServer"), ((bool)project["useCustomGisData"], (string)project["customGisData"]["BaseMap"]));
    }

    [Fact]
    public void ATifAddedAsElevationJoinsTheMapsTerrainAndStaysHiddenWhenAnotherUsersLayersComeBack()
    {
        const string email = "h16aud.elevation@example.com";
        var tenantId = CreateTenant(email, "h16aud Elevation");
        var projectGuid = CreateProject(email, tenantId, "h16aud Dune");
        OpenProject(email, tenantId, "h16aud Dune");
        Assert.True(HeadlessPlayer.RunUntil(MapLoaded, 1500, 10));
        var data = Injector.Resolve<IGisDataController>();
        var view = Object.FindObjectOfType<GisLayerView>();
        var map = GisExtensions.ArcGISMapComponent;

        // The user adds a height model file, choosing the elevation type: it goes to the map's terrain after the base one.
        var file = Path.Combine(Path.GetTempPath(), "h16aud dem.tif");
        view.PickFileButton.Button.onClick.Invoke();
        view.FilePickerField.Value = file;
        view.LayerTypeField.ValueString = "ArcGisElevation";
        Click(Popup("Add Layer File"), "Add");
        Assert.True(HeadlessPlayer.RunUntil(() => map.MapElevation.ElevationSources.Select(s => s.Source).SequenceEqual(new[] { ArcGISMapComponent.DefaultElevationSourceData.Source, file }), 1000, 10));
        view.ContentRoot.GetComponentsInChildren<GisLayerViewItem>().Single().VisibilityToggle.isOn = false;
        Assert.False(map.MapElevation.ElevationSources.Last().IsEnabled);

        // Another user's program adds a vector tile package: it comes back as a vector tile layer; the user's hidden terrain stays hidden.
        const string vtpk = "https://gis.example.com/h16aud/harbour.vtpk";
        var layers = data.ProjectGisData.Layers.Select(l => new GisLayer(l)).Append(new GisLayer("h16aud harbour", vtpk, 1, true, false, VBLayerTypes.Guess)).ToList();
        LicensedSignIn.Post(Backend, LicensedSignIn.Token("h16aud.site@example.com"), $"api/tenants/{tenantId}/events",
            new[] { ((IEventData)new GisLayersData { Layers = layers }).BuildEvent(projectGuid, data.ProjectGisData.GUID) });
        Assert.True(HeadlessPlayer.RunUntil(() => view.ContentRoot.GetComponentsInChildren<GisLayerViewItem>().Length == 2 && map.Layers.Any(l => l.Source == vtpk), 1000, 10));
        Assert.Equal(LayerTypes.ArcGISVectorTileLayer, map.Layers.Single(l => l.Source == vtpk).Type);
        Assert.Equal((file, false), (map.MapElevation.ElevationSources.Last().Source, map.MapElevation.ElevationSources.Last().IsEnabled));
    }

    [Fact]
    public void EditingAUrlLayerFlagsANameAnotherLayerHasAndItsNewUrlGoesToTheMap()
    {
        const string email = "h16aud.edit@example.com", roads = "https://gis.example.com/h16aud/Roads/MapServer", rail = "https://gis.example.com/h16aud/Rail/MapServer";
        var tenantId = CreateTenant(email, "h16aud Edit");
        var projectGuid = CreateProject(email, tenantId, "h16aud Sidings");
        // Another user's program set up the project's map with two layers.
        var gis = Guid.NewGuid().ToString();
        LicensedSignIn.Post(Backend, LicensedSignIn.Token(email), $"api/tenants/{tenantId}/events", new[] { ((IEventData)new GisCreateData { GUID = gis }).BuildEvent(projectGuid, gis),
            ((IEventData)new GisLayersData { Layers = new() { new GisLayer("Roads", roads, 0, true, false, VBLayerTypes.Guess), new GisLayer("Rail", rail, 1, true, false, VBLayerTypes.Guess) } }).BuildEvent(projectGuid, gis) });
        OpenProject(email, tenantId, "h16aud Sidings");
        var map = GisExtensions.ArcGISMapComponent;
        Assert.True(HeadlessPlayer.RunUntil(() => MapLoaded() && (map = GisExtensions.ArcGISMapComponent).Layers.Any(l => l.Source == rail), 1500, 10));
        var view = Object.FindObjectOfType<GisLayerView>();

        view.ContentRoot.GetComponentsInChildren<GisLayerViewItem>().Single(i => i.NameInput.text == "Rail").EditButton.onClick.Invoke();
        Assert.Equal(("Rail", rail), (view.NameField.Text, view.UrlField.Text));
        // The user types in a field and leaves it.
        static void Type(Deets.IInputFieldView field, string text) { var input = ((Deets.InputFieldView)field).InputField; input.text = text; input.onEndEdit.Invoke(text); }
        Type(view.NameField, "Roads");
        Assert.Equal("Please enter a unique layer name", view.NameField.Value.Error.Value);
        Type(view.NameField, "Rail North");
        Assert.Null(view.NameField.Value.Error.Value);
        Type(view.UrlField, rail + "/2");
        Click(Popup("Edit Layer"), "Apply");
        Assert.True(HeadlessPlayer.RunUntil(() => map.Layers.Any(l => l.Source == rail + "/2" && l.Name == "Rail North") && map.Layers.All(l => l.Source != rail), 1000, 10));
        Assert.Equal(new[] { "Roads", "Rail North" }, view.ContentRoot.GetComponentsInChildren<GisLayerViewItem>().Select(i => i.NameInput.text));
    }

    [Fact]
    public void ThePoiBaseMapQualityAndElevationChosenInTheSettingsGoToTheMapAndItsCamera()
    {
        const string email = "h16aud.settings@example.com";
        var tenantId = CreateTenant(email, "h16aud Settings");
        CreateProject(email, tenantId, "h16aud Jetty");
        OpenProject(email, tenantId, "h16aud Jetty");
        Assert.True(HeadlessPlayer.RunUntil(MapLoaded, 1500, 10));
        var view = Object.FindObjectOfType<GisLayerView>();
        var map = GisExtensions.ArcGISMapComponent;

        view.BaseMapLayerDropdown.value = view.BaseMapLayerDropdown.options.FindIndex(o => o.text == "Imagery + POI");
        Assert.Equal(NamedResources.GetBaseMapData("Imagery + POI").Url, map.Basemap);
        // One step left from High.
        view.QualityToggle.LeftButton.onClick.Invoke();
        Assert.Equal(("Medium", 0.4f), (view.QualityToggle.Label.text, Camera.main.GetComponent<ArcGISCameraComponent>().qualityScalingFactor));
        // The height pair shows the elevation on; its Off, clicked, turns it off.
        Toggle Half(string name) => view.HeightToggle.Toggle.GetComponentsInChildren<TBToggle>().Single(t => t.name == name);
        Assert.Equal((true, false), (Half("_onToggle").isOn, Half("_offToggle").isOn));
        UnityEngine.EventSystems.EventSystem.Ensure().Click(Half("_offToggle").gameObject);
        Assert.Empty(map.MapElevation.ElevationSources);

        // They are kept on this device: the project left and opened again shows them.
        var projects = Injector.Resolve<ProjectControllerPC>();
        Object.FindObjectOfType<ExitProjectView>().BackToMainMenuButton.onClick.Invoke();
        Assert.True(HeadlessPlayer.RunUntil(() => Object.FindObjectOfType<ProjectMenuView>() != null && !projects.IsLoadingScene, 1000, 10));
        projects.LoadProject(projects.ProjectDataController.ProjectDatas.Single(p => p.name == "h16aud Jetty"));
        Assert.True(HeadlessPlayer.RunUntil(() => Object.FindObjectOfType<GisLayerView>() is { } v && v != view && MapLoaded() && GisExtensions.ArcGISMapComponent != map, 3000, 10));
        view = Object.FindObjectOfType<GisLayerView>();
        map = GisExtensions.ArcGISMapComponent;
        Assert.Equal(("Imagery + POI", "Medium", false), (view.BaseMapLayerDropdown.options[view.BaseMapLayerDropdown.value].text, view.QualityToggle.Label.text, view.HeightToggle.Value.Value.Value.ValueOrDefault()));
        Assert.True(HeadlessPlayer.RunUntil(() => Camera.main.GetComponent<ArcGISCameraComponent>()?.qualityScalingFactor == 0.4f, 1000, 10));
        Assert.Equal(NamedResources.GetBaseMapData("Imagery + POI").Url, map.Basemap);
        Assert.Empty(map.MapElevation.ElevationSources);
    }
}
