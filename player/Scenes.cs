// The start's scenes, built in code as their scene files and prefabs would hold them (no art): the project context
// (GlobalInstallerPC with its serialized assets) and, per scene name of IScenes, a builder that makes a GameObject with
// SceneContext and the scene's installer, and the views that the installers bind from the hierarchy. Each scene is
// built inactive with its SceneContext object first, then woken. The tests build scenes through the same builders.
using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using Object = UnityEngine.Object;

namespace Player
{
    public static partial class Scenes
    {
        /// <summary>The project context as its prefab holds it: GlobalInstallerPC with the PC asset references, the
        /// inbuilt models and the project scene installer source (the Pro edition's); the project loading screen, which
        /// outlives the scenes it is shown between.</summary>
        public static ProjectContext BuildProjectContext()
        {
            // The project's graphics settings hold its render pipeline, the universal one.
            UnityEngine.Rendering.GraphicsSettings.defaultRenderPipeline ??= ScriptableObject.CreateInstance<UnityEngine.Rendering.Universal.UniversalRenderPipelineAsset>();
            var go = new GameObject(nameof(ProjectContext));
            go.SetActive(false);
            var context = go.AddComponent<ProjectContext>();
            var installer = go.AddComponent<GlobalInstallerPC>();
            var assets = Asset<AssetReferencesPC>();
            // The themes' colour sheets hold every colour key, as their asset files do (OnValidate adds the missing ones).
            foreach (var sheet in new[] { assets.LightTheme.Colours, assets.DarkTheme.Colours }) typeof(TBColourSheet).GetMethod("OnValidate", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(sheet, null);
            // The annotation item prefab is the PC edition's annotation object, with its board; the placement marker is an anchor
            // without one (its placement moves a board only by an annotation's offset, which the marker never has).
            var annotationItem = PrefabAsset.Create("AnnotationItemPrefab", typeof(RectTransform)).AddComponent<AnnotationObjectPC>();
            SetProperty(annotationItem, "PanelTransform", View<RectTransform>(annotationItem.gameObject, "PanelTransform"));
            // A click picks a note by its anchor's ball (the anchor object, scaled with the camera's distance) or its board's
            // box, and a location marker by its own ball.
            var anchor = View<SphereCollider>(annotationItem.gameObject, "AnchorTransform");
            SetProperty(annotationItem, "AnchorTransform", anchor.transform);
            SetProperty(annotationItem, "AnchorCollider", anchor);
            SetProperty(annotationItem, "PanelCollider", View<BoxCollider>(annotationItem.PanelTransform.gameObject, "PanelCollider"));
            SetProperty(assets.LocationMarkerPrefab, "Collider", assets.LocationMarkerPrefab.gameObject.AddComponent<SphereCollider>());
            PlaceholderFill.LeaveUnset(typeof(Quanovia.Runtime.Features.Annotations.AnnotationObjectBase), "PanelTransform");
            // A toggle's popup instance is made when the toggle opens it (in every scene: the project menu's, the project scene's).
            PlaceholderFill.LeaveUnset(typeof(WinDocky.ViewToggle<WinDocky.PopupContent>), "Instance");
            Set(assets, "<AnnotationItemPrefab>k__BackingField", annotationItem);
            // The measurement bar prefab is a mesh with its renderer.
            assets.MeasurementPrefab.AddComponent<MeshFilter>();
            assets.MeasurementPrefab.AddComponent<MeshRenderer>();
            Set(installer, "_assetReferences", assets);
            Set(installer, "_inbuiltModels", Asset<InbuiltModels>());
            // The inbuilt models hold the default device model (a mesh with its renderer); the device path's prefab holds its keyframes.
            var defaultDevice = PrefabAsset.Create("Default");
            defaultDevice.AddComponent<MeshFilter>();
            defaultDevice.AddComponent<MeshRenderer>();
            SetProperty(typeof(GlobalInstallerBuilder).GetField("_inbuiltModels", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(installer), "Models", new[] { new IInbuiltModels.Model { displayName = "Default", prefab = defaultDevice } });
            assets.StreamObjectPathRendererPrefab.gameObject.AddComponent<StreamObjectPathKeyframes>();
            Set(installer, "_projectSceneInstallerSource", go.AddComponent<ProjectSceneSourceInstallerPro>());
            // The project loading screen lies over the whole screen on a canvas of its own, in front of the scenes' windows and
            // their lists, under the popups (which open over it, as the map's time-out does); its names side by side, its status,
            // progress and Continue in rows below them, each a twentieth of its height, across its middle (the GUI scale scales it
            // about its middle: at 150 % a bottom row would lie off the screen).
            var loading = View<Canvas>(go, "ProjectLoadingCanvas");
            (loading.renderMode, loading.sortingOrder) = (RenderMode.ScreenSpaceOverlay, 10000);
            loading.gameObject.AddComponent<GraphicRaycaster>();
            var screen = View<ProjectLoadingScreenView>(loading.gameObject, "ProjectLoadingScreen");
            screen.gameObject.AddComponent<Image>();
            WinDocky.UIExtensions.SetStretched((RectTransform)screen.transform);
            var rows = new[] { new[] { "_tenantName", "_projectName" }, new[] { "_status" }, new[] { "_progress" }, new[] { "_continueButton" } };
            for (var i = 0; i < rows.Length; i++) Row(screen, 0.55f - i / 20f, 0.6f - i / 20f, rows[i]);
            // The section plane's prefab holds the plane's thin box collider, on the Ignore Raycast layer that the scene's rays skip.
            var planeCollider = assets.SectioningPlanePrefab.gameObject.AddComponent<BoxCollider>();
            planeCollider.gameObject.layer = 2;
            planeCollider.size = new Vector3(1, 0.01f, 1);
            SetProperty(assets.SectioningPlanePrefab, "Colliders", new Collider[] { planeCollider });
            // The dev console's rows are log items.
            SetProperty(assets.DevConsoleView, "ListView", List<DevConsoleLogItem>(assets.DevConsoleView.transform, "ListView"));
            // The skybox view's prefab holds the view with its installer on its own context, and its items' template.
            var skybox = assets.SkyboxViewPrefab;
            Set(skybox, "<ID>k__BackingField", "SkyboxView");
            Set(skybox, "<Transform>k__BackingField", skybox.transform);
            skybox.gameObject.AddComponent<InstallOnAwake>().Installers = new MonoInstaller[] { skybox.gameObject.AddComponent<SkyboxViewsInstaller>() };
            skybox.gameObject.AddComponent<VALVIDEX.SkyboxView>();
            // It opens in the popup manager's window with its blocker, as the other popups do (a placeholder custom window left its close
            // button under its label).
            PlaceholderFill.LeaveUnset(typeof(WinDocky.PopupContent), "CustomWindow");
            for (var i = 0; i < 3; i++) Placeholders.FillHierarchy(skybox.gameObject);
            // Its choices lie one below another in its list, which fills it; a choice's toggle spans its row, its image and name side by
            // side over it.
            var skyboxView = skybox.GetComponent<VALVIDEX.SkyboxView>();
            Row(skyboxView, 0, 1, "ContentRoot");
            skyboxView.ContentRoot.gameObject.AddComponent<UnityEngine.UI.VerticalLayoutGroup>();
            Row(skyboxView.TemplateItem, 0, 1, "Toggle");
            Row(skyboxView.TemplateItem, 0, 1, "MainImage", "Label");
            go.SetActive(true);
            return context;
        }

        /// <summary>Registers a builder for each scene of the PC edition.</summary>
        public static void Register()
        {
            UnityEngine.SceneManagement.SceneManager.RegisterBuilder(IScenes.LoginMenu, _ => LoginMenu());
            UnityEngine.SceneManagement.SceneManager.RegisterBuilder(IScenes.ProjectMenu, _ => ProjectMenu());
            UnityEngine.SceneManagement.SceneManager.RegisterBuilder(IScenes.ProjectScene, _ => ProjectScene());
            UnityEngine.SceneManagement.SceneManager.RegisterBuilder(Testing, _ => TestingScene());
            UnityEngine.SceneManagement.SceneManager.RegisterBuilder(DemoMenu, _ => DemoMenuScene());
        }

        /// <summary>The login menu: its installer, the login view and the popup factory with its windows on a canvas.</summary>
        public static SceneContext LoginMenu()
        {
            var (context, canvas) = Scene<LoginMenuSceneInstallerPC>();
            // The login view in the middle, its parts in rows one below another.
            Rows(Place(View<LoginView>(canvas, "LoginView"), 760, 340, 400, 400), new[] { "ProfilePicture", "UserText" }, new[] { "StatusText" },
                new[] { "RegionDropdown" }, new[] { "SigninButton", "SignoutButton" }, new[] { "ContinueButton", "OfflineButton" }, new[] { "AdminToggle" }, new[] { "LinkButton" });
            View<ApplicationLatestVersionView>(canvas, "ApplicationLatestVersion");
            PopupFactory<UserInputViewFactory>(canvas, "Popups", UserInputViewPrefab());
            PopupWindows(canvas);
            // The canvas keeps a constant pixel size, scaled with the UI scale preference; the application settings panel, beside the
            // login view, has its own context.
            canvas.GetComponent<CanvasScaler>().uiScaleMode = CanvasScaler.ScaleMode.ConstantPixelSize;
            canvas.AddComponent<ConstantPixelScaler>();
            var settings = Place(View<ApplicationSettingsView>(canvas, "ApplicationSettings"), 1520, 340, 400, 400);
            settings.gameObject.AddComponent<GameObjectContext>();
            settings.gameObject.AddComponent<ApplicationSettingsViewInstaller>();
            // The volume slider runs over the stored volume's range, 0 to 100; its background takes the pointer.
            var volume = View<Slider>(settings.gameObject, "MasterVolumeSlider");
            volume.gameObject.AddComponent<Image>();
            volume.maxValue = 100;
            SetProperty(settings, "MasterVolumeSlider", volume);
            View<UiScaleDropdown>(settings.gameObject, "UiScaleDropdown");
            // One window mode and one quality level at a time.
            Placeholders.FillHierarchy(settings.gameObject);
            Group("ScreenModes", settings.FullScreenToggle, settings.WindowedFullScreenToggle, settings.WindowedToggle);
            Group("GraphicsModes", settings.LowGraphicsToggle, settings.MedGraphicsToggle, settings.HighGraphicsToggle, settings.UltraGraphicsToggle);
            View<ThemeToggle>(settings.gameObject, "ThemeToggle");
            // Its parts in rows one below another, the toggles of a group side by side.
            Rows(settings, new[] { "ResolutionDropdown" }, new[] { "FullScreenToggle", "WindowedFullScreenToggle", "WindowedToggle" },
                new[] { "LowGraphicsToggle", "MedGraphicsToggle", "HighGraphicsToggle", "UltraGraphicsToggle" }, new[] { "UiScaleDropdown", "ThemeToggle" },
                new[] { "MasterVolumeSlider", "MasterVolumeInput", "MasterVolumeMuteToggle" }, new[] { "OSKToggle", "ClearDataButton" });
            return Wake(context, canvas);
        }

        static (SceneContext, GameObject) Scene<TInstaller>() where TInstaller : MonoInstaller
        {
            var root = new GameObject(nameof(SceneContext));
            root.SetActive(false);
            var context = root.AddComponent<SceneContext>();
            root.AddComponent<TInstaller>();
            var canvas = new GameObject("Canvas", typeof(RectTransform));
            canvas.SetActive(false);
            canvas.AddComponent<Canvas>().renderMode = RenderMode.ScreenSpaceOverlay;
            // The scene is laid out for 1920 x 1080 (Place): its canvas scales with the screen's size from there.
            var scaler = canvas.AddComponent<CanvasScaler>();
            (scaler.uiScaleMode, scaler.referenceResolution) = (CanvasScaler.ScaleMode.ScaleWithScreenSize, new Vector2(1920, 1080));
            canvas.AddComponent<GraphicRaycaster>();
            return (context, canvas);
        }

        static T View<T>(GameObject parent, string name) where T : Component
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent.transform, false);
            return go.AddComponent<T>();
        }

        /// <summary>Gives a window its own place on the canvas, as the scene lays it out: its rect's bottom left at (x, y) from the
        /// bottom left of the 1920x1080 screen, of that width and height, so that a click at a point lands on the window shown there.
        /// It is anchored at the side of the canvas it lies nearest on each axis (the middle where it is centred), so that a scaled
        /// canvas keeps it on its side of the screen. Its pivot stays at its middle, where its parts lie (the stand-in places a part
        /// by its local position from the pivot, which no change of the window's rect moves). Its background takes the pointer where
        /// it has no part, so a click on it stops there.</summary>
        static T Place<T>(T view, float x, float y, float width, float height) where T : Component
        {
            view.gameObject.AddComponent<Image>();
            var rect = (RectTransform)view.transform;
            var (middle, anchor) = (new Vector2(x + width / 2, y + height / 2), new Vector2(Math.Sign(x + width / 2 - 960) / 2f + 0.5f, Math.Sign(y + height / 2 - 540) / 2f + 0.5f));
            (rect.anchorMin, rect.anchorMax) = (anchor, anchor);
            (rect.sizeDelta, rect.anchoredPosition) = (new Vector2(width, height), middle - Vector2.Scale(anchor, new Vector2(1920, 1080)));
            return view;
        }

        /// <summary>Mutually exclusive toggles: one group, on its own object beside them, turns the others off.</summary>
        static void Group(string name, params Toggle[] toggles)
        {
            var group = View<ToggleGroup>(toggles[0].transform.parent.gameObject, name);
            foreach (var toggle in toggles) toggle.group = group;
        }

        static SceneContext Wake(SceneContext context, params GameObject[] roots)
        {
            foreach (var root in roots) Placeholders.FillHierarchy(root);
            context.gameObject.SetActive(true);
            foreach (var root in roots) root.SetActive(true);
            return context;
        }

        /// <summary>An asset as its file would hold it: each unset object field refers to a blank asset of its type
        /// (a prefab for a component or GameObject, an instance for a scriptable object or a material, texture...).</summary>
        static T Asset<T>() where T : ScriptableObject
        {
            var asset = ScriptableObject.CreateInstance<T>();
            asset.name = typeof(T).Name;
            FillAsset(asset);
            return asset;
        }

        /// <summary>Gives each unset object field a blank asset, here and in the app's plain objects it holds (a theme's sheets).</summary>
        static void FillAsset(object asset)
        {
            for (var t = asset.GetType(); t != typeof(ScriptableObject) && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.FieldType.Assembly == typeof(GlobalInstallerPC).Assembly && f.FieldType.IsClass && !typeof(Object).IsAssignableFrom(f.FieldType) && f.GetValue(asset) is { } held) FillAsset(held);
                    if (!typeof(Object).IsAssignableFrom(f.FieldType) || f.FieldType.IsAbstract || f.GetValue(asset) is Object o && o != null) continue;
                    var name = f.Name.TrimStart('<').Split('>')[0];
                    Object value = f.FieldType == typeof(GameObject) ? PrefabAsset.Create(name)
                        : typeof(Component).IsAssignableFrom(f.FieldType) ? PrefabAsset.Create(name, typeof(RectTransform)).AddComponent(f.FieldType)
                        : typeof(ScriptableObject).IsAssignableFrom(f.FieldType) ? ScriptableObject.CreateInstance(f.FieldType)
                        : f.FieldType.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null ? (Object)Activator.CreateInstance(f.FieldType, true) : null;
                    if (value != null) { value.name = name; f.SetValue(asset, value); }
                }
        }

        /// <summary>Sets a serialized field, as the scene file does.</summary>
        static void Set(object target, string field, object value)
        {
            for (var t = target.GetType(); t != null; t = t.BaseType)
                if (t.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly) is { } f) { f.SetValue(target, value); return; }
            throw new MissingFieldException(target.GetType().Name, field);
        }
    }
}
