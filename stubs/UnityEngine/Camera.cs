// Stand-in for the Unity engine: Camera (real projection maths between world, viewport and screen; draws nothing).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }
    public enum DepthTextureMode { None = 0, Depth = 1, DepthNormals = 2, MotionVectors = 4 }
    public enum RenderingPath { UsePlayerSettings = -1, VertexLit = 0, Forward = 1, DeferredLighting = 2, DeferredShading = 3 }
    public enum OpaqueSortMode { Default, FrontToBack, NoDistanceSort }

    public class Camera : Behaviour
    {
        public enum MonoOrStereoscopicEye { Left, Right, Mono }
        public enum StereoscopicEye { Left, Right }
        public delegate void CameraCallback(Camera cam);
        public static CameraCallback onPreCull, onPreRender, onPostRender;

        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float depth { get; set; }
        public int cullingMask { get; set; } = -1;
        public int eventMask { get; set; } = -1;
        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public DepthTextureMode depthTextureMode { get; set; }
        public RenderingPath renderingPath { get; set; } = RenderingPath.UsePlayerSettings;
        public bool allowHDR { get; set; } = true;
        public bool allowMSAA { get; set; } = true;
        public bool useOcclusionCulling { get; set; } = true;
        public OpaqueSortMode opaqueSortMode { get; set; }
        public RenderTexture targetTexture { get; set; }
        public int targetDisplay { get; set; }
        public Rect rect { get; set; } = new Rect(0, 0, 1, 1);
        public float stereoSeparation { get; set; } = 0.022f;
        /// <summary>
        /// Always false in this stub, unlike Unity, which reports true while the camera renders in
        /// stereo.
        /// </summary>
        public bool stereoEnabled => false;
        /// <summary>
        /// Always zero in this stub, whereas Unity reports how fast the camera moves in world
        /// space.
        /// </summary>
        public Vector3 velocity => Vector3.zero;
        float? m_Aspect;
        public float aspect { get => m_Aspect ?? (pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f); set => m_Aspect = value; }
        public void ResetAspect() => m_Aspect = null;

        int TargetWidth => targetTexture != null ? targetTexture.width : Screen.width;
        int TargetHeight => targetTexture != null ? targetTexture.height : Screen.height;
        public Rect pixelRect
        {
            get => new Rect(rect.x * TargetWidth, rect.y * TargetHeight, rect.width * TargetWidth, rect.height * TargetHeight);
            set => rect = new Rect(value.x / TargetWidth, value.y / TargetHeight, value.width / TargetWidth, value.height / TargetHeight);
        }
        public int pixelWidth => (int)pixelRect.width;
        public int pixelHeight => (int)pixelRect.height;
        /// <summary>
        /// These equal pixelWidth and pixelHeight here because the stub has no dynamic resolution
        /// scaling, which Unity applies to them.
        /// </summary>
        public int scaledPixelWidth => pixelWidth;
        public int scaledPixelHeight => pixelHeight;

        Matrix4x4? m_Projection, m_WorldToCamera;
        public Matrix4x4 projectionMatrix
        {
            get => m_Projection ?? (orthographic
                ? Matrix4x4.Ortho(-orthographicSize * aspect, orthographicSize * aspect, -orthographicSize, orthographicSize, nearClipPlane, farClipPlane)
                : Matrix4x4.Perspective(fieldOfView, aspect, nearClipPlane, farClipPlane));
            set => m_Projection = value;
        }
        public void ResetProjectionMatrix() => m_Projection = null;
        /// <summary>
        /// In this stub this is the same value as projectionMatrix, so setting it replaces the
        /// projection. Unity keeps the non-jittered matrix apart from the projection.
        /// </summary>
        public Matrix4x4 nonJitteredProjectionMatrix { get => projectionMatrix; set => projectionMatrix = value; }
        public Matrix4x4 worldToCameraMatrix
        {
            get => m_WorldToCamera ?? Matrix4x4.Scale(new Vector3(1, 1, -1)) * transform.worldToLocalMatrix;
            set => m_WorldToCamera = value;
        }
        public void ResetWorldToCameraMatrix() => m_WorldToCamera = null;
        public Matrix4x4 cameraToWorldMatrix => worldToCameraMatrix.inverse;
        /// <summary>
        /// Built from this frame's matrices here, whereas Unity returns the previous frame's
        /// view-projection.
        /// </summary>
        public Matrix4x4 previousViewProjectionMatrix => projectionMatrix * worldToCameraMatrix;
        /// <summary>
        /// Both eyes get the mono view and projection here, unlike Unity's separate per-eye stereo
        /// matrices.
        /// </summary>
        public Matrix4x4 GetStereoViewMatrix(StereoscopicEye eye) => worldToCameraMatrix;
        public Matrix4x4 GetStereoProjectionMatrix(StereoscopicEye eye) => projectionMatrix;

        public static Camera main => FindObjectsOfType<Camera>().Where(c => c.isActiveAndEnabled && c.CompareTag("MainCamera")).OrderBy(c => c.depth).FirstOrDefault();
        /// <summary>
        /// Unity's Camera.current is the camera that is rendering right now and is null otherwise.
        /// This stub returns main instead.
        /// </summary>
        public static Camera current => main;
        public static Camera[] allCameras => FindObjectsOfType<Camera>().Where(c => c.isActiveAndEnabled).ToArray();
        public static int allCamerasCount => allCameras.Length;
        public static int GetAllCameras(Camera[] cameras) { var all = allCameras; Array.Copy(all, cameras, Math.Min(all.Length, cameras.Length)); return Math.Min(all.Length, cameras.Length); }

        // ---- conversions ----
        public Vector3 WorldToViewportPoint(Vector3 position) => WorldToViewportPoint(position, MonoOrStereoscopicEye.Mono);
        public Vector3 WorldToViewportPoint(Vector3 position, MonoOrStereoscopicEye eye)
        {
            var view = worldToCameraMatrix.MultiplyPoint3x4(position);
            var clip = projectionMatrix * new Vector4(view.x, view.y, view.z, 1f);
            float w = clip.w == 0f ? 1e-6f : clip.w;
            return new Vector3((clip.x / w + 1f) * 0.5f, (clip.y / w + 1f) * 0.5f, -view.z);
        }
        public Vector3 ViewportToScreenPoint(Vector3 p) { var r = pixelRect; return new Vector3(r.x + p.x * r.width, r.y + p.y * r.height, p.z); }
        public Vector3 ScreenToViewportPoint(Vector3 p) { var r = pixelRect; return new Vector3((p.x - r.x) / r.width, (p.y - r.y) / r.height, p.z); }
        public Vector3 WorldToScreenPoint(Vector3 position) => ViewportToScreenPoint(WorldToViewportPoint(position));
        public Vector3 WorldToScreenPoint(Vector3 position, MonoOrStereoscopicEye eye) => WorldToScreenPoint(position);
        public Ray ViewportPointToRay(Vector3 p) => ViewportPointToRay(p, MonoOrStereoscopicEye.Mono);
        public Ray ViewportPointToRay(Vector3 p, MonoOrStereoscopicEye eye)
        {
            var inv = (projectionMatrix * worldToCameraMatrix).inverse;
            float x = p.x * 2f - 1f, y = p.y * 2f - 1f;
            var near = inv.MultiplyPoint(new Vector3(x, y, -1f));
            var far = inv.MultiplyPoint(new Vector3(x, y, 1f));
            return new Ray(near, far - near);
        }
        public Ray ScreenPointToRay(Vector3 p) => ViewportPointToRay(ScreenToViewportPoint(p));
        public Ray ScreenPointToRay(Vector3 p, MonoOrStereoscopicEye eye) => ScreenPointToRay(p);
        public Vector3 ViewportToWorldPoint(Vector3 p) => ViewportToWorldPoint(p, MonoOrStereoscopicEye.Mono);
        public Vector3 ViewportToWorldPoint(Vector3 p, MonoOrStereoscopicEye eye)
        {
            var ray = ViewportPointToRay(p);
            var fwd = transform.forward;
            float along = Vector3.Dot(ray.direction, fwd);
            if (orthographic) return ray.origin + ray.direction * (p.z - nearClipPlane);
            return transform.position + ray.direction * (along == 0f ? p.z : p.z / along);
        }
        public Vector3 ScreenToWorldPoint(Vector3 p) => ViewportToWorldPoint(ScreenToViewportPoint(p));
        public Vector3 ScreenToWorldPoint(Vector3 p, MonoOrStereoscopicEye eye) => ScreenToWorldPoint(p);
        public static float VerticalToHorizontalFieldOfView(float verticalFieldOfView, float aspectRatio)
            => 2f * Mathf.Atan(Mathf.Tan(verticalFieldOfView * Mathf.Deg2Rad / 2f) * aspectRatio) * Mathf.Rad2Deg;
        public static float HorizontalToVerticalFieldOfView(float horizontalFieldOfView, float aspectRatio)
            => 2f * Mathf.Atan(Mathf.Tan(horizontalFieldOfView * Mathf.Deg2Rad / 2f) / aspectRatio) * Mathf.Rad2Deg;
        public void CalculateFrustumCorners(Rect viewport, float z, MonoOrStereoscopicEye eye, Vector3[] outCorners)
        {
            var pts = new[] { new Vector3(viewport.xMin, viewport.yMin), new Vector3(viewport.xMin, viewport.yMax), new Vector3(viewport.xMax, viewport.yMax), new Vector3(viewport.xMax, viewport.yMin) };
            for (int i = 0; i < 4; i++) { pts[i].z = z; outCorners[i] = transform.InverseTransformPoint(ViewportToWorldPoint(pts[i])); }
        }

        /// <summary>
        /// Only fires the three static callbacks in this order, and nothing is drawn, unlike Unity,
        /// which renders the camera.
        /// </summary>
        public void Render() { onPreCull?.Invoke(this); onPreRender?.Invoke(this); onPostRender?.Invoke(this); }
        public void CopyFrom(Camera other)
        {
            fieldOfView = other.fieldOfView; nearClipPlane = other.nearClipPlane; farClipPlane = other.farClipPlane; orthographic = other.orthographic;
            orthographicSize = other.orthographicSize; depth = other.depth; cullingMask = other.cullingMask; backgroundColor = other.backgroundColor;
            clearFlags = other.clearFlags; rect = other.rect; targetTexture = other.targetTexture;
            transform.SetPositionAndRotation(other.transform.position, other.transform.rotation);
        }
        /// <summary>
        /// All four command-buffer methods do nothing here, so buffers are neither kept nor
        /// executed, unlike Unity.
        /// </summary>
        public void AddCommandBuffer(Rendering.CameraEvent evt, Rendering.CommandBuffer buffer) { }
        public void RemoveCommandBuffer(Rendering.CameraEvent evt, Rendering.CommandBuffer buffer) { }
        public void RemoveCommandBuffers(Rendering.CameraEvent evt) { }
        public void RemoveAllCommandBuffers() { }
    }

    public struct LayerMask
    {
        static readonly string[] s_Names = MakeNames();
        static string[] MakeNames() { var n = new string[32]; n[0] = "Default"; n[1] = "TransparentFX"; n[2] = "Ignore Raycast"; n[4] = "Water"; n[5] = "UI"; return n; }
        int m_Mask;
        public int value { get => m_Mask; set => m_Mask = value; }
        public static implicit operator int(LayerMask mask) => mask.m_Mask;
        public static implicit operator LayerMask(int intVal) => new LayerMask { m_Mask = intVal };
        public static string LayerToName(int layer) => layer >= 0 && layer < 32 ? s_Names[layer] ?? "" : "";
        public static int NameToLayer(string layerName) => Array.IndexOf(s_Names, layerName);
        public static int GetMask(params string[] layerNames) { int m = 0; foreach (var n in layerNames) { int l = NameToLayer(n); if (l >= 0) m |= 1 << l; } return m; }
        /// <summary>Stand-in only: names a user layer (project settings are not read).</summary>
        public static void SetLayerName(int layer, string name) => s_Names[layer] = name;
    }

    public sealed class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth) { base.width = width; base.height = height; this.depth = depth; }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) : this(width, height, depth) { this.format = format; }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite) : this(width, height, depth, format) { }
        public RenderTexture(int width, int height, int depth, Experimental.Rendering.GraphicsFormat format) : this(width, height, depth) { graphicsFormat = format; }
        /// <summary>
        /// The depthStencilFormat and mipCount arguments are ignored, which leaves depth at 0.
        /// </summary>
        public RenderTexture(int width, int height, Experimental.Rendering.GraphicsFormat colorFormat, Experimental.Rendering.GraphicsFormat depthStencilFormat, int mipCount) : this(width, height, 0) { graphicsFormat = colorFormat; }
        /// <summary>
        /// Only size, depth bits and colour format are taken from the descriptor. Its other
        /// settings, such as msaaSamples and sRGB, are dropped.
        /// </summary>
        public RenderTexture(RenderTextureDescriptor desc) : this(desc.width, desc.height, desc.depthBufferBits) { format = desc.colorFormat; }
        internal RenderTexture() : this(256, 256, 24) { }
        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }
        public Experimental.Rendering.GraphicsFormat graphicsFormat { get; set; }
        public int antiAliasing { get; set; } = 1;
        public bool enableRandomWrite { get; set; }
        public bool useMipMap { get; set; }
        public bool autoGenerateMips { get; set; } = true;
        public RenderTextureDescriptor descriptor => new RenderTextureDescriptor(width, height, format, depth);
        public static RenderTexture active { get; set; }
        /// <summary>
        /// No GPU resource exists in this stub. Create and IsCreated always return true, whereas
        /// Unity's IsCreated is false until the texture has been created. Release and
        /// DiscardContents do nothing.
        /// </summary>
        public bool Create() => true;
        public void Release() { }
        public bool IsCreated() => true;
        public void DiscardContents() { }
        /// <summary>
        /// Every call allocates a new texture, and ReleaseTemporary does nothing, unlike Unity,
        /// which pools temporary textures for reuse.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0) => new RenderTexture(width, height, depthBuffer);
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format) => new RenderTexture(width, height, depthBuffer, format);
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format, RenderTextureReadWrite readWrite) => new RenderTexture(width, height, depthBuffer, format);
        public static RenderTexture GetTemporary(RenderTextureDescriptor desc) => new RenderTexture(desc);
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, Experimental.Rendering.GraphicsFormat format, int antiAliasing) => new RenderTexture(width, height, depthBuffer, format) { antiAliasing = antiAliasing };
        public static void ReleaseTemporary(RenderTexture temp) { }
    }
    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Shadowmap = 3, RGB565 = 4, ARGB4444 = 5, ARGB1555 = 6, Default = 7, ARGB2101010 = 8, DefaultHDR = 9, ARGB64 = 10, ARGBFloat = 11, RGFloat = 12, RGHalf = 13, RFloat = 14, RHalf = 15, R8 = 16, BGRA32 = 20 }
    public enum RenderTextureReadWrite { Default, Linear, sRGB }
    public struct RenderTextureDescriptor
    {
        public int width { get; set; }
        public int height { get; set; }
        public int depthBufferBits { get; set; }
        public int msaaSamples { get; set; }
        public int volumeDepth { get; set; }
        public RenderTextureFormat colorFormat { get; set; }
        public Experimental.Rendering.GraphicsFormat graphicsFormat { get; set; }
        public bool sRGB { get; set; }
        public bool useMipMap { get; set; }
        public bool enableRandomWrite { get; set; }
        public RenderTextureDescriptor(int width, int height) : this(width, height, RenderTextureFormat.Default, 0) { }
        public RenderTextureDescriptor(int width, int height, RenderTextureFormat colorFormat, int depthBufferBits) : this()
        { this.width = width; this.height = height; this.colorFormat = colorFormat; this.depthBufferBits = depthBufferBits; msaaSamples = 1; volumeDepth = 1; }
    }
}

namespace UnityEngine.Experimental.Rendering
{
    public enum GraphicsFormat { None = 0, R8_SRGB = 1, R8G8B8A8_SRGB = 8, R8_UNorm = 5, R8G8B8A8_UNorm = 12, B8G8R8A8_SRGB = 57, B8G8R8A8_UNorm = 59, R16G16B16A16_SFloat = 48, R32G32B32A32_SFloat = 52, R32_SFloat = 49, D24_UNorm_S8_UInt = 92, D32_SFloat = 93 }
}
