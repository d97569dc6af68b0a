using System;
using LocalisationUnits;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Binds a drop down and eventful to automatically update values between each other.
/// </summary>
/// <typeparam name="T">Eventful's generic type.</typeparam>
public readonly struct DropdownBinding<T> : IDisposable
{
    /// <summary>
    /// The dropdown's value matches the eventful.
    /// </summary>
    public readonly TMP_Dropdown Dropdown;
    /// <summary>
    /// Eventful value that matches the dropdown.
    /// </summary>
    public readonly IEventfulValue<T> Eventful;
    /// <summary>
    /// Corresponding values to the dropdown options. Must be sorted for binary search.
    /// </summary>
    public readonly T[] Values;
    /// <summary>
    /// Corresponding labels to the dropdown values.
    /// </summary>
    public readonly string[] Labels;
    private readonly UnityAction<int> _onIndexChanged;
    private readonly Action _onValueChanged;

    /// <summary>
    /// Binds the dropdown and eventful together using the values and labels.
    /// <para/>
    /// Must have <paramref name="labels"/>.Length == <paramref name="values"/>.Length and listed in the same order.
    /// <paramref name="values"/> must also be sorted in ascending order for a binary search.
    /// </summary>
    /// <param name="dropdown">Dropdown option to bind.</param>
    /// <param name="eventful">Eventful to bind.</param>
    /// <param name="values">Values of eventful, ordered ascending.</param>
    /// <param name="labels">Labels corresponding to the value of eventful.</param>
    public DropdownBinding(TMP_Dropdown dropdown, IEventfulValue<T> eventful, T[] values, string[] labels)
    {
        // All fields are readonly references. The struct copies captured by the delegates below
        // therefore see the same dropdown, eventful and arrays.
        Dropdown = dropdown;
        Eventful = eventful;
        Values = values;
        Labels = labels;
        _onIndexChanged = null;
        _onValueChanged = null;

        // Option i shows labels[i] and stands for values[i], so both arrays must share length and
        // order.
        Dropdown.ClearOptions();
        foreach (var label in labels)
        {
            Dropdown.options.Add(new TMP_Dropdown.OptionData(label));
        }

        // Runs before the dropdown listener is added. The initial selection therefore does not
        // write back into Eventful.
        OnValueChanged();

        _onIndexChanged = OnIndexChanged;
        _onValueChanged = OnValueChanged;
        Dropdown.onValueChanged.AddListener(_onIndexChanged);
        eventful.OnValueChanged += _onValueChanged.Invoke;
    }

    /// <summary>
    /// Unbinds the dropdown and eventful listeners.
    /// </summary>
    public void Dispose()
    {
        Dropdown.onValueChanged.RemoveListener(_onIndexChanged);
        Eventful.OnValueChanged -= _onValueChanged.Invoke;
    }

    /// <summary>
    /// Called when the eventful value changes.
    /// <para/>
    /// Updates the dropdown value accordingly.
    /// </summary>
    private void OnValueChanged() => Dropdown.value = IndexOfEventfulValue();
    /// <summary>
    /// Query of index of <see cref="Eventful"/>'s value.
    /// </summary>
    /// <returns>Index of value in <see cref="Values"/> at or above the eventful value, updates eventful value if it is above the last value.</returns>
    private int IndexOfEventfulValue()
    {
        // Values must be sorted ascending or BinarySearch gives no meaningful result.
        int index = Array.BinarySearch(Values, Eventful.Value);
        // Negative is bitwise complement: bsearch returns ~nextHigherIndex
        if (index < 0)
        {
            // A value between entries selects the next higher entry without changing Eventful.
            // With {1, 2, 4}, a value of 3 gives ~2 → index 2, showing 4 while Eventful stays 3. A
            // value below the first entry gives index 0.
            index = ~index;
            // Reached above max, set index and eventful to max and return
            if (index >= Values.Length)
            {
                // Past the last entry the value is clamped. With {1, 2, 4}, a value of 5 gives ~3
                // → index 2, and Eventful becomes 4. If that raises OnValueChanged again, the
                // nested search finds 4 exactly and stops.
                index = Values.Length - 1;
                Eventful.Value = Values[index];
                return index;
            }
        }

        return index;
    }

    /// <summary>
    /// Called when the dropdown index changes.
    /// <para/>
    /// Updates the eventful value accordingly.
    /// </summary>
    /// <param name="index">Dropdown index.</param>
    private void OnIndexChanged(int index) => Eventful.Value = Values[Mathf.Clamp(index, 0, Values.Length - 1)];
}
