using System;
using System.Linq;
using Esri.GameEngine.Map;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;
using static ProgramRun;
using Object = UnityEngine.Object;

/// <summary>
/// Issue 16's job 1 in the project scene as the start builds it: the map-load timeout's reload with the base map cleared.
/// </summary>
public class GisMapSignInTests : IDisposable
{
    public void Dispose() => ProgramRun.Close();

    [Fact]
    public void AProjectWhoseCustomBaseMapDoesNotLoadIsClearedAndReloadedWithTheDefaultMap()
    {
        const string email = "h16map.reload@example.com";
        var tenantId = CreateTenant(email, "h16map Reload");
        var guid = Guid.NewGuid().ToString();
        // Another user's program made the project with a custom base map, which does not load.
        LicensedSignIn.Post(Backend, LicensedSignIn.Token(email), $"api/tenants/{tenantId}/events", new[] { new ProjectCreateData { guid = guid, name = "h16map Dock",
            createUserId = email, latitude = 51.5, longitude = -0.12, useCustomGisData = true, customGisData = new CustomGisData { BaseMap = Backend.Url + "/gis/h16map/MapServer" } }.BuildEvent(guid, guid) });
        var scene = OpenProject(email, tenantId, "h16map Dock");
        UserInputView popup = null;
        Assert.True(HeadlessPlayer.RunUntil(() =>
        {
            if (GisExtensions.HasHPRoot) GisExtensions.HPRoot.SetRootUniverse(default, Esri.ArcGISMapsSDK.Utils.Math.Quaterniond.Identity);
            return (popup = Popup(GisMapLoadTimeoutController.Heading)) != null;
        }, 3000, 10));

        // The user clears the URLs and reloads: the project goes out without its custom map and opens again with the default one.
        popup.GetComponentsInChildren<Deets.ButtonFieldView>().Single(b => b.Text == "Clear").Button.onClick.Invoke();
        Click(popup, GisMapLoadTimeoutController.ButtonReloadProject);
        var projects = Injector.Resolve<ProjectControllerPC>();
        Assert.True(HeadlessPlayer.RunUntil(() => Object.FindObjectsOfType<Zenject.SceneContext>().SingleOrDefault(c => c.gameObject.scene.name == IScenes.ProjectScene) is { } c && c != scene
            && !projects.IsLoadingScene && GisExtensions.HasHPRoot && GisExtensions.ArcGISMapComponent.MapType == ArcGISMapType.Global, 3000, 10));
        Assert.Equal(NamedResources.GetBaseMapData("Imagery").Url, GisExtensions.ArcGISMapComponent.Basemap);
        var update = ProgramRun.Events(email, tenantId, guid).Select(e => JObject.Parse((string)e["DataJson"])).Last(d => d["name"] != null);
        Assert.Equal((false, ""), ((bool)update["useCustomGisData"], (string)update["customGisData"]["BaseMap"]));
    }
}
