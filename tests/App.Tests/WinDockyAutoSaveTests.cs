using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using WinDocky;
using Xunit;

public class WinDockyAutoSaveTests
{
    const string DefaultContent = "32a22be7-0e43-4644-9f26-a4777cc3c986";

    [Fact]
    public void LoadsCurrentOrTheFirstPresetSavesAfterAChangeAndOnDisableAndThePickerSavesByName()
    {
        string dataRoot = Application.DataRoot;
        Application.DataRoot = Directory.CreateTempSubdirectory().FullName;
        HeadlessPlayer.FixedStep = 1f;
        try
        {
            LayoutAutoSave autoSave = null;
            LayoutSelectorView picker = null;
            WinDockyScene Start() => new(new[] { DefaultContent, "a" }, addBeforeWake: root =>
            {
                autoSave = root.AddComponent<LayoutAutoSave>();
                WinDockyScene.Set(autoSave, "LayoutManager", root.GetComponent<LayoutManager>());
                WinDockyScene.Set(autoSave, "LayoutSerializer", root.GetComponent<LayoutSerializer>());
                WinDockyScene.Set(autoSave, "ContentManager", root.GetComponent<TabContentManager>());
                picker = WinDockyScene.Child(root, "Picker").gameObject.AddComponent<LayoutSelectorView>();
                WinDockyScene.Set(picker, "LayoutSerializer", root.GetComponent<LayoutSerializer>());
                WinDockyScene.Set(picker, "Dropdown", WinDockyScene.Child(picker.gameObject, "Dropdown").gameObject.AddComponent<TMP_Dropdown>());
                var dialogue = PrefabAsset.Create("SaveDialogue", typeof(RectTransform)).AddComponent<SaveLayoutDialogue>();
                WinDockyScene.Set(dialogue, "NameField", WinDockyScene.Child(dialogue.gameObject, "Name").gameObject.AddComponent<TMP_InputField>());
                WinDockyScene.Set(dialogue, "SaveButton", WinDockyScene.Child(dialogue.gameObject, "Save").gameObject.AddComponent<UnityEngine.UI.Button>());
                WinDockyScene.Set(dialogue, "CancelButton", WinDockyScene.Child(dialogue.gameObject, "Cancel").gameObject.AddComponent<UnityEngine.UI.Button>());
                WinDockyScene.Set(picker, "SaveDialoguePrefab", dialogue);
            });
            string current = Path.Combine(CustomLayouts.DirectoryPath, LayoutAutoSave.Name + ".json");
            WindowGroupLayout Saved() => WindowGroupLayout.FromJson(File.ReadAllText(current));

            using (var scene = Start())
            {
                Assert.Equal("Default", scene.Layout.CurrentLayout.Name);
                Assert.Equal(DefaultContent, Assert.IsType<Panel>(scene.RootWindow.Child).Tabs.Single().Content.ID);

                var a = scene.Open("a");
                Assert.True(HeadlessPlayer.RunUntil(() => File.Exists(current), 30));
                Assert.Equal(2, Saved().Windows.Count);

                a.Tab.Close();
                HeadlessPlayer.Frames(2);
                autoSave.enabled = false;
                Assert.Single(Saved().Windows);
                Assert.Contains("a", Saved().TabIdToLocation.Keys);

                HeadlessPlayer.Frame();
                var dropdown = picker.Dropdown;
                // The picker lists what was saved when it last refreshed; auto-saves do not refresh it.
                Assert.Equal(new[] { "Default", "Save Layout", "Open Folder" }, dropdown.options.Select(o => o.text));
                dropdown.value = 1;
                var dialogue = picker.GetComponentInChildren<SaveLayoutDialogue>();
                dialogue.Name = "Mine";
                dialogue.SaveButton.onClick.Invoke();
                HeadlessPlayer.Frame();
                Assert.Equal(new[] { "Default", "Current", "Mine", "Save Layout", "Open Folder" }, dropdown.options.Select(o => o.text));
            }

            using (var scene = Start())
            {
                Assert.Equal(LayoutAutoSave.Name, scene.Layout.CurrentLayout.Name);
            }
        }
        finally
        {
            HeadlessPlayer.FixedStep = 0f;
            Application.DataRoot = dataRoot;
        }
    }
}
