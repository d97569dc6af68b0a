using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Small list helpers used by the selection, mesh and tree-view code.
/// </summary>
public static class ListExtensions
{
	/// <summary>
	/// Adds the item unless the collection holds it already; true when it was added.
	/// </summary>
	public static bool AddIfNew<T>(this ICollection<T> collection, T item)
	{
		if (collection.Contains(item))
			return false;
		collection.Add(item);
		return true;
	}

	/// <summary>
	/// Grows the list with default items or drops items from its end until it holds count items.
	/// </summary>
	public static void SetCount<T>(this List<T> list, int count)
	{
		if (list.Count > count)
			list.RemoveRange(count, list.Count - count);
		while (list.Count < count)
			list.Add(default);
	}

	/// <summary>
	/// Destroys every item (a component's whole game object) and empties the list.
	/// </summary>
	public static void DestroyAllAndClear<T>(this List<T> list) where T : Object
	{
		foreach (var item in list)
		{
			if (item is Component component)
			{
				if (component != null) Object.Destroy(component.gameObject);
			}
			else if (item != null)
			{
				Object.Destroy(item);
			}
		}
		list.Clear();
	}
}
