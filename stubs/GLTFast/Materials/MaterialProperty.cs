// Stand-in for GLTFast.Materials.MaterialProperty: shader property ids of the glTF shader graphs.
using UnityEngine;

namespace GLTFast.Materials
{
    /// <summary>
    /// Only eight ids here; glTFast's class also has metallic, emission, normal and occlusion ids.
    /// </summary>
    public static class MaterialProperty
    {
        public static readonly int BaseColor = Shader.PropertyToID("baseColorFactor");
        public static readonly int BaseColorTexture = Shader.PropertyToID("baseColorTexture");
        public static readonly int Cull = Shader.PropertyToID("_Cull");
        public static readonly int DiffuseFactor = Shader.PropertyToID("diffuseFactor");
        public static readonly int DiffuseTexture = Shader.PropertyToID("diffuseTexture");
        public static readonly int SpecularFactor = Shader.PropertyToID("specularFactor");
        public static readonly int GlossinessFactor = Shader.PropertyToID("glossinessFactor");
        public static readonly int SpecularGlossinessTexture = Shader.PropertyToID("specularGlossinessTexture");
    }
}
