using System;

/// <summary>
/// The shared set of everything the user has selected.
/// </summary>
public interface ISelection : IEventfulHashSet<ISelectable>, IDisposable
{
}
