using System;
using System.Linq;
using Esri.GameEngine.Map;
using Esri.GameEngine.MapView;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;
using static ProgramRun;
using Object = UnityEngine.Object;

/// <summary>
/// In the project scene as the start builds it: the map-load timeout's reload with the base map
/// cleared; the ArcGIS OAuth sign-in of a custom base map through the local redirect listener.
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
        // Another user's program made the project with a custom base map, whose host answers 404.
        LicensedSignIn.Post(Backend, LicensedSignIn.Token(email), $"api/tenants/{tenantId}/events", new[] { new ProjectCreateData { guid = guid, name = "h16map Dock",
            createUserId = email, latitude = 51.5, longitude = -0.12, useCustomGisData = true, customGisData = new CustomGisData { BaseMap = Backend.Url + "/gis/h16map/MapServer" } }.BuildEvent(guid, guid) });
        var scene = OpenProject(email, tenantId, "h16map Dock");
        UserInputView popup = null;
        Assert.True(HeadlessPlayer.RunUntil(() => (popup = Popup(GisMapLoadTimeoutController.Heading)) != null, 3000, 10));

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

    [Fact]
    public void ACustomBaseMapOnAnArcGisPortalIsDrawnOnceTheUserSignsInThroughTheRedirectListener()
    {
        const string email = "h16map.signin@example.com", portal = "https://h16map.maps.arcgis.com";
        var tenantId = CreateTenant(email, "h16map SignIn");
        var guid = Guid.NewGuid().ToString();
        // Another user's program made the project with a custom base map that the portal's sign-in guards.
        LicensedSignIn.Post(Backend, LicensedSignIn.Token(email), $"api/tenants/{tenantId}/events", new[] { new ProjectCreateData { guid = guid, name = "h16map Berth",
            createUserId = email, latitude = 51.5, longitude = -0.12, useCustomGisData = true, customGisData = new CustomGisData { BaseMap = portal + "/arcgis/rest/services/Site/MapServer" } }.BuildEvent(guid, guid) });
        OpenProject(email, tenantId, "h16map Berth");

        // The map asks for the sign-in: the browser opens the portal's authorize page, which returns to the app's redirect listener.
        var status = Injector.Resolve<IGisStatus>();
        Assert.True(HeadlessPlayer.RunUntil(() => Application.LastOpenedURL?.StartsWith(portal + "/sharing/rest/oauth2/authorize?") == true && status.DrawStatus.Value == ArcGISDrawStatus.InProgress, 1500, 10));
        Esri.ArcGISMapsSDK.Authentication.ArcGISAuthenticationManager.OAuthUserConfigurations.TryFind(c => c.PortalURL == portal, out var config);
        Assert.Contains("redirect_uri=" + Uri.EscapeDataString(config.RedirectURI) + "&code_challenge=", Application.LastOpenedURL);
        HeadlessPlayer.Frames(5);
        Assert.Equal(ArcGISDrawStatus.InProgress, status.DrawStatus.Value);

        // The user signs in on the page; the listener takes the code, the token is fetched and the map is drawn.
        using (var browser = new System.Net.Http.HttpClient())
            Assert.Equal("Signed in. You can close this page.", browser.GetStringAsync(StandInHosts.Map(new Uri(Application.LastOpenedURL + "&login_hint=" + email))).Result);
        Assert.True(HeadlessPlayer.RunUntil(() => status.DrawStatus.Value == ArcGISDrawStatus.Completed, 1000, 10));
    }
}
