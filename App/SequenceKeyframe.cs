/*
 * Provides selectable keyframe items for the sequence timeline: a base class with a normalized
 * view position and a time, and two subclasses that change only the display names.
 */
using System;

public class SequenceKeyframe : ISelectable {
    /// <summary>
    /// SequencesView rewrites this whenever the visible window moves, so it is valid only for the
    /// current ViewBounds.
    /// </summary>
    public float ViewPos { get; set; }
    public DateTime DateTime { get; set; }
    public virtual string SelectableName => "Sequence Keyframe";
    public virtual string SelectableType => "Sequence Keyframe";
}

public class SequenceProjectTimeKeyframe : SequenceKeyframe {
    public override string SelectableName => "Project Time Keyframe";
    public override string SelectableType => "Project Time Keyframe";
}

public class SequenceCameraKeyframe : SequenceKeyframe {
    public override string SelectableName => "Camera Keyframe";
    public override string SelectableType => "Camera Keyframe";
}
