// Stand-in for the Esri ArcGIS Maps SDK: runs scheduled actions on Unity's main thread, in the
// next Update of a hidden runner object.
using System;
using System.Collections.Concurrent;
using UnityEngine;

namespace Esri.ArcGISMapsSDK.Utils
{
    public class ArcGISMainThreadScheduler
    {
        private static ArcGISMainThreadScheduler _instance;
        private readonly ConcurrentQueue<Action> _actions = new ConcurrentQueue<Action>();
        private Runner _runner;

        public static ArcGISMainThreadScheduler Instance() => _instance ??= new ArcGISMainThreadScheduler();

        public void Schedule(Action action)
        {
            _actions.Enqueue(action);
            if (_runner == null)
            {
                var go = new GameObject(nameof(ArcGISMainThreadScheduler));
                UnityEngine.Object.DontDestroyOnLoad(go);
                _runner = go.AddComponent<Runner>();
                _runner.Scheduler = this;
            }
        }

        private void Run()
        {
            while (_actions.TryDequeue(out var action))
            {
                try { action(); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        internal sealed class Runner : MonoBehaviour
        {
            internal ArcGISMainThreadScheduler Scheduler;

            private void Update() => Scheduler?.Run();
        }
    }
}
