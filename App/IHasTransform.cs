using UnityEngine;

/// <summary>
/// Provides access to the transform property in a generic manner.
/// </summary>
public interface IHasTransform
{
    /// <summary>
    /// Exposes the transform without depending on a concrete component type.
    /// </summary>
    Transform transform { get; }
}
