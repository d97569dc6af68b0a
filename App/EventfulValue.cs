using System;
using System.Collections.Generic;

/// <summary>
/// Holds one value and raises events when it changes. OnValueChanging may alter an incoming value
/// first; a value equal to the current one changes nothing.
/// </summary>
public class EventfulValue<T> : IEventfulValue<T>
{
	private T _value;

	public event RefFunc<T> OnValueChanging;
	public event Action OnValueChanged;
	public event Action<T> OnValueChangedTo;
	public event Action<T, T> OnValueChangedFromTo;
	private event Action<T> OnValueChangedFrom;

	public EventfulValue()
	{
	}

	public EventfulValue(T value)
	{
		_value = value;
	}

	/// <summary>
	/// Reads the value, so an eventful value can stand where its value is expected.
	/// </summary>
	public static implicit operator T(EventfulValue<T> eventfulValue) => eventfulValue.Value;

	/// <summary>
	/// A value held at the given one: every value set is turned back to it.
	/// </summary>
	public static EventfulValue<T> LockedValue(T value)
	{
		var locked = new EventfulValue<T>(value);
		locked.OnValueChanging += (ref T incoming) => incoming = value;
		return locked;
	}

	public T Value
	{
		get => GetValue();
		set => TrySetValue(value);
	}

	object IReadOnlyEventfulValue.Value => Value;
	object IEventfulValue.Value { get => Value; set => Value = (T)value; }
	public Type ValueType => typeof(T);

	public virtual T GetValue() => _value;

	/// <summary>
	/// Returns true when the value changed and the events were raised.
	/// </summary>
	public virtual bool TrySetValue(T value)
	{
		value = RefFuncExtensions.Invoke(OnValueChanging, value);
		if (EqualityComparer<T>.Default.Equals(_value, value))
			return false;

		Invoke(_value, value);
		return true;
	}

	public void SetValue(T value) => TrySetValue(value);

	/// <summary>
	/// Sets and raises the events even when the value is unchanged.
	/// </summary>
	public void ForceSetValue(T value)
	{
		value = RefFuncExtensions.Invoke(OnValueChanging, value);
		Invoke(_value, value);
	}

	public void SetValueWithoutNotify(T value)
	{
		_value = value;
	}

	public void InvokeOnValueChanged()
	{
		Invoke(_value, _value);
	}

	public void InvokeAndRegisterOnValueChanged(Action onValueChanged)
	{
		onValueChanged();
		OnValueChanged += onValueChanged;
	}

	public void InvokeAndRegisterOnValueChangedTo(Action<T> onValueChangedTo)
	{
		onValueChangedTo(Value);
		OnValueChangedTo += onValueChangedTo;
	}

	/// <summary>
	/// Runs onValueChanging on the current value (keeping what it makes of it) and on every later one.
	/// </summary>
	public void InvokeAndRegisterOnValueChanging(RefFunc<T> onValueChanging)
	{
		OnValueChanging += onValueChanging;
		TrySetValue(Value);
	}

	public void InvokeAndRegisterOnValueChangedFromTo(Action<T> onFrom, Action<T> onTo)
	{
		onTo(Value);
		OnValueChangedFrom += onFrom;
		OnValueChangedTo += onTo;
	}

	public void InvokeAndUnregisterOnValueChangedFromTo(Action<T> onFrom, Action<T> onTo)
	{
		OnValueChangedFrom -= onFrom;
		OnValueChangedTo -= onTo;
		onFrom(Value);
	}

	public void BindTo(Action<T> onValueChangedTo) => InvokeAndRegisterOnValueChangedTo(onValueChangedTo);

	public void UnBindTo(Action<T> onValueChangedTo) => OnValueChangedTo -= onValueChangedTo;

	/// <summary>
	/// The "from" handlers run while the value is still the one being left, then it is set and the others run.
	/// </summary>
	private void Invoke(T from, T to)
	{
		OnValueChangedFrom?.Invoke(from);
		_value = to;
		OnValueChanged?.Invoke();
		OnValueChangedTo?.Invoke(to);
		OnValueChangedFromTo?.Invoke(from, to);
	}

	public override string ToString() => $"{GetType().Name}({_value})";
}
