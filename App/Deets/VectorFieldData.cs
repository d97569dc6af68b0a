/*
 * Holds the named numbers shown by a vector field, with their display and parsing rules. Each
 * NamedNumber formats its value with a .NET format string when UnitsDecimalPlaces is negative,
 * otherwise as a localised distance, and shows NaN as the mixed marker. Edited text comes back
 * through OnTextChanged, which parses it the same way. It hands the result, or NaN when parsing
 * fails or the text is mixed, to the number's callback. VectorFieldData groups the numbers in an
 * eventful list with flags for interactivity and grid colouring.
 */
using System;
using UnityEngine;

namespace Deets
{
    public class NamedNumber : IEquatable<NamedNumber>
    {
        /// <summary>
        /// Used by OptionalUnitsDecimalPlaces when no count is given.
        /// </summary>
        public const int DefaultUnitsDecimalPlaces = 5;
        
        private const string MixedString = "~";

        public readonly string Name;

        public readonly double Value;
        
        public readonly Action<double> OnValueChanged;
        
        public readonly string DisplayStringFormat;
        
        /// <summary>
        /// Negative selects plain numeric formatting; zero or more selects localised distance
        /// display with that many decimals.
        /// </summary>
        public readonly int UnitsDecimalPlaces;

        public string ValueDisplayString =>
            double.IsNaN(Value)
                ? MixedString
                : UnitsDecimalPlaces < 0
                    ? Value.ToString(DisplayStringFormat)
                    : LocalisationUnits.Displaying.DisplayDistance(Value, UnitsDecimalPlaces);

        public NamedNumber(
            string name,
            double value,
            Action<double> onValueChanged,
            string displayStringFormat = "",
            int unitsDecimalPlaces = -1)
        {
            Name = name;
            Value = value;
            OnValueChanged = onValueChanged;
            DisplayStringFormat = displayStringFormat;
            UnitsDecimalPlaces = unitsDecimalPlaces;
        }

        public override bool Equals(object obj) => obj is NamedNumber other && Equals(other);

        /// <summary>
        /// Only Name and Value count; the callback and formatting are ignored. Since NaN never
        /// equals NaN, a number holding NaN is not equal even to itself.
        /// </summary>
        public bool Equals(NamedNumber other) => Name == other.Name && Value == other.Value;

        public override int GetHashCode() => HashCode.Combine(Name, Value);

        public static bool operator ==(NamedNumber a, NamedNumber b) => a.Equals(b);

        public static bool operator !=(NamedNumber a, NamedNumber b) => !a.Equals(b);

        /// <summary>
        /// Parsing follows the display mode, so text shown as a localised distance is read back
        /// with the localised parser.
        /// </summary>
        public void OnTextChanged(MixedValue<string> mixed)
        {
            if (OnValueChanged == null)
                return;

            double value;
            if (mixed.TryGetValue(out string text))
            {
                if (UnitsDecimalPlaces >= 0)
                {
                    if (!LocalisationUnits.Parsing.TryParseLocalised(text, out value))
                        value = double.NaN;
                }
                else if (!double.TryParse(text, out value))
                {
                    value = double.NaN;
                }
            }
            else
            {
                value = double.NaN;
            }
            
            OnValueChanged.Invoke(value);
        }

        /// <summary>
        /// Example: (true) gives 5 and (false) gives -1, which selects plain formatting.
        /// </summary>
        public static int OptionalUnitsDecimalPlaces(bool condition, int unitsDecimalPlaces = DefaultUnitsDecimalPlaces) =>
            condition ? unitsDecimalPlaces : -1;
    }
    
    public class VectorFieldData : IDeetsInteractableData
    {
        public void SetValues(params NamedNumber[] values) => Values.SetContents(values, true);

        public EventfulList<NamedNumber> Values { get; } = new EventfulList<NamedNumber>();
        
        /// <summary>
        /// Implements the interface's flag with a value that starts true.
        /// </summary>
        public EventfulValue<bool> DataIsInteractable { get; } = new EventfulValue<bool>(true);

        /// <summary>
        /// Starts false; while it is true, VectorFieldView colours its first three inputs by axis.
        /// </summary>
        public EventfulValue<bool> GridVisualOverride { get; } = new EventfulValue<bool>(false);
    }
}
