using System;
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// In the project scene as the start builds it: a prefab made from a model's sub-selection; the
/// object streaming status and info panels.
/// </summary>
public class PrefabStreamingTests : IDisposable
{
    const string Email = "h13pre.prefabs@example.com";

    public void Dispose() => ProgramRun.Close();

    internal static byte[] Gzip(string text)
    {
        using var bytes = new System.IO.MemoryStream();
        using (var zip = new System.IO.Compression.GZipStream(bytes, System.IO.Compression.CompressionMode.Compress)) zip.Write(System.Text.Encoding.UTF8.GetBytes(text));
        return bytes.ToArray();
    }

    /// <summary>A glTF model of two piers (one triangle each, 10 m apart), its nodes named by their entities' ids.</summary>
    const string Piers = @"{""asset"":{""version"":""2.0""},""scenes"":[{""nodes"":[0,1]}],""nodes"":[{""name"":""1"",""mesh"":0},{""name"":""2"",""mesh"":0,""translation"":[10,0,0]}],
""meshes"":[{""primitives"":[{""attributes"":{""POSITION"":0}}]}],""accessors"":[{""bufferView"":0,""componentType"":5126,""count"":3,""type"":""VEC3""}],""bufferViews"":[{""buffer"":0,""byteLength"":36}],
""buffers"":[{""byteLength"":36,""uri"":""data:application/octet-stream;base64,AAAAAAAAAAAAAAAAAACAPwAAAAAAAAAAAAAAAAAAgD8AAAAA""}]}";

    [Fact]
    public void APierOfAModelIsMadeAPrefabThroughTheSubSelectionsContextActionWithAFreeNameItsCentreAsPivotAndAThumbnail()
    {
        var tenantId = ProgramRun.CreateTenant(Email, "h13pre Prefabs");
        var projectGuid = ProgramRun.CreateProject(Email, tenantId, "h13pre Wharf");
        // A BIM 360 model that Forge translated; the conversion service puts it and its properties in the project's files.
        var name = $"Wharf {Guid.NewGuid():N}";
        ModelJobsTests.Put($"/forge/modelderivative/v2/designdata/urn-acc-{name}/manifest", new JObject { ["type"] = "manifest", ["urn"] = $"urn-svf-{name}", ["status"] = "success", ["progress"] = "complete" }.ToString());
        ModelJobsTests.Put($"/convert/ConvertSvfToGlb?urn=urn-svf-{Uri.EscapeDataString(name)}", new JObject { ["status"] = "success", ["bucketKey"] = "vb_glb", ["glbKey"] = name + ".glb", ["propertiesKey"] = name + ".json.gz" }.ToString());
        ProgramRun.PutFile(tenantId, projectGuid, $"vb_glb/{Uri.EscapeDataString(name)}.glb", new StringContent(Piers));
        ProgramRun.PutFile(tenantId, projectGuid, $"vb_glb/{Uri.EscapeDataString(name)}.json.gz", new ByteArrayContent(Gzip(
            @"{""Values"":[""Wharf"",""Pier 1"",""Pier 2""],""Attributes"":[],""Entities"":[{""nameId"":0,""parentId"":-1},{""nameId"":1,""parentId"":0},{""nameId"":2,""parentId"":0}]}")));
        var guid = Guid.NewGuid().ToString();
        LicensedSignIn.Post(ProgramRun.Backend, LicensedSignIn.Token(Email), $"api/tenants/{tenantId}/events", new[] { ((IEventData)new ProjectObjectCreateData
            { GUID = guid, ModelFileName = name + ".ifc", ModelUrn = $"urn-acc-{name}", Transform = new VbTransform(new VbPosition(0, 0, 0), VbRotation.Default) }).BuildEvent(projectGuid, guid) });
        ProgramRun.OpenProject(Email, tenantId, "h13pre Wharf");
        ProjectObjectPC wharf = null;
        Assert.True(HeadlessPlayer.RunUntil(() => (wharf = Injector.Resolve<IProjectObjectManager>().ProjectObjects.OfType<ProjectObjectPC>().FirstOrDefault(o => o.Data.GUID == guid && o.BimPropertiesHandler != null)) != null, 2000, 10));

        // The second pier picked in the model: the selection's context actions offer to make it a prefab, which opens the window.
        var pier = wharf.Renderers.ToList().FindIndex(r => r.name == "2");
        Injector.Resolve<ISubSelection>().SetSelection(wharf, new() { pier });
        Assert.True(HeadlessPlayer.RunUntil(() => Injector.Resolve<ISelectionContextActions>().Any(a => a.Name == "Create Prefab from Sub-Selection"), 100, 10));
        Injector.Resolve<ISelectionContextActions>().Single(a => a.Name == "Create Prefab from Sub-Selection").Action.Invoke();
        var view = Object.FindObjectOfType<PrefabCreateView>();

        // The model's own name is taken; a free one lets the prefab be made once its thumbnail is taken.
        view.PrefabNameInput.text = name + ".ifc";
        Assert.True(view.PrefabNameInput.HasError);
        view.PrefabNameInput.text = "h13pre Pier";
        Assert.False(view.PrefabNameInput.HasError);
        view.CenterPivotButton.onClick.Invoke();
        view.TakeThumbnailButton.onClick.Invoke();
        Assert.True(HeadlessPlayer.RunUntil(() => view.HasThumbnail && view.CreatePrefabButton.interactable, 100, 10));
        view.CreatePrefabButton.onClick.Invoke();

        // The pier's definition is sent with its entity and its centre as pivot (in the model's space); its thumbnail is in the project's files.
        JObject definition = null;
        Assert.True(HeadlessPlayer.RunUntil(() => (definition = ProgramRun.Events(Email, tenantId, projectGuid).Where(e => ((string)e["Key"]).Contains("/prefab-def/"))
            .Select(e => JObject.Parse((string)e["DataJson"])).FirstOrDefault()) != null, 2000, 10));
        Assert.Equal(("h13pre Pier.prefab", 2), ((string)definition["DisplayName"], (int)definition["EntityIds"].Single()));
        // With it, the pier is placed as a BIM object of its own.
        Assert.Contains(ProgramRun.Events(Email, tenantId, projectGuid).Where(e => ((string)e["Key"]).EndsWith("/new") && ((string)e["Key"]).Contains("/object/")),
            e => (string)JObject.Parse((string)e["DataJson"])["ModelFileName"] == "h13pre Pier.prefab");
        var centre = wharf.transform.InverseTransformPoint(wharf.Renderers[pier].bounds.center);
        Assert.True(Vector3.Distance(centre, new Vector3((float)definition["LocalPivotPosition"]["x"], (float)definition["LocalPivotPosition"]["y"], (float)definition["LocalPivotPosition"]["z"])) < 1e-3, definition.ToString());
        using var client = new HttpClient();
        var read = JObject.Parse(client.GetStringAsync($"{ProgramRun.Backend.Url}/files/tenants/{tenantId}/projects/{projectGuid}/readtoken?blobPath=vb_prefabs/{definition["GUID"]}.png").Result);
        Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, client.GetByteArrayAsync((string)read["DownloadUrl"]).Result.Take(4));
    }

    /// <summary>The SensGrid service lists this answer at the path.</summary>
    static void SensGrid(string path, object answer)
    {
        using var client = new HttpClient();
        client.PutAsync($"{ProgramRun.Backend.Url}/sensgrid/lab/api/{path}", new StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(answer))).Result.EnsureSuccessStatusCode();
    }

    [Fact]
    public void ADeviceChosenInTheDevicesMenuShowsItsInfoAndItsLatestReadingsVisibleColumnsInTheInspector()
    {
        const string email = "h13pre.streaming@example.com";
        const long sgTenant = 1613, sgProject = 16130, device = 161301;
        // A SensGrid piezometer that read once an hour ago: its pressure column is shown, its battery column hidden.
        SensGrid("projects", new[] { new { TenantId = sgTenant, PrjId = sgProject, Name = "h13pre Dam", TimeZoneName = "UTC" } });
        SensGrid($"PrjInstru/types/tenant/{sgTenant}/{sgProject}", new[] { new { PrjInsTypeId = 1 } });
        SensGrid($"dx/prjinstru/{sgTenant}/{sgProject}", new { data = new[] { new { TenantId = sgTenant, PrjId = sgProject, PrjInstruId = device, PrjInsTypeId = 1, DisplayName = "h13pre Piezometer", InstruName = "PZ-0042" } } });
        SensGrid($"instrudata/{sgTenant}/{sgProject}/{device}", new
        {
            columns = new[] { new { ColumnIdentifier = "pressure", ColumnHeaderName = " Pore Pressure (kPa) ", IsVisible = true }, new { ColumnIdentifier = "battery", ColumnHeaderName = "Battery", IsVisible = false } },
            data = new[] { new { dataId = 42, instrumentDateTime = DateTime.UtcNow.AddHours(-1).ToString("o"), latitude = 51.5, longitude = -0.12, pressure = 118.5, battery = 3.6 } },
        });
        var tenantId = ProgramRun.CreateTenant(email, "h13pre Streaming");
        var projectGuid = ProgramRun.CreateProject(email, tenantId, "h13pre Reservoir");
        LicensedSignIn.Post(ProgramRun.Backend, LicensedSignIn.Token(email), $"api/tenants/{tenantId}/events", new[]
        {
            ((IEventData)new LaBProjectData { TenantId = sgTenant, ProjectId = sgProject, IsActive = true }).BuildEvent(projectGuid, LaBProjectData.ObjectIdFor(sgTenant, sgProject)),
            ((IEventData)new LaBInstrumentData { TenantId = sgTenant, ProjectId = sgProject, InstrumentId = device, IsActive = true }).BuildEvent(projectGuid, LaBInstrumentData.ObjectIdFor(sgTenant, sgProject, device)),
        });
        ProgramRun.OpenProject(email, tenantId, "h13pre Reservoir");
        var models = Injector.Resolve<ISensGridModels>();
        Assert.True(HeadlessPlayer.RunUntil(() => models.FilteredObjects.Count == 1 && models.FilteredObjects.Single().Current.Value != null, 1500, 10));

        // Chosen in the devices menu, the inspector shows its info and its latest reading (the visible column under its heading).
        ProgramRun.Show("LabDevicesMenu");
        var menu = Object.FindObjectsOfType<SelectableMenuDeets>().Single(m => m.name == "LabDevicesMenu");
        SelectableMenuItemData row = null;
        Assert.True(HeadlessPlayer.RunUntil(() => (row = menu.Model.Items.FirstOrDefault(i => i.Name == "h13pre Piezometer")) != null, 1000, 10));
        row.Click();
        var inspector = InspectorTests.SelectionInspector();
        string Shown() => string.Join(",", inspector.GetComponentsInChildren<Deets.FieldView>().Where(f => f.gameObject.activeInHierarchy && f.Label != null).Select(f => $"{f.Label.Text}={(f as Deets.TextFieldView)?.Value}"));
        Assert.True(HeadlessPlayer.RunUntil(() => inspector.HasPanel("Info") && inspector.HasPanel("Latest Status") && Shown().Contains("Pore Pressure (kPa)=118.5"), 1000, 10), Shown());
        Assert.Contains($"Instrument Id={device}", Shown());
        Assert.Contains("Device Serial Num=PZ-0042", Shown());
        Assert.DoesNotContain("3.6", Shown());
    }
}
