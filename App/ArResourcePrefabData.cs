using System;

/// <summary>
/// Represents a resource from S3 that is animated with the ArTasks.
/// Visibility, position and rotation are handled with the keyframe system per task.
/// </summary>
[Serializable]
public class ArResourcePrefabData
{
    public string ObjectKey { get; set; } // Key in the GLB cache bucket
    /// <summary>
    /// Absent in older data, so it reads as 0.
    /// </summary>
    public int Version { get; set; } = 0; // Prefab data version, increment when data repair is needed

    public PivotMode PivotMode { get; set; }
    public VbVector3 PivotOffset { get; set; }
    public VbVector3 LocalPivotPosition { get; set; }
    /// <summary>
    /// Defaults to identity, so data without a rotation applies none.
    /// </summary>
    public VbQuaternion LocalPivotRotation { get; set; } = VbQuaternion.Identity;

    public override string ToString()
    {
        return "ArResourcePrefabData(" +
               ObjectKey + ", " +
               $"{Version}, " +
               $"{PivotMode}, " +
               $"{PivotOffset}, " +
               $"{LocalPivotPosition}, " +
               $"{LocalPivotRotation})";
    }
}
