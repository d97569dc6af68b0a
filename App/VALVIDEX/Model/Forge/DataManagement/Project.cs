/*
 * Project item that links back to its owning Hub through the Hub property.
 */
namespace VALVIDEX.Model.Forge.DataManagement
{
	public class Project : BaseItem<Project>
	{
		public Hub Hub { get; set; }

		public Project()
		{
		}

		public Project(string id, string name, string basicType, string extendedType)
			: base(id, name, basicType, extendedType)
		{
		}
	}
}
