// Stand-in for GLTFast.Export.GltfShaderGraphMaterialExporter: turns a material of the glTF shader
// graphs into a glTF material (name, base colour in linear space, texture, double sidedness).
using GLTFast.Logging;
using GLTFast.Materials;
using GLTFast.Schema;
using UnityEngine;

namespace GLTFast.Export
{
    public class GltfShaderGraphMaterialExporter
    {
        public virtual bool ConvertMaterial(UnityEngine.Material uMaterial, out Schema.Material material, IGltfWritable gltf, ICodeLogger logger)
        {
            material = new Schema.Material
            {
                name = uMaterial.name,
                doubleSided = uMaterial.HasProperty(MaterialProperty.Cull) && uMaterial.GetInt(MaterialProperty.Cull) == 0,
                pbrMetallicRoughness = new PbrMetallicRoughness(),
            };
            if (uMaterial.HasProperty(MaterialProperty.BaseColor))
            {
                var c = uMaterial.GetColor(MaterialProperty.BaseColor).linear;
                material.pbrMetallicRoughness.baseColorFactor = new[] { c.r, c.g, c.b, c.a };
            }
            var texture = uMaterial.HasProperty(MaterialProperty.BaseColorTexture) ? uMaterial.GetTexture(MaterialProperty.BaseColorTexture) : null;
            if (texture != null)
            {
                material.pbrMetallicRoughness.baseColorTexture = ExportTextureInfo(texture, gltf, ImageFormat.Unknown);
            }
            return true;
        }

        protected static TextureInfo ExportTextureInfo(Texture texture, IGltfWritable gltf, ImageFormat format)
        {
            int index = gltf.AddTexture(texture, format);
            return index < 0 ? null : new TextureInfo { index = index };
        }

        /// <summary>The stand-in writes no KHR_texture_transform: offsets and scales stay in the material.</summary>
        protected static void ExportTextureTransform(TextureInfo info, UnityEngine.Material material, int propertyId, IGltfWritable gltf) { }
    }
}
