/*
 * End-to-end tests in the project scene, all run for one licensed test user. Each test makes its
 * own tenant and project through ProgramRun. It then prepares the backend by posting events as
 * another client would (Send), or by putting library files and manifests on the backend's file
 * endpoints. After that it opens the project and drives menus, the inspector and popups. Last, it
 * checks the events the backend stored, read back as keys through Keys or as whole events. Menu,
 * Row and Button poll the headless player until the UI element they look for exists. Dispose
 * closes the run after each test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Quanovia.Runtime.Common;
using WinDocky;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// In the project scene as the start builds it: prefab instances, material properties and
/// assignment, a resource given a path.
/// </summary>
public class PrefabMaterialJobsTests : IDisposable
{
    /// <summary>
    /// All tests act as this one user; each keeps its data apart with a tenant of its own.
    /// </summary>
    const string Email = "m13a.jobs@example.com";

    public void Dispose() => ProgramRun.Close();

    /// <summary>
    /// Builds an event for the given project and object guid, and posts it as a one-element array
    /// to the tenant's events endpoint with a licensed token for Email.
    /// </summary>
    static void Send(int tenantId, string projectGuid, string guid, IEventData data) =>
        LicensedSignIn.Post(ProgramRun.Backend, LicensedSignIn.Token(Email), $"api/tenants/{tenantId}/events", new[] { data.BuildEvent(projectGuid, guid) });

    /// <summary>
    /// Lists the Key of each stored event in the project. The tests wait on these keys and print
    /// them when a wait fails.
    /// </summary>
    static string[] Keys(int tenantId, string projectGuid) => ProgramRun.Events(Email, tenantId, projectGuid).Select(e => (string)e["Key"]).ToArray();

    /// <summary>A glTF model of one triangle.</summary>
    const string Triangle = @"{""asset"":{""version"":""2.0""},""scenes"":[{""nodes"":[0]}],""nodes"":[{""mesh"":0}],""meshes"":[{""primitives"":[{""attributes"":{""POSITION"":0}}]}],
""accessors"":[{""bufferView"":0,""componentType"":5126,""count"":3,""type"":""VEC3""}],""bufferViews"":[{""buffer"":0,""byteLength"":36}],
""buffers"":[{""byteLength"":36,""uri"":""data:application/octet-stream;base64,AAAAAAAAAAAAAAAAAACAPwAAAAAAAAAAAAAAAAAAgD8AAAAA""}]}";

    /// <summary>The resource library's crane, as the library's maintainers publish it.</summary>
    static void PublishCrane()
    {
        // Each Put blocks on .Result, and EnsureSuccessStatusCode throws when a request fails, so
        // the test stops at the first failed upload.
        using var client = new System.Net.Http.HttpClient();
        void Put(string path, System.Net.Http.HttpContent content) => client.PutAsync($"{ProgramRun.Backend.Url}/resources/vb_get_file?filePath={Uri.EscapeDataString(path)}", content).Result.EnsureSuccessStatusCode();
        Put("plant/m13a-crane/crane.gltf", new System.Net.Http.StringContent(Triangle));
        Put("plant/m13a-crane/crane.png", new System.Net.Http.ByteArrayContent(Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNkYPhfDwAChwGA60e6kgAAAABJRU5ErkJggg==")));
        // The manifest names the folder, the model file and the thumbnail put above. The drop test
        // looks up the library row by its Name.
        Put("manifest.json", new System.Net.Http.StringContent(@"{""files"":[{""path"":""plant/m13a-crane"",""Name"":""m13a Crane"",""Guid"":""m13a-crane"",""ModelFileName"":""crane.gltf"",""ThumbnailFileName"":""crane.png"",""date"":""2026-01-01T00:00:00Z""}]}"));
    }

    /// <summary>
    /// Shows the menu by name, then finds it. Single throws when no menu or more than one has that
    /// name.
    /// </summary>
    static SelectableMenuDeets Menu(string name)
    {
        ProgramRun.Show(name);
        return Object.FindObjectsOfType<SelectableMenuDeets>().Single(m => m.name == name);
    }

    static InspectorView Inspector() => InspectorTests.SelectionInspector();

    /// <summary>
    /// Polls until the menu's model has an item with the name. If it times out, the failure message
    /// lists the names it found.
    /// </summary>
    static SelectableMenuItemData Row(SelectableMenuDeets menu, string name)
    {
        SelectableMenuItemData item = null;
        Assert.True(HeadlessPlayer.RunUntil(() => (item = menu.Model.Items.FirstOrDefault(i => i.Name == name)) != null, 1000, 10), string.Join(",", menu.Model.Items.Select(i => i.Name)));
        return item;
    }

    /// <summary>Opens the project and makes the first task of a new one-task programme, made through the programme menu, active.</summary>
    static void OpenWithTask(int tenantId, string project)
    {
        ProgramRun.OpenProject(Email, tenantId, project);
        ProgramRun.WaitForMap();
        var programmes = ProgramRun.CreateProgramme(1);
        // Makes the new programme's first included task active. The tests below drop resources and
        // move the timeline with this task active.
        Injector.Resolve<IActiveTask>().Value = programmes.IncludedTasks[0];
    }

    /// <summary>The user selects the menu row's item and drops it onto the map's ground in front of the camera with a click on
    /// the scene's drop zone.</summary>
    internal static void Drop(SelectableMenuItemData row)
    {
        // The click selects the row's item; the click on SceneDropZone then places it.
        row.Click();
        ProgramRun.Command($"click SceneDropZone");
    }

    [Fact]
    public void APrefabDefinitionDroppedIntoTheSceneBecomesAnInstanceThatItsDeleteDialogCounts()
    {
        var tenantId = ProgramRun.CreateTenant(Email, "m13a Prefabs");
        var projectGuid = ProgramRun.CreateProject(Email, tenantId, "m13a Viaduct");
        // Uploads the model at models/Pier.gltf, the folder and file that the definition below
        // names.
        ProgramRun.PutFile(tenantId, projectGuid, "models/Pier.gltf", new System.Net.Http.StringContent(Triangle));
        // One guid serves as both the event's object guid and the definition's own id. The
        // instance event is checked against it later.
        var definition = Guid.NewGuid().ToString();
        Send(tenantId, projectGuid, definition, new PrefabDefinitionCreateData(definition, new VbTransform(new VbPosition(0, 0, 0), VbRotation.Default), new VbVector3(1, 1, 1), PivotMode.Default,
            new VbVector3(0, 0, 0), new VbQuaternion(0, 0, 0, 1), "Pier.gltf", null, "models", "Pier.gltf", false, false, null, null, "m13a Pier Cap", null, new List<int> { 1 }));
        OpenWithTask(tenantId, "m13a Viaduct");

        var library = Menu("LibraryResourcesMenu");
        Drop(Row(library, "m13a Pier Cap"));
        // Dropping the definition stores an event whose key ends in /prefab-instance.
        Assert.True(HeadlessPlayer.RunUntil(() => Keys(tenantId, projectGuid).Any(k => k.EndsWith("/prefab-instance")), 1000, 10), string.Join(",", Keys(tenantId, projectGuid)));
        var instance = ProgramRun.Events(Email, tenantId, projectGuid).Last(e => ((string)e["Key"]).EndsWith("/prefab-instance"));
        // The instance's DataJson points back to the definition through DefinitionGUID.
        Assert.Equal(definition, (string)Newtonsoft.Json.Linq.JObject.Parse((string)instance["DataJson"])["DefinitionGUID"]);
        Assert.True(HeadlessPlayer.RunUntil(() => Injector.Resolve<IDistributableObjects>().AllObjects.Count == 1, 1000, 10));

        // Its definition selected in the library, the Delete key's dialog counts the instance it would delete too.
        Row(library, "m13a Pier Cap").Click();
        // The key is pressed, held for one frame, then released, so the press is seen in a frame.
        Input.PressKey(KeyCode.Delete);
        HeadlessPlayer.Frame();
        Input.ReleaseKey(KeyCode.Delete);
        UserInputView dialog = null;
        // Takes the last open input dialog whose title names the definition.
        Assert.True(HeadlessPlayer.RunUntil(() => (dialog = Object.FindObjectsOfType<UserInputView>().LastOrDefault(p => p.Title.Contains("m13a Pier Cap"))) != null, 1000, 10));

        Assert.Contains(dialog.GetComponentsInChildren<Deets.MultiLineTextFieldView>(), f => f.Value == "Number of instances: 1");
    }

    [Fact]
    public void AResourceIsGivenAPathThroughTheInspectorsPathPickerMovedAlongItAndTheKeyframeIsSent()
    {
        PublishCrane();
        var tenantId = ProgramRun.CreateTenant(Email, "m13a Pathing");
        var projectGuid = ProgramRun.CreateProject(Email, tenantId, "m13a Haul Road");
        // Another user's program drew a 40 m haul road.
        var road = Guid.NewGuid().ToString();
        // The road's two points lie 40 m apart along x, so the path is 40 m long.
        Send(tenantId, projectGuid, road, new PathCreateData("m13a Haul Road", new VBColor32(0, 0, 255, 255), new HashSet<int>(), new VbTransform(new VbPosition(0, 0, 0), VbRotation.Default),
            new List<VbVector3> { new VbVector3(0, 0, 0), new VbVector3(40, 0, 0) }, 4, false, false, false));
        OpenWithTask(tenantId, "m13a Haul Road");
        Drop(Row(Menu("LibraryResourcesMenu"), "m13a Crane"));
        var scattered = Injector.Resolve<IDistributableObjects>();
        Assert.True(HeadlessPlayer.RunUntil(() => scattered.AllObjects.Count == 1, 1000, 10));
        var crane = scattered.AllObjects.Single();
        // Waits until the crane's mesh has loaded under it, not only until the object exists.
        Assert.True(HeadlessPlayer.RunUntil(() => ((Component)crane).GetComponentInChildren<MeshFilter>() != null, 1000, 10));

        // Selected, the inspector's path panel picks the road from its list and the distance slider moves it along.
        Injector.Resolve<ISelection>().ApplySelection(SelectionType.Set, crane.Resource);
        var inspector = Inspector();
        Deets.ObjectSelectorFieldView picker = null;
        // Waits for the Resource Path panel and its path picker, identified by the picker's title.
        Assert.True(HeadlessPlayer.RunUntil(() => inspector.HasPanel("Resource Path") && (picker = inspector.GetComponentsInChildren<Deets.ObjectSelectorFieldView>()
            .FirstOrDefault(p => p.Eventful.Value?.PickerTitle.Value == "Pick Available Path")) != null, 1000, 10));
        picker.ObjectSelectorButton.onClick.Invoke();
        ProgramRun.ClickRow(Object.FindObjectOfType<ObjectSelectorMenu>(), "m13a Haul Road");
        Deets.SliderFieldView distance = null;
        Assert.True(HeadlessPlayer.RunUntil(() => (distance = inspector.GetComponentsInChildren<Deets.SliderFieldView>().FirstOrDefault(s => s.Label?.Text == "Distance (%)")) != null, 1000, 10));
        // It rides the road from the point closest to it (its distance shown in percent); half way is that far along the road.
        Assert.True(HeadlessPlayer.RunUntil(() => Injector.Resolve<IResourceKeyframeEditor>().Target.Value != null, 1000, 10));
        // Two frames let the crane settle on the path before its position and slider value are
        // read.
        HeadlessPlayer.Frames(2);
        var (picked, along) = (((Component)crane).transform.position, distance.Slider.value);
        distance.Slider.value = 50;
        // Expects the crane to move along x by (50 − along) / 100 × 40 m. For example, starting at
        // 20 % it moves 0.3 × 40 = 12 m.
        Assert.True(HeadlessPlayer.RunUntil(() => Vector3.Distance(((Component)crane).transform.position, picked + new Vector3((50 - along) / 100 * 40, 0, 0)) < 0.01f, 1000, 10), ((Component)crane).transform.position.ToString());

        // Moving the timeline on asks to keep the change as a keyframe, which is sent with the road as its parent.
        var timeline = Injector.Resolve<IProjectTimeline>();
        // Moving the timeline on one day brings up the keyframe question.
        timeline.CurrentDateTime.Value = timeline.CurrentDateTime.Value.AddDays(1);
        UserInputView ask = null;
        Assert.True(HeadlessPlayer.RunUntil(() => (ask = ProgramRun.Popup("Create Keyframe?")) != null, 1000, 10));
        ProgramRun.Click(ask, "Create Keyframe");
        // The keyframe is stored as an instance batch event whose DataJson carries the road's
        // guid.
        Assert.True(HeadlessPlayer.RunUntil(() => ProgramRun.Events(Email, tenantId, projectGuid).Any(e => ((string)e["Key"]).Contains("/instance/0/batch/") && ((string)e["DataJson"]).Contains(road)), 1000, 10),
            string.Join(",", Keys(tenantId, projectGuid)));
    }

    /// <summary>
    /// Publishes a one-triangle glTF whose single material is named Brick. The manifest lists it
    /// under the library name m13a Brick.
    /// </summary>
    static void PublishMaterial()
    {
        using var client = new System.Net.Http.HttpClient();
        client.PutAsync($"{ProgramRun.Backend.Url}/materials/vb_get_file?filePath=m13a-brick.gltf", new System.Net.Http.StringContent(@"{""asset"":{""version"":""2.0""},""scenes"":[{""nodes"":[0]}],""nodes"":[{""mesh"":0}],
""meshes"":[{""primitives"":[{""attributes"":{""POSITION"":0},""material"":0}]}],""materials"":[{""name"":""Brick"",""pbrMetallicRoughness"":{""baseColorFactor"":[0.6,0.2,0.1,1]}}],
""accessors"":[{""bufferView"":0,""componentType"":5126,""count"":3,""type"":""VEC3""}],""bufferViews"":[{""buffer"":0,""byteLength"":36}],
""buffers"":[{""byteLength"":36,""uri"":""data:application/octet-stream;base64,AAAAAAAAAAAAAAAAAACAPwAAAAAAAAAAAAAAAAAAgD8AAAAA""}]}")).Result.EnsureSuccessStatusCode();
        client.PutAsync($"{ProgramRun.Backend.Url}/materials/vb_get_file?filePath=manifest.json", new System.Net.Http.StringContent(
            @"{""files"":[{""path"":""m13a-brick.gltf"",""date"":""2026-01-01T00:00:00Z"",""name"":""m13a Brick"",""guid"":""m13a-brick""}]}")).Result.EnsureSuccessStatusCode();
    }

    /// <summary>
    /// Polls the view's children for a labelled button with the text; the text is the failure
    /// message.
    /// </summary>
    static Deets.LabelledButton Button(Component view, string text)
    {
        Deets.LabelledButton button = null;
        Assert.True(HeadlessPlayer.RunUntil(() => (button = view.GetComponentsInChildren<Deets.LabelledButton>().FirstOrDefault(b => b.Text == text)) != null, 1000, 10), text);
        return button;
    }

    [Fact]
    public void ALibraryMaterialIsCopiedRenamedAndAssignedToAModelThroughTheInspectorWhichListsItsAssignmentAndTheGlobalSettingMakesItDoubleSided()
    {
        PublishMaterial();
        var tenantId = ProgramRun.CreateTenant(Email, "m13a Materials");
        var projectGuid = ProgramRun.CreateProject(Email, tenantId, "m13a Cladding");
        var model = ProgramRun.PlaceModel(Email, tenantId, projectGuid, "Shed.trb");
        ProgramRun.OpenProject(Email, tenantId, "m13a Cladding");
        var menu = Menu("MaterialsMenu");
        var inspector = Inspector();

        // The library brick selected in the materials window: its properties panel makes a copy, which the user renames.
        Row(menu, "m13a Brick").Click();
        Assert.True(HeadlessPlayer.RunUntil(() => inspector.HasPanel("Properties"), 1000, 10));
        // The copy shows up in the menu under the original's name plus (Copy).
        Button(inspector, "Create Copy").Click();
        Row(menu, "m13a Brick (Copy)").Click();
        Deets.InputFieldView name = null;
        Assert.True(HeadlessPlayer.RunUntil(() => (name = inspector.GetComponentsInChildren<Deets.InputFieldView>().FirstOrDefault(f => f.Text == "m13a Brick (Copy)")) != null, 1000, 10));
        name.Text = "m13a Red Brick";
        // onEndEdit is invoked by hand, as finishing the edit would, so the new name is applied.
        name.InputField.onEndEdit.Invoke(name.Text);
        Assert.True(HeadlessPlayer.RunUntil(() => menu.Model.Items.Any(i => i.Name == "m13a Red Brick"), 1000, 10), string.Join(",", menu.Model.Items.Select(i => i.Name)));

        // The model selected in the scene: its rendering materials panel picks the red brick for its default material.
        ProjectObjectPC shed = null;
        // Waits longer here, for the model's object with the placed guid and with its BIM
        // properties handler ready.
        Assert.True(HeadlessPlayer.RunUntil(() => (shed = Object.FindObjectsOfType<ProjectObjectPC>().FirstOrDefault(o => o.Data?.GUID == model && o.BimPropertiesHandler != null)) != null, 2000, 10));
        Injector.Resolve<ISelection>().ApplySelection(SelectionType.Set, shed);
        Deets.ObjectSelectorFieldView picker = null;
        Assert.True(HeadlessPlayer.RunUntil(() => inspector.HasPanel("Rendering Materials") && (picker = inspector.GetComponentsInChildren<Deets.ObjectSelectorFieldView>()
            .FirstOrDefault(p => p.Eventful.Value?.PickerTitle.Value == "Pick a Material")) != null, 1000, 10));
        picker.ObjectSelectorButton.onClick.Invoke();
        // Types Red into the picker's search filter before the row is clicked.
        ProgramRun.Command($"type ObjectSelectorMenu(Clone)/SearchFilter/InputField Red");
        ProgramRun.ClickRow(Object.FindObjectOfType<ObjectSelectorMenu>(), "m13a Red Brick");
        // The assignment is stored as a set event on the model's object.
        Assert.True(HeadlessPlayer.RunUntil(() => Keys(tenantId, projectGuid).Any(k => k.EndsWith($"/object/{model}/set")), 1000, 10), string.Join(",", Keys(tenantId, projectGuid)));
        Assert.True(HeadlessPlayer.RunUntil(() => inspector.GetComponentsInChildren<Deets.LabelledFieldView>().Any(l => l.Text == "m13a Red Brick"), 1000, 10));

        // The red brick selected again: its assignments panel lists the model.
        menu.Model.Items.First(i => i.Name == "m13a Red Brick").Click();
        // Selecting the material shows its assignments, which must list the model under its
        // selectable name.
        Assert.True(HeadlessPlayer.RunUntil(() => inspector.HasPanel("Material Assignments") && inspector.GetComponentsInChildren<Deets.LabelledFieldView>().Any(l => l.Text == shed.SelectableName), 1000, 10));

        // The global setting turned on draws library materials double-sided, as the library brick's properties show; its copy keeps its own.
        Object.FindObjectOfType<DoubleSidedMaterialsToggle>().UseTwoSidedBimMaterials.Toggle.isOn = true;
        // With the global setting on, the library brick's properties show double-sided, and its
        // renamed copy shows its own off value.
        foreach (var (material, doubleSided) in new[] { ("m13a Brick", true), ("m13a Red Brick", false) })
        {
            Row(menu, material).Click();
            Assert.True(HeadlessPlayer.RunUntil(() => inspector.GetComponentsInChildren<Deets.ToggleFieldView>().SingleOrDefault(t => t.Label?.Text == "Double Sided")?.Toggle.isOn == doubleSided, 1000, 10), material);
        }
    }
}


