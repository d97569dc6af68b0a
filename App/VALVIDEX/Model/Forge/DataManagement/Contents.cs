/*
 * Group of Content items, filled through the inherited From methods.
 */
namespace VALVIDEX.Model.Forge.DataManagement
{
	public class Contents : BaseGroup<Contents, Content>
	{
		public Contents()
		{
		}

		public Contents(params Content[] items)
			: base(items)
		{
		}
	}
}
