using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using WinDocky;

/// <summary>
/// The scene a LayoutManager joins, built in code: a canvas holding the layout manager, its object
/// factory, a DirectTabContentManager over a database of content prefabs, the serializer, and the
/// root window. Prefabs are code-built assets.
/// </summary>
sealed class WinDockyScene : IDisposable
{
    public readonly GameObject Root;
    public readonly Window RootWindow;
    public readonly LayoutManager Layout;
    public readonly DirectTabContentManager Contents;
    public readonly LayoutSerializer Serializer;
    readonly bool _placeholders = PlaceholderFill.Enabled;

    public WinDockyScene(string[] contentIds, string rootWindowOnlyId = null, Action<GameObject> addBeforeWake = null)
    {
        // Every reference the scene needs is set below; the optional ones stay null.
        PlaceholderFill.Enabled = false;
        Root = new GameObject("Canvas", typeof(RectTransform));
        Root.SetActive(false);
        // Setting the mode sizes the canvas to the screen.
        Root.AddComponent<Canvas>().renderMode = RenderMode.ScreenSpaceOverlay;
        RootWindow = Child(Root, "RootWindow").gameObject.AddComponent<Window>();
        Set(RootWindow, "ChildContentRoot", Child(RootWindow.gameObject, "Content"));

        var factory = Root.AddComponent<ObjectFactory>();
        Set(factory, "WindowPrefab", WindowPrefab());
        Set(factory, "PanelGroupPrefab", PanelGroupPrefab());
        Set(factory, "PanelPrefab", PanelPrefab());
        Set(factory, "TabPrefab", PrefabAsset.Create("Tab", typeof(RectTransform)).AddComponent<Tab>());

        var database = ScriptableObject.CreateInstance<TabContentDatabase>();
        Set(database, "Prefabs", contentIds.Select(id => ContentPrefab(id, id == rootWindowOnlyId)).ToList());
        Contents = Root.AddComponent<DirectTabContentManager>();
        Set(Contents, "Prefabs", database);

        Layout = Root.AddComponent<LayoutManager>();
        Set(Layout, "ObjectFactory", factory);
        Set(Layout, "RootWindow", RootWindow);
        Serializer = Root.AddComponent<LayoutSerializer>();
        Set(Serializer, "LayoutManager", Layout);
        Set(Serializer, "ObjectFactory", factory);
        Set(Serializer, "ContentManager", Contents);

        addBeforeWake?.Invoke(Root);
        Root.SetActive(true);
        if (Layout.CurrentLayout == null)
        {
            Layout.Clear(new WindowGroupLayout("Test"));
        }
    }

    public TabContent Open(string id)
    {
        Assert(Contents.GetOrCreateContentInstanceAndFocus(id, out var content));
        return content;
    }

    /// <summary>
    /// Runs a frame, whose canvas update lays the panels out.
    /// </summary>
    public void RunLayout() => HeadlessPlayer.Frame();

    public void Dispose()
    {
        UnityEngine.Object.DestroyImmediate(Root);
        HeadlessPlayer.FlushDestroy();
        PlaceholderFill.Enabled = _placeholders;
    }

    static void Assert(bool condition) => Xunit.Assert.True(condition);

    public static RectTransform Child(GameObject parent, string name)
    {
        var go = PrefabAsset.Create(name, typeof(RectTransform));
        var transform = (RectTransform)go.transform;
        transform.SetParent(parent.transform, false);
        transform.SetStretched();
        return transform;
    }

    /// <summary>
    /// Sets a serialized property whose setter is private, as a scene or prefab would.
    /// </summary>
    public static void Set(object target, string property, object value)
    {
        var type = target.GetType();
        while (type.GetProperty(property, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly) == null)
        {
            type = type.BaseType;
        }

        type.GetProperty(property).SetValue(target, value);
    }

    static Window WindowPrefab()
    {
        var window = PrefabAsset.Create("Window", typeof(RectTransform)).AddComponent<Window>();
        Set(window, "ChildContentRoot", Child(window.gameObject, "Content"));
        return window;
    }

    static Panel PanelPrefab()
    {
        var go = PrefabAsset.Create("Panel", typeof(RectTransform), typeof(LayoutElement));
        var panel = go.AddComponent<Panel>();
        var tabs = Child(go, "Tabs");
        tabs.gameObject.AddComponent<DraggableRect>();
        Set(panel, "ChildContentRoot", tabs);
        Set(panel, "ContentRoot", Child(go, "Content"));
        return panel;
    }

    static PanelGroup PanelGroupPrefab()
    {
        var go = PrefabAsset.Create("PanelGroup", typeof(RectTransform), typeof(LayoutElement));
        var layout = go.AddComponent<HorizontalLayoutGroup>();
        layout.childControlWidth = layout.childControlHeight = true;
        layout.childForceExpandWidth = layout.childForceExpandHeight = false;
        return go.AddComponent<PanelGroup>();
    }

    static TabContent ContentPrefab(string id, bool rootWindowOnly)
    {
        var go = PrefabAsset.Create(id, typeof(RectTransform));
        var content = go.AddComponent<TabContent>();
        Set(content, "Transform", go.transform);
        Set(content, "ID", id);
        Set(content, "Title", id.ToUpperInvariant());
        Set(content, "RootWindowOnly", rootWindowOnly);
        return content;
    }
}
