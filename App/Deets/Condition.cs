/*
 * Five comparison operators, each with a Description attribute for display text. The implicit
 * values run 0 to 4 in declared order.
 */
using System.ComponentModel;

namespace Deets
{
    public enum Condition
    {
        [Description("Less Than")]
        LessThan,
        [Description("Less Than or Equal")]
        LessThanOrEqual,
        [Description("Equal")]
        Equal,
        [Description("Greater Than or Equal")]
        GreaterThanOrEqual,
        [Description("Greater Than")]
        GreaterThan
    }
}
