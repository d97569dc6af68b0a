using UnityEngine;

/// <summary>
/// Colours a material and tells whether the colour makes it see-through (alpha below 1).
/// </summary>
public static class TransparentRenderer
{
	/// <summary>
	/// With setRenderQueue, a see-through material goes to the transparent queue (3000), else to
	/// the geometry queue (2000).
	/// </summary>
	public static bool SetColorAndCheckIsTransparent(Material material, Color color, bool setRenderQueue)
	{
		MaterialData.SetColorGLTF(material, color);
		bool isTransparent = color.a < 1f;
		if (setRenderQueue)
			material.renderQueue = isTransparent ? 3000 : 2000;
		return isTransparent;
	}
}
