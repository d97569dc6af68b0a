/*
 * Recycles instances of a prefab instead of creating and destroying them. A static dictionary
 * keeps one pool per prefab. Idle items sit under a hidden, inactive container object, and
 * destroying that container disposes the pool and drops it from the dictionary. ActivePrefabPool
 * wraps one shared pool and tracks the items it has handed out, so they can be returned in bulk or
 * trimmed to a count.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Debug = UnityEngine.Debug;
using UnityEngine;
using Object = UnityEngine.Object;

public class ActivePrefabPool<T> : IDisposable where T : class
{
	public readonly List<T> ActiveItems;

	private IPrefabPool<T> _pool;

	public T Prefab
	{
		get => _pool?.Prefab;
		set
		{
			// Changing the prefab first returns every active item to the old pool, because those
			// items came from it.
			if (value == Prefab)
			{
				return;
			}

			ReleaseAllAndClear();
			_pool = value != null ? PrefabPool.GetPool(value) : null;
		}
	}

	public ActivePrefabPool()
	{
		ActiveItems = new List<T>();
	}

	public T Acquire(Transform parent)
	{
		var next = _pool.Acquire(parent);
		ActiveItems.Add(next);
		return next;
	}

	/// <summary>
	/// When index is past the end, the new item is appended at the end rather than at index, so
	/// callers should walk indices in order.
	/// </summary>
	public T GetOrAcquire(int index, Transform parent)
	{
		if (index >= ActiveItems.Count)
		{
			return Acquire(parent);
		}

		return ActiveItems[index];
	}

	public void Release(T item)
	{
		if (ActiveItems.Remove(item))
		{
			_pool?.Release(item);
		}
	}

	public void ReleaseExcess(int count)
	{
		while (ActiveItems.Count > count)
		{
			var item = ActiveItems.RemoveAtGet(ActiveItems.Count - 1);
			_pool?.Release(item);
		}
	}

	public void ReleaseAllAndClear()
	{
		_pool?.ReleaseAllAndClear(ActiveItems);
	}

	/// <summary>
	/// The pool is shared by every user of the same prefab, so disposing it here affects them too.
	/// </summary>
	public void Dispose()
	{
		_pool?.Dispose();
	}
}

public static class PrefabPool
{
	public static IPrefabPool<T> GetPool<T>(T prefab) where T : class
	{
		return PrefabPool<T>.GetPool(prefab);
	}

	public static T Acquire<T>(T prefab, Transform parent) where T : class
	{
		return PrefabPool<T>.Acquire(prefab, parent);
	}

	public static void Acquire<T>(T prefab, Transform parent, out T item) where T : class
	{
		item = Acquire(prefab, parent);
	}

	public static void Release<T>(T prefab, T item) where T : class
	{
		PrefabPool<T>.Release(prefab, item);
	}
}

public class PrefabPool<T> : IPrefabPool<T> where T : class
{
	public static IPrefabPool<T> GetPool(T prefab)
	{
		if (!PrefabToPool.TryGetValue(prefab, out var pool))
		{
			PrefabToPool.Add(prefab, pool = new PrefabPool<T>(prefab));
		}

		return pool;
	}

	public T Prefab { get; }
	public int Count => Items.Count;

	private readonly List<T> Items = new List<T>();
	private static readonly Dictionary<T, IPrefabPool<T>> PrefabToPool = new Dictionary<T, IPrefabPool<T>>();

	private Transform _itemContainer;

	public PrefabPool(T prefab)
	{
		Prefab = prefab;
		var goParent = new GameObject($"{nameof(PrefabPool)}<{typeof(T).Name}>");
		goParent.AddComponent<OnDestroyEvent>().CallOnDestroy += Dispose;
		// The inactive container hides parked items, since children of an inactive object are
		// inactive in the hierarchy.
		goParent.SetActive(false);
		_itemContainer = goParent.transform;
	}

	public void Dispose()
	{
		PrefabToPool.Remove(Prefab);
		Items.Clear();
		if (_itemContainer != null)
		{
			Object.Destroy(_itemContainer.gameObject);
		}
	}

	public static T Acquire(T prefab, Transform parent)
	{
		return GetPool(prefab).Acquire(parent);
	}

	/// <summary>
	/// Reuses the most recently released item first and reparents it without keeping its world
	/// position. An empty pool instantiates a new copy under parent.
	/// </summary>
	public T Acquire(Transform parent)
	{
		if (Items.Count == 0)
		{
			return Object.Instantiate(Prefab as Object, parent) as T;
		}

		var pos = Items.Count - 1;
		var item = Items[pos];
		Items.RemoveAt(pos);

		if (item.TryGetTransform(out var transform))
		{
			transform.SetParent(parent, false);
		}

		return item;
	}

	public static void Release(T prefab, T item)
	{
		GetPool(prefab).Release(item);
	}

	public void Release(T item)
	{
		// A destroyed container means the pool is gone, so the item is destroyed instead of
		// parked.
		if (_itemContainer == null)
		{
			// happens on application quit
			if (item.TryGetGameObject(out var go))
			{
				Object.Destroy(go);
			}

			return;
		}

		if (item.TryGetTransform(out var transform))
		{
			transform.SetParent(_itemContainer, false);
		}

		Items.Add(item);
	}

	public void ReleaseAllAndClear(List<T> items)
	{
		if (items == null)
		{
			return;
		}

		foreach (var x in items)
		{
			if (x != null)
			{
				Release(x);
			}
		}

		items.Clear();
	}

	public void ReleaseAllAndClear(HashSet<T> items)
	{
		if (items == null)
		{
			return;
		}

		foreach (var x in items)
		{
			if (x != null)
			{
				Release(x);
			}
		}

		items.Clear();
	}

	public void ReleaseAllAndClear(ICollection<T> items)
	{
		if (items == null)
		{
			return;
		}

		// Lists and hash sets go to the typed overloads, whose foreach uses their struct
		// enumerators.
		if (items is List<T> list)
		{
			ReleaseAllAndClear(list);
			return;
		}

		if (items is HashSet<T> hashSet)
		{
			ReleaseAllAndClear(hashSet);
			return;
		}

		foreach (var x in items)
		{
			if (x != null)
			{
				Release(x);
			}
		}

		items.Clear();
	}

	public void SetHPParent()
	{
		_itemContainer.SetHPParent();
	}
	

	/// <summary>
	/// Calls are compiled away unless LOG_PREFAB_POOLING is defined.
	/// </summary>
	[Conditional("LOG_PREFAB_POOLING")]
	public static void Log(string message)
	{
		Debug.Log($"{typeof(T).Name} {message}");
	}
}
