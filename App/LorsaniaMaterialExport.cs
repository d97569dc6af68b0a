/*
 * Extends the shader-graph glTF material export so that Unity materials using the spec-gloss
 * shader graph also get a KHR_materials_pbrSpecularGlossiness extension. ConvertMaterial runs the
 * base conversion first, then, for that shader only, writes diffuse, specular and glossiness
 * factors and two textures into the same output material. Texture gathering can clear the shared
 * success flag, which ConvertMaterial returns.
 */
using GLTFast.Export;
using GLTFast.Materials;
using GLTFast.Schema;
using UnityEngine;
using Material = UnityEngine.Material;

/// <summary>
/// Adds KHR_materials_pbrSpecularGlossiness data to materials using the spec-gloss shader graph, on
/// top of the base export.
/// </summary>
public class LorsaniaMaterialExport : GltfShaderGraphMaterialExporter
{
	public override bool ConvertMaterial(
		Material    uMaterial,
		out GLTFast.Schema.Material material,
		IGltfWritable  gltf,
		GLTFast.Logging.ICodeLogger logger)
	{
		// The base result is kept, so the spec-gloss step can only turn success from true to
		// false, never the reverse.
		var success = base.ConvertMaterial(uMaterial, out material, gltf, logger);
		// The shader name must match exactly; every other shader gets only the base output.
		if (uMaterial.shader.name == "Shader Graphs/glTF-pbrSpecularGlossiness")
			ConvertSpecularGlossiness(uMaterial, material, gltf, logger, ref success);
		return success;
	}

	private void ConvertSpecularGlossiness(
		Material       uMaterial,
		GLTFast.Schema.Material material,
		IGltfWritable  gltf,
		GLTFast.Logging.ICodeLogger logger,
		ref bool       success)
	{
		// Extensions the base conversion already set are kept; only the spec-gloss entry is
		// replaced.
		material.extensions ??= new MaterialExtensions();
		material.extensions.KHR_materials_pbrSpecularGlossiness = new PbrSpecularGlossiness();

		var s = material.extensions.KHR_materials_pbrSpecularGlossiness;

		// The diffuse colour is converted to linear while the specular colour is written
		// unchanged.
		Color diffuseFactorLinear = uMaterial.GetColor(MaterialProperty.DiffuseFactor).linear;
		s.diffuseFactor = new[]
		{
			diffuseFactorLinear.r,
			diffuseFactorLinear.g,
			diffuseFactorLinear.b,
			diffuseFactorLinear.a,
		};

		Color specularFactor = uMaterial.GetColor(MaterialProperty.SpecularFactor);
		s.specularFactor = new[]
		{
			specularFactor.r,
			specularFactor.g,
			specularFactor.b,
		};

		s.glossinessFactor = uMaterial.GetFloat(MaterialProperty.GlossinessFactor);
		// A texture property that is unset yields null and leaves success unchanged.
		s.diffuseTexture = TryGatherTexture(uMaterial, MaterialProperty.DiffuseTexture, gltf, logger, "diffuse", ref success);
		s.specularGlossinessTexture = TryGatherTexture(uMaterial, MaterialProperty.SpecularGlossinessTexture, gltf, logger, "specularGlossiness", ref success);
	}

	private TextureInfo TryGatherTexture(Material uMaterial, int propertyID, IGltfWritable gltf, GLTFast.Logging.ICodeLogger logger, string textureType, ref bool success)
	{
		var t = uMaterial.GetTexture(propertyID);
		if (t == null)
			return null;

		// Only 2D textures can be exported; any other type is logged and sets success to false.
		if (t is Texture2D)
		{
			var info = ExportTextureInfo(t, gltf, ImageFormat.Unknown);
			// The texture transform is written only when a texture info was produced.
			if (info != null)
				ExportTextureTransform(info, uMaterial, propertyID, gltf);
			return info;
		}

		logger?.Error(GLTFast.Logging.LogCode.TextureInvalidType, textureType, uMaterial.name);
		success = false;
		return null;
	}
}
