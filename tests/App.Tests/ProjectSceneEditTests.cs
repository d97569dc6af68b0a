/*
 * Drives the project scene as the start builds it and checks both what the scene shows and what
 * reaches the backend. Each test makes its own tenant and project, opens the project through
 * ProgramRun, then acts through injected controllers, simulated keys or clicks, and polls with
 * HeadlessPlayer.RunUntil until the scene catches up. The Sent helpers read back the project's
 * event log, so a test can compare the edits the program posted with the steps it took. Dispose
 * closes the program after each test.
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
/// In the project scene as the start builds it: undo and redo of scene edits through the
/// hotkeys and the buttons, the hierarchy panel, location markers.
/// </summary>
public class ProjectSceneEditTests : IDisposable
{
    /// <summary>
    /// Shared by all three tests; each test tells its work apart by its own tenant and project
    /// names, not by user.
    /// </summary>
    const string Email = "i14a.edit@example.com";

    /// <summary>
    /// xUnit builds a new instance for each test and disposes it afterwards, so the program closes
    /// whether the test passed or failed.
    /// </summary>
    public void Dispose() => ProgramRun.Close();

    /// <summary>Ctrl+key as the user presses it: the start's key input view reads the keys each frame.</summary>
    static void PressWithControl(KeyCode key)
    {
        // Control goes down before the key and up after it, so on the frame between them both read
        // as held.
        Input.PressKey(KeyCode.LeftControl);
        Input.PressKey(key);
        HeadlessPlayer.Frame();
        Input.ReleaseKey(key);
        Input.ReleaseKey(KeyCode.LeftControl);
        // The closing frame lets the key view see both keys up before any later press.
        HeadlessPlayer.Frame();
    }

    /// <summary>
    /// Every event the backend holds for the project under this tenant, read with the shared email.
    /// </summary>
    static JArray Sent(int tenantId, string projectGuid) => ProgramRun.Events(Email, tenantId, projectGuid);

    /// <summary>
    /// Keeps only events whose DataJson mentions "label", so a set's names appear in the order they
    /// were sent; events with null data are dropped before the check.
    /// </summary>
    static string[] SentLabels(int tenantId, string projectGuid) =>
        Sent(tenantId, projectGuid).Select(e => (string)e["DataJson"]).Where(d => d != null && d.Contains("label")).Select(d => (string)JObject.Parse(d)["label"]).ToArray();

    /// <summary>
    /// The event keys, which the hierarchy test filters for removals.
    /// </summary>
    static string[] SentKeys(int tenantId, string projectGuid) => Sent(tenantId, projectGuid).Select(e => (string)e["Key"]).ToArray();

    [Fact]
    public void CtrlZCtrlYAndTheUndoRedoButtonsStepASceneEditBackAndForthAndSendEachStep()
    {
        var tenantId = ProgramRun.CreateTenant(Email, "i14a Undo");
        var projectGuid = ProgramRun.CreateProject(Email, tenantId, "i14a Wharf");
        var setGuid = Guid.NewGuid().ToString();
        // The set is posted to the backend before the project opens, so the scene loads it from
        // the events rather than the program creating it.
        LicensedSignIn.Post(ProgramRun.Backend, LicensedSignIn.Token(Email), $"api/tenants/{tenantId}/events",
            new[] { ((IEventData)new SelectionSetCreateData(new Dictionary<string, List<int>>(), "Piles", 0)).BuildEvent(projectGuid, setGuid) });
        ProgramRun.OpenProject(Email, tenantId, "i14a Wharf");
        var sets = Injector.Resolve<ISelectionSetDataController>().SelectionSets;
        // Waits for the loaded set; sets[0] is then that only set.
        Assert.True(HeadlessPlayer.RunUntil(() => sets.Count == 1, 1000, 10));
        var set = sets[0];
        var buttons = Object.FindObjectOfType<UndoRedoButtons>();

        Injector.Resolve<ISelectionSetController>().RenameSet(set, "Piles east");
        Assert.True(HeadlessPlayer.RunUntil(() => set.Name == "Piles east", 1000, 10));
        // One undo after one rename returns the name the set was created with.
        PressWithControl(KeyCode.Z);
        Assert.True(HeadlessPlayer.RunUntil(() => set.Name == "Piles", 1000, 10));
        // The buttons by point (Undo lay under Redo).
        ProgramRun.ClickAt(buttons.RedoButton);
        Assert.True(HeadlessPlayer.RunUntil(() => set.Name == "Piles east", 1000, 10));
        ProgramRun.ClickAt(buttons.UndoButton);
        Assert.True(HeadlessPlayer.RunUntil(() => set.Name == "Piles", 1000, 10));
        PressWithControl(KeyCode.Y);
        Assert.True(HeadlessPlayer.RunUntil(() => set.Name == "Piles east", 1000, 10));

        // Trace: created as Piles, renamed, Ctrl+Z, Redo, Undo, Ctrl+Y; the creation and the five
        // steps each send a label, giving six alternating entries.
        Assert.Equal(new[] { "Piles", "Piles east", "Piles", "Piles east", "Piles", "Piles east" }, SentLabels(tenantId, projectGuid));
    }

    [Fact]
    public void AnOpenedViewsMarkerShowsInTheSceneIsRenamedAndSelectedAndIsDeletedThroughItsDialogAndBackWithCtrlZ()
    {
        var tenantId = ProgramRun.CreateTenant(Email, "i14a Markers");
        ProgramRun.CreateProject(Email, tenantId, "i14a Quay");
        ProgramRun.OpenProject(Email, tenantId, "i14a Quay");
        // Waits for the map before any marker is handed to the scene.
        ProgramRun.WaitForMap();
        // The XR view's editor hands the scene the view's markers and keeps the copy it saves.
        List<LocationMarker> saved = null;
        var coordinator = Injector.Resolve<ILocationMarkerCoordinator>();
        // saved holds the last list the callback was given; the checks below expect the new name
        // after a rename and null after the delete.
        coordinator.SetAndTrack(new List<LocationMarker> { new("Gate", new VbTransform(new VbPosition(1, 2, 3), VbRotation.Default)) }, markers => saved = markers);
        var marker = Injector.Resolve<ILocationMarkers>().AllMarkers.Single();
        var view = Object.FindObjectsOfType<LocationMarkerView>().Single(v => v.Marker == marker);
        // The position before the delete, compared after Ctrl+Z to show the restored marker comes
        // back in the same place.
        var place = view.transform.position;
        Assert.Equal("Gate", view.LabelText.text);

        coordinator.RenameMarkers(new List<LocationMarker> { (LocationMarker)marker }, "North gate");
        Assert.Equal("North gate", view.LabelText.text);
        Assert.True(HeadlessPlayer.RunUntil(() => saved?.Single().Name == "North gate", 1000, 10));
        var selection = Injector.Resolve<ILocationMarkerSelection>();
        selection.ApplySelection(SelectionType.Set, marker);
        Assert.True(Injector.Resolve<ISelection>().Contains(marker));

        // Deleting goes through a dialog; the checks after its accept expect the marker gone, its
        // view unlinked and its selection cleared.
        Injector.Resolve<ILocationMarkerDeleteController>().RequestDelete(marker);
        UserInputView dialog = null;
        Assert.True(HeadlessPlayer.RunUntil(() => (dialog = Object.FindObjectsOfType<UserInputView>().FirstOrDefault(p => p.Title?.StartsWith("Delete") == true)) != null, 1000, 10));
        dialog.AcceptButton.Click();
        Assert.Empty(Injector.Resolve<ILocationMarkers>().AllMarkers);
        Assert.Null(view.Marker);
        Assert.False(selection.Contains(marker));
        Assert.True(HeadlessPlayer.RunUntil(() => saved == null, 1000, 10));

        PressWithControl(KeyCode.Z);
        // Undo brings back the same marker object, not a copy, and a view for it keeps the renamed
        // label.
        Assert.Same(marker, Injector.Resolve<ILocationMarkers>().AllMarkers.Single());
        view = Object.FindObjectsOfType<LocationMarkerView>().Single(v => v.Marker == marker);
        Assert.Equal(("North gate", place), (view.LabelText.text, view.transform.position));
        Assert.True(HeadlessPlayer.RunUntil(() => saved?.Single().Name == "North gate", 1000, 10));
    }

    /// <summary>
    /// Active hierarchy rows bound to a node, ordered by their row index, as their shown names.
    /// </summary>
    static string[] Rows() => Object.FindObjectsOfType<HierarchyViewItemPC>().Where(r => r.gameObject.activeInHierarchy && r.Node != null)
        .OrderBy(r => r.CurrentRow).Select(r => r.Name.text).ToArray();

    /// <summary>
    /// Flattens a root's children one level deep into text such as "1.5[Wall 1,No Name]"; a child
    /// without children shows as name[].
    /// </summary>
    static string Tree(HierarchyParentNode root) =>
        string.Join(",", root.Children.Select(c => c.name + "[" + string.Join(",", ((c as HierarchyParentNode)?.Children ?? new()).Select(n => n.name)) + "]"));

    [Fact]
    public void TheHierarchyPanelListsTheModelsFiltersThemGroupsAModelByAPropertyAndDeletesAFailedOneThroughItsDialog()
    {
        var tenantId = ProgramRun.CreateTenant(Email, "i14a Hierarchy");
        var projectGuid = ProgramRun.CreateProject(Email, tenantId, "i14a Pier");
        // Another user's program placed two models; only the tower's file reached storage.
        var guids = new[] { ProgramRun.PlaceModel(Email, tenantId, projectGuid, "Tower.trb"), ProgramRun.PlaceModel(Email, tenantId, projectGuid, "Crane.trb", storeFile: false) };
        ProgramRun.OpenProject(Email, tenantId, "i14a Pier");
        var panel = Object.FindObjectOfType<HierarchyViewPC>();
        // The crane's row is listed even though its file never reached storage.
        Assert.True(HeadlessPlayer.RunUntil(() => Rows().SequenceEqual(new[] { "Tower.trb (3)", "Crane.trb" }), 1000, 10), string.Join(",", Rows()));

        // The search ignores case: lower-case "crane" still keeps Crane.trb.
        panel.SearchInput.text = "crane";
        Assert.True(HeadlessPlayer.RunUntil(() => Rows().SequenceEqual(new[] { "Crane.trb" }), 1000, 10), string.Join(",", Rows()));
        panel.SearchInput.text = "";
        Assert.True(HeadlessPlayer.RunUntil(() => Rows().Length == 2, 1000, 10));

        // The tower's grouping popup: grouped by the slab's and wall's area, the rest under the null group.
        var rows = Object.FindObjectsOfType<HierarchyViewItemPC>().Where(r => r.gameObject.activeInHierarchy).ToArray();
        var tower = rows.Single(r => r.Name.text == "Tower.trb (3)");
        var root = (HierarchyParentNode)tower.Node;
        // The tree as first built, kept so that deleting the grouping can be checked to restore it
        // exactly.
        var byModel = Tree(root);
        // Flipping rather than setting the toggle opens the popup whatever state it starts in.
        tower.CustomHierarchyToggle.isOn = !tower.CustomHierarchyToggle.isOn;
        CustomHierarchyView popup = null;
        Assert.True(HeadlessPlayer.RunUntil(() => (popup = Object.FindObjectOfType<CustomHierarchyView>()) != null, 1000, 10));
        Assert.Equal("Tower.trb", popup.Label.text);
        // Picking the property by its index among the dropdown's values groups the tower's
        // children by its value; children without it go under a Null group.
        popup.Dropdown.DropdownChanged(popup.Dropdown.AllValues.ToList().IndexOf("Pset_Common.Area"));
        Assert.True(HeadlessPlayer.RunUntil(() => Tree(root) == "1.5[Wall 1,No Name],Null Pset_Common.Area[No Name,No Name]", 1000, 10), Tree(root));
        Assert.Equal("Pset_Common.Area", popup.GroupByButtons.Single().Header.text);
        popup.GroupByButtons.Single().DeleteButton.onClick.Invoke();
        Assert.True(HeadlessPlayer.RunUntil(() => Tree(root) == byModel, 1000, 10), Tree(root));

        // The tower's opacity toggle opens the opacity popup, whose slider fades the model.
        tower.OpacityToggle.isOn = !tower.OpacityToggle.isOn;
        OpacitySliderView opacity = null;
        Assert.True(HeadlessPlayer.RunUntil(() => (opacity = Object.FindObjectOfType<OpacitySliderView>()) != null, 1000, 10));
        Assert.Equal("Tower.trb", opacity.Label.text);
        opacity.Slider.value = 0.4f;
        // The slider's value is read back from the visibility controller on the same frame,
        // without waiting.
        Assert.Equal(0.4f, Injector.Resolve<IModelVisibilityController>().GetProjectObjectModelTransparency(root.ProjectObject));

        var crane = rows.Single(r => r.Name.text == "Crane.trb");
        // The failed image and delete button show once the crane's load has failed, hence the
        // wait.
        Assert.True(HeadlessPlayer.RunUntil(() => crane.FailedImage.activeSelf && crane.DeleteButton.gameObject.activeSelf, 1000, 10));
        crane.DeleteButton.onClick.Invoke();
        UserInputView dialog = null;
        // The first popup with an accept button is taken as the delete dialog.
        Assert.True(HeadlessPlayer.RunUntil(() => (dialog = Object.FindObjectsOfType<UserInputView>().FirstOrDefault(p => p.AcceptButton != null)) != null, 1000, 10));
        dialog.AcceptButton.Click();
        Assert.True(HeadlessPlayer.RunUntil(() => Rows().SequenceEqual(new[] { "Tower.trb (3)" }), 1000, 10), string.Join(",", Rows()));
        // Exactly one remove event was sent, keyed by the crane's guid, the second model placed.
        Assert.Equal(new[] { $"{projectGuid}/object/{guids[1]}/remove" }, SentKeys(tenantId, projectGuid).Where(k => k.EndsWith("/remove")));
    }
}
