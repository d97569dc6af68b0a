/*
 * Steps a coroutine by hand, including nested coroutines, keeping running enumerators on a stack
 * with the innermost on top. A yielded IEnumerator is pushed and stepped before its parent
 * resumes. A yielded Unity YieldInstruction is awaited as a Task, and MoveNext keeps returning
 * true without advancing until that task completes. Any other yielded value counts as one step.
 */
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using UnityEngine;


public class IEnumeratorWrapper
{
    private Task currentYieldInstruction;
    private Stack<IEnumerator> enumerators = new Stack<IEnumerator>();

    public IEnumeratorWrapper(IEnumerator enumerator) => enumerators.Push(enumerator);

    public bool MoveNext()
    {
        if (currentYieldInstruction != null)
        {
            if (currentYieldInstruction.IsCompleted)
            {
                currentYieldInstruction = null;
                return MoveNext();
            }

            return true;
        }
        
        bool moveNext = false;
        var top = enumerators.Peek();
        try {
            moveNext = top.MoveNext();
        } catch (System.Exception exception) {
            Debug.LogException(exception);
        }

        if (moveNext)
        {
            if (top.Current is IEnumerator iterator)
            {
                enumerators.Push(iterator);
                return MoveNext();
            }

            if (top.Current is YieldInstruction yieldInstruction)
            {
                currentYieldInstruction = WaitForYieldInstruction(yieldInstruction);
                return MoveNext();
            }
        }
        else
        {
            enumerators.Pop();

            if (enumerators.Count > 0)
            {
                return MoveNext();
            }
        }

        return moveNext;
    }

    private async Task WaitForYieldInstruction(YieldInstruction yieldInstruction)
    {
        await yieldInstruction;
    }
}
