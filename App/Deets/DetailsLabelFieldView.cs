/*
 * Shows a read-only string in a TMP_Text that is bound to the view's eventful value, and hides the
 * value whenever the string is null or empty.
 */
using TMPro;
using UnityEngine;

namespace Deets
{
    public class DetailsLabelFieldView : FieldView<string>, IDetailsLabelFieldView
    {
        [field: SerializeField]
        public TMP_Text ValueText { get; private set; }

        public override bool StretchLabel => true;

        public bool ShowValue
        {
            get => gameObject.activeSelf;
            // When the label sits on this same GameObject, only the value text is toggled, because
            // deactivating the whole object would hide the label as well.
            set => (Label != null && Label.gameObject == gameObject ? ValueText.gameObject : gameObject).SetActive(value);
        }

        protected override void Awake()
        {
            base.Awake();

            if (ValueText != null)
            {
                // Text already present in the component becomes the initial value, unless it is
                // the literal "Text" or a value has already been set.
                if (Eventful.Value == null && ValueText.text != "Text")
                {
                    Eventful.Value = ValueText.text;
                }

                ValueText.Bind(Eventful);
                Eventful.InvokeAndRegisterOnValueChangedTo(value =>
                {
                    ShowValue = !string.IsNullOrEmpty(value);
                });
            }
        }

        protected override void OnValueChangedFrom(string from)
        {
        }

        protected override void OnValueChangedTo(string to)
        {
        }

        public override bool CanHandleField(EventfulField field)
        {
            // Only fields whose value type is exactly string qualify, which is narrower than the
            // base class's assignability check.
            return field.Value.ValueType == typeof(string);
        }

        public virtual IDetailsLabelFieldView Set(string text)
        {
            Value = text;
            return this;
        }
    }
}
