// Stand-in for Unity's UI package: Image, RawImage, Text (they keep their values; preferred sizes are estimated
// from the sprite, texture or character count).
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Image : MaskableGraphic, ICanvasRaycastFilter, ILayoutElement, ISerializationCallbackReceiver
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        public enum FillMethod { Horizontal, Vertical, Radial90, Radial180, Radial360 }
        public enum OriginHorizontal { Left, Right }
        public enum OriginVertical { Bottom, Top }
        public enum Origin90 { BottomLeft, TopLeft, TopRight, BottomRight }
        public enum Origin180 { Bottom, Left, Top, Right }
        public enum Origin360 { Bottom, Right, Top, Left }

        [SerializeField] Sprite m_Sprite;
        [NonSerialized] Sprite m_OverrideSprite;
        [SerializeField] Type m_Type = Type.Simple;
        [SerializeField] bool m_PreserveAspect, m_FillCenter = true, m_FillClockwise = true, m_UseSpriteMesh;
        [SerializeField] FillMethod m_FillMethod = FillMethod.Radial360;
        [SerializeField] float m_FillAmount = 1f, m_PixelsPerUnitMultiplier = 1f;
        [SerializeField] int m_FillOrigin;
        float m_AlphaHitTestMinimumThreshold;

        public Sprite sprite { get => m_Sprite; set { if (m_Sprite == value) return; m_Sprite = value; SetAllDirty(); } }
        public Sprite overrideSprite { get => m_OverrideSprite != null ? m_OverrideSprite : sprite; set { m_OverrideSprite = value; SetAllDirty(); } }
        /// <summary>
        /// Type, fill and aspect settings are only kept here, and the mesh stays the plain rect
        /// quad that Graphic builds; Unity's Image slices, tiles, fills or fits its mesh from them
        /// and marks vertices dirty when they change.
        /// </summary>
        public Type type { get => m_Type; set => m_Type = value; }
        public bool preserveAspect { get => m_PreserveAspect; set => m_PreserveAspect = value; }
        public bool fillCenter { get => m_FillCenter; set => m_FillCenter = value; }
        public FillMethod fillMethod { get => m_FillMethod; set => m_FillMethod = value; }
        public float fillAmount { get => m_FillAmount; set => m_FillAmount = Mathf.Clamp01(value); }
        public bool fillClockwise { get => m_FillClockwise; set => m_FillClockwise = value; }
        public int fillOrigin { get => m_FillOrigin; set => m_FillOrigin = value; }
        public bool useSpriteMesh { get => m_UseSpriteMesh; set => m_UseSpriteMesh = value; }
        public float pixelsPerUnitMultiplier { get => m_PixelsPerUnitMultiplier; set => m_PixelsPerUnitMultiplier = Math.Max(0.01f, value); }
        /// <summary>
        /// The canvas's reference pixels per unit is fixed at 100 here, where Unity reads it from
        /// the canvas; for example, a 200 pixels-per-unit sprite with multiplier 1 gives 2, so
        /// SetNativeSize halves the sprite's pixel size.
        /// </summary>
        public float pixelsPerUnit => overrideSprite != null ? overrideSprite.pixelsPerUnit / 100f * m_PixelsPerUnitMultiplier : 1f;
        public float alphaHitTestMinimumThreshold { get => m_AlphaHitTestMinimumThreshold; set => m_AlphaHitTestMinimumThreshold = value; }
        public bool hasBorder => overrideSprite != null && overrideSprite.border.sqrMagnitude > 0f;
        public override Texture mainTexture => overrideSprite != null ? overrideSprite.texture : null;
        public override void SetNativeSize()
        {
            if (overrideSprite == null) return;
            rectTransform.anchorMax = rectTransform.anchorMin;
            rectTransform.sizeDelta = overrideSprite.rect.size / pixelsPerUnit;
        }
        /// <summary>
        /// Every point passes here; Unity tests the sprite's alpha at the point when
        /// alphaHitTestMinimumThreshold is above zero.
        /// </summary>
        public virtual bool IsRaycastLocationValid(Vector2 screenPoint, Camera eventCamera) => true;
        public virtual void OnBeforeSerialize() { }
        public virtual void OnAfterDeserialize() { }
        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }
        public virtual float minWidth => 0;
        public virtual float preferredWidth => overrideSprite != null ? overrideSprite.rect.width / pixelsPerUnit : 0;
        public virtual float flexibleWidth => -1;
        public virtual float minHeight => 0;
        public virtual float preferredHeight => overrideSprite != null ? overrideSprite.rect.height / pixelsPerUnit : 0;
        public virtual float flexibleHeight => -1;
        public virtual int layoutPriority => 0;
    }

    public class RawImage : MaskableGraphic
    {
        [SerializeField] Texture m_Texture;
        [SerializeField] Rect m_UVRect = new Rect(0f, 0f, 1f, 1f);
        public Texture texture { get => m_Texture; set { if (m_Texture == value) return; m_Texture = value; SetAllDirty(); } }
        public Rect uvRect { get => m_UVRect; set => m_UVRect = value; }
        public override Texture mainTexture => m_Texture;
        public override void SetNativeSize()
        {
            if (m_Texture == null) return;
            rectTransform.anchorMax = rectTransform.anchorMin;
            rectTransform.sizeDelta = new Vector2(m_Texture.width * uvRect.width, m_Texture.height * uvRect.height);
        }
    }

    public class Text : MaskableGraphic, ILayoutElement
    {
        [SerializeField] Font m_Font;
        [SerializeField] protected string m_Text = "";
        [SerializeField] int m_FontSize = 14, m_MinSize = 10, m_MaxSize = 40;
        [SerializeField] FontStyle m_FontStyle;
        [SerializeField] TextAnchor m_Alignment;
        [SerializeField] bool m_RichText = true, m_BestFit, m_AlignByGeometry;
        [SerializeField] HorizontalWrapMode m_HorizontalOverflow;
        [SerializeField] VerticalWrapMode m_VerticalOverflow;
        [SerializeField] float m_LineSpacing = 1f;

        public Font font { get => m_Font; set => m_Font = value; }
        public virtual string text { get => m_Text; set { value ??= ""; if (m_Text == value) return; m_Text = value; SetVerticesDirty(); SetLayoutDirty(); } }
        public int fontSize { get => m_FontSize; set => m_FontSize = value; }
        public FontStyle fontStyle { get => m_FontStyle; set => m_FontStyle = value; }
        public TextAnchor alignment { get => m_Alignment; set => m_Alignment = value; }
        public bool supportRichText { get => m_RichText; set => m_RichText = value; }
        public bool resizeTextForBestFit { get => m_BestFit; set => m_BestFit = value; }
        public int resizeTextMinSize { get => m_MinSize; set => m_MinSize = value; }
        public int resizeTextMaxSize { get => m_MaxSize; set => m_MaxSize = value; }
        public bool alignByGeometry { get => m_AlignByGeometry; set => m_AlignByGeometry = value; }
        public HorizontalWrapMode horizontalOverflow { get => m_HorizontalOverflow; set => m_HorizontalOverflow = value; }
        public VerticalWrapMode verticalOverflow { get => m_VerticalOverflow; set => m_VerticalOverflow = value; }
        public float lineSpacing { get => m_LineSpacing; set => m_LineSpacing = value; }
        public float pixelsPerUnit => 1f;
        public override Texture mainTexture => null;
        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }
        public virtual float minWidth => 0;
        public virtual float preferredWidth => Measure.Width(m_Text, m_FontSize);
        public virtual float flexibleWidth => -1;
        public virtual float minHeight => 0;
        public virtual float preferredHeight => Measure.Height(m_Text, m_FontSize, m_LineSpacing);
        public virtual float flexibleHeight => -1;
        public virtual int layoutPriority => 0;
        public void FontTextureChanged() { }
    }

    /// <summary>Stand-in only: text sizes estimated from the character count (no glyphs here).</summary>
    public static class Measure
    {
        /// <summary>
        /// Unity measures real glyphs, but here the widest line sets the width at 0.55 font sizes
        /// per character and each line adds 1.2 font sizes of height, so "ab\ncde" at size 20 gives
        /// 33 by 48, and empty text still has one line of height.
        /// </summary>
        public static float Width(string text, float fontSize) { if (string.IsNullOrEmpty(text)) return 0; float w = 0; foreach (var line in text.Split('\n')) w = Math.Max(w, line.Length * fontSize * 0.55f); return w; }
        public static float Height(string text, float fontSize, float lineSpacing = 1f) => string.IsNullOrEmpty(text) ? fontSize * 1.2f : text.Split('\n').Length * fontSize * 1.2f * lineSpacing;
    }
}
