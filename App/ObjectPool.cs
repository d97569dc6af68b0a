/*
 * Hands out reusable objects from one stack per exact type, held in the static generic Pool<T>, so
 * List<int> and List<string> never share a pool. Acquire pops a pooled item or constructs a new
 * one. The type-specific Release overloads empty the object and push it back. Releaser runs a
 * release delegate at the end of a using block.
 */
using System;
using System.Collections.Generic;
using System.Text;

/// <summary>
/// Reuses short-lived lists, sets, dictionaries, string builders and other objects. Released
/// containers are cleared before they go back to their pool.
/// </summary>
public static class ObjectPool
{
	private static class Pool<T> where T : class, new()
	{
		public static readonly Stack<T> Items = new Stack<T>();

		public static T Acquire()
		{
			// Locking the stack lets several threads acquire and release at once. An empty pool
			// falls back to new T().
			lock (Items)
				return Items.Count > 0 ? Items.Pop() : new T();
		}

		public static void Release(T item)
		{
			// A null item is dropped rather than stored.
			if (item == null)
				return;
			lock (Items)
				Items.Push(item);
		}
	}

	/// <summary>
	/// Releases the acquired object when disposed, for `using` blocks.
	/// </summary>
	public readonly struct Releaser<T> : IDisposable where T : class, new()
	{
		private readonly T Item;
		private readonly Action<T> ReleaseAction;

		public Releaser(T item, Action<T> releaseAction)
		{
			Item = item;
			ReleaseAction = releaseAction;
		}

		public void Dispose() => ReleaseAction(Item);
	}

	public static T Acquire<T>() where T : class, new() => Pool<T>.Acquire();

	/// <summary>
	/// This generic path pushes the item as it is, without clearing it. The List, HashSet,
	/// Dictionary and StringBuilder overloads below clear first.
	/// </summary>
	public static void Release<T>(T item) where T : class, new() => Pool<T>.Release(item);

	public static List<T> AcquireList<T>(int capacity = 0)
	{
		var list = Pool<List<T>>.Acquire();
		// Capacity only grows: a pooled list of capacity 64 asked for 10 keeps 64.
		if (list.Capacity < capacity)
			list.Capacity = capacity;
		return list;
	}

	public static Releaser<List<T>> AcquireList<T>(out List<T> list)
	{
		list = AcquireList<T>();
		// The method group binds to the more specific List overload, so disposing clears the list
		// before pooling it.
		return new Releaser<List<T>>(list, Release);
	}

	public static HashSet<T> AcquireSet<T>() => Pool<HashSet<T>>.Acquire();

	public static Dictionary<TKey, TValue> AcquireDictionary<TKey, TValue>() => Pool<Dictionary<TKey, TValue>>.Acquire();

	public static Releaser<Dictionary<TKey, TValue>> AcquireDictionary<TKey, TValue>(out Dictionary<TKey, TValue> dictionary)
	{
		dictionary = AcquireDictionary<TKey, TValue>();
		return new Releaser<Dictionary<TKey, TValue>>(dictionary, Release);
	}

	public static StringBuilder AcquireStringBuilder() => Pool<StringBuilder>.Acquire();

	public static void Release<T>(this List<T> list)
	{
		if (list == null)
			return;
		list.Clear();
		Pool<List<T>>.Release(list);
	}

	public static void Release<T>(this HashSet<T> set)
	{
		if (set == null)
			return;
		set.Clear();
		Pool<HashSet<T>>.Release(set);
	}

	public static void Release<TKey, TValue>(this Dictionary<TKey, TValue> dictionary)
	{
		if (dictionary == null)
			return;
		dictionary.Clear();
		Pool<Dictionary<TKey, TValue>>.Release(dictionary);
	}

	/// <summary>
	/// Releases the set and clears the field that held it.
	/// </summary>
	public static void Release<T>(ref HashSet<T> set)
	{
		// Binds to the HashSet overload, which clears and pools the set and skips a null one.
		Release(set);
		set = null;
	}

	public static void Release(StringBuilder stringBuilder)
	{
		if (stringBuilder == null)
			return;
		stringBuilder.Clear();
		Pool<StringBuilder>.Release(stringBuilder);
	}

	/// <summary>
	/// Returns the built text and releases the builder.
	/// </summary>
	public static string ReleaseToString(this StringBuilder stringBuilder)
	{
		// The text is read before Release clears the builder.
		var text = stringBuilder.ToString();
		Release(stringBuilder);
		return text;
	}
}
