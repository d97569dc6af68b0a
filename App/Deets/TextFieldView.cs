/*
 * Shows a string field in a text input. In Awake, the data is seeded from the input's text unless
 * that text is still "Text". The input is then bound to the data, and the value is hidden whenever
 * the string is empty.
 */
using System;
using TMPro;
using UnityEngine;

namespace Deets
{
    public class TextFieldView : FieldView<string>, ITextFieldView
    {
        [field: SerializeField] public TMP_InputField ValueText { get; private set; }
        public override bool FieldIsInteractable
        {
            set
            {
                base.FieldIsInteractable = value;

                if (ValueText != null)
                {
                    ValueText.SetInteractable(FieldIsInteractable);
                }
            }
        }

        public bool ShowValue
        {
            set
            {
                // When the label sits on this same object, only the input is hidden so the label
                // stays visible. The getter still reports this object's own active flag.
                var go = Label != null && Label.gameObject == gameObject
                    ? ValueText.gameObject
                    : gameObject;
                go.SetActive(value);
            }
            get => gameObject.activeSelf;
        }

        protected override void Awake()
        {
            base.Awake();
            if (ValueText != null)
            {
                // Seeds only when no value has been set, so data assigned before Awake is kept.
                if (Eventful.Value == null && ValueText.text != "Text")
                {
                    Eventful.Value = ValueText.text;
                }
                ValueText.Bind(Eventful, true);
                // Runs at once and on every later change, so an empty or null start hides the
                // value straight away.
                Eventful.InvokeAndRegisterOnValueChangedTo(value =>
                {
                    ShowValue = !string.IsNullOrEmpty(value);
                });
            }
        }

        protected override void OnValueChangedFrom(string from) { }
        protected override void OnValueChangedTo(string to) { }

        /// <summary>
        /// Accepts only fields whose value type is exactly string.
        /// </summary>
        public override bool CanHandleField(EventfulField field) => field.Value.ValueType == typeof(string);

        public virtual ITextFieldView Set(string text)
        {
            Value = text;
            return this;
        }
    }
}
