/*
 * Drives a searchable dropdown from data that holds a list of options, a placeholder and the
 * selected index as an eventful int. When the data changes, the view unbinds the dropdown from the
 * old index and binds it to the new one. Null data clears the options, shows a "Search..."
 * placeholder and turns interaction off.
 */
using System.Collections.Generic;
using UnityEngine;


namespace Deets
{
    public class SearchableDropdownFieldData : IDeetsInteractableData
    {
        public EventfulValue<int> SelectedIndex { get; }
        public IReadOnlyList<string> Options { get; }
        public string Placeholder { get; }

        public SearchableDropdownFieldData(int selectedIndex, IReadOnlyList<string> options, string placeholder = "No Value")
        {
            SelectedIndex = new(selectedIndex);
            Options = options;
            Placeholder = placeholder;
        }
        public EventfulValue<bool> DataIsInteractable { get; } = new EventfulValue<bool>(true);
    }

    public class SearchableDropdownFieldView : FieldView<SearchableDropdownFieldData>
    {
        [field: SerializeField] public SearchableDropdown DropdownField { get; private set; }

        public override bool FieldIsInteractable
        {
            set
            {
                base.FieldIsInteractable = value;
                // Reads the property back from the base rather than forwarding value, so the
                // dropdown follows whatever the base setter keeps.
                DropdownField.IsInteractable = base.FieldIsInteractable;
            }
        }

        protected override void OnValueChangedFrom(SearchableDropdownFieldData from)
        {
            if (from == null) return;

            // Unbinding first stops the dropdown from writing selections into the old data's
            // index.
            DropdownField.UnBind(from.SelectedIndex);
        }

        protected override void OnValueChangedTo(SearchableDropdownFieldData to)
        {
            if (to == null)
            {
                // Options are passed as null here, and the field is locked so nothing can be
                // picked from the empty list.
                DropdownField.SetValues(null, "Search...");
                FieldIsInteractable = false;
                return;
            }
            DropdownField.SetValues(to.Options, to.Placeholder);

            DropdownField.Bind(to.SelectedIndex);
        }
    }
}
