/*
 * Named scene item that pairs a Name with a Derivative; GetName returns the Name property.
 */
using VALVIDEX.Model.Forge.ModelDerivative;

namespace VALVIDEX.Model.Forge.ArKit
{
	public class Scene : IEventItem
	{
		public Derivative Derivative { get; set; }

		public string Name { get; set; }

		public string GetName()
		{
			return Name;
		}
	}
}
