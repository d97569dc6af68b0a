/*
 * Describes what the shape tool's pointer ray hit: the kind of element and its index, the hit
 * position and normal, whether it snapped, and a nearby snap candidate.
 */
using System;
using VALVIDEX.Placement;
using UnityEngine;

public struct ShapeToolRaycastHit
{
    public enum TargetType
    {
        None,
        Other, // We hit something else;
        Point,
        Line,
        Face,
    }
    public TargetType type;
    public int index;
    public bool isSnapped;
    public Vector3 position;
    public Vector3 normal;
    /// <summary>
    /// A zero vector means there is no candidate; ShapeToolTargetView hides its marker in that
    /// case.
    /// </summary>
    public Vector3 nearestPosition;

    public ShapeToolRaycastHit(TargetType type, bool isSnapped, int index, Vector3 position, Vector3 normal, Vector3 nearestPositionOffset)
    {
        this.type = type;
        this.isSnapped = isSnapped;
        this.index = index;
        this.position = position;
        this.normal = normal;
        nearestPosition = nearestPositionOffset;
    }

    /// <summary>
    /// Converts only position and normal; nearestPosition is left unchanged.
    /// </summary>
    public void LocalToWorldSpace(Transform transform)
    {
        position = transform.TransformPoint(position);
        normal = transform.TransformDirection(normal);
    }

    public override bool Equals(object obj)
    {
        if (obj is ShapeToolRaycastHit other)
        {
            return Equals(other);
        }

        return false;
    }

    /// <summary>
    /// Equality and the hash ignore isSnapped and nearestPosition, so hits that differ only in
    /// those compare equal.
    /// </summary>
    public bool Equals(ShapeToolRaycastHit other)
    {
        return type == other.type && index == other.index && position == other.position && normal == other.normal;
    }

    public override int GetHashCode()
    {
        return HashCode.Combine(type, index, position, normal);
    }

    public static bool operator ==(ShapeToolRaycastHit a, ShapeToolRaycastHit b)
    {
        return a.Equals(b);
    }
    public static bool operator !=(ShapeToolRaycastHit a, ShapeToolRaycastHit b)
    {
        return !a.Equals(b);
    }

    /// <summary>
    /// No target, with index -1 so it matches no element, and zero vectors.
    /// </summary>
    public static ShapeToolRaycastHit Default => new (TargetType.None, false, -1, default, default, default);
}
