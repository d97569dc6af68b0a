using System;

/// <summary>
/// A value that can be watched but not set through this interface.
/// </summary>
public interface IReadOnlyEventfulValue<T>
{
	T Value { get; }

	/// <summary>
	/// Raised after every change.
	/// </summary>
	event Action OnValueChanged;
	event Action<T> OnValueChangedTo;
	event Action<T, T> OnValueChangedFromTo;

	T GetValue();

	void InvokeAndRegisterOnValueChanged(Action onValueChanged);
	void InvokeAndRegisterOnValueChangedTo(Action<T> onValueChangedTo);
}
