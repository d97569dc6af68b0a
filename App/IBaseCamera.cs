using UnityEngine;

/// <summary>
/// Provides access to the camera property in a generic manner.
/// </summary>
public interface IBaseCamera
{
    /// <summary>
    /// Exposes the camera without depending on a concrete camera type.
    /// </summary>
    Camera Camera { get; }
}
