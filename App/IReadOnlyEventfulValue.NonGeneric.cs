using System;

/// <summary>
/// An eventful value seen without its type argument (as the field views see it).
/// </summary>
public interface IReadOnlyEventfulValue
{
	object Value { get; }
	Type ValueType { get; }

	event Action OnValueChanged;
}
