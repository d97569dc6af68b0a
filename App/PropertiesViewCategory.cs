/*
 * Fills one category panel: header text, an optional accent colour, and one row per property,
 * instantiated from the CategoryItem template under ContentRoot. The dropdown toggle is shown only
 * when there are properties, and its state comes from isExpanded. SetItem appends rows without
 * removing old ones, so refilling a panel needs Clear first.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public class PropertiesViewCategory : MonoBehaviour, IPropertiesViewCategory
{
	[field: Header("Root")]
	[field: SerializeField]
	public RectTransform ContentRoot { get; private set; }
	[field: Header("Texts")]
	[field: SerializeField]
	public TMP_InputField Header { get; private set; }
	[field: Header("Visuals")]
	[field: SerializeField]
	public Image Visual { get; private set; }
	[field: Header("Toggles")]
	[field: SerializeField]
	public ToggleDropdown ToggleDropdown { get; private set; }
	[field: Header("Template")]
	[field: SerializeField]
	public PropertiesViewCategoryItem CategoryItem { get; private set; }

	public void SetItem(string categoryName, List<BimProperty> attributes, Color itemColor, bool isExpanded)
	{
		// Sets the colour, then hands the rest to the overload without a colour.
		Visual.color = itemColor;
		SetItem(categoryName, attributes, isExpanded);
	}

	public void SetItem(string categoryName, List<BimProperty> attributes, bool isExpanded)
	{
		Header.text = categoryName;

		if (attributes.Count > 0) {
			ToggleDropdown.IsToggleVisible = true;
			ToggleDropdown.Toggle.isOn = isExpanded;

			foreach (var attribute in attributes) {
				// Passing false for worldPositionStays places each row in ContentRoot's local
				// layout space.
				var categoryItem = Object.Instantiate(CategoryItem, ContentRoot, false);
				categoryItem.SetItem(attribute.Name, attribute.Value);
			}
		}
		else {
			ToggleDropdown.IsToggleVisible = false;
		}
	}

	public void SetVisualColor(Color color)
	{
		Visual.color = color;
	}

	public void Clear()
	{
		foreach (Transform child in ContentRoot) {
			// Destroy takes effect at the end of the frame, so the old rows stay under ContentRoot
			// until then.
			Destroy(child.gameObject);
		}
	}
}
