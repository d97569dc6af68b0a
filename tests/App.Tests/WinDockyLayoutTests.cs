using System.Linq;
using UnityEngine;
using WinDocky;
using Xunit;

public class WinDockyLayoutTests
{
    [Fact]
    public void OpensATabByIdAtItsStoredLocationOrInANewWindowAndFocusesAnOpenOne()
    {
        using var scene = new WinDockyScene(new[] { "a", "b", "c", "d" });
        var layout = new WindowGroupLayout("Test");
        // "d" has a location with no area, so it opens in a floating window.
        layout.TabLocations.Add(new TabLocation { ID = "d" });
        scene.Layout.Clear(layout);

        var a = scene.Open("a");
        var b = scene.Open("b");
        scene.RunLayout();
        var c = scene.Open("c");
        var d = scene.Open("d");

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
        Assert.Same(b, scene.Open("b"));
        Assert.True(b.gameObject.activeSelf);
        Assert.False(c.gameObject.activeSelf);
    }

    [Fact]
    public void DropsATabOntoTheRootIntoAPanelOrOntoAPanelEdgeAndRefusesRootOnlyContentElsewhere()
    {
        using var scene = new WinDockyScene(new[] { "a", "b", "c", "root" }, rootWindowOnlyId: "root");
        var everywhere = new WindowGroupLayout("Test") { DefaultTabLocation = new() { NormalizedWindowArea = new(0, 0, 1, 1), NormalizedPanelArea = new(0, 0, 1, 1) } };
        scene.Layout.Clear(everywhere);
        var a = scene.Open("a");
        var b = scene.Open("b");
        var c = scene.Open("c");
        var root = scene.Open("root");
        var rootPanel = a.Tab.Panel;

        scene.Layout.DropTabOntoRoot(b.Tab);
        var floating = b.Tab.Panel;
        Assert.False(floating.Window.IsRoot);

        scene.Layout.DropTab(c.Tab, floating, 0);
        Assert.Equal(new[] { c.Tab, b.Tab }, floating.Tabs);

        scene.Layout.DropTab(root.Tab, PanelDropTarget.Left, floating);
        Assert.Same(rootPanel, root.Tab.Panel);

        scene.Layout.DropTab(b.Tab, PanelDropTarget.Bottom, rootPanel);
        var group = Assert.IsType<PanelGroup>(scene.RootWindow.Child);
        Assert.True(group.IsVertical);
        Assert.Equal(new IDockable[] { rootPanel, b.Tab.Panel }, group.Children.OfType<IPanelOrGroup>());
        Assert.Single(group.Children.OfType<PanelResizeHandle>());

        // Moving the floating window's last tab away empties and removes it.
        scene.Layout.DropTab(c.Tab, PanelDropTarget.Right, b.Tab.Panel);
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
        using var scene = new WinDockyScene(new[] { "a", "b", "c", defaultContent });
        var a = scene.Open("a");
        var b = scene.Open("b");
        scene.RunLayout();
        scene.Layout.DropTab(scene.Open("c").Tab, PanelDropTarget.Top, b.Tab.Panel);
        scene.Layout.DropTabOntoRoot(a.Tab);
        scene.RunLayout();
        string json = scene.Serializer.ToJson("Saved");

        scene.Serializer.LoadFromJson(LayoutPresets.Layouts[LayoutPresets.DefaultIndex]);
        HeadlessPlayer.FlushDestroy();
        var only = Assert.IsType<Panel>(scene.RootWindow.Child);
        Assert.Equal(defaultContent, Assert.Single(only.Tabs).Content.ID);
        Assert.Single(scene.RootWindow.GetComponentsInChildren<Window>());

        scene.Serializer.LoadFromJson(json);
        HeadlessPlayer.FlushDestroy();
        var windows = scene.RootWindow.GetComponentsInChildren<Window>();
        Assert.Equal(2, windows.Length);
        var saved = WindowGroupLayout.FromJson(json).Windows[1].NormalizedArea;
        var loaded = WindowGroupLayout.FromJson(scene.Serializer.ToJson("Saved")).Windows[1].NormalizedArea;
        Assert.Equal(saved.x, loaded.x, 3);
        Assert.Equal(saved.width, loaded.width, 3);
        Assert.Equal("a", Assert.IsType<Panel>(windows[1].Child).Tabs.Single().Content.ID);
        var group = Assert.IsType<PanelGroup>(scene.RootWindow.Child);
        Assert.True(group.IsVertical);
        Assert.Equal(new[] { "c", "b" }, group.Children.OfType<Panel>().Select(p => p.Tabs.Single().Content.ID));
    }

    [Fact]
    public void MaximisesATabAndRevertsItAndAnyLayoutChangeRevertsIt()
    {
        TabMaximiser maximiser = null;
        using var scene = new WinDockyScene(new[] { "a", "b" }, addBeforeWake: root =>
        {
            maximiser = root.AddComponent<TabMaximiser>();
            WinDockyScene.Set(maximiser, "RootWindow", root.GetComponentInChildren<Window>(true));
            var panel = WinDockyScene.Child(root, "MaximisedPanel").gameObject.AddComponent<Panel>();
            WinDockyScene.Set(panel, "ChildContentRoot", WinDockyScene.Child(panel.gameObject, "Tabs"));
            WinDockyScene.Set(panel, "ContentRoot", WinDockyScene.Child(panel.gameObject, "Content"));
            WinDockyScene.Set(maximiser, "Panel", panel);
        });
        var a = scene.Open("a");
        var b = scene.Open("b");
        var panel = a.Tab.Panel;
        bool? maximised = null;
        a.OnMaximised = value => maximised = value;

        maximiser.Maximise(a.Tab);
        Assert.True(maximised);
        Assert.False(scene.RootWindow.gameObject.activeSelf);
        Assert.Same(maximiser.Panel.ContentRoot, a.Transform.parent);

        maximiser.Revert();
        Assert.False(maximised);
        Assert.True(scene.RootWindow.gameObject.activeSelf);
        Assert.Same(panel.ContentRoot, a.Transform.parent);
        Assert.Same(panel.ChildContentRoot, a.Tab.Transform.parent);

        maximiser.Maximise(a.Tab);
        scene.Layout.DropTab(b.Tab, PanelDropTarget.Right, panel);
        Assert.False(maximised);
        Assert.Same(panel.ContentRoot, a.Transform.parent);
        Assert.False(maximiser.Panel.gameObject.activeSelf);
    }
}
