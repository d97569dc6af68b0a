/*
 * Tells whether rendered objects belong to the GIS map and how transparent a hit GIS node is. A
 * material counts as a tile when its shader is one of the two tile shaders from the asset
 * references. A hit counts as a GIS node when its parent has an ArcGIS renderer.
 */
using VALVIDEX.Utility;
using Esri.ArcGISMapsSDK.Components;
using UnityEngine;

public class GisTiles : IGisTiles
{
	public readonly IAssetReferencesPC AssetReferences;

	public GisTiles(IAssetReferencesPC assetReferences)
	{
		AssetReferences = assetReferences;
	}

	public bool IsGisTile(MeshRenderer renderer) => renderer != null && IsGisTile(renderer.sharedMaterial);

	public bool IsGisTile(Material material)
	{
		if (material == null)
			return false;
		var shader = material.shader;
		return (shader == AssetReferences.TileOpaqueShader) || (shader == AssetReferences.TileTransparentShader);
	}

	public bool IsGisNode(VBRaycastHit hit)
	{
		var parent = hit.Transform.parent;
		return parent != null && parent.TryGetComponent<ArcGISRendererComponent>(out _);
	}

	public float GetNodeTransparency(VBRaycastHit hit)
	{
		// Global alpha applies to every node; e.g. global 0.5 and base 0.8 give 0.4 on a tile,
		// while a hit without a tile renderer stays at 0.5.
		var transparency = GisShaderGlobals.GlobalAlpha;
		// When there is no MeshRenderer, renderer stays null and IsGisTile returns false.
		hit.Transform.TryGetComponent(out MeshRenderer renderer);
		if (IsGisTile(renderer))
			transparency *= GisShaderGlobals.BaseAlpha;
		return transparency;
	}
}
