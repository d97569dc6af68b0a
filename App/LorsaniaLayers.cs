/*
 * Looks up Unity layer indices by name once and caches them, with a single-bit mask for
 * ViewOverlay.
 */
using UnityEngine;


public static class LorsaniaLayers
{
	public readonly static int ViewOverlay = LayerMask.NameToLayer("ViewOverlay");
	public readonly static int Shapes = LayerMask.NameToLayer("Shapes");
	public readonly static int ViewOverlayMask = (1 << ViewOverlay);
}
