using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using TELSANIA.Resources;
using VALVIDEX.Controller;
using WinDocky;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// Issue 12 job 7 in the project scene as the start builds it: the resource timeline's rows, and its keyframes applied,
/// selected, deleted, interpolated, copied and pasted.
/// </summary>
public class ResourceTimelineTests : IDisposable
{
    const string Email = "m12a.keyframes@example.com";

    public void Dispose() => ProgramRun.Close();

    /// <summary>The resource library's excavator with its model, as the library's maintainers publish it.</summary>
    static void PublishLibrary()
    {
        using var client = new System.Net.Http.HttpClient();
        void Put(string path, System.Net.Http.HttpContent content) => client.PutAsync($"{ProgramRun.Backend.Url}/resources/vb_get_file?filePath={Uri.EscapeDataString(path)}", content).Result.EnsureSuccessStatusCode();
        Put("plant/m12a-digger/digger.gltf", new System.Net.Http.StringContent(@"{""asset"":{""version"":""2.0""},""scenes"":[{""nodes"":[0]}],""nodes"":[{""mesh"":0}],""meshes"":[{""primitives"":[{""attributes"":{""POSITION"":0}}]}],
""accessors"":[{""bufferView"":0,""componentType"":5126,""count"":3,""type"":""VEC3""}],""bufferViews"":[{""buffer"":0,""byteLength"":36}],
""buffers"":[{""byteLength"":36,""uri"":""data:application/octet-stream;base64,AAAAAAAAAAAAAAAAAACAPwAAAAAAAAAAAAAAAAAAgD8AAAAA""}]}"));
        Put("manifest.json", new System.Net.Http.StringContent(@"{""files"":[{""path"":""plant/m12a-digger"",""Name"":""m12a Digger"",""Guid"":""m12a-digger"",""ModelFileName"":""digger.gltf"",""date"":""2026-01-01T00:00:00Z""}]}"));
    }

    /// <summary>The programme events sent for the project's resources, as "batch", "assign"...</summary>
    static string[] Sent(int tenantId, string projectGuid) => ProgramRun.Events(Email, tenantId, projectGuid)
        .Select(e => (string)e["Key"]).Where(k => k.Contains("/instance/")).ToArray();

    /// <summary>Opens a new project with a programme of one task, made the active one, and drops the library's digger
    /// in front of the camera; the digger's assignment to the task, once its instance is scattered.</summary>
    static (int, string, ResourceTaskAssignment) OpenWithDigger(string tenant, string project)
    {
        PublishLibrary();
        var tenantId = ProgramRun.CreateTenant(Email, tenant);
        var projectGuid = ProgramRun.CreateProject(Email, tenantId, project);
        ProgramRun.OpenProject(Email, tenantId, project);
        var programmes = (ProgrammeController)Injector.Resolve<IProgrammeController>();
        Object.FindObjectOfType<ProgrammeMenuView>().CreateProgrammeButton.onClick.Invoke();
        CreateProgrammeView popup = null;
        Assert.True(HeadlessPlayer.RunUntil(() => (popup = Object.FindObjectOfType<CreateProgrammeView>()) != null, 1000, 10));
        popup.TasksInput.text = "1";
        popup.AcceptButton.onClick.Invoke();
        Assert.True(HeadlessPlayer.RunUntil(() => programmes.IncludedTasks.Count == 1, 1000, 10));
        var task = programmes.IncludedTasks[0];
        Injector.Resolve<IActiveTask>().Value = task;
        var timeline = Injector.Resolve<IProjectTimeline>();
        timeline.CurrentDateTime.Value = task.StartDateTime.Value.AddDays(1);

        var library = Object.FindObjectsOfType<SelectableMenuDeets>().Single(m => m.name == "LibraryResourcesMenu");
        SelectableMenuItemData row = null;
        Assert.True(HeadlessPlayer.RunUntil(() => (row = library.Model.Items.FirstOrDefault(i => i.Name == "m12a Digger")) != null, 1000, 10));
        Camera.main.transform.position = Vector3.zero;
        var ground = new GameObject("Ground").AddComponent<BoxCollider>();
        ground.size = new Vector3(1000, 1000, 1);
        ground.transform.position = Camera.main.transform.forward * 50;
        ground.transform.rotation = Camera.main.transform.rotation;
        var state = DragDropState.Drop;
        Object.FindObjectOfType<SceneDropZone>().HandleDragDrop(new List<object> { row.Selectable }, new Vector2(Screen.width / 2f, Screen.height / 2f), ref state);
        var scattered = Injector.Resolve<IDistributableObjects>();
        Assert.True(HeadlessPlayer.RunUntil(() => scattered.AllObjects.Count == 1, 1000, 10));
        return (tenantId, projectGuid, task.ResourceAssignments.Single());
    }

    static ResourceTimelineRowView[] Rows() => Object.FindObjectsOfType<ResourceTimelineRowView>().Where(r => r.gameObject.activeInHierarchy && r.CurrentRow >= 0).OrderBy(r => r.CurrentRow).ToArray();

    [Fact]
    public void TheDroppedResourceHasARowAndTheApplyButtonKeepsTheSelectedInstanceAsAKeyframeDrawnInIt()
    {
        var (tenantId, projectGuid, assignment) = OpenWithDigger("m12a Rows", "m12a Cutting");
        var labels = Object.FindObjectsOfType<ResourceTimelineLabelView>().Where(l => l.gameObject.activeInHierarchy && l.CurrentRow >= 0);
        Assert.True(HeadlessPlayer.RunUntil(() => labels.Any(l => l.Label.text == "m12a Digger"), 1000, 10), string.Join(",", labels.Select(l => l.Label.text)));
        var before = Rows().Single().ResourceKeyframeView.KeyframeDates.ToArray();

        // The user selects the instance in the scene, moves the timeline on and applies: a keyframe at that day.
        Injector.Resolve<ISelection>().ApplySelection(SelectionType.Set, assignment.Instances[0]);
        var timeline = Injector.Resolve<IProjectTimeline>();
        timeline.CurrentDateTime.Value = timeline.CurrentDateTime.Value.AddDays(2);
        var apply = Object.FindObjectOfType<ResourceKeyframeApplyButtonView>();
        Assert.True(HeadlessPlayer.RunUntil(() => apply.ApplyButton.IsInteractable, 1000, 10));
        Assert.Equal("Create Keyframe", apply.ApplyButtonLabel.text);
        apply.ApplyButton.Click();
        Assert.True(HeadlessPlayer.RunUntil(() => Rows().Single().ResourceKeyframeView.KeyframeDates.Count == before.Length + 1, 1000, 10),
            string.Join(",", before) + " / " + string.Join(",", Rows().Single().ResourceKeyframeView.KeyframeDates));
        Assert.Contains(timeline.CurrentDateTime.Value.Date, Rows().Single().ResourceKeyframeView.KeyframeDates);
        Assert.True(HeadlessPlayer.RunUntil(() => Sent(tenantId, projectGuid).Any(k => k.Contains("/batch/")), 1000, 10), string.Join(",", Sent(tenantId, projectGuid)));
    }
}
