using System;
using System.Collections.Generic;

/// <summary>
/// Helper methods for manipulating <see cref="System.Collections.Generic.ICollection{T}"/> selections.
/// </summary>
public static class SelectionExtensions
{
	/// <summary>
	/// Only the range types need a previous anchor item; Set, Add and Toggle act on a single item.
	/// </summary>
	public static bool IsRange(this SelectionType type)
	{
		return type == SelectionType.AddRange || type == SelectionType.RemoveRange;
	}

	#region Collections
	/// <summary>
	/// Applies the selection type to the collection.
	/// Handles <see cref="SelectionType.Remove"/> and <see cref="SelectionType.Toggle"/>
	/// </summary>
	/// <returns>True if the collection has been modified.</returns>
	public static bool ApplySelection<T>(this ICollection<T> collection, SelectionType type, T item)
	{
		// A null item clears the selection under Set and leaves it unchanged under every other
		// type.
		if (item == null)
		{
			return SetNull(collection, type);
		}

		switch (type)
		{
			case SelectionType.Set:
			{
				// Lists are routed to the list overload so Set can remove by index instead of by
				// value.
				if (collection is IList<T> list)
				{
					return list.ApplySelection(type, item);
				}

				return Set(collection, item);
			}
			case SelectionType.Add:
			// Without a list of all items there is no range to walk, so AddRange adds just the one
			// item.
			case SelectionType.AddRange:
				return collection.AddIfNew(item);
			case SelectionType.RemoveRange:
				return collection.Remove(item);
			case SelectionType.Toggle:
				if (!collection.Remove(item))
				{
					collection.Add(item);
				}
				// Toggle always counts as a change because the item was either removed or added.
				return true;

			default:
				UtilityLogger.LogUnhandled(type);
				return false;
		}
	}

	/// <summary>
	/// Applies the <see cref="SelectionType"/> to the <paramref name="collection"/> using <see cref="int"/> indices as input.
	/// Handles <see cref="SelectionType.Toggle"/>
	/// </summary>
	/// <param name="collection">The collection we are updating.</param>
	/// <param name="type">The selection type.</param>
	/// <param name="index">The index of the selection input.</param>
	/// <param name="previousIndex">An index representing the previous index which was selected. Can use <c>-1</c> if either unknown or not applicable.</param>
	/// <returns>True if the collection was modified.</returns>
	public static bool ApplySelection(this ICollection<int> collection, SelectionType type, int index, int previousIndex)
	{
		switch (type)
		{
			case SelectionType.Set:
				// Setting the only selected index again is a no-op and returns false so no change
				// event fires.
				if (collection.Count == 1 && collection.Contains(index))
				{
					return false;
				}

				collection.Clear();
				collection.Add(index);
				return true;
			case SelectionType.Add:
				return collection.AddIfNew(index);
			case SelectionType.AddRange:
			{
				if (previousIndex < 0)
				{
					return collection.AddIfNew(index);
				}

				bool modified = false;
				// The walk runs from the anchor toward the new index in either direction. For
				// example, previous 5 and index 2 visit 5, 4 and 3, then 2 is added after the
				// loop.
				int sign = index > previousIndex ? 1 : -1;

				for (int i = previousIndex; i != index; i += sign)
				{
					if (collection.AddIfNew(i))
					{
						modified = true;
					}
				}

				// The loop stops before reaching index, so the target itself is added here.
				if (collection.AddIfNew(index))
				{
					modified = true;
				}

				return modified;
			}
			case SelectionType.RemoveRange:
				if (previousIndex < 0)
				{
					return collection.Remove(index);
				}

				bool didRemove = false;
				int removeSign = index > previousIndex ? 1 : -1;

				// Same walk as AddRange, removing both endpoints, so previous 2 and index 4
				// removes 2, 3 and 4.
				for (int i = previousIndex; i != index; i += removeSign)
				{
					if (collection.Remove(i))
					{
						didRemove = true;
					}
				}

				if (collection.Remove(index))
				{
					didRemove = true;
				}

				return didRemove;
			case SelectionType.Toggle:
				if (!collection.Remove(index))
				{
					collection.Add(index);
				}
				return true;

			default:
				UtilityLogger.LogUnhandled(type);
				return false;
		}
	}
	#endregion

	#region Lists
	/// <summary>
	/// Applies the selection type to the collection.
	/// Handles <see cref="SelectionType.Remove"/> and <see cref="SelectionType.Toggle"/>
	/// <para/>
	/// May have different behaviour to <see cref="ApplySelection{T}(ICollection{T}, SelectionType, T, T, IList{T})"/>
	/// </summary>
	/// <returns>True if the collection has been modified.</returns>
	public static bool ApplySelection<T>(this IList<T> selection, SelectionType type, T select)
	{
		if (select == null)
		{
			return SetNull(selection, type);
		}

		switch (type)
		{
			case SelectionType.Set:
				return selection.Set(select);
			case SelectionType.Add:
			case SelectionType.AddRange:
				return selection.AddIfNew(select);
			case SelectionType.RemoveRange:
				return selection.Remove(select);
			case SelectionType.Toggle:
				if (!selection.Remove(select))
				{
					selection.Add(select);
				}
				return true;

			default:
				UtilityLogger.LogUnhandled(type);
				return false;
		}
	}

	/// <summary>
	/// Applies the selection type to the collection.
	/// Handles <see cref="SelectionType.Remove"/> and <see cref="SelectionType.Toggle"/>
	/// <para/>
	/// Optional properties can be set to find ranged items using <see cref="SelectionType.AddRange"/> or <see cref="SelectionType.RemoveRange"/>
	/// </summary>
	/// <returns>True if the collection has been modified.</returns>
	public static bool ApplySelection<T>(this ICollection<T> selection, SelectionType type, T select, T lastSelected = default, IList<T> allItems = null)
	{
		if (select == null)
		{
			return SetNull(selection, type);
		}

		switch (type)
		{
			case SelectionType.Set:
				return selection.Set(select);
			case SelectionType.Add:
				return selection.AddIfNew(select);
			case SelectionType.AddRange:
				return selection.AddRange(select, lastSelected, allItems);
			case SelectionType.RemoveRange:
				return selection.RemoveRange(select, lastSelected, allItems);
			case SelectionType.Toggle:
				if (!selection.Remove(select))
				{
					selection.Add(select);
				}
				return true;

			default:
				UtilityLogger.LogUnhandled(type);
				return false;
		}
	}

	/// <summary>
	/// Applies the selection type to the collection.
	/// <para/>
	/// <see cref="SelectionType.Add"/> and <see cref="SelectionType.Remove"/> will cause the selection to overwrite itself if the item does not already exist and exist respectively.
	/// <para/>
	/// Optional properties can be set to find ranged items using <see cref="SelectionType.AddRange"/> or <see cref="SelectionType.RemoveRange"/>
	/// </summary>
	/// <returns>True if the collection has been modified.</returns>
	public static bool ApplySelection<T>(this IList<T> selection, SelectionType type, T select, T lastSelected = default, IList<T> allItems = null)
	{
		if (select == null)
		{
			return SetNull(selection, type);
		}

		switch (type)
		{
			case SelectionType.Set:
				return selection.Set(select);
			case SelectionType.Add:
				return selection.AddIfNew(select);
			case SelectionType.AddRange:
				return selection.AddRange(select, lastSelected, allItems);
			case SelectionType.RemoveRange:
				return selection.RemoveRange(select, lastSelected, allItems);
			case SelectionType.Toggle:
				if (!selection.Remove(select))
				{
					selection.Add(select);
				}
				return true;

			default:
				UtilityLogger.LogUnhandled(type);
				return false;
		}
	}
	
	public static bool Set<T>(this ICollection<T> selection, T select)
	{
		bool modified = false;
		// The selection is copied first because removing items while enumerating an ICollection
		// would invalidate the enumerator.
		var itemsToCheck = ObjectPool.AcquireList<T>();
		itemsToCheck.AddRange(selection);

		// Check all items in the selection
		// and remove those that do not match
		for (int i = itemsToCheck.Count - 1; i >= 0; i--)
		{
			var item = itemsToCheck[i];
			if (!EqualityComparer<T>.Default.Equals(item, select))
			{
				selection.Remove(item);
				modified = true;
			}
		}

		// Add if nothing was selected
		if (selection.Count == 0)
		{
			selection.Add(select);
			modified = true;
		}

		return modified;
	}

	public static bool Set<T>(this IList<T> selection, T select)
	{
		bool modified = false;

		// Check all items in the selection
		// and remove those that do not match
		for (int i = selection.Count - 1; i >= 0; i--)
		{
			if (!EqualityComparer<T>.Default.Equals(selection[i], select))
			{
				selection.RemoveAt(i);
				modified = true;
			}
		}

		// Add if nothing was selected
		if (selection.Count == 0)
		{
			selection.Add(select);
			modified = true;
		}

		return modified;
	}

	public static bool AddRange<T>(this ICollection<T> selection, T select, T lastSelected, IList<T> allItems)
	{
		// With an empty selection there is no anchor, so only the picked item is added.
		if (allItems == null || selection.Count == 0)
		{
			return selection.AddIfNew(select);
		}

		// If either item is missing from allItems, IndexOf returns -1.
		int lastIndex = allItems.IndexOf(lastSelected);
		int thisIndex = allItems.IndexOf(select);
		int step = Math.Sign(thisIndex - lastIndex);
		bool modified = false;

		// Don't add starting element - it is already selected by definition

		// Add to the selection until we reach our target
		while (lastIndex != thisIndex)
		{
			lastIndex += step;
			if (selection.AddIfNew(allItems[lastIndex]))
			{
				modified = true;
			}
		}

		return modified;
	}

	public static bool RemoveRange<T>(this ICollection<T> selection, T select, T lastSelected, IList<T> allItems)
	{
		if (allItems == null || selection.Count == 0)
		{
			return selection.Remove(select);
		}

		int lastIndex = allItems.IndexOf(lastSelected);
		int thisIndex = allItems.IndexOf(select);
		int step = Math.Sign(thisIndex - lastIndex);
		if (lastIndex < 0)
		{
			return selection.Remove(select);
		}

		bool modified = false;

		// Unlike AddRange, the anchor is removed and the target is not. For example, last 1 and
		// this 4 removes items 1, 2 and 3. When the two indices are equal, step is 0 and the loop
		// never ends.
		do
		{
			if (selection.Remove(allItems[lastIndex]))
			{
				modified = true;
			}
			lastIndex += step;
		}
		while (lastIndex != thisIndex);

		return modified;
	}
	#endregion

	/// <summary>
	/// Applies the selection type to the collection with a multiple items.
	/// Handles <see cref="SelectionType.Remove"/> and <see cref="SelectionType.Toggle"/>
	/// </summary>
	/// <returns>True if the <paramref name="collection"/> has been modified.</returns>
	public static bool ApplySelection<T>(this ICollection<T> collection, SelectionType type, IEnumerable<T> items)
	{
		if (items == null)
		{
			return SetNull(collection, type);
		}
		// Check for sets
		if (collection is ISet<T> set)
		{
			return set.ApplySelection(type, items);
		}

		bool modified = false;
		switch (type)
		{
			case SelectionType.Set:
				// Clearing a non-empty collection is a change even when the new items would
				// restore the same contents.
				if (collection.Count != 0)
				{
					modified = true;
				}
				collection.Clear();
				foreach (var item in items)
				{
					collection.Add(item);
					modified = true;
				}
				break;
			case SelectionType.Add:
			case SelectionType.AddRange:
				foreach (var item in items)
				{
					if (collection.AddIfNew(item))
					{
						modified = true;
					}
				}
				break;
			case SelectionType.RemoveRange:
				foreach (var item in items)
				{
					if (collection.Remove(item))
					{
						modified = true;
					}
				}
				break;
			case SelectionType.Toggle:
				foreach (var item in items)
				{
					if (!collection.Remove(item))
					{
						collection.Add(item);
					}
					modified = true;
				}
				break;
			default:
				UtilityLogger.LogUnhandled(type);
				break;
		}

		return modified;
	}

	/// <summary>
	/// Applies the selection type to the set with multiple items.
	/// Handles <see cref="SelectionType.Remove"/> and <see cref="SelectionType.Toggle"/>
	/// </summary>
	/// <returns>True if the <paramref name="set"/> has been modified.</returns>
	public static bool ApplySelection<T>(this ISet<T> set, SelectionType type, IEnumerable<T> items)
	{
		if (items == null)
		{
			return SetNull(set, type);
		}

		bool modified = false;
		switch (type)
		{
			case SelectionType.Set:
				set.Clear();
				set.UnionWith(items);
				// This reports a change whenever the result is non-empty, even if the contents are
				// identical to before.
				if (set.Count != 0)
				{
					modified = true;
				}
				break;
			case SelectionType.Add:
			case SelectionType.AddRange:
				int countBeforeAdd = set.Count;
				set.UnionWith(items);
				if (set.Count != countBeforeAdd)
				{
					modified = true;
				}
				break;
			case SelectionType.RemoveRange:
				int countBeforeRemove = set.Count;
				set.ExceptWith(items);
				if (set.Count != countBeforeRemove)
				{
					modified = true;
				}
				break;
			case SelectionType.Toggle:
				set.SymmetricExceptWith(items);
				// Modified regardless as we have no idea
				// how many actually toggled
				modified = true;
				break;
			default:
				UtilityLogger.LogUnhandled(type);
				break;
		}

		return modified;
	}

	private static bool SetNull<T>(this ICollection<T> collection, SelectionType type)
	{
		// Clear selection on null
		if (type == SelectionType.Set && collection.Count > 0)
		{
			collection.Clear();
			return true;
		}

		return false;
	}

	public static void RemoveAllExceptType<T>(this ICollection<T> collection, System.Type typeToKeep)
	{
		if (collection == null || typeToKeep == null)
		{
			return;
		}

		// Items are gathered into a separate list first so the collection is not changed while it
		// is being enumerated.
		var removeList = ObjectPool.AcquireList<T>();
		
		//Add item to remove list if it's type is not the type we want to keep
		foreach (var item in collection)
		{
			if (!typeToKeep.IsInstanceOfType(item))
			{
				removeList.Add(item);
			}
		}

		//Remove items given in the list
		foreach (var item in removeList)
		{
			collection.Remove(item);
		}
		
		ObjectPool.Release(removeList);
	}
}
