using System;
using UnityEngine;

/// <summary>
/// The marker shown at the pointer while something is dragged. A drop zone that previews the drop
/// itself (the scene placer) fades it out through Color while its preview shows.
/// </summary>
public interface IDragIndicator
{
	/// <summary>
	/// The indicator in use: a DragIndicator sets itself here while it is enabled.
	/// </summary>
	public static IDragIndicator Instance { get; set; }

	/// <summary>
	/// Raised with the indicator's object when it hides.
	/// </summary>
	event Action<GameObject> OnHide;

	/// <summary>
	/// Carries the indicator's object, the pointer's screen position and whether the drop is
	/// accepted there.
	/// </summary>
	event Action<GameObject, Vector2, bool> OnUpdate;

	Color Color { get; set; }
}
