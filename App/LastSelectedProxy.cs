/*
 * Holds the T proxy of whichever selectable was most recently added to the selection and yields
 * one. Items that yield no T are ignored, and removals leave Value and Source as they are.
 */
using System;

public class LastSelectedProxy<T> : EventfulValue<T>, ILastSelectedProxy<T>, IDisposable
{
    public ISelection Selection { get; }
    public ISelectable Source { get; private set; }
    /// <summary>
    /// Lets callers check whether the remembered Source is still in the selection, since removals
    /// do not reset Value.
    /// </summary>
    public bool IsSourceSelected => Selection.Contains(Source);

    public LastSelectedProxy(ISelection selection)
    {
        Selection = selection;
        Selection.OnItemAdded += OnSelect;
    }

    /// <summary>
    /// Detaches from OnItemAdded; without this call the selection keeps this proxy alive.
    /// </summary>
    public virtual void Dispose()
    {
        Selection.OnItemAdded -= OnSelect;
    }

    void OnSelect(ISelectable selectable)
    {
        if (selectable.TryGetProxy<T>(out var item))
        {
            Source = selectable;
            Value = item;
        }
    }
}
