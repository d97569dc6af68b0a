/*
 * A UnityEvent subclass that passes one Color to each listener, serializable for Inspector wiring.
 */
namespace UnityEngine.UI.Extensions.ColorPicker
{
	using UnityEngine.Events;

	[System.Serializable]
	public class ColorChangedEvent : UnityEvent<Color>
	{
	}
}
