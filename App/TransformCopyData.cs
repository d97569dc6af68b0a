/*
 * Holds a copied position and/or rotation in the shared Clipboard<TransformCopyData> and reads it
 * back filtered to what the caller wants. Copy stores null for any part whose flag is not set in
 * the mode. The GetData overloads work on a copy of the stored struct and null out the parts that
 * the mode excludes or that were recorded in another coordinate space, so the clipboard itself
 * stays unchanged.
 */
using UnityEngine;
using UnityEngine.Events;

public struct TransformCopyData
{
    public TransformInspectorValue? Position;
    public TransformInspectorValue? Rotation;

    public static TransformCopyData Clipboard
    {
        get => global::Clipboard<TransformCopyData>.Data;
        set => global::Clipboard<TransformCopyData>.Data = value;
    }

    public static void Copy(TransformCopyMode copyMode, TransformInspectorValue position, TransformInspectorValue rotation)
    {
        var data = new TransformCopyData();
        // Each part is tested against its own bit, so a mode carrying only the Position bit leaves
        // Rotation null in the stored data.
        data.Position = (copyMode & TransformCopyMode.Position) == 0 ? (TransformInspectorValue?)null : position;
        data.Rotation = (copyMode & TransformCopyMode.Rotation) == 0 ? (TransformInspectorValue?)null : rotation;

        Clipboard = data;
    }

    public static TransformCopyData GetData(TransformCopyMode copyMode)
    {
        TransformCopyData copyBuffer;
        copyBuffer = Clipboard;

        if ((copyMode & TransformCopyMode.Position) == 0)
        {
            copyBuffer.Position = null;
        }

        if ((copyMode & TransformCopyMode.Rotation) == 0)
        {
            copyBuffer.Rotation = null;
        }

        return copyBuffer;
    }

    public static TransformCopyData GetData(CoordinateSpaces requiredCoordinateSpace)
    {
        TransformCopyData copyBuffer;
        copyBuffer = Clipboard;

        // A part recorded in a different coordinate space is dropped, not converted: for example,
        // a Grid position requested in Coordinates space comes back null.
        if (copyBuffer.Position != null && copyBuffer.Position.Value.Space != requiredCoordinateSpace)
        {
            copyBuffer.Position = null;
        }

        if (copyBuffer.Rotation != null && copyBuffer.Rotation.Value.Space != requiredCoordinateSpace)
        {
            copyBuffer.Rotation = null;
        }

        return copyBuffer;
    }

    public static TransformCopyData GetData(TransformCopyMode copyMode, CoordinateSpaces requiredCoordinateSpace)
    {
        var copyBuffer= GetData(copyMode);

        if (copyBuffer.Position != null && copyBuffer.Position.Value.Space != requiredCoordinateSpace)
        {
            copyBuffer.Position = null;
        }

        if (copyBuffer.Rotation != null && copyBuffer.Rotation.Value.Space != requiredCoordinateSpace)
        {
            copyBuffer.Rotation = null;
        }

        return copyBuffer;
    }
}
