// Stand-in for TextMeshPro: TMP_InputField (text, validation by content type, value/end-edit/submit/select
// events) and TMP_SelectionCaret.
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_SelectionCaret : MaskableGraphic { }

    public abstract class TMP_InputValidator : ScriptableObject { public abstract char Validate(ref string text, ref int pos, char ch); }

    public class TMP_InputField : Selectable, IUpdateSelectedHandler, IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerClickHandler, ISubmitHandler, ICancelHandler, ICanvasElement, ILayoutElement, IScrollHandler, IPlaceholderParts
    {
        public void MakePlaceholderParts() { m_TextViewport = Placeholders.Part<RectTransform>(transform, "Text Area"); m_Placeholder = Placeholders.Part<TextMeshProUGUI>(m_TextViewport, "Placeholder"); m_TextComponent = Placeholders.Part<TextMeshProUGUI>(m_TextViewport, "Text"); UpdateLabel(); }
        public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }
        public enum InputType { Standard, AutoCorrect, Password }
        public enum CharacterValidation { None, Digit, Integer, Decimal, Alphanumeric, Name, Regex, EmailAddress, CustomValidator }
        public enum LineType { SingleLine, MultiLineSubmit, MultiLineNewline }
        public delegate char OnValidateInput(string text, int charIndex, char addedChar);
        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        [Serializable] public class SelectionEvent : UnityEvent<string> { }
        [Serializable] public class TextSelectionEvent : UnityEvent<string, int, int> { }
        [Serializable] public class TouchScreenKeyboardEvent : UnityEvent<TouchScreenKeyboard.Status> { }

        [SerializeField] protected RectTransform m_TextViewport;
        [SerializeField] protected TMP_Text m_TextComponent;
        [SerializeField] protected Graphic m_Placeholder;
        [SerializeField] protected Scrollbar m_VerticalScrollbar;
        [SerializeField] ContentType m_ContentType;
        [SerializeField] InputType m_InputType;
        [SerializeField] char m_AsteriskChar = '*';
        [SerializeField] TouchScreenKeyboardType m_KeyboardType;
        [SerializeField] LineType m_LineType;
        [SerializeField] CharacterValidation m_CharacterValidation;
        [SerializeField] TMP_InputValidator m_InputValidator;
        [SerializeField] string m_RegexValue = "";
        [SerializeField] int m_CharacterLimit;
        [SerializeField] SubmitEvent m_OnEndEdit = new SubmitEvent(), m_OnSubmit = new SubmitEvent();
        [SerializeField] SelectionEvent m_OnSelect = new SelectionEvent(), m_OnDeselect = new SelectionEvent();
        [SerializeField] TextSelectionEvent m_OnTextSelection = new TextSelectionEvent(), m_OnEndTextSelection = new TextSelectionEvent();
        [SerializeField] OnChangeEvent m_OnValueChanged = new OnChangeEvent();
        [SerializeField] TouchScreenKeyboardEvent m_OnTouchScreenKeyboardStatusChanged = new TouchScreenKeyboardEvent();
        [SerializeField] Color m_CaretColor = new Color(50f / 255f, 50f / 255f, 50f / 255f, 1f), m_SelectionColor = new Color(168f / 255f, 206f / 255f, 255f / 255f, 192f / 255f);
        [SerializeField] protected string m_Text = "";
        [SerializeField] bool m_ReadOnly, m_RichText = true, m_ResetOnDeActivation = true, m_RestoreOriginalTextOnEscape = true, m_OnFocusSelectAll = true, m_ShouldActivateOnSelect = true, m_HideMobileInput, m_HideSoftKeyboard;
        [SerializeField] float m_GlobalPointSize = 14;
        [SerializeField] TMP_FontAsset m_GlobalFontAsset;
        OnValidateInput m_OnValidateInput;
        bool m_Focused;
        int m_Caret, m_SelectAnchor;
        string m_OriginalText = "";

        public RectTransform textViewport { get => m_TextViewport; set => m_TextViewport = value; }
        public TMP_Text textComponent { get => m_TextComponent; set { m_TextComponent = value; UpdateLabel(); } }
        public Graphic placeholder { get => m_Placeholder; set => m_Placeholder = value; }
        public Scrollbar verticalScrollbar { get => m_VerticalScrollbar; set => m_VerticalScrollbar = value; }
        public float scrollSensitivity { get; set; } = 1f;
        public ContentType contentType { get => m_ContentType; set => m_ContentType = value; }
        public InputType inputType { get => m_InputType; set => m_InputType = value; }
        public TouchScreenKeyboardType keyboardType { get => m_KeyboardType; set => m_KeyboardType = value; }
        public LineType lineType { get => m_LineType; set => m_LineType = value; }
        public CharacterValidation characterValidation { get => m_CharacterValidation; set => m_CharacterValidation = value; }
        public TMP_InputValidator inputValidator { get => m_InputValidator; set => m_InputValidator = value; }
        public string regexValue { get => m_RegexValue; set => m_RegexValue = value; }
        public int characterLimit { get => m_CharacterLimit; set => m_CharacterLimit = Math.Max(0, value); }
        public char asteriskChar { get => m_AsteriskChar; set => m_AsteriskChar = value; }
        public bool readOnly { get => m_ReadOnly; set => m_ReadOnly = value; }
        public bool richText { get => m_RichText; set => m_RichText = value; }
        public bool multiLine => m_LineType != LineType.SingleLine;
        public bool isFocused => m_Focused;
        public bool resetOnDeActivation { get => m_ResetOnDeActivation; set => m_ResetOnDeActivation = value; }
        public bool restoreOriginalTextOnEscape { get => m_RestoreOriginalTextOnEscape; set => m_RestoreOriginalTextOnEscape = value; }
        public bool onFocusSelectAll { get => m_OnFocusSelectAll; set => m_OnFocusSelectAll = value; }
        public bool shouldActivateOnSelect { get => m_ShouldActivateOnSelect; set => m_ShouldActivateOnSelect = value; }
        public bool shouldHideMobileInput { get => m_HideMobileInput; set => m_HideMobileInput = value; }
        public bool shouldHideSoftKeyboard { get => m_HideSoftKeyboard; set => m_HideSoftKeyboard = value; }
        public float pointSize { get => m_GlobalPointSize; set { m_GlobalPointSize = value; if (m_TextComponent != null) m_TextComponent.fontSize = value; } }
        public TMP_FontAsset fontAsset { get => m_GlobalFontAsset; set => m_GlobalFontAsset = value; }
        public Color caretColor { get => m_CaretColor; set => m_CaretColor = value; }
        public Color selectionColor { get => m_SelectionColor; set => m_SelectionColor = value; }
        public bool customCaretColor { get; set; }
        public float caretBlinkRate { get; set; } = 0.85f;
        public int caretWidth { get; set; } = 1;
        public int caretPosition { get => m_Caret; set { m_Caret = Mathf.Clamp(value, 0, m_Text.Length); m_SelectAnchor = m_Caret; } }
        public int stringPosition { get => caretPosition; set => caretPosition = value; }
        public int selectionAnchorPosition { get => m_SelectAnchor; set => m_SelectAnchor = Mathf.Clamp(value, 0, m_Text.Length); }
        public int selectionFocusPosition { get => m_Caret; set => m_Caret = Mathf.Clamp(value, 0, m_Text.Length); }
        public int selectionStringAnchorPosition { get => selectionAnchorPosition; set => selectionAnchorPosition = value; }
        public int selectionStringFocusPosition { get => selectionFocusPosition; set => selectionFocusPosition = value; }
        public bool wasCanceled { get; private set; }
        public SubmitEvent onEndEdit { get => m_OnEndEdit; set => m_OnEndEdit = value; }
        public SubmitEvent onSubmit { get => m_OnSubmit; set => m_OnSubmit = value; }
        public SelectionEvent onSelect { get => m_OnSelect; set => m_OnSelect = value; }
        public SelectionEvent onDeselect { get => m_OnDeselect; set => m_OnDeselect = value; }
        public TextSelectionEvent onTextSelection { get => m_OnTextSelection; set => m_OnTextSelection = value; }
        public TextSelectionEvent onEndTextSelection { get => m_OnEndTextSelection; set => m_OnEndTextSelection = value; }
        public OnChangeEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        public TouchScreenKeyboardEvent onTouchScreenKeyboardStatusChanged { get => m_OnTouchScreenKeyboardStatusChanged; set => m_OnTouchScreenKeyboardStatusChanged = value; }
        public OnValidateInput onValidateInput { get => m_OnValidateInput; set => m_OnValidateInput = value; }

        public string text { get => m_Text; set => SetText(value); }
        public void SetTextWithoutNotify(string input) => SetText(input, false);
        protected void SetText(string value, bool sendCallback = true)
        {
            value ??= "";
            // Unlike TextMeshPro, text set here skips validation: neither onValidateInput nor the
            // content type filters its characters, so only SimulateTyping validates.
            if (m_Text == value) return;
            value = value.Replace("\0", "");
            if (m_LineType == LineType.SingleLine) value = value.Replace("\n", "").Replace("\t", "");
            if (m_CharacterLimit > 0 && value.Length > m_CharacterLimit) value = value.Substring(0, m_CharacterLimit);
            m_Text = value;
            m_Caret = Math.Min(m_Caret, m_Text.Length); m_SelectAnchor = Math.Min(m_SelectAnchor, m_Text.Length);
            UpdateLabel();
            if (sendCallback) m_OnValueChanged.Invoke(m_Text);
        }
        protected void UpdateLabel()
        {
            if (m_TextComponent != null) m_TextComponent.text = m_InputType == InputType.Password || m_ContentType == ContentType.Password || m_ContentType == ContentType.Pin ? new string(m_AsteriskChar, m_Text.Length) : m_Text;
            if (m_Placeholder != null) m_Placeholder.enabled = string.IsNullOrEmpty(m_Text);
        }
        public void ForceLabelUpdate() => UpdateLabel();
        protected char Validate(string text, int pos, char ch)
        {
            if (m_CharacterValidation == CharacterValidation.CustomValidator && m_InputValidator != null) { var t = text; var p = pos; return m_InputValidator.Validate(ref t, ref p, ch); }
            var ct = m_ContentType;
            // Name and Regex validation fall through to Standard and accept every character, where
            // TextMeshPro shapes names and applies the regular expression.
            if (ct == ContentType.Custom) ct = m_CharacterValidation switch
            {
                CharacterValidation.Digit => ContentType.Pin, CharacterValidation.Integer => ContentType.IntegerNumber, CharacterValidation.Decimal => ContentType.DecimalNumber,
                CharacterValidation.Alphanumeric => ContentType.Alphanumeric, CharacterValidation.EmailAddress => ContentType.EmailAddress, _ => ContentType.Standard,
            };
            switch (ct)
            {
                case ContentType.IntegerNumber: return char.IsDigit(ch) || (ch == '-' && pos == 0 && !text.Contains('-')) ? ch : '\0';
                case ContentType.Pin: return char.IsDigit(ch) ? ch : '\0';
                case ContentType.DecimalNumber: return char.IsDigit(ch) || (ch == '-' && pos == 0 && !text.Contains('-')) || ((ch == '.' || ch == ',') && !text.Contains('.') && !text.Contains(',')) ? ch : '\0';
                case ContentType.Alphanumeric: return char.IsLetterOrDigit(ch) ? ch : '\0';
                // Any number of '@' and '.' pass here, where TextMeshPro's email rule allows a
                // single '@' and no two dots side by side.
                case ContentType.EmailAddress: return char.IsLetterOrDigit(ch) || "!#$%&'*+-/=?^_`{|}~.@".IndexOf(ch) >= 0 ? ch : '\0';
                default: return ch;
            }
        }
        /// <summary>Stand-in only: the characters are typed one by one (validated, each raising onValueChanged), then editing ends
        /// (onSubmit first when <paramref name="submit"/>).</summary>
        public void SimulateTyping(string characters, bool submit = false)
        {
            if (!IsActive() || !IsInteractable() || m_ReadOnly) return;
            ActivateInputField();
            foreach (var c in characters)
            {
                if (m_Caret != m_SelectAnchor) { int a = Math.Min(m_Caret, m_SelectAnchor), n = Math.Abs(m_Caret - m_SelectAnchor); m_Caret = m_SelectAnchor = a; text = m_Text.Remove(a, n); if (c == '\b') continue; }
                if (c == '\b') { if (m_Caret > 0) { m_Caret--; m_SelectAnchor = m_Caret; text = m_Text.Remove(m_Caret, 1); } continue; }
                if (c == '\n' && !multiLine) { submit = true; break; }
                if (m_CharacterLimit > 0 && m_Text.Length >= m_CharacterLimit) break;
                char v = m_OnValidateInput != null ? m_OnValidateInput(m_Text, m_Caret, c) : Validate(m_Text, m_Caret, c);
                if (v == '\0') continue;
                int at = m_Caret; m_Caret++; m_SelectAnchor = m_Caret;
                text = m_Text.Insert(at, v.ToString());
            }
            if (submit) m_OnSubmit.Invoke(m_Text);
            DeactivateInputField();
        }
        public void ActivateInputField()
        {
            if (m_Focused) return;
            m_Focused = true; wasCanceled = false; m_OriginalText = m_Text;
            m_Caret = m_Text.Length; m_SelectAnchor = m_OnFocusSelectAll ? 0 : m_Caret;
        }
        public void DeactivateInputField(bool clearSelection = false)
        {
            if (!m_Focused) return;
            m_Focused = false;
            m_SelectAnchor = m_Caret;
            m_OnEndEdit.Invoke(m_Text);
        }
        protected void SendOnEndEdit() => m_OnEndEdit.Invoke(m_Text);
        public void MoveTextEnd(bool shift) { m_Caret = m_Text.Length; if (!shift) m_SelectAnchor = m_Caret; }
        public void MoveTextStart(bool shift) { m_Caret = 0; if (!shift) m_SelectAnchor = 0; }
        /// <summary>
        /// Goes to the end or start of the whole text, not of the caret's line as in TextMeshPro,
        /// and ctrl is ignored.
        /// </summary>
        public void MoveToEndOfLine(bool shift, bool ctrl) => MoveTextEnd(shift);
        public void MoveToStartOfLine(bool shift, bool ctrl) => MoveTextStart(shift);
        public void SetGlobalPointSize(float size) => pointSize = size;
        public void SetGlobalFontAsset(TMP_FontAsset fontAsset) => m_GlobalFontAsset = fontAsset;
        /// <summary>
        /// Keyboard events are dropped, where TextMeshPro applies them to the text, so here only
        /// SimulateTyping and the text setters edit it.
        /// </summary>
        public void ProcessEvent(Event e) { }
        public override void OnSelect(BaseEventData eventData) { base.OnSelect(eventData); m_OnSelect.Invoke(m_Text); if (shouldActivateOnSelect) ActivateInputField(); }
        public override void OnDeselect(BaseEventData eventData) { DeactivateInputField(); base.OnDeselect(eventData); m_OnDeselect.Invoke(m_Text); }
        public virtual void OnPointerClick(PointerEventData eventData) { if (eventData.button == PointerEventData.InputButton.Left) ActivateInputField(); }
        public virtual void OnSubmit(BaseEventData eventData) { if (!IsActive() || !IsInteractable()) return; if (m_Focused) { m_OnSubmit.Invoke(m_Text); DeactivateInputField(); } else ActivateInputField(); }
        public virtual void OnCancel(BaseEventData eventData) { if (!m_Focused) return; wasCanceled = true; if (m_RestoreOriginalTextOnEscape) text = m_OriginalText; DeactivateInputField(); }
        /// <summary>
        /// Nothing runs while selected; TextMeshPro reads keyboard input here each frame.
        /// </summary>
        public virtual void OnUpdateSelected(BaseEventData eventData) { }
        /// <summary>
        /// No per-frame caret or touch-keyboard work runs here, unlike TextMeshPro.
        /// </summary>
        protected virtual void LateUpdate() { }
        /// <summary>
        /// Dragging selects nothing here; in TextMeshPro it selects the text under the pointer.
        /// </summary>
        public virtual void OnBeginDrag(PointerEventData eventData) { }
        public virtual void OnDrag(PointerEventData eventData) { }
        public virtual void OnEndDrag(PointerEventData eventData) { }
        /// <summary>A single-line field hands the wheel to the scroll view (or other scroll handler) it lies in.</summary>
        public virtual void OnScroll(PointerEventData eventData) { if (!multiLine && transform.parent != null) ExecuteEvents.ExecuteHierarchy(transform.parent.gameObject, eventData, ExecuteEvents.scrollHandler); }
        protected override void OnEnable() { base.OnEnable(); UpdateLabel(); }
        protected override void OnDisable() { m_Focused = false; base.OnDisable(); }
        /// <summary>
        /// No caret or selection graphics are built, unlike TextMeshPro, which draws them when the
        /// canvas rebuilds.
        /// </summary>
        public virtual void Rebuild(CanvasUpdate update) { }
        public virtual void LayoutComplete() { }
        public virtual void GraphicUpdateComplete() { }
        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }
        public virtual float minWidth => 0; public virtual float preferredWidth => m_TextComponent != null ? m_TextComponent.preferredWidth : 0; public virtual float flexibleWidth => -1;
        public virtual float minHeight => 0; public virtual float preferredHeight => m_TextComponent != null ? m_TextComponent.preferredHeight : 0; public virtual float flexibleHeight => -1;
        public virtual int layoutPriority => 1;
    }
}
