/*
 * Serializable record linking one resource to an assignment and its keyframe sets. A non-empty
 * BucketKey marks it as a prefab resource, and ToString summarises the record with the keyframe
 * count.
 */
using System;
using Newtonsoft.Json;

[Serializable]
public class ArResourceAssignment
{
    public string AssignmentGuid { get; set; }
    public string ResourceGuid { get; set; }
    public string BucketKey { get; set; }
    public string ObjectKey { get; set; }
    public KeyFrameSet[] Keyframes { get; set; }

    [JsonIgnore] public bool IsResourcePrefab => !string.IsNullOrEmpty(BucketKey);

    public override string ToString()
    {
        return nameof(ArResourceAssignment) + "(" + ResourceGuid + ", " + AssignmentGuid + ", " + BucketKey + ", " + ObjectKey + ", " + nameof(Keyframes) + "[" + Keyframes.Length + "])";
    }
}
