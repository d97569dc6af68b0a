/*
 * Null-tolerant reads of a view's value: a missing view yields default, and a MixedValue view
 * yields the result of the mixed value's own ValueOrDefault.
 */
namespace Deets
{
    public static class FieldViewExtensions
    {
        public static T ValueOrDefault<T>(this IFieldView<T> field)
        {
            return field == null ? default : field.Value;
        }

        public static T MixedValueOrDefault<T>(this IFieldView<MixedValue<T>> field)
        {
            return field == null ? default : field.Value.ValueOrDefault();
        }
    }
}
