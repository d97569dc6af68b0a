using System;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using WinDocky;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// The project scene's docking layout (Scenes.Docking): its placing, dropping and saving rules on plain contents, and
/// in the project scene a tab dragged, maximised, closed and reopened, and layouts saved, picked and restored.
/// </summary>
public class WinDockyLayoutTests : IDisposable
{
    const string Email = "h28.docking@example.com";
    const string InspectorId = "457a44dd-1a92-41f9-abc6-1c044a991eeb";

    // The close of a program run destroys the rules tests' canvas too.
    public void Dispose()
    {
        ProgramRun.Close();
        PlaceholderFill.Enabled = true;
    }

    /// <summary>The docking layout on a canvas of its own over plain contents of these ids (one of them only for the root
    /// window), its auto-save off and its layout cleared; every reference the tests' objects need is set, the others stay
    /// null (till Dispose).</summary>
    internal static LayoutManager Docking(string[] ids, string rootWindowOnly = null, Action<GameObject> before = null)
    {
        PlaceholderFill.Enabled = false;
        var canvas = new GameObject("Canvas", typeof(RectTransform));
        canvas.SetActive(false);
        canvas.AddComponent<Canvas>().renderMode = RenderMode.ScreenSpaceOverlay;
        var layout = Player.Scenes.Docking(canvas, ids.Select(id =>
        {
            var content = PrefabAsset.Create(id, typeof(RectTransform)).AddComponent<TabContent>();
            Serialized.Set(content, "Transform", content.transform);
            Serialized.Set(content, "ID", id);
            Serialized.Set(content, "RootWindowOnly", id == rootWindowOnly);
            return content;
        }));
        var autoSave = layout.GetComponent<LayoutAutoSave>();
        autoSave.AllowLoad = autoSave.AllowSave = false;
        before?.Invoke(canvas);
        canvas.SetActive(true);
        layout.Clear(new WindowGroupLayout("Test"));
        return layout;
    }

    internal static TabContent Open(string id)
    {
        Assert.True(TabContentManager.Instance.GetOrCreateContentInstanceAndFocus(id, out var content));
        return content;
    }

    [Fact]
    public void OpensATabByIdAtItsStoredLocationOrInANewWindowAndFocusesAnOpenOne()
    {
        var scene = Docking(new[] { "a", "b", "c", "d" });
        var layout = new WindowGroupLayout("Test");
        // "d" has a location with no area, so it opens in a floating window.
        layout.TabLocations.Add(new TabLocation { ID = "d" });
        scene.Clear(layout);

        var a = Open("a");
        var b = Open("b");
        HeadlessPlayer.Frame();
        var c = Open("c");
        var d = Open("d");

        // The first tab fills the root window; the default location (left 30%) splits a panel
        // off its left, and the next tab for that place joins that panel.
        Assert.Same(scene.RootWindow, a.Tab.Panel.Window);
        var group = Assert.IsType<PanelGroup>(scene.RootWindow.Child);
        Assert.False(group.IsVertical);
        Assert.Equal(new IDockable[] { b.Tab.Panel, a.Tab.Panel }, group.Children.OfType<IPanelOrGroup>());
        Assert.Same(b.Tab.Panel, c.Tab.Panel);
        Assert.False(d.Tab.Panel.Window.IsRoot);
        Assert.Same(scene.RootWindow.Transform, d.Tab.Panel.Window.Transform.parent);

        // Opening an open ID focuses it instead of making another.
        Assert.False(b.gameObject.activeSelf);
        Assert.Same(b, Open("b"));
        Assert.True(b.gameObject.activeSelf);
        Assert.False(c.gameObject.activeSelf);
    }

    [Fact]
    public void DropsATabOntoTheRootIntoAPanelOrOntoAPanelEdgeAndRefusesRootOnlyContentElsewhere()
    {
        var scene = Docking(new[] { "a", "b", "c", "root" }, rootWindowOnly: "root");
        var everywhere = new WindowGroupLayout("Test") { DefaultTabLocation = new() { NormalizedWindowArea = new(0, 0, 1, 1), NormalizedPanelArea = new(0, 0, 1, 1) } };
        scene.Clear(everywhere);
        var a = Open("a");
        var b = Open("b");
        var c = Open("c");
        var root = Open("root");
        var rootPanel = a.Tab.Panel;

        scene.DropTabOntoRoot(b.Tab);
        var floating = b.Tab.Panel;
        Assert.False(floating.Window.IsRoot);

        scene.DropTab(c.Tab, floating, 0);
        Assert.Equal(new[] { c.Tab, b.Tab }, floating.Tabs);

        scene.DropTab(root.Tab, PanelDropTarget.Left, floating);
        Assert.Same(rootPanel, root.Tab.Panel);

        scene.DropTab(b.Tab, PanelDropTarget.Bottom, rootPanel);
        var group = Assert.IsType<PanelGroup>(scene.RootWindow.Child);
        Assert.True(group.IsVertical);
        Assert.Equal(new IDockable[] { rootPanel, b.Tab.Panel }, group.Children.OfType<IPanelOrGroup>());
        Assert.Single(group.Children.OfType<PanelResizeHandle>());

        // Moving the floating window's last tab away empties and removes it.
        scene.DropTab(c.Tab, PanelDropTarget.Right, b.Tab.Panel);
        HeadlessPlayer.FlushDestroy();
        Assert.Single(scene.RootWindow.GetComponentsInChildren<Window>());
        var inner = Assert.IsType<PanelGroup>(group.Children.OfType<IPanelOrGroup>().Last());
        Assert.False(inner.IsVertical);
        Assert.Equal(new IDockable[] { b.Tab.Panel, c.Tab.Panel }, inner.Children.OfType<IPanelOrGroup>());
    }

    [Fact]
    public void SavesTheLayoutToJsonAndLoadsItBackAndLoadsTheDefaultPreset()
    {
        const string defaultContent = "32a22be7-0e43-4644-9f26-a4777cc3c986";
        var scene = Docking(new[] { "a", "b", "c", defaultContent });
        var serializer = scene.GetComponent<LayoutSerializer>();
        var a = Open("a");
        var b = Open("b");
        HeadlessPlayer.Frame();
        scene.DropTab(Open("c").Tab, PanelDropTarget.Top, b.Tab.Panel);
        scene.DropTabOntoRoot(a.Tab);
        HeadlessPlayer.Frame();
        string json = serializer.ToJson("Saved");

        serializer.LoadFromJson(LayoutPresets.Layouts[LayoutPresets.DefaultIndex]);
        HeadlessPlayer.FlushDestroy();
        var only = Assert.IsType<Panel>(scene.RootWindow.Child);
        Assert.Equal(defaultContent, Assert.Single(only.Tabs).Content.ID);
        Assert.Single(scene.RootWindow.GetComponentsInChildren<Window>());

        serializer.LoadFromJson(json);
        HeadlessPlayer.FlushDestroy();
        var windows = scene.RootWindow.GetComponentsInChildren<Window>();
        Assert.Equal(2, windows.Length);
        var saved = WindowGroupLayout.FromJson(json).Windows[1].NormalizedArea;
        var loaded = WindowGroupLayout.FromJson(serializer.ToJson("Saved")).Windows[1].NormalizedArea;
        Assert.Equal(saved.x, loaded.x, 3);
        Assert.Equal(saved.width, loaded.width, 3);
        Assert.Equal("a", Assert.IsType<Panel>(windows[1].Child).Tabs.Single().Content.ID);
        var group = Assert.IsType<PanelGroup>(scene.RootWindow.Child);
        Assert.True(group.IsVertical);
        Assert.Equal(new[] { "c", "b" }, group.Children.OfType<Panel>().Select(p => p.Tabs.Single().Content.ID));
    }

    [Fact]
    public void ATabDraggedOntoAnotherPanelsEdgeSplitsItIsMaximisedAndClosedAndReopensWhereItWasClosed()
    {
        var tenantId = ProgramRun.CreateTenant(Email, "h28 Docking");
        ProgramRun.CreateProject(Email, tenantId, "h28 Quay");
        ProgramRun.OpenProject(Email, tenantId, "h28 Quay");
        var layout = Object.FindObjectOfType<LayoutManager>();
        var sceneView = Assert.IsType<Panel>(layout.RootWindow.Child);
        // The selection inspector opens at its place in the default layout, a panel of its own beside the scene view.
        SelectionInspectorController.Open();
        Assert.True(TabContentManager.Instance.TryGetExistingContentInstance(InspectorId, out var inspector));
        HeadlessPlayer.Frame();
        Assert.NotSame(sceneView, inspector.Tab.Panel);

        // Its tab dragged onto the scene view's bottom edge (released over what lies there) splits that panel, the inspector below.
        var events = EventSystem.Ensure();
        var area = sceneView.Transform.GetWorldRect();
        var from = events.Press(inspector.Tab.gameObject).position;
        var at = events.DragBy(new Vector2(area.center.x, area.yMin + area.height / 10) - from).position;
        events.Release(events.ObjectAt(at));
        HeadlessPlayer.Frame();
        var split = Assert.IsType<PanelGroup>(layout.RootWindow.Child);
        Assert.True(split.IsVertical);
        Assert.Equal(new[] { sceneView, inspector.Tab.Panel }, split.Children.OfType<Panel>());

        // Its Maximise button shows it alone in place of the layout; again, it puts it back.
        var panel = inspector.Tab.Panel;
        events.Click(inspector.Tab.transform.Find("Maximise").gameObject);
        Assert.False(layout.RootWindow.gameObject.activeSelf);
        Assert.Same(TabMaximiser.Instance.Panel.ContentRoot, inspector.transform.parent);
        events.Click(inspector.Tab.transform.Find("Maximise").gameObject);
        Assert.True(layout.RootWindow.gameObject.activeSelf);
        Assert.Same(panel.ContentRoot, inspector.transform.parent);

        // Closed with its Close button, it goes with its panel; opened again, it comes back below the scene view.
        events.Click(inspector.Tab.transform.Find("Close").gameObject);
        Assert.True(HeadlessPlayer.RunUntil(() => inspector == null && layout.RootWindow.Child is Panel, 100, 10));
        Assert.False(SelectionInspectorController.IsOpen());
        SelectionInspectorController.Open();
        Assert.True(TabContentManager.Instance.TryGetExistingContentInstance(InspectorId, out inspector));
        split = Assert.IsType<PanelGroup>(layout.RootWindow.Child);
        Assert.True(split.IsVertical);
        Assert.Equal(new[] { sceneView, inspector.Tab.Panel }, split.Children.OfType<Panel>());
    }

    /// <summary>A panel's tab bar lies along its top whatever size the layout gives it, its tabs side by side; a
    /// drag at the screen's middle reaches the scene; a panel opened later by a row's double click takes its clicks
    /// (at its empty part too).</summary>
    [Fact]
    public void ATabDraggedAtItsPointFloatsAndJoinsAPanelDroppedOnItsTabBarAndClosesByItsButtonsPoint()
    {
        var tenantId = ProgramRun.CreateTenant(Email, "h47 Tabs");
        ProgramRun.CreateProject(Email, tenantId, "h47 Wharf");
        ProgramRun.OpenProject(Email, tenantId, "h47 Wharf");
        var layout = Object.FindObjectOfType<LayoutManager>();
        var sceneView = Assert.IsType<Panel>(layout.RootWindow.Child);
        Assert.Equal(Screen.height, sceneView.ChildContentRoot.GetWorldRect().yMax);
        ProgramRun.WaitForMap();
        var camera = Camera.main.transform.position;
        ProgramRun.Command($"drag 960 590 40 0 2");
        Assert.NotEqual(camera, Camera.main.transform.position);
        Assert.Same(sceneView, layout.RootWindow.Child);
        SequenceEditorTab.Open();
        var tab = Object.FindObjectOfType<SequencesView>().TabContent.Tab;
        HeadlessPlayer.Frame();
        void Drag(Vector2 from, Vector2 to) => ProgramRun.Command($"drag {from.x} {from.y} {to.x - from.x} {to.y - from.y} 2");

        // Dragged by a user at its point into the middle of the scene view, it floats in a window of its own.
        Drag(tab.Transform.GetWorldRect().center, sceneView.Transform.GetWorldRect().center);
        Assert.False(tab.Panel.Window.IsRoot);
        // Dragged back onto the scene view's tab bar, it joins the scene view's panel.
        var bar = sceneView.ChildContentRoot.GetWorldRect();
        Drag(tab.Transform.GetWorldRect().center, new Vector2(bar.xMax - 50, bar.center.y));
        Assert.Same(sceneView, tab.Panel);
        Assert.True(tab.Panel.Window.IsRoot);
        HeadlessPlayer.Frame();
        Assert.Equal(sceneView.Tabs[0].Transform.GetWorldRect().xMax, tab.Transform.GetWorldRect().xMin);

        // A click at its Close button's point closes it.
        var close = ((RectTransform)tab.transform.Find("Close")).GetWorldRect().center;
        ProgramRun.Command($"click {close.x} {close.y}");
        Assert.True(HeadlessPlayer.RunUntil(() => tab == null, 100, 10));

        // A view state row's double click opens the selection inspector beside the scene view, where a click at its part, or at
        // its empty part below, reaches it and nothing behind it.
        var views = ViewStateTests.Window<ViewStatesMenuInstaller>();
        views.Actions.NamedActions.Single(a => a.Name == "Create New View State").Action.Invoke();
        ProgramRun.ClickRow(views, "View State 1", 2);
        Assert.True(HeadlessPlayer.RunUntil(() => TabContentManager.Instance.TryGetExistingContentInstance(InspectorId, out _), 100, 10));
        TabContentManager.Instance.TryGetExistingContentInstance(InspectorId, out var inspector);
        var part = inspector.GetComponentsInChildren<UnityEngine.UI.Graphic>().Last().rectTransform.GetWorldRect().center;
        foreach (var point in new[] { part, new Vector2(1700, 800) }) Assert.True(EventSystem.Ensure().ObjectAt(point).transform.IsChildOf(inspector.transform));
    }

    [Fact]
    public void ALayoutIsSavedByNameAndPickedAgainAndTheLastLayoutComesBackAtTheNextStart()
    {
        var tenantId = ProgramRun.CreateTenant(Email, "h28 Layouts");
        ProgramRun.CreateProject(Email, tenantId, "h28 Berth");
        ProgramRun.OpenProject(Email, tenantId, "h28 Berth");
        var layout = Object.FindObjectOfType<LayoutManager>();
        Assert.Equal("Default", layout.CurrentLayout.Name);
        SelectionInspectorController.Open();
        // The picker's Save Layout asks for the name in its dialogue.
        var picker = Object.FindObjectOfType<LayoutSelectorView>();
        void Pick(string entry) => picker.Dropdown.value = picker.Dropdown.options.FindIndex(o => o.text == entry);
        Pick("Save Layout");
        var dialogue = picker.GetComponentInChildren<SaveLayoutDialogue>();
        dialogue.NameField.SimulateTyping("h28 Mine");
        EventSystem.Ensure().Click(dialogue.SaveButton.gameObject);
        Assert.True(HeadlessPlayer.RunUntil(() => picker.Dropdown.options.Any(o => o.text == "h28 Mine"), 100, 10));

        // Picked, the default layout shows the scene view alone; the saved one brings the inspector back.
        Pick("Default");
        Assert.IsType<Panel>(layout.RootWindow.Child);
        Assert.False(SelectionInspectorController.IsOpen());
        Pick("h28 Mine");
        Assert.True(SelectionInspectorController.IsOpen());

        // Closed, the program saves the layout as Current, which the next start loads.
        ProgramRun.Close(keepLayouts: true);
        ProgramRun.OpenProject(Email, tenantId, "h28 Berth");
        Assert.Equal(LayoutAutoSave.Name, Object.FindObjectOfType<LayoutManager>().CurrentLayout.Name);
        Assert.True(SelectionInspectorController.IsOpen());
    }
}
