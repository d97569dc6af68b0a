/*
 * Static helpers for UI geometry: world-space rects, anchor presets, conversion between normalized
 * and parent space, range clamping, LayoutElement flexible sizes, and a text dump of a transform
 * hierarchy.
 */
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace WinDocky
{
    public static class UIExtensions
    {
        /// <summary>
        /// A single buffer reused by every GetWorldRect call to avoid allocating; the result is
        /// built from it before returning.
        /// </summary>
        private static readonly Vector3[] WorldCorners = new Vector3[4];

        /// <summary>
        /// Cached after the first non-null lookup, so later calls ignore their menuObject. A null
        /// result is looked up again on the next call.
        /// </summary>
        private static Camera _menuCamera;
        public static Camera GetMenuCamera(GameObject menuObject)
        {
            if (_menuCamera == null)
            {
                _menuCamera = menuObject.GetComponentInParent<Canvas>().rootCanvas.worldCamera;
            }

            return _menuCamera;
        }

        /// <summary>
        /// Unity returns the corners as bottom-left, top-left, top-right and bottom-right. Corner 0
        /// is therefore the minimum and corner 2 minus corner 0 gives the size, with z dropped.
        /// </summary>
        public static Rect GetWorldRect(this RectTransform rectTransform)
        {
            rectTransform.GetWorldCorners(WorldCorners);

            var position = WorldCorners[0];
            var size = WorldCorners[2] - position;
            return new Rect(position, size);
        }

        /// <summary>
        /// Only Screen Space - Camera canvases report a camera; overlay and world-space canvases
        /// give null.
        /// </summary>
        public static Camera GetWorldCamera(this Canvas canvas)
        {
            if (canvas.renderMode != RenderMode.ScreenSpaceCamera)
            {
                return null;
            }

            return canvas.worldCamera;
        }

        public static void SetCentered(this RectTransform transform)
        {
            // The chained assignment puts the pivot and both anchors at the parent's center, then
            // zeroes the position so the rect sits there.
            transform.pivot = transform.anchorMin = transform.anchorMax = new Vector2(0.5f, 0.5f);
            transform.anchoredPosition = new Vector2(0, 0);
        }

        public static void SetStretched(this RectTransform transform)
        {
            transform.anchorMin = Vector2.zero;
            transform.anchorMax = Vector2.one;
            transform.offsetMin = Vector2.zero;
            transform.offsetMax = Vector2.zero;
        }

        /// <summary>
        /// The rect is given in the parent's normalized 0..1 space. Zeroing the offsets makes the
        /// edges sit exactly on the anchors.
        /// </summary>
        public static void SetAnchorRect(this RectTransform transform, Rect rect)
        {
            transform.anchorMin = rect.min;
            transform.anchorMax = rect.max;
            transform.offsetMin = Vector2.zero;
            transform.offsetMax = Vector2.zero;
        }

        public static void CopyFromRect(this RectTransform transform, RectTransform copyFrom)
        {
            transform.anchorMin = copyFrom.anchorMin;
            transform.anchorMax = copyFrom.anchorMax;
            transform.offsetMin = copyFrom.offsetMin;
            transform.offsetMax = copyFrom.offsetMax;
            transform.pivot = copyFrom.pivot;

            // Local position and rotation are applied after the anchor, offset and pivot writes,
            // so they take precedence over any shift those writes cause.
            transform.SetLocalPositionAndRotation(copyFrom.localPosition, copyFrom.localRotation);
            transform.localScale = copyFrom.localScale;
        }

        public static float GetFlexibleSize(this LayoutElement layout)
        {
            // Averages both axes. It returns the single value when SetFlexibleSize(size) set both
            // axes alike, for example (2 + 2) * 0.5 = 2.
            return (layout.flexibleWidth + layout.flexibleHeight) * 0.5f;
        }

        public static float GetFlexibleSize(this LayoutElement layout, bool isVertical)
        {
            return isVertical ? layout.flexibleHeight : layout.flexibleWidth;
        }

        public static void SetFlexibleSize(this LayoutElement layout, float size)
        {
            layout.flexibleHeight = size;
            layout.flexibleWidth = size;
        }

        public static void SetFlexibleSize(this LayoutElement layout, float size, bool isVertical)
        {
            if (isVertical)
            {
                layout.flexibleHeight = size;
            }
            else
            {
                layout.flexibleWidth = size;
            }
        }

        /// <summary>
        /// Maps a rect into the parent's 0..1 space. Example: parent x 100, width 400; rect x 200,
        /// width 100 gives x 0.25 and width 0.25. Mathf.InverseLerp clamps, so values outside the
        /// parent are cut to 0 or 1.
        /// </summary>
        public static Rect InverseLerp(this Rect rect, Rect parentRect)
        {
            return new Rect(
                Mathf.InverseLerp(parentRect.xMin, parentRect.xMax, rect.x),
                Mathf.InverseLerp(parentRect.yMin, parentRect.yMax, rect.y),
                Mathf.InverseLerp(0, parentRect.width, rect.width),
                Mathf.InverseLerp(0, parentRect.height, rect.height)
            );
        }

        /// <summary>
        /// The reverse of InverseLerp, from normalized to parent space. Mathf.Lerp also clamps its
        /// factor to 0..1.
        /// </summary>
        public static Rect Lerp(this Rect normalizedRect, Rect parentRect)
        {
            return new Rect(
                Mathf.Lerp(parentRect.xMin, parentRect.xMax, normalizedRect.x),
                Mathf.Lerp(parentRect.yMin, parentRect.yMax, normalizedRect.y),
                Mathf.Lerp(0, parentRect.width, normalizedRect.width),
                Mathf.Lerp(0, parentRect.height, normalizedRect.height)
            );
        }

        /// <summary>
        /// Returns the smallest rect covering both inputs. Setting xMin or yMin on a Rect keeps its
        /// max edges fixed.
        /// </summary>
        public static Rect Encapsulate(this Rect a, Rect b)
        {
            var boundingBox = a;
            if (boundingBox.xMin > b.xMin) boundingBox.xMin = b.xMin;
            if (boundingBox.yMin > b.yMin) boundingBox.yMin = b.yMin;
            if (boundingBox.xMax < b.xMax) boundingBox.xMax = b.xMax;
            if (boundingBox.yMax < b.yMax) boundingBox.yMax = b.yMax;
            return boundingBox;
        }

        /// <summary>
        /// Moves every side outward by sizeOffset, so the width and height each grow by twice that
        /// amount. A negative value shrinks the rect.
        /// </summary>
        public static Rect Expand(this Rect rect, float sizeOffset)
        {
            rect.xMin -= sizeOffset;
            rect.yMin -= sizeOffset;
            rect.xMax += sizeOffset;
            rect.yMax += sizeOffset;

            return rect;
        }

        /// <summary>
        /// Keeps the rect within border..1-border on both axes, with a minimum size of 0.1.
        /// </summary>
        public static Rect ClampNormalized(this Rect rect, float border = 0f)
        {
            var x = rect.x;
            var y = rect.y;
            var width = rect.width;
            var height = rect.height;

            ClampWithin(ref x, ref width, border, 1 - border, 0.1f);
            ClampWithin(ref y, ref height, border, 1 - border, 0.1f);

            return new Rect(x, y, width, height);
        }

        public static Rect ClampWithin(this Rect rect, Rect bounds, Vector2 minSize)
        {
            var x = rect.x;
            var y = rect.y;
            var width = rect.width;
            var height = rect.height;

            ClampWithin(ref x, ref width, bounds.xMin, bounds.xMax, minSize.x);
            ClampWithin(ref y, ref height, bounds.yMin, bounds.yMax, minSize.y);

            return new Rect(x, y, width, height);
        }

        /// <summary>
        /// Makes the size positive. If it fills the range, the rect snaps to cover the whole range.
        /// Otherwise the size is raised to at least minSize and the position is shifted inside the
        /// range without changing the size. Example: range 0..1, position 0.95, size 0.2 gives
        /// position 0.8.
        /// </summary>
        public static void ClampWithin(ref float position, ref float size, float minPosition, float maxPosition, float minSize)
        {
            var maxSize = maxPosition - minPosition;

            size = System.Math.Abs(size);

            if (size >= maxSize)
            {
                size = maxSize;
                position = minPosition;
                return;
            }
            else if (size <= minSize)
            {
                size = minSize;
            }

            if (position < minPosition)
            {
                position = minPosition;
            }
            else if (position + size > maxPosition)
            {
                position = maxPosition - size;
            }
        }

        /// <summary>
        /// Walks the hierarchy depth first, parent before children. Before each name it writes "
        /// -&gt; " once per depth level. A root A with one child B yields "A -&gt; B".
        /// </summary>
        public static StringBuilder AppendHierarchy(StringBuilder text, Transform parent, int indent)
        {
            if (parent == null)
            {
                return text;
            }

            for (int i = 0; i < indent; i++)
            {
                text.Append(" -> ");
            }

            text.Append(parent.name);

            indent++;
            int childCount = parent.childCount;
            for (int i = 0; i < childCount; i++)
            {
                AppendHierarchy(text, parent.GetChild(i), indent);
            }

            return text;
        }

        /// <summary>
        /// A null parent yields an empty string.
        /// </summary>
        public static string HierarchyToString(Transform parent)
        {
            var text = AppendHierarchy(new StringBuilder(), parent, 0);
            return text.ToString();
        }
    }
}
