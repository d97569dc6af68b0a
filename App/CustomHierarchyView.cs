/*
 * Popup that shows a label, a searchable dropdown of remaining options and one button per current
 * entry, and reports each pick or deletion back as a list index. Every Show call replaces the
 * callbacks and rebuilds all buttons, so reported indices refer to the lists passed to the most
 * recent Show.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using WinDocky;

public class CustomHierarchyView : MonoBehaviour, ICustomHierarchyView, IPopup
{
	[field: SerializeField] public PopupContent PopupContent { get; private set; }

	[field: Header("UI")]
	[field: SerializeField] public TMP_Text Label { get; private set; }
	[field: SerializeField] public Transform ContentRoot { get; private set; }
	[field: SerializeField] public SearchableDropdown Dropdown { get; private set; }

	[field: SerializeField] public CustomHierarchyViewButton GroupButtonTemplate { get; private set; }

	public readonly List<CustomHierarchyViewButton> GroupByButtons = new List<CustomHierarchyViewButton>();

	public const string Placeholder = "Search Properties...";

	private List<string> _dropdownOptions;
	private Action<int> _onDropDownValueChanged;
	private Action<int> _onGroupDeleted;

	public void Show(string label, List<string> currentProperties, List<string> dropdownOptions, Action<int> onDropDownValueChanged, Action<int> onGroupDeleted)
	{
		Label.text = label;

		_dropdownOptions = dropdownOptions;
		_onDropDownValueChanged = onDropDownValueChanged;
		_onGroupDeleted = onGroupDeleted;

		// Detaching the handler first keeps it detached while values are set and leaves exactly
		// one subscription across repeated Show calls.
		Dropdown.OnValueChanged -= OnDropdownValue;
		Dropdown.SetValues(dropdownOptions, Placeholder);
		Dropdown.OnValueChanged += OnDropdownValue;

		ClearButtons();

		if (currentProperties != null)
		{
			foreach (string property in currentProperties)
			{
				AddButton(property, onGroupDeleted);
			}
		}
	}

	private void OnDropdownValue(string value, int index)
	{
		// A negative index means no option was chosen, so it is ignored.
		if (index < 0)
			return;

		// In the controller this callback calls Show again, so the search input is cleared only
		// after the dropdown has been refilled.
		_onDropDownValueChanged(index);

		Dropdown.ClearDropdownInput();
	}

	private void AddButton(string name, Action<int> onGroupDeleted)
	{
		var newGroupByButton = Instantiate(GroupButtonTemplate, ContentRoot, false);
		GroupByButtons.Add(newGroupByButton);
		newGroupByButton.SetButton(name, () => OnRemoveButton(newGroupByButton, onGroupDeleted));
	}

	private void OnRemoveButton(CustomHierarchyViewButton button, Action<int> onGroupDeleted)
	{
		// A button's position in GroupByButtons matches the order of currentProperties passed to
		// Show, which is the index the controller expects.
		int index = GroupByButtons.IndexOf(button);
		onGroupDeleted(index);
	}

	private void ClearButtons()
	{
		GroupByButtons.DestroyAllAndClear();
	}
}
