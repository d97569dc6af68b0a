// Stand-in for AsyncAwaitUtil's AsyncCoroutineRunner: a hidden, persistent behaviour that runs the
// coroutines behind awaited yield instructions on the main thread.
using System;
using System.Collections;
using UnityEngine;

namespace AsyncAwaitUtil
{
    public class AsyncCoroutineRunner : MonoBehaviour
    {
        static AsyncCoroutineRunner _instance;

        public static AsyncCoroutineRunner Instance
        {
            get
            {
                if (_instance == null)
                {
                    var go = new GameObject("AsyncCoroutineRunner") { hideFlags = HideFlags.HideAndDontSave };
                    DontDestroyOnLoad(go);
                    _instance = go.AddComponent<AsyncCoroutineRunner>();
                }
                return _instance;
            }
        }

        /// <summary>Runs the action on the main thread: now when already on it, else at the next frame.</summary>
        internal static void OnMainThread(Action action)
        {
            if (HeadlessPlayer.IsMainThread) action();
            else HeadlessPlayer.Context.Post(_ => action(), null);
        }
    }
}
