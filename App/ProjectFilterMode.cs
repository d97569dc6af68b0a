/*
 * Nested flags: Low is 1, Medium is 2|1 = 3 and High is 4|3 = 7, so each higher level contains the
 * lower ones.
 */
using System;
using System.ComponentModel;

[Flags]
public enum ProjectFilterMode
{
    None = 0,
    [Description("Low Performance")] LowPerformance = 1 << 0,
    [Description("Medium Performance")] MedPerformance = 1 << 1 | LowPerformance,
    [Description("High Performance")] HighPerformance = 1 << 2 | MedPerformance
}
