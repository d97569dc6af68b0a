/*
 * Returns a ProgrammeResourceGroup's name from the cached EnumNames array, indexed by the value's
 * integer.
 */
using VALVIDEX;
using VALVIDEX.Controller;

namespace TELSANIA.Resources
{
	public static class ProgrammeResourceGroupExtensions
    {

		public static string ToStringCached(this ProgrammeResourceGroup value)
		{
			return EnumNames<ProgrammeResourceGroup>.Names[(int)value];
		}

	}
}
