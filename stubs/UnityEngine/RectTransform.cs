// Stand-in for the Unity engine: RectTransform (anchors, pivot, size, anchored position; the rect and the local position
// are worked out from the parent's rect).
using System;

namespace UnityEngine
{
    public sealed class RectTransform : Transform
    {
        public enum Edge { Left, Right, Top, Bottom }
        public enum Axis { Horizontal, Vertical }

        Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f), m_AnchorMax = new Vector2(0.5f, 0.5f);
        Vector2 m_SizeDelta = new Vector2(100f, 100f), m_Pivot = new Vector2(0.5f, 0.5f), m_AnchoredPosition;

        public delegate void ReapplyDrivenProperties(RectTransform driven);
        public static event ReapplyDrivenProperties reapplyDrivenProperties;

        internal override void CopyFrom(Transform o)
        {
            base.CopyFrom(o);
            if (o is RectTransform r) { m_AnchorMin = r.m_AnchorMin; m_AnchorMax = r.m_AnchorMax; m_SizeDelta = r.m_SizeDelta; m_Pivot = r.m_Pivot; m_AnchoredPosition = r.m_AnchoredPosition; }
            else LocalPosition = o.localPosition;
        }

        void Changed() { hasChanged = true; foreach (var c in gameObject.Live) if (c is MonoBehaviour mb && mb.m_Awoken) Lifecycle.Invoke(mb, "OnRectTransformDimensionsChange", null); }

        // as in Unity, anchors and pivot move the rect: the anchored position is what stays
        public Vector2 anchorMin { get => m_AnchorMin; set { var a = anchoredPosition; m_AnchorMin = value; anchoredPosition = a; } }
        public Vector2 anchorMax { get => m_AnchorMax; set { var a = anchoredPosition; m_AnchorMax = value; anchoredPosition = a; } }
        public Vector2 sizeDelta { get => m_SizeDelta; set { m_SizeDelta = value; Changed(); } }
        public Vector2 pivot { get => m_Pivot; set { var a = anchoredPosition; m_Pivot = value; anchoredPosition = a; } }

        Vector2 ParentSize => parent is RectTransform p ? p.rect.size : (GetComponent("Canvas") != null ? new Vector2(Screen.width, Screen.height) : Vector2.zero);

        public Rect rect
        {
            get
            {
                var ps = ParentSize;
                var size = Vector2.Scale(ps, m_AnchorMax - m_AnchorMin) + m_SizeDelta;
                return new Rect(-m_Pivot.x * size.x, -m_Pivot.y * size.y, size.x, size.y);
            }
        }

        // anchoredPosition: the pivot's position relative to the reference point of the anchors
        Vector2 AnchorReference()
        {
            if (!(parent is RectTransform p)) return Vector2.zero;
            var pr = p.rect;
            var refMin = new Vector2(pr.x + pr.width * m_AnchorMin.x, pr.y + pr.height * m_AnchorMin.y);
            var refMax = new Vector2(pr.x + pr.width * m_AnchorMax.x, pr.y + pr.height * m_AnchorMax.y);
            return new Vector2(Mathf.LerpUnclamped(refMin.x, refMax.x, m_Pivot.x), Mathf.LerpUnclamped(refMin.y, refMax.y, m_Pivot.y));
        }
        public Vector2 anchoredPosition
        {
            get => m_AnchoredPosition;
            set { m_AnchoredPosition = value; Changed(); }
        }
        // as in Unity, the anchored position is what a rect keeps when its parent is resized or it is parented anew
        internal override Vector3 LocalPosition
        {
            get { var r = AnchorReference(); return new Vector3(m_AnchoredPosition.x + r.x, m_AnchoredPosition.y + r.y, base.LocalPosition.z); }
            set { var r = AnchorReference(); m_AnchoredPosition = new Vector2(value.x - r.x, value.y - r.y); base.LocalPosition = value; }
        }
        public Vector3 anchoredPosition3D
        {
            get { var a = anchoredPosition; return new Vector3(a.x, a.y, localPosition.z); }
            set { anchoredPosition = value; localPosition = new Vector3(localPosition.x, localPosition.y, value.z); }
        }
        public Vector2 offsetMin
        {
            get => anchoredPosition - Vector2.Scale(m_SizeDelta, m_Pivot);
            set { var o = value - offsetMin; m_SizeDelta -= o; anchoredPosition += Vector2.Scale(o, Vector2.one - m_Pivot); }
        }
        public Vector2 offsetMax
        {
            get => anchoredPosition + Vector2.Scale(m_SizeDelta, Vector2.one - m_Pivot);
            set { var o = value - offsetMax; m_SizeDelta += o; anchoredPosition += Vector2.Scale(o, m_Pivot); }
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            int i = (int)axis;
            var ps = ParentSize;
            var sd = m_SizeDelta;
            sd[i] = size - ps[i] * (m_AnchorMax[i] - m_AnchorMin[i]);
            sizeDelta = sd;
        }
        public void SetInsetAndSizeFromParentEdge(Edge edge, float inset, float size)
        {
            int axis = edge == Edge.Top || edge == Edge.Bottom ? 1 : 0;
            bool end = edge == Edge.Top || edge == Edge.Right;
            float a = end ? 1f : 0f;
            var amin = m_AnchorMin; var amax = m_AnchorMax; amin[axis] = a; amax[axis] = a;
            m_AnchorMin = amin; m_AnchorMax = amax;
            var sd = m_SizeDelta; sd[axis] = size; m_SizeDelta = sd;
            var ap = anchoredPosition;
            ap[axis] = end ? -inset - size * (1f - m_Pivot[axis]) : inset + size * m_Pivot[axis];
            anchoredPosition = ap;
        }
        /// <summary>
        /// An array that is null or shorter than four throws here, from the indexing, where Unity
        /// logs an error and returns.
        /// </summary>
        public void GetLocalCorners(Vector3[] corners)
        {
            var r = rect;
            corners[0] = new Vector3(r.xMin, r.yMin); corners[1] = new Vector3(r.xMin, r.yMax);
            corners[2] = new Vector3(r.xMax, r.yMax); corners[3] = new Vector3(r.xMax, r.yMin);
        }
        public void GetWorldCorners(Vector3[] corners)
        {
            GetLocalCorners(corners);
            var m = localToWorldMatrix;
            for (int i = 0; i < 4; i++) corners[i] = m.MultiplyPoint3x4(corners[i]);
        }
        /// <summary>
        /// The body is empty here, where Unity recomputes its rect transforms. This stub works out
        /// rect and the local position from the parent on every read, so nothing is held that could
        /// need updating.
        /// </summary>
        public void ForceUpdateRectTransforms() { }
    }
}
