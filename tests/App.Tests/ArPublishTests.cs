using System;
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// In the project scene as the start builds it: an AR view with a model in it is published through its
/// confirm dialog; the request reaches the publishing host and the host's progress shows in the publish notification.
/// The view's visibility sets are listed and follow the model hidden and shown again.
/// </summary>
public class ArPublishTests : IDisposable
{
    const string Email = "h15pub.publish@example.com";

    public void Dispose() => ProgramRun.Close();

    /// <summary>A glTF model of one bollard (one triangle), its node named by its entity's id.</summary>
    const string Bollard = @"{""asset"":{""version"":""2.0""},""scenes"":[{""nodes"":[0]}],""nodes"":[{""name"":""1"",""mesh"":0}],
""meshes"":[{""primitives"":[{""attributes"":{""POSITION"":0}}]}],""accessors"":[{""bufferView"":0,""componentType"":5126,""count"":3,""type"":""VEC3""}],""bufferViews"":[{""buffer"":0,""byteLength"":36}],
""buffers"":[{""byteLength"":36,""uri"":""data:application/octet-stream;base64,AAAAAAAAAAAAAAAAAACAPwAAAAAAAAAAAAAAAAAAgD8AAAAA""}]}";

    [Fact]
    public void AnArViewWithAModelIsPublishedThroughItsDialogAndTheHostsProgressShowsInItsNotification()
    {
        var tenantId = ProgramRun.CreateTenant(Email, "h15pub Quay");
        var projectGuid = ProgramRun.CreateProject(Email, tenantId, "h15pub Wharf");
        // A BIM 360 model, translated by Forge and converted to a glb with its properties in the project's files (a TrimBim model is not published).
        var name = $"Bollard {Guid.NewGuid():N}";
        ModelJobsTests.Put($"/forge/modelderivative/v2/designdata/urn-acc-{name}/manifest", new JObject { ["type"] = "manifest", ["urn"] = $"urn-svf-{name}", ["status"] = "success", ["progress"] = "complete" }.ToString());
        ModelJobsTests.Put($"/convert/ConvertSvfToGlb?urn=urn-svf-{Uri.EscapeDataString(name)}", new JObject { ["status"] = "success", ["bucketKey"] = "vb_glb", ["glbKey"] = name + ".glb", ["propertiesKey"] = name + ".json.gz" }.ToString());
        ProgramRun.PutFile(tenantId, projectGuid, $"vb_glb/{Uri.EscapeDataString(name)}.glb", new StringContent(Bollard));
        ProgramRun.PutFile(tenantId, projectGuid, $"vb_glb/{Uri.EscapeDataString(name)}.json.gz", new ByteArrayContent(PrefabStreamingTests.Gzip(
            @"{""Values"":[""Quay"",""Bollard""],""Attributes"":[],""Entities"":[{""nameId"":0,""parentId"":-1},{""nameId"":1,""parentId"":0}]}")));
        var modelGuid = Guid.NewGuid().ToString();
        LicensedSignIn.Post(ProgramRun.Backend, LicensedSignIn.Token(Email), $"api/tenants/{tenantId}/events", new[] { ((IEventData)new ProjectObjectCreateData
            { GUID = modelGuid, ModelFileName = name + ".ifc", ModelUrn = $"urn-acc-{name}", Transform = new VbTransform(new VbPosition(0, 0, 0), VbRotation.Default) }).BuildEvent(projectGuid, modelGuid) });
        ProgramRun.OpenProject(Email, tenantId, "h15pub Wharf");
        ProgramRun.WaitForMap();
        Assert.True(HeadlessPlayer.RunUntil(() => Object.FindObjectsOfType<ProjectObjectPC>().Any(o => o.Data?.GUID == modelGuid && o.BimPropertiesHandler != null), 2000, 10));

        // A new view takes the shown model; its ground anchor is placed.
        var editor = SequenceJobsTests.CreateXrView();
        var active = Injector.Resolve<IActiveArView>();
        editor.EditName.text = "h15pub Wharf View";
        editor.SelectGroundButton.onClick.Invoke();
        Injector.Resolve<IArGroundAnchor>().Position.Value = new Vector3(1, 0, 2).ToVbPosition();
        Assert.True(HeadlessPlayer.RunUntil(() => active.CurrentVisibilitySets.Any(s => s.projectObjectGUID == modelGuid && !s.IsUnsupported), 1000, 10));

        // The visibility sets window lists the model's set. The model hidden with the selection's visibility toggle
        // leaves the view; Show All brings it back.
        ProgramRun.Show("VisibilitySetsMenu");
        var sets = Object.FindObjectsOfType<SelectableMenuDeets>().Single(m => m.name == "VisibilitySetsMenu").Model.Items;
        string Listed() => string.Join(",", sets.Select(i => $"{i.Name}: {i.Details.Value}"));
        Assert.True(HeadlessPlayer.RunUntil(() => Listed() == name + ".ifc: Full Quality | All Elements", 1000, 10), Listed());
        Injector.Resolve<IProjectObjectSelection>().ApplySelection(SelectionType.Set, Object.FindObjectsOfType<ProjectObjectPC>().Single(o => o.Data?.GUID == modelGuid));
        var visibility = Object.FindObjectOfType<SelectionVisibilityView>();
        Assert.True(HeadlessPlayer.RunUntil(() => visibility.HideSelectedObjectsToggle.gameObject.activeSelf && visibility.HideSelectedObjectsToggle.isOn, 1000, 10));
        visibility.HideSelectedObjectsToggle.isOn = false;
        Assert.True(HeadlessPlayer.RunUntil(() => Listed() == "", 1000, 10), Listed());
        visibility.HideAllObjectsButton.Click();
        Assert.True(HeadlessPlayer.RunUntil(() => Listed() == name + ".ifc: Full Quality | All Elements", 1000, 10), Listed());
        Injector.Resolve<ISelection>().Clear();

        // Publish asks first, listing the model; its Publish button sends the request to the publishing host.
        editor.PublishButton.onClick.Invoke();
        UserInputView confirm = null;
        Assert.True(HeadlessPlayer.RunUntil(() => (confirm = ProgramRun.Popup("Publish h15pub Wharf View?")) != null, 1000, 10));
        ProgramRun.Click(confirm, "Publish");
        var notification = Notifications.All.Last(n => n.Text == "Publish h15pub Wharf View");
        JToken request = null;
        using var client = new HttpClient();
        Assert.True(HeadlessPlayer.RunUntil(() => (request = JArray.Parse(client.GetStringAsync(ProgramRun.Backend.Url + "/arpublish/publish").Result)
            .LastOrDefault(r => (string)r["projectGuid"] == projectGuid)) != null && notification.SubNotifications.Any(s => s.Text == "Sending publish request" && s.Status == NotificationStatus.Completed), 1000, 10));
        Assert.Equal("h15pub Wharf View", (string)request["arView"]["name"]);
        Assert.Equal(modelGuid, (string)request["arView"]["visibilitySets"].Single()["projectObjectGUID"]);

        // The view waits for the publishing host, which reports its progress through the view's message and status events.
        var viewGuid = (string)request["arView"]["guid"];
        Assert.True(HeadlessPlayer.RunUntil(() => Injector.Resolve<IProjectArViewDataController>().ArViews.Any(v => v.guid == viewGuid && v.status == ArViewStatus.Publishing), 1000, 10));
        LicensedSignIn.Post(ProgramRun.Backend, LicensedSignIn.Token(Email), $"api/tenants/{tenantId}/events", new[]
        {
            ((IEventData)new ArViewMessageData(NotificationStatus.Success, "h15pub models converted")).BuildEvent(projectGuid, viewGuid),
            ((IEventData)new ArViewStatusData(ArViewStatus.PublishFailure)).BuildEvent(projectGuid, viewGuid),
        });
        Assert.True(HeadlessPlayer.RunUntil(() => notification.SubNotifications.Any(s => s.Text == "ArPublish Failed" && s.Status == NotificationStatus.Error), 1000, 10));
        Assert.Equal(new[] { "Sending publish request", "h15pub models converted", "ArPublish Failed" }, notification.SubNotifications.Select(s => s.Text));
    }
}
