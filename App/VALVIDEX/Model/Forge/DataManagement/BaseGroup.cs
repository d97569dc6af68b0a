/*
 * Generic read-only collection of parsed items; T is the concrete group type, so the From methods
 * can return it for chaining. From(dictionary) rebuilds the items from a "data" list of
 * dictionaries, creating each item through its parameterless constructor and letting that item
 * parse itself.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace VALVIDEX.Model.Forge.DataManagement
{
	public abstract class BaseGroup<T, Titem> : IReadOnlyCollection<Titem>, IEnumerable<Titem>, IEnumerable where T : BaseGroup<T, Titem> where Titem : BaseItem<Titem>, new()
	{
		protected readonly List<Titem> Items = new List<Titem>();

		public int Count => Items.Count;

		public BaseGroup()
		{
		}

		public BaseGroup(params Titem[] items)
		{
			Items.AddRange(items);
		}

		public T From(List<Titem> items)
		{
			// Both From overloads replace the current contents rather than appending to them.
			Items.Clear();
			Items.AddRange(items);
			return (T)this;
		}

		public T From(Dictionary<string, object> dictionary)
		{
			List<object> list = dictionary["data"] as List<object>;
			Items.Clear();
			foreach (object item in list)
			{
				Dictionary<string, object> itemDictionary = item as Dictionary<string, object>;
				// An item that fails to parse is logged and skipped, so the group can end up with
				// fewer items than the source list.
				try
				{
					Titem parsedItem = Activator.CreateInstance<Titem>().From(itemDictionary);
					Items.Add(parsedItem);
				}
				catch (Exception ex)
				{
					Log.Exception(ex);
				}
			}
			return (T)this;
		}

		public IEnumerator<Titem> GetEnumerator()
		{
			return Items.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
