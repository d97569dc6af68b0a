using System;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Viewer
{
    /// <summary>
    /// The viewer scene as its scene file would hold it: "CameraRoot" (MouseOrbit,
    /// KeyboardController, XRManager) with a "CameraOffset" child holding the MainCamera and the HUD
    /// text, and the TrimBimViewer object whose hud is the HudController's object. Its materials are
    /// left for the engine's blank placeholders.
    /// </summary>
    public sealed class ViewerScene : IDisposable
    {
        public GameObject CameraRoot;
        public Camera Camera;
        public TrimBimViewer Viewer;
        public HudController Hud;
        public MouseOrbit Orbit;
        public KeyboardController Keyboard;
        public XRManager XR;
        RuntimePlatform platform;
        float fixedStep;

        public static ViewerScene Build(params string[] fileNames)
        {
            var s = new ViewerScene { platform = Application.platform, fixedStep = HeadlessPlayer.FixedStep };
            // The player reports the platform it runs on.
            if (OperatingSystem.IsLinux()) Application.platform = RuntimePlatform.LinuxPlayer;
            HeadlessPlayer.FixedStep = 1f / 30f;
            RunInitializers(false);

            s.CameraRoot = new GameObject("CameraRoot");
            s.CameraRoot.SetActive(false);
            var offset = new GameObject("CameraOffset");
            offset.transform.SetParent(s.CameraRoot.transform, false);
            var camera = new GameObject("Main Camera") { tag = "MainCamera" };
            camera.transform.SetParent(offset.transform, false);
            s.Camera = camera.AddComponent<Camera>();
            var hud = new GameObject("Hud");
            hud.transform.SetParent(camera.transform, false);
            hud.transform.localPosition = new Vector3(0, 0, 2);
            hud.AddComponent<TextMesh>();
            s.Hud = hud.AddComponent<HudController>();
            s.Orbit = s.CameraRoot.AddComponent<MouseOrbit>();
            s.Orbit.turnSpeed = 4f;
            s.Orbit.panSpeed = 2f;
            s.Orbit.zoomSpeed = 20f;
            s.Keyboard = s.CameraRoot.AddComponent<KeyboardController>();
            s.XR = s.CameraRoot.AddComponent<XRManager>();

            var viewer = new GameObject("TrimBimViewer");
            viewer.SetActive(false);
            s.Viewer = viewer.AddComponent<TrimBimViewer>();
            s.Viewer.fileNames = fileNames;
            s.Viewer.hud = hud;

            s.CameraRoot.SetActive(true);
            viewer.SetActive(true);
            RunInitializers(true);
            return s;
        }

        /// <summary>The app's [RuntimeInitializeOnLoadMethod] methods, before or after the scene loads, as the player runs them.</summary>
        static void RunInitializers(bool afterSceneLoad)
        {
            var methods = typeof(TrimBimViewer).Assembly.GetTypes()
                .SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                .Select(m => (m, a: m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>()))
                .Where(x => x.a != null && (x.a.loadType == RuntimeInitializeLoadType.AfterSceneLoad) == afterSceneLoad)
                .OrderByDescending(x => x.a.loadType);
            foreach (var (m, _) in methods)
            {
                try { m.Invoke(null, null); }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            }
        }

        /// <summary>Quits: OnApplicationQuit (the viewer releases its models), then every object goes.</summary>
        public void Dispose()
        {
            HeadlessPlayer.Shutdown();
            Application.platform = platform;
            HeadlessPlayer.FixedStep = fixedStep;
        }

        /// <summary>Runs frames until every file has made its "modelroot N" object or been reported as failing to parse
        /// (the viewer passes over such a file), and the HUD progress is cleared.</summary>
        public bool RunUntilLoaded(int maxFrames = 20000)
        {
            int failed = 0;
            Application.LogCallback onLog = (message, _, _) => { if (message == "Failed to parse TRB model!") failed++; };
            Application.logMessageReceived += onLog;
            try
            {
                return HeadlessPlayer.RunUntil(() =>
                    Enumerable.Range(0, Viewer.fileNames.Length).Count(i => GameObject.Find("modelroot " + i) != null) + failed == Viewer.fileNames.Length
                    && Hud.GetComponent<TextMesh>().text == "", maxFrames, 1);
            }
            finally { Application.logMessageReceived -= onLog; }
        }
    }
}
