/*
 * Holds a dropdown's selection as an eventful index, together with its fixed option list and
 * placeholder text. Interactability starts as true and can be switched through DataIsInteractable.
 */
using System.Collections.Generic;

namespace Deets
{
    public class DropdownFieldData : IDeetsInteractableData
    {
        public DropdownFieldData(int selectedIndex, IReadOnlyList<string> options, string placeholder = "No Value")
        {
            SelectedIndex = new EventfulValue<int>(selectedIndex);
            Options = options;
            Placeholder = placeholder;
        }

        public EventfulValue<int> SelectedIndex { get; }
        public IReadOnlyList<string> Options { get; }
        public string Placeholder { get; }

        public EventfulValue<bool> DataIsInteractable { get; } = new (true);
    }
}
