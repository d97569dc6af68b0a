/*
 * Text input with a validation Func event and an error state that raises a change event. AddEvents
 * takes both handlers together, and the TMP value-changed and end-edit events are exposed.
 */
using System;
using TMPro;

public interface IValidatedInputField
{
	event Func<string, bool> Validate;
	event Action<bool> OnHasErrorChanged;

	bool HasError { get; }
	bool interactable { get; set; }
	string text { get; set; }
	TMP_InputField.OnChangeEvent onValueChanged { get; }
	TMP_InputField.SubmitEvent onEndEdit { get; }

	void AddEvents(Action<bool> onHasErrorChanged, Func<string, bool> validate);
}
