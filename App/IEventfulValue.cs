/// <summary>
/// A value that raises events when it changes.
/// </summary>
public interface IEventfulValue<T> : IReadOnlyEventfulValue<T>, IEventfulValue
{
	new T Value { get; set; }

	/// <summary>
	/// Raised before a change; handlers may alter the incoming value.
	/// </summary>
	event RefFunc<T> OnValueChanging;

	bool TrySetValue(T value);
	void SetValue(T value);
	void ForceSetValue(T value);
	void SetValueWithoutNotify(T value);
	void InvokeOnValueChanged();
}
