using System.Collections.Generic;

/// <summary>
/// Converts selected or dragged items to the type a caller wants: the item itself when it is of
/// that type, else what it stands for through <see cref="IProxy{T}"/> (e.g. a resource instance
/// for its assignment).
/// </summary>
public static class ProxyExtensions
{
	public static bool TryGetProxy<T>(this object item, out T proxy)
	{
		switch (item)
		{
			case T self:
				proxy = self;
				return true;
			case IProxy<T> other:
				proxy = other.Proxy;
				return proxy != null;
			default:
				proxy = default;
				return false;
		}
	}

	/// <summary>
	/// Adds the proxy of every item that has one; the others are skipped.
	/// </summary>
	public static void GatherProxies<T>(this IReadOnlyList<object> items, List<T> proxies)
	{
		foreach (var item in items)
		{
			if (item.TryGetProxy(out T proxy)) proxies.Add(proxy);
		}
	}

	public static bool TryConvertFirst<T>(this IReadOnlyList<object> items, out T first)
	{
		first = default;
		return items.Count > 0 && items[0].TryGetProxy(out first);
	}

	/// <summary>
	/// True only when there is exactly one item and it converts.
	/// </summary>
	public static bool TryGetOneProxy<T>(this IReadOnlyList<object> items, out T proxy)
	{
		proxy = default;
		return items.Count == 1 && items[0].TryGetProxy(out proxy);
	}

	/// <summary>
	/// True only when there is at least one item and every item converts; the list is never null.
	/// </summary>
	public static bool TryConvertAll<T>(this IReadOnlyList<object> items, out List<T> all)
	{
		all = new List<T>(items.Count);
		foreach (var item in items)
		{
			if (!item.TryGetProxy(out T proxy)) return false;
			all.Add(proxy);
		}
		return all.Count > 0;
	}

	/// <summary>
	/// The proxies of the items that have one; true when at least one converts.
	/// </summary>
	public static bool TryConvertAny<T>(this IReadOnlyList<object> items, out List<T> any)
	{
		any = new List<T>(items.Count);
		items.GatherProxies(any);
		return any.Count > 0;
	}
}
