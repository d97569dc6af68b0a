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
}
