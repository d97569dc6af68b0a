/*
 * Disposable holder of the current colour sheet, raising an event when the sheet changes.
 */
using System;

public interface IThemeController : IDisposable
{
    event Action OnSheetChanged;

    TBColourSheet CurrentColourSheet { get; }
}
