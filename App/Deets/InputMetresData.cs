/*
 * Holds the observable values an InputMetresFieldView binds to: a metres value wrapped as a
 * MixedValue, plus placeholder and error strings, each starting from the constructor arguments.
 */
namespace Deets
{
	public class InputMetresData : IDeetsInteractableData
	{
		public readonly EventfulValue<MixedValue<double>> Metres;
		public readonly EventfulValue<string> Placeholder;
		public readonly EventfulValue<string> Error;
		
		public InputMetresData(double metres, string placeholder = null, string error = null)
		{
			Metres = new EventfulValue<MixedValue<double>>(metres);
			Placeholder = new EventfulValue<string>(placeholder);
			Error = new EventfulValue<string>(error);
		}
	}
}
