// The project menu scene, built in code as its scene file and prefabs would hold them (no art): SceneContext with
// ProjectMenuSceneInstallerPC; the views the installer binds from the hierarchy (menu, users, add-user field, folder
// locations popup, named resources, location map and its controller, loading panel, tooltip system) and the views that
// are injected from the scene (tenant dropdown, connection error, exit); the main camera the location map moves; the
// popup factories with their prefabs (the user input form with its field templates, the CRS look-up).
using System.Linq;
using Deets;
using Lorsania.Builder;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using WinDocky;
using Zenject;

namespace Player
{
    public static partial class Scenes
    {
        public static SceneContext ProjectMenu()
        {
            var (context, canvas) = Scene<ProjectMenuSceneInstallerPC>();
            var camera = new GameObject("Main Camera") { tag = "MainCamera" };
            camera.SetActive(false);
            camera.AddComponent<Camera>();
            // The location map's camera looks straight down at the map, north up.
            camera.transform.rotation = Quaternion.Euler(90, 0, 0);
            var map = new GameObject("ProjectLocationMap");
            map.SetActive(false);
            // The map component is made by the location map as it wakes (a placeholder map would be a second map).
            PlaceholderFill.LeaveUnset(typeof(ProjectLocationMapArcGIS), "_arcGISMapComponent");
            map.AddComponent<ProjectLocationMapArcGIS>();

            // Each window has a place of its own, around the location map that fills the screen behind them: the menu on the left,
            // the project's users beside it under the add-user field, the tenant's users beside those under its dropdown, the
            // exit and the connection error at the top right.
            var menu = NumberFields(Place(View<ProjectMenuView>(canvas, "ProjectMenuView"), 0, 0, 400, 1080), TMP_InputField.ContentType.DecimalNumber, "LatitudeInputField", "LongitudeInputField", "GridOffSetXInputField", "GridOffSetYInputField", "GridOffSetZInputField");
            SetProperty(menu, "ProjectItemsList", List<ProjectMenuProjectItem>(menu.transform, "ProjectItemsList"));
            // The Load and Create tabs are one row, the project's tabs another (one open at a time in each, Load and Users at the
            // start); a form's error images lie in its tab's content root, shown only while the tab is open, so a closed tab's error
            // disables no other tab's button (the view counts those shown).
            Placeholders.FillHierarchy(menu.gameObject);
            Group("LoadCreateTabs", menu.LoadContentToggle, menu.CreateContentToggle);
            Group("ProjectTabs", menu.UsersContentToggle, menu.DeleteContentToggle, menu.RenameContentToggle, menu.CloneContentToggle);
            foreach (var (root, images) in new[] { (menu.CreateContentRoot, new[] { menu.ProjectNameErrorImage, menu.LatitudeErrorImage, menu.LongitudeErrorImage }),
                (menu.RenameProjectContentRoot, new[] { menu.RenameProjectErrorImage }), (menu.CloneProjectContentRoot, new[] { menu.CloneProjectNameErrorImage }) })
            {
                root.SetActive(false);
                foreach (var image in images) image.transform.SetParent(root.transform, false);
            }
            // Its parts in rows one below another from its top (the user, the tabs, the create tab's form, the projects tab's
            // search, sort toggles, project tabs and buttons), each a twentieth of its height, above the project list in its lower part
            // (100 wide in its middle, the width its rows are laid for). The two rows of tabs are their tab groups, each holding its tabs
            // side by side.
            var tabs = new[] { (menu.CreateLoadToggleGroup, new[] { "LoadContentToggle", "CreateContentToggle" }), (menu.UserCloneDeleteToggleGroup, new[] { "UsersContentToggle", "DeleteContentToggle", "RenameContentToggle", "CloneContentToggle" }) };
            var rows = new[] { new[] { "ProfilePicture", "UserLabel", "LogoButton" }, new[] { "CreateLoadToggleGroup" },
                new[] { "ProjectNameInputField", "AddressInputField", "AddressCandidatesDropdown" }, new[] { "LatitudeInputField", "LatitudeDDText", "LongitudeInputField", "LongitudeDDText" },
                new[] { "GridOffSetXInputField", "GridOffSetYInputField", "GridOffSetZInputField" }, new[] { "CRSInputField", "CRSButton", "BaseMapLayerDropdown" },
                new[] { "BaseMapInputField", "ElevationInputField", "CreateProjectButton" }, new[] { "SearchProjectInputField", "AZFilterToggle", "LastAccessedFilterToggle", "TrashedProjectsFilterToggle" },
                new[] { "UserCloneDeleteToggleGroup" }, new[] { "LoadProjectButton", "DeleteProjectButton" },
                new[] { "RenameProjectInputField", "RenameProjectButton", "CloneProjectNameInputField", "CloneProjectButton" },
                new[] { "SelectAllArchivedButton", "DeselectAllArchivedButton", "RestoreAllArchivedButton", "DeleteAllArchivedButton" } };
            Rows(menu, 1 / 20f, rows);
            foreach (var (group, names) in tabs)
            {
                foreach (var name in names) menu.transform.Find(name).SetParent(group.transform, false);
                Row(group, 0, 1, names);
            }
            ((RectTransform)menu.ProjectItemsList.transform).SetAnchorRect(new Rect(0.375f, 0, 0.25f, 1 - rows.Length / 20f));
            // A project row's archive toggle, its toggle, its name and its badge (the badge's text in it) side by side.
            var project = (ProjectMenuProjectItem)menu.ProjectItemsList.ChildPrefab;
            SideBySide(project, ("SelectedToggle", 10), ("MainToggle", 15), ("MainLabel", 50), ("Label", 25));
            // Its toggle spans its name too and the name (an input label the row never listens to) lets the pointer through to
            // it: a click anywhere on the name selects the row.
            SideBySide(project, ("SelectedToggle", 10), ("MainToggle", 65));
            project.MainLabel.gameObject.AddComponent<CanvasGroup>().blocksRaycasts = false;
            project.LabelText.transform.SetParent(project.Label.transform, false);
            ((RectTransform)project.LabelText.transform).SetStretched();
            var users = Place(View<ProjectUsersView>(canvas, "ProjectUsersView"), 400, 0, 300, 960);
            var userRows = List<ProjectUsersViewItem>(users.transform, "ListView");
            SetProperty(users, "ListView", userRows);
            // A user row's permission dropdown widens (through its layout element) to show "Creator".
            var permissions = Prefab<TMP_Dropdown>("PermissionsDropdown");
            ((IPlaceholderParts)permissions).MakePlaceholderParts();
            permissions.gameObject.AddComponent<LayoutElement>();
            permissions.transform.SetParent(userRows.ChildPrefab.transform, false);
            SetProperty(userRows.ChildPrefab, "PermissionsDropdown", permissions);
            // A user row's name, permission dropdown and delete button lie side by side (so do a tenant user row's name and button).
            SideBySide(userRows.ChildPrefab, ("Label", 50), ("PermissionsDropdown", 35), ("DeleteButton", 15));
            // The add-user field above them: its input, permission dropdown and Add button side by side.
            Row(Place(View<AddProjectUserField>(canvas, "AddProjectUserField"), 400, 980, 300, 100), 0, 1, "AddUserInput", "PermissionDropdown", "AddUserButton");
            PopupWindows(canvas);
            // The folder locations popup: a toggle that opens its content prefab, at the top beside the add-tenant toggle.
            var folders = Place(View<TogglePopupContent>(canvas, "FolderLocationPopup"), 1000, 980, 100, 100);
            SetProperty(folders, "Toggle", folders.gameObject.AddComponent<Toggle>());
            SetProperty(folders, "Prefab", Popup<RectTransform>("FolderLocations").GetComponent<PopupContent>());
            SetProperty(folders, "Parent", canvas.transform);
            SetProperty(folders.gameObject.AddComponent<FolderLocationPopup>(), "Target", folders);
            FolderLocations(folders.Prefab);
            // Reset fills the named images as the editor does when the component is added.
            var named = View<NamedResources>(canvas, "NamedResources");
            typeof(NamedResources).GetMethod("Reset", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(named, null);
            View<ProjectLocationMapController>(canvas, "ProjectLocationMarker");
            // The full-screen pointer receiver that hands clicks on the map to the pointer manager, behind the menu's views.
            var pointerReceiver = View<PointerManagerView>(canvas, "PointerManagerView").rectTransform;
            pointerReceiver.SetStretched();
            pointerReceiver.SetAsFirstSibling();
            View<ProjectMenuLoadingPanel>(canvas, "LoadingPanel");
            View<TooltipSystemView>(canvas, "TooltipSystem");
            Place(View<TenantDropdown>(canvas, "TenantDropdown"), 700, 980, 200, 100);
            // The connection error's background is its error panel's, which holds its text and shows only with an error: while
            // none shows, the window shows nothing and a click there reaches the map.
            var connectionError = Place(View<ConnectionErrorView>(canvas, "ConnectionError"), 1620, 860, 300, 100);
            Object.DestroyImmediate(connectionError.GetComponent<Image>());
            var errorPanel = View<Image>(connectionError.gameObject, "ShowOnError");
            errorPanel.rectTransform.SetStretched();
            SetProperty(connectionError, "ShowOnError", errorPanel.gameObject);
            SetProperty(connectionError, "Text", View<TextMeshProUGUI>(errorPanel.gameObject, "Text"));
            // The exit view's Back to login and Exit side by side.
            Row(Place(View<ProjectMenuExitView>(canvas, "ProjectMenuExit"), 1620, 980, 300, 100), 0, 1, "BackToMainLoginButton", "ExitButton");
            // The tenant settings: the tenant's users and the add-tenant popup that its toggle, beside the tenant dropdown, opens
            // (injected as it wakes).
            var tenantUsers = Place(View<TenantUsersView>(canvas, "TenantUsersView"), 700, 0, 200, 960);
            SetProperty(tenantUsers, "ListView", List<TenantUserViewItem>(tenantUsers.transform, "ListView"));
            SideBySide(tenantUsers.ListView.ChildPrefab, ("Label", 85), ("DeleteButton", 15));
            var tenantAdd = Place(View<TogglePopupContent>(canvas, "TenantAddPopup"), 900, 980, 100, 100);
            SetProperty(tenantAdd, "Toggle", tenantAdd.gameObject.AddComponent<Toggle>());
            // Its name field lies above its Add button.
            var tenantAddView = Popup<TenantAddView>("TenantAdd");
            Rows(tenantAddView, new[] { "TenantNameInput" }, new[] { "AddTenantButton" });
            SetProperty(tenantAdd, "Prefab", tenantAddView.gameObject.AddComponent<InstallOnAwake>().GetComponent<PopupContent>());
            SetProperty(tenantAdd, "Parent", canvas.transform);

            PopupFactories(canvas);
            return Wake(context, camera, map, canvas);
        }

        /// <summary>The popup factories of the menu and project scenes: user input and the CRS look-up, with their prefabs.</summary>
        static void PopupFactories(GameObject canvas)
        {
            var popups = PopupFactory<UserInputViewFactory>(canvas, "Popups", UserInputViewPrefab());
            var lookup = popups.gameObject.AddComponent<CRSLookupViewFactory>();
            SetProperty(lookup, "Prefab", CRSLookupViewPrefab());
            SetProperty(lookup, "ContentRoot", popups.transform);
        }

        /// <summary>Popups open in windows made by the popup manager.</summary>
        static void PopupWindows(GameObject canvas)
        {
            var popupManager = View<PopupManager>(canvas, "PopupManager");
            // A window is 400 by 200, its title and close button side by side along its top, its content below them.
            var window = Prefab<PopupWindow>("PopupWindow");
            ((RectTransform)window.transform).sizeDelta = new Vector2(400, 200);
            // The window and its blocker (the full-screen backdrop, stretched over the canvas when it opens) each draw on a canvas
            // of their own, sorted above the scene's windows, the blocker just under the window: their backgrounds take a click
            // on the window where it has no part, and beside it.
            var blocker = Prefab<PopupBlocker>("PopupBlocker");
            SetProperty(blocker, "Transform", blocker.transform);
            SetProperty(window, "BlockerPrefab", blocker);
            foreach (var part in new Component[] { window, blocker }) { SetProperty(part, "Canvas", part.gameObject.AddComponent<Canvas>()); part.gameObject.AddComponent<GraphicRaycaster>(); part.gameObject.AddComponent<Image>(); }
            for (var i = 0; i < 3; i++) Placeholders.FillHierarchy(window.gameObject);
            foreach (var (part, place) in new[] { (window.Label.transform, new Rect(0, 0.8f, 0.9f, 0.2f)), (window.CloseButton.transform, new Rect(0.9f, 0.8f, 0.1f, 0.2f)), (window.ContentRoot, new Rect(0, 0, 1, 0.8f)) })
                foreach (var rect in part.GetComponentsInChildren<RectTransform>(true)) rect.SetAnchorRect(rect == part ? place : new Rect(0, 0, 1, 1));
            SetProperty(popupManager, "WindowPrefab", window);
            SetProperty(popupManager, "WindowParent", canvas.transform);
        }

        /// <summary>A popup factory on its own object over the canvas: the copies of its prefab open there, in its middle.</summary>
        static TFactory PopupFactory<TFactory>(GameObject canvas, string name, Component prefab) where TFactory : Component
        {
            var factory = View<TFactory>(canvas, name);
            ((RectTransform)factory.transform).SetStretched();
            SetProperty(factory, "Prefab", prefab);
            SetProperty(factory, "ContentRoot", factory.transform);
            return factory;
        }

        /// <summary>The user input popup: its window content and the field templates its forms are made of.</summary>
        public static UserInputView UserInputViewPrefab()
        {
            // Its copies are injected as they wake, the injecter waking first: their key input manager hands them Return and Escape.
            var view = Popup<UserInputView>("UserInputView", typeof(ZenAutoInjecter));
            // It is answered by its own buttons: a click beside it does not close it, and its window shows no close button.
            SetProperty(view.PopupContent, "CloseOnBlockerClick", false);
            // A field template has no label: FieldViewList.InstantiateLabel makes one when the field is added.
            PlaceholderFill.LeaveUnset(typeof(FieldView), "Label");
            SetProperty(view, "FirstButton", Button(view.transform, "FirstButton"));
            SetProperty(view, "OtherButtonTemplate", Button(view.transform, "OtherButtonTemplate"));
            var fields = ScriptableObject.CreateInstance<FieldViewList>();
            // A row's field lies in a container of its own, which a label-only row hides.
            var label = Prefab<LabelledFieldView>("Label");
            SetProperty(label, "FieldParent", View<RectTransform>(View<RectTransform>(label.gameObject, "Field").gameObject, "FieldParent"));
            // Its label's text and button lie in the label's root, beside the field's container.
            for (var i = 0; i < 3; i++) Placeholders.FillHierarchy(label.gameObject);
            foreach (var part in new Component[] { label.LabelText, label.Button }) part.transform.SetParent(label.LabelRoot.transform, false);
            Row(label, 0, 1, "LabelRoot", "Field");
            // Within its root the label's text and its button lie side by side, its right end left to the field's tooltip.
            foreach (var (part, x) in new[] { (label.LabelText.transform, 0f), (label.Button.transform, 0.4f) }) ((RectTransform)part).SetAnchorRect(new Rect(x, 0, 0.4f, 1));
            SetProperty(fields, "LabelledFieldView", label);
            SetProperty(fields, "FieldViews", new System.Collections.Generic.List<FieldView>
            {
                Prefab<TextFieldView>("Text"), Prefab<MultiLineTextFieldView>("MultiLineText"), Prefab<InputFieldView>("Input"),
                Prefab<DropdownFieldView>("Dropdown"), Prefab<ToggleFieldView>("Toggle"), Prefab<ButtonFieldView>("Button"), Prefab<SpaceFieldView>("Space"),
            });
            fields.FieldViews.AddRange(new FieldView[] { Prefab<PickerFieldView>("Picker"), Prefab<Automation.AutomationParameterFieldView>("AutomationParameters") });
            // A field fills its container, its parts over it, as an inspector row's do.
            foreach (var field in fields.FieldViews) InspectorRow(field);
            // An input field's styled text and panel follow its input's state.
            StyledByItsInput(fields.FieldViews.OfType<InputFieldView>().Single());
            // The automation parameters' rows lie one below another beside their Add button, a row's parts side by side (its
            // options input in the options part, which shows for the Options type).
            var parameters = fields.FieldViews.OfType<Automation.AutomationParameterFieldView>().Single();
            foreach (var (part, place) in new[] { (parameters.ItemContentRoot, new Rect(0, 0, 0.9f, 1)), ((RectTransform)parameters.AddItemButton.transform, new Rect(0.9f, 0, 0.1f, 1)) }) part.SetAnchorRect(place);
            parameters.ItemContentRoot.gameObject.AddComponent<VerticalLayoutGroup>();
            InspectorRow(parameters.ItemTemplate).OptionInputField.transform.SetParent(parameters.ItemTemplate.OptionsGameObject.transform, false);
            Row(parameters.ItemTemplate, 0, 1, "NameInputField", "DisplayNameInputField", "TypeDropdown", "UnitDropdown", "DescriptionInputField", "OptionsGameObject", "RemoveItemButton");
            SetProperty(view, "FieldPrefabs", fields);
            // A field's tooltip lies at its label's right end, its description in a box that shows while the pointer is over it.
            var tooltip = Prefab<TooltipFieldView>("TooltipTemplate");
            SetProperty(tooltip, "Header", View<TextMeshProUGUI>(tooltip.gameObject, "Header"));
            SetProperty(tooltip, "Description", View<TextMeshProUGUI>(View<RectTransform>(tooltip.gameObject, "DescriptionBox").gameObject, "Description"));
            SetProperty(tooltip, "DescriptionBox", tooltip.Description.transform.parent.gameObject);
            foreach (var part in tooltip.GetComponentsInChildren<RectTransform>(true)) part.SetAnchorRect(part == tooltip.transform ? new Rect(0.4f, 0, 0.1f, 1) : new Rect(0, 0, 1, 1));
            SetProperty(view, "TooltipTemplate", tooltip);
            // It is the size of its window's content; its fields lie one below another above its buttons, which lie side by side in
            // a row (the first, the others, then the stretcher), as the layout groups of the two place them.
            SetProperty(view, "InputFieldRoot", View<VerticalLayoutGroup>(view.gameObject, "InputFieldRoot").transform);
            var buttons = View<HorizontalLayoutGroup>(view.gameObject, "OtherButtonRoot");
            view.FirstButton.transform.SetParent(buttons.transform, false);
            SetProperty(view, "OtherButtonRoot", buttons.transform);
            SetProperty(view, "ButtonStretcher", View<RectTransform>(buttons.gameObject, "ButtonStretcher"));
            ((RectTransform)view.transform).sizeDelta = new Vector2(400, 160);
            Rows(view, new[] { "InputFieldRoot" }, new[] { "OtherButtonRoot" });
            return view;
        }

        /// <summary>The CRS look-up popup: its window content and the item button its list is made of.</summary>
        public static CRSLookupView CRSLookupViewPrefab()
        {
            var view = Popup<CRSLookupView>("CRSLookup");
            SetProperty(view, "ItemTemplate", Button(null, "Item"));
            return view;
        }

        /// <summary>A list's row: across the content, from its top, its own height.</summary>
        static RectTransform FromTheTop(RectTransform row)
        {
            (row.anchorMin, row.anchorMax, row.pivot, row.sizeDelta) = (new Vector2(0, 1), Vector2.one, new Vector2(0.5f, 1), new Vector2(0, row.sizeDelta.y));
            return row;
        }

        /// <summary>An input field's styled text and panel follow its input's state (the placeholder selectables they had go).</summary>
        static void StyledByItsInput(InputFieldView input)
        {
            foreach (var element in new[] { input.TextElement, input.PanelElement }) { Object.DestroyImmediate(element.SelectableElement.gameObject); SetProperty(element, "SelectableElement", input.InputField); }
        }

        /// <summary>A scrolling list whose rows are copies of the item prefab.</summary>
        static RecyclingListView List<TItem>(Transform parent, string name) where TItem : RecyclingListViewItem
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent, false);
            // Its rows lie across the content from its top; its viewport holds ten of them (sized before its parts are laid in it)
            // and a wheel notch scrolls it by one.
            var row = FromTheTop((RectTransform)Prefab<TItem>(name + "Item").transform);
            ((RectTransform)go.transform).sizeDelta = new Vector2(100, 10 * row.sizeDelta.y);
            var scroll = go.AddComponent<ScrollRect>();
            scroll.scrollSensitivity = row.sizeDelta.y;
            ((IPlaceholderParts)scroll).MakePlaceholderParts();
            var list = go.AddComponent<RecyclingListView>();
            list.ChildPrefab = row.GetComponent<TItem>();
            return list;
        }

        /// <summary>Lays the row's parts (its children of these names) side by side from its left (the list is 100 wide), each of its
        /// width and the row's height with its own parts over it, as the row prefab's layout places them: a click at a point lands on
        /// the part there.</summary>
        static void SideBySide(RecyclingListViewItem row, params (string part, float width)[] parts)
        {
            for (var i = 0; i < 3; i++) Placeholders.FillHierarchy(row.gameObject);
            var (x, height) = (-50f, row.RectTransform.sizeDelta.y);
            foreach (var (name, width) in parts)
            {
                var part = (RectTransform)row.transform.Find(name);
                (part.sizeDelta, part.localPosition, x) = (new Vector2(width, height), new Vector3(x + width / 2, -height / 2), x + width);
                foreach (var child in part.GetComponentsInChildren<RectTransform>(true).Skip(1))
                    (child.anchorMin, child.anchorMax, child.sizeDelta, child.localPosition) = (Vector2.zero, Vector2.one, Vector2.zero, Vector3.zero);
            }
        }

        /// <summary>Lays the view's parts (its children of these names) out in rows of this height (a fraction of its height) one
        /// below another from its top, each as Row lays it.</summary>
        static void Rows(Component view, float height, params string[][] rows)
        {
            for (var i = 0; i < rows.Length; i++) Row(view, 1 - (i + 1) * height, 1 - i * height, rows[i]);
        }

        /// <summary>Lays the view's parts (its children of these names) out in rows one below another from its top, the rows of
        /// equal height, each as Row lays it.</summary>
        static void Rows(Component view, params string[][] rows)
        {
            for (var i = 0; i < rows.Length; i++) Row(view, 1 - (i + 1f) / rows.Length, 1 - (float)i / rows.Length, rows[i]);
        }

        /// <summary>Lays the view's parts (its children of these names) side by side in equal widths across the band of its rect
        /// from bottom to top (fractions of its height), held there by their anchors with their own parts over them, as the view's
        /// layout places them: a click at a point lands on the part there.</summary>
        static void Row(Component view, float bottom, float top, params string[] parts)
        {
            for (var i = 0; i < 3; i++) Placeholders.FillHierarchy(view.gameObject);
            for (var i = 0; i < parts.Length; i++)
            {
                var part = (RectTransform)view.transform.Find(parts[i]);
                part.SetAnchorRect(new Rect((float)i / parts.Length, bottom, 1f / parts.Length, top - bottom));
                foreach (var child in part.GetComponentsInChildren<RectTransform>(true).Skip(1)) child.SetStretched();
            }
        }

        /// <summary>A labelled button: under the parent, or a prefab of its own without one.</summary>
        static LabelledButton Button(Transform parent, string name)
        {
            var button = Prefab<LabelledButton>(name);
            if (parent != null) button.transform.SetParent(parent, false);
            SetProperty(button, "Label", button.gameObject.AddComponent<TextMeshProUGUI>());
            SetProperty(button, "Button", button.gameObject.AddComponent<Button>());
            return button;
        }

        /// <summary>A popup's prefab: its content opens in a popup window (the manager's own, as no custom one is set).</summary>
        static T Popup<T>(string name, params System.Type[] first) where T : Component
        {
            PlaceholderFill.LeaveUnset(typeof(PopupContent), "CustomWindow");
            var view = Prefab<T>(name, first);
            var content = view.gameObject.AddComponent<PopupContent>();
            SetProperty(content, "Transform", view.transform);
            SetProperty(content, "ID", name);
            if (view is MonoBehaviour) SetProperty(view, "PopupContent", content);
            return view;
        }

        static T Prefab<T>(string name, params System.Type[] first) where T : Component
        {
            var go = PrefabAsset.Create(name, first.Prepend(typeof(RectTransform)).ToArray());
            return go.GetComponent<T>() ?? go.AddComponent<T>();
        }

        static void SetProperty(object target, string property, object value) => Set(target, $"<{property}>k__BackingField", value);

        /// <summary>The view's input fields whose text its code parses as a number, with the content type that parse implies.</summary>
        static T NumberFields<T>(T view, TMP_InputField.ContentType type, params string[] properties) where T : Component
        {
            foreach (var property in properties)
            {
                var field = View<TMP_InputField>(view.gameObject, property);
                field.MakePlaceholderParts();
                field.contentType = type;
                SetProperty(view, property, field);
            }
            return view;
        }
    }
}
