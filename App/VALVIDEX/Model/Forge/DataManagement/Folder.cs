/*
 * Folder item that links back to its Project through the Project property.
 */
namespace VALVIDEX.Model.Forge.DataManagement
{
	public class Folder : BaseItem<Folder>
	{
		public Project Project { get; set; }

		public Folder()
		{
		}

		public Folder(string id, string name, string basicType, string extendedType)
			: base(id, name, basicType, extendedType)
		{
		}
	}
}
