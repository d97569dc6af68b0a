// Stand-in for the Unity engine: Canvas, CanvasGroup, CanvasRenderer, RectTransformUtility, RectOffset, Font and
// text enums of the UI module. An overlay canvas covers the screen, so its world units are screen pixels; as in Unity, a
// root screen-space canvas is fitted to the screen again at the canvas update after the screen's size changes (a resolution change).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }
    [Flags] public enum AdditionalCanvasShaderChannels { None = 0, TexCoord1 = 1, TexCoord2 = 2, TexCoord3 = 4, Normal = 8, Tangent = 16 }
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum HorizontalWrapMode { Wrap, Overflow }
    public enum VerticalWrapMode { Truncate, Overflow }

    public interface ICanvasRaycastFilter { bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera); }
    public interface ISerializationCallbackReceiver { void OnBeforeSerialize(); void OnAfterDeserialize(); }

    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        public delegate void WillRenderCanvases();
        public static event WillRenderCanvases willRenderCanvases;
        public static event WillRenderCanvases preWillRenderCanvases;

        RenderMode m_RenderMode;
        public RenderMode renderMode { get => m_RenderMode; set { m_RenderMode = value; FitScreen(); } }
        public Camera worldCamera { get; set; }
        public float planeDistance { get; set; } = 100f;
        public float scaleFactor { get; set; } = 1f;
        public float referencePixelsPerUnit { get; set; } = 100f;
        public bool pixelPerfect { get; set; }
        public bool overrideSorting { get; set; }
        public bool overridePixelPerfect { get; set; }
        public int sortingOrder { get; set; }
        public int sortingLayerID { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        public int targetDisplay { get; set; }
        /// <summary>
        /// Just sortingOrder here, whereas Unity gives the canvas's actual position in the
        /// rendering order.
        /// </summary>
        public int renderOrder => sortingOrder;
        public float normalizedSortingGridSize { get; set; } = 0.1f;
        public AdditionalCanvasShaderChannels additionalShaderChannels { get; set; }
        public bool isRootCanvas => transform.parent == null || transform.parent.GetComponentInParent<Canvas>() == null;
        public Canvas rootCanvas { get { Canvas root = this; for (var t = transform.parent; t != null; t = t.parent) { var c = t.GetComponent<Canvas>(); if (c != null) root = c; } return root; } }
        public Rect pixelRect => new Rect(0, 0, Screen.width, Screen.height);
        public Vector2 renderingDisplaySize => new Vector2(Screen.width, Screen.height);
        static Vector2Int s_FittedScreen;
        public static void ForceUpdateCanvases()
        {
            if (s_FittedScreen != new Vector2Int(Screen.width, Screen.height)) { s_FittedScreen = new Vector2Int(Screen.width, Screen.height); foreach (var c in Object.FindObjectsOfType<Canvas>(true)) c.FitScreen(); }
            preWillRenderCanvases?.Invoke(); willRenderCanvases?.Invoke();
        }
        /// <summary>
        /// Builds a new material on every call, unlike Unity, which returns its shared built-in
        /// canvas material.
        /// </summary>
        public static Material GetDefaultCanvasMaterial() => new Material(Shader.Find("UI/Default"));
        public static Material GetETC1SupportedCanvasMaterial() => GetDefaultCanvasMaterial();

        public Canvas() { }
        internal void FitScreen()
        {
            if (m_RenderMode == RenderMode.WorldSpace || !isRootCanvas || !(transform is RectTransform rt)) return;
            rt.anchorMin = Vector2.zero; rt.anchorMax = Vector2.zero; rt.pivot = new Vector2(0.5f, 0.5f);
            rt.sizeDelta = new Vector2(Screen.width / scaleFactor, Screen.height / scaleFactor);
            rt.localScale = new Vector3(scaleFactor, scaleFactor, scaleFactor);
            rt.position = new Vector3(Screen.width / 2f, Screen.height / 2f, 0f);
        }
        void Awake() => FitScreen();
    }

    public sealed class CanvasGroup : Behaviour, ICanvasRaycastFilter
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
        public bool ignoreParentGroups { get; set; }
        public bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera) => blocksRaycasts;
    }

    public sealed class CanvasRenderer : Component
    {
        Color m_Color = Color.white;
        public bool cull { get; set; }
        public bool cullTransparentMesh { get; set; }
        /// <summary>
        /// hasMoved and absoluteDepth are fixed in this stub, whereas Unity reports real movement
        /// and the element's depth in the canvas hierarchy.
        /// </summary>
        public bool hasMoved => false;
        public bool hasPopInstruction { get; set; }
        public int absoluteDepth => 0;
        public int materialCount { get; set; }
        public int popMaterialCount { get; set; }
        /// <summary>
        /// Stays false even after EnableRectClipping, which does nothing here, unlike Unity.
        /// </summary>
        public bool hasRectClipping => false;
        public Vector2 clippingSoftness { get; set; }
        public void SetColor(Color color) => m_Color = color;
        public Color GetColor() => m_Color;
        public void SetAlpha(float alpha) => m_Color.a = alpha;
        public float GetAlpha() => m_Color.a;
        /// <summary>
        /// Multiplies by every CanvasGroup found in the parents and does not stop at
        /// ignoreParentGroups, which Unity honours. For example, own alpha 0.8 under groups of 0.5
        /// and 0.5 gives 0.2.
        /// </summary>
        public float GetInheritedAlpha() { float a = m_Color.a; foreach (var g in GetComponentsInParent<CanvasGroup>()) a *= g.alpha; return a; }
        /// <summary>
        /// Mesh, material, texture and clipping setters keep nothing here, and GetMaterial always
        /// returns null, unlike Unity's renderer.
        /// </summary>
        public void SetMesh(Mesh mesh) { }
        public void Clear() { }
        public void SetMaterial(Material material, int index) { }
        public void SetMaterial(Material material, Texture texture) { }
        public Material GetMaterial(int index = 0) => null;
        public void SetTexture(Texture texture) { }
        public void SetAlphaTexture(Texture texture) { }
        public void EnableRectClipping(Rect rect) { }
        public void DisableRectClipping() { }
    }

    [Serializable]
    public class RectOffset
    {
        public int left { get; set; }
        public int right { get; set; }
        public int top { get; set; }
        public int bottom { get; set; }
        public RectOffset() { }
        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
        public int horizontal => left + right;
        public int vertical => top + bottom;
        public Rect Add(Rect rect) => new Rect(rect.x - left, rect.y - top, rect.width + horizontal, rect.height + vertical);
        public Rect Remove(Rect rect) => new Rect(rect.x + left, rect.y + top, rect.width - horizontal, rect.height - vertical);
        public override string ToString() => $"RectOffset (l:{left} r:{right} t:{top} b:{bottom})";
    }

    public sealed class RectTransformUtility
    {
        public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
        {
            worldPoint = screenPoint;
            if (cam == null) { worldPoint = new Vector3(screenPoint.x, screenPoint.y, rect.position.z); return true; }
            var ray = cam.ScreenPointToRay(screenPoint);
            var plane = new Plane(rect.rotation * Vector3.back, rect.position);
            if (!plane.Raycast(ray, out float d) && d == 0f) return false;
            worldPoint = ray.GetPoint(d);
            return true;
        }
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            if (!ScreenPointToWorldPointInRectangle(rect, screenPoint, cam, out var w)) return false;
            localPoint = rect.InverseTransformPoint(w);
            return true;
        }
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint) => RectangleContainsScreenPoint(rect, screenPoint, null);
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
            => ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out var lp) && rect.rect.Contains(lp);
        /// <summary>
        /// The offset argument is ignored in this stub.
        /// </summary>
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam, Vector4 offset) => RectangleContainsScreenPoint(rect, screenPoint, cam);
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) => cam == null ? new Vector2(worldPoint.x, worldPoint.y) : (Vector2)cam.WorldToScreenPoint(worldPoint);
        public static Ray ScreenPointToRay(Camera cam, Vector2 screenPos) => cam != null ? cam.ScreenPointToRay(screenPos) : new Ray(new Vector3(screenPos.x, screenPos.y, -100f), Vector3.forward);
        /// <summary>
        /// No pixel snapping is done here: the rect and the point come back unchanged, whereas
        /// Unity aligns them to screen pixels.
        /// </summary>
        public static Rect PixelAdjustRect(RectTransform rectTransform, Canvas canvas) => rectTransform.rect;
        public static Vector2 PixelAdjustPoint(Vector2 point, Transform elementTransform, Canvas canvas) => point;
        public static Bounds CalculateRelativeRectTransformBounds(Transform trans) => CalculateRelativeRectTransformBounds(trans, trans);
        public static Bounds CalculateRelativeRectTransformBounds(Transform root, Transform child)
        {
            var rts = child.GetComponentsInChildren<RectTransform>(false);
            if (rts.Length == 0) return new Bounds(Vector3.zero, Vector3.zero);
            var corners = new Vector3[4]; var toLocal = root.worldToLocalMatrix;
            Vector3 mn = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue), mx = new Vector3(float.MinValue, float.MinValue, float.MinValue);
            foreach (var rt in rts) { rt.GetWorldCorners(corners); foreach (var c in corners) { var l = toLocal.MultiplyPoint3x4(c); mn = Vector3.Min(mn, l); mx = Vector3.Max(mx, l); } }
            var b = new Bounds(mn, Vector3.zero); b.Encapsulate(mx); return b;
        }
        /// <summary>
        /// recursive is ignored here, so children are never flipped, unlike Unity.
        /// </summary>
        public static void FlipLayoutOnAxis(RectTransform rect, int axis, bool keepPositioning, bool recursive)
        {
            var p = rect.pivot; p[axis] = 1f - p[axis]; rect.pivot = p;
            if (keepPositioning) return;
            var ap = rect.anchoredPosition; ap[axis] = -ap[axis]; rect.anchoredPosition = ap;
            var mn = rect.anchorMin; var mx = rect.anchorMax; float t = mn[axis]; mn[axis] = 1f - mx[axis]; mx[axis] = 1f - t; rect.anchorMin = mn; rect.anchorMax = mx;
        }
        /// <summary>
        /// recursive is ignored here, too.
        /// </summary>
        public static void FlipLayoutAxes(RectTransform rect, bool keepPositioning, bool recursive)
        {
            Vector2 Swap(Vector2 v) => new Vector2(v.y, v.x);
            rect.pivot = Swap(rect.pivot); rect.sizeDelta = Swap(rect.sizeDelta);
            if (keepPositioning) return;
            rect.anchoredPosition = Swap(rect.anchoredPosition); rect.anchorMin = Swap(rect.anchorMin); rect.anchorMax = Swap(rect.anchorMax);
        }
    }

    public sealed class Font : Object
    {
        public Font() { HeadlessPlayer.AddAsset(this); }
        public Font(string name) : this() { this.name = name; }
        public int fontSize { get; set; } = 14;
        public bool dynamic => true;
        /// <summary>
        /// Estimated from fontSize (14 gives 16), whereas Unity takes it from the font's metrics.
        /// </summary>
        public int lineHeight => (int)(fontSize * 1.15f);
        public Material material { get; set; }
        public string[] fontNames { get; set; } = new string[0];
        public static Font CreateDynamicFontFromOSFont(string fontname, int size) => new Font(fontname) { fontSize = size };
        public static Font CreateDynamicFontFromOSFont(string[] fontnames, int size) => new Font(fontnames.FirstOrDefault() ?? "") { fontSize = size };
        /// <summary>
        /// A fixed list of two names, not the fonts actually installed on the system.
        /// </summary>
        public static string[] GetOSInstalledFontNames() => new[] { "Arial", "LiberationSans" };
        public static string[] GetPathsToOSFonts() => new string[0];
        /// <summary>
        /// Always true here, whereas Unity checks the font for the glyph.
        /// </summary>
        public bool HasCharacter(char c) => true;
        public void RequestCharactersInTexture(string characters, int size = 0, FontStyle style = FontStyle.Normal) { }
    }
}
