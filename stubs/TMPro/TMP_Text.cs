// Stand-in for TextMeshPro: TMP_Text, TextMeshProUGUI, TextMeshPro, fonts, style sheets and settings.
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

[assembly: StandInAssembly]

namespace TMPro
{
    static class ModuleInit
    {
        /// <summary>Placeholders for TMP_Text fields are TextMeshProUGUI labels.</summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Init() => Placeholders.MapAbstract(typeof(TMP_Text), typeof(TextMeshProUGUI));
    }

    public enum TextAlignmentOptions
    {
        TopLeft = 257, Top = 258, TopRight = 260, TopJustified = 264, TopFlush = 272, TopGeoAligned = 288,
        Left = 513, Center = 514, Right = 516, Justified = 520, Flush = 528, CenterGeoAligned = 544,
        BottomLeft = 1025, Bottom = 1026, BottomRight = 1028, BottomJustified = 1032, BottomFlush = 1040, BottomGeoAligned = 1056,
        BaselineLeft = 2049, Baseline = 2050, BaselineRight = 2052, BaselineJustified = 2056, BaselineFlush = 2064, BaselineGeoAligned = 2080,
        MidlineLeft = 4097, Midline = 4098, MidlineRight = 4100, MidlineJustified = 4104, MidlineFlush = 4112, MidlineGeoAligned = 4128,
        CaplineLeft = 8193, Capline = 8194, CaplineRight = 8196, CaplineJustified = 8200, CaplineFlush = 8208, CaplineGeoAligned = 8224, Converted = 65535
    }
    public enum HorizontalAlignmentOptions { Left = 1, Center = 2, Right = 4, Justified = 8, Flush = 16, Geometry = 32 }
    public enum VerticalAlignmentOptions { Top = 256, Middle = 512, Bottom = 1024, Baseline = 2048, Geometry = 4096, Capline = 8192 }
    [Flags] public enum FontStyles { Normal = 0, Bold = 1, Italic = 2, Underline = 4, LowerCase = 8, UpperCase = 16, SmallCaps = 32, Strikethrough = 64, Superscript = 128, Subscript = 256, Highlight = 512 }
    public enum FontWeight { Thin = 100, ExtraLight = 200, Light = 300, Regular = 400, Medium = 500, SemiBold = 600, Bold = 700, Heavy = 800, Black = 900 }
    public enum TextOverflowModes { Overflow = 0, Ellipsis = 1, Masking = 2, Truncate = 3, ScrollRect = 4, Page = 5, Linked = 6 }
    public enum TextWrappingModes { NoWrap = 0, Normal = 1, PreserveWhitespace = 2, PreserveWhitespaceNoWrap = 3 }
    public enum TextureMappingOptions { Character = 0, Line = 1, Paragraph = 2, MatchAspect = 3 }
    public enum VertexSortingOrder { Normal, Reverse }

    public class TMP_Asset : ScriptableObject { public int hashCode; public Material material; }
    public class TMP_FontAsset : TMP_Asset
    {
        public List<TMP_FontAsset> fallbackFontAssetTable = new List<TMP_FontAsset>();
        /// <summary>
        /// Every character reports as present, whatever the font, where TextMeshPro looks it up in
        /// the font's character table.
        /// </summary>
        public bool HasCharacter(char character) => true;
        public bool HasCharacters(string text) => true;
        /// <summary>
        /// The font argument is ignored and an empty asset is returned, where TextMeshPro builds
        /// glyph data from the font.
        /// </summary>
        public static TMP_FontAsset CreateFontAsset(Font font) => CreateInstance<TMP_FontAsset>();
    }
    public class TMP_SpriteAsset : TMP_Asset { }
    public class TMP_ColorGradient : ScriptableObject { public Color topLeft = Color.white, topRight = Color.white, bottomLeft = Color.white, bottomRight = Color.white; }
    /// <summary>
    /// RefreshStyle does nothing here; in TextMeshPro it converts the opening and closing
    /// definitions into the codes used when rendering.
    /// </summary>
    [Serializable] public class TMP_Style { public string name { get; set; } public int hashCode { get; set; } public string styleOpeningDefinition { get; set; } = ""; public string styleClosingDefinition { get; set; } = ""; public void RefreshStyle() { } }
    public class TMP_StyleSheet : ScriptableObject
    {
        [SerializeField] List<TMP_Style> m_StyleList = new List<TMP_Style>();
        public List<TMP_Style> styles => m_StyleList;
        public TMP_Style GetStyle(string name) => m_StyleList.Find(s => s.name == name);
        public TMP_Style GetStyle(int hashCode) => m_StyleList.Find(s => s.hashCode == hashCode);
        public void RefreshStyles() { foreach (var s in m_StyleList) s.RefreshStyle(); }
    }
    public class TMP_Settings : ScriptableObject
    {
        public static TMP_StyleSheet defaultStyleSheet { get; set; } = CreateInstance<TMP_StyleSheet>();
        public static TMP_FontAsset defaultFontAsset { get; set; }
        /// <summary>
        /// Fixed here, where TextMeshPro reads the default size and word wrapping from its settings
        /// asset.
        /// </summary>
        public static float defaultFontSize => 36f;
        public static bool enableWordWrapping => true;
        public static TMP_Settings instance { get; } = CreateInstance<TMP_Settings>();
    }

    public struct VertexGradient
    {
        public Color topLeft, topRight, bottomLeft, bottomRight;
        public VertexGradient(Color color) { topLeft = topRight = bottomLeft = bottomRight = color; }
        public VertexGradient(Color color0, Color color1, Color color2, Color color3) { topLeft = color0; topRight = color1; bottomLeft = color2; bottomRight = color3; }
    }

    public struct TMP_CharacterInfo { public char character; public int index; public bool isVisible; public int lineNumber; public Vector3 bottomLeft, topLeft, topRight, bottomRight; }
    public struct TMP_LineInfo { public int characterCount, firstCharacterIndex, lastCharacterIndex; public float width, lineHeight; }
    public class TMP_TextInfo
    {
        public TMP_Text textComponent;
        public int characterCount, spriteCount, spaceCount, wordCount, linkCount, lineCount, pageCount, materialCount;
        public TMP_CharacterInfo[] characterInfo = new TMP_CharacterInfo[0];
        public TMP_LineInfo[] lineInfo = new TMP_LineInfo[0];
        public TMP_TextInfo() { }
        public TMP_TextInfo(TMP_Text textComponent) { this.textComponent = textComponent; }
        /// <summary>
        /// Lines break only at '\n', with no wrapping, every character keeps zero corner positions
        /// and lineInfo stays empty, where TextMeshPro fills these from its layout. Example:
        /// "ab\ncd" gives 5 characters, 2 lines, 0 spaces and 2 words.
        /// </summary>
        internal void Fill(string text)
        {
            characterCount = text.Length;
            characterInfo = new TMP_CharacterInfo[text.Length];
            int line = 0;
            for (int i = 0; i < text.Length; i++) { characterInfo[i] = new TMP_CharacterInfo { character = text[i], index = i, isVisible = !char.IsWhiteSpace(text[i]), lineNumber = line }; if (text[i] == '\n') line++; }
            lineCount = text.Length == 0 ? 0 : line + 1;
            spaceCount = 0; foreach (var c in text) if (c == ' ') spaceCount++;
            wordCount = text.Split(new[] { ' ', '\n', '\t' }, StringSplitOptions.RemoveEmptyEntries).Length;
        }
    }

    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField] protected string m_text = "";
        [SerializeField] protected TMP_FontAsset m_fontAsset;
        [SerializeField] protected float m_fontSize = 36, m_fontSizeMin = 18, m_fontSizeMax = 72, m_characterSpacing, m_wordSpacing, m_lineSpacing, m_paragraphSpacing;
        [SerializeField] protected FontStyles m_fontStyle;
        [SerializeField] protected FontWeight m_fontWeight = FontWeight.Regular;
        [SerializeField] protected TextAlignmentOptions m_textAlignment = TextAlignmentOptions.TopLeft;
        [SerializeField] protected bool m_enableAutoSizing, m_isRichText = true, m_enableWordWrapping = true, m_isRightToLeft, m_parseCtrlCharacters = true;
        [SerializeField] protected TextOverflowModes m_overflowMode;
        [SerializeField] protected Vector4 m_margin;
        [SerializeField] protected int m_maxVisibleCharacters = 99999, m_maxVisibleWords = 99999, m_maxVisibleLines = 99999, m_pageToDisplay = 1;
        [SerializeField] protected TMP_StyleSheet m_StyleSheet;
        [SerializeField] protected bool m_enableVertexGradient;
        [SerializeField] protected VertexGradient m_fontColorGradient = new VertexGradient(Color.white);
        protected TMP_TextInfo m_textInfo;

        public virtual string text { get => m_text; set { value ??= ""; if (m_text == value) return; m_text = value; SetVerticesDirty(); SetLayoutDirty(); OnTextChanged(); } }
        internal virtual void OnTextChanged() { }
        public TMP_FontAsset font { get => m_fontAsset; set => m_fontAsset = value; }
        public virtual Material fontSharedMaterial { get => material; set => material = value; }
        public virtual Material fontMaterial { get => material; set => material = value; }
        public float fontSize { get => m_fontSize; set => m_fontSize = value; }
        public float fontSizeMin { get => m_fontSizeMin; set => m_fontSizeMin = value; }
        public float fontSizeMax { get => m_fontSizeMax; set => m_fontSizeMax = value; }
        public FontStyles fontStyle { get => m_fontStyle; set => m_fontStyle = value; }
        public FontWeight fontWeight { get => m_fontWeight; set => m_fontWeight = value; }
        public bool isUsingBold => (m_fontStyle & FontStyles.Bold) != 0;
        public TextAlignmentOptions alignment { get => m_textAlignment; set => m_textAlignment = value; }
        public HorizontalAlignmentOptions horizontalAlignment { get => (HorizontalAlignmentOptions)((int)m_textAlignment & 0xFF); set => m_textAlignment = (TextAlignmentOptions)(((int)m_textAlignment & 0xFF00) | (int)value); }
        public VerticalAlignmentOptions verticalAlignment { get => (VerticalAlignmentOptions)((int)m_textAlignment & 0xFF00); set => m_textAlignment = (TextAlignmentOptions)(((int)m_textAlignment & 0xFF) | (int)value); }
        public bool enableAutoSizing { get => m_enableAutoSizing; set => m_enableAutoSizing = value; }
        public bool richText { get => m_isRichText; set => m_isRichText = value; }
        public bool enableWordWrapping { get => m_enableWordWrapping; set => m_enableWordWrapping = value; }
        /// <summary>
        /// Only a wrap flag is kept, so PreserveWhitespace reads back as Normal and
        /// PreserveWhitespaceNoWrap as NoWrap.
        /// </summary>
        public TextWrappingModes textWrappingMode { get => m_enableWordWrapping ? TextWrappingModes.Normal : TextWrappingModes.NoWrap; set => m_enableWordWrapping = value != TextWrappingModes.NoWrap && value != TextWrappingModes.PreserveWhitespaceNoWrap; }
        public TextOverflowModes overflowMode { get => m_overflowMode; set => m_overflowMode = value; }
        public bool isRightToLeftText { get => m_isRightToLeft; set => m_isRightToLeft = value; }
        public bool parseCtrlCharacters { get => m_parseCtrlCharacters; set => m_parseCtrlCharacters = value; }
        public Vector4 margin { get => m_margin; set => m_margin = value; }
        public float characterSpacing { get => m_characterSpacing; set => m_characterSpacing = value; }
        public float wordSpacing { get => m_wordSpacing; set => m_wordSpacing = value; }
        public float lineSpacing { get => m_lineSpacing; set => m_lineSpacing = value; }
        public float paragraphSpacing { get => m_paragraphSpacing; set => m_paragraphSpacing = value; }
        public int maxVisibleCharacters { get => m_maxVisibleCharacters; set => m_maxVisibleCharacters = value; }
        public int maxVisibleWords { get => m_maxVisibleWords; set => m_maxVisibleWords = value; }
        public int maxVisibleLines { get => m_maxVisibleLines; set => m_maxVisibleLines = value; }
        public int pageToDisplay { get => m_pageToDisplay; set => m_pageToDisplay = value; }
        public TMP_StyleSheet styleSheet { get => m_StyleSheet; set => m_StyleSheet = value; }
        public bool enableVertexGradient { get => m_enableVertexGradient; set => m_enableVertexGradient = value; }
        public VertexGradient colorGradient { get => m_fontColorGradient; set => m_fontColorGradient = value; }
        public TMP_ColorGradient colorGradientPreset { get; set; }
        public Color32 faceColor { get => color; set => color = value; }
        public Color32 outlineColor { get; set; }
        public float outlineWidth { get; set; }
        public bool extraPadding { get; set; }
        public bool autoSizeTextContainer { get; set; }
        public bool isTextObjectScaleStatic { get; set; }
        public bool isVolumetricText { get; set; }
        public bool havePropertiesChanged { get; set; }
        public VertexSortingOrder geometrySortingOrder { get; set; }
        public TextureMappingOptions horizontalMapping { get; set; }
        public TextureMappingOptions verticalMapping { get; set; }
        public TMP_SpriteAsset spriteAsset { get; set; }
        public float alpha { get => color.a; set { var c = color; c.a = value; color = c; } }
        /// <summary>
        /// Rebuilt from the parsed text on every read, unlike TextMeshPro, where it holds the last
        /// mesh generation until ForceMeshUpdate runs.
        /// </summary>
        public TMP_TextInfo textInfo { get { m_textInfo ??= new TMP_TextInfo(this); m_textInfo.Fill(GetParsedText()); return m_textInfo; } }
        /// <summary>
        /// Approximated from measured width: true only when wrapping is off and the text is wider
        /// than the rect, where TextMeshPro sets it during layout.
        /// </summary>
        public bool isTextOverflowing => preferredWidth > (rectTransform != null ? rectTransform.rect.width : float.MaxValue) && !m_enableWordWrapping;
        /// <summary>
        /// Fixed values, where TextMeshPro reports the actual overflow point and truncation.
        /// </summary>
        public int firstOverflowCharacterIndex => -1;
        public bool isTextTruncated => false;
        /// <summary>
        /// Centred at the origin and sized by measurement, not by rendered geometry as in
        /// TextMeshPro.
        /// </summary>
        public Bounds bounds => new Bounds(Vector3.zero, new Vector3(preferredWidth, preferredHeight, 0));
        public Bounds textBounds => bounds;
        public float renderedWidth => preferredWidth;
        public float renderedHeight => preferredHeight;
        public float flexibleHeight => -1;
        public float flexibleWidth => -1;
        public float minWidth => 0;
        public float minHeight => 0;
        public int layoutPriority => 0;
        public float preferredWidth => Measure.Width(GetParsedText(), m_fontSize);
        public float preferredHeight => Measure.Height(GetParsedText(), m_fontSize);
        public Vector2 GetPreferredValues() => new Vector2(preferredWidth, preferredHeight);
        /// <summary>
        /// Width and height are ignored, so no wrapping is measured, unlike TextMeshPro.
        /// </summary>
        public Vector2 GetPreferredValues(float width, float height) => GetPreferredValues();
        public Vector2 GetPreferredValues(string text) => new Vector2(Measure.Width(text, m_fontSize), Measure.Height(text, m_fontSize));
        public Vector2 GetPreferredValues(string text, float width, float height) => GetPreferredValues(text);
        public Vector2 GetRenderedValues() => GetPreferredValues();
        public Vector2 GetRenderedValues(bool onlyVisibleCharacters) => GetPreferredValues();
        /// <summary>The text without rich-text tags.</summary>
        public string GetParsedText()
        {
            // Everything from '<' to the next '>' is dropped, even text that is not a tag: "1 < 2
            // > 0" becomes "1  0". TextMeshPro strips only tags it recognises.
            if (!m_isRichText || m_text.IndexOf('<') < 0) return m_text;
            var sb = new StringBuilder(); bool inTag = false;
            foreach (var c in m_text) { if (c == '<') inTag = true; else if (c == '>' && inTag) inTag = false; else if (!inTag) sb.Append(c); }
            return sb.ToString();
        }
        public void SetText(string sourceText) => text = sourceText;
        public void SetText(string sourceText, bool syncTextInputBox) => text = sourceText;
        public void SetText(StringBuilder sourceText) => text = sourceText.ToString();
        public void SetText(char[] sourceText) => text = new string(sourceText);
        public void SetText(char[] sourceText, int start, int length) => text = new string(sourceText, start, length);
        public void SetText(string sourceText, float arg0) => text = Format(sourceText, arg0);
        public void SetText(string sourceText, float arg0, float arg1) => text = Format(sourceText, arg0, arg1);
        public void SetText(string sourceText, float arg0, float arg1, float arg2) => text = Format(sourceText, arg0, arg1, arg2);
        static string Format(string s, params float[] args)
        {
            // TMP's {0:2} means two decimals
            var sb = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] == '{' && i + 2 < s.Length && char.IsDigit(s[i + 1]))
                {
                    int end = s.IndexOf('}', i); if (end < 0) { sb.Append(s[i]); continue; }
                    var spec = s.Substring(i + 1, end - i - 1).Split(':');
                    int idx = int.Parse(spec[0]); int dec = spec.Length > 1 && int.TryParse(spec[1], out var d) ? d : 0;
                    if (idx < args.Length) sb.Append(args[idx].ToString("F" + dec, System.Globalization.CultureInfo.InvariantCulture));
                    i = end; continue;
                }
                sb.Append(s[i]);
            }
            return sb.ToString();
        }
        public void SetCharArray(char[] sourceText) => SetText(sourceText);
        public void SetCharArray(char[] sourceText, int start, int length) => SetText(sourceText, start, length);
        /// <summary>
        /// Does nothing here, since textInfo and the measurements are computed on demand.
        /// </summary>
        public virtual void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false) { }
        public virtual void UpdateMeshPadding() { }
        public virtual void UpdateVertexData() { }
        public virtual void ClearMesh() { }
        public virtual TMP_TextInfo GetTextInfo(string text) { var ti = new TMP_TextInfo(this); ti.Fill(text); return ti; }
        public void ComputeMarginSize() { }
        public override string ToString() => base.ToString();
    }

    [RequireComponent(typeof(RectTransform))]
    [RequireComponent(typeof(CanvasRenderer))]
    public class TextMeshProUGUI : TMP_Text, ILayoutElement
    {
        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }
        float ILayoutElement.minWidth => minWidth; float ILayoutElement.preferredWidth => preferredWidth; float ILayoutElement.flexibleWidth => flexibleWidth;
        float ILayoutElement.minHeight => minHeight; float ILayoutElement.preferredHeight => preferredHeight; float ILayoutElement.flexibleHeight => flexibleHeight;
        int ILayoutElement.layoutPriority => layoutPriority;
    }

    [RequireComponent(typeof(MeshRenderer))]
    public class TextMeshPro : TMP_Text
    {
        public Renderer renderer => GetComponent<Renderer>();
        public MeshFilter meshFilter => GetComponent<MeshFilter>();
        public int sortingOrder { get => renderer.sortingOrder; set => renderer.sortingOrder = value; }
        public int sortingLayerID { get => renderer.sortingLayerID; set => renderer.sortingLayerID = value; }
    }
}
