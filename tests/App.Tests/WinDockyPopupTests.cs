/*
 * Tests popup windows, and the toggle and button components that open tab content and popups, in a
 * scene built by WinDockyLayoutTests.Docking with a PopupManager added through its before
 * callback. AddPopupManager wires a window prefab and a blocker prefab through serialized field
 * names. PopupPrefab makes content prefabs whose ID and title both come from one string. Dispose
 * closes the program run and turns placeholder fill back on after each test.
 */
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using WinDocky;
using Xunit;
using Object = UnityEngine.Object;

public class WinDockyPopupTests : IDisposable
{
    public void Dispose()
    {
        ProgramRun.Close();
        PlaceholderFill.Enabled = true;
    }

    /// <summary>
    /// Adds a PopupManager with a code-built window prefab (canvas, close button, title label,
    /// content root, blocker prefab) to the scene root.
    /// </summary>
    static void AddPopupManager(GameObject root)
    {
        // The blocker has its own Canvas so it can carry its own sorting order, and the first test
        // finds a window's blocker by that order.
        var blocker = PrefabAsset.Create("Blocker", typeof(RectTransform), typeof(Canvas)).AddComponent<PopupBlocker>();
        Serialized.Set(blocker, "Transform", blocker.transform);
        Serialized.Set(blocker, "Canvas", blocker.GetComponent<Canvas>());

        var window = PrefabAsset.Create("PopupWindow", typeof(RectTransform), typeof(Canvas)).AddComponent<PopupWindow>();
        Serialized.Set(window, "Transform", window.transform);
        Serialized.Set(window, "Canvas", window.GetComponent<Canvas>());
        // Close, Title and Content are children of the window prefab, and the button and label are
        // added in code so the window has them without a scene asset.
        Serialized.Set(window, "CloseButton", Serialized.Child(window.gameObject, "Close").gameObject.AddComponent<Button>());
        Serialized.Set(window, "Label", Serialized.Child(window.gameObject, "Title").gameObject.AddComponent<TextMeshProUGUI>());
        Serialized.Set(window, "ContentRoot", Serialized.Child(window.gameObject, "Content"));
        Serialized.Set(window, "BlockerPrefab", blocker);

        var manager = root.AddComponent<PopupManager>();
        Serialized.Set(manager, "WindowPrefab", window);
    }

    /// <summary>
    /// The ID is id and the title is id plus " title", so "second" gives the label text "second
    /// title" that the first test checks.
    /// </summary>
    static PopupContent PopupPrefab(string id)
    {
        var popup = PrefabAsset.Create(id, typeof(RectTransform)).AddComponent<PopupContent>();
        Serialized.Set(popup, "Transform", popup.transform);
        Serialized.Set(popup, "ID", id);
        Serialized.Set(popup, "Title", id + " title");
        return popup;
    }

    [Fact]
    public void OpensPopupsInTitledWindowsAboveTheOthersThatCloseByButtonOrBlockerUnlessVetoed()
    {
        // The parent of the object Docking returns serves as the root that the popups are
        // instantiated under.
        var root = WinDockyLayoutTests.Docking(new string[0], before: AddPopupManager).transform.parent;
        var first = Object.Instantiate(PopupPrefab("first"), root);
        var second = Object.Instantiate(PopupPrefab("second"), root);

        Assert.Equal("second title", second.Window.Label.text);
        // Each popup opens two sorting orders above the one before it: its blocker takes the order
        // just below its window. If first's window is at N, second's blocker is at N+1 and its
        // window at N+2.
        Assert.Equal(first.Window.SortingOrder + 2, second.Window.SortingOrder);
        var blocker = root.GetComponentsInChildren<PopupBlocker>().Single(b => b.SortingOrder == second.Window.SortingOrder - 1);

        // While CanClose returns false, neither the close button nor a blocker click closes the
        // window. FlushDestroy runs pending destroys, so a close that did happen would show in the
        // assert.
        second.CanClose = () => false;
        second.Window.CloseButton.onClick.Invoke();
        blocker.OnPointerClick(null);
        HeadlessPlayer.FlushDestroy();
        Assert.True(second.Window != null);

        second.CanClose = () => true;
        blocker.OnPointerClick(null);
        HeadlessPlayer.FlushDestroy();
        // A destroyed Unity object compares equal to null, so this checks that both the content
        // and its blocker were destroyed, leaving one window open.
        Assert.True(second == null && blocker == null);
        Assert.Equal(1, PopupManager.Instance.OpenWindowCount);

        first.Window.CloseButton.onClick.Invoke();
        HeadlessPlayer.FlushDestroy();
        Assert.True(first == null);
        // Closing the last window also empties IdToInstance, which is keyed by content ID.
        Assert.Empty(PopupManager.Instance.IdToInstance);
    }

    [Fact]
    public void ToggleAndButtonContentOpenAndCloseTheirs()
    {
        // The controls are made inside the before callback, so locals declared out here capture
        // them.
        Toggle tabToggle = null, popupToggle = null;
        Button button = null;
        var popup = PopupPrefab("popup");
        WinDockyLayoutTests.Docking(new[] { "tab", "button" }, before: root =>
        {
            AddPopupManager(root);
            // Maps the tab ids passed to Docking, "tab" and "button", to their content prefabs.
            var contents = root.GetComponentInChildren<DirectTabContentManager>(true).Prefabs.IdToPrefab;

            tabToggle = Serialized.Child(root, "TabToggle").gameObject.AddComponent<Toggle>();
            var toggleTab = tabToggle.gameObject.AddComponent<ToggleTabContent>();
            Serialized.Set(toggleTab, "Toggle", tabToggle);
            Serialized.Set(toggleTab, "Prefab", contents["tab"]);
            Serialized.Set(toggleTab, "Parent", root.GetComponentInChildren<DirectTabContentManager>(true).transform);

            popupToggle = Serialized.Child(root, "PopupToggle").gameObject.AddComponent<Toggle>();
            var togglePopup = popupToggle.gameObject.AddComponent<TogglePopupContent>();
            Serialized.Set(togglePopup, "Toggle", popupToggle);
            Serialized.Set(togglePopup, "Prefab", popup);

            button = Serialized.Child(root, "Button").gameObject.AddComponent<Button>();
            Serialized.Set(button.gameObject.AddComponent<ButtonPopupContent>(), "TabContent", contents["button"]);
        });

        tabToggle.isOn = true;
        popupToggle.isOn = true;
        button.onClick.Invoke();
        // One frame lets the handlers create the tab, the popup window and the button's tab
        // content.
        HeadlessPlayer.Frame();
        Assert.True(TabContentManager.Instance.TryGetExistingContentInstance("tab", out var tab) && tab.Tab.Panel != null);
        Assert.True(PopupManager.Instance.IdToInstance["popup"].Window != null);
        Assert.True(TabContentManager.Instance.TryGetExistingContentInstance("button", out _));
        Assert.True(tabToggle.isOn && popupToggle.isOn);

        // Turning the toggles off closes what they opened. The button has no off state, so its
        // content is not checked again.
        tabToggle.isOn = false;
        popupToggle.isOn = false;
        HeadlessPlayer.Frame();
        Assert.False(TabContentManager.Instance.TryGetExistingContentInstance("tab", out _));
        Assert.Empty(PopupManager.Instance.IdToInstance);
        Assert.False(tabToggle.isOn || popupToggle.isOn);
    }
}
