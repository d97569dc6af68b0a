/*
 * Steps queued enumerators on each update callback of the given coroutine runner, and drops an
 * enumerator when it finishes. The constructor registers MoveNext and Dispose removes it, so
 * stepping goes on until the runner is disposed.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// This must be initialized during awake or better
/// </summary>
public class IEnumeratorRunner : IDisposable
{
	public readonly int BatchSize;
	public readonly ICoroutineRunner Coroutines;
	private readonly List<IEnumeratorWrapper> _wrappers = new();

	public IEnumeratorRunner(int batchSize, ICoroutineRunner coroutines)
	{
		BatchSize = batchSize;
		Coroutines = coroutines;
		Coroutines.AddUpdateAction(MoveNext);
	}
	
	public void Dispose()
	{
		Coroutines.RemoveUpdateAction(MoveNext);
	}
	
	public void Queue(IEnumerator task)
	{
		_wrappers.Add(new IEnumeratorWrapper(task));
	}

	private void MoveNext()
	{
		int tasksMoved = 0;
		for(int i = 0; i < _wrappers.Count;)
		{
			// A null entry counts as finished. On removal, i stays put because the next entry
			// shifts into that slot.
			if(!(_wrappers[i]?.MoveNext() ?? false))
			{
				_wrappers.RemoveAt(i);
			}
			else
			{
				i++;
			}
			tasksMoved++;

			// With BatchSize 3 and five queued, the first three entries step each update and the
			// last two wait until earlier ones finish. Zero or less steps every entry.
			if(BatchSize > 0 && tasksMoved >= BatchSize) break;
		}
	}
}
