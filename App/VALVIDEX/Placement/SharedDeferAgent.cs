/*
 * Paces glTFast loading work against a time budget for each frame, through glTFast's defer-agent
 * interface, so a loader can ask whether to keep working or to yield. The constructor sets the
 * static Instance, computes the budget and starts a coroutine on the given host that stamps the
 * real time once per frame. ShouldDefer and BreakPoint compare the time spent since that stamp,
 * plus an expected duration, with the budget. Dispose stops the coroutine and clears Instance.
 */
using System.Collections;
using System.Threading.Tasks;
using UnityEngine;

namespace VALVIDEX.Placement
{
    public class SharedDeferAgent : GLTFast.IDeferAgent, System.IDisposable
    {
        private readonly ICoroutineRunner CoroutineHost;

        /// <summary>
        /// Seconds of work allowed per frame; the constructor replaces this starting value through
        /// SetFrameBudget.
        /// </summary>
        private float _timeBudget = 1f / 60f;
        private Coroutine _updateRoutine;
        private float _lastTime;
        public static SharedDeferAgent Instance { get; private set; }

        public SharedDeferAgent(ICoroutineRunner coroutineHost)
        {
            // A newer agent replaces Instance, and disposing any agent sets it to null.
            Instance = this;
            CoroutineHost = coroutineHost;
            SetFrameBudget();

            _updateRoutine = CoroutineHost.StartCoroutine(Update());
        }

        public void Dispose()
        {
            CoroutineHost.StopCoroutine(ref _updateRoutine);
            Instance = null;
        }

        /// <summary>
        /// frameBudget is a fraction of one frame. With the default 0.5 and a targetFrameRate of 60
        /// the budget is 0.5 / 60 ≈ 0.0083 s; a targetFrameRate of 0 or below falls back to 30,
        /// which gives about 0.0167 s.
        /// </summary>
        public void SetFrameBudget(float frameBudget = .5f)
        {
            float targetFPS = Application.targetFrameRate;
            if (targetFPS <= 0) targetFPS = 30f;

            _timeBudget = frameBudget / targetFPS;

            // Restarting the clock gives the new budget a full slice from now.
            ResetLastTime();
        }

        /// <summary>
        /// yield return null resumes once per frame, so _lastTime is restamped each frame; the loop
        /// ends when play mode stops.
        /// </summary>
        private IEnumerator Update()
        {
            while (Application.isPlaying)
            {
                ResetLastTime();
                yield return null;
            }
        }

        private void ResetLastTime()
        {
            _lastTime = Time.realtimeSinceStartup;
        }

        public bool ShouldDefer()
        {
            return !FitsInCurrentFrame(0f);
        }

        public bool ShouldDefer(float duration)
        {
            return !FitsInCurrentFrame(duration);
        }

        private bool FitsInCurrentFrame(float duration)
        {
            // The remaining time is the budget minus the time since the last stamp. With a budget
            // of 0.0083 s and 0.005 s spent, 0.0033 s is left: a 0.002 s task fits and a 0.004 s
            // task defers.
            return duration <= _timeBudget - (Time.realtimeSinceStartup - _lastTime);
        }

        /// <summary>
        /// Yields only when the budget is spent; otherwise it finishes at once and the caller goes
        /// on in the same frame.
        /// </summary>
        public async Task BreakPoint()
        {
            if (ShouldDefer())
            {
                await Task.Yield();
            }
        }

        public async Task BreakPoint(float duration)
        {
            if (ShouldDefer(duration))
            {
                await Task.Yield();
            }
        }
    }
}
