using System;
using System.Collections.Generic;

/// <summary>
/// A list taken from a pool; disposing it clears it and gives it back, for `using` blocks.
/// </summary>
public class PooledList<T> : List<T>, IDisposable
{
	public static PooledList<T> Acquire(int capacity = 0)
	{
		var list = ObjectPool.Acquire<PooledList<T>>();
		if (list.Capacity < capacity)
			list.Capacity = capacity;
		return list;
	}

	public void Dispose()
	{
		Clear();
		ObjectPool.Release(this);
	}
}
