using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// The projects of the project menu: behind the licence check, the chosen tenant's projects are
/// listed, filtered and sorted by ProjectMenuControllerPC through ProjectMenuView; a project is created from the menu's
/// create panel; projects are cloned, renamed, updated, archived and restored.
/// </summary>
public class ProjectMenuProjectsTests : IDisposable
{
    public void Dispose() => ProgramRun.Close();

    /// <summary>The rows' names as the user reads them, scrolling down the list.</summary>
    static string[] Rows(ProjectMenuView menu) => Enumerable.Range(0, menu.ProjectItemsList.RowCount).Select(i => Row(menu, i).MainLabel.text).ToArray();

    /// <summary>The list scrolled to the row; its item.</summary>
    static ProjectMenuProjectItem Row(ProjectMenuView menu, int row)
    {
        menu.ProjectItemsList.ScrollToRow(row);
        return (ProjectMenuProjectItem)menu.ProjectItemsList.GetRowItem(row);
    }

    static void Archive(string email, int tenantId, string guid) =>
        LicensedSignIn.Post(ProgramRun.Backend, LicensedSignIn.Token(email), $"api/tenants/{tenantId}/events",
            new[] { new ProjectRemovedData { GUID = guid, IsRemoved = true }.BuildEvent(guid, guid) });

    static void Put(string path, object answer)
    {
        using var client = new HttpClient();
        client.PutAsync(ProgramRun.Backend.Url + "/" + path, new StringContent(JsonConvert.SerializeObject(answer))).Result.EnsureSuccessStatusCode();
    }

    /// <summary>The tenant's events stored on the backend: each one's key and data.</summary>
    static (string Key, JObject Data)[] Events(string email, int tenantId)
    {
        return ProgramRun.Events(email, tenantId).Cast<JObject>()
            .Select(e => ((string)e.GetValue("key", StringComparison.OrdinalIgnoreCase), JObject.Parse((string)e.GetValue("dataJson", StringComparison.OrdinalIgnoreCase)))).ToArray();
    }

    [Fact]
    public void TheTenantsProjectsAreListedFilteredByTextSortedAndArchivedOnesShowApart()
    {
        const string email = "i11a.list@example.com";
        var tenantId = ProgramRun.CreateTenant(email, "i11a Harbour");
        var quay = ProgramRun.CreateProject(email, tenantId, "Quay Wall");
        ProgramRun.CreateProject(email, tenantId, "Apron Slab");
        ProgramRun.CreateProject(email, tenantId, "Berth Piles");
        ProgramRun.CreateProject(email, tenantId, "Dock Gate");
        Archive(email, tenantId, ProgramRun.CreateProject(email, tenantId, "Old Jetty"));
        var menu = ProgramRun.OpenProjectMenu(email, tenantId);

        menu.AZFilterToggle.isOn = true;
        HeadlessPlayer.Frames(2);
        // All rows show at once: a click on the fourth selects its project.
        Assert.Equal(new[] { "Apron Slab", "Berth Piles", "Dock Gate", "Quay Wall" }, menu.ProjectItemsList.GetComponentsInChildren<ProjectMenuProjectItem>().Select(r => r.MainLabel.text));
        ProgramRun.Command($"click MainToggle#4");
        Assert.Equal(quay, ProjectMenuControllerPC.SelectedProjectGuid.Value);

        menu.SearchProjectInputField.text = "PILE";
        HeadlessPlayer.Frames(2);
        Assert.Equal(new[] { "Berth Piles" }, Rows(menu));

        menu.SearchProjectInputField.text = "";
        menu.TrashedProjectsFilterToggle.isOn = true;
        HeadlessPlayer.Frames(2);
        Assert.Equal(new[] { "Old Jetty" }, Rows(menu));
        Assert.True(menu.ArchiveOptionsContentRoot.activeSelf);
    }

    [Fact]
    public void AProjectIsCreatedWithItsTypedLocationLookedUpCrsAndGridOffsetAndAnEmptyNameIsRefused()
    {
        const string email = "i11a.create@example.com";
        var tenantId = ProgramRun.CreateTenant(email, "i11a Airfield");
        var menu = ProgramRun.OpenProjectMenu(email, tenantId);
        Put("consumption/MapTilerGetOffset", new { results = new[] { new { x = 1757000.5, y = 5920000.25, z = 12.0 } } });

        // The create panel shows the map's project location.
        menu.CreateContentToggle.isOn = true;
        Assert.Equal("-25.3471011", menu.LatitudeInputField.text);
        // A click on the map far from the menu's views sets the location there.
        ProgramRun.Command($"click 1700 200");
        Assert.NotEqual(("-25.3471011", "131.0368291"), (menu.LatitudeInputField.text, menu.LongitudeInputField.text));
        menu.CreateProjectButton.onClick.Invoke();
        Assert.True(menu.ProjectNameErrorImage.activeSelf);
        Assert.False(menu.CreateProjectButton.interactable);

        menu.ProjectNameInputField.SimulateTyping("Runway 2");
        menu.LatitudeInputField.text = "-36.85";
        menu.LongitudeInputField.text = "174.76";
        Object.FindObjectOfType<ProjectLocationMapArcGIS>().GetProjectLocation(out double latitude, out double longitude);
        Assert.Equal((-36.85, 174.76), (latitude, longitude));
        // The CRS look-up lists the systems of the location's country; the one picked gives the grid offset.
        Put("consumption/MapTilerGetRegion", new { features = new[] { new { text = "New Zealand" } } });
        Put("consumption/MapTilerGetCRSInRegion", new { results = new[] { new { id = new { authority = "EPSG", code = 2193 }, name = "NZGD2000 / NZTM 2000" } }, total = 1 });
        menu.CRSButton.onClick.Invoke();
        Deets.LabelledButton item = null;
        Assert.True(HeadlessPlayer.RunUntil(() => (item = Object.FindObjectsOfType<CRSLookupView>().SingleOrDefault()?.ItemsRoot.GetComponentInChildren<Deets.LabelledButton>()) != null, 1000, 10));
        Assert.Equal("EPSG:2193 NZGD2000 / NZTM 2000", item.Text);
        item.Click();
        Assert.True(HeadlessPlayer.RunUntil(() => menu.GridOffSetXInputField.text == "1757000.5", 1000, 10));
        menu.CreateProjectButton.onClick.Invoke();

        var projects = Injector.Resolve<ProjectControllerPC>();
        Assert.True(HeadlessPlayer.RunUntil(() => projects.ProjectData?.name == "Runway 2" && !projects.IsLoadingScene, 1000, 10));
        var data = Events(email, tenantId).Single(e => e.Key.EndsWith("/project/" + e.Data["guid"] + "/new")).Data;
        Assert.Equal(("Runway 2", -36.85, 174.76, "EPSG:2193", 5920000.25),
            ((string)data["name"], (double)data["latitude"], (double)data["longitude"], (string)data["crsCode"], (double)data["gridOffset"]["y"]));
    }

    /// <summary>The location map is a globe. Moved to Auckland (typed), a click where the camera sees the
    /// earth there sets the place under the pointer: the pointer's ray met with the WGS84 ellipsoid in universe space.</summary>
    [Fact]
    public void AClickOnTheGlobeFarFromTheMapsOriginSetsThePlaceUnderThePointer()
    {
        const string email = "h35b.globe@example.com";
        var menu = ProgramRun.OpenProjectMenu(email, ProgramRun.CreateTenant(email, "h35b Globe"));
        ProgramRun.Command($"click CreateContentToggle");
        ProgramRun.Command($"type LatitudeInputField -36.8485");
        ProgramRun.Command($"type LongitudeInputField 174.7633");
        HeadlessPlayer.Frames(2);
        var map = Object.FindObjectOfType<Esri.ArcGISMapsSDK.Components.ArcGISMapComponent>();
        var place = map.View.WorldToGeographic(Ground(map, 1700, 300));

        ProgramRun.Command($"click 1700 300");
        Assert.True(Math.Abs(double.Parse(menu.LatitudeInputField.text) - place.Y) < 1e-3 && Math.Abs(double.Parse(menu.LongitudeInputField.text) - place.X) < 1e-3,
            $"{menu.LatitudeInputField.text} {menu.LongitudeInputField.text} / {place.Y} {place.X}");
    }

    /// <summary>No window lies over the map's middle (the exit view's Exit did), and the map's camera looks down
    /// from 10 km (it looked level, at the sky): a click 20 px above the middle sets the place about 210 m north of the camera's
    /// and leaves the program running, and the wheel there zooms the map.</summary>
    [Fact]
    public void AClickAtTheMapsMiddleSetsThePlaceThereAndTheWheelThereZoomsTheMap()
    {
        const string email = "h44a.middle@example.com";
        var menu = ProgramRun.OpenProjectMenu(email, ProgramRun.CreateTenant(email, "h44a Middle"));
        foreach (var line in new[] { "click CreateContentToggle", "click 960 560", "scroll 960 560 1", "frames 2" }) ProgramRun.Command($"{line}");
        Assert.False(Application.IsQuitting);
        var camera = Object.FindObjectOfType<GlobeMapCameraController>().cameraLocation.Position;
        Assert.InRange(double.Parse(menu.LatitudeInputField.text) - camera.Y, 1.5e-3, 2.5e-3);
        Assert.Equal(camera.X, double.Parse(menu.LongitudeInputField.text), 4);
        Assert.Equal(20000, camera.Z, 0);
    }

    [Fact]
    public void AClickOnAnEmptyPartOfAWindowLeavesThePlaceOnTheMap()
    {
        const string email = "h47d.window@example.com";
        var menu = ProgramRun.OpenProjectMenu(email, ProgramRun.CreateTenant(email, "h47d Window"));
        ProgramRun.Command($"click CreateContentToggle");
        var place = (menu.LatitudeInputField.text, menu.LongitudeInputField.text);
        foreach (var line in new[] { "click 200 400", "click 550 300", "click 800 300", "frames 2" }) ProgramRun.Command($"{line}");
        Assert.Equal(place, (menu.LatitudeInputField.text, menu.LongitudeInputField.text));
        ProgramRun.Command($"click 1300 560");
        Assert.NotEqual(place, (menu.LatitudeInputField.text, menu.LongitudeInputField.text));
    }

    /// <summary>The connection error window shows nothing while there is no error, and a click there sets the
    /// place on the map; once an error shows, its panel takes the click.</summary>
    [Fact]
    public void AClickWhereTheConnectionErrorShowsNothingSetsThePlace()
    {
        const string email = "h50b.error@example.com";
        var menu = ProgramRun.OpenProjectMenu(email, ProgramRun.CreateTenant(email, "h50b Error"));
        (string, string) Place() => (menu.LatitudeInputField.text, menu.LongitudeInputField.text);
        ProgramRun.Command($"click CreateContentToggle");
        var place = Place();
        ProgramRun.Command($"click 1700 900");
        Assert.NotEqual(place, place = Place());
        Injector.Resolve<IConnectionError>().Error.Value = "h50b offline";
        ProgramRun.Command($"click 1700 900");
        Assert.Equal(place, Place());
    }

    /// <summary>The universe point where the main camera's ray through the screen point meets the WGS84 ellipsoid.</summary>
    internal static Unity.Mathematics.double3 Ground(Esri.ArcGISMapsSDK.Components.ArcGISMapComponent map, float x, float y)
    {
        var root = map.GetComponent<Esri.HPFramework.HPRoot>();
        var ray = Camera.main.ScreenPointToRay(new Vector2(x, y));
        Unity.Mathematics.double3 from = root.InverseTransformPoint(Esri.HPFramework.HPMath.ToDouble3(ray.origin)),
            along = root.InverseTransformPoint(Esri.HPFramework.HPMath.ToDouble3(ray.origin + ray.direction)) - from;
        // The ellipsoid scaled to the unit sphere (universe Y is the polar axis): the nearer root of |from + t along| = 1.
        var scale = new Unity.Mathematics.double3(1, 1 / (1 - 1 / 298.257223563), 1) / 6378137.0;
        var (o, d) = (from * scale, along * scale);
        double a = Unity.Mathematics.math.dot(d, d), b = Unity.Mathematics.math.dot(o, d), c = Unity.Mathematics.math.dot(o, o) - 1;
        return from + along * ((-b - Math.Sqrt(b * b - a * c)) / a);
    }

    [Fact]
    public void TheSelectedProjectIsRenamedClonedArchivedAndRestored()
    {
        const string email = "i11a.edit@example.com";
        var tenantId = ProgramRun.CreateTenant(email, "i11a Depot");
        var guid = ProgramRun.CreateProject(email, tenantId, "Yard");
        var menu = ProgramRun.OpenProjectMenu(email, tenantId);
        menu.AZFilterToggle.isOn = true;
        HeadlessPlayer.Frames(2);

        // Each in its tab: the emptied rename field's error, in the closed rename tab, leaves the clone button enabled.
        foreach (var line in new[] { "click RenameContentToggle", "type RenameProjectInputField Yard East", "click RenameProjectButton" })
            ProgramRun.Command($"{line}");
        Assert.True(HeadlessPlayer.RunUntil(() => Rows(menu).SequenceEqual(new[] { "Yard East" }), 1000, 10));

        foreach (var line in new[] { "click CloneContentToggle", "type CloneProjectNameInputField Yard West", "click CloneProjectButton" })
            ProgramRun.Command($"{line}");
        Assert.True(HeadlessPlayer.RunUntil(() => Rows(menu).SequenceEqual(new[] { "Yard East", "Yard West" }), 1000, 10));
        Assert.Single(Events(email, tenantId), e => e.Key.EndsWith("/new") && (string)e.Data["parentProjectGuid"] == guid);

        // The clone is selected once it arrives; the original is chosen again and archived.
        Assert.True(HeadlessPlayer.RunUntil(() => Row(menu, 1).MainToggle.isOn, 1000, 10));
        Row(menu, 0).MainToggle.isOn = true;
        menu.DeleteProjectButton.onClick.Invoke();
        Object.FindObjectsOfType<UserInputView>().Single(p => p.Title == "Delete Project").AcceptButton.Click();
        Assert.True(HeadlessPlayer.RunUntil(() => Rows(menu).SequenceEqual(new[] { "Yard West" }), 1000, 10));

        menu.TrashedProjectsFilterToggle.isOn = true;
        Assert.Equal(new[] { "Yard East" }, Rows(menu));
        Row(menu, 0).SelectedToggle.isOn = true;
        menu.RestoreAllArchivedButton.onClick.Invoke();
        Object.FindObjectsOfType<UserInputView>().Single(p => p.Title == "Restore Archived Projects?").AcceptButton.Click();
        Assert.True(HeadlessPlayer.RunUntil(() => Rows(menu).Length == 0, 1000, 10));
        menu.TrashedProjectsFilterToggle.isOn = false;
        Assert.Equal(new[] { "Yard East", "Yard West" }, Rows(menu));
        Assert.Equal(new[] { true, false }, Events(email, tenantId).Where(e => e.Key == $"{guid}/project/{guid}/setprojectremoved").Select(e => (bool)e.Data["IsRemoved"]));

        // The clone is archived and then deleted for good: its events leave the backend.
        Row(menu, 1).MainToggle.isOn = true;
        menu.DeleteProjectButton.onClick.Invoke();
        Object.FindObjectsOfType<UserInputView>().Single(p => p.Title == "Delete Project").AcceptButton.Click();
        menu.TrashedProjectsFilterToggle.isOn = true;
        // Once the backend holds the archive, so that its echo does not rebuild the rows after "select all".
        Assert.True(HeadlessPlayer.RunUntil(() => Rows(menu).SequenceEqual(new[] { "Yard West" }) && Events(email, tenantId).Any(e => !e.Key.StartsWith(guid) && e.Key.EndsWith("/setprojectremoved")), 1000, 10));
        HeadlessPlayer.Frames(5);
        menu.SelectAllArchivedButton.onClick.Invoke();
        menu.DeleteAllArchivedButton.onClick.Invoke();
        Object.FindObjectsOfType<UserInputView>().Single(p => p.Title == "Delete Archived Projects?").AcceptButton.Click();
        Assert.True(HeadlessPlayer.RunUntil(() => Rows(menu).Length == 0 && Events(email, tenantId).All(e => e.Key.StartsWith(guid)), 1000, 10));
    }

    /// <summary>A click at a project's name selects it (the other one was selected), so Clone copies it.</summary>
    [Fact]
    public void AClickAtAProjectsNameSelectsItForClone()
    {
        const string email = "h59a.name@example.com";
        var tenantId = ProgramRun.CreateTenant(email, "h59a Quarry");
        var alpha = ProgramRun.CreateProject(email, tenantId, "Alpha Pit");
        ProgramRun.CreateProject(email, tenantId, "Bravo Cut");
        var menu = ProgramRun.OpenProjectMenu(email, tenantId);
        menu.AZFilterToggle.isOn = true;
        HeadlessPlayer.Frames(2);
        ProgramRun.ClickAt(Row(menu, 0).MainLabel);
        foreach (var line in new[] { "click CloneContentToggle", "type CloneProjectNameInputField Alpha Copy", "click CloneProjectButton" })
            ProgramRun.Command($"{line}");
        Assert.True(HeadlessPlayer.RunUntil(() => Events(email, tenantId).Any(e => e.Key.EndsWith("/new") && (string)e.Data["name"] == "Alpha Copy"), 1000, 10));
        Assert.Single(Events(email, tenantId), e => e.Key.EndsWith("/new") && (string)e.Data["parentProjectGuid"] == alpha);
    }

    /// <summary>A clone whose name the text filter hides arrives without a row: the original stays selected.</summary>
    [Fact]
    public void ACloneHiddenByTheTextFilterLeavesTheOriginalSelected()
    {
        const string email = "i11a.hidden@example.com";
        var tenantId = ProgramRun.CreateTenant(email, "i11a Lagoon");
        var guid = ProgramRun.CreateProject(email, tenantId, "Quay");
        var menu = ProgramRun.OpenProjectMenu(email, tenantId);
        ProgramRun.Command($"click MainToggle#1");
        Assert.Equal(guid, ProjectMenuControllerPC.SelectedProjectGuid.Value);
        menu.SearchProjectInputField.text = "quay";
        HeadlessPlayer.Frames(2);

        foreach (var line in new[] { "click CloneContentToggle", "type CloneProjectNameInputField Pier Copy", "click CloneProjectButton" })
            ProgramRun.Command($"{line}");
        var projects = Injector.Resolve<IProjectDataController>();
        Assert.True(HeadlessPlayer.RunUntil(() => projects.ProjectDatas.Any(p => p.name == "Pier Copy"), 1000, 10));
        HeadlessPlayer.Frames(2);
        Assert.Equal(new[] { "Quay" }, Rows(menu));
        Assert.Equal(guid, ProjectMenuControllerPC.SelectedProjectGuid.Value);
        Assert.Equal("", menu.CloneProjectNameInputField.text);
    }

    [Fact]
    public void TheOpenProjectsSettingsAreUpdatedThroughUpdateProjectView()
    {
        const string email = "i11a.update@example.com";
        var tenantId = ProgramRun.CreateTenant(email, "i11a Marina");
        var guid = ProgramRun.CreateProject(email, tenantId, "Pontoon");
        ProgramRun.OpenProject(email, tenantId, "Pontoon");
        Put("consumption/MapTilerGetOffset", new { results = new[] { new { x = 400100.5, y = 800200.5, z = 3.0 } } });

        Object.FindObjectOfType<ProjectMenuBarView>().OnUpdateProjectButton.onClick.Invoke();
        UpdateProjectView view = null;
        Assert.True(HeadlessPlayer.RunUntil(() => (view = Object.FindObjectOfType<UpdateProjectView>())?.ProjectNameInput.text == "Pontoon", 1000, 10));
        view.ProjectNameInput.SimulateTyping("Pontoon North");
        view.LatitudeInput.text = "51.5";
        view.LongitudeInput.text = "-0.12";
        view.CRSInputField.SimulateTyping("EPSG:27700");
        Assert.True(HeadlessPlayer.RunUntil(() => view.GridOffsetXInput.text == "400100.5", 1000, 10));
        view.BasemapInput.SimulateTyping("https://tiles.example/basemap");
        view.ElevationInput.SimulateTyping("https://tiles.example/elevation");
        view.AcceptButton.onClick.Invoke();

        var projects = Injector.Resolve<ProjectControllerPC>();
        Assert.True(HeadlessPlayer.RunUntil(() => projects.ProjectData.name == "Pontoon North", 1000, 10));
        var data = Events(email, tenantId).Last(e => e.Key == $"{guid}/project/{guid}/update").Data;
        Assert.Equal(("Pontoon North", 51.5, -0.12, "EPSG:27700", 800200.5, "https://tiles.example/elevation", true),
            ((string)data["name"], (double)data["latitude"], (double)data["longitude"], (string)data["crsCode"], (double)data["gridOffset"]["y"],
             (string)data["customGisData"]["Elevation"], (bool)data["useCustomGisData"]));
    }

    /// <summary>A grid offset the user clears in UpdateProjectView reads 0 again, and Accept saves the project with it.</summary>
    [Fact]
    public void AGridOffsetClearedInUpdateProjectViewIsSavedAsZero()
    {
        const string email = "m74e.offset@example.com";
        var tenantId = ProgramRun.CreateTenant(email, "m74e Marina");
        var guid = ProgramRun.CreateProject(email, tenantId, "Slipway");
        ProgramRun.OpenProject(email, tenantId, "Slipway");

        Object.FindObjectOfType<ProjectMenuBarView>().OnUpdateProjectButton.onClick.Invoke();
        UpdateProjectView view = null;
        Assert.True(HeadlessPlayer.RunUntil(() => (view = Object.FindObjectOfType<UpdateProjectView>())?.ProjectNameInput.text == "Slipway", 1000, 10));
        view.GridOffsetXInput.SimulateTyping(new string('\b', view.GridOffsetXInput.text.Length));
        Assert.Equal("0", view.GridOffsetXInput.text);
        view.AcceptButton.onClick.Invoke();

        Assert.True(HeadlessPlayer.RunUntil(() => Events(email, tenantId).Any(e => e.Key == $"{guid}/project/{guid}/update"), 1000, 10));
        Assert.Equal(0.0, (double)Events(email, tenantId).Last(e => e.Key == $"{guid}/project/{guid}/update").Data["gridOffset"]["x"]);
    }
}
