using System;
using UnityEngine.Serialization;

/// <summary>
/// Shared state and events between the menu toggles, drop zone and interactive menu controller.
/// </summary>
public interface IInteractiveMenuData
{
    /// <summary>
    /// Gets a value indicating whether interactive mode is active.
    /// </summary>
    EventfulValue<bool> InteractiveModeActive { get; }

    /// <summary>
    /// Invoked when an interactive is clicked.
    /// </summary>
    event Action<InteractiveToggle> OnInteractiveClicked;

    /// <summary>
    /// Invoked when an interactive is dropped in the scene.
    /// </summary>
    event Action<InteractiveToggle, VbTransform> OnInteractiveDropped;

    /// <summary>
    /// Invoked when interactive toggle should be reset to off.
    /// </summary>
    event Action OnResetToggles;

    /// <summary>
    /// Triggers the <see cref="OnInteractiveClicked"/> event.
    /// </summary>
    void InteractiveClicked(InteractiveToggle interactive);

    /// <summary>
    /// Triggers the <see cref="OnInteractiveDropped"/> event.
    /// </summary>
    void InteractiveDropped(InteractiveToggle interactive, VbTransform vbTransform);


    /// <summary>
    /// Triggers the <see cref="OnResetToggles"/> event.
    /// </summary>
    void ResetToggles();
}
/// <inheritdoc cref="IInteractiveMenuData"/>
public class InteractiveMenuData : IInteractiveMenuData
{
    /// <inheritdoc />
    public EventfulValue<bool> InteractiveModeActive { get; } = new();

    /// <inheritdoc />
    public event Action OnResetToggles;

    /// <inheritdoc />
    public event Action<InteractiveToggle> OnInteractiveClicked;

    /// <inheritdoc />
    public event Action<InteractiveToggle, VbTransform> OnInteractiveDropped;

    /// <inheritdoc />
    public void InteractiveClicked(InteractiveToggle interactive)
        => OnInteractiveClicked?.Invoke(interactive);

    /// <inheritdoc />
    public void InteractiveDropped(InteractiveToggle interactive, VbTransform vbTransform)
        => OnInteractiveDropped?.Invoke(interactive, vbTransform);

    /// <inheritdoc />
    public void ResetToggles()
        => OnResetToggles?.Invoke();
}
