/*
 * Group of Version items, filled through the inherited From methods.
 */
namespace VALVIDEX.Model.Forge.DataManagement
{
	public class Versions : BaseGroup<Versions, Version>
	{
		public Versions()
		{
		}

		public Versions(params Version[] items)
			: base(items)
		{
		}
	}
}
