using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Null counts as empty in every overload, so callers need no separate null check.
/// </summary>
public static class CollectionExtensions
{
	public static bool IsNullOrEmpty<T>(this IList<T> collection)
	{
		return collection == null || collection.Count < 1;
	}

	public static bool IsNullOrEmpty<TKey, TValue>(this IDictionary<TKey, TValue> collection)
	{
		return collection == null || collection.Count < 1;
	}

	public static bool IsNullOrEmpty(this ICollection collection)
	{
		return collection == null || collection.Count < 1;
	}

	// Types that are both an IList<T> or IDictionary and an ICollection, and sets and read-only
	// collections, which are neither.
	public static bool IsNullOrEmpty<T>(this List<T> collection) => collection == null || collection.Count < 1;
	public static bool IsNullOrEmpty<T>(this T[] collection) => collection == null || collection.Length < 1;
	public static bool IsNullOrEmpty<TKey, TValue>(this Dictionary<TKey, TValue> collection) => collection == null || collection.Count < 1;
	public static bool IsNullOrEmpty<T>(this HashSet<T> collection) => collection == null || collection.Count < 1;
	public static bool IsNullOrEmpty<T>(this IReadOnlyCollection<T> collection) => collection == null || collection.Count < 1;
	public static bool IsNullOrEmpty<T>(this IEnumerable<T> items) => items.IsNullOrEmptyT();
	public static bool IsNullOrEmpty<TCollection, TItem>(this IEventfulCollection<TCollection, TItem> collection)
		where TCollection : ICollection<TItem>, new() => collection == null || collection.Count < 1;

	/// <summary>
	/// A whitespace-only string is not empty here.
	/// </summary>
	public static bool IsNullOrEmpty(this string text)
	{
		return string.IsNullOrEmpty(text);
	}

	public static bool IsNullOrWhiteSpace(this string text)
	{
		return string.IsNullOrWhiteSpace(text);
	}

	/// <summary>
	/// A new list with the same items; null stays null.
	/// </summary>
	public static List<T> ToListNew<T>(this IEnumerable<T> list) => list == null ? null : new List<T>(list);

	/// <summary>
	/// A new list with the same items; null stays null.
	/// </summary>
	public static List<T> ToListCopy<T>(this List<T> list) => list.ToListNew();

	/// <summary>
	/// The number of items; 0 for null.
	/// </summary>
	public static int SafeCount<T>(this ICollection<T> collection) => collection?.Count ?? 0;

	/// <summary>
	/// Parses count integers, the i-th from getText(i).
	/// </summary>
	public static int[] ParseInts(this int count, Func<int, string> getText)
	{
		var ints = new int[count];
		for (int i = 0; i < count; i++)
			ints[i] = int.Parse(getText(i));
		return ints;
	}

	public static int RemoveWhere<T>(this List<T> list, Predicate<T> match) => list.RemoveAll(match);

	public static HashSet<T> ToSetNew<T>(this HashSet<T> set) => set == null ? null : new HashSet<T>(set);

	/// <summary>
	/// True when the collection holds exactly one item, which is given out.
	/// </summary>
	public static bool TryGetOnlyOne<T>(this IEnumerable<T> items, out T item)
	{
		item = default;
		if (items == null) return false;
		using var e = items.GetEnumerator();
		if (!e.MoveNext()) return false;
		item = e.Current;
		if (!e.MoveNext()) return true;
		item = default;
		return false;
	}

	/// <summary>
	/// True when the list holds exactly one item and it is a T.
	/// </summary>
	public static bool TryGetOnlyOneOfType<T>(this IReadOnlyList<object> items, out T item)
	{
		item = default;
		if (items == null || items.Count != 1 || items[0] is not T only) return false;
		item = only;
		return true;
	}

	public static Dictionary<TKey, TValue> ToDictionaryCopy<TKey, TValue>(this Dictionary<TKey, TValue> dictionary)
		=> dictionary == null ? null : new Dictionary<TKey, TValue>(dictionary);

	public static List<TOut> ConvertAllToList<TIn, TOut>(this IEnumerable<TIn> items, Func<TIn, TOut> convert)
	{
		var list = new List<TOut>();
		foreach (var item in items)
			list.Add(convert(item));
		return list;
	}

	public static HashSet<TOut> ConvertAllToSet<TIn, TOut>(this IEnumerable<TIn> items, Func<TIn, TOut> convert)
	{
		var set = new HashSet<TOut>();
		foreach (var item in items)
			set.Add(convert(item));
		return set;
	}

	public static HashSet<T> ToSet<T>(this IEnumerable<T> items) => new HashSet<T>(items);

	/// <summary>
	/// Adds the item when add is true, otherwise removes it.
	/// </summary>
	public static void AddOrRemove<T>(this ICollection<T> collection, bool add, T item)
	{
		if (add)
			collection.Add(item);
		else
			collection.Remove(item);
	}

	public static TOut[] ConvertAllToArray<TIn, TOut>(this IEnumerable<TIn> items, Func<TIn, TOut> convert)
		=> items.ConvertAllToList(convert).ToArray();

	/// <summary>
	/// False, with value left default, when index is outside the list.
	/// </summary>
	public static bool TryGet<T>(this IReadOnlyList<T> list, int index, out T value)
	{
		if (list != null && index >= 0 && index < list.Count)
		{
			value = list[index];
			return true;
		}
		value = default;
		return false;
	}

	/// <summary>
	/// Removes the item at index and returns it.
	/// </summary>
	public static T RemoveAtGet<T>(this List<T> list, int index)
	{
		var item = list[index];
		list.RemoveAt(index);
		return item;
	}

	/// <summary>
	/// Returns the item's index, adding it at the end first when it is not in the list.
	/// </summary>
	public static int AddIfNewGetIndex<T>(this List<T> list, T item)
	{
		var index = list.IndexOf(item);
		if (index >= 0) return index;
		list.Add(item);
		return list.Count - 1;
	}

	/// <summary>
	/// Removes every item from index count on, leaving the first count items.
	/// </summary>
	public static void RemoveAfter<T>(this List<T> list, int count)
	{
		if (count < list.Count) list.RemoveRange(count, list.Count - count);
	}

	/// <summary>
	/// Returns the item at index, adding a new one at the end when the list is not that long.
	/// </summary>
	public static T GetOrAddNew<T>(this List<T> list, int index) where T : new()
	{
		if (index < list.Count) return list[index];
		var item = new T();
		list.Add(item);
		return item;
	}

	/// <summary>
	/// Inserts the item where it keeps a list sorted by comparer in order.
	/// </summary>
	public static void AddSorted<T>(this List<T> list, T item, IComparer<T> comparer)
	{
		var index = list.BinarySearch(item, comparer);
		list.Insert(index < 0 ? ~index : index, item);
	}

	public static int FindIndex<T>(this IList<T> list, Predicate<T> match)
	{
		for (int i = 0; i < list.Count; i++)
			if (match(list[i])) return i;
		return -1;
	}

	/// <summary>
	/// Same items in any order; null counts as empty.
	/// </summary>
	public static bool ContentsAreEquivalent<T>(this IEnumerable<T> a, IEnumerable<T> b)
	{
		if (a.IsNullOrEmptyT() || b.IsNullOrEmptyT()) return a.IsNullOrEmptyT() && b.IsNullOrEmptyT();
		return new HashSet<T>(a).SetEquals(b);
	}

	public static bool IsNullOrEmptyR<T>(this IReadOnlyCollection<T> collection) => collection.IsNullOrEmpty();

	public static bool ContainsWhere<T>(this IEnumerable<T> items, Predicate<T> match)
	{
		foreach (var item in items)
			if (match(item)) return true;
		return false;
	}

	/// <summary>
	/// The first item in enumeration order; false (and default) when there is none.
	/// </summary>
	public static bool TryGetFirst<T>(this IEnumerable<T> items, out T first)
	{
		foreach (var item in items)
		{
			first = item;
			return true;
		}
		first = default;
		return false;
	}

	public static bool IsNullOrEmptyT<T>(this IEnumerable<T> enumerable)
	{
		if (enumerable == null) return true;
		using var enumerator = enumerable.GetEnumerator();
		return !enumerator.MoveNext();
	}

	/// <summary>
	/// Lists the items for logs: "[count] { a, b }", or one item a line when the delimiter starts
	/// with a new line. Items past limit are left out.
	/// </summary>
	public static string DeepToString<T>(this IEnumerable<T> enumerable, string delimiter = "\n- ", bool includeType = false, int limit = 100, Func<T, string> itemToString = null)
	{
		if (enumerable == null) return "Null";
		var isMultiline = delimiter.Length > 0 && delimiter[0] == '\n';
		var stringBuilder = ObjectPool.AcquireStringBuilder();
		if (includeType) stringBuilder.Append(enumerable.GetType().Name).Append(' ');
		stringBuilder.Append('[');
		var countPrefixIndex = stringBuilder.Length;
		stringBuilder.Append(isMultiline ? "]\n{" : "] { ");
		var count = 0;
		foreach (var item in enumerable)
		{
			count++;
			if (count > limit) continue;
			if (count > 1 || isMultiline) stringBuilder.Append(delimiter);
			stringBuilder.Append(itemToString != null ? itemToString(item) : item);
		}
		stringBuilder.Insert(countPrefixIndex, count);
		if (count > limit) stringBuilder.Append(delimiter).Append("...");
		stringBuilder.Append(isMultiline ? "\n}" : " }");
		return stringBuilder.ReleaseToString();
	}

	/// <summary>
	/// Same items in the same order.
	/// </summary>
	public static bool ContentsAreEqual<T>(this IList<T> a, IList<T> b)
	{
		if (a.IsNullOrEmpty() || b.IsNullOrEmpty()) return a.IsNullOrEmpty() && b.IsNullOrEmpty();
		if (a.Count != b.Count) return false;
		var comparer = EqualityComparer<T>.Default;
		for (int i = 0; i < a.Count; i++)
			if (!comparer.Equals(a[i], b[i])) return false;
		return true;
	}

	public static bool ContentsAreEqual<T>(this ISet<T> a, ISet<T> b)
	{
		if (a == null || a.Count == 0 || b == null || b.Count == 0) return (a == null || a.Count == 0) && (b == null || b.Count == 0);
		return a.SetEquals(b);
	}

	/// <summary>
	/// Same keys, each with an equal value.
	/// </summary>
	public static bool ContentsAreEqual<TKey, TValue>(this IDictionary<TKey, TValue> a, IDictionary<TKey, TValue> b)
	{
		if (a.IsNullOrEmpty() || b.IsNullOrEmpty()) return a.IsNullOrEmpty() && b.IsNullOrEmpty();
		if (a.Count != b.Count) return false;
		var comparer = EqualityComparer<TValue>.Default;
		foreach (var pair in a)
			if (!b.TryGetValue(pair.Key, out var value) || !comparer.Equals(pair.Value, value)) return false;
		return true;
	}
}
