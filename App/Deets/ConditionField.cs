/*
 * Carries the data for a condition field: a Condition paired with an integer, held in an eventful
 * value, plus fixed minimum and maximum bounds given at construction.
 */
using UnityEngine;
using TMPro;

namespace Deets
{
    /// <summary>
    /// As a struct, reading it from the eventful value yields a copy, so an edit takes effect only
    /// by assigning a whole new ConditionValue.
    /// </summary>
    public struct ConditionValue
    {
        public Condition Condition { get; set; }
        public int Value { get; set; }

        public ConditionValue(Condition condition, int value)
        {
            this.Condition = condition;
            this.Value = value;
        }
    }

    public class ConditionFieldViewData : IDeetsInteractableData
    {
        public EventfulValue<ConditionValue> ConditionValue { get; } = new EventfulValue<ConditionValue>();

        /// <summary>
        /// Set only at construction; the constructor stores currentValue without comparing it to
        /// these bounds.
        /// </summary>
        public readonly int MinValue;

        public readonly int MaxValue;

        public ConditionFieldViewData(Condition currentCondition, int currentValue, int minValue, int maxValue)
        {
            ConditionValue.Value = new ConditionValue(currentCondition, currentValue);
            MinValue = minValue;
            MaxValue = maxValue;
        }
    }
}
