using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;
using static ProgramRun;
using Object = UnityEngine.Object;

/// <summary>
/// In the project scene as the start builds it: view states made, chosen, updated, renamed and deleted
/// through the view state controller as the view states window calls it and through the view state's inspector, their
/// screenshots uploaded to the cloud files stand-in and cached as PNG.
/// </summary>
public class ViewStateTests : IDisposable
{
    const string Email = "j15a.views@example.com";

    public void Dispose() => ProgramRun.Close();

    static ViewState Item(string name) => Injector.Resolve<IViewStateDataController>().ViewStates.Values.SingleOrDefault(v => v.Name == name);

    static string[] SentKeys(int tenantId, string projectGuid) => ProgramRun.Events(Email, tenantId, projectGuid).Select(e => (string)e["Key"]).ToArray();

    static System.Net.HttpStatusCode CloudFile(int tenantId, string projectGuid, string guid)
    {
        using var client = new System.Net.Http.HttpClient();
        return client.GetAsync($"{ProgramRun.Backend.Url}/files/tenants/{tenantId}/projects/{projectGuid}/readtoken?blobPath={ViewState.BucketKey}/{ViewState.FileName(guid)}").Result.StatusCode;
    }

    /// <summary>The inspector's view state panel as the selection inspector fills it for the one chosen view state.</summary>
    static ViewStateInspectorData Inspect(Zenject.SceneContext scene, ViewState viewState)
    {
        var data = new InspectorData(new List<object> { viewState });
        var inspector = new Zenject.DiContainer(scene.Container);
        inspector.BindInterfacesAndSelfTo<ViewStateInspectorDataProvider>().AsSingle();
        ((ViewStateInspectorDataProvider)inspector.Resolve(typeof(ViewStateInspectorDataProvider))).ProvideData(data);
        return data.GetOrCreate<ViewStateInspectorData>().Value;
    }

    [Fact]
    public void AViewStateIsMadeChosenToPutTheCameraBackRenamedUpdatedAndDeletedWithItsScreenshotUploadedAndCached()
    {
        var tenantId = ProgramRun.CreateTenant(Email, "j15a Views");
        var projectGuid = ProgramRun.CreateProject(Email, tenantId, "j15a Dock");
        var scene = ProgramRun.OpenProject(Email, tenantId, "j15a Dock");
        Assert.True(scene.HasResolved);
        // The camera is placed once the map has put its root at the project's origin.
        ProgramRun.WaitForMap();
        var camera = Object.FindObjectOfType<MainCamera>().transform;
        camera.position = new Vector3(10, 20, 30);

        // What the view states window's "Create New View State" does.
        Injector.Resolve<IViewStateController>().CreateNewViewState("View State 1");
        var states = Injector.Resolve<IViewStateDataController>().ViewStates;
        var screenshots = Injector.Resolve<IViewStateController>().Screenshots;
        Assert.True(HeadlessPlayer.RunUntil(() => Item("View State 1") != null && screenshots.Count == 1, 1000, 10));
        var viewState = states.Values.Single();
        var cached = LorsaniaFolders.CameraSnapsFolder + ViewState.FileName(viewState.Guid);
        Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, File.ReadAllBytes(cached).Take(4));
        Assert.Equal(System.Net.HttpStatusCode.OK, CloudFile(tenantId, projectGuid, viewState.Guid));

        // Chosen (as a double click in the window does), the view state puts the camera back.
        camera.position = Vector3.zero;
        Injector.Resolve<IViewStateController>().SetViewState(Item("View State 1"));
        Assert.True(HeadlessPlayer.RunUntil(() => camera.position == new Vector3(10, 20, 30), 1000, 10), camera.position.ToString());

        Inspect(scene, viewState).Name.Value.Text.Value = "Gate";
        Assert.True(HeadlessPlayer.RunUntil(() => Item("Gate") != null, 1000, 10));

        // Update: the view state is made again from the camera where it is now, under its name, and the old one goes.
        camera.position = new Vector3(5, 6, 7);
        Inspect(scene, viewState).Actions.Single(a => a.Name == "Update").Action.Invoke();
        Assert.True(HeadlessPlayer.RunUntil(() => Popup("Update Gate?") != null, 1000, 10));
        Click(Popup("Update Gate?"), "Update");
        Assert.True(HeadlessPlayer.RunUntil(() => states.Count == 1 && states.Values.Single() != viewState && screenshots.Count == 1, 1000, 10));
        var updated = states.Values.Single();
        Assert.Equal("Gate", updated.Name);
        Assert.True(Vector3.Distance(new Vector3(5, 6, 7), updated.CameraTransform.Position.ToWorldPosition()) < 0.01f);
        Assert.False(File.Exists(cached));

        Inspect(scene, updated).Actions.Single(a => a.Name == "Delete").Action.Invoke();
        UserInputView dialog = null;
        Assert.True(HeadlessPlayer.RunUntil(() => (dialog = Object.FindObjectsOfType<UserInputView>().FirstOrDefault(p => p.Title?.StartsWith("Delete") == true)) != null, 1000, 10));
        dialog.AcceptButton.Click();
        Assert.True(HeadlessPlayer.RunUntil(() => states.Count == 0 && screenshots.Count == 0, 1000, 10));
        Assert.Equal(new[] { "new", "screenshot", "rename", "new", "remove", "screenshot", "remove" },
            SentKeys(tenantId, projectGuid).Where(k => k.Contains("/viewstate/")).Select(k => k.Split('/')[3]));
    }

    /// <summary>The project scene's selectable menu window installed with this installer, shown by its toggle.</summary>
    internal static SelectableMenuDeets Window<TInstaller>() where TInstaller : Zenject.MonoInstaller
    {
        var window = Object.FindObjectsOfType<SelectableMenuDeets>(true).Single(m => m.GetComponent<TInstaller>() != null);
        ProgramRun.Show(window.name);
        return window;
    }

    [Fact]
    public void TheViewStatesWindowMakesAndChoosesAViewStateWhoseScreenshotIsFetchedFromTheCloudAtTheNextStart()
    {
        const string email = "k15a.views@example.com";
        var tenantId = ProgramRun.CreateTenant(email, "k15a Views");
        ProgramRun.CreateProject(email, tenantId, "k15a Quay");
        ProgramRun.OpenProject(email, tenantId, "k15a Quay");
        ProgramRun.WaitForMap();
        var camera = Object.FindObjectOfType<MainCamera>().transform;
        camera.position = new Vector3(1, 2, 3);
        var window = Window<ViewStatesMenuInstaller>();
        window.Actions.NamedActions.Single(a => a.Name == "Create New View State").Action.Invoke();
        SelectableMenuItemData item = null;
        Assert.True(HeadlessPlayer.RunUntil(() => (item = window.Model.Items.SingleOrDefault(i => i.Name == "View State 1")) != null
            && Injector.Resolve<IViewStateController>().Screenshots.Count == 1, 1000, 10));

        // A double click on the window's row puts the camera back.
        camera.position = Vector3.zero;
        ProgramRun.ClickRow(window, "View State 1", 2);
        Assert.True(HeadlessPlayer.RunUntil(() => camera.position == new Vector3(1, 2, 3), 1000, 10), camera.position.ToString());

        // With no cached copy, the next start fetches the screenshot from the cloud files and caches it as PNG.
        var guid = ((ViewState)item.Selectable).Guid;
        var cached = LorsaniaFolders.CameraSnapsFolder + ViewState.FileName(guid);
        File.Delete(cached);
        ProgramRun.Close();
        ProgramRun.OpenProject(email, tenantId, "k15a Quay");
        Assert.True(HeadlessPlayer.RunUntil(() => Injector.Resolve<IViewStateController>().Screenshots.ContainsKey(guid) && File.Exists(cached), 1000, 10));
        Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, File.ReadAllBytes(cached).Take(4));
        Assert.Equal("View State 1", Window<ViewStatesMenuInstaller>().Model.Items.Single().Name);
    }
}
