// Stand-in for Unity's UI package: Graphic, MaskableGraphic, the canvas update interfaces and VertexHelper.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine.EventSystems;
using UnityEngine.Events;

[assembly: UnityEngine.StandInAssembly]

namespace UnityEngine.UI
{
    static class ModuleInit
    {
        [ModuleInitializer]
        internal static void Init()
        {
            Placeholders.MapAbstract(typeof(Graphic), typeof(Image));
            Placeholders.MapAbstract(typeof(MaskableGraphic), typeof(Image));
            Placeholders.MapAbstract(typeof(LayoutGroup), typeof(VerticalLayoutGroup));
            Placeholders.MapAbstract(typeof(HorizontalOrVerticalLayoutGroup), typeof(VerticalLayoutGroup));
            // each frame's canvas update lays out every root canvas and rebuilds the meshes of the graphics made dirty
            Canvas.willRenderCanvases += () =>
            {
                foreach (var canvas in Object.FindObjectsOfType<Canvas>())
                    if (canvas.isRootCanvas) LayoutRebuilder.ForceRebuildLayoutImmediate(canvas.transform as RectTransform);
                CanvasUpdateRegistry.RebuildGraphics();
            };
        }
    }

    public enum CanvasUpdate { Prelayout = 0, Layout = 1, PostLayout = 2, PreRender = 3, LatePreRender = 4, MaxUpdateValue = 5 }

    public interface ICanvasElement
    {
        void Rebuild(CanvasUpdate executing);
        Transform transform { get; }
        void LayoutComplete();
        void GraphicUpdateComplete();
        bool IsDestroyed();
    }
    public interface IMaskable { void RecalculateMasking(); }
    public interface IMaterialModifier { Material GetModifiedMaterial(Material baseMaterial); }
    public interface IMeshModifier { void ModifyMesh(VertexHelper verts); }
    public interface IClippable { GameObject gameObject { get; } void RecalculateClipping(); RectTransform rectTransform { get; } void Cull(Rect clipRect, bool validRect); void SetClipRect(Rect value, bool validRect); }

    public static class CanvasUpdateRegistry
    {
        public static bool IsRebuildingLayout() => false;
        public static bool IsRebuildingGraphics() => false;
        /// <summary>
        /// Layout requests are dropped here, while Unity queues the element for its next layout
        /// pass; layout still happens because every root canvas is rebuilt in each canvas update.
        /// </summary>
        public static void RegisterCanvasElementForLayoutRebuild(ICanvasElement element) { }
        public static bool TryRegisterCanvasElementForLayoutRebuild(ICanvasElement element) => true;
        // graphics made dirty since the last canvas update get their meshes rebuilt in it, once each
        static readonly List<ICanvasElement> s_Graphics = new List<ICanvasElement>();
        public static void RegisterCanvasElementForGraphicRebuild(ICanvasElement element) => TryRegisterCanvasElementForGraphicRebuild(element);
        public static bool TryRegisterCanvasElementForGraphicRebuild(ICanvasElement element) { if (s_Graphics.Contains(element)) return false; s_Graphics.Add(element); return true; }
        public static void UnRegisterCanvasElementForRebuild(ICanvasElement element) => s_Graphics.Remove(element);
        internal static void RebuildGraphics()
        {
            var dirty = s_Graphics.ToArray();
            s_Graphics.Clear();
            foreach (var e in dirty)
            {
                if (e.IsDestroyed() || (e is Graphic g && !g.IsActive())) continue;
                // Only the PreRender pass runs here, and each element's GraphicUpdateComplete
                // follows its own rebuild; Unity runs PreRender and then LatePreRender over all
                // queued elements before completing them all.
                try { e.Rebuild(CanvasUpdate.PreRender); e.GraphicUpdateComplete(); }
                catch (Exception ex) { Debug.LogException(ex); }
            }
        }
    }

    public struct UIVertex
    {
        public Vector3 position, normal;
        public Vector4 tangent;
        public Color32 color;
        public Vector4 uv0, uv1, uv2, uv3;
        public static UIVertex simpleVert = new UIVertex { position = Vector3.zero, normal = Vector3.back, tangent = new Vector4(1, 0, 0, -1), color = (Color32)Color.white };
    }

    public class VertexHelper : IDisposable
    {
        readonly List<UIVertex> m_Verts = new List<UIVertex>();
        readonly List<int> m_Indices = new List<int>();
        public VertexHelper() { }
        /// <summary>
        /// Only positions and triangles are read here, with every color set to white; Unity's
        /// constructor also copies the mesh's colors, normals, tangents and UV channels.
        /// </summary>
        public VertexHelper(Mesh m) { foreach (var v in m.vertices) m_Verts.Add(new UIVertex { position = v, color = (Color32)Color.white }); m_Indices.AddRange(m.triangles); }
        public int currentVertCount => m_Verts.Count;
        public int currentIndexCount => m_Indices.Count;
        public void Clear() { m_Verts.Clear(); m_Indices.Clear(); }
        public void Dispose() => Clear();
        public void PopulateUIVertex(ref UIVertex vertex, int i) => vertex = m_Verts[i];
        public void SetUIVertex(UIVertex vertex, int i) => m_Verts[i] = vertex;
        public void AddVert(Vector3 position, Color32 color, Vector4 uv0) => AddVert(new UIVertex { position = position, color = color, uv0 = uv0, normal = Vector3.back, tangent = new Vector4(1, 0, 0, -1) });
        public void AddVert(Vector3 position, Color32 color, Vector4 uv0, Vector4 uv1, Vector3 normal, Vector4 tangent) => AddVert(new UIVertex { position = position, color = color, uv0 = uv0, uv1 = uv1, normal = normal, tangent = tangent });
        public void AddVert(Vector3 position, Color32 color, Vector4 uv0, Vector4 uv1, Vector4 uv2, Vector4 uv3, Vector3 normal, Vector4 tangent) => AddVert(new UIVertex { position = position, color = color, uv0 = uv0, uv1 = uv1, uv2 = uv2, uv3 = uv3, normal = normal, tangent = tangent });
        public void AddVert(UIVertex v) => m_Verts.Add(v);
        public void AddTriangle(int idx0, int idx1, int idx2) { m_Indices.Add(idx0); m_Indices.Add(idx1); m_Indices.Add(idx2); }
        public void AddUIVertexQuad(UIVertex[] verts)
        {
            int start = currentVertCount;
            for (int i = 0; i < 4; i++) AddVert(verts[i]);
            AddTriangle(start, start + 1, start + 2); AddTriangle(start + 2, start + 3, start);
        }
        public void AddUIVertexStream(List<UIVertex> verts, List<int> indices) { int s = currentVertCount; m_Verts.AddRange(verts); if (indices != null) foreach (var i in indices) m_Indices.Add(s + i); }
        public void AddUIVertexTriangleStream(List<UIVertex> verts) { int s = currentVertCount; m_Verts.AddRange(verts); for (int i = 0; i < verts.Count; i++) m_Indices.Add(s + i); }
        public void GetUIVertexStream(List<UIVertex> stream) { stream.Clear(); foreach (var i in m_Indices) stream.Add(m_Verts[i]); }
        public void FillMesh(Mesh mesh)
        {
            mesh.Clear();
            // Only positions, colors and the first UV channel reach the mesh here; Unity also
            // writes the other UV channels, normals and tangents.
            var v = new Vector3[m_Verts.Count]; var c = new Color32[m_Verts.Count]; var uv = new Vector2[m_Verts.Count];
            for (int i = 0; i < v.Length; i++) { v[i] = m_Verts[i].position; c[i] = m_Verts[i].color; uv[i] = m_Verts[i].uv0; }
            mesh.vertices = v; mesh.colors32 = c; mesh.uv = uv; mesh.triangles = m_Indices.ToArray();
        }
    }

    [DisallowMultipleComponent]
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour, ICanvasElement, IPlaceholderParts
    {
        /// <summary>Stand-in only: a graphic made for a script that takes no pointer itself, beside a selectable made for it (a
        /// toggle's on and off graphics beside its button, on its rect), is the selectable's look, as a prefab's state graphics
        /// are: it takes no pointer from it.</summary>
        public void MakePlaceholderParts()
        {
            if (this is IEventSystemHandler || transform.parent == null || transform.parent.GetComponent<IEventSystemHandler>() != null) return;
            foreach (Transform part in transform.parent) if (part.GetComponent<Selectable>() != null) raycastTarget = false;
        }
        static Material s_DefaultUI;
        public static Material defaultGraphicMaterial => s_DefaultUI ??= new Material(Shader.Find("UI/Default"));
        protected static Mesh s_Mesh;
        protected static readonly VertexHelper s_VertexHelper = new VertexHelper();
        protected static Mesh workerMesh => s_Mesh ??= new Mesh { name = "Shared UI Mesh" };

        [SerializeField] protected Material m_Material;
        [SerializeField] Color m_Color = Color.white;
        [SerializeField] bool m_RaycastTarget = true;
        [SerializeField] Vector4 m_RaycastPadding;
        [NonSerialized] protected bool useLegacyMeshGeneration = true;

        public virtual Color color { get => m_Color; set { if (m_Color == value) return; m_Color = value; SetVerticesDirty(); } }
        public virtual bool raycastTarget { get => m_RaycastTarget; set => m_RaycastTarget = value; }
        public Vector4 raycastPadding { get => m_RaycastPadding; set => m_RaycastPadding = value; }
        public int depth => transform.GetSiblingIndex();
        public RectTransform rectTransform => transform as RectTransform;
        public Canvas canvas => GetComponentInParent<Canvas>();
        public CanvasRenderer canvasRenderer => GetComponent<CanvasRenderer>() ?? gameObject.AddComponent<CanvasRenderer>();
        public virtual Material defaultMaterial => defaultGraphicMaterial;
        public virtual Material material { get => m_Material != null ? m_Material : defaultMaterial; set { m_Material = value; SetMaterialDirty(); } }
        public virtual Material materialForRendering => material;
        public virtual Texture mainTexture => null;

        public event UnityAction dirtyLayoutCallback, dirtyVerticesCallback, dirtyMaterialCallback;
        public void RegisterDirtyLayoutCallback(UnityAction a) => dirtyLayoutCallback += a;
        public void UnregisterDirtyLayoutCallback(UnityAction a) => dirtyLayoutCallback -= a;
        public void RegisterDirtyVerticesCallback(UnityAction a) => dirtyVerticesCallback += a;
        public void UnregisterDirtyVerticesCallback(UnityAction a) => dirtyVerticesCallback -= a;
        public void RegisterDirtyMaterialCallback(UnityAction a) => dirtyMaterialCallback += a;
        public void UnregisterDirtyMaterialCallback(UnityAction a) => dirtyMaterialCallback -= a;

        public virtual void SetAllDirty() { SetLayoutDirty(); SetVerticesDirty(); SetMaterialDirty(); }
        /// <summary>
        /// Only the callback is raised here; Unity also marks the rect for a layout rebuild, which
        /// this stub leaves to the root canvas rebuild that runs each frame.
        /// </summary>
        public virtual void SetLayoutDirty() => dirtyLayoutCallback?.Invoke();
        public virtual void SetVerticesDirty() { if (IsActive()) CanvasUpdateRegistry.RegisterCanvasElementForGraphicRebuild(this); dirtyVerticesCallback?.Invoke(); }
        /// <summary>
        /// Only the callback is raised here, even when inactive; Unity returns early for an
        /// inactive graphic and otherwise queues a graphic rebuild, so a material change alone
        /// queues no rebuild here.
        /// </summary>
        public virtual void SetMaterialDirty() => dirtyMaterialCallback?.Invoke();
        public virtual void Rebuild(CanvasUpdate update)
        {
            if (update != CanvasUpdate.PreRender) return;
            UpdateGeometry(); UpdateMaterial();
        }
        public virtual void LayoutComplete() { }
        public virtual void GraphicUpdateComplete() { }
        protected virtual void UpdateMaterial() { }
        protected virtual void UpdateGeometry()
        {
            s_VertexHelper.Clear();
            if (rectTransform != null && rectTransform.rect.width >= 0 && rectTransform.rect.height >= 0) OnPopulateMesh(s_VertexHelper);
            foreach (var m in GetComponents<IMeshModifier>()) m.ModifyMesh(s_VertexHelper);
            // The filled mesh is not handed to the canvas renderer here, while Unity sets it on
            // the canvasRenderer.
            s_VertexHelper.FillMesh(workerMesh);
        }
        protected virtual void OnPopulateMesh(VertexHelper vh)
        {
            var r = GetPixelAdjustedRect();
            var v = new Vector4(r.x, r.y, r.x + r.width, r.y + r.height);
            Color32 c = color;
            vh.Clear();
            vh.AddVert(new Vector3(v.x, v.y), c, new Vector2(0f, 0f));
            vh.AddVert(new Vector3(v.x, v.w), c, new Vector2(0f, 1f));
            vh.AddVert(new Vector3(v.z, v.w), c, new Vector2(1f, 1f));
            vh.AddVert(new Vector3(v.z, v.y), c, new Vector2(1f, 0f));
            vh.AddTriangle(0, 1, 2); vh.AddTriangle(2, 3, 0);
        }
        [Obsolete] protected virtual void OnPopulateMesh(Mesh m) { }
        public virtual void OnCullingChanged() { }
        public virtual void SetNativeSize() { }
        public virtual bool Raycast(Vector2 sp, Camera eventCamera)
        {
            if (!isActiveAndEnabled) return false;
            foreach (var g in GetComponentsInParent<CanvasGroup>()) { if (!g.blocksRaycasts) return false; if (g.ignoreParentGroups) break; }
            // A mask (a scroll view's viewport) over it passes the pointer only within its rect, as Unity's filters do.
            foreach (var f in GetComponentsInParent<ICanvasRaycastFilter>()) if (!(f is CanvasGroup) && !f.IsRaycastLocationValid(sp, eventCamera)) return false;
            return true;
        }
        /// <summary>
        /// Points and rects come back unadjusted; Unity snaps them to pixels when the canvas is
        /// pixel perfect.
        /// </summary>
        public Vector2 PixelAdjustPoint(Vector2 point) => point;
        public Rect GetPixelAdjustedRect() => rectTransform != null ? rectTransform.rect : default;
        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha) => CrossFadeColor(targetColor, duration, ignoreTimeScale, useAlpha, true);
        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha, bool useRGB)
        {
            // The color is set at once and duration and ignoreTimeScale are ignored; Unity tweens
            // the renderer color over duration, and CrossFadeAlpha below does the same.
            var cur = canvasRenderer.GetColor();
            if (!useRGB) { targetColor.r = cur.r; targetColor.g = cur.g; targetColor.b = cur.b; }
            if (!useAlpha) targetColor.a = cur.a;
            canvasRenderer.SetColor(targetColor);
        }
        public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) => canvasRenderer.SetAlpha(alpha);
        protected override void OnEnable() { base.OnEnable(); SetAllDirty(); }
        protected override void OnDidApplyAnimationProperties() { SetAllDirty(); }
        /// <summary>
        /// This is empty here; Unity marks layout and vertices dirty when the rect changes size, so
        /// a resize alone queues no mesh rebuild in this stub.
        /// </summary>
        protected override void OnRectTransformDimensionsChange() { }
        public virtual void OnRebuildRequested() { }
    }

    public abstract class MaskableGraphic : Graphic, IClippable, IMaskable, IMaterialModifier
    {
        [Serializable] public class CullStateChangedEvent : UnityEvent<bool> { }
        [SerializeField] bool m_Maskable = true;
        [SerializeField] CullStateChangedEvent m_OnCullStateChanged = new CullStateChangedEvent();
        protected bool m_ShouldRecalculateStencil = true;
        public CullStateChangedEvent onCullStateChanged { get => m_OnCullStateChanged; set => m_OnCullStateChanged = value; }
        public bool maskable { get => m_Maskable; set => m_Maskable = value; }
        public bool isMaskingGraphic { get; set; }
        /// <summary>
        /// Masking and clipping do nothing here: the material comes back unchanged and clip and
        /// cull calls are ignored, where Unity swaps in a stencil material under a Mask and sets
        /// the renderer's clip rect.
        /// </summary>
        public virtual Material GetModifiedMaterial(Material baseMaterial) => baseMaterial;
        public virtual void Cull(Rect clipRect, bool validRect) { }
        public virtual void SetClipRect(Rect clipRect, bool validRect) { }
        public virtual void SetClipSoftness(Vector2 clipSoftness) { }
        public virtual void RecalculateClipping() { }
        public virtual void RecalculateMasking() { }
    }
}
