// The project menu scene, built in code as its scene file and prefabs would hold them (no art): SceneContext with
// ProjectMenuSceneInstallerPC; the views the installer binds from the hierarchy (menu, users, add-user field, folder
// locations popup, named resources, location map and its controller, loading panel, tooltip system) and the views that
// are injected from the scene (tenant dropdown, connection error, exit); the main camera the location map moves; the
// popup factories with their prefabs (the user input form with its field templates, the CRS look-up).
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
            var map = new GameObject("ProjectLocationMap");
            map.SetActive(false);
            // The map component is made by the location map as it wakes (a placeholder map would be a second map).
            PlaceholderFill.LeaveUnset(typeof(ProjectLocationMapArcGIS), "_arcGISMapComponent");
            map.AddComponent<ProjectLocationMapArcGIS>();

            // A toggle's popup instance is made when the toggle opens it.
            PlaceholderFill.LeaveUnset(typeof(ViewToggle<PopupContent>), "Instance");
            var menu = View<ProjectMenuView>(canvas, "ProjectMenuView");
            SetProperty(menu, "ProjectItemsList", List<ProjectMenuProjectItem>(menu.transform, "ProjectItemsList"));
            var users = View<ProjectUsersView>(canvas, "ProjectUsersView");
            var userRows = List<ProjectUsersViewItem>(users.transform, "ListView");
            SetProperty(users, "ListView", userRows);
            // A user row's permission dropdown widens (through its layout element) to show "Creator".
            var permissions = Prefab<TMP_Dropdown>("PermissionsDropdown");
            ((IPlaceholderParts)permissions).MakePlaceholderParts();
            permissions.gameObject.AddComponent<LayoutElement>();
            permissions.transform.SetParent(userRows.ChildPrefab.transform, false);
            SetProperty(userRows.ChildPrefab, "PermissionsDropdown", permissions);
            View<AddProjectUserField>(canvas, "AddProjectUserField");
            // Popups open in windows made by the popup manager.
            var popupManager = View<PopupManager>(canvas, "PopupManager");
            SetProperty(popupManager, "WindowPrefab", Prefab<PopupWindow>("PopupWindow"));
            SetProperty(popupManager, "WindowParent", canvas.transform);
            // The folder locations popup: a toggle that opens its content prefab.
            var folders = View<TogglePopupContent>(canvas, "FolderLocationPopup");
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
            View<TenantDropdown>(canvas, "TenantDropdown");
            View<ConnectionErrorView>(canvas, "ConnectionError");
            View<ProjectMenuExitView>(canvas, "ProjectMenuExit");
            // The tenant settings: the tenant's users and the add-tenant popup that its toggle opens (injected as it wakes).
            var tenantUsers = View<TenantUsersView>(canvas, "TenantUsersView");
            SetProperty(tenantUsers, "ListView", List<TenantUserViewItem>(tenantUsers.transform, "ListView"));
            var tenantAdd = View<TogglePopupContent>(canvas, "TenantAddPopup");
            SetProperty(tenantAdd, "Toggle", tenantAdd.gameObject.AddComponent<Toggle>());
            SetProperty(tenantAdd, "Prefab", Popup<TenantAddView>("TenantAdd").gameObject.AddComponent<InstallOnAwake>().GetComponent<PopupContent>());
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

        /// <summary>A popup factory on its own object under the canvas: the copies of its prefab open there.</summary>
        static TFactory PopupFactory<TFactory>(GameObject canvas, string name, Component prefab) where TFactory : Component
        {
            var factory = View<TFactory>(canvas, name);
            SetProperty(factory, "Prefab", prefab);
            SetProperty(factory, "ContentRoot", factory.transform);
            return factory;
        }

        /// <summary>The user input popup: its window content and the field templates its forms are made of.</summary>
        public static UserInputView UserInputViewPrefab()
        {
            var view = Popup<UserInputView>("UserInputView");
            // A field template has no label: FieldViewList.InstantiateLabel makes one when the field is added.
            PlaceholderFill.LeaveUnset(typeof(FieldView), "Label");
            SetProperty(view, "FirstButton", Button(view.transform, "FirstButton"));
            SetProperty(view, "OtherButtonTemplate", Button(view.transform, "OtherButtonTemplate"));
            var fields = ScriptableObject.CreateInstance<FieldViewList>();
            SetProperty(fields, "LabelledFieldView", Prefab<LabelledFieldView>("Label"));
            SetProperty(fields, "FieldViews", new System.Collections.Generic.List<FieldView>
            {
                Prefab<TextFieldView>("Text"), Prefab<MultiLineTextFieldView>("MultiLineText"), Prefab<InputFieldView>("Input"),
                Prefab<DropdownFieldView>("Dropdown"), Prefab<ToggleFieldView>("Toggle"), Prefab<ButtonFieldView>("Button"), Prefab<SpaceFieldView>("Space"),
            });
            fields.FieldViews.AddRange(new FieldView[] { Prefab<PickerFieldView>("Picker"), Prefab<Automation.AutomationParameterFieldView>("AutomationParameters") });
            SetProperty(view, "FieldPrefabs", fields);
            return view;
        }

        /// <summary>The CRS look-up popup: its window content and the item button its list is made of.</summary>
        public static CRSLookupView CRSLookupViewPrefab()
        {
            var view = Popup<CRSLookupView>("CRSLookup");
            SetProperty(view, "ItemTemplate", Button(null, "Item"));
            return view;
        }

        /// <summary>A scrolling list whose rows are copies of the item prefab.</summary>
        static RecyclingListView List<TItem>(Transform parent, string name) where TItem : RecyclingListViewItem
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent, false);
            ((IPlaceholderParts)go.AddComponent<ScrollRect>()).MakePlaceholderParts();
            var list = go.AddComponent<RecyclingListView>();
            list.ChildPrefab = Prefab<TItem>(name + "Item");
            return list;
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
        static T Popup<T>(string name) where T : Component
        {
            PlaceholderFill.LeaveUnset(typeof(PopupContent), "CustomWindow");
            var view = Prefab<T>(name);
            var content = view.gameObject.AddComponent<PopupContent>();
            SetProperty(content, "Transform", view.transform);
            SetProperty(content, "ID", name);
            if (view is MonoBehaviour) SetProperty(view, "PopupContent", content);
            return view;
        }

        static T Prefab<T>(string name) where T : Component
        {
            var go = PrefabAsset.Create(name, typeof(RectTransform));
            return go.GetComponent<T>() ?? go.AddComponent<T>();
        }

        static void SetProperty(object target, string property, object value) => Set(target, $"<{property}>k__BackingField", value);
    }
}
