/*
 * Activates the sub-selection marquee while the project object selection is non-empty and
 * deactivates it when the selection becomes empty. It reacts only to collection changes, so the
 * marquee's state is not set at construction. Dispose detaches the handler.
 */
using System;

public class SubSelectionMarqueeController : IDisposable
{
    public readonly IProjectObjectSelection Selection;
    public readonly SubSelectionMarquee SubSelectionMarquee;

    public SubSelectionMarqueeController(IProjectObjectSelection selection,
        SubSelectionMarquee subSelectionMarquee)
    {
        Selection = selection;
        SubSelectionMarquee = subSelectionMarquee;

        Selection.OnCollectionModified += OnSelectionChanged;
    }

    public void Dispose()
    {
        Selection.OnCollectionModified -= OnSelectionChanged;
    }

    void OnSelectionChanged()
    {
        if (Selection.Count > 0)
        {
            SubSelectionMarquee.Activate();
        }
        else
        {
            SubSelectionMarquee.Deactivate();
        }
    }
}
