/*
 * Edits a ConditionFieldViewData through a condition dropdown and an integer text box, and writes
 * each edit back as a new ConditionValue. When the bound data changes, listeners are removed from
 * the old data before the controls are refreshed without notify and the listeners are re-added.
 * Typed numbers are always clamped to the data's MinValue..MaxValue range before they are stored
 * or shown.
 */
using TMPro;
using UnityEngine;

namespace Deets
{
    public class ConditionFieldView : FieldView<ConditionFieldViewData>
    {
        [field: SerializeField]
        public TMP_Dropdown ConditionDropdown { get; private set; }

        [field: SerializeField]
        public TMP_InputField ValueInputField { get; private set; }

        public override bool StretchLabel => true;

        protected override void Awake()
        {
            base.Awake();
            // Dropdown indices follow the order of EnumNames<Condition>.Names, and the casts
            // between int and Condition below depend on that order.
            ConditionDropdown.SetOptions(EnumNames<Condition>.Names);
        }

        public override bool FieldIsInteractable
        {
            set
            {
                base.FieldIsInteractable = value;
                ConditionDropdown.SetInteractable(FieldIsInteractable);
                ValueInputField.SetInteractable(FieldIsInteractable);
            }
        }

        protected override void OnValueChangedFrom(ConditionFieldViewData from)
        {
            if (from == null)
            {
                return;
            }

            ConditionDropdown.onValueChanged.RemoveListener(HandleConditionDropdownChanged);
            ValueInputField.onEndEdit.RemoveListener(HandleInputFieldChanged);
        }

        protected override void OnValueChangedTo(ConditionFieldViewData to)
        {
            if (to == null)
            {
                return;
            }

            // Setting the controls without notify means that loading the data does not fire the
            // change handlers.
            ConditionDropdown.SetValueWithoutNotify((int)to.ConditionValue.Value.Condition);
            ValueInputField.SetTextWithoutNotify(to.ConditionValue.Value.Value.ToString());

            ConditionDropdown.onValueChanged.AddListener(HandleConditionDropdownChanged);
            ValueInputField.onEndEdit.AddListener(HandleInputFieldChanged);
        }

        private void HandleConditionDropdownChanged(int index)
        {
            if (Value == null)
            {
                return;
            }

            // The current text is parsed and clamped again, so a change of condition also corrects
            // the number in the box.
            var value = GetIntFromInputField(ValueInputField.text);
            Value.ConditionValue.SetValue(new ConditionValue((Condition)index, value));
        }

        private void HandleInputFieldChanged(string input)
        {
            if (Value == null)
            {
                return;
            }

            var value = GetIntFromInputField(input);
            Value.ConditionValue.SetValue(new ConditionValue(Value.ConditionValue.Value.Condition, value));
        }

        /// <summary>
        /// Text that fails to parse falls back to MinValue, and parsed text is clamped. With Min 0
        /// and Max 10, "25" gives 10 and "abc" gives 0. The box is rewritten without notify so that
        /// it shows the value that is actually stored.
        /// </summary>
        private int GetIntFromInputField(string inputText)
        {
            var defaultValue = Value.MinValue;
            if (int.TryParse(inputText, out var parsedInput))
            {
                defaultValue = Mathf.Clamp(parsedInput, Value.MinValue, Value.MaxValue);
            }

            ValueInputField.SetTextWithoutNotify(defaultValue.ToString());
            return defaultValue;
        }
    }
}
