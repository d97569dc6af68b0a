/*
 * Opens a project seeded through the backend with the tower model and a two-part selection set
 * named Piles, then drives the selection's context actions and the Delete key as a user would.
 * Each step that asks first is confirmed through its dialog, found by exact title, and the test
 * then checks both the local state and the remove events stored for the project.
 * OpenWithTowerAndSet must run first, since the other helpers resolve services only the opened
 * project scene provides.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using Quanovia.Runtime.Common;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// In the project scene as the start builds it: a selection set shown and deleted from its
/// context menu; the Delete key deleting the selected thing of each kind through DeleteManager.
/// </summary>
public class SceneSetsTests : IDisposable
{
    const string Email = "j14b.sets@example.com";

    /// <summary>
    /// xUnit disposes each test's instance when the test ends, so every test starts from a closed
    /// program.
    /// </summary>
    public void Dispose() => ProgramRun.Close();

    /// <summary>
    /// Every event the backend holds for the project, as raw JSON, in the order it returns them.
    /// </summary>
    static JArray Sent(int tenantId, string projectGuid) => ProgramRun.Events(Email, tenantId, projectGuid);

    /// <summary>The Delete key as the user presses it: the start's key input view reads the keys each frame.</summary>
    static void PressDelete()
    {
        Input.PressKey(KeyCode.Delete);
        // The frame with the key held lets the key input view see the press; the second frame lets
        // it see the release.
        HeadlessPlayer.Frame();
        Input.ReleaseKey(KeyCode.Delete);
        HeadlessPlayer.Frame();
    }

    /// <summary>
    /// Keeps keys such as "{projectGuid}/selectionSet/{guid}/remove", in order and with duplicates,
    /// which is why the last test applies Distinct.
    /// </summary>
    static string[] SentRemoves(int tenantId, string projectGuid) => Sent(tenantId, projectGuid).Select(e => (string)e["Key"]).Where(k => k.EndsWith("/remove")).ToArray();

    static void Accept(string title)
    {
        UserInputView dialog = null;
        Assert.True(HeadlessPlayer.RunUntil(() => (dialog = Object.FindObjectsOfType<UserInputView>().FirstOrDefault(p => p.Title == title)) != null, 1000, 10), title);
        dialog.AcceptButton.Click();
        // Unity's == reports a destroyed object as null, so this waits for the dialog's object to
        // be destroyed.
        Assert.True(HeadlessPlayer.RunUntil(() => dialog == null, 100, 10), "the dialog closes");
    }

    static NamedAction ContextAction(string name)
    {
        var actions = Injector.Resolve<ISelectionContextActions>();
        var action = default(NamedAction);
        // NamedAction is compared through its Name: the default value has a null Name, so polling
        // goes on until an action of that name appears, and a failure lists the names present.
        Assert.True(HeadlessPlayer.RunUntil(() => (action = actions.FirstOrDefault(a => a.Name == name)).Name != null, 1000, 10), string.Join(",", actions.Select(a => a.Name)));
        return action;
    }

    /// <summary>Opens a project in which another user's program placed the tower model and saved a selection set of two of its parts.</summary>
    static (int tenantId, string projectGuid, IProjectObject tower, SelectionSet set) OpenWithTowerAndSet(string tenant, string project)
    {
        var tenantId = ProgramRun.CreateTenant(Email, tenant);
        var projectGuid = ProgramRun.CreateProject(Email, tenantId, project);
        var modelGuid = ProgramRun.PlaceModel(Email, tenantId, projectGuid, "Tower.trb");
        // The set's event is posted before the project opens, so it arrives with the project's
        // load; it maps the model's guid to parts 0 and 1.
        LicensedSignIn.Post(ProgramRun.Backend, LicensedSignIn.Token(Email), $"api/tenants/{tenantId}/events", new[] { ((IEventData)new SelectionSetCreateData(
            new Dictionary<string, List<int>> { [modelGuid] = new() { 0, 1 } }, "Piles", 2)).BuildEvent(projectGuid, Guid.NewGuid().ToString()) });
        ProgramRun.OpenProject(Email, tenantId, project);
        IProjectObject tower = null;
        var objects = Injector.Resolve<IProjectObjectManager>();
        var sets = Injector.Resolve<ISelectionSetDataController>().SelectionSets;
        // The tower must have its ModelLinker and the set must be loaded before either is used, so
        // sets[0] is the posted set.
        Assert.True(HeadlessPlayer.RunUntil(() => objects.TryGetProjectObject(modelGuid, out tower) && tower.ModelLinker != null && sets.Count == 1, 1000, 10));
        return (tenantId, projectGuid, tower, sets[0]);
    }

    [Fact]
    public void ASelectedSelectionSetShowsItsPartsAndIsDeletedFromItsContextMenu()
    {
        var (tenantId, projectGuid, tower, set) = OpenWithTowerAndSet("j14b Sets", "j14b Dock");
        var selection = Injector.Resolve<ISelection>();
        selection.ApplySelection(SelectionType.Set, set);
        ContextAction("Select All Set Contents").Action();
        Assert.True(selection.Contains(tower));
        Assert.True(Injector.Resolve<ISubSelection>().TryGet(tower, out var parts));
        Assert.Equal(new[] { 0, 1 }, parts.SelectedIds.OrderBy(i => i));

        // Select All Set Contents replaced the selection with the tower, so the set is selected
        // again before Delete Set.
        selection.ApplySelection(SelectionType.Set, set);
        ContextAction("Delete Set").Action();
        Accept("Delete Piles?");
        Assert.True(HeadlessPlayer.RunUntil(() => Injector.Resolve<ISelectionSetDataController>().SelectionSets.Count == 0, 1000, 10));
        Assert.Contains($"{projectGuid}/selectionSet/{set.Guid}/remove", SentRemoves(tenantId, projectGuid));
    }

    [Fact]
    public void TheDeleteKeyDeletesTheSelectedSetMarkerAndModelEachThroughItsDialog()
    {
        var (tenantId, projectGuid, tower, set) = OpenWithTowerAndSet("j14b Delete", "j14b Slip");
        Injector.Resolve<ILocationMarkerCoordinator>().SetAndTrack(new List<LocationMarker> { new("Gate", new VbTransform(new VbPosition(1, 2, 3), VbRotation.Default)) }, _ => { });
        var marker = Injector.Resolve<ILocationMarkers>().AllMarkers.Single();

        var selection = Injector.Resolve<ISelection>();
        selection.ApplySelection(SelectionType.Set, set);
        PressDelete();
        Accept("Delete Piles?");
        Assert.True(HeadlessPlayer.RunUntil(() => Injector.Resolve<ISelectionSetDataController>().SelectionSets.Count == 0, 1000, 10));

        // The marker must be selected on its own, since Delete acts on whatever the selection
        // holds.
        selection.ApplySelection(SelectionType.Set, marker);
        PressDelete();
        Accept("Delete Gate?");
        Assert.Empty(Injector.Resolve<ILocationMarkers>().AllMarkers);

        selection.ApplySelection(SelectionType.Set, tower);
        PressDelete();
        Accept("Remove Tower.trb?");
        Assert.True(HeadlessPlayer.RunUntil(() => SentRemoves(tenantId, projectGuid).Contains($"{projectGuid}/object/{tower.Data.GUID}/remove"), 1000, 10));
        // The test expects exactly the set's removal and then the tower's; deleting the marker
        // adds no key ending in /remove.
        Assert.Equal(new[] { $"{projectGuid}/selectionSet/{set.Guid}/remove", $"{projectGuid}/object/{tower.Data.GUID}/remove" }, SentRemoves(tenantId, projectGuid).Distinct());
    }
}
