using TMPro;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Tells key handlers whether the user is typing in a text field.
/// </summary>
public static class InputFieldHandler
{
	/// <summary>
	/// True while the event system's selected object is a text input field.
	/// </summary>
	public static bool IsInputFieldSelected
	{
		get
		{
			var selected = EventSystem.current != null ? EventSystem.current.currentSelectedGameObject : null;
			return selected != null && (selected.GetComponent<TMP_InputField>() != null || selected.GetComponent<InputField>() != null);
		}
	}
}
