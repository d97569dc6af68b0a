// The project scene's builder: the SceneContext with ProjectSceneInstallerPC and ProjectSceneInstallerAll, the XR and
// interactive modes' installers on their objects, the cameras, the scene's world objects and, on a canvas, the views
// that the installers bind from the hierarchy.
using System.Linq;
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
            var character = interactive.gameObject.AddComponent<InteractiveCharacter>();
            // Each interactive's prefab (the car with its rigidbody, the character with its controller) lies under it, hidden until it
            // is dropped, so it stands where the interactive is dropped.
            var car = View<Rigidbody>(interactive.gameObject, "Car");
            Set(interactive, "<Prefab>k__BackingField", car.gameObject);
            Set(interactive, "<Rigidbody>k__BackingField", car);
            var walker = View<StarterAssets.ThirdPersonController>(interactive.gameObject, "Character");
            Set(character, "<Prefab>k__BackingField", walker.gameObject);
            Set(character, "<ThirdPersonController>k__BackingField", walker);
            car.gameObject.SetActive(false);
            walker.gameObject.SetActive(false);
            context.Installers = new MonoInstaller[] { xr.gameObject.AddComponent<XRModeInstaller>(), interactive.gameObject.AddComponent<InteractiveModeInstaller>() };
            // The map and its camera: the main camera is the map's ArcGIS camera (the GIS layer controller adds its ArcGIS components).
            var map = View<Esri.HPFramework.HPRoot>(context.gameObject, "ArcGISMap");
            var camera = View<Camera>(map.gameObject, "Main Camera");
            camera.tag = "MainCamera";
            camera.gameObject.AddComponent<Esri.HPFramework.HPTransform>();
            Set(camera.gameObject.AddComponent<MainCamera>(), "<Camera>k__BackingField", camera);
            camera.gameObject.AddComponent<OrbitCamera>();
            Set(camera.gameObject.AddComponent<FocusCameraPC>(), "<Camera>k__BackingField", camera);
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
            // The path tool's view draws the path with its path renderer, a mesh renderer's; its collider lies on the Ignore Raycast
            // layer that the scene's rays skip, so the path being drawn is not hit under the pointer.
            var pathRenderer = View<VALVIDEX.PathRenderer>(world.GetComponentInChildren<PathToolView>(true).gameObject, "PathRenderer");
            SetProperty(world.GetComponentInChildren<PathToolView>(true), "PathRenderer", pathRenderer);
            SetProperty(pathRenderer, "Renderer", pathRenderer.gameObject.AddComponent<MeshRenderer>());
            SetProperty(pathRenderer, "Collider", View<MeshCollider>(pathRenderer.gameObject, "Collider"));
            pathRenderer.Collider.gameObject.layer = 2;
            // The zone tools' views hold their polygon shapes with the shapes' parts (filled a level deeper each pass).
            foreach (var zoneView in world.GetComponentsInChildren<BasePolygonToolView>(true)) for (var i = 0; i < 3; i++) Placeholders.FillHierarchy(zoneView.gameObject);

            canvas.AddComponent<MainCanvas>();
            PopupWindows(canvas);
            View<SceneOverlayCanvas>(canvas, "SceneOverlay");
            View<MeasurementReferences>(canvas, "MeasurementReferences");
            // The typed-distance box that follows the pointer lets the pointer's clicks through to the scene.
            View<ContextualInput>(canvas, "ContextualInput").gameObject.AddComponent<CanvasGroup>().blocksRaycasts = false;
            View<SceneDropZone>(canvas, "SceneDropZone");
            View<ExportTimelineView>(canvas, "ExportTimeline");
            TogglePopup<FolderLocationPopup>(canvas, "FolderLocationPopup");
            TogglePopup<PreferencesPopup>(canvas, "PreferencesPopup");
            View<NotificationIconView>(canvas, "NotificationIcon");
            View<BimLinkVisualisationViewItem>(canvas, "BimLinkVisualisation");
            View<TooltipSystemView>(canvas, "TooltipSystem");
            View<TooltipUserInputPanel>(canvas, "TooltipUserInputPanel");
            // The project users window: its menu, installed on its own object as the window prefab is, and the add-user field (a row
            // of the window's top: the user's name, permission and Add side by side).
            Row(MenuWindow(canvas, "ProjectUsersMenu", typeof(ProjectUsersMenuInstaller), window => View<Lorsania.Builder.AddProjectUserField>(window, "AddProjectUserField"))
                .GetComponentInChildren<Lorsania.Builder.AddProjectUserField>(true), 0, 1, "AddUserInput", "PermissionDropdown", "AddUserButton");
            // The undo and redo buttons side by side in their cell.
            Row(View<UndoRedoButtons>(canvas, "UndoRedoButtons"), 0, 1, "UndoButton", "RedoButton");
            // The full-screen pointer receiver that hands the scene's clicks and drags to the pointer manager (behind the windows), and the marquee box (on the canvas, whose rect it measures).
            // It is the scene's drop zone, whose click-drop (which hands the selection to the drop zone on a left click: a new marker, a
            // resource or an interactive is placed where it lands) takes the click first, before the pointer manager sees it.
            var pointerReceiver = (RectTransform)canvas.GetComponentInChildren<SceneDropZone>(true).transform;
            pointerReceiver.gameObject.AddComponent<VALVIDEX.ClickDropHandler>();
            pointerReceiver.gameObject.AddComponent<PointerManagerView>();
            (pointerReceiver.anchorMin, pointerReceiver.anchorMax, pointerReceiver.sizeDelta) = (Vector2.zero, Vector2.one, Vector2.zero);
            pointerReceiver.SetAsFirstSibling();
            // The marquee's image lies in its selection box, shown only while a marquee is drawn.
            var marquee = canvas.AddComponent<MarqueeSelectorView>();
            SetProperty(marquee, "SelectionBox", View<RectTransform>(canvas, "SelectionBox"));
            SetProperty(marquee, "MarqueeImages", new[] { View<UnityEngine.UI.Image>(marquee.SelectionBox.gameObject, "MarqueeImage") });
            // The hierarchy panel: its list's rows are hierarchy items.
            var hierarchy = View<HierarchyViewPC>(canvas, "Hierarchy");
            Set(hierarchy, "<ListView>k__BackingField", List<HierarchyViewItemPC>(hierarchy.transform, "List"));
            // A row's name lies on its selection toggle, beside its arrow and eye and its buttons; its drop zones are the row's and
            // take the pointer only while a row is dragged.
            var hierarchyRow = (HierarchyViewItemPC)hierarchy.ListView.ChildPrefab;
            PlaceholderFill.LeaveUnset(typeof(ItemDropZoneHandler<HierarchyViewItemPC>), "_item");
            Placeholders.FillHierarchy(hierarchyRow.gameObject);
            hierarchyRow.Name.transform.SetParent(hierarchyRow.SelectionToggle.transform, false);
            SideBySide(hierarchyRow, ("ExpansionToggle", 10), ("VisibilityToggle", 10), ("SelectionToggle", 40), ("CustomHierarchyToggle", 10), ("OpacityToggle", 10),
                ("TerrainCuttingToggle", 10), ("DeleteButton", 5), ("ReloadButton", 5));
            foreach (var zone in new[] { hierarchyRow.UpperDropzone, hierarchyRow.LowerDropzone }) { Set(zone, "_item", hierarchyRow); zone.IsEnabled = false; }
            PopupFactory<CustomHierarchyViewFactory>(canvas, "CustomHierarchyPopups", Popup<CustomHierarchyView>("CustomHierarchyView"));
            // The exit menu: its reload, back-to-menu and exit buttons side by side in its cell.
            Row(View<ExitProjectView>(canvas, "ExitProject"), 0, 1, "ReloadProjectButton", "BackToMainMenuButton", "ExitButton");
            PopupFactories(canvas);
            // The project menu bar with its installer (the bar and the update-project controller), and the update-project popup.
            var menuBar = View<ProjectMenuBarView>(canvas, "ProjectMenuBar");
            AddInstaller(context, menuBar.gameObject.AddComponent<ProjectMenuBarViewInstaller>());
            PopupFactory<UpdateProjectViewFactory>(canvas, "UpdateProjectPopup", NumberFields(Popup<UpdateProjectView>("UpdateProjectView"), TMPro.TMP_InputField.ContentType.DecimalNumber,
                "LatitudeInput", "LongitudeInput", "GridOffsetXInput", "GridOffsetYInput", "GridOffsetZInput"));
            // The programme menu with its installer (the menu and its controller), and the create-programme popup.
            var programmeMenu = View<ProgrammeMenuView>(canvas, "ProgrammeMenu");
            AddInstaller(context, programmeMenu.gameObject.AddComponent<ProgrammeMenuViewInstaller>());
            // Its Create and Load side by side in its cell (no programme open), or its Remove, Refresh, Export and Import (one open).
            Row(programmeMenu, 0, 1, "CreateProgrammeButton", "LoadProgrammeButton");
            Row(programmeMenu, 0, 1, "RemoveProgrammeButton", "RefreshProgrammeButton", "ExportProgrammeButton", "ImportProgrammeButton");
            // The programme tree with its installer: its list's rows are programme items.
            var programmeTree = View<ProgrammeView>(canvas, "ProgrammeView");
            Set(programmeTree, "<ListView>k__BackingField", List<ProgrammeViewItem>(programmeTree.transform, "List"));
            // A row's selection button lies behind it; over it its arrow, eye, name, rename button, ID and dates.
            var programmeRow = (ProgrammeViewItem)programmeTree.ListView.ChildPrefab;
            SideBySide(programmeRow, ("SelectionButton", 100));
            programmeRow.SelectionButton.transform.SetAsFirstSibling();
            SideBySide(programmeRow, ("ExpansionToggle", 10), ("VisibilityToggle", 10), ("NameInput", 40), ("EditNameButton", 10), ("Id", 15), ("Date", 15));
            AddInstaller(context, programmeTree.gameObject.AddComponent<ProgrammeViewInstaller>());
            // The create-programme popup is the size of its window's content: its name and task count, its start and end dates with
            // their calendar buttons, and its Accept and Cancel, each pair side by side in a row, one row below another.
            var createProgramme = NumberFields(Popup<CreateProgrammeView>("CreateProgrammeView"), TMPro.TMP_InputField.ContentType.IntegerNumber, "TasksInput");
            ((RectTransform)createProgramme.transform).sizeDelta = new Vector2(400, 160);
            Rows(createProgramme, new[] { "ProgrammeNameInput", "TasksInput" }, new[] { "StartDateText", "StartDateCalendarButton", "EndDateText", "EndDateCalendarButton" }, new[] { "AcceptButton", "CancelButton" });
            PopupFactory<CreateProgrammeViewFactory>(canvas, "CreateProgrammePopup", createProgramme);
            // The active task's budget, PDS fields, BIM links and relationships panels, each installed on its own object as its
            // window prefab is; their rows are copies of a multi-value row whose values are input labels. The PDS filter popup.
            // A row's parent row is set when it is added under one (the three link groups are rows without one).
            PlaceholderFill.LeaveUnset(typeof(TBNodeItem), "Parent");
            var taskInfoRow = Prefab<TBNodeItemMultiValue>("TaskInfoRow");
            SetProperty(taskInfoRow, "LabelTemplate", Prefab<TBInputLabel>("TaskInfoValue").gameObject);
            foreach (var (panelName, panelInstaller) in new[] { ("BudgetView", typeof(BudgetViewInstaller)), ("PdsView", typeof(PdsViewInstaller)), ("BimLinksView", typeof(BimLinksViewInstaller)),
                ("TaskRelationships", typeof(TaskRelationshipsViewInstaller)) })
            {
                var panel = View<InstallOnAwake>(canvas, panelName);
                panel.Installers = new MonoInstaller[] { (MonoInstaller)panel.gameObject.AddComponent(panelInstaller) };
                SetProperty(panelInstaller == typeof(BimLinksViewInstaller) ? (Component)panel.gameObject.AddComponent<BimLinksView>() : panel.gameObject.AddComponent<DynamicInfoView>(), "TemplateItem", taskInfoRow);
                for (var i = 0; i < 3; i++) Placeholders.FillHierarchy(panel.gameObject);
            }
            // The BIM links panel's three groups one below another, each its dropdown (its arrow, toggle and name side by side) beside
            // its editor (its buttons side by side, the add/edit icon on its button).
            var bimLinks = canvas.GetComponentInChildren<BimLinksView>(true);
            bimLinks.SearchSetLinksEditor.AddEditLinkIcon.transform.SetParent(bimLinks.SearchSetLinksEditor.EditorButton.transform, false);
            bimLinks.ManualLinksEditor.AddEditLinkIcon.transform.SetParent(bimLinks.ManualLinksEditor.AddButton.transform, false);
            Rows(bimLinks, new[] { "SearchSetDropdown", "SearchSetLinksEditor" }, new[] { "ManualDropdown", "ManualLinksEditor" }, new[] { "IFCDropdown", "IFCLinksEditor" });
            // A group's rows lie one below another in its container, below its own row; a row's toggle, label and values side by side in
            // equal widths, whatever their texts.
            foreach (var dropdown in new[] { bimLinks.SearchSetDropdown, bimLinks.ManualDropdown, bimLinks.IFCDropdown }) GroupRows(dropdown);
            taskInfoRow.gameObject.AddComponent<UnityEngine.UI.HorizontalLayoutGroup>();
            taskInfoRow.LabelTemplate.GetComponent<TBInputLabel>().MakePlaceholderParts();
            Stretched(taskInfoRow);
            foreach (var child in taskInfoRow.LabelTemplate.GetComponentsInChildren<RectTransform>(true).Skip(1)) WinDocky.UIExtensions.SetStretched(child);
            foreach (var part in new[] { taskInfoRow.Toggle.gameObject, taskInfoRow.LabelField.gameObject, taskInfoRow.LabelTemplate })
            {
                var share = part.AddComponent<UnityEngine.UI.LayoutElement>();
                (share.layoutPriority, share.preferredWidth, share.flexibleWidth) = (2, 0, 1);
            }
            Row(bimLinks.SearchSetLinksEditor, 0, 1, "SelectButton", "EditorButton");
            Row(bimLinks.ManualLinksEditor, 0, 1, "AddButton", "CancelButton", "DeleteButton", "AcceptButton", "BehaviorTypeDropdown", "SelectButton");
            PopupFactory<PDSFilterViewFactory>(canvas, "PDSFilterPopup", Popup<PDSFilterView>("PDSFilterView"));
            // The sequence export's progress popup: its header, its progress slider beside its percentage, its estimate and its Cancel
            // in rows one below another.
            var recording = Popup<SequenceRecordingView>("SequenceRecordingView");
            Rows(recording, new[] { "HeaderLabel" }, new[] { "ProgressSlider", "ProgressLabel" }, new[] { "EstimateLabel" }, new[] { "CancelButton" });
            // Its slider's range is the percentage it is fed (0..100); only its Cancel stops the export, so a click beside it does not
            // close it and its window shows no close button.
            recording.ProgressSlider.maxValue = 100;
            SetProperty(recording.PopupContent, "CloseOnBlockerClick", false);
            PopupFactory<SequenceRecordingViewFactory>(canvas, "SequenceRecordingPopup", recording);
            // The calendar popup that picks a date (the timelines' view range); its copies are injected when they wake.
            var calendar = Popup<Lorsania.CalendarView>("CalendarView");
            calendar.gameObject.AddComponent<ZenAutoInjecter>();
            // Its year and month, each between its arrows, along its top; below them the date picked (the range's start and end, each
            // its button beside its date, in its place for a range); the days in a grid of weeks; Accept and Cancel along its bottom.
            // It is the size of its window's content. A toggle button's on and off graphics lie on its button, as its tint's target does.
            ((RectTransform)calendar.transform).sizeDelta = new Vector2(400, 160);
            Row(calendar, 0.9f, 1, "PrevYearButton", "CurrentCalendarYearText", "NextYearButton", "PrevMonthButton", "CurrentCalendarMonthText", "NextMonthButton");
            calendar.CurrentSelectedDateText.transform.SetParent(calendar.NonRangeContentRoot.transform, false);
            foreach (var part in new Component[] { calendar.StartDateButton, calendar.StartDateText, calendar.EndDateButton, calendar.EndDateText }) part.transform.SetParent(calendar.RangeContentRoot.transform, false);
            Row(calendar, 0.8f, 0.9f, "NonRangeContentRoot"); Row(calendar, 0.8f, 0.9f, "RangeContentRoot");
            Row(calendar.RangeContentRoot.transform, 0, 1, "StartDateButton", "StartDateText", "EndDateButton", "EndDateText");
            Row(calendar, 0.1f, 0.8f, "ContentRoot"); Row(calendar, 0, 0.1f, "AcceptButton", "CancelButton");
            var days = calendar.ContentRoot.gameObject.AddComponent<UnityEngine.UI.GridLayoutGroup>();
            (days.constraint, days.constraintCount, days.cellSize) = (UnityEngine.UI.GridLayoutGroup.Constraint.FixedColumnCount, 7, new Vector2(400 / 7f, 160 * 0.7f / 6));
            Stretched(calendar.CalendarViewItemTemplate);
            foreach (var toggle in new[] { calendar.StartDateButton, calendar.EndDateButton, calendar.CalendarViewItemTemplate.Button })
                foreach (var graphic in new[] { toggle.OnGraphic, toggle.OffGraphic }) graphic.transform.SetParent(toggle.Button.transform, false);
            PopupFactory<Lorsania.CalendarViewFactory>(canvas, "CalendarPopup", calendar);
            // The toggle that keeps the task and stream timelines in step.
            View<TimelineSyncToggle>(canvas, "TimelineSyncToggle");
            // The scene view state's toggles: All, 4D and the scene filter.
            View<SceneViewStateToggleAll>(canvas, "SceneViewStateAll"); View<SceneViewStateToggle4D>(canvas, "SceneViewState4D"); View<SceneViewStateToggleSceneFilter>(canvas, "SceneViewStateSceneFilter");
            // The materials' global setting: BIM materials drawn double-sided.
            var doubleSided = View<DoubleSidedMaterialsToggle>(canvas, "DoubleSidedMaterialsToggle");
            Set(doubleSided, "<UseTwoSidedBimMaterials>k__BackingField", View<Deets.BinaryToggleField>(doubleSided.gameObject, "UseTwoSidedBimMaterials"));
            for (var i = 0; i < 3; i++) Placeholders.FillHierarchy(doubleSided.gameObject);
            // Its binary toggle's halves side by side, as an inspector's are.
            Row(doubleSided.UseTwoSidedBimMaterials, 0, 1, "Toggle/_onToggle", "Toggle/_offToggle");
            // The library and project resources, automations, materials, local import, view states, sequences and XR views
            // windows; the BIM 360 and Brimeto import windows with their import icons and bread crumb (on a child: signed out,
            // the crumb is switched off, not the window with its Sign In).
            foreach (var (name, installer) in new[] { ("LibraryResourcesMenu", typeof(LibraryResourcesMenuInstaller)), ("ProjectResourcesMenu", typeof(ProjectResourcesMenuInstaller)),
                ("AutomationsMenu", typeof(AutomationsMenuInstaller)), ("MaterialsMenu", typeof(MaterialsMenuInstaller)), ("LocalImportMenu", typeof(LocalImportMenuInstaller)),
                ("ViewStatesMenu", typeof(ViewStatesMenuInstaller)), ("SequencesMenu", typeof(SequencesMenuInstaller)), ("XRViewsMenu", typeof(ARMenuInstaller)) })
                MenuWindow(canvas, name, installer);
            // The XR editor's image targets window (its Add Image Target action puts a new marker in the selection).
            MenuWindow(canvas, "LocationMarkersMenu", typeof(LocationMarkerMenuInstaller));
            // The crumb's items, copies of its item template, lie side by side in its row; the template has its label and button
            // (a copy made while its window is hidden does not wake to make them).
            foreach (var (name, installer) in new[] { ("BimImportMenu", typeof(BimImportMenuInstaller)), ("BrimetoImportMenu", typeof(BrimetoImportMenuInstaller)) })
            {
                var crumb = MenuWindow(canvas, name, installer, window =>
                {
                    SetProperty(window.GetComponent(installer), "ImportMenuIcons", new ImportMenuIcons { Folder = new Deets.TextureFieldData(), File = new Deets.TextureFieldData() });
                    View<ImportBreadCrumb>(window, "BreadCrumb");
                }).GetComponentInChildren<ImportBreadCrumb>(true);
                crumb.gameObject.AddComponent<UnityEngine.UI.HorizontalLayoutGroup>();
                Stretched(crumb.TemplateItem);
            }
            // The sky's toggle opens the skybox view, the asset references' prefab (built with the project context).
            var sky = View<SkyboxViewToggle>(canvas, "SkyboxViewToggle");
            Set(sky, "<Toggle>k__BackingField", View<UnityEngine.UI.Toggle>(sky.gameObject, "Toggle"));
            // Its popup opens on the canvas, as the other toggle popups do (inside its cell the toggle could not close it).
            Set(sky, "<Parent>k__BackingField", canvas.transform);
            // The XR mode's toggle on the toolbar.
            View<TBToggle>(canvas, "XRModeToggle").gameObject.AddComponent<XRModeToggle>();
            // The interactive mode's character and car toggles.
            View<InteractiveCharacterToggle>(canvas, "InteractiveCharacterToggle");
            View<InteractiveCarToggle>(canvas, "InteractiveCarToggle");
            // The map layers panel with its installer (the view and its controller); the scene's named resources hold the
            // base maps' images, as Reset fills them when the component is added.
            typeof(NamedResources).GetMethod("Reset", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(world.GetComponentInChildren<NamedResources>(true), null);
            var gisLayers = View<GisLayerView>(canvas, "GisLayers");
            AddInstaller(context, gisLayers.gameObject.AddComponent<GisLayerViewInstaller>());
            for (var i = 0; i < 3; i++) Placeholders.FillHierarchy(gisLayers.gameObject);
            // Its parts lie in rows one below another, its layers' list at the bottom: a slider beside its input, the quality's label
            // between its arrows, a binary toggle's halves side by side.
            Rows(gisLayers, new[] { "BaseMapImage", "BaseMapLayerDropdown" }, new[] { "GlobalImageryOpacitySlider" }, new[] { "BaseMapOpacitySlider" }, new[] { "QualityToggle" },
                new[] { "OsmBuildingsToggle", "Google3dTilesToggle" }, new[] { "HeightToggle", "NormalToggle" }, new[] { "PickFileButton", "PickUrlButton" }, new[] { "ContentRoot" });
            foreach (var slider in new Component[] { gisLayers.GlobalImageryOpacitySlider, gisLayers.BaseMapOpacitySlider }) Row(slider, 0, 1, "Slider", "InputField");
            Row(gisLayers.QualityToggle, 0, 1, "LeftButton", "Label", "RightButton");
            foreach (var toggle in new Component[] { gisLayers.OsmBuildingsToggle, gisLayers.Google3dTilesToggle, gisLayers.HeightToggle, gisLayers.NormalToggle }) Row(toggle, 0, 1, "Toggle/_onToggle", "Toggle/_offToggle");
            // The layers' rows lie one below another in their list, a row's name, arrows, edit and delete buttons, eye and opacity side by side.
            gisLayers.ContentRoot.gameObject.AddComponent<UnityEngine.UI.VerticalLayoutGroup>();
            Row(gisLayers.ItemTemplate, 0, 1, "NameInput", "UpButton", "DownButton", "EditButton", "DeleteButton", "VisibilityToggle", "OpacitySlider");
            // The task inspector, installed on its own object as its window prefab is.
            var taskInspector = View<InstallOnAwake>(canvas, "TaskInspector");
            taskInspector.Installers = new MonoInstaller[] { taskInspector.gameObject.AddComponent<TaskInspectorInstaller>() };
            var inspectorView = taskInspector.gameObject.AddComponent<InspectorView>();
            // The docking layout (Scenes.Docking.cs); the task inspector's tab sits in a docking panel of its own there, in the scene
            // view's top left cell (below the toolbar's second row's first cell, right of the list windows' column), where no docked
            // window reaches (the XR view editor docks right of x 1168, the sequence editor along the bottom below y 293), behind the
            // layout's windows (a floating window over it hides it) and its maximised panel: the inspector is its content, which the
            // panel and Maximise move.
            var docking = Docking(canvas, new WinDocky.TabContent[0]);
            SetProperty(inspectorView, "TabContent", View<WinDocky.TabContent>(DockPanel(Place(View<RectTransform>(docking.gameObject, "Panel"), 470, 750, 100, 100).gameObject).gameObject, "TaskInspectorTab"));
            inspectorView.TabContent.transform.parent.SetAsFirstSibling();
            SetProperty(inspectorView.TabContent, "Transform", taskInspector.transform);
            // The panel template sits under a hidden parent; the task panel is the inspector's one object inspector.
            InspectorColumn(inspectorView);
            SetProperty(inspectorView, "PanelTemplate", InspectorPanel(View<InspectorViewPanel>(View<RectTransform>(taskInspector.gameObject, "Templates").gameObject, "PanelTemplate")));
            var taskPanel = View<TaskInspectorPanel>(taskInspector.gameObject, "TaskPanel");
            Set(taskPanel, "_name", "Task");
            SetProperty(taskPanel, "Transform", taskPanel.transform);
            SetProperty(inspectorView, "ObjectInspectors", new ObjectInspectorPanel[] { taskPanel });
            for (var i = 0; i < 3; i++) Placeholders.FillHierarchy(taskInspector.gameObject);
            // The task timeline (Gantt) window, installed on its own object as its prefab is: the timeline's and the task
            // timeline's installers, its scrollbar, filter settings and popup, the label and bar lists, the creation track and
            // the mode toggles.
            var gantt = View<InstallOnAwake>(canvas, "TaskTimeline");
            gantt.Installers = new MonoInstaller[] { gantt.gameObject.AddComponent<TimelineInstaller>(), gantt.gameObject.AddComponent<TaskTimelineInstaller>() };
            View<HorizontalMinMaxScrollbar>(gantt.gameObject, "Scrollbar");
            View<TaskFilterSettingsView>(gantt.gameObject, "FilterSettings");
            View<VALVIDEX.Programme.UI.TimelinePopup>(gantt.gameObject, "Popup");
            var ganttLabels = View<TaskTimelineLabelsView>(gantt.gameObject, "Labels");
            SetProperty(ganttLabels, "RecyclingList", List<TaskTimelineLabelView>(ganttLabels.transform, "List"));
            // A label row's main button lies behind it, showing its selection (the name's click selects, the button has no click of
            // its own), the pointer passing it; over it its expand arrow, child count, name, rename and delete buttons side by
            // side. Its border and indent graphics take no pointer.
            var ganttRow = (TaskTimelineLabelView)ganttLabels.RecyclingList.ChildPrefab;
            SideBySide(ganttRow, ("MainButton", 100));
            ganttRow.MainButton.transform.SetAsFirstSibling();
            ganttRow.MainButton.gameObject.AddComponent<CanvasGroup>().blocksRaycasts = false;
            SideBySide(ganttRow, ("ChevronToggle", 10), ("ChildCountLabel", 10), ("Label", 50), ("RenameButton", 15), ("DeleteButton", 15));
            foreach (var graphic in new UnityEngine.UI.Graphic[] { ganttRow.BorderGraphic, ganttRow.IndentVisualMask }) graphic.raycastTarget = false;
            // The bars' list lies beside the labels' list, to its right (placed below); a bar row's parts (its bars, the edit preview
            // and its date label) lie over it.
            var ganttBars = View<TaskTimelineBarsView>(gantt.gameObject, "Bars");
            SetProperty(ganttBars, "RecyclingList", List<TaskTimelineBarView>(ganttBars.transform, "List"));
            Stretched(ganttBars.RecyclingList.ChildPrefab);
            View<TaskCreationTrack>(gantt.gameObject, "CreationTrack");
            View<TaskTimelineModeView>(gantt.gameObject, "Mode");
            // The button that brings the active task into the task timeline's view, its image taking the pointer.
            View<VALVIDEX.Programme.UI.TimelineFocusActiveTaskButton>(gantt.gameObject, "FocusActiveTask").gameObject.AddComponent<UnityEngine.UI.Image>();
            // The dropdown of the tasks the timeline shows: all, those of the scene filter or those of the BIM selection.
            View<VALVIDEX.Programme.UI.TimelineFilterModeView>(gantt.gameObject, "TimelineFilterMode");
            // The toggle of the timeline's non-working mode.
            View<VALVIDEX.Programme.UI.TimelineNonWorkingModeToggle>(gantt.gameObject, "NonWorkingMode");
            // The task timeline's time scale over the span it shows (its ticks' labels are copies of its template label).
            var ganttScale = View<TimeScaleView>(gantt.gameObject, "TimeScale");
            SetProperty(ganttScale.gameObject.AddComponent<ProjectTimeScaleView>(), "TimeScaleView", ganttScale);
            // The bars' scroll view pans (Shift+wheel, middle drag) and zooms (Control+wheel) the span through the scrollbar.
            var ganttRowScroll = View<AdvancedScrollRect>(gantt.gameObject, "RowScrollRect");
            ganttRowScroll.MakePlaceholderParts();
            SetProperty(ganttRowScroll, "Scrollbar", gantt.GetComponentInChildren<HorizontalMinMaxScrollbar>(true));
            SetProperty(gantt.GetComponentInChildren<TaskTimelineModeView>(true), "RowScrollRect", ganttRowScroll);
            for (var i = 0; i < 3; i++) Placeholders.FillHierarchy(gantt.gameObject);
            // Its parts lie in bands along its top, above its labels' list: the span's scrollbar, the searches, the filter buttons side
            // by side, the filter mode dropdown beside the non-working toggle and the focus button, the mode toggles (the layout toggle
            // where the create/move toggle shows while editing; a binary toggle's halves side by side), the time scale (its labels as
            // high as it) and below it the creation track over the scale's span (shown while editing). The mode view spans the window, its
            // vertical scrollbar along its right edge. Below them the labels' list fills the left half, the bars' list the rest up to the
            // scrollbar, a bar row beside its label row, under the time scale's and the creation track's span (the bars' dates).
            Row(gantt, 0.98f, 1, "Scrollbar");
            Row(gantt, 0.94f, 0.98f, "FilterSettings");
            Rows(gantt.GetComponentInChildren<TaskFilterSettingsView>(true), new[] { "TaskSearchInput", "ResourceSearchInput" }, new[] { "ResourceFilter", "BimLinkFilter", "LeafTaskFilter", "PDSFilterToggle" });
            Row(gantt, 0.92f, 0.94f, "TimelineFilterMode", "NonWorkingMode", "FocusActiveTask");
            Row(gantt, 0, 1, "Mode");
            var ganttMode = gantt.GetComponentInChildren<TaskTimelineModeView>(true);
            foreach (var toggle in new[] { "LayoutModeToggle", "CreateMoveToggle" }) Row(ganttMode, 0.9f, 0.92f, "EditTasksToggle", toggle, "TrimNormalizeToggle");
            foreach (var toggle in new Component[] { ganttMode.EditTasksToggle, ganttMode.LayoutModeToggle, ganttMode.CreateMoveToggle, ganttMode.TrimNormalizeToggle }) Row(toggle, 0, 1, "_onToggle", "_offToggle");
            WinDocky.UIExtensions.SetAnchorRect((RectTransform)ganttMode.VerticalScrollbar.transform, new Rect(0.95f, 0, 0.05f, 0.86f));
            Row(gantt, 0.88f, 0.9f, "TimeScale");
            Row(gantt, 0.86f, 0.88f, "CreationTrack");
            foreach (RectTransform part in new[] { ganttScale.transform, gantt.transform.Find("CreationTrack") }) (part.anchorMin, part.anchorMax) = (new Vector2(0.5f, part.anchorMin.y), new Vector2(0.95f, part.anchorMax.y));
            (ganttScale.TemplateLabel.rectTransform.anchorMin, ganttScale.TemplateLabel.rectTransform.anchorMax, ganttScale.TemplateLabel.rectTransform.sizeDelta) = (new Vector2(0.5f, 0), new Vector2(0.5f, 1), new Vector2(100, 0));
            WinDocky.UIExtensions.SetStretched((RectTransform)ganttLabels.transform);
            WinDocky.UIExtensions.SetAnchorRect((RectTransform)ganttLabels.RecyclingList.transform, new Rect(0, 0, 0.5f, 0.86f));
            WinDocky.UIExtensions.SetStretched((RectTransform)ganttBars.transform);
            WinDocky.UIExtensions.SetAnchorRect((RectTransform)ganttBars.RecyclingList.transform, new Rect(0.5f, 0, 0.45f, 0.86f));
            // The resource timeline window, installed on its own object as its prefab is: the timeline's and the resource
            // timeline's installers, its scrollbar, filter settings and popup, the label and row lists (a row's bars, its
            // keyframe diamonds and the preview diamond over them), the mode view and the keyframe apply, delete and
            // interpolation controls.
            var resourceTimeline = View<InstallOnAwake>(canvas, "ResourceTimeline");
            resourceTimeline.Installers = new MonoInstaller[] { resourceTimeline.gameObject.AddComponent<TimelineInstaller>(), resourceTimeline.gameObject.AddComponent<ResourceTimelineInstaller>() };
            View<HorizontalMinMaxScrollbar>(resourceTimeline.gameObject, "Scrollbar");
            View<TaskFilterSettingsView>(resourceTimeline.gameObject, "FilterSettings");
            View<VALVIDEX.Programme.UI.TimelinePopup>(resourceTimeline.gameObject, "Popup");
            var resourceLabels = View<ResourceTimelineLabelsView>(resourceTimeline.gameObject, "Labels");
            SetProperty(resourceLabels, "RecyclingList", List<ResourceTimelineLabelView>(resourceLabels.transform, "List"));
            // A label row's main button (a click selects its resource) and over it its read-only name, the pointer passing it, fill the
            // row's content root (hidden in a resource's blank rows).
            var resourceLabel = (ResourceTimelineLabelView)resourceLabels.RecyclingList.ChildPrefab;
            for (var i = 0; i < 3; i++) Placeholders.FillHierarchy(resourceLabel.gameObject);
            foreach (var part in new Component[] { resourceLabel.MainButton, resourceLabel.Label }) part.transform.SetParent(resourceLabel.MainContentRoot.transform, false);
            Stretched(resourceLabel).Label.gameObject.AddComponent<CanvasGroup>().blocksRaycasts = false;
            var resourceRows = View<ResourceTimelineRowsView>(resourceTimeline.gameObject, "Rows");
            SetProperty(resourceRows, "RecyclingList", List<ResourceTimelineRowView>(resourceRows.transform, "List"));
            var resourceRow = (ResourceTimelineRowView)resourceRows.RecyclingList.ChildPrefab;
            var rowKeyframes = View<ResourceKeyframeView>(resourceRow.gameObject, "Keyframes");
            SetProperty(rowKeyframes, "KeyframeSize", 8f);
            SetProperty(rowKeyframes, "InterpolationSize", 4f);
            SetProperty(resourceRow, "ResourceKeyframeView", rowKeyframes);
            SetProperty(resourceRow, "ResourceKeyframePreview", View<ResourceKeyframePreviewView>(resourceRow.gameObject, "Preview"));
            SetProperty(resourceRow.ResourceKeyframePreview, "KeyframeView", rowKeyframes);
            // A row's parts (its bars' graphic, keyframes and preview) lie over it.
            Stretched(resourceRow);
            View<ResourceTimelineModeView>(resourceTimeline.gameObject, "Mode");
            View<ResourceKeyframeApplyButtonView>(resourceTimeline.gameObject, "ApplyKeyframe");
            View<ResourceKeyframeDeleteButton>(resourceTimeline.gameObject, "DeleteKeyframe");
            View<ResourceKeyframeInterpolationToggle>(resourceTimeline.gameObject, "InterpolateKeyframes");
            for (var i = 0; i < 3; i++) Placeholders.FillHierarchy(resourceTimeline.gameObject);
            // The apply button's dropdown of other actions shows no option chosen (its placeholder), so picking one changes it.
            var applyActions = resourceTimeline.GetComponentInChildren<ResourceKeyframeApplyButtonView>(true).Dropdown;
            applyActions.placeholder = View<TMPro.TextMeshProUGUI>(applyActions.gameObject, "Placeholder");
            // Its parts lie in rows along its top (its scrollbar; the searches, filters and PDS toggle; the mode's toggles and
            // scrollbar; the keyframe's apply label, button and dropdown, delete and interpolation), its labels and rows below.
            TimelineRows(resourceTimeline, new[] { "Scrollbar" }, new[] { "FilterSettings" }, new[] { "Mode" }, new[] { "ApplyKeyframe", "DeleteKeyframe", "InterpolateKeyframes" });
            Row(resourceTimeline.GetComponentInChildren<TaskFilterSettingsView>(true), 0, 1, "TaskSearchInput", "ResourceSearchInput", "ResourceFilter", "BimLinkFilter", "LeafTaskFilter", "PDSFilterToggle");
            Row(resourceTimeline.GetComponentInChildren<ResourceTimelineModeView>(true), 0, 1, "ResourceIsolationToggle", "AnimationModeToggle", "VerticalScrollbar");
            Row(resourceTimeline.GetComponentInChildren<ResourceKeyframeApplyButtonView>(true), 0, 1, "ApplyButtonLabel", "ApplyButton", "Dropdown");
            // The stream (device) timeline window, installed on its own object as its prefab is: the timeline's installer set
            // for a stream timeline and the stream timeline's, its scrollbar, settings and popup, the label and row lists and the
            // playback controls.
            var streamTimeline = View<InstallOnAwake>(canvas, "StreamTimeline");
            var streamTimelineInstaller = streamTimeline.gameObject.AddComponent<TimelineInstaller>();
            SetProperty(streamTimelineInstaller, "IsStreamTimeline", true);
            streamTimeline.Installers = new MonoInstaller[] { streamTimelineInstaller, streamTimeline.gameObject.AddComponent<StreamTimelineInstaller>() };
            View<HorizontalMinMaxScrollbar>(streamTimeline.gameObject, "Scrollbar");
            View<StreamTimelineSettingsView>(streamTimeline.gameObject, "Settings");
            View<VALVIDEX.Programme.UI.TimelinePopup>(streamTimeline.gameObject, "Popup");
            var streamLabels = View<StreamTimelineLabelsView>(streamTimeline.gameObject, "Labels");
            SetProperty(streamLabels, "RecyclingList", List<StreamTimelineLabelView>(streamLabels.transform, "List"));
            // A label row's main button (a click selects its device) and over it its read-only name, the pointer passing it, fill the row.
            Stretched((StreamTimelineLabelView)streamLabels.RecyclingList.ChildPrefab).Label.gameObject.AddComponent<CanvasGroup>().blocksRaycasts = false;
            var streamRows = View<StreamTimelineRowsView>(streamTimeline.gameObject, "Rows");
            SetProperty(streamRows, "RecyclingList", List<StreamTimelineRowView>(streamRows.transform, "List"));
            // Its rows are injected when copied (the row prefab's auto injecter wakes first).
            var streamRow = PrefabAsset.Create("StreamRow", typeof(RectTransform));
            streamRow.AddComponent<ZenAutoInjecter>();
            streamRows.RecyclingList.ChildPrefab = streamRow.AddComponent<StreamTimelineRowView>();
            // It spans the list from its top as the list's rows do, its parts (its bars' graphic and keyframes) over it.
            FromTheTop((RectTransform)Stretched(streamRows.RecyclingList.ChildPrefab).transform);
            View<StreamTimelinePlaybackControlsView>(streamTimeline.gameObject, "PlaybackControls");
            // The ruler of the stream's date range, with the pick at the stream's time.
            View<VALVIDEX.Programme.UI.TimelineBoundsView>(streamTimeline.gameObject, "Bounds");
            // The focus camera (which follows a device) moves the main camera.
            SetProperty(camera.GetComponent<FocusCamera>(), "Camera", camera);
            for (var i = 0; i < 3; i++) Placeholders.FillHierarchy(streamTimeline.gameObject);
            // Its parts lie in rows along its top (its scrollbar, the stream's ruler, the playback controls), its labels and rows
            // below; the ruler's day labels stand on its foot, as high as its row, taking no pointer (they reach past its ends).
            TimelineRows(streamTimeline, new[] { "Scrollbar" }, new[] { "Bounds" }, new[] { "PlaybackControls" });
            var rulerLabel = streamTimeline.GetComponentInChildren<VALVIDEX.Programme.UI.TimelineBoundsView>(true).TemplateLabel.rectTransform;
            (rulerLabel.pivot, rulerLabel.sizeDelta) = (new Vector2(0.5f, 0), new Vector2(rulerLabel.sizeDelta.x, 2 * MenuPartHeight * 1000));
            rulerLabel.GetComponent<TMPro.TMP_Text>().raycastTarget = false;
            var playback = streamTimeline.GetComponentInChildren<StreamTimelinePlaybackControlsView>(true);
            Row(playback, 0.5f, 1, "DateButton", "DateButtonText", "LiveToggle", "PlayToggle", "RepeatToggle", "ReversePlaybackToggle");
            Row(playback, 0, 0.5f, "StartTimelineButton", "EndTimelineButton", "PreviousKeyframeButton", "NextKeyframeButton", "PlaybackSpeedText", "DecreaseSpeedButton", "IncreaseSpeedButton");
            // The selection inspector, installed on its own object as the window prefab is (the data providers and the
            // inspector's controller), with the resource views its installer binds from its hierarchy.
            var inspectorWindow = View<InstallOnAwake>(TabPrefab(docking, "SelectionInspectorTab", "457a44dd-1a92-41f9-abc6-1c044a991eeb").gameObject, "SelectionInspector");
            inspectorWindow.Installers = new MonoInstaller[] { inspectorWindow.gameObject.AddComponent<SelectionInspectorInstaller>() };
            // It fills its tab.
            WinDocky.UIExtensions.SetStretched((RectTransform)inspectorWindow.transform);
            var inspector = inspectorWindow.gameObject.AddComponent<InspectorView>();
            // Its tab content is the docking layout's tab it sits in.
            SetProperty(inspector, "TabContent", inspectorWindow.transform.parent.GetComponent<WinDocky.TabContent>());
            SetProperty(inspector, "PanelTemplate", InspectorPanel(Prefab<InspectorViewPanel>("PanelTemplate")));
            // Its panels' fields are copies of the field templates of its list.
            var inspectorFields = ScriptableObject.CreateInstance<Deets.FieldViewList>();
            SetProperty(inspectorFields, "LabelledFieldView", Prefab<Deets.LabelledFieldView>("Label"));
            SetProperty(inspectorFields, "FieldViews", new System.Collections.Generic.List<Deets.FieldView> { Prefab<Deets.TextFieldView>("Text"), Prefab<Deets.InputFieldView>("Input"),
                Prefab<Deets.VectorFieldView>("Vector"), Prefab<Deets.ButtonListFieldView>("ButtonList"), Prefab<Deets.ToggleFieldView>("Toggle"),
                Prefab<Deets.DropdownFieldView>("Dropdown"), Prefab<Deets.ButtonFieldView>("Button") });
            SetProperty(inspector, "FieldViewList", inspectorFields);
            // An item's fields lie one below another in it, the content its panel shows.
            var inspectorItem = Column(Prefab<Deets.ItemView>("InspectorItem"));
            SetProperty(inspectorItem, "Transform", inspectorItem.transform);
            SetProperty(inspectorItem, "FixedFields", new System.Collections.Generic.List<Deets.FieldView>());
            SetProperty(inspectorItem, "DynamicFieldParents", new System.Collections.Generic.List<RectTransform> { (RectTransform)inspectorItem.transform });
            SetProperty(inspector, "ItemViewTemplate", inspectorItem);
            // The task inspector's panels (the task's BIM link visualisation: its style, colours and Edit/Apply buttons) take the same
            // fields. Dropdowns of options with their chosen index (the style, a visibility set's quality) have a text placeholder.
            SetProperty(inspectorView, "FieldViewList", inspectorFields);
            SetProperty(inspectorView, "ItemViewTemplate", inspectorItem);
            var dropdownData = Prefab<Deets.DropdownFieldDataView>("DropdownData");
            SetProperty(dropdownData, "DropdownField", View<TMPro.TMP_Dropdown>(dropdownData.gameObject, "Dropdown"));
            dropdownData.DropdownField.MakePlaceholderParts();
            dropdownData.DropdownField.placeholder = View<TMPro.TextMeshProUGUI>(dropdownData.DropdownField.gameObject, "Placeholder");
            inspectorFields.FieldViews.Add(dropdownData);
            // The inspector's object selector fields (a resource's mount point, its path) and the picker popup they open, whose rows
            // are copies of a selectable menu item.
            inspectorFields.FieldViews.Add(Prefab<Deets.ObjectSelectorFieldView>("ObjectSelector"));
            // The inspector's sliders (a resource's distance along its path).
            inspectorFields.FieldViews.Add(Prefab<Deets.SliderFieldView>("Slider"));
            // The inspector's shape fields (an automation's outline), whose button starts the shape tool.
            inspectorFields.FieldViews.Add(Prefab<ShapeFieldView>("Shape"));
            // The inspector's distance fields in the user's units (an automation's parameter in metres), its thumbnails and videos (a
            // view state's, an alert's), its date pickers (a project time keyframe's) and its resource animation sliders.
            inspectorFields.FieldViews.AddRange(new Deets.FieldView[] { Prefab<Deets.InputMetresFieldView>("InputMetres"), Prefab<Deets.ImageFieldView>("Image"), Prefab<Deets.VideoFieldView>("Video"), Prefab<Deets.PickerFieldDataView>("PickerData"),
                Prefab<Deets.AnimationFieldView>("Animation") });
            // Its searchable dropdowns (a resource deployment's work zone), whose list's rows are copies of a dropdown item; its other
            // parts are in the template, as a copy under a closed header gets its options before it wakes.
            var searchable = Prefab<Deets.SearchableDropdownFieldView>("SearchableDropdown");
            SetProperty(searchable, "DropdownField", View<SearchableDropdown>(searchable.gameObject, "Dropdown"));
            var searchableList = List<SearchableDropdownItem>(searchable.DropdownField.transform, "List");
            Set(searchable.DropdownField, "_listView", searchableList);
            // The list is the on-top canvas, sorted over the dropdown's blocker while it shows, as a dropdown's list is.
            Set(searchable.DropdownField, "_onTopCanvas", searchableList.gameObject.AddComponent<Canvas>());
            searchableList.gameObject.AddComponent<UnityEngine.UI.GraphicRaycaster>();
            for (var i = 0; i < 3; i++) Placeholders.FillHierarchy(searchable.gameObject);
            // Its dropdown fills the field, its input (with its parts) and the input's placeholder over it but for a row-high square at its
            // right end, where its clear button lies; its list below it across its width, ten rows of the row height, as a dropdown's.
            var searchableDropdown = searchable.DropdownField.transform;
            foreach (var part in searchableDropdown.Find("_input").GetComponentsInChildren<RectTransform>(true).Append(searchableDropdown).Append(searchableDropdown.Find("_inputPlaceholder")))
                WinDocky.UIExtensions.SetStretched((RectTransform)part);
            foreach (var part in new[] { "_input", "_inputPlaceholder" }) ((RectTransform)searchableDropdown.Find(part)).offsetMax = new Vector2(-InspectorRowHeight, 0);
            var clear = (RectTransform)Stretched(searchableDropdown.Find("_clearButton"));
            (clear.anchorMin, clear.anchorMax, clear.pivot, clear.sizeDelta, clear.anchoredPosition) = (new Vector2(1, 0), Vector2.one, new Vector2(1, 0.5f), new Vector2(InspectorRowHeight, 0), Vector2.zero);
            var listRect = (RectTransform)searchableList.transform;
            (listRect.anchorMin, listRect.anchorMax, listRect.pivot, listRect.sizeDelta, listRect.anchoredPosition) = (Vector2.zero, Vector2.right, new Vector2(0.5f, 1), new Vector2(0, 10 * InspectorRowHeight), Vector2.zero);
            ((RectTransform)Stretched(searchableList.ChildPrefab).transform).sizeDelta = new Vector2(0, InspectorRowHeight);
            searchableList.GetComponent<UnityEngine.UI.ScrollRect>().scrollSensitivity = InspectorRowHeight;
            inspectorFields.FieldViews.Add(searchable);
            // The inspector's collapsible headers (a BIM property category): the chevron (its image taking the pointer) shows the child
            // container, whose rows are copies of the same field templates; the chevron a row high on top, the open container's rows one
            // below another under it, its labelled row as high as both (InspectorFieldRow).
            var header = Column(Prefab<Deets.HeaderFieldView>("Header"));
            var headerRows = new GameObject("Rows", typeof(RectTransform));
            headerRows.transform.SetParent(header.transform, false);
            var headerItem = Column(headerRows.AddComponent<Deets.ItemView>());
            SetProperty(headerItem, "FixedFields", new System.Collections.Generic.List<Deets.FieldView>());
            SetProperty(headerItem, "DynamicFieldParents", new System.Collections.Generic.List<RectTransform> { (RectTransform)headerRows.transform });
            var chevron = new GameObject("Chevron", typeof(RectTransform));
            chevron.transform.SetParent(header.transform, false);
            chevron.AddComponent<UnityEngine.UI.Image>();
            chevron.AddComponent<UnityEngine.UI.LayoutElement>().preferredHeight = InspectorRowHeight;
            chevron.transform.SetAsFirstSibling();
            foreach (var (property, value) in new (string, object)[] { ("ChildContainer", headerRows.transform), ("ItemView", headerItem), ("FieldViewList", inspectorFields),
                ("CollapsableToggle", chevron.AddComponent<UnityEngine.UI.Toggle>()), ("HorizontalLayout", chevron.AddComponent<UnityEngine.UI.HorizontalLayoutGroup>()) }) SetProperty(header, property, value);
            inspectorFields.FieldViews.Add(header);
            // The binary toggle, which shows only its own data, comes last: plain bool fields (a material's double-sided flag)
            // take the toggle, which converts them.
            inspectorFields.FieldViews.Add(Prefab<Deets.BinaryToggleField>("BinaryToggle"));
            var objectSelector = Popup<ObjectSelectorMenu>("ObjectSelectorMenu");
            SetProperty(objectSelector, "RecyclingListView", List<RecyclingListViewItem>(objectSelector.transform, "ListView"));
            MenuRow(objectSelector.RecyclingListView);
            // Its search lies along the top of its window's content, its list below it, rows 20 high, those past its viewport masked,
            // as a scroll view's are.
            ((RectTransform)objectSelector.RecyclingListView.ChildPrefab.transform).sizeDelta = new Vector2(0, 20);
            objectSelector.RecyclingListView.GetComponent<UnityEngine.UI.ScrollRect>().scrollSensitivity = 20;
            objectSelector.RecyclingListView.GetComponent<UnityEngine.UI.ScrollRect>().viewport.gameObject.AddComponent<UnityEngine.UI.RectMask2D>();
            Row(objectSelector, 0.8f, 1, "SearchFilter");
            WinDocky.UIExtensions.SetAnchorRect((RectTransform)objectSelector.RecyclingListView.transform, new Rect(0, 0, 1, 0.8f));
            PopupFactory<ObjectSelectorMenuFactory>(canvas, "ObjectSelectorPopup", objectSelector);
            View<TELSANIA.Resources.ResourceMountPointPickerView>(inspectorWindow.gameObject, "ResourceMountPointPicker");
            // Its resource views, a project resource's and a library template's, both shown, lie below its panels in its column, their
            // fields in rows; a combo box's input beside its button; the project resource's Edit in its read-only group, Accept,
            // Reset and Paste in its edit mode group (which it shows by its mode), Copy beside them; the template's Delete on top.
            var resourceViews = new ResourcesDataView[] { View<TELSANIA.Resources.ResourcesAdvancedView>(inspectorWindow.gameObject, "ResourcesAdvanced"),
                View<ResourcesTemplateAdvancedView>(inspectorWindow.gameObject, "ResourcesTemplateAdvanced") };
            InspectorColumn(inspector);
            foreach (var resources in resourceViews)
            {
                resources.transform.SetAsLastSibling();
                resources.gameObject.AddComponent<UnityEngine.UI.LayoutElement>().preferredHeight = 8 * InspectorRowHeight;
                Rows(resources, resources is ResourcesTemplateAdvancedView ? new[] { "DeleteButton" } : new[] { "ReadOnlyButtons", "EditModeButtons", "CopyButton" },
                    new[] { "NameInput", "GroupDropdown", "ImageField" }, new[] { "CostRateInput", "CostSellRateInput", "CostDayRateInput" },
                    new[] { "CostPerUnitOfMeasureInput", "CostUnitOfTimeDropdown" }, new[] { "FuelTypeDropdown", "FuelBurnRateInput", "FuelUnitOfTimeDropdown" },
                    new[] { "PlantIdInput", "PlantMakeModelInput" }, new[] { "ProductionRateInput", "ProductionUnitOfMeasureDropdown", "ProductionUnitOfTimeDropdown" },
                    new[] { "InfoDisiplineComboBox", "DisiplineError", "InfoTypeComboBox", "TypeError" });
                foreach (var combo in new Component[] { resources.InfoDisiplineComboBox, resources.InfoTypeComboBox }) Row(combo, 0, 1, "MainInput", "DropdownButton");
            }
            var advanced = (TELSANIA.Resources.ResourcesAdvancedView)resourceViews[0];
            foreach (var (group, buttons) in new[] { (advanced.ReadOnlyButtons, new[] { "EditButton" }), (advanced.EditModeButtons, new[] { "AcceptButton", "ResetButton", "PasteButton" }) })
            {
                foreach (var button in buttons) advanced.transform.Find(button).SetParent(group.transform, false);
                Row(group.transform, 0, 1, buttons);
            }
            for (var i = 0; i < 3; i++) Placeholders.FillHierarchy(inspectorWindow.gameObject);
            // The history of object events: its rows are copies of a button row with the object's type, id and event path,
            // its filter chips copies of a toggle with a remove button.
            var history = View<HistoryView>(canvas, "History");
            var historyItem = Prefab<HistoryItemView>("HistoryItem");
            historyItem.gameObject.AddComponent<UnityEngine.UI.Button>();
            Set(history, "_historyItemTemplate", historyItem);
            var historyFilter = Prefab<HistoryFilterItemView>("HistoryFilterItem");
            historyFilter.gameObject.AddComponent<UnityEngine.UI.Toggle>();
            historyFilter.gameObject.AddComponent<UnityEngine.UI.Image>();
            Set(history, "_historyFilterItemTemplate", historyFilter);
            for (var i = 0; i < 3; i++) foreach (var part in new[] { history.gameObject, historyItem.gameObject, historyFilter.gameObject }) Placeholders.FillHierarchy(part);
            // Its parts lie in rows one below another: the filter input, the sort buttons side by side (each its arrow beside it), the
            // filter chips, the rows and the description.
            Rows(history, new[] { "_inputField" }, new[] { "_sortObjectType", "sortObjectTypeImage", "_sortObjectId", "sortObjectIdImage", "_sortEventPath", "sortEventPathImage" },
                new[] { "_historyFilterRootContent" }, new[] { "_historyRootContent" }, new[] { "_descriptionText" });
            // Its rows lie one below another, a row's type, id and event path side by side.
            history.transform.Find("_historyRootContent").gameObject.AddComponent<UnityEngine.UI.VerticalLayoutGroup>();
            Row(historyItem, 0, 1, "objectTypeText", "objectIdText", "eventPathText");
            // The device and build vitals panel, installed on its own object as its window prefab is: its rows are copies of an
            // attribute row under the device, vitals and build groups.
            var vitals = View<InstallOnAwake>(canvas, "DeviceVitals");
            vitals.Installers = new MonoInstaller[] { vitals.gameObject.AddComponent<DeviceVitalsInstaller>() };
            vitals.gameObject.AddComponent<DeviceVitalsView>();
            for (var i = 0; i < 3; i++) Placeholders.FillHierarchy(vitals.gameObject);
            // The groups lie one below another, each its expand toggle, toggle and label side by side above its rows' container.
            var vitalsGroups = new[] { "_deviceContentRoot", "_vitalsContentRoot", "_buildContentRoot" };
            Rows(vitals, vitalsGroups.Select(group => new[] { group }).ToArray());
            // A group's rows lie one below another in its container, a row's toggle, label and value side by side.
            foreach (var group in vitalsGroups) GroupRows(vitals.transform.Find(group).GetComponent<TBNodeItemParent>());
            Row(vitals.GetComponent<DeviceVitalsView>().TemplateItem, 0, 1, "Toggle", "LabelField", "ValueField");
            // The licence view: the licence's product code above, for a trial or a licence near its end, the days left, each label in
            // the content that shows it.
            var license = View<LicenseView>(canvas, "License");
            Placeholders.FillHierarchy(license.gameObject);
            foreach (var (label, content) in new[] { (license.LicenseFieldLabel, license.LicenseContent), (license.ExpiryFieldLabel, license.ExpiryContent) }) label.transform.SetParent(content.transform, false);
            Rows(license, new[] { "LicenseContent" }, new[] { "ExpiryContent" });
            // The annotations window.
            MenuWindow(canvas, "AnnotationsMenu", typeof(AnnotationsMenuInstaller));
            // The measurements, paths and visibility sets windows and the views with installers of their own (player/Scenes.Menus.cs).
            Menus(context, canvas);
            // The work zones window, with its installer's box, cylinder and polygon icons.
            var zoneIcons = new WorkZonesMenuIcons();
            foreach (var icon in new[] { "Box", "Cylinder", "Polygon" }) SetProperty(zoneIcons, icon, new Deets.TextureFieldData());
            MenuWindow(canvas, "WorkZonesMenu", typeof(WorkZonesMenuInstaller), window => SetProperty(window.GetComponent<WorkZonesMenuInstaller>(), "Icons", zoneIcons));
            // The live as built (SensGrid) projects, devices and alerts windows.
            foreach (var (name, installer) in new[] { ("LabProjectsMenu", typeof(LabProjectMenuInstaller)), ("LabDevicesMenu", typeof(StreamObjectMenuInstaller)), ("LabAlertsMenu", typeof(LabAlertMenuInstaller)) })
                MenuWindow(canvas, name, installer);
            // The docking layout's other tab contents (Scenes.Docking.cs).
            TabContents(docking);
            // The toolbar's section plane toggle and the sectioning settings panel: its item's fields are copies of the field templates of its
            // list, in rows one below another.
            View<SectioningPlaneToggle>(canvas, "SectioningPlaneToggle");
            var sectioning = View<SectioningSettingsView>(canvas, "SectioningSettings");
            var sectioningFields = ScriptableObject.CreateInstance<Deets.FieldViewList>();
            SetProperty(sectioningFields, "LabelledFieldView", Prefab<Deets.LabelledFieldView>("Label"));
            SetProperty(sectioningFields, "FieldViews", new System.Collections.Generic.List<Deets.FieldView> { Prefab<Deets.ToggleFieldView>("Toggle") });
            SetProperty(sectioning, "FieldViewList", sectioningFields);
            var sectioningItem = View<Deets.ItemView>(sectioning.gameObject, "Item");
            SetProperty(sectioningItem, "FixedFields", new System.Collections.Generic.List<Deets.FieldView>());
            SetProperty(sectioningItem, "DynamicFieldParents", new System.Collections.Generic.List<RectTransform> { (RectTransform)sectioningItem.transform });
            SetProperty(sectioning, "ItemView", sectioningItem);
            FieldRows(sectioningItem, sectioningFields);
            // The nav cube in the top right corner of the scene view (left of the windows docked on the right): its pick points lie in
            // its own rect's space.
            var navCube = View<NavCube>(canvas, "NavCube");
            SetProperty(navCube, "Transform", navCube.transform);
            ((RectTransform)navCube.transform).anchorMin = ((RectTransform)navCube.transform).anchorMax = Vector2.one;
            ((RectTransform)navCube.transform).anchoredPosition = new Vector2(-510, -80);
            // The orbit camera (which the cube turns in orbit mode) moves the main camera it sits on, about a target it makes itself.
            camera.GetComponent<OrbitCamera>().camera = camera;
            PlaceholderFill.LeaveUnset(typeof(OrbitCamera), "target");
            // The toolbar's gizmo mode toggles (one type at a time); the default camera location's Go To and Set buttons; the
            // preferences popup's content, the preferences view (its copies are injected when they wake).
            var gizmoMode = View<TransformGizmoModeView>(canvas, "TransformGizmoMode");
            Placeholders.FillHierarchy(gizmoMode.gameObject);
            Group("GizmoTypes", gizmoMode.MoveToggle, gizmoMode.RotateToggle, gizmoMode.PanToggle);
            // Its type toggles side by side in its cell's upper half, its pivot, each/all and world/local toggles in its lower half.
            Rows(gizmoMode, new[] { "MoveToggle", "RotateToggle", "PanToggle" }, new[] { "PivotOrCentreToggle", "EachOrAllPivotToggle", "WorldOrLocalSpaceToggle" });
            foreach (var function in new[] { DefaultCameraLocationButton.DefaultCameraLocationFunction.GoTo, DefaultCameraLocationButton.DefaultCameraLocationFunction.Set })
                Set(View<DefaultCameraLocationButton>(canvas, "DefaultCameraLocation" + function), "<Function>k__BackingField", function);
            var preferences = canvas.GetComponentInChildren<PreferencesPopup>(true).Target.Prefab.gameObject;
            preferences.AddComponent<ZenAutoInjecter>();
            preferences.AddComponent<PreferencesView>();
            // Its fields have their labels beside them, each label taking its field in when the field wakes (the shared field
            // views' are left unset, as the popups' fields are given theirs).
            Placeholders.FillHierarchy(preferences);
            foreach (var field in preferences.GetComponentsInChildren<Deets.FieldView>(true)) SetProperty(field, "Label", View<Deets.LabelledFieldView>(field.transform.parent.gameObject, "Label"));
            for (var i = 0; i < 3; i++) Placeholders.FillHierarchy(preferences);
            // Its sliders and labelled rows lie one below another, as a settings panel's rows do: each label's text, button and field
            // side by side, the field's parts over it, a binary toggle's halves side by side; an input field's styled text and panel
            // follow its input's state.
            preferences.AddComponent<UnityEngine.UI.VerticalLayoutGroup>();
            foreach (var slider in preferences.GetComponentsInChildren<UnityEngine.UI.Slider>(true)) InspectorRow(slider);
            foreach (var label in preferences.GetComponentsInChildren<Deets.LabelledFieldView>(true)) Row(InspectorRow(label), 0, 1, "LabelText", "Button", "FieldParent");
            foreach (var field in preferences.GetComponentsInChildren<Deets.FieldView>(true)) Stretched(field);
            foreach (var toggle in preferences.GetComponentsInChildren<Deets.BinaryToggleField>(true)) Row(toggle, 0, 1, "Toggle/_onToggle", "Toggle/_offToggle");
            foreach (var input in preferences.GetComponentsInChildren<Deets.InputFieldView>(true)) StyledByItsInput(input);
            // The field of view slider spans the camera's own range.
            (preferences.GetComponent<PreferencesView>().CameraFov.minValue, preferences.GetComponent<PreferencesView>().CameraFov.maxValue) = (1, 179);
            Views(canvas);
            // The inspectors' fields each fill their row, its label's text, its button and its field side by side; a button list's
            // buttons lie side by side in it, as do a picker's toggle, selector and detail buttons, a binary toggle's halves, a slider
            // and its input, and a vector's inputs, each a copy of the input field in a copy of the label's row.
            foreach (var field in inspectorFields.FieldViews) if (field != searchable && field != header) InspectorRow(field);
            InspectorRow(inspectorFields.LabelledFieldView).gameObject.AddComponent<InspectorFieldRow>();
            Row(inspectorFields.LabelledFieldView, 0, 1, "LabelText", "Button", "FieldParent");
            Row(inspectorFields.FieldViews.OfType<Deets.ObjectSelectorFieldView>().Single(), 0, 1, "SelectorToggle", "ObjectSelectorButton", "DetailButton");
            Row(inspectorFields.FieldViews.OfType<Deets.BinaryToggleField>().Single(), 0, 1, "Toggle/_onToggle", "Toggle/_offToggle");
            Row(inspectorFields.FieldViews.OfType<Deets.SliderFieldView>().Single(), 0, 1, "Slider", "InputField");
            // An input field's styled text and panel follow its input's state (a metres field's too), as the popups' do.
            foreach (var input in inspectorFields.FieldViews.OfType<Deets.InputFieldView>()) StyledByItsInput(input);
            // A metres field's error text lies over its input and takes no pointer, as a text over a field does.
            inspectorFields.FieldViews.OfType<Deets.InputMetresFieldView>().Single().Error.Text.raycastTarget = false;
            var vector = inspectorFields.FieldViews.OfType<Deets.VectorFieldView>().Single();
            vector.ChildContentRoot.gameObject.AddComponent<UnityEngine.UI.HorizontalLayoutGroup>();
            SetProperty(vector, "LabelledFieldViewTemplate", inspectorFields.LabelledFieldView);
            SetProperty(vector, "InputFieldViewTemplate", inspectorFields.FieldViews.OfType<Deets.InputFieldView>().First());
            var buttonList = inspectorFields.FieldViews.OfType<Deets.ButtonListFieldView>().Single();
            buttonList.ButtonParent.gameObject.AddComponent<UnityEngine.UI.HorizontalLayoutGroup>();
            InspectorRow(buttonList.ButtonTemplate);
            // The scene view fills the screen behind the windows (the pointer receiver, the drop zone in its middle, where popups open);
            // each window has a place of its own around it. The hierarchy and the local import menu are docked along the left edge, the
            // programme tree and the task timeline (its labels and bars side by side, twice as wide) along the right edge, each a column as
            // high as its list; the toolbar's toggles and the small panels lie in cells along the top and bottom of the scene view and down
            // the right edge.
            foreach (var (name, x, width) in new[] { ("Hierarchy", 50, 100), ("LocalImportMenu", 200, 100), ("ProgrammeView", 1510, 100), ("TaskTimeline", 1615, 200) })
                Place(canvas.transform.Find(name), x, 40, width, 1000);
            // The hierarchy's own parts lie side by side along its top, its list below them (the local import menu's lie as each menu
            // window's do).
            Row(hierarchy, 0.9f, 1, "SearchInput", "OpacitySlider", "CollapseAllButton");
            WinDocky.UIExtensions.SetAnchorRect((RectTransform)hierarchy.ListView.transform, new Rect(0, 0, 1, 0.9f));
            // The notifications list lies in the bottom left corner of the scene view, its jobs tab below its toggle.
            Place(canvas.transform.Find("Notifications"), 570, 250, 100, 100);
            foreach (var (cells, x, y, dx, dy) in new[] {
                (new[] { "UndoRedoButtons", "ExitProject", "ProjectMenuBar", "XRModeToggle", "InteractiveCharacterToggle", "InteractiveCarToggle",
                    "SectioningPlaneToggle", "TransformGizmoMode" }, 470, 950, 100, 0),
                (new[] { "CameraScreenshot", "DefaultCameraLocationGoTo", "DefaultCameraLocationSet", "LayoutSelector", "License", "TimelineSyncToggle",
                    "DoubleSidedMaterialsToggle", "ExportTimeline", "ProgrammeMenu" }, 470, 850, 100, 0),
                (new[] { "TaskRelationships", "BudgetView", "PdsView", "BimLinksView" }, 670, 50, 100, 0),
                (new[] { "SunSettings", "SectioningSettings", "VisibilitySettings", "SelectionVisibility", "GisLayers", "History", "DeviceVitals",
                    "SnapSettings", "TaskInspector" }, 1820, 950, 0, -100) })
                for (var i = 0; i < cells.Length; i++) Place(canvas.transform.Find(cells[i]), x + dx * i, y + dy * i, 100, 100);
            // The other windows with lists (the project users, resources, automations, materials, view states, sequences, XR views,
            // image targets, BIM 360 and Brimeto imports, resource and stream timelines, annotations, measurements, paths, visibility
            // sets, work zones and live as built windows) lie docked together in the left edge's third column, a column as high as
            // their lists, as the tabs of one dock: beside the scene view the screen has room for no more columns. One is shown at a
            // time, by its toggle (its label naming it) in the row of toggles down the column's left side, between it and the local
            // import menu (above the panel docked along the bottom, as the sequence editor is), one on at a time; the library resources
            // are shown at the start.
            var listWindows = new[] { "ProjectUsersMenu", "LibraryResourcesMenu", "ProjectResourcesMenu", "AutomationsMenu", "MaterialsMenu", "ViewStatesMenu",
                "SequencesMenu", "XRViewsMenu", "LocationMarkersMenu", "BimImportMenu", "BrimetoImportMenu", "ResourceTimeline", "StreamTimeline", "AnnotationsMenu",
                "MeasurementsMenu", "PathsMenu", "VisibilitySetsMenu", "WorkZonesMenu", "LabProjectsMenu", "LabDevicesMenu", "LabAlertsMenu" };
            var listToggles = Place(View<RectTransform>(canvas, "ListWindowToggles"), 300, 300, 60, 740);
            foreach (var name in listWindows)
            {
                var toggle = View<UnityEngine.UI.Toggle>(listToggles.gameObject, name + "Toggle");
                toggle.MakePlaceholderParts();
                toggle.GetComponentInChildren<UnityEngine.UI.Text>(true).text = name;
                SetProperty(toggle.gameObject.AddComponent<TabbedWindowToggle>(), "WindowToTab", Place(canvas.transform.Find(name), 360, 40, 100, 1000).gameObject);
                toggle.isOn = name == "LibraryResourcesMenu";
            }
            Group("ListWindows", listToggles.GetComponentsInChildren<UnityEngine.UI.Toggle>(true));
            Rows(listToggles, listWindows.Select(name => new[] { name + "Toggle" }).ToArray());
            // The preferences' and folder locations' popup toggles, the sky's toggle and the scene view state's All, 4D and scene
            // filter toggles lie in small cells in a row above the bottom cells' right end and the panel docked along the bottom, each
            // toggle with its graphic.
            var small = new[] { "FolderLocationPopup", "PreferencesPopup", "SkyboxViewToggle", "SceneViewStateAll", "SceneViewState4D", "SceneViewStateSceneFilter" };
            for (var i = 0; i < small.Length; i++)
                foreach (var toggle in Place(canvas.transform.Find(small[i]), 1070 + 50 * i, 300, 50, 50).GetComponentsInChildren<UnityEngine.UI.Toggle>(true))
                    if (!toggle.GetComponent<UnityEngine.UI.Graphic>()) { toggle.gameObject.AddComponent<UnityEngine.UI.Image>(); WinDocky.UIExtensions.SetStretched((RectTransform)toggle.transform); }
            // The views with no place of their own lie in the same column.
            foreach (RectTransform window in canvas.transform)
                if (window.anchorMin == new Vector2(0.5f, 0.5f) && window.anchorMax == window.anchorMin && !window.GetComponent<WinDocky.PopupManager>() && !window.GetComponent<SceneDropZone>())
                    (window.anchorMin, window.anchorMax, window.anchoredPosition) = (new Vector2(0, 0.5f), new Vector2(0, 0.5f), new Vector2(410, 0));
            // The docking layout's panels (those opened later beside the scene view) and floating windows lie in front of the
            // windows; its scene view's panel takes the pointer only at its tabs.
            docking.transform.SetAsLastSibling();
            // The world and the canvas sit under the context's object, so they are active, as a loaded scene's objects
            // are, while the context installs.
            foreach (var root in new[] { world, canvas }) { root.transform.SetParent(context.transform, false); root.SetActive(true); }
            Wake(context, context.gameObject);
            // The list windows wake with the scene, their views bound and set up as the scene's other views are, then show as their
            // toggles are.
            foreach (var tab in listToggles.GetComponentsInChildren<TabbedWindowToggle>()) tab.WindowToTab.SetActive(tab.GetComponent<UnityEngine.UI.Toggle>().isOn);
            return context;
        }

        /// <summary>A selectable menu window installed on its own object, as the window prefab is, with its parts: its list's
        /// rows are copies of the menu item, which the menu sizes as its template; its filter dropdowns are copies of their
        /// template, which shows the filter's name as its placeholder.</summary>
        static InstallOnAwake MenuWindow(GameObject canvas, string name, System.Type installer, System.Action<GameObject> parts = null)
        {
            var window = View<InstallOnAwake>(canvas, name);
            window.Installers = new MonoInstaller[] { (MonoInstaller)window.gameObject.AddComponent(installer) };
            parts?.Invoke(window.gameObject);
            var ownParts = window.transform.Cast<Transform>().Select(part => part.name).ToArray();
            var list = window.gameObject.AddComponent<SelectableMenuDeets>();
            SetProperty(list, "RecyclingListView", List<RecyclingListViewItem>(window.transform, "ListView"));
            SetProperty(list, "TemplateItem", MenuRow(list.RecyclingListView));
            // The window's parts hold parts of their own (the sort tabs' toggles, the list's rows): filled a level deeper each pass.
            for (var i = 0; i < 3; i++) Placeholders.FillHierarchy(window.gameObject);
            list.DropdownFilters.DropdownTemplate.placeholder = View<TMPro.TextMeshProUGUI>(list.DropdownFilters.DropdownTemplate.gameObject, "Placeholder");
            // The action buttons, the filter and sort tabs and the filter dropdowns, copies of their templates, share their part side by
            // side, each with its own parts over it (a sort tab's button over its toggle, which shows the tab's state and takes no click);
            // the tabs' row takes a click between its tabs.
            foreach (var (parent, template) in new (Component, Component)[] { (list.Actions.ContentRoot, list.Actions.ButtonTemplate),
                (list.ToggleFilters.ToggleFilter, list.ToggleFilters.ToggleFilter.TemplateToggle), (list.SortComparers.ToggleFilter, list.SortComparers.ToggleFilter.TemplateToggle),
                (list.DropdownFilters.ContentRoot, list.DropdownFilters.DropdownTemplate) })
            {
                parent.gameObject.AddComponent<UnityEngine.UI.HorizontalLayoutGroup>();
                Stretched(template);
            }
            foreach (var tabs in new Component[] { list.ToggleFilters.ToggleFilter, list.SortComparers.ToggleFilter }) tabs.gameObject.AddComponent<UnityEngine.UI.Image>();
            list.SortComparers.ToggleFilter.TemplateToggle.transform.Find("_toggle").GetComponent<TBToggle>().interactable = false;
            // Its own parts (and those the window adds) lie in rows one below another along its top, its list and the message it shows
            // when empty below them: the dropdown filters' Clear beside their dropdowns.
            var rows = new[] { "MenuUISize", "Actions", "ToggleFilters", "SearchFilter", "DropdownFilters", "SortComparers" }.Concat(ownParts).ToArray();
            Rows(window, MenuPartHeight, rows.Select(row => new[] { row }).ToArray());
            Row(list.DropdownFilters, 0, 1, "ClearButton", "ContentRoot");
            foreach (var part in new Component[] { list.RecyclingListView, list.NoContentMessage })
                WinDocky.UIExtensions.SetAnchorRect((RectTransform)part.transform, new Rect(0, 0, 1, 1 - rows.Length * MenuPartHeight));
            return window;
        }

        /// <summary>Lays a timeline window's parts (its children of these names) in rows one below another from its top, each two
        /// of a menu window's rows high, as Row lays them; its labels' and rows' lists side by side below them, each filling its half.</summary>
        static void TimelineRows(Component timeline, params string[][] rows)
        {
            const float height = 2 * MenuPartHeight;
            Rows(timeline, height, rows);
            foreach (var (lists, x) in new[] { ("Labels", 0f), ("Rows", 0.5f) })
            {
                var view = (RectTransform)timeline.transform.Find(lists);
                WinDocky.UIExtensions.SetAnchorRect(view, new Rect(x, 0, 0.5f, 1 - rows.Length * height));
                WinDocky.UIExtensions.SetStretched((RectTransform)view.Find("List"));
            }
        }

        /// <summary>The height of a menu window's rows of its own parts along its top, a fraction of its height.</summary>
        const float MenuPartHeight = 0.025f;

        /// <summary>A menu list's row, as the menu windows and the object picker have it: its item view fills its name and details
        /// labels, its selectable item view takes its clicks; its parts lie over it, as the row prefab's layout has them, its
        /// toggle's button on top: a click at the row lands on its button.</summary>
        static SelectableMenuItemView MenuRow(RecyclingListView list)
        {
            var row = list.ChildPrefab.gameObject;
            var fields = new System.Collections.Generic.List<Deets.FieldView>();
            foreach (var name in new[] { "Name", "Details" })
            {
                var field = View<Deets.DetailsLabelFieldView>(row, name);
                SetProperty(field, "ValueText", field.gameObject.AddComponent<TMPro.TextMeshProUGUI>());
                fields.Add(field);
            }
            SetProperty(row.AddComponent<Deets.ItemView>(), "FixedFields", fields);
            var view = row.AddComponent<SelectableMenuItemView>();
            for (var i = 0; i < 3; i++) Placeholders.FillHierarchy(row);
            foreach (var part in row.GetComponentsInChildren<RectTransform>(true))
                if (part.gameObject != row) (part.anchorMin, part.anchorMax, part.pivot, part.sizeDelta, part.anchoredPosition) = (Vector2.zero, Vector2.one, new Vector2(0.5f, 1), Vector2.zero, Vector2.zero);
            return view;
        }

        /// <summary>The height of an inspector's rows: its header, a panel's header and a field's row.</summary>
        const float InspectorRowHeight = 10;

        /// <summary>Lays the part's active children one below another from its top, across its width, each as high as its rows, as
        /// the inspector prefab's vertical layout groups do.</summary>
        static T Column<T>(T part) where T : Component
        {
            part.gameObject.AddComponent<UnityEngine.UI.VerticalLayoutGroup>().childForceExpandHeight = false;
            return part;
        }

        /// <summary>A part with its own parts (filled now) stretched over it, as a list row's are.</summary>
        static T Stretched<T>(T part) where T : Component
        {
            for (var i = 0; i < 3; i++) Placeholders.FillHierarchy(part.gameObject);
            foreach (var child in part.GetComponentsInChildren<RectTransform>(true).Skip(1)) WinDocky.UIExtensions.SetStretched(child);
            return part;
        }

        /// <summary>An inspector's row of the row height, its parts (filled now) stretched over it, as a list row's are.</summary>
        static T InspectorRow<T>(T row) where T : Component
        {
            Stretched(row).gameObject.AddComponent<UnityEngine.UI.LayoutElement>().preferredHeight = InspectorRowHeight;
            return row;
        }

        /// <summary>A labelled inspector row as high as its field, at least the row height: an open collapsable header's with its rows.</summary>
        sealed class InspectorFieldRow : UnityEngine.UI.LayoutElement
        {
            public override void CalculateLayoutInputVertical() => preferredHeight = GetComponent<Deets.LabelledFieldView>().Field is Component field && field != null ? UnityEngine.UI.LayoutUtility.GetPreferredHeight((RectTransform)field.transform) : -1;
        }

        /// <summary>A collapsable group (a BIM links group, a vitals group): its expand toggle, toggle and name side by side in its
        /// upper half, its rows' container in its lower half, the rows one below another in it.</summary>
        static void GroupRows(TBNodeItemParent group)
        {
            Row(group, 0.5f, 1, "CollapsableToggle", "Toggle", "LabelField");
            Row(group, 0, 0.5f, "ChildContainer");
            group.ChildContainer.gameObject.AddComponent<UnityEngine.UI.VerticalLayoutGroup>();
        }

        /// <summary>An inspector's header row above its panels, one below another. The header's name input, name (a display, read-only)
        /// and type lie in their roots, which it shows or hides, its name (input or display) and its type side by side.</summary>
        static void InspectorColumn(InspectorView inspector)
        {
            var header = InspectorRow(View<InspectorViewHeader>(inspector.gameObject, "Header"));
            foreach (var (part, root) in new (Component, GameObject)[] { (header.NameInputField, header.NameInputRoot), (header.NameDisplayField, header.NameDisplayRoot), (header.TypeText, header.TypeRoot) })
                part.transform.SetParent(root.transform, false);
            header.NameDisplayField.readOnly = true;
            foreach (var name in new[] { "NameInputRoot", "NameDisplayRoot" }) Row(header, 0, 1, name, "TypeRoot");
            SetProperty(inspector, "Header", header);
            SetProperty(inspector, "ContentRoot", Column(View<RectTransform>(inspector.gameObject, "ContentRoot")));
            Column(inspector);
        }

        /// <summary>An inspector's panel: its header row (its name, its expand toggle and its context button side by side) above
        /// its content.</summary>
        static InspectorViewPanel InspectorPanel(InspectorViewPanel panel)
        {
            var header = View<RectTransform>(panel.gameObject, "HeaderRow");
            for (var i = 0; i < 3; i++) Placeholders.FillHierarchy(panel.gameObject);
            foreach (var part in new Component[] { panel.Header, panel.ToggleDropdown, panel.ContextButton }) part.transform.SetParent(header.transform, false);
            Row(InspectorRow(header), 0, 1, "Header", "ToggleDropdown", "ContextButton");
            Column(panel.ContentRoot);
            return Column(panel);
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
            // Its popup opens on the canvas, as the project menu's toggle popups do: inside the toggle, a click at a part of it that
            // takes no click itself (a slider, at the end of its drag) would reach the toggle round it, which closes it.
            Set(popup, "<Parent>k__BackingField", parent.transform);
            var content = PrefabAsset.Create(name + "Content", typeof(RectTransform)).AddComponent<WinDocky.PopupContent>();
            Set(content, "<ID>k__BackingField", name);
            Set(content, "<Transform>k__BackingField", content.transform);
            Set(popup, "<Prefab>k__BackingField", content);
            Set(wrapper, "<Target>k__BackingField", popup);
            return wrapper;
        }
    }
}
