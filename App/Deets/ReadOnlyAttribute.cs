using System;
using System.Reflection;

namespace Deets
{
	/// Used to make fields readonly instead of using `readonly` shorthand.
	public sealed class ReadOnlyAttribute : Attribute
	{
		/// Gets if the member has been defined with this attribute.
		public static bool Get(MemberInfo member)
		{
			// Only attributes declared directly on the member count; inherit is false.
			return member.IsDefined(typeof(ReadOnlyAttribute), false);
		}
	}
}
