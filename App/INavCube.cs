/*
 * Shares a static rotation callback for the navigation cube.
 */
using System;
using Unity.Mathematics;

public interface INavCube
{
    /// <summary>
    /// Starts as an empty lambda, so invoking it before any handler is added is not a null call.
    /// </summary>
    public static Action<quaternion> OnUniverseRotation = x => { };

}
