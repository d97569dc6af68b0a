// Stand-in for the Unity engine: the headless player loop that a start program drives frame by frame.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>The engine's frame loop: a start program (or a test) calls <see cref="Frame"/>.</summary>
    public static class HeadlessPlayer
    {
        internal static readonly Stopwatch Clock = Stopwatch.StartNew();
        static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        static readonly List<Object> s_DestroyQueue = new List<Object>();
        static readonly List<Object> s_Assets = new List<Object>();
        static readonly List<Scheduled> s_Scheduled = new List<Scheduled>();
        static double s_LastFrame = -1;
        static Thread s_MainThread;
        [ThreadStatic] internal static bool CreatingAsset;

        sealed class Scheduled { public float At; public Action Act; public MonoBehaviour Owner; public string Method; public float Repeat; }

        /// <summary>Work posted to the main thread (async continuations), run each frame.</summary>
        public static readonly MainThreadContext Context = new MainThreadContext();
        /// <summary>Raised at the start of each frame, before scripts run (the start feeds input here).</summary>
        public static event Action BeforeFrame;
        /// <summary>Raised after each frame.</summary>
        public static event Action AfterFrame;
        /// <summary>When set above zero, each frame advances the clock by this many seconds instead of real time.</summary>
        public static float FixedStep { get; set; }
        /// <summary>True once Init made a main thread (work from other threads is then posted to it).</summary>
        public static bool HasMainThread => s_MainThread != null;
        public static bool IsMainThread => s_MainThread == null || Thread.CurrentThread == s_MainThread;

        /// <summary>Makes the calling thread the engine's main thread and installs its synchronization context, so
        /// async continuations run in the frame loop (a start program calls it; without it frames run on any thread), and reads
        /// the screen and quality settings kept at an earlier start.</summary>
        public static void Init()
        {
            s_MainThread = Thread.CurrentThread;
            SynchronizationContext.SetSynchronizationContext(Context);
            Screen.ReadPlayerPrefs();
            QualitySettings.ReadPlayerPrefs();
        }

        internal static void Register(MonoBehaviour mb) { s_Behaviours.Add(mb); }

        internal static void QueueDestroy(Object o) { lock (s_DestroyQueue) s_DestroyQueue.Add(o); }

        internal static void AddAsset(Object o) { lock (s_Assets) s_Assets.Add(o); }
        internal static IEnumerable<Object> Assets() { lock (s_Assets) { s_Assets.RemoveAll(a => a.m_Destroyed); return s_Assets.ToArray(); } }

        internal static void AddRoot(GameObject go) => go.m_Scene.Data?.Roots.Add(go);
        internal static IEnumerable<GameObject> SceneRoots() => SceneManager.AllScenes().SelectMany(s => s.Roots.ToArray()).Where(g => !g.m_Destroyed);
        internal static IEnumerable<GameObject> SceneObjects() => SceneRoots().SelectMany(r => r.SelfAndDescendants(true));

        internal static void Schedule(float at, Action act, MonoBehaviour owner = null, string method = null, float repeat = -1f)
        { lock (s_Scheduled) s_Scheduled.Add(new Scheduled { At = at, Act = act, Owner = owner, Method = method, Repeat = repeat }); }
        internal static void CancelInvoke(MonoBehaviour mb, string method)
        { lock (s_Scheduled) s_Scheduled.RemoveAll(s => s.Owner == (object)mb && s.Method != null && (method == null || s.Method == method)); }
        internal static bool IsInvoking(MonoBehaviour mb, string method)
        { lock (s_Scheduled) return s_Scheduled.Any(s => s.Owner == (object)mb && s.Method != null && (method == null || s.Method == method)); }

        /// <summary>Runs frames until <paramref name="until"/> holds or <paramref name="maxFrames"/> have run; true when it held.</summary>
        public static bool RunUntil(Func<bool> until, int maxFrames = 1000, int sleepMs = 0)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (until()) return true;
                Frame();
                if (sleepMs > 0) Thread.Sleep(sleepMs);
            }
            return until();
        }

        public static void Frames(int n) { for (int i = 0; i < n; i++) Frame(); }

        /// <summary>Runs one frame of the player loop.</summary>
        public static void Frame()
        {
            double now = Clock.Elapsed.TotalSeconds;
            float dt = FixedStep > 0f ? FixedStep : (s_LastFrame < 0 ? 0.02f : (float)Math.Min(now - s_LastFrame, Time.maximumDeltaTime));
            s_LastFrame = now;
            Time.Advance(dt);

            BeforeFrame?.Invoke();
            Context.RunPending();
            SceneManager.ProcessPending();
            RunScheduled();
            RunStarts();

            var live = Running();
            foreach (var mb in live) if (mb.isActiveAndEnabled && mb.m_Started) Lifecycle.Call(mb, "FixedUpdate");
            foreach (var mb in live) if (mb.isActiveAndEnabled && mb.m_Started) Lifecycle.Call(mb, "Update");
            Coroutines.ResumeUpdate();
            SceneManager.ProcessPendingUnloads();
            Context.RunPending();
            RunStarts();
            foreach (var mb in Running()) if (mb.isActiveAndEnabled && mb.m_Started) Lifecycle.Call(mb, "LateUpdate");
            Canvas.ForceUpdateCanvases();   // the canvases' layout pass, as before Unity renders
            Coroutines.ResumeEndOfFrame();
            FlushDestroy();
            Input.EndFrame();
            AfterFrame?.Invoke();
        }

        static List<MonoBehaviour> Running()
        {
            s_Behaviours.RemoveAll(b => b.m_Destroyed);
            return s_Behaviours.Select((b, i) => (b, i)).OrderBy(x => Lifecycle.Order(x.b)).ThenBy(x => x.i).Select(x => x.b).ToList();
        }

        static void RunStarts()
        {
            while (true)
            {
                var ready = Lifecycle.PendingStart.Where(mb => mb.m_Destroyed || (mb.isActiveAndEnabled && !mb.m_Started)).ToList();
                Lifecycle.PendingStart.RemoveAll(mb => mb.m_Destroyed || mb.m_Started);
                ready.RemoveAll(mb => mb.m_Destroyed);
                if (ready.Count == 0) return;
                foreach (var mb in ready.OrderBy(Lifecycle.Order))
                {
                    Lifecycle.PendingStart.Remove(mb);
                    if (mb.m_Started || !mb.isActiveAndEnabled) continue;
                    mb.m_Started = true;
                    Lifecycle.Call(mb, "Start");
                }
            }
        }

        static void RunScheduled()
        {
            List<Scheduled> due;
            lock (s_Scheduled) { due = s_Scheduled.Where(s => s.At <= Time.time).OrderBy(s => s.At).ToList(); foreach (var s in due) s_Scheduled.Remove(s); }
            foreach (var s in due)
            {
                if (s.Method != null)
                {
                    if (s.Owner == null) continue;
                    Lifecycle.Invoke(s.Owner, s.Method, null);
                    if (s.Repeat > 0f && s.Owner != null) { s.At += s.Repeat; lock (s_Scheduled) s_Scheduled.Add(s); }
                }
                else s.Act();
            }
        }

        /// <summary>Destroys what Object.Destroy asked for this frame (Unity does it at the end of the frame).</summary>
        public static void FlushDestroy()
        {
            while (true)
            {
                Object[] q;
                lock (s_DestroyQueue) { q = s_DestroyQueue.ToArray(); s_DestroyQueue.Clear(); }
                if (q.Length == 0) return;
                foreach (var o in q) if (!o.m_Destroyed) o.DestroyNow();
            }
        }

        /// <summary>Sends a message (OnApplicationFocus, OnApplicationPause...) to every running script.</summary>
        internal static void Broadcast(string message, object value)
        {
            foreach (var mb in Running()) if (mb.isActiveAndEnabled) Lifecycle.Invoke(mb, message, value);
        }

        /// <summary>Quits: raises Application's quit events and OnApplicationQuit, then destroys every object.</summary>
        public static void Shutdown()
        {
            foreach (var mb in Running().ToArray()) if (mb.gameObject.Runs) Lifecycle.Call(mb, "OnApplicationQuit");
            Application.RaiseQuitting();
            foreach (var r in SceneRoots().ToArray()) r.DestroyNow();
            PlayerPrefs.Save();
        }
    }

    /// <summary>Queues posted work for the main thread, as Unity's synchronization context does.</summary>
    public sealed class MainThreadContext : SynchronizationContext
    {
        readonly ConcurrentQueue<(SendOrPostCallback, object)> m_Queue = new ConcurrentQueue<(SendOrPostCallback, object)>();
        public override void Post(SendOrPostCallback d, object state) => m_Queue.Enqueue((d, state));
        public override void Send(SendOrPostCallback d, object state)
        {
            if (HeadlessPlayer.IsMainThread) { d(state); return; }
            using var done = new ManualResetEventSlim();
            Post(s => { try { d(s); } finally { done.Set(); } }, state);
            done.Wait();
        }
        public override SynchronizationContext CreateCopy() => this;
        public int Pending => m_Queue.Count;
        /// <summary>Drops the work queued so far unrun, as the work of a process that ends goes with it.</summary>
        public void DropPending() => m_Queue.Clear();
        /// <summary>Runs the work queued so far. A frame run on a thread with no context of its own (a test's clean-up)
        /// runs it with this one current, as Unity's main thread always has it, so what the work awaits next comes back
        /// here rather than to the thread pool (where a loop that yields until a sign-in would spin).</summary>
        public void RunPending()
        {
            var outer = Current;
            if (outer == null) SetSynchronizationContext(this);
            try
            {
                int n = m_Queue.Count;
                while (n-- > 0 && m_Queue.TryDequeue(out var w))
                {
                    try { w.Item1(w.Item2); }
                    catch (Exception e) { Debug.LogException(e); }
                }
            }
            finally { SetSynchronizationContext(outer); }
        }
    }
}
