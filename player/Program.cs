// The start: plays Unity's part for the app. It runs the app assembly's [RuntimeInitializeOnLoadMethod]
// methods in Unity's order, starts the backend stand-in (BackendServer) and points the program at it, builds
// the project context and registers the scenes (Scenes), loads the login menu (or the scene named) and runs the frame loop, reading typed
// commands from standard input between frames (see Commands); a click line written twice at once runs with no frame between.
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Player
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            // A player runs in its own folder, where what it ships lies (the new programme's calendar, Programme/).
            Environment.CurrentDirectory = AppContext.BaseDirectory;
            HeadlessPlayer.Init();
            // Settings (--Name=value) go to the backend stand-in, such as the email its sign-in page answers with.
            using var backend = BackendServer.Start(args.Where(a => a.StartsWith("--")).ToArray());
            backend.Use();
            Console.WriteLine("Backend stand-in: " + backend.Url);
            var app = typeof(PointerManager).Assembly;
            RunInitializers(app, RuntimeInitializeLoadType.SubsystemRegistration, RuntimeInitializeLoadType.AfterAssembliesLoaded,
                RuntimeInitializeLoadType.BeforeSplashScreen, RuntimeInitializeLoadType.BeforeSceneLoad);
            Scenes.BuildProjectContext();
            Scenes.Register();
            UnityEngine.SceneManagement.SceneManager.LoadScene(args.FirstOrDefault(a => !a.StartsWith("--")) ?? IScenes.LoginMenu);
            HeadlessPlayer.Frame();
            RunInitializers(app, RuntimeInitializeLoadType.AfterSceneLoad);

            var waiting = new ConcurrentQueue<string>();
            var lines = new BlockingCollection<string>(waiting);
            var reader = new Thread(() => { string l; while ((l = Console.ReadLine()) != null) lines.Add(l); lines.CompleteAdding(); }) { IsBackground = true };
            reader.Start();
            var commands = new Commands(Console.Out);
            while (!Application.IsQuitting)
            {
                if (lines.TryTake(out var line, 15))
                {
                    if (!commands.Run(line)) break;
                    // the same click again in one write is a double click: its press follows with no frame between
                    if (line.TrimStart().StartsWith("click ") && waiting.TryPeek(out var next) && next.Trim() == line.Trim()) continue;
                }
                else if (lines.IsCompleted) break;
                HeadlessPlayer.Frame();
            }
            HeadlessPlayer.Shutdown();
            return Application.ExitCode;
        }

        /// <summary>Calls the static [RuntimeInitializeOnLoadMethod] methods of these load types, in the order given.</summary>
        static void RunInitializers(Assembly assembly, params RuntimeInitializeLoadType[] loadTypes)
        {
            var methods = assembly.GetTypes()
                .SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                .Select(m => (m, a: m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>()))
                .Where(x => x.a != null && x.m.GetParameters().Length == 0 && !x.m.ContainsGenericParameters)
                .ToList();
            foreach (var loadType in loadTypes)
                foreach (var (m, _) in methods.Where(x => x.a.loadType == loadType))
                {
                    try { m.Invoke(null, null); }
                    catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
                }
        }
    }
}
