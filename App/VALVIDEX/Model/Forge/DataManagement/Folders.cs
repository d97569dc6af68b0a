/*
 * Group of Folder items, filled through the inherited From methods.
 */
namespace VALVIDEX.Model.Forge.DataManagement
{
	public class Folders : BaseGroup<Folders, Folder>
	{
		public Folders()
		{
		}

		public Folders(params Folder[] items)
			: base(items)
		{
		}
	}
}
