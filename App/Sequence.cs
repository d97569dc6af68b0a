/*
 * Holds one sequence: its identity, who created it and when, display flags, and three time-keyed
 * keyframe lists for position, rotation and project time.
 */
using System;
using UnityEngine;

public class Sequence : ISelectable {
    public string creatorId;
    public string creationTimestamp;
    /// <summary>
    /// When the stored string parses, it is shown with the short general "g" pattern of the current
    /// culture; otherwise the raw string is returned unchanged.
    /// </summary>
    public string ReadableCreationTimestamp {
        get {
            bool parsed = DateTime.TryParse(creationTimestamp, out var result);
            return parsed
                ? result.ToString("g")
                : creationTimestamp;
        }
    }
    public string guid;
    public string name;
    public bool exportTimelineEnabled;
    public Texture2D icon;
    public bool cameraTrackEnabled = true;
    /// <summary>
    /// Each keyframe list is constructed with DateTimeTrim.Second.
    /// </summary>
    public KeyFrameList<PositionKeyFrame> Positions = new KeyFrameList<PositionKeyFrame>(DateTimeTrim.Second);
    public KeyFrameList<RotationKeyFrame> Rotations = new KeyFrameList<RotationKeyFrame>(DateTimeTrim.Second);
    public KeyFrameList<ProjectTimeKeyFrame> ProjectTimes = new KeyFrameList<ProjectTimeKeyFrame>(DateTimeTrim.Second);

    /// <summary>
    /// True as soon as any one of the three lists holds a keyframe.
    /// </summary>
    public bool HasKeyFrames => Positions.Count != 0 || Rotations.Count != 0 || ProjectTimes.Count != 0;

    public string SelectableName => name;
    public string SelectableType => "Sequence";
}
