/*
 * Holds the id, name and two type strings of one item parsed from a nested dictionary, as
 * BaseGroup does for each entry of its "data" list. From fills the fields and returns the instance
 * as T for chaining; the getters are virtual, and Version overrides GetName with a versioned name.
 */
using System;
using System.Collections.Generic;

namespace VALVIDEX.Model.Forge.DataManagement
{
	public abstract class BaseItem<T> : IEventItem where T : BaseItem<T>
	{
		protected string _id;

		protected string _name;

		protected string _basicType;

		protected string _extendedType;

		/// <summary>
		/// Keeps the whole input so a subclass can read further keys after base.From, as Version
		/// does.
		/// </summary>
		protected Dictionary<string, object> _data;

		protected Dictionary<string, object> _attributes;

		/// <summary>
		/// BaseGroup builds items through Activator.CreateInstance, which needs this parameterless
		/// constructor.
		/// </summary>
		public BaseItem()
		{
		}

		public BaseItem(string id, string name, string basicType, string extendedType)
		{
			_id = id;
			_name = name;
			_basicType = basicType;
			_extendedType = extendedType;
		}

		/// <summary>
		/// Requires "attributes", "attributes.extension", "id" and "type". Looking up a missing key
		/// throws.
		/// </summary>
		public virtual T From(Dictionary<string, object> dictionary)
		{
			_data = dictionary;
			_attributes = _data["attributes"] as Dictionary<string, object>;
			Dictionary<string, object> extension = _attributes["extension"] as Dictionary<string, object>;
			_id = _data["id"] as string;
			string displayName = null;
			if (_attributes.TryGetValue("displayName", out var value))
			{
				displayName = value as string;
			}
			// A displayName of "new folder", in any case, is skipped in favour of "name", then a
			// placeholder.
			if (displayName != null && !displayName.Equals("new folder", StringComparison.OrdinalIgnoreCase))
			{
				_name = displayName;
			}
			else if (_attributes.TryGetValue("name", out value))
			{
				// Unlike displayName, a non-string name value is still used here, through
				// ToString.
				_name = value.ToString();
			}
			else
			{
				_name = "No Name Found";
			}
			_basicType = _data["type"] as string;
			_extendedType = extension["type"] as string;
			return (T)this;
		}

		public virtual string GetName()
		{
			return _name;
		}

		public virtual string GetBasicType()
		{
			return _basicType;
		}

		public virtual string GetExtendedType()
		{
			return _extendedType;
		}

		public virtual string GetId()
		{
			return _id;
		}
	}
}
