// Stand-in for the Unity engine: small engine services that keep their values (clipboard, cursor, audio listener,
// quality settings (the level kept in PlayerPrefs), render settings, resources, gizmos/GL/graphics calls that draw nothing), SystemInfo of this machine.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public class GUIUtility
    {
        /// <summary>The clipboard (kept in the process; there is no desktop clipboard here).</summary>
        public static string systemCopyBuffer { get; set; } = "";
        public static int hotControl { get; set; }
        public static int keyboardControl { get; set; }
    }


    public sealed class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
        public static bool pause { get; set; }
    }

    public static class QualitySettings
    {
        // The level is kept in PlayerPrefs under Unity's key and read at start, as Unity keeps it for the next start.
        const string LevelKey = "UnityGraphicsQuality";
        static int s_Level = 0;
        public static string[] names { get; set; } = { "Low", "Medium", "High", "Ultra" };
        public static int GetQualityLevel() => s_Level;
        public static void SetQualityLevel(int index) => SetQualityLevel(index, true);
        public static void SetQualityLevel(int index, bool applyExpensiveChanges) => PlayerPrefs.SetInt(LevelKey, s_Level = Mathf.Clamp(index, 0, names.Length - 1));
        internal static void ReadPlayerPrefs() => s_Level = Mathf.Clamp(PlayerPrefs.GetInt(LevelKey, 0), 0, names.Length - 1);
        public static int vSyncCount { get; set; } = 1;
        public static int antiAliasing { get; set; }
        public static float shadowDistance { get; set; } = 150f;
        public static float lodBias { get; set; } = 1f;
        public static int pixelLightCount { get; set; } = 4;
        public static Rendering.RenderPipelineAsset renderPipeline { get; set; }
    }

    public static class RenderSettings
    {
        public static Material skybox { get; set; }
        public static Color ambientLight { get; set; } = new Color(0.2f, 0.2f, 0.2f);
        public static bool fog { get; set; }
        public static Color fogColor { get; set; } = Color.gray;
        public static Light sun { get; set; }
    }

    public enum LightType { Spot, Directional, Point, Area, Rectangle = 3, Disc }
    public enum LightShadows { None, Hard, Soft }
    public sealed class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
        public float range { get; set; } = 10f;
        public float spotAngle { get; set; } = 30f;
        public float colorTemperature { get; set; } = 6570f;
        public bool useColorTemperature { get; set; }
        public LightShadows shadows { get; set; }
        public float shadowStrength { get; set; } = 1f;
        public int cullingMask { get; set; } = -1;
    }

    public static class Resources
    {
        /// <summary>Assets are not shipped here: Load finds nothing unless the start registered an object under the path.</summary>
        static readonly Dictionary<string, Object> s_Registered = new Dictionary<string, Object>();
        public static void Register(string path, Object asset) => s_Registered[path] = asset;
        public static Object Load(string path) => s_Registered.TryGetValue(path, out var o) ? o : null;
        public static T Load<T>(string path) where T : Object => Load(path) as T;
        public static Object Load(string path, Type systemTypeInstance) => Load(path) is Object o && systemTypeInstance.IsInstanceOfType(o) ? o : null;
        /// <summary>
        /// Gives at most the one object registered under the path. Unity loads every matching asset
        /// in the folder.
        /// </summary>
        public static T[] LoadAll<T>(string path) where T : Object { var o = Load<T>(path); return o != null ? new[] { o } : new T[0]; }
        public static ResourceRequest LoadAsync<T>(string path) where T : Object { var r = new ResourceRequest { asset = Load<T>(path) }; r.Complete(); return r; }
        public static void UnloadAsset(Object assetToUnload) { }
        public static AsyncOperation UnloadUnusedAssets() { var op = new AsyncOperation(); op.Complete(); return op; }
        /// <summary>
        /// Always null here. Unity returns the built-in asset with that name.
        /// </summary>
        public static T GetBuiltinResource<T>(string path) where T : Object => null;
    }
    public class ResourceRequest : AsyncOperation { public Object asset { get; internal set; } }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawCube(Vector3 center, Vector3 size) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
        public static void DrawRay(Vector3 from, Vector3 direction) { }
    }

    public static class GL
    {
        public const int TRIANGLES = 4, TRIANGLE_STRIP = 5, QUADS = 7, LINES = 1, LINE_STRIP = 2;
        public static void PushMatrix() { }
        public static void PopMatrix() { }
        public static void LoadPixelMatrix() { }
        public static void LoadPixelMatrix(float left, float right, float bottom, float top) { }
        public static void LoadOrtho() { }
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor, float depth = 1f) { }
        public static void Begin(int mode) { }
        public static void End() { }
        public static void Vertex3(float x, float y, float z) { }
        public static void Vertex(Vector3 v) { }
        public static void Color(Color c) { }
        public static void MultMatrix(Matrix4x4 m) { }
        public static void Flush() { }
        public static bool sRGBWrite { get; set; }
    }

    public static class Graphics
    {
        public static void DrawTexture(Rect screenRect, Texture texture) { }
        public static void DrawTexture(Rect screenRect, Texture texture, Material mat) { }
        public static void DrawTexture(Rect screenRect, Texture texture, Rect sourceRect, int leftBorder, int rightBorder, int topBorder, int bottomBorder, Color color) { }
        public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer) { }
        public static void DrawMeshInstanced(Mesh mesh, int submeshIndex, Material material, Matrix4x4[] matrices) { }
        public static void Blit(Texture source, RenderTexture dest) { }
        public static void Blit(Texture source, RenderTexture dest, Material mat) { }
        public static void CopyTexture(Texture src, Texture dst) { }
    }

    public static class Display { }

    [AttributeUsage(AttributeTargets.Method)]
    public class HideInCallstackAttribute : Attribute { }
}

namespace UnityEngine.Rendering
{
    public abstract class RenderPipelineAsset : ScriptableObject { }
    public static class GraphicsSettings
    {
        public static RenderPipelineAsset currentRenderPipeline => QualitySettings.renderPipeline ?? defaultRenderPipeline;
        public static RenderPipelineAsset defaultRenderPipeline { get; set; }
        public static RenderPipelineAsset renderPipelineAsset { get => defaultRenderPipeline; set => defaultRenderPipeline = value; }
    }
    /// <summary>A post-processing volume; it keeps its settings and affects nothing.</summary>
    public class Volume : MonoBehaviour
    {
        public bool isGlobal = true;
        public float weight = 1f;
        public float priority;
        public float blendDistance;
        public VolumeProfile sharedProfile;
        /// <summary>
        /// Returns the shared profile itself and creates one only when none is set. Unity makes a
        /// per-volume copy of the shared profile.
        /// </summary>
        public VolumeProfile profile { get => sharedProfile ??= ScriptableObject.CreateInstance<VolumeProfile>(); set => sharedProfile = value; }
        public bool HasInstantiatedProfile() => sharedProfile != null;
    }
    public class VolumeComponent : ScriptableObject { public bool active = true; }
    public class VolumeProfile : ScriptableObject
    {
        public List<VolumeComponent> components = new List<VolumeComponent>();
        public bool TryGet<T>(out T component) where T : VolumeComponent { component = components.Find(c => c is T) as T; return component != null; }
        /// <summary>
        /// overrides is ignored. Unity marks every parameter of the new component as overridden
        /// when it is true.
        /// </summary>
        public T Add<T>(bool overrides = false) where T : VolumeComponent { var c = CreateInstance<T>(); components.Add(c); return c; }
        public bool Has<T>() where T : VolumeComponent => components.Exists(c => c is T);
        public void Remove<T>() where T : VolumeComponent => components.RemoveAll(c => c is T);
    }

    public enum VertexAttribute { Position, Normal, Tangent, Color, TexCoord0, TexCoord1, TexCoord2, TexCoord3, TexCoord4, TexCoord5, TexCoord6, TexCoord7, BlendWeight, BlendIndices }
    public enum VertexAttributeFormat { Float32, Float16, UNorm8, SNorm8, UNorm16, SNorm16, UInt8, SInt8, UInt16, SInt16, UInt32, SInt32 }
    public struct VertexAttributeDescriptor
    {
        public VertexAttribute attribute { get; set; }
        public VertexAttributeFormat format { get; set; }
        public int dimension { get; set; }
        public int stream { get; set; }
        public VertexAttributeDescriptor(VertexAttribute attribute = VertexAttribute.Position, VertexAttributeFormat format = VertexAttributeFormat.Float32, int dimension = 3, int stream = 0)
        { this.attribute = attribute; this.format = format; this.dimension = dimension; this.stream = stream; }
    }
    [Flags] public enum MeshUpdateFlags { Default = 0, DontValidateIndices = 1, DontResetBoneBounds = 2, DontNotifyMeshUsers = 4, DontRecalculateBounds = 8 }

    public enum ShaderKeywordType { None, UserDefined }
    /// <summary>
    /// Any name gives a valid keyword here. Unity gives an invalid keyword for a name not in the
    /// space.
    /// </summary>
    public struct LocalKeywordSpace { public LocalKeyword FindKeyword(string name) => new LocalKeyword(null, name); }
    public readonly struct GlobalKeyword
    {
        public readonly string name;
        GlobalKeyword(string name) { this.name = name; }
        public static GlobalKeyword Create(string name) => new GlobalKeyword(name);
        public override string ToString() => name;
    }
    public readonly struct LocalKeyword : IEquatable<LocalKeyword>
    {
        public readonly string name;
        public LocalKeyword(Shader shader, string name) { this.name = name; }
        // Keywords in the stand-in all come from the project's own names.
        public ShaderKeywordType type => ShaderKeywordType.UserDefined;
        public bool isValid => name != null;
        public bool Equals(LocalKeyword o) => name == o.name;
        public override bool Equals(object o) => o is LocalKeyword k && Equals(k);
        public override int GetHashCode() => name?.GetHashCode() ?? 0;
        public static bool operator ==(LocalKeyword a, LocalKeyword b) => a.Equals(b);
        public static bool operator !=(LocalKeyword a, LocalKeyword b) => !a.Equals(b);
        public override string ToString() => name;
    }
}

namespace UnityEngine.Rendering.Universal
{
    public class UniversalRenderPipelineAsset : RenderPipelineAsset { public int msaaSampleCount { get; set; } = 1; public float renderScale { get; set; } = 1f; }
    public class UniversalAdditionalCameraData : MonoBehaviour
    {
        public CameraRenderType renderType { get; set; }
        public System.Collections.Generic.List<Camera> cameraStack { get; } = new System.Collections.Generic.List<Camera>();
        public bool renderPostProcessing { get; set; }
        public bool renderShadows { get; set; } = true;
    }
    public enum CameraRenderType { Base, Overlay }
}

namespace UnityEngine.Profiling
{
    public static class Profiler
    {
        public static bool enabled { get; set; }
        /// <summary>
        /// These figures come from the .NET garbage collector, not from Unity's native memory
        /// accounting.
        /// </summary>
        public static long GetTotalAllocatedMemoryLong() => GC.GetTotalMemory(false);
        public static long GetTotalReservedMemoryLong() => GC.GetGCMemoryInfo().TotalCommittedBytes;
        public static long GetTotalUnusedReservedMemoryLong() => Math.Max(0, GetTotalReservedMemoryLong() - GetTotalAllocatedMemoryLong());
        public static long GetMonoUsedSizeLong() => GC.GetTotalMemory(false);
        public static long GetMonoHeapSizeLong() => GC.GetGCMemoryInfo().HeapSizeBytes;
        /// <summary>
        /// Sampling does nothing.
        /// </summary>
        public static void BeginSample(string name) { }
        public static void BeginSample(string name, Object targetObject) { }
        public static void EndSample() { }
    }
}

namespace UnityEngine.Assertions
{
    public class AssertionException : Exception { public AssertionException(string message, string userMessage) : base(userMessage == null ? message : message + "\n" + userMessage) { } }
    public static class Assert
    {
        public static bool raiseExceptions = true;
        static void Fail(string message, string userMessage)
        {
            if (raiseExceptions) throw new AssertionException(message, userMessage);
            Debug.LogAssertion(userMessage == null ? message : message + "\n" + userMessage);
        }
        public static void IsTrue(bool condition, string message = null) { if (!condition) Fail("Value was False", message); }
        public static void IsFalse(bool condition, string message = null) { if (condition) Fail("Value was True", message); }
        public static void IsNull(object value, string message = null) { if (!(value == null || (value is Object o && o == null))) Fail($"{value} should be null.", message); }
        public static void IsNotNull(object value, string message = null) { if (value == null || (value is Object o && o == null)) Fail("Value was Null", message); }
        public static void AreEqual<T>(T expected, T actual, string message = null) { if (!EqualityComparer<T>.Default.Equals(expected, actual)) Fail($"Values are not equal.\nExpected: {expected} == {actual}", message); }
        public static void AreNotEqual<T>(T expected, T actual, string message = null) { if (EqualityComparer<T>.Default.Equals(expected, actual)) Fail($"Values are equal.\nExpected: {expected} != {actual}", message); }
        public static void AreApproximatelyEqual(float expected, float actual, float tolerance = 0.00001f, string message = null) { if (Math.Abs(expected - actual) > tolerance) Fail($"Values are not close enough.\nExpected: {expected} == {actual}", message); }
    }
}
