/*
 * Declares a GUID-identified tooltip with text, indexed versions counted by VersionCount, and a
 * new-version callback.
 */
using Quanovia.Runtime.Common;
using System;

public interface IPersistentHoverTooltip
{
    string GUID { get; }

    int VersionCount { get; }
    string Text { get; }
    string this[int index] { get; }
    Action<TooltipVersionData> OnNewVersion { get; }
}
