using System;

using UnityEngine;
using UnityEngine.Events;

using TMPro;

using UnityEngine.UI;
using static TMPro.TMP_Dropdown;

public static class UnityEventExtensions
{
	/// <summary>
	/// Replaces every runtime listener; a null listener just clears them.
	/// </summary>
	public static void SetListener(this UnityEvent unityEvent, UnityAction listener)
	{
		unityEvent.RemoveAllListeners();
		if(listener != null)
			unityEvent.AddListener(listener);
	}
	public static void SetListener<T>(this UnityEvent<T> unityEvent, UnityAction<T> listener)
	{
		unityEvent.RemoveAllListeners();
		if(listener != null)
			unityEvent.AddListener(listener);
	}

	public static void AddListenerOnTrue(this UnityEvent<bool> unityEvent, Action onValueTrue)
	{
		// The wrapping lambda can't be removed with RemoveListener, only by RemoveAllListeners.
		unityEvent.AddListener((isOn) => { if (isOn) onValueTrue(); });
	}
	
	/// <summary>
	/// Binds an IEventful to a dropdown.
	/// i.e invoke to set dropdown, change dropdown to set value then invoke.
	/// </summary>
	public static void Bind(this SearchableDropdown dropdown, IEventfulValue<int> eventful)
	{
		// UnBind passes the same methods so the delegates compare equal and are removed.
		eventful.BindTo(dropdown.SetSelectedValue);
		dropdown.OnIndexChanged += eventful.SetValue;
	}
	public static void UnBind(this SearchableDropdown dropdown, IEventfulValue<int> eventful)
	{
		eventful.UnBindTo(dropdown.SetSelectedValue);
		dropdown.OnIndexChanged -= eventful.SetValue;
	}
	public static void SetValue(this TMP_Dropdown dropdown, int value)
	{
		dropdown.value = value;
	}
	
	public static void Bind(this TMP_Text text, IEventfulValue<string> eventful)
	{
		EventfulValueExtensions.InvokeAndRegisterOnValueChangedTo(eventful, text.SetText);

	}


	/// <summary>
	/// The value sets the control without raising its event; the control's changes set the value.
	/// UnBind passes the same methods so the delegates compare equal and are removed.
	/// </summary>
	public static void Bind(this Toggle toggle, IEventfulValue<bool> eventful)
	{
		eventful.BindTo(toggle.SetIsOnWithoutNotify);
		toggle.onValueChanged.AddListener(eventful.SetValue);
	}
	public static void UnBind(this Toggle toggle, IEventfulValue<bool> eventful)
	{
		eventful.UnBindTo(toggle.SetIsOnWithoutNotify);
		toggle.onValueChanged.RemoveListener(eventful.SetValue);
	}

	/// <summary>
	/// A mixed value shows the toggle off; a click sets a single value.
	/// </summary>
	public static void Bind(this Toggle toggle, IEventfulValue<MixedValue<bool>> eventful)
	{
		eventful.BindTo(toggle.SetIsOnWithoutNotify);
		toggle.onValueChanged.AddListener(eventful.SetSingleValue);
	}
	public static void UnBind(this Toggle toggle, IEventfulValue<MixedValue<bool>> eventful)
	{
		eventful.UnBindTo(toggle.SetIsOnWithoutNotify);
		toggle.onValueChanged.RemoveListener(eventful.SetSingleValue);
	}
	static void SetIsOnWithoutNotify(this Toggle toggle, MixedValue<bool> value)
	{
		// A binary toggle's own setter (it hides Toggle's) also shows the value on its on/off pair.
		if (toggle is TBToggleBinary binary) binary.SetIsOnWithoutNotify(value.ValueOrDefault());
		else toggle.SetIsOnWithoutNotify(value.ValueOrDefault());
	}

	public static void Bind(this TMP_Dropdown dropdown, IEventfulValue<int> eventful)
	{
		eventful.BindTo(dropdown.SetValue);
		dropdown.onValueChanged.AddListener(eventful.SetValue);
	}
	public static void UnBind(this TMP_Dropdown dropdown, IEventfulValue<int> eventful)
	{
		eventful.UnBindTo(dropdown.SetValue);
		dropdown.onValueChanged.RemoveListener(eventful.SetValue);
	}

	/// <summary>
	/// With useOnEndEdit the value is set once editing ends, otherwise on every change.
	/// </summary>
	public static void Bind(this TMP_InputField input, IEventfulValue<string> eventful, bool useOnEndEdit)
	{
		eventful.BindTo(input.SetTextWithoutNotify);
		if (useOnEndEdit)
			input.onEndEdit.AddListener(eventful.SetValue);
		else
			input.onValueChanged.AddListener(eventful.SetValue);
	}

	/// <summary>
	/// UnBind takes the same setText and removes it from both input events.
	/// </summary>
	public static void Bind(this TMP_InputField input, UnityAction<string> setText, IEventfulValue<MixedValue<string>> text, bool useOnEndEdit)
	{
		text.BindTo(input.SetTextWithoutNotify);
		if (useOnEndEdit)
			input.onEndEdit.AddListener(setText);
		else
			input.onValueChanged.AddListener(setText);
	}
	public static void UnBind(this TMP_InputField input, UnityAction<string> setText, IEventfulValue<MixedValue<string>> text)
	{
		text.UnBindTo(input.SetTextWithoutNotify);
		input.onEndEdit.RemoveListener(setText);
		input.onValueChanged.RemoveListener(setText);
	}
	static void SetTextWithoutNotify(this TMP_InputField input, MixedValue<string> text)
	{
		input.SetTextWithoutNotify(text.ToString());
	}

	public static void Bind(this TMP_InputField input, IEventfulValue<WordFilter> filter)
	{
		filter.BindTo(input.SetTextWithoutNotify);
		input.onValueChanged.AddListener(filter.SetFilter);
	}
	public static void UnBind(this TMP_InputField input, IEventfulValue<WordFilter> filter)
	{
		filter.UnBindTo(input.SetTextWithoutNotify);
		input.onValueChanged.RemoveListener(filter.SetFilter);
	}
	static void SetTextWithoutNotify(this TMP_InputField input, WordFilter filter)
	{
		input.SetTextWithoutNotify(filter.Filter);
	}
	static void SetFilter(this IEventfulValue<WordFilter> filter, string text)
	{
		filter.Value = text;
	}

	public static void Bind(this Slider slider, IEventfulValue<float> eventful)
	{
		eventful.BindTo(slider.SetValueWithoutNotify);
		slider.onValueChanged.AddListener(eventful.SetValue);
	}
	public static void UnBind(this Slider slider, IEventfulValue<float> eventful)
	{
		eventful.UnBindTo(slider.SetValueWithoutNotify);
		slider.onValueChanged.RemoveListener(eventful.SetValue);
	}

	public static void Bind(this ThreeStateButton button, IEventfulValue<ThreePhaseState> eventful)
	{
		button.State.Bind(eventful);
	}
	public static void UnBind(this ThreeStateButton button, IEventfulValue<ThreePhaseState> eventful)
	{
		button.State.UnBind(eventful);
	}
}
