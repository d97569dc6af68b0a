using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using WinDocky;
using Xunit;

public class WinDockyPopupTests
{
    /// <summary>
    /// Adds a PopupManager with a code-built window prefab (canvas, close button, title label,
    /// content root, blocker prefab) to the scene root.
    /// </summary>
    static void AddPopupManager(GameObject root)
    {
        var blocker = PrefabAsset.Create("Blocker", typeof(RectTransform), typeof(Canvas)).AddComponent<PopupBlocker>();
        WinDockyScene.Set(blocker, "Transform", blocker.transform);
        WinDockyScene.Set(blocker, "Canvas", blocker.GetComponent<Canvas>());

        var window = PrefabAsset.Create("PopupWindow", typeof(RectTransform), typeof(Canvas)).AddComponent<PopupWindow>();
        WinDockyScene.Set(window, "Transform", window.transform);
        WinDockyScene.Set(window, "Canvas", window.GetComponent<Canvas>());
        WinDockyScene.Set(window, "CloseButton", WinDockyScene.Child(window.gameObject, "Close").gameObject.AddComponent<Button>());
        WinDockyScene.Set(window, "Label", WinDockyScene.Child(window.gameObject, "Title").gameObject.AddComponent<TextMeshProUGUI>());
        WinDockyScene.Set(window, "ContentRoot", WinDockyScene.Child(window.gameObject, "Content"));
        WinDockyScene.Set(window, "BlockerPrefab", blocker);

        var manager = root.AddComponent<PopupManager>();
        WinDockyScene.Set(manager, "WindowPrefab", window);
    }

    static PopupContent PopupPrefab(string id)
    {
        var popup = PrefabAsset.Create(id, typeof(RectTransform)).AddComponent<PopupContent>();
        WinDockyScene.Set(popup, "Transform", popup.transform);
        WinDockyScene.Set(popup, "ID", id);
        WinDockyScene.Set(popup, "Title", id + " title");
        return popup;
    }

    [Fact]
    public void OpensPopupsInTitledWindowsAboveTheOthersThatCloseByButtonOrBlockerUnlessVetoed()
    {
        using var scene = new WinDockyScene(new string[0], addBeforeWake: AddPopupManager);
        var first = Object.Instantiate(PopupPrefab("first"), scene.Root.transform);
        var second = Object.Instantiate(PopupPrefab("second"), scene.Root.transform);

        Assert.Equal("second title", second.Window.Label.text);
        Assert.Equal(first.Window.SortingOrder + 2, second.Window.SortingOrder);
        var blocker = scene.Root.GetComponentsInChildren<PopupBlocker>().Single(b => b.SortingOrder == second.Window.SortingOrder - 1);

        second.CanClose = () => false;
        second.Window.CloseButton.onClick.Invoke();
        blocker.OnPointerClick(null);
        HeadlessPlayer.FlushDestroy();
        Assert.True(second.Window != null);

        second.CanClose = () => true;
        blocker.OnPointerClick(null);
        HeadlessPlayer.FlushDestroy();
        Assert.True(second == null && blocker == null);
        Assert.Equal(1, PopupManager.Instance.OpenWindowCount);

        first.Window.CloseButton.onClick.Invoke();
        HeadlessPlayer.FlushDestroy();
        Assert.True(first == null);
        Assert.Empty(PopupManager.Instance.IdToInstance);
    }

    [Fact]
    public void ToggleAndButtonContentOpenAndCloseTheirs()
    {
        Toggle tabToggle = null, popupToggle = null;
        Button button = null;
        var popup = PopupPrefab("popup");
        using var scene = new WinDockyScene(new[] { "tab", "button" }, addBeforeWake: root =>
        {
            AddPopupManager(root);
            var contents = root.GetComponent<DirectTabContentManager>().Prefabs.IdToPrefab;

            tabToggle = WinDockyScene.Child(root, "TabToggle").gameObject.AddComponent<Toggle>();
            var toggleTab = tabToggle.gameObject.AddComponent<ToggleTabContent>();
            WinDockyScene.Set(toggleTab, "Toggle", tabToggle);
            WinDockyScene.Set(toggleTab, "Prefab", contents["tab"]);

            popupToggle = WinDockyScene.Child(root, "PopupToggle").gameObject.AddComponent<Toggle>();
            var togglePopup = popupToggle.gameObject.AddComponent<TogglePopupContent>();
            WinDockyScene.Set(togglePopup, "Toggle", popupToggle);
            WinDockyScene.Set(togglePopup, "Prefab", popup);

            button = WinDockyScene.Child(root, "Button").gameObject.AddComponent<Button>();
            WinDockyScene.Set(button.gameObject.AddComponent<ButtonPopupContent>(), "TabContent", contents["button"]);
        });

        tabToggle.isOn = true;
        popupToggle.isOn = true;
        button.onClick.Invoke();
        HeadlessPlayer.Frame();
        Assert.True(scene.Contents.TryGetExistingContentInstance("tab", out var tab) && tab.Tab.Panel != null);
        Assert.True(PopupManager.Instance.IdToInstance["popup"].Window != null);
        Assert.True(scene.Contents.TryGetExistingContentInstance("button", out _));
        Assert.True(tabToggle.isOn && popupToggle.isOn);

        tabToggle.isOn = false;
        popupToggle.isOn = false;
        HeadlessPlayer.Frame();
        Assert.False(scene.Contents.TryGetExistingContentInstance("tab", out _));
        Assert.Empty(PopupManager.Instance.IdToInstance);
        Assert.False(tabToggle.isOn || popupToggle.isOn);
    }
}
