/*
 * Group of Project items, filled through the inherited From methods.
 */
namespace VALVIDEX.Model.Forge.DataManagement
{
	public class Projects : BaseGroup<Projects, Project>
	{
		public Projects()
		{
		}

		public Projects(params Project[] items)
			: base(items)
		{
		}
	}
}
