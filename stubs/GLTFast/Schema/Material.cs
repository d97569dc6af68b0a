// Stand-in for the GLTFast.Schema material types: a glTF material as the exporters fill it.
namespace GLTFast.Schema
{
    /// <summary>
    /// glTFast's Schema.Material also has emissive, normal, occlusion and alpha-mode fields, which
    /// this stub lacks.
    /// </summary>
    public class Material
    {
        public string name;
        public PbrMetallicRoughness pbrMetallicRoughness;
        public bool doubleSided;
        public MaterialExtensions extensions;
    }

    public class PbrMetallicRoughness
    {
        public float[] baseColorFactor = { 1, 1, 1, 1 };
        public TextureInfo baseColorTexture;
    }

    public class MaterialExtensions
    {
        public PbrSpecularGlossiness KHR_materials_pbrSpecularGlossiness;
    }

    public class PbrSpecularGlossiness
    {
        public float[] diffuseFactor = { 1, 1, 1, 1 };
        public TextureInfo diffuseTexture;
        public float[] specularFactor = { 1, 1, 1 };
        public float glossinessFactor = 1;
        public TextureInfo specularGlossinessTexture;
    }

    public class TextureInfo
    {
        public int index = -1;
        public int texCoord;
    }
}
