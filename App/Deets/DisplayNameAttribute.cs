using System;
using System.Reflection;

namespace Deets
{
	/// Used to replace auto generated Display names.
	public sealed class DisplayNameAttribute : Attribute
	{
		public readonly string Name;

		/// E.g. "Magnitude" instead of "Mag".
		public DisplayNameAttribute(string name)
		{
			Name = name;
		}

		/// Gets the content of the attribute or null if the member has no such attribute.
		public static string Get(MemberInfo member)
		{
			return member.GetCustomAttribute<DisplayNameAttribute>()?.Name;
		}

		/// <summary>
		/// Falls back to the enum member's own name when it has no DisplayNameAttribute.
		/// </summary>
		public static string Get<T>(T enumValue) where T : Enum
		{
			var name = enumValue.ToString();
			var field = enumValue.GetType().GetField(name);
			return (field == null ? null : Get(field)) ?? name;
		}
	}
}
