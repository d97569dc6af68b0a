// The demo menu scene, a developer's scene that no scene of IScenes loads: SceneContext with DemoMenuSceneInstaller and
// the scene's DemoMenuData (the demo icons and the starting selectables), and, on a canvas, the tooltips and the demo
// menu window with its installer. The start opens it when its name is given on the command line.
using UnityEngine;
using Zenject;

namespace Player
{
    public static partial class Scenes
    {
        public const string DemoMenu = "DemoMenu";

        public static SceneContext DemoMenuScene()
        {
            var (context, canvas) = Scene<DemoMenuSceneInstaller>();
            // The starting selectables are made as the menu's Create Resource action makes its own.
            var data = context.gameObject.AddComponent<DemoMenuData>();
            SetProperty(data, "Icons", new[] { new Texture2D(1, 1) });
            SetProperty(data, "Selectables", new System.Collections.Generic.List<DemoSelectable>());
            for (var i = 0; i < 3; i++) data.Selectables.Add(new DemoSelectable { SelectableName = $"Test {i}", GroupName = $"Newpy{i % 3}", SubGroupName = $"SubNewpy{i % 3}", IsAvailable = i % 2 == 0 });
            View<TooltipSystemView>(canvas, "TooltipSystem");
            // The menu's fields have no label, as the project menu's field templates have none (a field's label is made when it is added).
            PlaceholderFill.LeaveUnset(typeof(Deets.FieldView), "Label");
            // The menu window lies in the middle of the screen, a column as high as its list.
            Place(MenuWindow(canvas, "DemoMenu", typeof(DemoMenuInstaller)), 810, 40, 300, 1000);
            return Wake(context, canvas);
        }
    }
}
