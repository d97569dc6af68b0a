// Stand-in for Unity's UI package: layout components (they keep their settings; layout groups place their
// children in a row, column or grid when rebuilt), CanvasScaler (one that scales with the screen's size follows a change of it at the
// canvas update), GraphicRaycaster, Mask, RectMask2D, effects.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public interface ILayoutElement
    {
        void CalculateLayoutInputHorizontal(); void CalculateLayoutInputVertical();
        float minWidth { get; } float preferredWidth { get; } float flexibleWidth { get; }
        float minHeight { get; } float preferredHeight { get; } float flexibleHeight { get; }
        int layoutPriority { get; }
    }
    public interface ILayoutController { void SetLayoutHorizontal(); void SetLayoutVertical(); }
    public interface ILayoutGroup : ILayoutController { }
    public interface ILayoutSelfController : ILayoutController { }
    public interface ILayoutIgnorer { bool ignoreLayout { get; } }

    [RequireComponent(typeof(RectTransform))]
    public class LayoutElement : UIBehaviour, ILayoutElement, ILayoutIgnorer
    {
        [SerializeField] bool m_IgnoreLayout;
        [SerializeField] float m_MinWidth = -1, m_MinHeight = -1, m_PreferredWidth = -1, m_PreferredHeight = -1, m_FlexibleWidth = -1, m_FlexibleHeight = -1;
        [SerializeField] int m_LayoutPriority = 1;
        /// <summary>
        /// In this stub, setting any LayoutElement property only stores the value. Unity's setters
        /// also mark the parent layout for rebuild when the value changes.
        /// </summary>
        public virtual bool ignoreLayout { get => m_IgnoreLayout; set => m_IgnoreLayout = value; }
        public virtual float minWidth { get => m_MinWidth; set => m_MinWidth = value; }
        public virtual float minHeight { get => m_MinHeight; set => m_MinHeight = value; }
        public virtual float preferredWidth { get => m_PreferredWidth; set => m_PreferredWidth = value; }
        public virtual float preferredHeight { get => m_PreferredHeight; set => m_PreferredHeight = value; }
        public virtual float flexibleWidth { get => m_FlexibleWidth; set => m_FlexibleWidth = value; }
        public virtual float flexibleHeight { get => m_FlexibleHeight; set => m_FlexibleHeight = value; }
        public virtual int layoutPriority { get => m_LayoutPriority; set => m_LayoutPriority = value; }
        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }
        protected void SetDirty() { if (transform.parent is RectTransform p) LayoutRebuilder.MarkLayoutForRebuild(p); }
    }

    [DisallowMultipleComponent]
    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : UIBehaviour, ILayoutElement, ILayoutGroup
    {
        [SerializeField] protected RectOffset m_Padding = new RectOffset();
        [SerializeField] protected TextAnchor m_ChildAlignment = TextAnchor.UpperLeft;
        public RectOffset padding { get => m_Padding; set => m_Padding = value; }
        public TextAnchor childAlignment { get => m_ChildAlignment; set => m_ChildAlignment = value; }
        protected RectTransform rectTransform => transform as RectTransform;
        protected List<RectTransform> rectChildren => transform.Cast<Transform>().OfType<RectTransform>()
            .Where(c => c.gameObject.activeInHierarchy && !(c.GetComponent<ILayoutIgnorer>()?.ignoreLayout ?? false)).ToList();
        Vector2 m_TotalMin, m_TotalPreferred, m_TotalFlexible;
        public virtual void CalculateLayoutInputHorizontal() { }
        public abstract void CalculateLayoutInputVertical();
        public virtual float minWidth => m_TotalMin.x; public virtual float preferredWidth => m_TotalPreferred.x; public virtual float flexibleWidth => m_TotalFlexible.x;
        public virtual float minHeight => m_TotalMin.y; public virtual float preferredHeight => m_TotalPreferred.y; public virtual float flexibleHeight => m_TotalFlexible.y;
        public virtual int layoutPriority => 0;
        public abstract void SetLayoutHorizontal();
        public abstract void SetLayoutVertical();
        protected void SetLayoutInputForAxis(float totalMin, float totalPreferred, float totalFlexible, int axis) { m_TotalMin[axis] = totalMin; m_TotalPreferred[axis] = totalPreferred; m_TotalFlexible[axis] = totalFlexible; }
        protected float GetTotalMinSize(int axis) => m_TotalMin[axis];
        protected float GetTotalPreferredSize(int axis) => m_TotalPreferred[axis];
        protected float GetTotalFlexibleSize(int axis) => m_TotalFlexible[axis];
        protected void SetChildAlongAxis(RectTransform rect, int axis, float pos) => SetChildAlongAxis(rect, axis, pos, rect.sizeDelta[axis]);
        protected void SetChildAlongAxis(RectTransform rect, int axis, float pos, float size)
        {
            if (rect == null) return;
            rect.SetInsetAndSizeFromParentEdge(axis == 0 ? RectTransform.Edge.Left : RectTransform.Edge.Top, pos, size);
        }
        protected void SetLayoutDirty() => LayoutRebuilder.MarkLayoutForRebuild(rectTransform);
        protected void SetDirty() => SetLayoutDirty();
        protected override void OnEnable() { base.OnEnable(); SetDirty(); }
        protected virtual void OnTransformChildrenChanged() => SetDirty();
        internal static float Preferred(RectTransform r, int axis) => Math.Max(LayoutUtility.GetPreferredSize(r, axis), 0);
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        [SerializeField] protected float m_Spacing;
        [SerializeField] protected bool m_ChildForceExpandWidth = true, m_ChildForceExpandHeight = true, m_ChildControlWidth = true, m_ChildControlHeight = true, m_ChildScaleWidth, m_ChildScaleHeight, m_ReverseArrangement;
        public float spacing { get => m_Spacing; set => m_Spacing = value; }
        public bool childForceExpandWidth { get => m_ChildForceExpandWidth; set => m_ChildForceExpandWidth = value; }
        public bool childForceExpandHeight { get => m_ChildForceExpandHeight; set => m_ChildForceExpandHeight = value; }
        public bool childControlWidth { get => m_ChildControlWidth; set => m_ChildControlWidth = value; }
        public bool childControlHeight { get => m_ChildControlHeight; set => m_ChildControlHeight = value; }
        public bool childScaleWidth { get => m_ChildScaleWidth; set => m_ChildScaleWidth = value; }
        public bool childScaleHeight { get => m_ChildScaleHeight; set => m_ChildScaleHeight = value; }
        public bool reverseArrangement { get => m_ReverseArrangement; set => m_ReverseArrangement = value; }

        protected void CalcAlongAxis(int axis, bool isVertical)
        {
            bool along = (axis == 1) == isVertical;
            float pad = axis == 0 ? padding.horizontal : padding.vertical, total = pad, min = pad;
            var kids = rectChildren;
            foreach (var k in kids)
            {
                float size = (axis == 0 ? m_ChildControlWidth : m_ChildControlHeight) ? Preferred(k, axis) : k.sizeDelta[axis];
                if (along) total += size + spacing; else total = Math.Max(total, size + pad);
            }
            if (along && kids.Count > 0) total -= spacing;
            // The minimum here is the padding alone and the flexible size is always zero. Unity's
            // layout groups also add up their children's minimum and flexible sizes.
            SetLayoutInputForAxis(min, total, 0, axis);
        }
        /// <summary>
        /// This stub ignores childAlignment and the childScale flags, so children always start at
        /// the top-left padding edge. Unity offsets them by the alignment when space is left over,
        /// and scales their sizes when asked.
        /// </summary>
        protected void SetChildrenAlongAxis(int axis, bool isVertical)
        {
            var kids = rectChildren; if (m_ReverseArrangement) kids.Reverse();
            float size = rectTransform.rect.size[axis];
            bool along = (axis == 1) == isVertical;
            bool control = axis == 0 ? m_ChildControlWidth : m_ChildControlHeight;
            bool expand = axis == 0 ? m_ChildForceExpandWidth : m_ChildForceExpandHeight;
            float pos = axis == 0 ? padding.left : padding.top;
            float inner = size - (axis == 0 ? padding.horizontal : padding.vertical);
            // space left over after the preferred sizes goes to the controlled children by their flexible sizes
            float Flexible(RectTransform k) => control ? Math.Max(LayoutUtility.GetFlexibleSize(k, axis), expand ? 1f : 0f) : 0f;
            float preferredTotal = kids.Sum(k => (control ? Preferred(k, axis) : k.sizeDelta[axis]) + spacing) - (kids.Count > 0 ? spacing : 0f);
            float flexibleTotal = kids.Sum(Flexible);
            float perFlexible = flexibleTotal > 0f ? Math.Max(0f, inner - preferredTotal) / flexibleTotal : 0f;
            // with less room than the preferred sizes, the controlled children get sizes between their minimum and preferred ones
            float Min(RectTransform k) => control ? LayoutUtility.GetMinSize(k, axis) : k.sizeDelta[axis];
            float minTotal = kids.Sum(k => Min(k) + spacing) - (kids.Count > 0 ? spacing : 0f);
            float lerp = preferredTotal > minTotal ? Mathf.Clamp01((inner - minTotal) / (preferredTotal - minTotal)) : 0f;
            foreach (var k in kids)
            {
                float s = control ? Preferred(k, axis) : k.sizeDelta[axis];
                if (!along) { if (control && Flexible(k) > 0f) s = inner; SetChildAlongAxis(k, axis, pos, s); continue; }
                s = Mathf.Lerp(Min(k), s, lerp) + Flexible(k) * perFlexible;
                SetChildAlongAxis(k, axis, pos, s);
                pos += s + spacing;
            }
        }
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        public override void CalculateLayoutInputHorizontal() => CalcAlongAxis(0, false);
        public override void CalculateLayoutInputVertical() => CalcAlongAxis(1, false);
        public override void SetLayoutHorizontal() => SetChildrenAlongAxis(0, false);
        public override void SetLayoutVertical() => SetChildrenAlongAxis(1, false);
    }
    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        public override void CalculateLayoutInputHorizontal() => CalcAlongAxis(0, true);
        public override void CalculateLayoutInputVertical() => CalcAlongAxis(1, true);
        public override void SetLayoutHorizontal() => SetChildrenAlongAxis(0, true);
        public override void SetLayoutVertical() => SetChildrenAlongAxis(1, true);
    }
    public class GridLayoutGroup : LayoutGroup
    {
        public enum Corner { UpperLeft, UpperRight, LowerLeft, LowerRight }
        public enum Axis { Horizontal, Vertical }
        public enum Constraint { Flexible, FixedColumnCount, FixedRowCount }
        [SerializeField] Corner m_StartCorner; [SerializeField] Axis m_StartAxis;
        [SerializeField] Vector2 m_CellSize = new Vector2(100, 100), m_Spacing;
        [SerializeField] Constraint m_Constraint; [SerializeField] int m_ConstraintCount = 2;
        public Corner startCorner { get => m_StartCorner; set => m_StartCorner = value; }
        public Axis startAxis { get => m_StartAxis; set => m_StartAxis = value; }
        public Vector2 cellSize { get => m_CellSize; set => m_CellSize = value; }
        public Vector2 spacing { get => m_Spacing; set => m_Spacing = value; }
        public Constraint constraint { get => m_Constraint; set => m_Constraint = value; }
        public int constraintCount { get => m_ConstraintCount; set => m_ConstraintCount = Math.Max(1, value); }
        int Columns(int n)
        {
            if (m_Constraint == Constraint.FixedColumnCount) return m_ConstraintCount;
            if (m_Constraint == Constraint.FixedRowCount) return Math.Max(1, (n + m_ConstraintCount - 1) / m_ConstraintCount);
            float w = rectTransform.rect.width - padding.horizontal;
            return Math.Max(1, (int)((w + m_Spacing.x + 0.001f) / (m_CellSize.x + m_Spacing.x)));
        }
        public override void CalculateLayoutInputHorizontal() { int c = Columns(rectChildren.Count); SetLayoutInputForAxis(padding.horizontal + m_CellSize.x, padding.horizontal + c * (m_CellSize.x + m_Spacing.x) - m_Spacing.x, 0, 0); }
        public override void CalculateLayoutInputVertical() { int n = rectChildren.Count, c = Columns(n), r = (n + c - 1) / c; SetLayoutInputForAxis(padding.vertical + m_CellSize.y, padding.vertical + r * (m_CellSize.y + m_Spacing.y) - m_Spacing.y, 0, 1); }
        public override void SetLayoutHorizontal() => Place(0);
        public override void SetLayoutVertical() => Place(1);
        /// <summary>
        /// Cells are always counted from the upper-left corner here, and startCorner and
        /// childAlignment are ignored. Unity mirrors the cells for the other corners and aligns the
        /// whole block inside the padding.
        /// </summary>
        void Place(int axis)
        {
            var kids = rectChildren; int c = Columns(kids.Count);
            for (int i = 0; i < kids.Count; i++)
            {
                int col = m_StartAxis == Axis.Horizontal ? i % c : i / c, row = m_StartAxis == Axis.Horizontal ? i / c : i % c;
                if (axis == 0) SetChildAlongAxis(kids[i], 0, padding.left + col * (m_CellSize.x + m_Spacing.x), m_CellSize.x);
                else SetChildAlongAxis(kids[i], 1, padding.top + row * (m_CellSize.y + m_Spacing.y), m_CellSize.y);
            }
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public class ContentSizeFitter : UIBehaviour, ILayoutSelfController
    {
        public enum FitMode { Unconstrained, MinSize, PreferredSize }
        [SerializeField] FitMode m_HorizontalFit, m_VerticalFit;
        public FitMode horizontalFit { get => m_HorizontalFit; set => m_HorizontalFit = value; }
        public FitMode verticalFit { get => m_VerticalFit; set => m_VerticalFit = value; }
        public virtual void SetLayoutHorizontal() => Fit(0, m_HorizontalFit);
        public virtual void SetLayoutVertical() => Fit(1, m_VerticalFit);
        void Fit(int axis, FitMode mode)
        {
            var rt = (RectTransform)transform;
            if (mode == FitMode.Unconstrained) return;
            float size = mode == FitMode.MinSize ? LayoutUtility.GetMinSize(rt, axis) : LayoutUtility.GetPreferredSize(rt, axis);
            rt.SetSizeWithCurrentAnchors((RectTransform.Axis)axis, size);
        }
        protected void SetDirty() => LayoutRebuilder.MarkLayoutForRebuild((RectTransform)transform);
    }

    [RequireComponent(typeof(RectTransform))]
    public class AspectRatioFitter : UIBehaviour, ILayoutSelfController
    {
        public enum AspectMode { None, WidthControlsHeight, HeightControlsWidth, FitInParent, EnvelopeParent }
        [SerializeField] AspectMode m_AspectMode; [SerializeField] float m_AspectRatio = 1;
        public AspectMode aspectMode { get => m_AspectMode; set { m_AspectMode = value; UpdateRect(); } }
        public float aspectRatio { get => m_AspectRatio; set { m_AspectRatio = value; UpdateRect(); } }
        protected override void OnEnable() { base.OnEnable(); UpdateRect(); }
        /// <summary>
        /// This stub recomputes only when enabled or when a setter runs. Unity's fitter also
        /// updates when its rect's size changes and after its parent's size changes.
        /// </summary>
        void UpdateRect()
        {
            if (!IsActive() || !(transform is RectTransform rt)) return;
            switch (m_AspectMode)
            {
                case AspectMode.WidthControlsHeight: rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, rt.rect.width / m_AspectRatio); break;
                case AspectMode.HeightControlsWidth: rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, rt.rect.height * m_AspectRatio); break;
                case AspectMode.FitInParent: case AspectMode.EnvelopeParent:
                    if (!(rt.parent is RectTransform p)) break;
                    var ps = p.rect.size; bool fitW = (ps.y * m_AspectRatio < ps.x) ^ (m_AspectMode == AspectMode.FitInParent);
                    var size = fitW ? new Vector2(ps.x, ps.x / m_AspectRatio) : new Vector2(ps.y * m_AspectRatio, ps.y);
                    rt.anchorMin = Vector2.zero; rt.anchorMax = Vector2.one; rt.anchoredPosition = Vector2.zero; rt.sizeDelta = size - ps; break;
            }
        }
        public virtual void SetLayoutHorizontal() { }
        public virtual void SetLayoutVertical() { }
        /// <summary>
        /// Both checks always return true in this stub. Unity returns false for an object its
        /// checks reject, such as a fitter on a root canvas, or a fit-in-parent or envelope mode
        /// without a parent.
        /// </summary>
        public bool IsComponentValidOnObject() => true;
        public bool IsAspectModeValid() => true;
    }

    [RequireComponent(typeof(Canvas))]
    [DisallowMultipleComponent]
    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }
        public enum ScreenMatchMode { MatchWidthOrHeight = 0, Expand = 1, Shrink = 2 }
        public enum Unit { Centimeters, Millimeters, Inches, Points, Picas }
        [SerializeField] ScaleMode m_UiScaleMode; [SerializeField] float m_ReferencePixelsPerUnit = 100, m_ScaleFactor = 1, m_MatchWidthOrHeight, m_FallbackScreenDPI = 96, m_DefaultSpriteDPI = 96, m_DynamicPixelsPerUnit = 1;
        [SerializeField] Vector2 m_ReferenceResolution = new Vector2(800, 600); [SerializeField] ScreenMatchMode m_ScreenMatchMode; [SerializeField] Unit m_PhysicalUnit = Unit.Points;
        public ScaleMode uiScaleMode { get => m_UiScaleMode; set => m_UiScaleMode = value; }
        public float referencePixelsPerUnit { get => m_ReferencePixelsPerUnit; set => m_ReferencePixelsPerUnit = value; }
        public float scaleFactor { get => m_ScaleFactor; set { m_ScaleFactor = Math.Max(0.01f, value); Handle(); } }
        public Vector2 referenceResolution { get => m_ReferenceResolution; set { m_ReferenceResolution = value; Handle(); } }
        public ScreenMatchMode screenMatchMode { get => m_ScreenMatchMode; set => m_ScreenMatchMode = value; }
        public float matchWidthOrHeight { get => m_MatchWidthOrHeight; set { m_MatchWidthOrHeight = value; Handle(); } }
        public Unit physicalUnit { get => m_PhysicalUnit; set => m_PhysicalUnit = value; }
        public float fallbackScreenDPI { get => m_FallbackScreenDPI; set => m_FallbackScreenDPI = value; }
        public float defaultSpriteDPI { get => m_DefaultSpriteDPI; set => m_DefaultSpriteDPI = value; }
        public float dynamicPixelsPerUnit { get => m_DynamicPixelsPerUnit; set => m_DynamicPixelsPerUnit = value; }
        Vector2Int m_HandledScreen;
        protected override void OnEnable() { base.OnEnable(); Canvas.preWillRenderCanvases += FollowScreen; Handle(); }
        protected override void OnDisable() { Canvas.preWillRenderCanvases -= FollowScreen; base.OnDisable(); }
        // A scaler that scales with the screen's size takes its factor again at the canvas update after the screen's size changed.
        void FollowScreen() { if (m_UiScaleMode == ScaleMode.ScaleWithScreenSize && m_HandledScreen != new Vector2Int(Screen.width, Screen.height)) Handle(); }
        protected virtual void Handle()
        {
            var canvas = GetComponent<Canvas>(); if (canvas == null || !canvas.isRootCanvas) return;
            m_HandledScreen = new Vector2Int(Screen.width, Screen.height);
            // In ConstantPhysicalSize mode this stub keeps the stored scale factor. Unity works
            // the factor out from the screen's DPI (or fallbackScreenDPI), the physical unit and
            // defaultSpriteDPI. World-space canvases are also not handled on their own here.
            float s = m_ScaleFactor;
            if (m_UiScaleMode == ScaleMode.ScaleWithScreenSize)
            {
                float lw = Mathf.Log(Screen.width / m_ReferenceResolution.x, 2), lh = Mathf.Log(Screen.height / m_ReferenceResolution.y, 2);
                s = m_ScreenMatchMode switch
                {
                    ScreenMatchMode.Expand => Math.Min(Screen.width / m_ReferenceResolution.x, Screen.height / m_ReferenceResolution.y),
                    ScreenMatchMode.Shrink => Math.Max(Screen.width / m_ReferenceResolution.x, Screen.height / m_ReferenceResolution.y),
                    _ => Mathf.Pow(2, Mathf.Lerp(lw, lh, m_MatchWidthOrHeight)),
                };
            }
            canvas.scaleFactor = s;
            canvas.referencePixelsPerUnit = m_ReferencePixelsPerUnit;
            canvas.renderMode = canvas.renderMode;
        }
        /// <summary>
        /// This Update is empty in this stub. Unity's CanvasScaler calls Handle every frame; here,
        /// screen changes are followed through FollowScreen instead.
        /// </summary>
        protected virtual void Update() { }
    }

    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : BaseRaycaster
    {
        public enum BlockingObjects { None = 0, TwoD = 1, ThreeD = 2, All = 3 }
        public bool ignoreReversedGraphics { get; set; } = true;
        public BlockingObjects blockingObjects { get; set; }
        public LayerMask blockingMask { get; set; } = -1;
        public override Camera eventCamera { get { var c = GetComponent<Canvas>(); return c == null || c.renderMode == RenderMode.ScreenSpaceOverlay ? null : c.worldCamera ?? Camera.main; } }
        public override int sortOrderPriority => GetComponent<Canvas>()?.sortingOrder ?? 0;
        /// <summary>
        /// This stub ignores blockingObjects, blockingMask and ignoreReversedGraphics. Unity can
        /// drop hits that lie behind 2D or 3D colliders, or on graphics facing away from the
        /// camera, and it orders hits by the graphics' depth.
        /// </summary>
        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            // graphics whose rect holds the pointer, top-most (last drawn) first
            var cam = eventCamera;
            var hits = GetComponentsInChildren<Graphic>().Where(g => g.raycastTarget && g.isActiveAndEnabled && RectTransformUtility.RectangleContainsScreenPoint(g.rectTransform, eventData.position, cam) && g.Raycast(eventData.position, cam)).Reverse();
            foreach (var g in hits) resultAppendList.Add(new RaycastResult { gameObject = g.gameObject, module = this, screenPosition = eventData.position });
        }
    }

    [RequireComponent(typeof(RectTransform))]
    [DisallowMultipleComponent]
    public class Mask : UIBehaviour, ICanvasRaycastFilter, IMaterialModifier
    {
        [SerializeField] bool m_ShowMaskGraphic = true;
        public bool showMaskGraphic { get => m_ShowMaskGraphic; set => m_ShowMaskGraphic = value; }
        public RectTransform rectTransform => transform as RectTransform;
        public Graphic graphic => GetComponent<Graphic>();
        public virtual bool MaskEnabled() => IsActive() && graphic != null;
        public virtual bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera) => !isActiveAndEnabled || RectTransformUtility.RectangleContainsScreenPoint(rectTransform, sp, eventCamera);
        /// <summary>
        /// This stub always returns the base material unchanged, so nothing is stencil-masked. When
        /// the mask is enabled, Unity returns a stencil material for it.
        /// </summary>
        public virtual Material GetModifiedMaterial(Material baseMaterial) => baseMaterial;
    }

    [RequireComponent(typeof(RectTransform))]
    [DisallowMultipleComponent]
    public class RectMask2D : UIBehaviour, ICanvasRaycastFilter
    {
        public Vector4 padding { get; set; }
        public Vector2Int softness { get; set; }
        public Rect canvasRect => rectTransform.rect;
        public RectTransform rectTransform => transform as RectTransform;
        public virtual bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera) => !isActiveAndEnabled || RectTransformUtility.RectangleContainsScreenPoint(rectTransform, sp, eventCamera);
        /// <summary>
        /// Clippables are not tracked and PerformClipping does nothing in this stub. Unity's
        /// RectMask2D clips its child graphics to the rect, with the padding and softness.
        /// </summary>
        public void AddClippable(IClippable clippable) { }
        public void RemoveClippable(IClippable clippable) { }
        public virtual void PerformClipping() { }
        public void UpdateClipSoftness() { }
    }

    public abstract class BaseMeshEffect : UIBehaviour, IMeshModifier
    {
        protected Graphic graphic => GetComponent<Graphic>();
        public virtual void ModifyMesh(Mesh mesh) { }
        public abstract void ModifyMesh(VertexHelper vh);
    }
    public class Shadow : BaseMeshEffect
    {
        public Color effectColor { get; set; } = new Color(0f, 0f, 0f, 0.5f);
        public Vector2 effectDistance { get; set; } = new Vector2(1f, -1f);
        public bool useGraphicAlpha { get; set; } = true;
        /// <summary>
        /// This stub adds no vertices, so no shadow is drawn. Unity's Shadow copies the mesh,
        /// offset by effectDistance and tinted with effectColor.
        /// </summary>
        public override void ModifyMesh(VertexHelper vh) { }
    }
    /// <summary>
    /// Outline inherits the empty ModifyMesh here. Unity's Outline draws the graphic's mesh four
    /// times, offset around it.
    /// </summary>
    public class Outline : Shadow { }

    public class LayoutRebuilder
    {
        /// <summary>Runs the layout of <paramref name="layoutRoot"/> and its children now: sizes first, then positions.</summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
            if (layoutRoot == null) return;
            var all = layoutRoot.GetComponentsInChildren<Transform>().Reverse().ToList();
            foreach (var t in all) foreach (var e in t.GetComponents<ILayoutElement>()) e.CalculateLayoutInputHorizontal();
            foreach (var t in all.AsEnumerable().Reverse()) foreach (var c in t.GetComponents<ILayoutController>()) c.SetLayoutHorizontal();
            foreach (var t in all) foreach (var e in t.GetComponents<ILayoutElement>()) e.CalculateLayoutInputVertical();
            foreach (var t in all.AsEnumerable().Reverse()) foreach (var c in t.GetComponents<ILayoutController>()) c.SetLayoutVertical();
        }
        /// <summary>
        /// This stub does nothing, so no layout runs unless ForceRebuildLayoutImmediate is called.
        /// Unity queues the layout root for a rebuild at the next canvas update.
        /// </summary>
        public static void MarkLayoutForRebuild(RectTransform rect) { }
    }

    public static class LayoutUtility
    {
        static float Get(RectTransform rect, Func<ILayoutElement, float> prop, float def)
        {
            if (rect == null) return 0;
            float best = def; int prio = int.MinValue;
            foreach (var e in rect.GetComponents<ILayoutElement>())
            {
                if (e is Behaviour b && !b.isActiveAndEnabled) continue;
                float v = prop(e); if (v < 0) continue;
                if (e.layoutPriority > prio) { prio = e.layoutPriority; best = v; } else if (e.layoutPriority == prio && v > best) best = v;
            }
            return best;
        }
        public static float GetMinSize(RectTransform rect, int axis) => axis == 0 ? GetMinWidth(rect) : GetMinHeight(rect);
        public static float GetPreferredSize(RectTransform rect, int axis) => axis == 0 ? GetPreferredWidth(rect) : GetPreferredHeight(rect);
        public static float GetFlexibleSize(RectTransform rect, int axis) => axis == 0 ? GetFlexibleWidth(rect) : GetFlexibleHeight(rect);
        public static float GetMinWidth(RectTransform rect) => Get(rect, e => e.minWidth, 0);
        public static float GetPreferredWidth(RectTransform rect) => Math.Max(GetMinWidth(rect), Get(rect, e => e.preferredWidth, 0));
        public static float GetFlexibleWidth(RectTransform rect) => Get(rect, e => e.flexibleWidth, 0);
        public static float GetMinHeight(RectTransform rect) => Get(rect, e => e.minHeight, 0);
        public static float GetPreferredHeight(RectTransform rect) => Math.Max(GetMinHeight(rect), Get(rect, e => e.preferredHeight, 0));
        public static float GetFlexibleHeight(RectTransform rect) => Get(rect, e => e.flexibleHeight, 0);
        public static float GetLayoutProperty(RectTransform rect, Func<ILayoutElement, float> property, float defaultValue) => Get(rect, property, defaultValue);
    }
}
