/*
 * Hub item with no fields beyond those inherited from BaseItem.
 */
namespace VALVIDEX.Model.Forge.DataManagement
{
	public class Hub : BaseItem<Hub>
	{
		public Hub()
		{
		}

		public Hub(string id, string name, string basicType, string extendedType)
			: base(id, name, basicType, extendedType)
		{
		}
	}
}
