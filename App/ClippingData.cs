/*
 * Immutable pair of a clipping plane's point and its normal direction.
 */
using UnityEngine;

public readonly struct ClippingData
{
    public Vector3 Position { get; }
    public Vector3 Direction { get; }

    public ClippingData(Vector3 position, Vector3 direction)
    {
        Position = position;
        Direction = direction;
    }
}
