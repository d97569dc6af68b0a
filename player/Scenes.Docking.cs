// The project scene's docking layout (WinDocky) as its scene file and prefabs hold it: the layout manager with its root
// window and the object factory's window, panel group, panel and tab prefabs; the content manager over the database of
// the tab contents the code opens by id; the serializer, the auto-save of the 'Current' layout, the tab maximiser, the
// layout picker with its save dialogue; the tab contents the code opens by id (the selection inspector's is built with
// its view in Scenes.ProjectScene.cs).
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using WinDocky;
using Zenject;

namespace Player
{
    public static partial class Scenes
    {
        /// <summary>The docking layout on the canvas, its content database holding the contents given (more are added
        /// with TabPrefab before the scene wakes).</summary>
        public static LayoutManager Docking(GameObject canvas, IEnumerable<TabContent> contents)
        {
            var factory = View<ObjectFactory>(canvas, "Docking");
            var docking = factory.gameObject;
            ((RectTransform)docking.transform).SetStretched();
            var window = PrefabAsset.Create("Window", typeof(RectTransform)).AddComponent<Window>();
            SetProperty(window, "ChildContentRoot", Stretched(window.gameObject, "Content"));
            SetProperty(factory, "WindowPrefab", window);
            var group = PrefabAsset.Create("PanelGroup", typeof(RectTransform), typeof(LayoutElement)).AddComponent<HorizontalLayoutGroup>();
            group.childControlWidth = group.childControlHeight = true;
            group.childForceExpandWidth = group.childForceExpandHeight = false;
            SetProperty(factory, "PanelGroupPrefab", group.gameObject.AddComponent<PanelGroup>());
            // A panel's tab bar drags a floating window; its drop zone passes drops on to the content it shows (the scene
            // view's).
            var panel = DockPanel(PrefabAsset.Create("Panel", typeof(RectTransform), typeof(LayoutElement)));
            panel.ChildContentRoot.gameObject.AddComponent<DraggableRect>();
            foreach (var unset in new[] { "Move", "Bounds" }) PlaceholderFill.LeaveUnset(typeof(DraggableRect), unset);
            panel.gameObject.AddComponent<DropZone>();
            SetProperty(factory, "PanelPrefab", panel);
            // A tab is dragged by its header (100 by 24 in the tab bar, its graphic takes the pointer) and dropped on the
            // panel under the pointer; its buttons, each with its graphic at its place on the header, focus (its left part),
            // maximise and close (20 square at its right end) it.
            var tab = PrefabAsset.Create("Tab", typeof(RectTransform), typeof(Image)).AddComponent<Tab>();
            tab.Transform.sizeDelta = new Vector2(100, 24);
            tab.gameObject.AddComponent<DraggableObject>();
            SetProperty(tab.gameObject.AddComponent<TabDrop>(), "Tab", tab);
            TabButton(tab, "Focus", -20, 56).AddComponent<Button>().onClick.AddPersistentListener(new UnityAction(tab.Focus));
            var maximise = TabButton(tab, "Maximise", 18, 20).AddComponent<MaximiseTabButton>();
            SetProperty(maximise, "Button", maximise.gameObject.AddComponent<Button>());
            SetProperty(maximise, "Tab", tab);
            TabButton(tab, "Close", 39, 20).AddComponent<Button>().onClick.AddPersistentListener(new UnityAction(tab.Close));
            SetProperty(factory, "TabPrefab", tab);

            var database = ScriptableObject.CreateInstance<TabContentDatabase>();
            SetProperty(database, "Prefabs", new List<TabContent>(contents));
            var contentManager = docking.AddComponent<DirectTabContentManager>();
            SetProperty(contentManager, "Prefabs", database);
            var layout = docking.AddComponent<LayoutManager>();
            var root = Stretched(docking, "RootWindow").gameObject.AddComponent<Window>();
            SetProperty(root, "ChildContentRoot", Stretched(root.gameObject, "Content"));
            SetProperty(layout, "ObjectFactory", factory);
            SetProperty(layout, "RootWindow", root);
            var serializer = docking.AddComponent<LayoutSerializer>();
            foreach (var (property, value) in new (string, object)[] { ("LayoutManager", layout), ("ObjectFactory", factory), ("ContentManager", contentManager) }) SetProperty(serializer, property, value);
            // A maximised tab shows alone in the maximiser's panel over the hidden root window.
            var maximiser = docking.AddComponent<TabMaximiser>();
            SetProperty(maximiser, "RootWindow", root);
            SetProperty(maximiser, "Panel", DockPanel(Stretched(docking, "MaximisedPanel").gameObject));
            // The auto-save loads the last layout (or the default preset) when it wakes, after the layout's parts.
            var autoSave = docking.AddComponent<LayoutAutoSave>();
            foreach (var (property, value) in new (string, object)[] { ("LayoutManager", layout), ("LayoutSerializer", serializer), ("ContentManager", contentManager) }) SetProperty(autoSave, property, value);
            // The layout picker lists the presets and saved layouts; its Save Layout entry asks for a name in its dialogue.
            var picker = View<LayoutSelectorView>(canvas, "LayoutSelector");
            var layouts = View<TMPro.TMP_Dropdown>(picker.gameObject, "Dropdown");
            layouts.placeholder = View<TMPro.TextMeshProUGUI>(layouts.gameObject, "Placeholder");
            SetProperty(picker, "Dropdown", layouts);
            SetProperty(picker, "LayoutSerializer", serializer);
            var dialogue = Prefab<SaveLayoutDialogue>("SaveLayoutDialogue");
            SetProperty(dialogue, "NameField", View<TMPro.TMP_InputField>(dialogue.gameObject, "Name"));
            SetProperty(dialogue, "SaveButton", View<Button>(dialogue.gameObject, "Save"));
            SetProperty(dialogue, "CancelButton", View<Button>(dialogue.gameObject, "Cancel"));
            // Its name field above its Save and Cancel buttons, each with its graphic.
            foreach (var part in new Component[] { dialogue.NameField, dialogue.SaveButton, dialogue.CancelButton }) part.gameObject.AddComponent<Image>();
            Rows(dialogue, new[] { "Name" }, new[] { "Save", "Cancel" });
            SetProperty(picker, "SaveDialoguePrefab", dialogue);
            return layout;
        }

        /// <summary>A tab content prefab with its id, in the docking layout's content database. Its background fills its panel
        /// below the tab bar and takes the pointer where it has no part, so a click on it stops there.</summary>
        static TabContent TabPrefab(LayoutManager docking, string name, string id)
        {
            var tab = PrefabAsset.Create(name, typeof(RectTransform), typeof(Image)).AddComponent<TabContent>();
            SetProperty(tab, "ID", id);
            SetProperty(tab, "Transform", tab.transform);
            docking.GetComponent<DirectTabContentManager>().Prefabs.Prefabs.Add(tab);
            return tab;
        }

        /// <summary>The tab contents opened by id: the scene view, the search set editor, the selection sets, the prefab
        /// creation, the sequence editor and the XR view editor.</summary>
        static void TabContents(LayoutManager docking)
        {
            // The scene view is a tab of the docking layout, made in its panel from the content database by its id; its background
            // lets the pointer through to the scene behind the windows.
            TabPrefab(docking, "SceneView", "32a22be7-0e43-4644-9f26-a4777cc3c986").GetComponent<Image>().raycastTarget = false;
            // The search set editor is a tab made from the content database by its id, installed on its own object (its
            // copies are injected when they wake).
            var searchSetTab = TabPrefab(docking, "SearchSetEditor", "6b6c05a4-555c-45a9-8c3f-a44e3ed88463");
            SetProperty(searchSetTab.gameObject.AddComponent<SearchSetEditor>(), "TabContent", searchSetTab);
            searchSetTab.gameObject.AddComponent<GameObjectContext>().Installers = new MonoInstaller[] { searchSetTab.gameObject.AddComponent<SearchSetEditorInstaller>() };
            searchSetTab.gameObject.AddComponent<ZenAutoInjecter>();
            // The selection sets window is a tab made from the content database by its id too: it holds the sets menu.
            MenuWindow(TabPrefab(docking, "SelectionSetsTab", "0093384e-d309-4c8b-8adb-1b58a4c930a1").gameObject, "SelectionSetsMenu", typeof(SelectionSetsMenuInstaller));
            // The prefab creation window (a model's sub-selection made a prefab) is a tab made from the content database by its id.
            var prefabCreateTab = TabPrefab(docking, "PrefabCreate", PrefabCreateController.PrefabCreateTabGUID);
            // Its name field and create button are its own parts (not prefabs, which their names would make of them).
            var prefabCreate = prefabCreateTab.gameObject.AddComponent<PrefabCreateView>();
            SetProperty(prefabCreate, "PrefabNameInput", View<ValidatedInputField>(prefabCreateTab.gameObject, "PrefabNameInput"));
            SetProperty(prefabCreate, "CreatePrefabButton", View<Button>(prefabCreateTab.gameObject, "CreatePrefabButton"));
            for (var i = 0; i < 3; i++) Placeholders.FillHierarchy(prefabCreateTab.gameObject);
            // The sequence editor and the XR view editor: their view with its installer on their own context.
            // The sequence editor's time pick lies in the scroll view of its tracks.
            var sequences = EditorTab<SequencesView, SequencesViewInstaller>(TabPrefab(docking, "SequenceEditor", "675fa5ab-739c-4df2-89ab-7153b73066ac"), view =>
            {
                var tracks = View<ScrollRect>(view.gameObject, "Tracks");
                ((IPlaceholderParts)tracks).MakePlaceholderParts();
                var pick = View<TimePick>(tracks.content.gameObject, "TimePick");
                SetProperty(view, "TimePick", pick);
                // Its snap buttons bring the pick into the editor's own scrollbar's view.
                SetProperty(view, "Scrollbar", pick.Scrollbar = View<HorizontalMinMaxScrollbar>(view.gameObject, "Scrollbar"));
            });
            // Its buttons and speed controls lie side by side along its top, the speed controls' parts side by side in theirs.
            Row(sequences, 0.9f, 1, "PreviousKeyFrameButton", "PlaybackToggle", "StopPlaybackButton", "NextKeyFrameButton", "SettingsButton", "ExportButton", "PlaybackSpeedControls");
            Row(sequences.PlaybackSpeedControls, 0, 1, "SpeedDownButton", "Dropdown", "SpeedUpButton");
            // Below them its name, time and the camera-track and timeline toggles lie down its left half, beside them the time scale (its
            // labels as high as it, taking no pointer: the first reaches over the name's right end), the time pick and the camera and date tracks (each with its graphic: a click on a track adds a keyframe
            // there), its scrollbar along its bottom; a click on the time pick's content sets the time.
            foreach (var part in new Component[] { sequences.CameraBar, sequences.DateTimeBar, sequences.TimePick.ContentPointerHandler }) part.gameObject.AddComponent<Image>();
            var body = new[] { ("SequenceLabel", "TimeScaleView"), ("DurationText", "Tracks"), ("CameraTrackToggle", "CameraBar"), ("EnableTimelineToggle", "DateTimeBar") };
            for (var i = 0; i < body.Length; i++) Row(sequences, 0.72f - 0.18f * i, 0.9f - 0.18f * i, body[i].Item1, body[i].Item2);
            (sequences.TimeScaleView.TemplateLabel.rectTransform.anchorMin, sequences.TimeScaleView.TemplateLabel.rectTransform.anchorMax, sequences.TimeScaleView.TemplateLabel.rectTransform.sizeDelta) = (new Vector2(0.5f, 0), new Vector2(0.5f, 1), new Vector2(100, 0));
            sequences.TimeScaleView.TemplateLabel.raycastTarget = false;
            Row(sequences, 0, 0.18f, "Scrollbar");
            // The XR view editor's parts in rows one below another, the date range toggle's halves and a date field's button, value and
            // error side by side.
            var arEditor = EditorTab<ArEditorView, ArEditorInstaller>(TabPrefab(docking, "AREditor", "53066e4b-9e5e-4dec-bc35-ceb96b6b94bf"));
            Rows(arEditor, new[] { "EditName" }, new[] { "ViewSizeText", "QualityDropDown" }, new[] { "HasDateRangeToggle" }, new[] { "StartDateField", "EndDateField" },
                new[] { "SaveButton", "PublishButton" }, new[] { "SelectGroundButton", "DownloadImageTargetButton" });
            Row(arEditor.HasDateRangeToggle, 0, 1, "_onToggle", "_offToggle");
            foreach (var field in new[] { arEditor.StartDateField, arEditor.EndDateField }) Row(field, 0, 1, "OpenPickerButton", "ValueText", "ErrorText");
        }

        static TView EditorTab<TView, TInstaller>(TabContent tab, System.Action<TView> parts = null) where TView : Component where TInstaller : MonoInstaller
        {
            // The context installs before the view wakes.
            var context = tab.gameObject.AddComponent<InstallOnAwake>();
            context.Installers = new MonoInstaller[] { tab.gameObject.AddComponent<TInstaller>() };
            var view = tab.gameObject.AddComponent<TView>();
            SetProperty(view, "TabContent", tab);
            parts?.Invoke(view);
            for (var i = 0; i < 3; i++) Placeholders.FillHierarchy(tab.gameObject);
            return view;
        }

        /// <summary>A panel: its tab bar along its top, 24 high, its tabs side by side from its left, its content below.</summary>
        static Panel DockPanel(GameObject go)
        {
            var panel = go.AddComponent<Panel>();
            var tabs = Stretched(go, "Tabs");
            tabs.anchorMin = new Vector2(0, 1);
            tabs.pivot = new Vector2(0.5f, 1);
            tabs.sizeDelta = new Vector2(0, 24);
            var row = tabs.gameObject.AddComponent<HorizontalLayoutGroup>();
            row.childControlWidth = row.childControlHeight = row.childForceExpandWidth = row.childForceExpandHeight = false;
            SetProperty(panel, "ChildContentRoot", tabs);
            var content = Stretched(go, "Content");
            content.offsetMax = new Vector2(0, -24);
            SetProperty(panel, "ContentRoot", content);
            // The tab bar lies over the content, so that content reaching under it takes no pointer from its tabs.
            tabs.SetAsLastSibling();
            return panel;
        }

        /// <summary>A tab's button part: its graphic, width by 20, at x from the tab's middle.</summary>
        static GameObject TabButton(Tab tab, string name, float x, float width)
        {
            var graphic = View<Image>(tab.gameObject, name);
            (graphic.rectTransform.sizeDelta, graphic.rectTransform.anchoredPosition) = (new Vector2(width, 20), new Vector2(x, 0));
            return graphic.gameObject;
        }

        static RectTransform Stretched(GameObject parent, string name)
        {
            var transform = (RectTransform)new GameObject(name, typeof(RectTransform)).transform;
            transform.SetParent(parent.transform, false);
            transform.SetStretched();
            return transform;
        }
    }
}
