using System;
using System.Reflection;

namespace Deets
{
	/// Used to change the order that fields are shown in view.
	public sealed class FieldDisplayIndexAttribute : Attribute
	{
		/// <summary>
		/// Lower values are shown first.
		/// </summary>
		public readonly int Index;

		/// Fields with lower indices will be displayed first.
		public FieldDisplayIndexAttribute(int index)
		{
			Index = index;
		}

		/// Returns the specified index or -1 if none was found.
		public static int Get(MemberInfo member)
		{
			// -1 marks an unset index, so it is not distinguishable from an explicit -1.
			return member.GetCustomAttribute<FieldDisplayIndexAttribute>()?.Index ?? -1;
		}
	}
}
