using System;

public static class EventfulValueExtensions
{
	public static void InvokeAndRegisterOnValueChangedTo<T>(IReadOnlyEventfulValue<T> value, Action<T> onValueChangedTo)
		=> value.InvokeAndRegisterOnValueChangedTo(onValueChangedTo);

	/// <summary>
	/// Two-way binding: value takes other's value now and on each change, and each change of value
	/// is written back to other. Setting an equal value raises nothing, so the two do not loop.
	/// </summary>
	public static void Bind<T>(this IEventfulValue<T> value, IEventfulValue<T> other)
	{
		// UnBind passes the same methods so the delegates compare equal and are removed.
		other.BindTo(value.SetValue);
		value.OnValueChangedTo += other.SetValue;
	}

	public static void UnBind<T>(this IEventfulValue<T> value, IEventfulValue<T> other)
	{
		other.UnBindTo(value.SetValue);
		value.OnValueChangedTo -= other.SetValue;
	}

	public static void Toggle(this IEventfulValue<bool> value) => value.Value = !value.Value;
}
