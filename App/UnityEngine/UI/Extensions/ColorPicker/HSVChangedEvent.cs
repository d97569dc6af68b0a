/*
 * A UnityEvent subclass that passes three float values to each listener.
 */
namespace UnityEngine.UI.Extensions.ColorPicker
{
	using UnityEngine.Events;

	public class HSVChangedEvent : UnityEvent<float, float, float>
	{
	}
}
