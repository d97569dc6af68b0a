/*
 * Runs the whole program against its backend. Each test creates a tenant and project and opens it.
 * It then works through menus, the selection, the inspector or the gizmo, and checks the backend's
 * event log, the scene's objects or the notifications. Menu and Row find a shown menu and wait for
 * a named row. Inspector and Shown read the selection inspector's visible fields as comma-joined
 * "Label=Value" pairs that assertions match by substring. Dispose closes the program after each
 * test, and the one-triangle Triangle constant is the content of every model file the tests
 * supply.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using UnityEngine;
using WinDocky;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// What no other test drives, in the project scene as the start builds it: a local glTF file imported, placed in
/// the scene, translated, converted and loaded; a TrimBim model's properties in the inspector; a resource instance moved with the gizmo;
/// a failed translation reported; a model with its download info (as an AR view publishes it) downloaded without conversion.
/// </summary>
public class ModelGapsTests : IDisposable
{
    const string Email = "h13aud.gaps@example.com";

    public void Dispose() => ProgramRun.Close();

    /// <summary>
    /// Shows the named menu first, then takes the single menu object of that name; Single throws if
    /// there are none or several.
    /// </summary>
    static SelectableMenuDeets Menu(string name)
    {
        ProgramRun.Show(name);
        return Object.FindObjectsOfType<SelectableMenuDeets>().Single(m => m.name == name);
    }

    /// <summary>
    /// Waits for a row of that name to appear in the menu's model; on a timeout the message lists
    /// the names that were there.
    /// </summary>
    static SelectableMenuItemData Row(SelectableMenuDeets menu, string name)
    {
        SelectableMenuItemData item = null;
        Assert.True(HeadlessPlayer.RunUntil(() => (item = menu.Model.Items.FirstOrDefault(i => i.Name == name)) != null, 1000, 10), string.Join(",", menu.Model.Items.Select(i => i.Name)));
        return item;
    }

    [Fact]
    public void ALocalGltfFileImportedAndDroppedIntoTheSceneIsTranslatedConvertedToAGlbAndLoaded()
    {
        var tenantId = ProgramRun.CreateTenant(Email, "h13aud Local");
        var projectGuid = ProgramRun.CreateProject(Email, tenantId, "h13aud Culvert");
        ProgramRun.OpenProject(Email, tenantId, "h13aud Culvert");
        ProgramRun.WaitForMap();

        // The user imports a glTF file from this machine through the local import menu and drags it onto the ground: Forge
        // translates the upload and the conversion service makes a glb of it.
        var name = $"Culvert {Guid.NewGuid():N}.gltf";
        // A fresh temporary folder and a guid in the file name keep each run's upload distinct in
        // the backend's events.
        var path = System.IO.Path.Combine(System.IO.Directory.CreateTempSubdirectory().FullName, name);
        System.IO.File.WriteAllText(path, Triangle);
        ProgramRun.Command($"answer \"{path}\"");
        var menu = Menu("LocalImportMenu");
        menu.Actions.GetComponentsInChildren<Deets.LabelledButton>().Single(b => b.Text == "Import BIM").Click();
        PrefabMaterialJobsTests.Drop(Row(menu, name));
        JObject sent = null;
        // Waits for the first event whose key holds /project-file-object/ and parses its DataJson;
        // its GUID is what finds the scene object below.
        Assert.True(HeadlessPlayer.RunUntil(() => (sent = ProgramRun.Events(Email, tenantId, projectGuid).Where(e => ((string)e["Key"]).Contains("/project-file-object/"))
            .Select(e => JObject.Parse((string)e["DataJson"])).FirstOrDefault()) != null, 1000, 10));
        Assert.Equal(name, (string)sent["ModelFileName"]);
        ProjectObjectPC culvert = null;
        // A matching GUID is not enough: the object must also have a MeshFilter beneath it, so the
        // wait ends only once the converted model is loaded. On a timeout the notification texts
        // are listed.
        Assert.True(HeadlessPlayer.RunUntil(() => (culvert = Object.FindObjectsOfType<ProjectObjectPC>().FirstOrDefault(o => o.Data?.GUID == (string)sent["GUID"] && o.GetComponentInChildren<MeshFilter>() != null)) != null, 2000, 10),
            string.Join(",", Notifications.All.SelectMany(n => n.SubNotifications).Select(s => s.Text)));
        // Three vertices, the one triangle of the Triangle glTF.
        Assert.Equal(3, culvert.GetComponentInChildren<MeshFilter>().sharedMesh.vertexCount);

        // Selected with the inspector open, its pipe picked by a click: the conversion's properties name the glTF's node.
        Assert.True(HeadlessPlayer.RunUntil(() => culvert.BimPropertiesHandler != null, 1000, 10));
        var inspector = Inspector();
        Injector.Resolve<ISelection>().ApplySelection(SelectionType.Set, culvert);
        var pipe = culvert.GetComponentInChildren<MeshCollider>();
        // The ray starts one unit in front of the collider's bounds centre and points back through
        // it, so it meets the pipe; the hit's InstanceId becomes the sub-selection.
        var hit = Injector.Resolve<VALVIDEX.Placement.ISceneRaycaster>().RayCast(new Ray(pipe.bounds.center + Vector3.forward, Vector3.back));
        Injector.Resolve<ISubSelection>().SetSelection(culvert, new() { hit.InstanceId });
        // Header fields are not text fields, so they show with an empty value, as "Item=".
        Assert.True(HeadlessPlayer.RunUntil(() => Shown(inspector).Contains("Selected Entities [1]=,Item="), 1000, 10), Shown(inspector));
        var item = inspector.GetComponentsInChildren<Deets.HeaderFieldView>().Single(h => h.Label.Text == "Item").CollapsableToggle;
        item.isOn = true;
        // The header is closed again in finally, so its open state does not carry over even when
        // the wait fails.
        try { Assert.True(HeadlessPlayer.RunUntil(() => Shown(inspector).Contains("Name=Pipe"), 1000, 10), Shown(inspector)); }
        finally { item.isOn = false; }
    }

    static InspectorView Inspector() => InspectorTests.SelectionInspector();

    /// <summary>
    /// Lists only active fields that have a label, as "Label=Value" joined by commas. Any field
    /// that is not a text field gives an empty value, which is how headers read "Selected Entities
    /// [1]=".
    /// </summary>
    static string Shown(InspectorView inspector) => string.Join(",", inspector.GetComponentsInChildren<Deets.FieldView>()
        .Where(f => f.gameObject.activeInHierarchy && f.Label != null).Select(f => $"{f.Label.Text}={(f as Deets.TextFieldView)?.Value}"));

    [Fact]
    public void AWallSubSelectedInATrimBimModelShowsItsIdentityAndPropertySetInTheInspectorsBimPropertiesPanel()
    {
        var tenantId = ProgramRun.CreateTenant(Email, "h13aud Properties");
        var projectGuid = ProgramRun.CreateProject(Email, tenantId, "h13aud Tower");
        var guid = ProgramRun.PlaceModel(Email, tenantId, projectGuid, "Tower.trb");
        ProgramRun.OpenProject(Email, tenantId, "h13aud Tower");
        ProjectObjectPC tower = null;
        // The wait needs the properties handler and at least one collider mapped to a renderer,
        // not just the object.
        Assert.True(HeadlessPlayer.RunUntil(() => (tower = Object.FindObjectsOfType<ProjectObjectPC>().FirstOrDefault(o => o.Data?.GUID == guid && o.BimPropertiesHandler != null && o.ColliderToRenderer.Count > 0)) != null, 2000, 10));
        var inspector = Inspector();
        Injector.Resolve<ISelection>().ApplySelection(SelectionType.Set, tower);
        // Until an element is sub-selected, the panel shows only its prompt.
        Assert.True(HeadlessPlayer.RunUntil(() => inspector.HasPanel("BIM Properties") && Shown(inspector).Contains("Sub-select elements to view properties="), 1000, 10), Shown(inspector));

        // The wall (the model's face with a hole) picked in the model: the panel lists its entity and its categories, collapsed.
        var wall = tower.GetComponentsInChildren<MeshCollider>().First(c => c.sharedMesh.vertexCount == 8);
        var (v, t) = (wall.sharedMesh.vertices, wall.sharedMesh.triangles);
        // The centroid of the mesh's first triangle, taken to world space, lies on the wall; the
        // ray then drops onto it from one unit above.
        var onWall = wall.transform.TransformPoint((v[t[0]] + v[t[1]] + v[t[2]]) / 3);
        var hit = Injector.Resolve<VALVIDEX.Placement.ISceneRaycaster>().RayCast(new Ray(onWall + Vector3.up, Vector3.down));
        Injector.Resolve<ISubSelection>().SetSelection(tower, new() { hit.InstanceId });
        Assert.True(HeadlessPlayer.RunUntil(() => Shown(inspector).Contains("Selected Entities [1]=,Identity=,Pset_Common="), 1000, 10), Shown(inspector));
        // Material stays hidden while Pset_Common is collapsed.
        Assert.DoesNotContain("Material=", Shown(inspector));

        // Its property set opened by its chevron shows the wall's values (the category is kept open for later: closed again here).
        var pset = inspector.GetComponentsInChildren<Deets.HeaderFieldView>().Single(h => h.Label.Text == "Pset_Common").CollapsableToggle;
        pset.isOn = true;
        try
        {
            Assert.True(HeadlessPlayer.RunUntil(() => Shown(inspector).Contains("Material=Concrete"), 1000, 10), Shown(inspector));
        }
        finally { pset.isOn = false; }
    }

    /// <summary>The resource library's crane, as the library's maintainers publish it.</summary>
    static void PublishCrane()
    {
        using var client = new HttpClient();
        // Each Put blocks on the request and throws unless the backend answers with a success
        // status; the file path is escaped into the query string.
        void Put(string path, HttpContent content) => client.PutAsync($"{ProgramRun.Backend.Url}/resources/vb_get_file?filePath={Uri.EscapeDataString(path)}", content).Result.EnsureSuccessStatusCode();
        Put("plant/h13aud-crane/crane.gltf", new StringContent(Triangle));
        Put("plant/h13aud-crane/crane.png", new ByteArrayContent(Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNkYPhfDwAChwGA60e6kgAAAABJRU5ErkJggg==")));
        // The manifest entry names the folder and both files put above; its Name is the row the
        // test picks in the resources menu.
        Put("manifest.json", new StringContent(@"{""files"":[{""path"":""plant/h13aud-crane"",""Name"":""h13aud Crane"",""Guid"":""h13aud-crane"",""ModelFileName"":""crane.gltf"",""ThumbnailFileName"":""crane.png"",""date"":""2026-01-01T00:00:00Z""}]}"));
    }

    [Fact]
    public void AResourceInstanceMovedWithTheGizmoIsKeptAsAKeyframeThroughTheApplyButton()
    {
        PublishCrane();
        var tenantId = ProgramRun.CreateTenant(Email, "h13aud Movement");
        var projectGuid = ProgramRun.CreateProject(Email, tenantId, "h13aud Yard");
        ProgramRun.OpenProject(Email, tenantId, "h13aud Yard");
        ProgramRun.WaitForMap();
        // The active task is set before the drop; the inspector then shows it beside the resource.
        var task = ProgramRun.CreateProgramme(1).IncludedTasks[0];
        Injector.Resolve<IActiveTask>().Value = task;
        PrefabMaterialJobsTests.Drop(Row(Menu("LibraryResourcesMenu"), "h13aud Crane"));
        var scattered = Injector.Resolve<IDistributableObjects>();
        // Exactly one distributed object must exist and have its mesh loaded before it is used.
        Assert.True(HeadlessPlayer.RunUntil(() => scattered.AllObjects.Count == 1 && ((Component)scattered.AllObjects.Single()).GetComponentInChildren<MeshFilter>() != null, 1000, 10));
        var crane = ((Component)scattered.AllObjects.Single()).transform;

        // Selected, the crane's place is kept as a keyframe; dragged 3.4 m along the gizmo's right handle it moves 3 m (1 m steps),
        // which the apply button updates the keyframe with.
        Injector.Resolve<ISelection>().ApplySelection(SelectionType.Set, scattered.AllObjects.Single().Resource);
        ProgramRun.Show("ResourceTimeline");
        var apply = Object.FindObjectOfType<ResourceKeyframeApplyButtonView>();
        Assert.True(HeadlessPlayer.RunUntil(() => Injector.Resolve<RuntimeGizmos.ITransformGizmo>().HasSelection && apply.ApplyButton.IsInteractable && apply.ApplyButtonLabel.text == "Create Keyframe", 1000, 10));
        var inspector = Inspector();
        Assert.True(HeadlessPlayer.RunUntil(() => inspector.HasPanel("Resource Animation") && Shown(inspector).Contains($"Task={task.Name},Resource=h13aud Crane"), 1000, 10), Shown(inspector));
        apply.ApplyButton.Click();
        // Counts events whose key holds /instance/0/batch/. kept records the count after the first
        // apply, so the later update can be told apart.
        int Batches() => ProgramRun.Events(Email, tenantId, projectGuid).Count(e => ((string)e["Key"]).Contains("/instance/0/batch/"));
        var kept = 0;
        // The apply button turns non-interactable once the keyframe is kept.
        Assert.True(HeadlessPlayer.RunUntil(() => (kept = Batches()) > 0 && !apply.ApplyButton.IsInteractable, 1000, 10));
        var pivot = crane.position;
        // The camera sits (30, 25, -50) from the pivot, about 63.4 m away, so onHandle is about
        // 12.7 m along the crane's right axis; the drag then goes 3.4 m further out.
        Camera.main.transform.position = pivot + new Vector3(30, 25, -50);
        Camera.main.transform.LookAt(pivot);
        var onHandle = 0.2f * Vector3.Distance(Camera.main.transform.position, pivot);
        var mode = Injector.Resolve<ITransformGizmoMode>();
        var was = mode.Type.Value;
        try
        {
            // The previous gizmo mode is restored in finally, even if the drag or its check fails.
            mode.Type.Value = RuntimeGizmos.TransformType.Move;
            var right = crane.right;
            GizmoDragTests.Drag(pivot + right * onHandle, pivot + right * (onHandle + 3.4f));
            Assert.True((crane.position - (pivot + right * 3)).magnitude < 1e-3f, crane.position.ToString());
        }
        finally { mode.Type.Value = was; }
        // After the move the button is live again and offers Update Keyframe instead of Create
        // Keyframe.
        Assert.True(HeadlessPlayer.RunUntil(() => apply.ApplyButton.IsInteractable && apply.ApplyButtonLabel.text == "Update Keyframe", 1000, 10), apply.ApplyButtonLabel.text);
        apply.ApplyButton.Click();
        // A further batch event, beyond the count kept, shows the update was sent.
        Assert.True(HeadlessPlayer.RunUntil(() => Batches() > kept, 1000, 10));
    }

    [Fact]
    public void AModelThatForgeFailedToTranslateIsReportedFailedInItsNotification()
    {
        var tenantId = ProgramRun.CreateTenant(Email, "h13aud Failed");
        var projectGuid = ProgramRun.CreateProject(Email, tenantId, "h13aud Weir");
        // Another user's program placed a BIM 360 model that Forge did not translate (no manifest is stored for its urn).
        var guid = Guid.NewGuid().ToString();
        // The create event is posted straight to the backend's events endpoint with the user's
        // token, so the program meets it only on opening the project; its urn has no stored
        // manifest.
        LicensedSignIn.Post(ProgramRun.Backend, LicensedSignIn.Token(Email), $"api/tenants/{tenantId}/events", new[] { ((IEventData)new ProjectObjectCreateData
            { GUID = guid, ModelFileName = "h13aud Weir.rvt", ModelUrn = $"urn-acc-h13aud-{guid}", Transform = new VbTransform(new VbPosition(0, 0, 0), VbRotation.Default) }).BuildEvent(projectGuid, guid) });
        ProgramRun.OpenProject(Email, tenantId, "h13aud Weir");

        IRootNotification job = null;
        // Takes the latest notification carrying the failure sub-notification; on a timeout every
        // sub-notification text is listed.
        Assert.True(HeadlessPlayer.RunUntil(() => (job = Notifications.All.LastOrDefault(n => n.SubNotifications.Any(s => s.Text == "ACC Conversion Failed"))) != null, 1000, 10),
            string.Join(",", Notifications.All.SelectMany(n => n.SubNotifications).Select(s => s.Text)));
        Assert.Equal(NotificationStatus.Error, job.SubNotifications.Single(s => s.Text == "ACC Conversion Failed").Status);
    }

    [Fact]
    public void AModelWithItsDownloadInfoAsAnArViewPublishesItIsDownloadedFromItsBucketAndLoadedWithoutConversion()
    {
        var tenantId = ProgramRun.CreateTenant(Email, "h13direct Published");
        var projectGuid = ProgramRun.CreateProject(Email, tenantId, "h13direct Jetty");
        // The AR publish service stored the model's glb in the project's files and lists it on an AR view by bucket and object.
        var name = $"Jetty {Guid.NewGuid():N}";
        // The glb is stored under vb_glb with the escaped name, matching the bucket and object
        // that the ArModel below names.
        ProgramRun.PutFile(tenantId, projectGuid, $"vb_glb/{Uri.EscapeDataString(name)}.glb", new StringContent(Triangle));
        ProgramRun.OpenProject(Email, tenantId, "h13direct Jetty");
        var guid = Guid.NewGuid().ToString();
        var published = new ArModel(ModelType.BIM, guid, name + ".ifc", PivotMode.Default, VbVector3.Zero, VbVector3.Zero,
            new VbTransform(new VbPosition(0, 0, 0), VbRotation.Default), "vb_glb", name + ".glb", null, null, null, 0, 0, 0);
        // The model is added through the data controller rather than as an event.
        Injector.Resolve<IProjectObjectDataController>().AddProjectObject(published.CreateProjectObjectData());
        // Last throws unless the notification named after the .ifc file exists as soon as
        // AddProjectObject returns.
        var job = Notifications.All.Last(n => n.Text == name + ".ifc");
        ProjectObjectPC jetty = null;
        Assert.True(HeadlessPlayer.RunUntil(() => (jetty = Object.FindObjectsOfType<ProjectObjectPC>().FirstOrDefault(o => o.Data?.GUID == guid && o.ColliderToRenderer.Count > 0)) != null, 2000, 10),
            string.Join(",", job.SubNotifications.Select(s => s.Text)));
        Assert.Equal(3, jetty.GetComponentInChildren<MeshFilter>().sharedMesh.vertexCount);
        Assert.Contains("Downloaded Model File", job.SubNotifications.Select(s => s.Text));
        // No sub-notification mentions conversion, so the glb was loaded as downloaded.
        Assert.DoesNotContain(job.SubNotifications, s => s.Text.Contains("Conversion"));
    }

    /// <summary>A glTF model of one triangle.</summary>
    const string Triangle = @"{""asset"":{""version"":""2.0""},""scenes"":[{""nodes"":[0]}],""nodes"":[{""name"":""Pipe"",""mesh"":0}],""meshes"":[{""primitives"":[{""attributes"":{""POSITION"":0}}]}],
""accessors"":[{""bufferView"":0,""componentType"":5126,""count"":3,""type"":""VEC3""}],""bufferViews"":[{""buffer"":0,""byteLength"":36}],
""buffers"":[{""byteLength"":36,""uri"":""data:application/octet-stream;base64,AAAAAAAAAAAAAAAAAACAPwAAAAAAAAAAAAAAAAAAgD8AAAAA""}]}";
}
