// Stand-in for AsyncAwaitUtil's IEnumeratorAwaitExtensions: makes WaitForUpdate, yield
// instructions and AsyncOperations awaitable.
using System.Collections;
using AsyncAwaitUtil;
using UnityEngine;

public static class IEnumeratorAwaitExtensions
{
    public static SimpleCoroutineAwaiter<object> GetAwaiter(this WaitForUpdate instruction)
        => Run(instruction, null);

    public static SimpleCoroutineAwaiter<object> GetAwaiter(this YieldInstruction instruction)
        => Run(instruction, instruction);

    /// <summary>Completes when the operation raises completed (at once when it is already done).</summary>
    public static SimpleCoroutineAwaiter<AsyncOperation> GetAwaiter(this AsyncOperation operation)
    {
        var awaiter = new SimpleCoroutineAwaiter<AsyncOperation>();
        // A null operation (a scene that is not loaded) is yielded as null: it completes on the next frame.
        if (operation == null) { Run(null, null).OnCompleted(() => awaiter.Complete(null)); return awaiter; }
        operation.completed += op => awaiter.Complete(op);
        return awaiter;
    }

    static SimpleCoroutineAwaiter<object> Run(object instruction, object yielded)
    {
        var awaiter = new SimpleCoroutineAwaiter<object>();
        AsyncCoroutineRunner.OnMainThread(() => AsyncCoroutineRunner.Instance.StartCoroutine(Wait(yielded, instruction, awaiter)));
        return awaiter;
    }

    // A null yield waits for the next frame's update, as WaitForUpdate asks.
    static IEnumerator Wait(object yielded, object result, SimpleCoroutineAwaiter<object> awaiter)
    {
        yield return yielded;
        awaiter.Complete(result);
    }
}
