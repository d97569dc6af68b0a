// The project scene's builder: the SceneContext with ProjectSceneInstallerPC and ProjectSceneInstallerAll, the XR and
// interactive modes' installers on their objects, the cameras, the scene's world objects and, on a canvas, the views
// that the installers bind from the hierarchy.
using UnityEngine;
using Zenject;

namespace Player
{
    public static partial class Scenes
    {
        /// <summary>The project scene of the PC edition.</summary>
        public static SceneContext ProjectScene()
        {
            var (context, canvas) = Scene<ProjectSceneInstallerPC>();
            context.gameObject.AddComponent<ProjectSceneInstallerAll>();
            // The XR and interactive modes' installers sit on their objects and bind into the scene's container.
            var xr = View<XRPlayer>(context.gameObject, "XRPlayer");
            var interactive = View<InteractiveCar>(context.gameObject, "Interactive");
            interactive.gameObject.AddComponent<InteractiveCharacter>();
            context.Installers = new MonoInstaller[] { xr.gameObject.AddComponent<XRModeInstaller>(), interactive.gameObject.AddComponent<InteractiveModeInstaller>() };
            // The map and its camera: the main camera is the map's ArcGIS camera.
            var map = View<Esri.HPFramework.HPRoot>(context.gameObject, "ArcGISMap");
            map.gameObject.AddComponent<Esri.ArcGISMapsSDK.Components.ArcGISMapComponent>();
            var camera = View<Camera>(map.gameObject, "Main Camera");
            camera.tag = "MainCamera";
            camera.gameObject.AddComponent<Esri.HPFramework.HPTransform>();
            camera.gameObject.AddComponent<Esri.ArcGISMapsSDK.Components.ArcGISCameraComponent>();
            camera.gameObject.AddComponent<Esri.ArcGISMapsSDK.Components.ArcGISLocationComponent>();
            camera.gameObject.AddComponent<VBArcGISCameraComponent>();
            camera.gameObject.AddComponent<VBArcGISCameraControllerComponent>();
            Set(camera.gameObject.AddComponent<MainCamera>(), "<Camera>k__BackingField", camera);
            camera.gameObject.AddComponent<OrbitCamera>();
            camera.gameObject.AddComponent<FocusCamera>();
            var overlay = View<Camera>(context.gameObject, "Overlay Camera");
            Set(overlay.gameObject.AddComponent<OverlayCamera>(), "<Camera>k__BackingField", overlay);

            var world = new GameObject("World");
            world.SetActive(false);
            View<Sun>(world, "Sun");
            View<PPVolume>(world, "PostProcessing");
            View<VALVIDEX.Utility.SmallFeaturesCullerSettings>(world, "SmallFeaturesCuller");
            View<ApplicationEvents>(world, "ApplicationEvents");
            View<NamedResources>(world, "NamedResources");
            View<ArGroundAnchorView>(world, "ArGroundAnchor");
            View<RuntimeGizmos.TransformGizmo>(world, "TransformGizmo");
            View<AreaMeasurementToolView>(world, "AreaMeasurementTool");
            View<BoxToolView>(world, "BoxTool");
            View<CylinderToolView>(world, "CylinderTool");
            View<PathToolView>(world, "PathTool");
            View<PolygonToolView>(world, "PolygonTool");

            canvas.AddComponent<MainCanvas>();
            View<WinDocky.PopupManager>(canvas, "PopupManager");
            View<SceneOverlayCanvas>(canvas, "SceneOverlay");
            View<MeasurementReferences>(canvas, "MeasurementReferences");
            View<ContextualInput>(canvas, "ContextualInput");
            View<SceneDropZone>(canvas, "SceneDropZone");
            View<ExportTimelineView>(canvas, "ExportTimeline");
            TogglePopup<FolderLocationPopup>(canvas, "FolderLocationPopup");
            TogglePopup<PreferencesPopup>(canvas, "PreferencesPopup");
            View<NotificationIconView>(canvas, "NotificationIcon");
            View<BimLinkVisualisationViewItem>(canvas, "BimLinkVisualisation");
            View<TooltipSystemView>(canvas, "TooltipSystem");
            View<TooltipUserInputPanel>(canvas, "TooltipUserInputPanel");
            // The project users window: its menu, installed on its own object as the window prefab is, and the add-user field.
            var usersMenu = View<InstallOnAwake>(canvas, "ProjectUsersMenu");
            usersMenu.Installers = new MonoInstaller[] { usersMenu.gameObject.AddComponent<ProjectUsersMenuInstaller>() };
            var usersList = usersMenu.gameObject.AddComponent<SelectableMenuDeets>();
            // Its list's rows are copies of the menu item, which the menu sizes as its template.
            SetProperty(usersList, "RecyclingListView", List<RecyclingListViewItem>(usersMenu.transform, "ListView"));
            usersList.RecyclingListView.ChildPrefab.gameObject.AddComponent<Deets.ItemView>();
            SetProperty(usersList, "TemplateItem", usersList.RecyclingListView.ChildPrefab.gameObject.AddComponent<SelectableMenuItemView>());
            View<Lorsania.Builder.AddProjectUserField>(usersMenu.gameObject, "AddProjectUserField");
            // The window's parts hold parts of their own (the sort tabs' toggles, the list's rows): filled a level deeper each pass.
            for (var i = 0; i < 3; i++) Placeholders.FillHierarchy(usersMenu.gameObject);
            View<UndoRedoButtons>(canvas, "UndoRedoButtons");
            // The hierarchy panel: its list's rows are hierarchy items.
            var hierarchy = View<HierarchyViewPC>(canvas, "Hierarchy");
            Set(hierarchy, "<ListView>k__BackingField", List<HierarchyViewItemPC>(hierarchy.transform, "List"));
            PopupFactory<CustomHierarchyViewFactory>(canvas, "CustomHierarchyPopups", Popup<CustomHierarchyView>("CustomHierarchyView"));
            View<ExitProjectView>(canvas, "ExitProject");
            PopupFactories(canvas);
            // The project menu bar with its installer (the bar and the update-project controller), and the update-project popup.
            var menuBar = View<ProjectMenuBarView>(canvas, "ProjectMenuBar");
            AddInstaller(context, menuBar.gameObject.AddComponent<ProjectMenuBarViewInstaller>());
            PopupFactory<UpdateProjectViewFactory>(canvas, "UpdateProjectPopup", Popup<UpdateProjectView>("UpdateProjectView"));
            // The programme menu with its installer (the menu and its controller), and the create-programme popup.
            var programmeMenu = View<ProgrammeMenuView>(canvas, "ProgrammeMenu");
            AddInstaller(context, programmeMenu.gameObject.AddComponent<ProgrammeMenuViewInstaller>());
            // The programme tree with its installer: its list's rows are programme items.
            var programmeTree = View<ProgrammeView>(canvas, "ProgrammeView");
            Set(programmeTree, "<ListView>k__BackingField", List<ProgrammeViewItem>(programmeTree.transform, "List"));
            AddInstaller(context, programmeTree.gameObject.AddComponent<ProgrammeViewInstaller>());
            PopupFactory<CreateProgrammeViewFactory>(canvas, "CreateProgrammePopup", Popup<CreateProgrammeView>("CreateProgrammeView"));
            // The selection inspector, installed on its own object as the window prefab is (the data providers and the
            // inspector's controller), with the resource views its installer binds from its hierarchy.
            var inspectorWindow = View<InstallOnAwake>(canvas, "SelectionInspector");
            inspectorWindow.Installers = new MonoInstaller[] { inspectorWindow.gameObject.AddComponent<SelectionInspectorInstaller>() };
            var inspector = inspectorWindow.gameObject.AddComponent<InspectorView>();
            // Its tab is the docking layout's, which this scene does not hold; the view itself does not use it.
            PlaceholderFill.LeaveUnset(typeof(InspectorView), "TabContent");
            // Its panels' fields are copies of the field templates of its list.
            var inspectorFields = ScriptableObject.CreateInstance<Deets.FieldViewList>();
            SetProperty(inspectorFields, "LabelledFieldView", Prefab<Deets.LabelledFieldView>("Label"));
            SetProperty(inspectorFields, "FieldViews", new System.Collections.Generic.List<Deets.FieldView> { Prefab<Deets.TextFieldView>("Text"), Prefab<Deets.InputFieldView>("Input"),
                Prefab<Deets.VectorFieldView>("Vector"), Prefab<Deets.ButtonListFieldView>("ButtonList"), Prefab<Deets.BinaryToggleField>("BinaryToggle"), Prefab<Deets.ToggleFieldView>("Toggle"),
                Prefab<Deets.DropdownFieldView>("Dropdown"), Prefab<Deets.ButtonFieldView>("Button") });
            SetProperty(inspector, "FieldViewList", inspectorFields);
            var inspectorItem = Prefab<Deets.ItemView>("InspectorItem");
            SetProperty(inspectorItem, "FixedFields", new System.Collections.Generic.List<Deets.FieldView>());
            SetProperty(inspectorItem, "DynamicFieldParents", new System.Collections.Generic.List<RectTransform> { (RectTransform)inspectorItem.transform });
            SetProperty(inspector, "ItemViewTemplate", inspectorItem);
            View<TELSANIA.Resources.ResourceMountPointPickerView>(inspectorWindow.gameObject, "ResourceMountPointPicker");
            View<TELSANIA.Resources.ResourcesAdvancedView>(inspectorWindow.gameObject, "ResourcesAdvanced");
            View<ResourcesTemplateAdvancedView>(inspectorWindow.gameObject, "ResourcesTemplateAdvanced");
            for (var i = 0; i < 3; i++) Placeholders.FillHierarchy(inspectorWindow.gameObject);
            // The world and the canvas sit under the context's object, so they are active, as a loaded scene's objects
            // are, while the context installs.
            foreach (var root in new[] { world, canvas }) { root.transform.SetParent(context.transform, false); root.SetActive(true); }
            return Wake(context, context.gameObject);
        }

        /// <summary>A sub-installer on one of the scene's objects, run by the scene's context after those it has.</summary>
        static void AddInstaller(SceneContext context, MonoInstaller installer) =>
            context.Installers = new System.Collections.Generic.List<MonoInstaller>(context.Installers) { installer };

        /// <summary>A popup opened by a toggle: the wrapper's toggle popup, its toggle and its content's prefab.</summary>
        static T TogglePopup<T>(GameObject parent, string name) where T : Component
        {
            var wrapper = View<T>(parent, name);
            var popup = View<WinDocky.TogglePopupContent>(wrapper.gameObject, "Toggle");
            Set(popup, "<Toggle>k__BackingField", popup.gameObject.AddComponent<UnityEngine.UI.Toggle>());
            var content = PrefabAsset.Create(name + "Content", typeof(RectTransform)).AddComponent<WinDocky.PopupContent>();
            Set(content, "<ID>k__BackingField", name);
            Set(content, "<Transform>k__BackingField", content.transform);
            Set(popup, "<Prefab>k__BackingField", content);
            Set(wrapper, "<Target>k__BackingField", popup);
            return wrapper;
        }
    }
}
