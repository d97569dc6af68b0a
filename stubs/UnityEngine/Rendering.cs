// Stand-in for the Unity engine: meshes, materials, renderers; they keep their values and draw nothing.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Shader and Material keep keywords in sets and properties in dictionaries keyed by name,
    /// where ids are turned back into names through the shared id table. A Material's SetColor,
    /// SetFloat, SetInt and SetVector calls also declare the property on its shader, so the
    /// shader's property count, names and types list only what its materials were given. Global
    /// shader values live in one static dictionary, and CommandBuffer keeps only its name.
    /// </summary>
    public class Shader : Object
    {
        internal Shader() { }
        static readonly Dictionary<string, int> s_Ids = new Dictionary<string, int>();
        /// <summary>
        /// Every name gives a new shader, so this never returns null; Unity returns null for a
        /// shader it cannot find.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
        public static int PropertyToID(string name) { lock (s_Ids) { if (!s_Ids.TryGetValue(name, out var id)) s_Ids[name] = id = s_Ids.Count + 1; return id; } }
        internal static string NameOf(int id) { lock (s_Ids) return s_Ids.FirstOrDefault(kv => kv.Value == id).Key ?? "#" + id; }
        public bool isSupported => true;
        // The stand-in has no shader source: a shader's properties are those its materials have been given, in the order first set.
        readonly List<string> m_PropertyNames = new List<string>();
        readonly List<Rendering.ShaderPropertyType> m_PropertyTypes = new List<Rendering.ShaderPropertyType>();
        internal void DeclareProperty(string name, Rendering.ShaderPropertyType type) { if (!m_PropertyNames.Contains(name)) { m_PropertyNames.Add(name); m_PropertyTypes.Add(type); } }
        public int GetPropertyCount() => m_PropertyNames.Count;
        public string GetPropertyName(int index) => m_PropertyNames[index];
        public Rendering.ShaderPropertyType GetPropertyType(int index) => m_PropertyTypes[index];
        static readonly HashSet<string> s_Keywords = new HashSet<string>();
        static readonly Dictionary<string, object> s_Globals = new Dictionary<string, object>();
        public static void EnableKeyword(string keyword) => s_Keywords.Add(keyword);
        public static void DisableKeyword(string keyword) => s_Keywords.Remove(keyword);
        public static bool IsKeywordEnabled(string keyword) => s_Keywords.Contains(keyword);
        public static void EnableKeyword(in Rendering.GlobalKeyword keyword) => s_Keywords.Add(keyword.name);
        public static void DisableKeyword(in Rendering.GlobalKeyword keyword) => s_Keywords.Remove(keyword.name);
        public static bool IsKeywordEnabled(in Rendering.GlobalKeyword keyword) => s_Keywords.Contains(keyword.name);
        public static void SetKeyword(in Rendering.GlobalKeyword keyword, bool value) { if (value) EnableKeyword(keyword); else DisableKeyword(keyword); }
        public static void SetGlobalFloat(string name, float value) => s_Globals[name] = value;
        public static void SetGlobalFloat(int id, float value) => s_Globals[NameOf(id)] = value;
        public static float GetGlobalFloat(string name) => s_Globals.TryGetValue(name, out var v) && v is float f ? f : 0f;
        public static float GetGlobalFloat(int id) => GetGlobalFloat(NameOf(id));
        public static void SetGlobalInt(string name, int value) => s_Globals[name] = (float)value;
        public static void SetGlobalInt(int id, int value) => s_Globals[NameOf(id)] = (float)value;
        public static int GetGlobalInt(string name) => (int)GetGlobalFloat(name);
        public static void SetGlobalColor(string name, Color value) => s_Globals[name] = value;
        public static void SetGlobalColor(int id, Color value) => s_Globals[NameOf(id)] = value;
        public static Color GetGlobalColor(string name) => s_Globals.TryGetValue(name, out var v) && v is Color c ? c : default;
        public static void SetGlobalVector(string name, Vector4 value) => s_Globals[name] = value;
        public static void SetGlobalVector(int id, Vector4 value) => s_Globals[NameOf(id)] = value;
        public static Vector4 GetGlobalVector(string name) => s_Globals.TryGetValue(name, out var v) && v is Vector4 c ? c : default;
        public static void SetGlobalVectorArray(string name, Vector4[] values) => s_Globals[name] = values;
        public static void SetGlobalVectorArray(int id, Vector4[] values) => s_Globals[NameOf(id)] = values;
        public static void SetGlobalVectorArray(string name, List<Vector4> values) => s_Globals[name] = values.ToArray();
        public static void SetGlobalFloatArray(string name, float[] values) => s_Globals[name] = values;
        public static void SetGlobalMatrix(string name, Matrix4x4 value) => s_Globals[name] = value;
        public static void SetGlobalMatrix(int id, Matrix4x4 value) => s_Globals[NameOf(id)] = value;
        public static void SetGlobalTexture(string name, Texture value) => s_Globals[name] = value;
        public static void SetGlobalTexture(int id, Texture value) => s_Globals[NameOf(id)] = value;
        public static Texture GetGlobalTexture(string name) => s_Globals.TryGetValue(name, out var v) ? v as Texture : null;
        public Rendering.LocalKeywordSpace keywordSpace => new Rendering.LocalKeywordSpace();
        public int renderQueue { get; set; } = 2000;
    }

    public class Material : Object
    {
        internal readonly Dictionary<string, object> Props = new Dictionary<string, object>();
        internal readonly HashSet<string> Keywords = new HashSet<string>();
        internal Material() { HeadlessPlayer.AddAsset(this); }
        public Material(Shader shader) : this() { this.shader = shader; }
        public Material(Material source) : this() { CopyPropertiesFromMaterial(source); shader = source.shader; name = source.name; }
        public Shader shader { get; set; }
        public int renderQueue { get; set; } = 2000;
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
        public Vector2 mainTextureOffset { get => GetTextureOffset("_MainTex"); set => SetTextureOffset("_MainTex", value); }
        public Vector2 mainTextureScale { get => GetTextureScale("_MainTex"); set => SetTextureScale("_MainTex", value); }
        public string[] shaderKeywords { get => Keywords.ToArray(); set { Keywords.Clear(); foreach (var k in value) Keywords.Add(k); } }
        public Rendering.LocalKeyword[] enabledKeywords { get => Keywords.Select(k => new Rendering.LocalKeyword(shader, k)).ToArray(); set { Keywords.Clear(); foreach (var k in value) Keywords.Add(k.name); } }
        public void EnableKeyword(in Rendering.LocalKeyword k) => Keywords.Add(k.name);
        public void DisableKeyword(in Rendering.LocalKeyword k) => Keywords.Remove(k.name);
        public bool IsKeywordEnabled(in Rendering.LocalKeyword k) => Keywords.Contains(k.name);
        public void SetKeyword(in Rendering.LocalKeyword k, bool value) { if (value) Keywords.Add(k.name); else Keywords.Remove(k.name); }
        public bool enableInstancing { get; set; }
        /// <summary>
        /// Always one pass here, while Unity counts the passes of the material's shader.
        /// </summary>
        public int passCount => 1;
        public MaterialGlobalIlluminationFlags globalIlluminationFlags { get; set; }

        T Get<T>(string n, T def) => Props.TryGetValue(n, out var v) && v is T t ? t : def;
        /// <summary>
        /// True only for properties set on this material, plus _Color and _MainTex; Unity answers
        /// from the properties the shader declares, whether or not they were set.
        /// </summary>
        public bool HasProperty(string n) => Props.ContainsKey(n) || n == "_Color" || n == "_MainTex";
        public bool HasProperty(int id) => HasProperty(Shader.NameOf(id));
        public bool HasColor(string n) => HasProperty(n) && (n == "_Color" || Props[n] is Color);
        public bool HasColor(int id) => HasColor(Shader.NameOf(id));
        public bool HasTexture(string n) => HasProperty(n) && (n == "_MainTex" || Props[n] is Texture || Props[n] == null);
        public bool HasTexture(int id) => HasTexture(Shader.NameOf(id));
        public bool doubleSidedGI { get; set; }
        public void SetColor(string n, Color c) { Props[n] = c; shader?.DeclareProperty(n, Rendering.ShaderPropertyType.Color); }
        public void SetColor(int id, Color c) => SetColor(Shader.NameOf(id), c);
        public Color GetColor(string n) => Get(n, n == "_Color" ? Color.white : Color.clear);
        public Color GetColor(int id) => GetColor(Shader.NameOf(id));
        public void SetFloat(string n, float v) { Props[n] = v; shader?.DeclareProperty(n, Rendering.ShaderPropertyType.Float); }
        public void SetFloat(int id, float v) => SetFloat(Shader.NameOf(id), v);
        public float GetFloat(string n) => Get(n, 0f);
        public float GetFloat(int id) => GetFloat(Shader.NameOf(id));
        public void SetInt(string n, int v) { Props[n] = (float)v; shader?.DeclareProperty(n, Rendering.ShaderPropertyType.Int); }
        public void SetInt(int id, int v) => SetInt(Shader.NameOf(id), v);
        public int GetInt(string n) => (int)Get(n, 0f);
        public int GetInt(int id) => GetInt(Shader.NameOf(id));
        public void SetInteger(string n, int v) => SetInt(n, v);
        public void SetInteger(int id, int v) => SetInt(id, v);
        public int GetInteger(string n) => GetInt(n);
        public void SetVector(string n, Vector4 v) { Props[n] = v; shader?.DeclareProperty(n, Rendering.ShaderPropertyType.Vector); }
        public void SetVector(int id, Vector4 v) => SetVector(Shader.NameOf(id), v);
        public Vector4 GetVector(string n) => Get(n, Vector4.zero);
        public Vector4 GetVector(int id) => GetVector(Shader.NameOf(id));
        public void SetMatrix(string n, Matrix4x4 m) => Props[n] = m;
        public void SetMatrix(int id, Matrix4x4 m) => SetMatrix(Shader.NameOf(id), m);
        public Matrix4x4 GetMatrix(string n) => Get(n, Matrix4x4.identity);
        public void SetTexture(string n, Texture t) => Props[n] = t;
        public void SetTexture(int id, Texture t) => SetTexture(Shader.NameOf(id), t);
        public Texture GetTexture(string n) => Get<Texture>(n, null);
        public Texture GetTexture(int id) => GetTexture(Shader.NameOf(id));
        public void SetTextureOffset(string n, Vector2 v) => Props[n + "_ST_offset"] = v;
        public Vector2 GetTextureOffset(string n) => Get(n + "_ST_offset", Vector2.zero);
        public void SetTextureScale(string n, Vector2 v) => Props[n + "_ST_scale"] = v;
        public Vector2 GetTextureScale(string n) => Get(n + "_ST_scale", Vector2.one);
        public void SetFloatArray(string n, float[] v) => Props[n] = v;
        public void SetFloatArray(string n, List<float> v) => Props[n] = v.ToArray();
        public void SetVectorArray(string n, Vector4[] v) => Props[n] = v;
        public void SetVectorArray(string n, List<Vector4> v) => Props[n] = v.ToArray();
        public void SetColorArray(string n, Color[] v) => Props[n] = v;
        public void SetBuffer(string n, object buffer) => Props[n] = buffer;
        public void EnableKeyword(string k) => Keywords.Add(k);
        public void DisableKeyword(string k) => Keywords.Remove(k);
        public bool IsKeywordEnabled(string k) => Keywords.Contains(k);
        public void SetOverrideTag(string tag, string val) => Props["tag:" + tag] = val;
        /// <summary>
        /// searchFallbacks is ignored: only tags set with SetOverrideTag are found, and Unity would
        /// also read the tags written in the shader.
        /// </summary>
        public string GetTag(string tag, bool searchFallbacks, string defaultValue = "") => Get("tag:" + tag, defaultValue);
        /// <summary>
        /// Does nothing here, while Unity activates the pass for drawing and returns whether it
        /// could.
        /// </summary>
        public void SetPass(int pass) { }
        public void CopyPropertiesFromMaterial(Material m) { foreach (var kv in m.Props) Props[kv.Key] = kv.Value; foreach (var k in m.Keywords) Keywords.Add(k); }
        /// <summary>
        /// Copies every property of the nearer end (start when t is below 0.5) instead of blending
        /// colors and floats as Unity does: t = 0.3 copies start, and t = 0.5 copies end.
        /// </summary>
        public void Lerp(Material start, Material end, float t) { CopyPropertiesFromMaterial(t < 0.5f ? start : end); }
        internal override Object CloneAsset() => new Material(this);
    }
    [Flags] public enum MaterialGlobalIlluminationFlags { None = 0, RealtimeEmissive = 1, BakedEmissive = 2, EmissiveIsBlack = 4, AnyEmissive = 3 }
}

namespace UnityEngine.Rendering
{
    public struct SubMeshDescriptor
    {
        public int indexStart; public int indexCount; public MeshTopology topology;
        public SubMeshDescriptor(int indexStart, int indexCount, MeshTopology topology = MeshTopology.Triangles) { this.indexStart = indexStart; this.indexCount = indexCount; this.topology = topology; }
    }
    public enum ShaderPropertyType { Color, Vector, Float, Int }
    public enum CameraEvent { BeforeDepthTexture, AfterDepthTexture, BeforeDepthNormalsTexture, AfterDepthNormalsTexture, BeforeGBuffer, AfterGBuffer, BeforeLighting, AfterLighting, BeforeFinalPass, AfterFinalPass, BeforeForwardOpaque, AfterForwardOpaque, BeforeImageEffectsOpaque, AfterImageEffectsOpaque, BeforeSkybox, AfterSkybox, BeforeForwardAlpha, AfterForwardAlpha, BeforeImageEffects, AfterImageEffects, AfterEverything }
    /// <summary>A recorded list of rendering commands; nothing is rendered here, the list only keeps its name.</summary>
    public class CommandBuffer : System.IDisposable
    {
        public string name { get; set; } = "";
        public int sizeInBytes => 0;
        public void Clear() { }
        public void Release() { }
        public void Dispose() { }
        public void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int submeshIndex = 0, int shaderPass = -1, MaterialPropertyBlock properties = null) { }
        public void DrawRenderer(Renderer renderer, Material material, int submeshIndex = 0, int shaderPass = -1) { }
        public void SetRenderTarget(RenderTargetIdentifier rt) { }
        public void ClearRenderTarget(bool clearDepth, bool clearColor, Color backgroundColor, float depth = 1f) { }
        public void Blit(Texture source, RenderTargetIdentifier dest) { }
        public void Blit(RenderTargetIdentifier source, RenderTargetIdentifier dest) { }
        public void Blit(RenderTargetIdentifier source, RenderTargetIdentifier dest, Material mat) { }
        public void SetGlobalFloat(string name, float value) { }
        public void SetGlobalVector(string name, Vector4 value) { }
        public void SetGlobalColor(string name, Color value) { }
        public void SetGlobalTexture(string name, RenderTargetIdentifier value) { }
        public void SetGlobalMatrix(string name, Matrix4x4 value) { }
        public void SetViewProjectionMatrices(Matrix4x4 view, Matrix4x4 proj) { }
        public void GetTemporaryRT(int nameID, int width, int height, int depthBuffer = 0) { }
        public void ReleaseTemporaryRT(int nameID) { }
        public void EnableShaderKeyword(string keyword) { }
        public void DisableShaderKeyword(string keyword) { }
    }
    public struct RenderTargetIdentifier
    {
        readonly object m_Target;
        public RenderTargetIdentifier(Texture tex) { m_Target = tex; }
        public RenderTargetIdentifier(int nameID) { m_Target = nameID; }
        public RenderTargetIdentifier(BuiltinRenderTextureType type) { m_Target = type; }
        public static implicit operator RenderTargetIdentifier(Texture tex) => new RenderTargetIdentifier(tex);
        public static implicit operator RenderTargetIdentifier(int nameID) => new RenderTargetIdentifier(nameID);
        public static implicit operator RenderTargetIdentifier(BuiltinRenderTextureType type) => new RenderTargetIdentifier(type);
    }
    public enum BuiltinRenderTextureType { None = 0, CurrentActive = 1, CameraTarget = 2, Depth = 3, DepthNormals = 4 }
}
