using System;
using System.Reflection;

namespace Deets
{
	/// Used to hide fields instead of using `NonSerializedAttribute`, which is serialized if it's been serialized before.
	public sealed class HideFieldAttribute : Attribute
	{
		/// Gets if the member has been defined with this attribute.
		public static bool Get(MemberInfo member)
		{
			// Inherited attributes are ignored, since inherit is false.
			return member.IsDefined(typeof(HideFieldAttribute), false);
		}
	}
}
