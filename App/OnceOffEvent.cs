/*
 * Keeps a set of distinct delegates to run later, storing an equal delegate only once, and hands
 * them out through a reusable array.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public abstract class OnceOffEvent<T> where T : Delegate
{
	public int Count => UniqueCalls.Count;

	private readonly HashSet<T> UniqueCalls = new();

	private T _lastUniqueCall;

	public bool Contains(T call)
	{
		return UniqueCalls.Contains(call);
	}

	/// <summary>
	/// Queues the call; false when an equal call is already queued.
	/// </summary>
	public bool AddUnique(T call)
	{
		return UniqueCalls.Add(call);
	}

	public bool Remove(T call)
	{
		return UniqueCalls.Remove(call);
	}

	public void Clear()
	{
		UniqueCalls.Clear();
		_lastUniqueCall = null;
	}

	private T[] _tempCalls;

	/// <summary>
	/// The returned array is reused and may be longer than count, so only the first count entries
	/// are valid, and the next call overwrites it. Three calls first get a 16-slot array; twenty
	/// would need 32. An empty set returns null.
	/// </summary>
	public T[] GetCalls(out int count)
	{
		count = UniqueCalls.Count;
		switch (count)
		{
			case 0:
				return null;
			case > 0 when _tempCalls == null:
				var nextPowerOfTwo = Mathf.NextPowerOfTwo(count);
				_tempCalls = new T[Mathf.Max(nextPowerOfTwo, 16)];
				break;
			case > 0 when _tempCalls.Length < count:
				nextPowerOfTwo = Mathf.NextPowerOfTwo(count);
				_tempCalls = new T[nextPowerOfTwo];
				break;
		}

		UniqueCalls.CopyTo(_tempCalls);
		return _tempCalls;
	}

	public T[] GetCallsAndClear(out int count)
	{
		var calls = GetCalls(out count);
		Clear();
		return calls;
	}

	public HashSet<T>.Enumerator GetEnumerator()
	{
		return UniqueCalls.GetEnumerator();
	}
}
