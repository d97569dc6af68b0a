// The offline testing scene, a developer's scene that no scene of IScenes loads: SceneContext with TestingSceneInstaller
// and, on a canvas, the offline testing panel (OfflineTestingController). The start opens it when its name is given on
// the command line.
using Zenject;

namespace Player
{
    public static partial class Scenes
    {
        public const string Testing = "TestingScene";

        public static SceneContext TestingScene()
        {
            var (context, canvas) = Scene<TestingSceneInstaller>();
            View<OfflineTestingController>(canvas, "OfflineTesting");
            return Wake(context, canvas);
        }
    }
}
