/*
 * Holds a ground position together with per-object lists of indices, offsets and rotations, plus a
 * list of marker offsets. The copy constructor fills the new instance's own lists, so adding or
 * removing items on either instance leaves the other's lists unchanged.
 */
using System.Collections.Generic;

public class ArGroundPosition {
    /// <summary>
    /// True when exactly one of the index and rotation lists has entries, for example three indices
    /// with no rotations; both empty or both filled gives false.
    /// </summary>
    public bool IsMissingObjectRotations => objectIndices.IsNullOrEmpty() != objectRotations.IsNullOrEmpty();

    public VbPosition position = VbPosition.NaN;
    public readonly List<string> objectIndices = new();
    public readonly List<VbVector3> objectOffsets = new();
    public readonly List<VbQuaternion> objectRotations = new();
    public readonly List<VbVector3> markerOffsets = new();

    public ArGroundPosition() {
    }

    public ArGroundPosition(VbPosition position) {
        this.position = position;
    }

    public ArGroundPosition(ArGroundPosition copyFrom) {
        position = copyFrom.position;
        objectIndices.AddRange(copyFrom.objectIndices);
        objectOffsets.AddRange(copyFrom.objectOffsets);
        objectRotations.AddRange(copyFrom.objectRotations);
        markerOffsets.AddRange(copyFrom.markerOffsets);
    }
}

public static class ArGroundPositionExtensions {
    /// <summary>
    /// A null instance counts as invalid instead of throwing; otherwise the position's own validity
    /// decides.
    /// </summary>
    public static bool IsValid(this ArGroundPosition data) => data != null && data.position.IsValid;
}
