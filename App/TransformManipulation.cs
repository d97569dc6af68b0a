/*
 * Reads and writes a Unity transform's position and rotation in one of two spaces. Grid uses
 * Unity's world position and Euler angles. Coordinates uses latitude, longitude, altitude and
 * pitch, heading, roll, read through From(). Any space other than Grid is handled as Coordinates.
 * Each setter treats a NaN component as "keep the current value", so a caller can change one axis
 * by passing NaN for the others.
 */
using UnityEngine;

public static class TransformManipulation
{
    public static void GetPositionAndRotation(Transform transform, CoordinateSpaces type, out VbVector3d position, out VbVector3d rotation)
    {
        switch (type)
        {
            case CoordinateSpaces.Grid:
                position = GetGridPosition(transform);
                rotation = GetGridRotation(transform);
                break;
            case CoordinateSpaces.Coordinates:
            default:
                position = GetCoordinatesPosition(transform);
                rotation = GetCoordinatesRotation(transform);
                break;
        }
    }

    #region Getters

    public static VbVector3d GetCoordinatesPosition(Transform transform)
    {
        var latLonAlt = transform.From().Position;
        // Packed as x = latitude, y = longitude, z = altitude; SetCoordinatesPosition expects the
        // same order.
        return new VbVector3d(latLonAlt.Latitude, latLonAlt.Longitude, latLonAlt.Altitude);
    }

    public static VbVector3d GetCoordinatesRotation(Transform transform)
    {
        var pitchHeadingRollDegrees = transform.From().Rotation;
        // Packed as x = pitch, y = heading, z = roll; SetCoordinatesRotation expects the same
        // order.
        return new VbVector3d(pitchHeadingRollDegrees.Pitch, pitchHeadingRollDegrees.Heading, pitchHeadingRollDegrees.Roll);
    }


    public static VbVector3d GetGridPosition(Transform transform)
    {
        return transform.position.ToVbVector3d();
    }

    public static VbVector3d GetGridRotation(Transform transform)
    {
        return transform.eulerAngles.ToVbVector3d();
    }

    #endregion

    #region Setters

    /// <summary>
    /// Only one value is written, chosen by setPosition; the other argument is ignored.
    /// </summary>
    public static void SetPositionOrRotation(Transform transform, CoordinateSpaces space, VbVector3d position, VbVector3d rotation, bool setPosition)
    {
        if (setPosition)
            SetPosition(transform, space, position);
        else
            SetRotation(transform, space, rotation);
    }

    /// <summary>
    /// Position is set before rotation, and each may use its own space.
    /// </summary>
    public static void SetPositionAndRotation(Transform transform, CoordinateSpaces posSpace, VbVector3d position, CoordinateSpaces rotSpace, VbVector3d rotation)
    {
        SetPosition(transform, posSpace, position);
        SetRotation(transform, rotSpace, rotation);
    }

    public static void SetPosition(Transform transform, CoordinateSpaces space, VbVector3d position)
    {
        switch (space)
        {
            case CoordinateSpaces.Grid:
                SetGridPosition(transform, position);
                break;
            case CoordinateSpaces.Coordinates:
            default:
                SetCoordinatesPosition(transform, position);
                break;
        }
    }

    public static void SetRotation(Transform transform, CoordinateSpaces space, VbVector3d rotation)
    {
        switch (space)
        {
            case CoordinateSpaces.Grid:
                SetGridRotation(transform, rotation);
                break;
            case CoordinateSpaces.Coordinates:
            default:
                SetCoordinatesRotation(transform, rotation);
                break;
        }
    }


    public static void SetCoordinatesPosition(Transform transform, VbVector3d value)
    {
        var latLonAlt = transform.From().Position;

        if (double.IsNaN(value.x)) value.x = latLonAlt.Latitude;
        if (double.IsNaN(value.y)) value.y = latLonAlt.Longitude;
        if (double.IsNaN(value.z)) value.z = latLonAlt.Altitude;

        // VbPosition takes longitude first, so x and y swap here: (51.5, -0.1, 20) becomes
        // VbPosition(-0.1, 51.5, 20).
        new VbPosition(value.y, value.x, value.z).Apply(transform, true);
    }

    public static void SetCoordinatesRotation(Transform transform, VbVector3d value)
    {
        var pitchHeadingRollDegrees = transform.From().Rotation;

        if (double.IsNaN(value.x)) value.x = pitchHeadingRollDegrees.Pitch;
        if (double.IsNaN(value.y)) value.y = pitchHeadingRollDegrees.Heading;
        if (double.IsNaN(value.z)) value.z = pitchHeadingRollDegrees.Roll;

        // The same swap applies to rotation: heading is passed first, then pitch, then roll.
        new VbRotation(value.y, value.x, value.z).Apply(transform, true);
    }

    public static void SetGridPosition(Transform transform, VbVector3d value)
    {
        var position = transform.position;

        // Example: value (NaN, 5, NaN) on a transform at (1, 2, 3) sets the position to (1, 5, 3).
        if (double.IsNaN(value.x)) value.x = position.x;
        if (double.IsNaN(value.y)) value.y = position.y;
        if (double.IsNaN(value.z)) value.z = position.z;

        value.ToVector3().ToVbPosition().Apply(transform, true);
    }

    public static void SetGridRotation(Transform transform, VbVector3d value)
    {
        // The filled-in Euler angles become a quaternion. That quaternion is converted to a
        // rotation at the transform's current universe position, so the result depends on where
        // the object is.
        var eulerAngles = transform.eulerAngles;

        if (double.IsNaN(value.x)) value.x = eulerAngles.x;
        if (double.IsNaN(value.y)) value.y = eulerAngles.y;
        if (double.IsNaN(value.z)) value.z = eulerAngles.z;

        ((Unity.Mathematics.quaternion)Quaternion.Euler(value.ToVector3())).ToVbRotation(transform.position.ToUniversePosition()).Apply(transform, true);
    }

    #endregion
}
