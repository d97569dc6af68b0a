/*
 * Group of Hub items, filled through the inherited From methods.
 */
namespace VALVIDEX.Model.Forge.DataManagement
{
	public class Hubs : BaseGroup<Hubs, Hub>
	{
		public Hubs()
		{
		}

		public Hubs(params Hub[] items)
			: base(items)
		{
		}
	}
}
