// The offline testing scene, a developer's scene that no scene of IScenes loads: SceneContext with TestingSceneInstaller
// and, on a canvas, the offline testing panel (OfflineTestingController). The start opens it when its name is given on
// the command line.
using UnityEngine;
using Zenject;

namespace Player
{
    public static partial class Scenes
    {
        public const string Testing = "TestingScene";

        public static SceneContext TestingScene()
        {
            var (context, canvas) = Scene<TestingSceneInstaller>();
            // The controller's lock (its CanvasGroup) holds the project controls; the sign-in button and the user's name lie outside it.
            // The panel lies right of the screen's middle, where no part of the project scene that it loads beside it lies.
            var panel = Place(View<OfflineTestingController>(canvas, "OfflineTesting"), 1210, 350, 300, 200);
            var projects = View<CanvasGroup>(panel.gameObject, "Projects");
            Set(panel, "_canvasGroup", projects);
            Placeholders.FillHierarchy(panel.gameObject);
            foreach (var control in new[] { "_currentProjectName", "_projectNameInput", "_createButton", "_dropdown", "_cloneButton", "_loadButton" })
                panel.transform.Find(control).SetParent(projects.transform, false);
            // The user's name and Login side by side along its top, the lock's controls in rows below them (the current project;
            // the name and Create; the dropdown, Clone and Load), so a click at each part's point lands on it.
            Row(panel, 0.75f, 1, "_userText", "_loginButton");
            Row(panel, 0, 0.75f, "Projects");
            Rows(projects, new[] { "_currentProjectName" }, new[] { "_projectNameInput", "_createButton" }, new[] { "_dropdown", "_cloneButton", "_loadButton" });
            // The licence check's refusal opens its popup here, as on the login menu.
            PopupFactory<UserInputViewFactory>(canvas, "Popups", UserInputViewPrefab());
            PopupWindows(canvas);
            // No login menu comes before it, so the start loads the region list and hosts for its sign-in as the login menu does.
            if (Injector.Resolve<IRegions>().Auths == null) Injector.Resolve<IConfigApi>().StartLoadRegionAuths();
            // Its projects are the testing ones (EventSourcingApiController.IsTesting), as the login menu's Offline leaves the app.
            Injector.Resolve<IOfflineMode>().Value = true;
            return Wake(context, canvas);
        }
    }
}
