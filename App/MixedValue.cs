/*
 * Represents a property value gathered over several objects, in one of three states: empty, one
 * shared value, or mixed when the sources disagree. SetValue folds values in one at a time, and
 * the mixed state stays until ForceSetValue. The extensions turn the state into plain values or
 * NaN and link eventful values. Among them is a two-way float-to-text binding that shows "~" for
 * mixed.
 */
using System;
using System.Collections.Generic;
using Unity.Mathematics;
using UnityEngine;

public struct MixedValue<T> : IEquatable<MixedValue<T>>
{
	public const string MixedDisplayString = "~";

	public T Value { get; private set; }
	public bool HasValue { get; private set; }
	public bool IsMixed { get; private set; }

	public MixedValue(T value)
	{
		Value = value;
		HasValue = true;
		IsMixed = false;
	}

	public override bool Equals(object obj)
	{
		if (obj is MixedValue<T> mixed)
		{
			return Equals(mixed);
		}
		return false;
	}

	public bool Equals(MixedValue<T> other)
	{
		return HasValue == other.HasValue && 
		       IsMixed == other.IsMixed && 
		       EqualityComparer<T>.Default.Equals(Value, other.Value);
	}

	public override int GetHashCode()
	{
		return HashCode.Combine(HasValue, IsMixed, Value);
	}

	public static bool operator ==(MixedValue<T> a, MixedValue<T> b)
	{
		return a.Equals(b);
	}

	public static bool operator !=(MixedValue<T> a, MixedValue<T> b)
	{
		return !a.Equals(b);
	}

	public static implicit operator MixedValue<T>(T value)
	{
		return new MixedValue<T>(value);
	}

	public static MixedValue<T> Mixed
	{
		// Value stays default, so any two Mixed instances compare equal.
		get => new MixedValue<T> {HasValue = true, IsMixed = true};
	}

	public readonly bool DiffersFrom(T value)
	{
		return HasValue && !IsMixed && !EqualityComparer<T>.Default.Equals(Value, value);
	}

	public readonly bool TryGetValue(out T value)
	{
		if (HasValue && !IsMixed)
		{
			value = Value;
			return true;
		}

		value = default;
		return false;
	}

	public readonly bool TryGetValueNotNull(out T value)
	{
		return TryGetValue(out value) && value != null;
	}

	/// <summary>
	/// Folding rule: empty takes the first value, an equal value changes nothing, and a different
	/// one switches to mixed and drops the value. So SetValue(2), SetValue(2), SetValue(3) ends
	/// mixed.
	/// </summary>
	public void SetValue(T value)
	{
		if (IsMixed)
		{
			return;
		}

		if (!HasValue)
		{
			HasValue = true;
			Value = value;
			return;
		}

		if (!EqualityComparer<T>.Default.Equals(Value, value))
		{
			IsMixed = true;
			Value = default;
		}
	}

	public void ForceSetValue(T value)
	{
		IsMixed = false;
		HasValue = true;
		Value = value;
	}
	
	public override readonly string ToString()
	{
		// An empty value yields null.
		return IsMixed ? MixedDisplayString : (HasValue ? Value?.ToString() : null);
	}
}

public static class MixedValueExtensions
{
	/// <summary>
	/// An empty value also yields default, since its Value was never set.
	/// </summary>
	public static T ValueOrDefault<T>(this MixedValue<T> mixed)
	{
		return mixed.IsMixed ? default : mixed.Value;
	}

	public static float ValueOrNaN(this MixedValue<float> mixed)
	{
		return !mixed.TryGetValue(out var value) ? float.NaN : value;
	}

	public static double ValueOrNaN(this MixedValue<double> mixed)
	{
		return !mixed.TryGetValue(out var value) ? double.NaN : value;
	}

	public static void ReplaceMixedValue<T>(this IEventfulValue<MixedValue<T>> eventful, T value)
	{
		eventful.Value = new MixedValue<T>(value);
	}

	public static void Bind(
		this IEventfulValue<MixedValue<float>> value,
		IEventfulValue<MixedValue<string>> text,
		Func<float, string> toString = null,
		TryParseDelegate<float> tryParse = null)
	{
		// This shared flag stops each handler from reacting to the other handler's write, which
		// would otherwise bounce updates back and forth.
		var isUpdating = false;

		value.InvokeAndRegisterOnValueChangedTo(mixed =>
		{
			if (isUpdating)
			{
				return;
			}

			isUpdating = true;

			text.Value = value.Value.TryGetValue(out var v) ? 
				toString != null ? toString(v) : v.ToString()
				: MixedValue<float>.MixedDisplayString;

			isUpdating = false;
		});

		text.OnValueChangedTo += mixed =>
		{
			if (isUpdating)
			{
				return;
			}

			isUpdating = true;

			// Text that is empty, mixed or unparseable leaves the number unchanged; typing "~"
			// does not parse, so it is ignored. Without a custom parser, float.TryParse uses the
			// current culture.
			if (mixed.TryGetValue(out var t))
			{
				if (tryParse != null)
				{
					if (tryParse(t, out var v))
					{
						value.SetValue(v);
					}
				}
				else
				{
					if (float.TryParse(t, out var v))
					{
						value.SetValue(v);
					}
				}
			}

			isUpdating = false;
		};
	}

	public delegate bool TryParseDelegate<T>(string text, out T value);


	public static void SetSingleValue<T>(this IEventfulValue<MixedValue<T>> eventful, T value)
	{
		eventful.Value = value;
	}

	public static void TrySetValue<T>(this IEventfulValue<T> eventful, MixedValue<T> mixed)
	{
		if (mixed.TryGetValue(out var value))
		{
			eventful.Value = value;
		}
	}

	/// <summary>
	/// A mixed-value twin of the source, kept in step both ways; empty or mixed values written to
	/// the twin leave the source unchanged.
	/// </summary>
	public static EventfulValue<MixedValue<T>> CreateMixed<T>(this IEventfulValue<T> source)
	{
		// The source's current value becomes single-valued through the implicit conversion, so the
		// twin starts with that value rather than empty.
		var mixed = new EventfulValue<MixedValue<T>>(source.Value);
		source.OnValueChangedTo += value => mixed.Value = value;
		mixed.OnValueChangedTo += value => TrySetValue(source, value);
		return mixed;
	}

	/// <summary>
	/// A single-value twin of the mixed source, kept in step both ways; it keeps its last value
	/// while the source is empty or mixed.
	/// </summary>
	public static EventfulValue<T> CreateUnMixed<T>(this IEventfulValue<MixedValue<T>> source)
	{
		var single = new EventfulValue<T>(source.Value.ValueOrDefault());
		source.OnValueChangedTo += value => TrySetValue(single, value);
		single.OnValueChangedTo += value => source.Value = value;
		return single;
	}
}
