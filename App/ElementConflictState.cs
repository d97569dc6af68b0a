/*
 * Conflict filter states; the Description attribute gives NotConflicting its spaced display label.
 */
using System.ComponentModel;

public enum ElementConflictState
{
    Any = 0,
    Conflicting = 1,
    [Description("Not Conflicting")]
    NotConflicting = 2,
}
