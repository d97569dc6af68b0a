/*
 * Runs the program headless against a backend and checks model jobs end to end. Each test creates
 * its own tenant and project and seeds the backend first: events, stored files, canned service
 * responses or a saved sign-in token. It then opens the project and polls with
 * HeadlessPlayer.RunUntil until the scene, a menu's rows, notifications or the project's backend
 * events show the expected outcome. The static helpers are shared across tests: they post events,
 * read menu rows, switch tabs, run context actions and build test payloads. Dispose closes the
 * program after each test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// In the project scene as the start builds it: TrimBim models downloaded through the
/// upload service, loaded, hit, shown and geolocated; the local import menu; model downloads through the project object
/// loader; project files and the streaming panels.
/// </summary>
public class ModelJobsTests : IDisposable
{
    /// <summary>
    /// Every tenant, project, sign-in token and event lookup in these tests uses this one user.
    /// </summary>
    const string Email = "k13a.models@example.com";

    /// <summary>
    /// xUnit disposes the class instance after each test, so every test starts a fresh program run.
    /// </summary>
    public void Dispose() => ProgramRun.Close();

    /// <summary>
    /// The event is posted before the project opens, so the program finds the model already placed
    /// when it loads. The GUID is set on the data before BuildEvent, and the transform puts the
    /// model at the origin with default rotation.
    /// </summary>
    static void PlaceModel(int tenantId, string projectGuid, string guid, ProjectObjectCreateData data)
    {
        data.GUID = guid;
        data.Transform = new VbTransform(new VbPosition(0, 0, 0), VbRotation.Default);
        LicensedSignIn.Post(ProgramRun.Backend, LicensedSignIn.Token(Email), $"api/tenants/{tenantId}/events", new[] { ((IEventData)data).BuildEvent(projectGuid, guid) });
    }

    /// <summary>
    /// A placed object only counts once BimPropertiesHandler is set, so this stays null while the
    /// model is still downloading or loading. Tests poll on it.
    /// </summary>
    static ProjectObjectPC Loaded(string guid) => Object.FindObjectsOfType<ProjectObjectPC>().FirstOrDefault(o => o.Data?.GUID == guid && o.BimPropertiesHandler != null);

    /// <summary>
    /// Job steps appear as sub-notifications, so those are matched as well as the top-level text.
    /// The match is exact.
    /// </summary>
    static bool Shows(string text) => Notifications.All.Any(n => n.Text == text || n.SubNotifications.Any(s => s.Text == text));

    /// <summary>The user signed in to an outside service (Brimeto, BIM 360) at an earlier start: the program kept the token it was given.</summary>
    static void SignedInEarlier(string authorize, string tokenRoute, string prefsKey)
    {
        // Redirects are off so that the authorize response's Location header can be read instead
        // of followed.
        using var client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });
        // The code is the text after the first "code=" in the query of the redirect target.
        var code = client.GetAsync($"{ProgramRun.Backend.Url}{authorize}?login_hint={Email}&redirect_uri=http://localhost/signedin").Result.Headers.Location.Query.Split("code=")[1];
        // The code came out of a URL query, so it is unescaped before being exchanged in an
        // authorization_code form post.
        var token = client.PostAsync($"{ProgramRun.Backend.Url}{tokenRoute}", new FormUrlEncodedContent(new Dictionary<string, string> { ["grant_type"] = "authorization_code", ["code"] = Uri.UnescapeDataString(code) })).Result;
        LocalPrefs.String store = prefsKey;
        // The whole token response body is stored under the prefs key, as if kept from an earlier
        // start. EnsureSuccessStatusCode throws here if the exchange failed.
        store.Value = token.EnsureSuccessStatusCode().Content.ReadAsStringAsync().Result;
    }

    [Fact]
    public void ABrimetoModelIsCopiedByTheUploadServiceDownloadedLoadedHitShownAndGeolocated()
    {
        var tenantId = ProgramRun.CreateTenant(Email, "k13a Brimeto");
        var projectGuid = ProgramRun.CreateProject(Email, tenantId, "k13a Dock");
        SignedInEarlier("/brimeto/oauth/authorize", "/consumption/BrimetoToken", "brimetoTokenStore");
        var guid = Guid.NewGuid().ToString();
        // The placement has a file name and urn, but no file exists in project storage yet. That
        // is what makes the downloader ask for a copy.
        PlaceModel(tenantId, projectGuid, guid, new ProjectObjectCreateData { ModelFileName = "Tower.trb", ModelUrn = "urn:brimeto:tower", DataSourceName = "Brimeto.Connect", PivotMode = PivotMode.Bim360 });
        ProgramRun.OpenProject(Email, tenantId, "k13a Dock");

        // The model is not in the cloud store yet: the downloader asks the upload service to copy it there, which it does.
        Assert.True(HeadlessPlayer.RunUntil(() => Shows("Copying file from Brimeto Connect to LorsaniaCloud"), 2000, 10));
        // The file is put only after the copy notification shows, so loading can only succeed once
        // the copy is in storage.
        ProgramRun.PutFile(tenantId, projectGuid, "vb_brimeto/Tower.trb", new ByteArrayContent(App.Tests.TrimBimTestModel.Build()));
        ProjectObjectPC tower = null;
        // tower is assigned inside the predicate, so the loaded object stays available after
        // polling ends.
        Assert.True(HeadlessPlayer.RunUntil(() => (tower = Loaded(guid)) != null, 2000, 10));

        // The user clicks on the wall (the model's face with a hole) from just above it (it lies below the map's ground).
        var wall = tower.GetComponentsInChildren<MeshCollider>().First(c => c.sharedMesh.vertexCount == 8);
        var (v, t) = (wall.sharedMesh.vertices, wall.sharedMesh.triangles);
        // The centroid of the mesh's first triangle lies on the wall. For example, local vertices
        // (0,0,0), (3,0,0) and (0,3,0) give (1,1,0), which is then moved into world space.
        var onWall = wall.transform.TransformPoint((v[t[0]] + v[t[1]] + v[t[2]]) / 3);
        var hit = Injector.Resolve<VALVIDEX.Placement.ISceneRaycaster>().RayCast(new Ray(onWall + Vector3.up, Vector3.down));
        // The hit must resolve to the tower itself, and its InstanceId names the element that was
        // hit.
        Assert.Same(tower, hit.Selectable);
        // Its properties, as the properties panel lists them: the wall's identity and property set.
        var properties = tower.GetCategorisedProperties(hit.InstanceId);
        Assert.Equal(new[] { "Identity", "Pset_Common" }, properties.Select(c => c.Name));
        // Index 1 is Pset_Common, by the order asserted just above.
        Assert.Equal("Concrete", properties[1].Attributes.Single(p => p.Name == "Material").Value);

        // Geolocated from the context actions of the selection: the model moves to where its file places it.
        Injector.Resolve<IProjectObjectSelection>().ApplySelection(SelectionType.Set, tower);
        Assert.True(HeadlessPlayer.RunUntil(() => Injector.Resolve<ISelectionContextActions>().Any(a => a.Name == "Geolocate BIM Selection"), 100, 10));
        Injector.Resolve<ISelectionContextActions>().Single(a => a.Name == "Geolocate BIM Selection").Action.Invoke();
        // The move happens only after the confirmation popup is answered.
        ProgramRun.Click(ProgramRun.Popup("Geolocate BIM Selection?"), "Geolocate");
        var offset = tower.GetComponent<TrimBimModel>().OffsetVector;
        // The expected position is the negated offset with Y and Z swapped. For example, an offset
        // of (10, 2, 5) gives (-10, -5, -2). The tolerance is 1e-3, and a failure prints the
        // actual position.
        Assert.True(Vector3.Distance(new Vector3((float)-offset.X, (float)-offset.Z, (float)-offset.Y), tower.transform.position) < 1e-3, tower.transform.position.ToString());
        // The move must also reach the backend as a transform event for this object.
        Assert.True(HeadlessPlayer.RunUntil(() => ProgramRun.Events(Email, tenantId, projectGuid).Any(e => (string)e["Key"] == $"{projectGuid}/object/{guid}/transform"), 100, 10));
    }

    /// <summary>Another user's program uploaded a file to the project's files (and archived it).</summary>
    static string UploadedFile(int tenantId, string projectGuid, string fileName, bool archived = false)
    {
        // The uploader is another user. The object key equals the file name, the size is 3 and a
        // new guid identifies the file.
        var data = new ProjectFileUploadData(fileName, ProjectFileUploader.BucketKey, fileName, "k13a.other@example.com", DateTime.UtcNow, 3, Guid.NewGuid());
        var events = new List<IEvent> { ((IEventData)data).BuildEvent(projectGuid, data.Guid) };
        // The archive event is sent after the upload event in the same post, so the file ends up
        // archived.
        if (archived) events.Add(((IEventData)new ProjectFileArchiveData(data.Guid, true)).BuildEvent(projectGuid, data.Guid));
        LicensedSignIn.Post(ProgramRun.Backend, LicensedSignIn.Token(Email), $"api/tenants/{tenantId}/events", events);
        // The guid is returned so that a test can find this file's archive events.
        return data.Guid;
    }

    /// <summary>
    /// Single throws if the scene has no menu with this name, or more than one.
    /// </summary>
    static SelectableMenuDeets ImportMenu() => Object.FindObjectsOfType<SelectableMenuDeets>().Single(m => m.name == "LocalImportMenu");

    /// <summary>
    /// Names are sorted and comma-joined so checks don't depend on list order. For example, rows
    /// Quay.ifc and Bridge.ifc give "Bridge.ifc,Quay.ifc". An empty list gives "".
    /// </summary>
    static string Rows(SelectableMenuDeets menu) =>
        string.Join(",", ProgramRun.Rows(menu).OrderBy(n => n));

    /// <summary>Clicks the menu's tab with this index (Current, Archived).</summary>
    static void Tab(SelectableMenuDeets menu, int index) =>
        menu.ToggleFilters.ToggleFilter.GetComponentsInChildren<TBToggle>().Where(t => t != menu.ToggleFilters.ToggleFilter.TemplateToggle).ElementAt(index).isOn = true;

    [Fact]
    public void TheLocalImportMenuListsCurrentAndArchivedFilesAndUploadsAChosenFileToTheProjectFiles()
    {
        var tenantId = ProgramRun.CreateTenant(Email, "k13a Import");
        var projectGuid = ProgramRun.CreateProject(Email, tenantId, "k13a Jetty");
        UploadedFile(tenantId, projectGuid, "Quay.ifc");
        UploadedFile(tenantId, projectGuid, "Old quay.ifc", archived: true);
        ProgramRun.OpenProject(Email, tenantId, "k13a Jetty");
        var menu = ImportMenu();
        // The Current tab must list only the file that isn't archived.
        Assert.True(HeadlessPlayer.RunUntil(() => Rows(menu) == "Quay.ifc", 1000, 10), Rows(menu));
        Tab(menu, 1);
        Assert.True(HeadlessPlayer.RunUntil(() => Rows(menu) == "Old quay.ifc", 1000, 10), Rows(menu));
        // The test returns to Current so that the imported file is checked on that tab.
        Tab(menu, 0);

        // Import BIM: the user chooses a file on this machine; it goes to the project's files and joins the list.
        var path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "k13a-" + Guid.NewGuid().ToString("N"), "Bridge.ifc");
        System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));
        System.IO.File.WriteAllText(path, "ISO-10303-21;");
        // The path is given to the program before the click, so it is there when Import BIM asks
        // for a file.
        ProgramRun.Command($"answer \"{path}\"");
        menu.Actions.GetComponentsInChildren<Deets.LabelledButton>().Single(b => b.Text == "Import BIM").Click();
        Assert.True(HeadlessPlayer.RunUntil(() => Rows(menu) == "Bridge.ifc,Quay.ifc", 1000, 10), Rows(menu));
        // The last project-file event is the upload just made. Its DataJson carries the file name,
        // uploader and storage keys.
        var sent = JObject.Parse((string)ProgramRun.Events(Email, tenantId, projectGuid).Last(e => ((string)e["Key"]).Contains("/project-file/"))["DataJson"]);
        Assert.Equal(("Bridge.ifc", Email), ((string)sent["FileName"], (string)sent["UploadedBy"]));
        using var client = new HttpClient();
        // A read token for the bucket and object keys gives a DownloadUrl. Reading that back
        // proves the file's content reached storage.
        var read = JObject.Parse(client.GetStringAsync($"{ProgramRun.Backend.Url}/files/tenants/{tenantId}/projects/{projectGuid}/readtoken?blobPath={sent["BucketKey"]}/{sent["ObjectKey"]}").Result);
        Assert.Equal("ISO-10303-21;", client.GetStringAsync((string)read["DownloadUrl"]).Result);
    }

    static SelectableMenuItemData Row(SelectableMenuDeets menu, string name) => menu.Model.Items.Single(i => i.Name == name);

    static void ContextAction(string name)
    {
        // Context actions follow the selection, possibly a frame later, so they are polled first.
        // The name is the failure message.
        Assert.True(HeadlessPlayer.RunUntil(() => Injector.Resolve<ISelectionContextActions>().Any(a => a.Name == name), 100, 10), name);
        Injector.Resolve<ISelectionContextActions>().Single(a => a.Name == name).Action.Invoke();
    }

    [Fact]
    public void AProjectFileIsArchivedThroughItsContextActionAndDialogAndRestored()
    {
        var tenantId = ProgramRun.CreateTenant(Email, "k13a Files");
        var projectGuid = ProgramRun.CreateProject(Email, tenantId, "k13a Slip");
        var quay = UploadedFile(tenantId, projectGuid, "Quay.ifc");
        ProgramRun.OpenProject(Email, tenantId, "k13a Slip");
        var menu = ImportMenu();
        Assert.True(HeadlessPlayer.RunUntil(() => Rows(menu) == "Quay.ifc", 1000, 10), Rows(menu));

        // Selecting the row is what makes the Archive action available.
        Row(menu, "Quay.ifc").Click();
        ContextAction("Archive");
        // Archiving takes effect only after the dialog named after the file is confirmed.
        ProgramRun.Click(ProgramRun.Popup("Archive Quay.ifc?"), "Archive");
        // Once archived, the Current tab is empty.
        Assert.True(HeadlessPlayer.RunUntil(() => Rows(menu) == "", 1000, 10), Rows(menu));
        Tab(menu, 1);
        Assert.True(HeadlessPlayer.RunUntil(() => Rows(menu) == "Quay.ifc", 1000, 10), Rows(menu));

        Row(menu, "Quay.ifc").Click();
        ContextAction("Restore");
        Assert.True(HeadlessPlayer.RunUntil(() => Rows(menu) == "", 1000, 10), Rows(menu));
        // Exactly two archive events must exist for the file: archived, then restored, in that
        // order.
        Assert.Equal(new[] { true, false }, ProgramRun.Events(Email, tenantId, projectGuid).Where(e => (string)e["Key"] == $"{projectGuid}/project-file/{quay}/archive")
            .Select(e => (bool)JObject.Parse((string)e["DataJson"])["IsArchived"]));
    }

    /// <summary>A glTF file with one triangle, its buffer inline.</summary>
    internal static byte[] Triangle()
    {
        // Nine floats give three vertices, (0,0,0), (1,0,0) and (0,1,0): 36 bytes. Three ushort
        // indices follow: 6 bytes, 42 in all.
        var buffer = new[] { 0f, 0, 0, 1, 0, 0, 0, 1, 0 }.SelectMany(BitConverter.GetBytes).Concat(new ushort[] { 0, 1, 2 }.SelectMany(BitConverter.GetBytes)).ToArray();
        // The buffer is embedded as a base64 data URI. The two buffer views split it at byte 36 to
        // match the layout above, and the position accessor's min and max bound those three
        // vertices.
        return System.Text.Encoding.UTF8.GetBytes(new JObject
        {
            ["asset"] = new JObject { ["version"] = "2.0" }, ["scene"] = 0, ["scenes"] = JArray.Parse("[{\"nodes\":[0]}]"), ["nodes"] = JArray.Parse("[{\"mesh\":0}]"),
            ["meshes"] = JArray.Parse("[{\"primitives\":[{\"attributes\":{\"POSITION\":0},\"indices\":1}]}]"),
            ["buffers"] = new JArray(new JObject { ["uri"] = "data:application/octet-stream;base64," + Convert.ToBase64String(buffer), ["byteLength"] = buffer.Length }),
            ["bufferViews"] = JArray.Parse("[{\"buffer\":0,\"byteLength\":36},{\"buffer\":0,\"byteOffset\":36,\"byteLength\":6}]"),
            ["accessors"] = JArray.Parse("[{\"bufferView\":0,\"componentType\":5126,\"count\":3,\"type\":\"VEC3\",\"min\":[0,0,0],\"max\":[1,1,0]},{\"bufferView\":1,\"componentType\":5123,\"count\":3,\"type\":\"SCALAR\"}]"),
        }.ToString());
    }

    /// <summary>
    /// Puts a canned response at this path, on the given backend or else the default one. A failed
    /// put throws.
    /// </summary>
    internal static void Put(string path, string json, Player.BackendServer backend = null)
    {
        using var client = new HttpClient();
        client.PutAsync((backend ?? ProgramRun.Backend).Url + path, new StringContent(json)).Result.EnsureSuccessStatusCode();
    }

    [Fact]
    public void ABim360ModelIsTranslatedConvertedWhileThePollerWaitsDownloadedAndLoaded()
    {
        var tenantId = ProgramRun.CreateTenant(Email, "k13a Convert");
        var projectGuid = ProgramRun.CreateProject(Email, tenantId, "k13a Berth");
        // Forge translated the model; the conversion service turns it into a glb in the project's files.
        var name = $"Crane {Guid.NewGuid():N}";
        // The manifest for the ACC urn reports a finished translation and names the SVF urn.
        Put($"/forge/modelderivative/v2/designdata/urn-acc-{name}/manifest", new JObject { ["type"] = "manifest", ["urn"] = $"urn-svf-{name}", ["status"] = "success", ["progress"] = "complete" }.ToString());
        // The conversion answer for that SVF urn points at vb_glb/name.glb. The name contains a
        // space, so it is escaped in the query and in the stored path.
        Put($"/convert/ConvertSvfToGlb?urn=urn-svf-{Uri.EscapeDataString(name)}", new JObject { ["status"] = "success", ["bucketKey"] = "vb_glb", ["glbKey"] = name + ".glb" }.ToString());
        // The glb is stored where the conversion answer says, so the download after conversion
        // finds it.
        ProgramRun.PutFile(tenantId, projectGuid, $"vb_glb/{Uri.EscapeDataString(name)}.glb", new ByteArrayContent(Triangle()));
        var guid = Guid.NewGuid().ToString();
        // No data source name is set here, unlike the first test; the urn alone leads to the ACC
        // job.
        PlaceModel(tenantId, projectGuid, guid, new ProjectObjectCreateData { ModelFileName = name + ".ifc", ModelUrn = $"urn-acc-{name}" });
        ProgramRun.OpenProject(Email, tenantId, "k13a Berth");

        ProjectObjectPC crane = null;
        // Only the object's presence is awaited here. Loading is tracked through the job's
        // notifications.
        Assert.True(HeadlessPlayer.RunUntil(() => (crane = Object.FindObjectsOfType<ProjectObjectPC>().FirstOrDefault(o => o.Data?.GUID == guid)) != null, 2000, 10));
        var job = Notifications.All.Last(n => n.SubNotifications.Any(s => s.Text == "ACC Conversion Complete"));
        // The failure message lists the job's steps so far.
        Assert.True(HeadlessPlayer.RunUntil(() => job.SubNotifications.Any(s => s.Text == "Loaded Model"), 1000, 10), string.Join(",", job.SubNotifications.Select(s => s.Text)));
        Assert.Contains("Converted Model", job.SubNotifications.Select(s => s.Text));
        // Three vertices means the triangle glb was the model loaded.
        Assert.Equal(3, crane.GetComponentInChildren<MeshFilter>().sharedMesh.vertexCount);
    }

    /// <summary>
    /// Builds one listing entry with the same text as name and display name and version number 2.
    /// The extension type is derived from the entry type.
    /// </summary>
    static JObject Forge(string type, string id, string name, JObject relationships = null) => new JObject
    {
        ["type"] = type, ["id"] = id, ["attributes"] = new JObject { ["name"] = name, ["displayName"] = name, ["versionNumber"] = 2, ["extension"] = new JObject { ["type"] = type + ":autodesk.bim360" } },
        ["relationships"] = relationships,
    };

    /// <summary>
    /// A version adds relationships: the derivative urn is "urn-" plus the id, the thumbnail link
    /// is null and there is a storage object id.
    /// </summary>
    static JObject Version(string id, string name) => Forge("versions", id, name, new JObject
    {
        ["derivatives"] = new JObject { ["data"] = new JObject { ["id"] = "urn-" + id } },
        ["thumbnails"] = new JObject { ["meta"] = new JObject { ["link"] = new JObject { ["href"] = null } } },
        ["storage"] = new JObject { ["data"] = new JObject { ["id"] = $"urn:adsk.objects:os.object:wip.dm/{id}.rvt" } },
    });

    /// <summary>
    /// Wraps the items in a data array and puts them under /forge/ on the given backend.
    /// </summary>
    static void Listed(Player.BackendServer backend, string path, params JObject[] items) => Put("/forge/" + path, new JObject { ["data"] = new JArray(items) }.ToString(), backend);

    /// <summary>The listings are put to a backend stand-in started with a data folder, one under another (a hub's projects under
    /// the hubs): the browser lists them from its next start.</summary>
    [Fact]
    public void TheBim360BrowserListsHubsProjectsFoldersAndVersionsAndImportsTheChosenOnesInOneUndoStep()
    {
        var tenantId = ProgramRun.CreateTenant(Email, "k13a Bim360");
        var projectGuid = ProgramRun.CreateProject(Email, tenantId, "k13a Mole");
        // The listings persist in this folder, which is why a second server started on it can
        // serve them.
        var data = System.IO.Directory.CreateTempSubdirectory().FullName;
        using (var kept = Player.BackendServer.Start("--DataDir=" + data))
        {
            Listed(kept, "project/v1/hubs", Forge("hubs", "b.k13a", "k13a Hub"));
            Listed(kept, "project/v1/hubs/b.k13a/projects", Forge("projects", "b.mole", "Mole works"));
            Listed(kept, "project/v1/hubs/b.k13a/projects/b.mole/topFolders", Forge("folders", "f.plans", "Plans"));
            Listed(kept, "data/v1/projects/b.mole/folders/f.plans/contents", Forge("items", "i.pier", "Pier.rvt"), Forge("items", "i.deck", "Deck.rvt"));
            Listed(kept, "data/v1/projects/b.mole/items/i.pier/versions", Version("v.pier", "Pier.rvt"));
            Listed(kept, "data/v1/projects/b.mole/items/i.deck/versions", Version("v.deck", "Deck.rvt"));
        }
        // The restarted server stays up for the rest of the test.
        using var restarted = Player.BackendServer.Start("--DataDir=" + data);
        ProgramRun.OpenProject(Email, tenantId, "k13a Mole");
        ProgramRun.Show("BimImportMenu");
        var menu = Object.FindObjectsOfType<SelectableMenuDeets>().Single(m => m.name == "BimImportMenu");
        // Signed out, the window shows its Sign In (its bread crumb is switched off): the browser opens the sign-in page, where
        // the user signs in, and the code comes back to the program's listener.
        Assert.True(menu.gameObject.activeInHierarchy);
        // Sign In opens a URL. The next line acts as the browser for it.
        menu.Actions.GetComponentsInChildren<Deets.LabelledButton>().Single(b => b.Text == "Sign In").Click();
        // The last opened URL is mapped to the test hosts and given the login hint. One redirect
        // is allowed, so the code is sent on to the program's listener.
        using (var browser = new HttpClient(new HttpClientHandler { MaxAutomaticRedirections = 1 })) browser.GetAsync(StandInHosts.Map(new Uri(Application.LastOpenedURL + "&login_hint=" + Email))).Wait();
        // Signed in, the program lists from the restarted stand-in.
        StandInHosts.Set("developer.api.autodesk.com", restarted.Url + "/forge");

        // Each pair names the row shown at a level and the rows its click must list next: hub,
        // then project, then folder.
        foreach (var (folder, next) in new[] { ("k13a Hub", "Mole works"), ("Mole works", "Plans"), ("Plans", "Deck.rvt,Pier.rvt") })
        {
            Assert.True(HeadlessPlayer.RunUntil(() => Rows(menu) == folder, 1000, 10), Rows(menu));
            Row(menu, folder).Click();
            Assert.True(HeadlessPlayer.RunUntil(() => Rows(menu) == next, 1000, 10), Rows(menu));
        }
        // Both files chosen (the second with Ctrl held) and dropped into the scene: the drop zone hands them to the import.
        Row(menu, "Deck.rvt").Click();
        // A frame passes between pressing Ctrl and the second click, so the held key is seen when
        // Pier.rvt is added to the selection.
        Input.PressKey(KeyCode.LeftControl);
        HeadlessPlayer.Frame();
        Row(menu, "Pier.rvt").Click();
        Input.ReleaseKey(KeyCode.LeftControl);
        HeadlessPlayer.Frame();
        // The import is called directly with an origin transform, in place of a drop.
        Injector.Resolve<IModelImportController>().ImportSelectedModels(new VbTransform(new VbPosition(0, 0, 0), VbRotation.Default));
        // Both models must arrive as two separate object "new" events.
        Assert.True(HeadlessPlayer.RunUntil(() => ProgramRun.Events(Email, tenantId, projectGuid).Count(e => ((string)e["Key"]).EndsWith("/new") && ((string)e["Key"]).Contains("/object/")) == 2, 1000, 10));
        // Version number 2 shows up as the V02_ prefix in the file names. Both carry the
        // Bim360.Project data source.
        Assert.Equal(new[] { "V02_Deck.rvt Bim360.Project", "V02_Pier.rvt Bim360.Project" }, ProgramRun.Events(Email, tenantId, projectGuid).Where(e => ((string)e["Key"]).Contains("/object/"))
            .Select(e => JObject.Parse((string)e["DataJson"])).Select(d => $"{d["ModelFileName"]} {d["DataSourceName"]}").OrderBy(n => n));

        // One undo step takes both back.
        HeadlessPlayer.Frames(5);
        // A single undo click must produce two remove events.
        Object.FindObjectOfType<UndoRedoButtons>().UndoButton.onClick.Invoke();
        Assert.True(HeadlessPlayer.RunUntil(() => ProgramRun.Events(Email, tenantId, projectGuid).Count(e => ((string)e["Key"]).EndsWith("/remove")) == 2, 1000, 10));
    }

    [Fact]
    public void TheBrimetoBrowserListsProjectsAndFolderItemsAndImportsAModelThatLoads()
    {
        var tenantId = ProgramRun.CreateTenant(Email, "k13a Brimeto browser");
        var projectGuid = ProgramRun.CreateProject(Email, tenantId, "k13a Groyne");
        SignedInEarlier("/brimeto/oauth/authorize", "/consumption/BrimetoToken", "brimetoTokenStore");
        // The project's rootId is what its folder listing is keyed on.
        Put("/brimeto/api/projects", "[{\"id\":\"p.groyne\",\"name\":\"Groyne works\",\"rootId\":\"root.groyne\"}]");
        // The root lists one folder and one file. Only the file carries a versionId.
        Put("/brimeto/api/folders/root.groyne/items", "[{\"id\":\"f.plans\",\"name\":\"Plans\",\"type\":\"FOLDER\"},{\"id\":\"file.tower\",\"name\":\"Tower.trb\",\"type\":\"FILE\",\"versionId\":\"v1\"}]");
        // The file is stored ahead of time, so the import's download finds it.
        ProgramRun.PutFile(tenantId, projectGuid, "vb_brimeto/Tower.trb", new ByteArrayContent(App.Tests.TrimBimTestModel.Build()));
        ProgramRun.OpenProject(Email, tenantId, "k13a Groyne");
        ProgramRun.Show("BrimetoImportMenu");
        var menu = Object.FindObjectsOfType<SelectableMenuDeets>().Single(m => m.name == "BrimetoImportMenu");

        Assert.True(HeadlessPlayer.RunUntil(() => Rows(menu) == "Groyne works", 1000, 10), Rows(menu));
        Row(menu, "Groyne works").Click();
        Assert.True(HeadlessPlayer.RunUntil(() => Rows(menu) == "Plans,Tower.trb", 1000, 10), Rows(menu));
        Row(menu, "Tower.trb").Click();
        // A frame lets the selection settle before the import reads it.
        HeadlessPlayer.Frame();
        Injector.Resolve<IModelImportController>().ImportSelectedModels(new VbTransform(new VbPosition(0, 0, 0), VbRotation.Default));
        JObject sent = null;
        // The first object event's data is kept so its fields and GUID can be checked.
        Assert.True(HeadlessPlayer.RunUntil(() => (sent = ProgramRun.Events(Email, tenantId, projectGuid).Where(e => ((string)e["Key"]).Contains("/object/")).Select(e => JObject.Parse((string)e["DataJson"])).FirstOrDefault()) != null, 1000, 10));
        // The urn is the item's id, and the data source is Brimeto.Connect.
        Assert.Equal(("Tower.trb", "file.tower", "Brimeto.Connect"), ((string)sent["ModelFileName"], (string)sent["ModelUrn"], (string)sent["DataSourceName"]));
        // The GUID the import chose finds the model in the scene.
        Assert.True(HeadlessPlayer.RunUntil(() => Loaded((string)sent["GUID"]) != null, 1000, 10));
    }

    /// <summary>Two levels down in the Brimeto window, its bread crumb reads root first and a click at the root's
    /// crumb goes back to the projects.</summary>
    [Fact]
    public void TheImportBreadCrumbReadsRootFirstAndAClickAtACrumbGoesToItsLevel()
    {
        var tenantId = ProgramRun.CreateTenant(Email, "h59e Crumb");
        ProgramRun.CreateProject(Email, tenantId, "h59e Quay");
        SignedInEarlier("/brimeto/oauth/authorize", "/consumption/BrimetoToken", "brimetoTokenStore");
        Put("/brimeto/api/projects", "[{\"id\":\"p.quay\",\"name\":\"Ridgeline Connect\",\"rootId\":\"root.quay\"}]");
        Put("/brimeto/api/folders/root.quay/items", "[{\"id\":\"f.benches\",\"name\":\"Benches\",\"type\":\"FOLDER\"}]");
        ProgramRun.OpenProject(Email, tenantId, "h59e Quay");
        ProgramRun.Show("BrimetoImportMenu");
        var menu = Object.FindObjectsOfType<SelectableMenuDeets>().Single(m => m.name == "BrimetoImportMenu");
        ProgramRun.ClickRow(menu, "Ridgeline Connect");
        HeadlessPlayer.RunUntil(() => false, 30, 10); // the user's next click comes later than a double click's
        ProgramRun.ClickRow(menu, "Benches");
        var crumb = menu.GetComponentInChildren<ImportBreadCrumb>();
        // Crumb texts joined with " > ", root first.
        string Crumbs() => string.Join(" > ", crumb.Items.Select(i => i.Text));
        Assert.True(HeadlessPlayer.RunUntil(() => Crumbs() == "Projects > Ridgeline Connect > Benches", 1000, 10), Crumbs());
        ProgramRun.Command($"frames 1");
        ProgramRun.ClickAt(crumb.Items[0]);
        // Back at the root, the rows show the project list and a single crumb remains.
        Assert.True(HeadlessPlayer.RunUntil(() => Rows(menu) == "Ridgeline Connect" && Crumbs() == "Projects", 1000, 10), Crumbs());
    }
}
