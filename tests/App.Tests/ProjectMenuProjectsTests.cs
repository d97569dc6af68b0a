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
/// Issue 11 jobs 1-3, the projects of the project menu: behind the licence check, the chosen tenant's projects are
/// listed, filtered and sorted by ProjectMenuControllerPC through ProjectMenuView; a project is created from the menu's
/// create panel; projects are cloned, renamed, updated, archived and restored.
/// </summary>
public class ProjectMenuProjectsTests : IDisposable
{
    public void Dispose() => ProgramRun.Close();

    /// <summary>The rows' names as the user reads them, scrolling down the list.</summary>
    static string[] Rows(ProjectMenuView menu) => Enumerable.Range(0, menu.ProjectItemsList.RowCount).Select(i =>
    {
        menu.ProjectItemsList.ScrollToRow(i);
        return ((ProjectMenuProjectItem)menu.ProjectItemsList.GetRowItem(i)).MainLabel.text;
    }).ToArray();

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
        using var client = new HttpClient();
        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", LicensedSignIn.Token(email));
        return JArray.Parse(client.GetStringAsync($"{ProgramRun.Backend.Url}/api/tenants/{tenantId}/events").Result).Cast<JObject>()
            .Select(e => ((string)e.GetValue("key", StringComparison.OrdinalIgnoreCase), JObject.Parse((string)e.GetValue("dataJson", StringComparison.OrdinalIgnoreCase)))).ToArray();
    }

    [Fact]
    public void TheTenantsProjectsAreListedFilteredByTextSortedAndArchivedOnesShowApart()
    {
        const string email = "i11a.list@example.com";
        var tenantId = ProgramRun.CreateTenant(email, "i11a Harbour");
        ProgramRun.CreateProject(email, tenantId, "Quay Wall");
        ProgramRun.CreateProject(email, tenantId, "Apron Slab");
        ProgramRun.CreateProject(email, tenantId, "Berth Piles");
        Archive(email, tenantId, ProgramRun.CreateProject(email, tenantId, "Old Jetty"));
        var menu = ProgramRun.OpenProjectMenu(email, tenantId);

        menu.AZFilterToggle.isOn = true;
        HeadlessPlayer.Frames(2);
        Assert.Equal(new[] { "Apron Slab", "Berth Piles", "Quay Wall" }, Rows(menu));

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
        menu.CreateProjectButton.onClick.Invoke();
        Assert.True(menu.ProjectNameErrorImage.activeSelf);
        Assert.False(menu.CreateProjectButton.interactable);

        menu.ProjectNameInputField.SimulateTyping("Runway 2");
        menu.LatitudeInputField.text = "-36.85";
        menu.LongitudeInputField.text = "174.76";
        menu.CRSInputField.SimulateTyping("epsg:2193");
        Assert.True(HeadlessPlayer.RunUntil(() => menu.GridOffSetXInputField.text == "1757000.5", 1000, 10));
        menu.CreateProjectButton.onClick.Invoke();

        var projects = Injector.Resolve<ProjectControllerPC>();
        Assert.True(HeadlessPlayer.RunUntil(() => projects.ProjectData?.name == "Runway 2" && !projects.IsLoadingScene, 1000, 10));
        var data = Events(email, tenantId).Single(e => e.Key.EndsWith("/project/" + e.Data["guid"] + "/new")).Data;
        Assert.Equal(("Runway 2", -36.85, 174.76, "EPSG:2193", 5920000.25),
            ((string)data["name"], (double)data["latitude"], (double)data["longitude"], (string)data["crsCode"], (double)data["gridOffset"]["y"]));
    }
}
