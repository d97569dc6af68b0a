using Cinemachine;
using UnityEngine;

/// <summary>
/// Marker interface so the car component can be bound and injected separately from the character.
/// </summary>
public interface IInteractiveCar : IInteractive { }

    /// <summary>
    /// Class for representing the car prefab in interactive mode.
    /// </summary>
    public class InteractiveCar : Interactive, IInteractiveCar
    {
        /// <summary>
        /// Gets the Cinemachine component of the car.
        /// </summary>
        [field: SerializeField] 
        public CinemachineFreeLook Cinemachine { get; private set; }

        /// <summary>
        /// Gets the Rigidbody component of the car.
        /// </summary>
        [field: SerializeField] 
        public Rigidbody Rigidbody { get; private set; } 

        /// <inheritdoc />
        public override void InvertMouseY(bool isInverted)
        {
            // Invert the Y-axis of the Cinemachine camera based on the input
            Cinemachine.m_YAxis.m_InvertInput = !isInverted;
        }

        /// <inheritdoc />
        protected override void LockMovement(bool locked)
        {
            // Set the car's Rigidbody to be kinematic or not based on the input
            Rigidbody.isKinematic = locked;
        }
    }
