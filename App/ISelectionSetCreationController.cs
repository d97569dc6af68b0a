/*
 * Creates a selection set; it is disposable, so its owner releases it when done.
 */
using System;

public interface ISelectionSetCreationController : IDisposable
{
    void CreateSelectionSet();
}
