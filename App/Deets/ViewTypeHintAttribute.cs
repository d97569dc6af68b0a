using System;
using System.Reflection;

namespace Deets
{
	/// Indicates the view type to be used for an entire object or a single field/property within one.
	public sealed class ViewTypeHintAttribute : Attribute
	{
		/// <summary>
		/// Null when passed null; callers then behave as if no hint was given.
		/// </summary>
		public readonly Type Type;

		/// The viewtype to be used.
		public ViewTypeHintAttribute(Type type)
		{
			Type = type;
		}

		/// Returns the viewtype or null if no such attribute was found.
		public static Type Get(MemberInfo member)
		{
			// Null tells callers to fall back to their default view type.
			return member.GetCustomAttribute<ViewTypeHintAttribute>()?.Type;
		}
	}
}
