/*
 * Bit flags for hierarchy node operations, where Recursively combines with Expand or Collapse.
 */
using System;

[Flags]
public enum HierarchyNodeOperation
{
    None = 0,
    Expand = 1 << 0,
    Collapse = 1 << 1,
    Recursively = 1 << 2,

    ExpandRecursively = Expand | Recursively,
    CollapseRecursively = Collapse | Recursively,
}
