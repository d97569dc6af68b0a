// Stand-in for Unity's UI package: InputField (text, validation by content type, value/end-edit/submit events).
using System;
using System.Linq;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class InputField : Selectable, IUpdateSelectedHandler, IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerClickHandler, ISubmitHandler, ICanvasElement, ILayoutElement, IPlaceholderParts
    {
        public void MakePlaceholderParts() { m_Placeholder = Placeholders.Part<Text>(transform, "Placeholder"); m_TextComponent = Placeholders.Part<Text>(transform, "Text"); UpdateLabel(); }
        public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }
        public enum InputType { Standard, AutoCorrect, Password }
        public enum CharacterValidation { None, Integer, Decimal, Alphanumeric, Name, EmailAddress }
        public enum LineType { SingleLine, MultiLineSubmit, MultiLineNewline }
        public delegate char OnValidateInput(string text, int charIndex, char addedChar);
        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        [Serializable] public class EndEditEvent : UnityEvent<string> { }
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }

        [SerializeField] protected Text m_TextComponent;
        [SerializeField] protected Graphic m_Placeholder;
        [SerializeField] ContentType m_ContentType;
        [SerializeField] InputType m_InputType;
        [SerializeField] char m_AsteriskChar = '*';
        [SerializeField] TouchScreenKeyboardType m_KeyboardType;
        [SerializeField] LineType m_LineType;
        [SerializeField] CharacterValidation m_CharacterValidation;
        [SerializeField] int m_CharacterLimit;
        [SerializeField] SubmitEvent m_OnSubmit = new SubmitEvent();
        [SerializeField] EndEditEvent m_OnDidEndEdit = new EndEditEvent();
        [SerializeField] OnChangeEvent m_OnValueChanged = new OnChangeEvent();
        [SerializeField] OnValidateInput m_OnValidateInput;
        [SerializeField] Color m_CaretColor = new Color(50f / 255f, 50f / 255f, 50f / 255f, 1f);
        [SerializeField] Color m_SelectionColor = new Color(168f / 255f, 206f / 255f, 255f / 255f, 192f / 255f);
        [SerializeField] protected string m_Text = "";
        [SerializeField] bool m_ReadOnly, m_ShouldActivateOnSelect = true;
        bool m_Focused;
        int m_Caret;

        public Text textComponent { get => m_TextComponent; set { m_TextComponent = value; UpdateLabel(); } }
        public Graphic placeholder { get => m_Placeholder; set => m_Placeholder = value; }
        public ContentType contentType { get => m_ContentType; set => m_ContentType = value; }
        public InputType inputType { get => m_InputType; set => m_InputType = value; }
        public TouchScreenKeyboardType keyboardType { get => m_KeyboardType; set => m_KeyboardType = value; }
        public LineType lineType { get => m_LineType; set => m_LineType = value; }
        public CharacterValidation characterValidation { get => m_CharacterValidation; set => m_CharacterValidation = value; }
        public int characterLimit { get => m_CharacterLimit; set => m_CharacterLimit = Math.Max(0, value); }
        public char asteriskChar { get => m_AsteriskChar; set => m_AsteriskChar = value; }
        public bool readOnly { get => m_ReadOnly; set => m_ReadOnly = value; }
        public bool multiLine => m_LineType != LineType.SingleLine;
        public bool isFocused => m_Focused;
        public bool shouldHideMobileInput { get; set; }
        public bool shouldActivateOnSelect { get => m_ShouldActivateOnSelect; set => m_ShouldActivateOnSelect = value; }
        public Color caretColor { get => m_CaretColor; set => m_CaretColor = value; }
        public Color selectionColor { get => m_SelectionColor; set => m_SelectionColor = value; }
        public bool customCaretColor { get; set; }
        public float caretBlinkRate { get; set; } = 0.85f;
        public int caretWidth { get; set; } = 1;
        public int caretPosition { get => m_Caret; set => m_Caret = Mathf.Clamp(value, 0, m_Text.Length); }
        public int selectionAnchorPosition { get; set; }
        public int selectionFocusPosition { get; set; }
        public bool wasCanceled { get; private set; }
        public SubmitEvent onSubmit { get => m_OnSubmit; set => m_OnSubmit = value; }
        public EndEditEvent onEndEdit { get => m_OnDidEndEdit; set => m_OnDidEndEdit = value; }
        public OnChangeEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        [Obsolete] public OnChangeEvent onValueChange { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        public OnValidateInput onValidateInput { get => m_OnValidateInput; set => m_OnValidateInput = value; }

        public string text { get => m_Text; set => SetText(value); }
        public void SetTextWithoutNotify(string input) => SetText(input, false);
        void SetText(string value, bool sendCallback = true)
        {
            if (m_Text == value) return;
            value ??= "";
            value = value.Replace("\0", "");
            if (m_LineType == LineType.SingleLine) value = value.Replace("\n", "").Replace("\t", "");
            // Text set this way is cut to the limit but its characters are not validated, while
            // Unity passes each one through onValidateInput or the character validation whenever
            // either is set.
            if (m_CharacterLimit > 0 && value.Length > m_CharacterLimit) value = value.Substring(0, m_CharacterLimit);
            m_Text = value;
            m_Caret = Math.Min(m_Caret, m_Text.Length);
            UpdateLabel();
            if (sendCallback) m_OnValueChanged.Invoke(m_Text);
        }
        protected void UpdateLabel()
        {
            if (m_TextComponent != null) m_TextComponent.text = m_InputType == InputType.Password || m_ContentType == ContentType.Password || m_ContentType == ContentType.Pin ? new string(m_AsteriskChar, m_Text.Length) : m_Text;
            if (m_Placeholder != null) m_Placeholder.enabled = string.IsNullOrEmpty(m_Text);
        }
        protected char Validate(string text, int pos, char ch)
        {
            // Checks here go by content type only, and Name, Custom or a characterValidation set
            // on its own add no check; Unity validates by characterValidation, which also
            // capitalizes names.
            switch (m_ContentType)
            {
                case ContentType.IntegerNumber: case ContentType.Pin:
                    return char.IsDigit(ch) || (ch == '-' && pos == 0 && !text.Contains('-') && m_ContentType != ContentType.Pin) ? ch : '\0';
                case ContentType.DecimalNumber:
                    return char.IsDigit(ch) || (ch == '-' && pos == 0 && !text.Contains('-')) || ((ch == '.' || ch == ',') && !text.Contains('.') && !text.Contains(',')) ? ch : '\0';
                case ContentType.Alphanumeric: return char.IsLetterOrDigit(ch) ? ch : '\0';
                case ContentType.EmailAddress: return char.IsLetterOrDigit(ch) || "!#$%&'*+-/=?^_`{|}~.@".IndexOf(ch) >= 0 ? ch : '\0';
                default: return ch;
            }
        }
        /// <summary>Stand-in only: the characters are typed one by one (validated, each raising onValueChanged), then editing ends.</summary>
        public void SimulateTyping(string characters, bool submit = false)
        {
            if (!IsActive() || !IsInteractable() || m_ReadOnly) return;
            ActivateInputField();
            foreach (var c in characters)
            {
                if (c == '\b') { if (m_Caret > 0) { m_Caret--; text = m_Text.Remove(m_Caret, 1); } continue; }
                if (m_CharacterLimit > 0 && m_Text.Length >= m_CharacterLimit) break;
                char v = m_OnValidateInput != null ? m_OnValidateInput(m_Text, m_Caret, c) : Validate(m_Text, m_Caret, c);
                if (v == '\0') continue;
                int at = m_Caret; m_Caret++;
                text = m_Text.Insert(at, v.ToString());
            }
            if (submit) m_OnSubmit.Invoke(m_Text);
            DeactivateInputField();
        }
        /// <summary>
        /// Focus is taken at once with the caret at the end, while Unity defers activation to its
        /// next LateUpdate and by default selects all the text.
        /// </summary>
        public void ActivateInputField() { if (m_Focused) return; m_Focused = true; m_Caret = m_Text.Length; wasCanceled = false; }
        public void DeactivateInputField() { if (!m_Focused) return; m_Focused = false; m_OnDidEndEdit.Invoke(m_Text); }
        public void MoveTextEnd(bool shift) => m_Caret = m_Text.Length;
        public void MoveTextStart(bool shift) => m_Caret = 0;
        public void ForceLabelUpdate() => UpdateLabel();
        public override void OnSelect(BaseEventData eventData) { base.OnSelect(eventData); if (shouldActivateOnSelect) ActivateInputField(); }
        public override void OnDeselect(BaseEventData eventData) { DeactivateInputField(); base.OnDeselect(eventData); }
        public virtual void OnPointerClick(PointerEventData eventData) { if (eventData.button == PointerEventData.InputButton.Left) ActivateInputField(); }
        public virtual void OnSubmit(BaseEventData eventData) { if (!IsActive() || !IsInteractable()) return; if (m_Focused) { m_OnSubmit.Invoke(m_Text); DeactivateInputField(); } else ActivateInputField(); }
        /// <summary>
        /// This is empty here, so no keyboard input reaches the field and SimulateTyping is the
        /// only way to type; Unity reads and applies key presses in this method while the field is
        /// focused.
        /// </summary>
        public virtual void OnUpdateSelected(BaseEventData eventData) { }
        protected virtual void LateUpdate() { }
        public virtual void OnBeginDrag(PointerEventData eventData) { }
        public virtual void OnDrag(PointerEventData eventData) { }
        public virtual void OnEndDrag(PointerEventData eventData) { }
        protected override void OnEnable() { base.OnEnable(); UpdateLabel(); }
        /// <summary>
        /// Focus is dropped here without raising onEndEdit; Unity's OnDisable deactivates the
        /// field, which raises onEndEdit.
        /// </summary>
        protected override void OnDisable() { m_Focused = false; base.OnDisable(); }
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

