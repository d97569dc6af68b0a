/// <summary>
/// Narrows the general selection to interactive toggles; the implementation only passes the shared
/// selection to its typed base.
/// </summary>
public interface IInteractiveModeSelection : ITypedSelection<InteractiveToggle> { }

/// <inheritdoc cref="IInteractiveModeSelection"/>
public class InteractiveModeSelection : TypedSelection<InteractiveToggle>, IInteractiveModeSelection
{
    public InteractiveModeSelection(ISelection selection)
        : base(selection) { }
}
