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

	/// <summary>
	/// Grows the list to count items with default values; a longer list is left as it is.
	/// </summary>
	public void IncreaseCount(int count)
	{
		while (Count < count)
			Add(default);
	}

	public void Dispose()
	{
		Clear();
		ObjectPool.Release(this);
	}
}
