using System;
using System.Collections.Generic;
using Newtonsoft.Json;

/// <summary>
/// A keyframe of Live As-Built data.
///
/// Contains:
/// <list type="bullet">
/// <item><seealso cref="DateTime"/>, calculated from unix time</item>
/// <item><seealso cref="Progress"/></item>
/// <item><seealso cref="TransformAfter"/></item>
/// <item><seealso cref="TransformBefore"/></item>
/// </list>
/// </summary>
[Serializable]
public struct ResourceKeyFrame : IComparable<ResourceKeyFrame> {
    /// <summary>
    /// An index into the export info list. Identifies the particular
    /// LaBResourceExportBatch object we should use to get batch data
    /// </summary>
    /// <remarks>change serialization name from "BatchIndex" to "BatchId" to prevent conflicts with deserializing old data</remarks>
    [field: JsonProperty("BatchId")]
    private int _batchIndexPlusOne;
    /// <summary>
    /// The real-time this keyframe represents converted from int
    /// </summary>
    [field: JsonProperty("Date")]
    public DateTime DateTime;
    /// <summary>
    /// Signals the reader to interpolate this keyframe
    /// </summary>
    [field: JsonProperty("Lerp")]
    public bool Interpolate;
    /// <summary>
    /// Stored plus one, like the batch field. A missing "Mount" value or a default struct leaves 0,
    /// which reads back as ParentIndex -1.
    /// </summary>
    [field: JsonProperty("Mount")]
    private int _parentIndexPlusOne;
    /// <summary>
    /// The progress to display this resource at.
    /// Negative progress removes the resource.
    /// </summary>
    [field: JsonProperty("Progress")]
    public float Progress;
    /// <summary>
    /// The transform before lerping, if Lerp is true
    /// </summary>
    [field: JsonProperty("TraB")]
    public VbTransform TransformBefore;
    /// <summary>
    /// The transform after lerping, if Lerp is true
    /// </summary>
    [field: JsonProperty("TraA")]
    public VbTransform TransformAfter;
    /// <summary>
    /// The key-value pairs to apply to this Resource when viewed
    /// </summary>
    [field: JsonProperty("Anim")]
    public Dictionary<string, float> AnimationKeys;

    /// <summary>
    /// An index into the mount info list. Identifies the particular
    /// EquipmentMount object we should use to create the link
    /// </summary>
    [JsonIgnore]
    public int ParentIndex {
        // Example: a stored 0 gives -1 and a stored 3 gives 2.
        get => _parentIndexPlusOne - 1;
        set => _parentIndexPlusOne = value + 1;
    }

    /// <summary>
    /// Stored offset by one, so BatchIndex 3 serializes as "BatchId": 4. A frame with no "BatchId"
    /// reads as BatchIndex -1, and IsValid rejects it.
    /// </summary>
    [JsonIgnore]
    public int BatchIndex {
        get => _batchIndexPlusOne - 1;
        set => _batchIndexPlusOne = value + 1;
    }

    /// <summary>
    /// Get/Set the interpolated transform.
    /// When getting, it returns <see cref="TransformAfter"/>
    /// When setting, it sets <see cref="TransformAfter"/> and <see cref="TransformBefore"/> to the value given
    /// </summary>
    [JsonIgnore]
    public VbTransform InterpolatedTransform {
        get => TransformAfter;
        // Writing both keeps a non-interpolated frame consistent: before and after hold the same
        // transform.
        set => TransformAfter = TransformBefore = value;
    }

    /// <summary>
    /// Are the fields of this object in a valid state?
    /// </summary>
    [JsonIgnore]
    public readonly bool IsValid =>
        BatchIndex >= 0 &&
        DateTime != default &&
        TransformBefore.IsValid &&
        TransformAfter.IsValid &&
        float.IsFinite(Progress);

    /// <summary>
    /// Leaves BatchIndex at -1, so IsValid stays false until a batch is assigned.
    /// </summary>
    public ResourceKeyFrame(
        DateTime dateTime, bool interpolate,
        VbTransform transform, Dictionary<string, float> animationKeys,
        int parentIndex = -1, float progress = 0f
    ) {
        // A struct constructor must assign every field. Here 0 means "no batch" (BatchIndex -1).
        _batchIndexPlusOne = 0;
        DateTime = dateTime;
        Interpolate = interpolate;
        TransformAfter = TransformBefore = transform;
        AnimationKeys = animationKeys;
        _parentIndexPlusOne = parentIndex + 1;
        Progress = progress;
    }

    public ResourceKeyFrame(
        int batchIndex, DateTime dateTime, bool interpolate,
        VbTransform transformAfter, VbTransform transformBefore, float progress,
        Dictionary<string, float> animationKeys, int parentIndex
    ) {
        // The stored form is the index plus one, so batchIndex -1 stores 0.
        _batchIndexPlusOne = batchIndex + 1;
        DateTime = dateTime;
        Interpolate = interpolate;
        TransformAfter = transformAfter;
        TransformBefore = transformBefore;
        Progress = progress;
        AnimationKeys = animationKeys;
        _parentIndexPlusOne = parentIndex + 1;
    }

    /// <summary>
    /// Orders by time alone. Frames at the same time compare as 0 whatever their other fields hold.
    /// </summary>
    public readonly int CompareTo(ResourceKeyFrame other) => DateTime.CompareTo(other.DateTime);

    /// <summary>
    /// Copying the struct would share the animation dictionary, so it is copied separately to keep
    /// edits to the clone out of this frame.
    /// </summary>
    public readonly ResourceKeyFrame Clone() {
        ResourceKeyFrame copy = this;
        copy.AnimationKeys = AnimationKeys.ToDictionaryCopy();
        return copy;
    }

    public override readonly string ToString() {
        return nameof(ResourceKeyFrame) + "(" +
               "Batch=" + BatchIndex + ", " +
               "Date=" + DateTime + ", " +
               "Lerp=" + Interpolate + ", " +
               "Parent=" + ParentIndex + ", " +
               "Progress=" + Progress + ", " +
               "TraB=" + TransformBefore + ", " +
               "TraA=" + TransformAfter + ", " +
               "Anim=" + AnimationKeys?.Count + ")";
    }

    public override readonly bool Equals(object obj) {
        if (obj is ResourceKeyFrame resourceKeyFrame) return Equals(resourceKeyFrame);

        return false;
    }

    /// <summary>
    /// Leaves out batch index and progress. Frames that differ only in those fields count as equal.
    /// The animation keys are compared by contents.
    /// </summary>
    public readonly bool Equals(ResourceKeyFrame other) =>
        DateTime == other.DateTime &&
        Interpolate == other.Interpolate &&
        TransformAfter == other.TransformAfter &&
        TransformBefore == other.TransformBefore &&
        _parentIndexPlusOne == other._parentIndexPlusOne &&
        AnimationKeys.ContentsAreEqual(other.AnimationKeys);

    public override readonly int GetHashCode() => HashCode.Combine(
        DateTime, Interpolate,
        TransformAfter, TransformBefore,
        _parentIndexPlusOne);

    /// <summary>
    /// A default keyframe which holds no information and is not valid.
    /// </summary>
    public static ResourceKeyFrame Default => new() { Interpolate = true };
}
