/*
 * Shows a DropdownFieldData in a TMP_Dropdown. The dropdown's selection is bound to each new
 * data's SelectedIndex after it has been unbound from the previous one.
 */
using TMPro;
using UnityEngine;

namespace Deets
{
    public class DropdownFieldDataView : FieldView<DropdownFieldData>
    {
        [field: SerializeField]
        public TMP_Dropdown DropdownField { get; private set; }

        public override bool FieldIsInteractable
        {
            set
            {
                base.FieldIsInteractable = value;
                DropdownField.SetInteractable(FieldIsInteractable);
            }
        }

        protected override void OnValueChangedFrom(DropdownFieldData from)
        {
            if (from == null)
            {
                return;
            }

            // Unbinding first stops the dropdown from writing selections into data that is no
            // longer shown.
            DropdownField.UnBind(from.SelectedIndex);
        }

        protected override void OnValueChangedTo(DropdownFieldData to)
        {
            if (to == null)
            {
                DropdownField.ClearOptions();
                // Null data also disables the dropdown, because the overridden FieldIsInteractable
                // setter passes the value on to it.
                FieldIsInteractable = false;
                return;
            }

            DropdownField.placeholder.GetComponent<TMP_Text>().text = to.Placeholder;
            DropdownField.SetOptions(to.Options);
            DropdownField.Bind(to.SelectedIndex);
        }
    }
}
