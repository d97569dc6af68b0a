using StarterAssets;
using UnityEngine;

/// <summary>
/// Marker interface so the character component can be bound and injected separately from the car.
/// </summary>
public interface IInteractiveCharacter : IInteractive { }

/// <summary>
/// Class for representing the character prefab in interactive mode.
/// </summary>
public class InteractiveCharacter : Interactive, IInteractiveCharacter
{
    /// <summary>
    /// Gets the ThirdPersonController component of the character.
    /// </summary>
    [field: SerializeField] 
    public ThirdPersonController ThirdPersonController { get; private set; }

    /// <inheritdoc />
    public override void InvertMouseY(bool isInverted)
    {
        // Invert the camera control based on the input
        ThirdPersonController.InvertCamera = isInverted;
    }

    /// <inheritdoc />
    protected override void LockMovement(bool locked)
    {
        // Enable or disable the character's movement based on the input
        ThirdPersonController.IsMovementEnabled = !locked;
    }
}
