using System;

/// <summary>
/// A value that can be watched but not set through this interface.
/// </summary>
public interface IReadOnlyEventfulValue<T> : IReadOnlyEventfulValue
{
	new T Value { get; }

	/// <summary>
	/// Raised after every change.
	/// </summary>
	event Action OnValueChanged;
	event Action<T> OnValueChangedTo;
	event Action<T, T> OnValueChangedFromTo;

	T GetValue();

	void InvokeAndRegisterOnValueChanged(Action onValueChanged);
	void InvokeAndRegisterOnValueChangedTo(Action<T> onValueChangedTo);

	/// <summary>
	/// onTo runs now with the current value; on each change onFrom gets the old value, then onTo
	/// the new one. Unregistering runs onFrom with the current value.
	/// </summary>
	void InvokeAndRegisterOnValueChangedFromTo(Action<T> onFrom, Action<T> onTo);
	void InvokeAndUnregisterOnValueChangedFromTo(Action<T> onFrom, Action<T> onTo);

	/// <summary>
	/// Same as InvokeAndRegisterOnValueChangedTo; UnBindTo stops the calls.
	/// </summary>
	void BindTo(Action<T> onValueChangedTo);
	void UnBindTo(Action<T> onValueChangedTo);
}
