using System;
using UnityEngine;

/// <summary>
/// Delayed Call component that executes after all update functions and persists between scenes.
/// </summary>
[DefaultExecutionOrder(10000)]
public sealed class DelayCall : MonoBehaviour
{
    /// <summary>
    /// Calls queued for deferred execution.
    /// </summary>
    public static readonly OnceOffAction UniqueCalls = new OnceOffAction();

    /// <summary>
    /// The current delay call instance.
    /// </summary>
    private static DelayCall _instance;
    
    /// <summary>
    /// Called when this script component is loaded.
    /// </summary>
    [RuntimeInitializeOnLoadMethod]
    private static void Initialize()
    {
        // Created once per play session before any scene code can rely on it. The object has no
        // other components, so this instance is the only one that flushes the queue.
        var newGameObject = new GameObject(nameof(DelayCall));
        DontDestroyOnLoad(newGameObject);
        
        _instance = newGameObject.AddComponent<DelayCall>();
        // Calls queued before this ran stay queued, so the instance starts enabled and flushes
        // them. Otherwise it sleeps so LateUpdate costs nothing until AddUnique wakes it.
        if (UniqueCalls.Count == 0)
        {
            _instance.enabled = false;
        }
    }
    
    /// <summary>
    /// Adds a call to be invoked this frame.
    /// </summary>
    /// <param name="call">Call to add to queue, will not be called if already exists.</param>
    /// <returns>True if added, false if already existed.</returns>
    public static bool AddUnique(Action call)
    {
        if (UniqueCalls.AddUnique(call))
        {
            // Before Initialize runs there is no instance. The call stays queued, and Initialize
            // sees a non-zero count and leaves the new instance enabled.
            if (_instance != null)
            {
                _instance.enabled = true;
            }

            return true;
        }

        return false;
    }
    
    /// <summary>
    /// Invokes all the queued delayed calls.
    /// </summary>
    private void LateUpdate()
    {
        // Queued calls may queue more calls, so the queue is drained repeatedly. After 10 passes
        // the component stays enabled and carries the rest to the next frame, so a call that
        // always re-queues cannot hang the frame.
        int counter = 10;
        while (UniqueCalls.Count > 0)
        {
            UniqueCalls.InvokeAndClear();
            if (--counter <= 0)
            {
                return;
            }
        }

        // Reached only once the queue is empty, which stops LateUpdate until AddUnique enables it
        // again.
        enabled = false;
    }
}
