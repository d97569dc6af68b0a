/*
 * Displays one property row by writing its name and its value into two text input fields.
 */
using TMPro;
using UnityEngine;

public class PropertiesViewCategoryItem : MonoBehaviour
{
	[field: Header("Texts")]
	[field: SerializeField]
	public TMP_InputField AttributeText { get; private set; }
	[field: SerializeField]
	public TMP_InputField ValueText { get; private set; }

	public void SetItem(string attribute, string value)
	{
		AttributeText.text = attribute;
		ValueText.text = value;
	}
}
