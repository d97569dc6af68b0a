/*
 * Defines the serialised payloads for visualisation events. The abstract base carries task and
 * programme identity and builds event keys. The Set payload carries display settings and the
 * Delete payload carries a flag. Members marked JsonIgnore are derived from the subclass and are
 * not serialised. EventPath comes from Paths, so Set and Delete keys differ only in their last
 * segment.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

public abstract class BimLinkVisualisationEventData : IEventData
{
    public const string Type = "visualisation";
    
    public int TaskId = int.MinValue;
    public string ProgrammeId = string.Empty;
    
    [JsonIgnore]
    public abstract string EventPath { get; }
    [JsonIgnore]
    public virtual Feature Feature => Features.Materials;
    [JsonIgnore]
    public virtual string EventType => Type;

    /// <summary>
    /// objectId is not used. The key repeats TaskId. For example, projectId "p", ProgrammeId "g",
    /// TaskId 7 on a Set payload joins "p", "programme", "g", "task", 7, "visualisation", 7, "set".
    /// </summary>
    public virtual string BuildKey(string projectId, string objectId) => IEventExtensions.Join(projectId, "programme", ProgrammeId, "task", TaskId, EventType, TaskId, EventPath);

    [JsonIgnore]
    public string EventBaseKey => IEventExtensions.Join("programme", "task", EventType, EventPath);

    public static class Paths
    {
        public const string Set = "set";
        public const string Delete = "delete";
    }
}

/// <summary>
/// Data used to describe what preference to show on a given Programme Task ID.
/// MATERIAL & BEHAVIOUR: should be appropriate for the linked Material and/or TaskIfcBehaviourType.
/// </summary>
public class BimLinkVisualisationSetData : BimLinkVisualisationEventData
{
    public float TaskDuration = 1;

    // Material Visuals
    public bool Dither = true;
    public BimLinkVisualisationColorMode ColorMode;
    public VBColor32 StartColor = VBColor32.White;
    public VBColor32 EndColor = VBColor32.White;
    
    public VbVector3d EffectVector;
    
    // Behaviour Display
    public BimLinkVisualisationStyle Style;
    /// <summary>
    /// CvsTask.Setup looks this up by the full model name. A hit replaces EffectVector for that
    /// model only.
    /// </summary>
    public Dictionary<string, VbVector3d> BimToEffectVector = new Dictionary<string, VbVector3d>();
    
    // Accounted for in Set Event
    public bool Deleted;
    
    [JsonIgnore]
    public override string EventPath => Paths.Set;

    /// <summary>
    /// Copies every field except Deleted, which stays false. The clone gets its own dictionary
    /// instance, so adding or removing entries on it leaves the source map unchanged.
    /// </summary>
    public BimLinkVisualisationSetData Clone()
    {
        return new BimLinkVisualisationSetData
        {
            TaskId = TaskId,
            ProgrammeId = ProgrammeId,
            
            Style = Style,
            TaskDuration = TaskDuration,
            Dither = Dither,
            ColorMode = ColorMode,
            StartColor = StartColor,
            EndColor = EndColor,
            EffectVector = EffectVector,
            
            BimToEffectVector = new Dictionary<string, VbVector3d>(BimToEffectVector)
        };
    }

    // Equality
    public override bool Equals(object obj) => Equals(obj as BimLinkVisualisationSetData);
    
    /// <summary>
    /// Compares display fields only. TaskId, ProgrammeId, BimToEffectVector and Deleted are
    /// ignored, so settings for two different tasks that look the same are equal.
    /// </summary>
    public bool Equals(BimLinkVisualisationSetData other)
	{
		if (other == null)
            return false;
            
		return Style == other.Style &&
		       TaskDuration == other.TaskDuration &&
		       Dither == other.Dither &&
		       ColorMode == other.ColorMode &&
		       StartColor.Equals(other.StartColor) &&
		       EndColor.Equals(other.EndColor) &&
		       EffectVector.Equals(other.EffectVector);
	}
    
    /// <summary>
    /// Combines exactly the fields Equals compares, so equal objects hash equally.
    /// </summary>
    public override int GetHashCode() => HashCode.Combine(Style, TaskDuration, Dither, ColorMode, StartColor, EndColor, EffectVector);
    
    public override string ToString()
    {
        return $"Style: {Style}, TaskDuration: {TaskDuration}, " +
               $"Dither: {Dither}, ColorMode: {ColorMode}, StartColor: {StartColor}, EndColor: {EndColor}, " +
               $"EffectVector: {EffectVector}";
    }
}

public class BimLinkVisualisationDeleteData : BimLinkVisualisationEventData
{
    public bool Deleted;
    
    [JsonIgnore]
    public override string EventPath => Paths.Delete;

    public BimLinkVisualisationDeleteData() { }

    public BimLinkVisualisationDeleteData(bool deleted)
    {
        Deleted = deleted;
    }
}
