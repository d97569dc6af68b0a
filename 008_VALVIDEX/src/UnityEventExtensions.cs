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

	
	public static void Bind(this ThreeStateButton button, IEventfulValue<ThreePhaseState> eventful)
	{
		button.State.Bind(eventful);
	}
	public static void UnBind(this ThreeStateButton button, IEventfulValue<ThreePhaseState> eventful)
	{
		button.State.UnBind(eventful);
	}
}
