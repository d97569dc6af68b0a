/*
 * Defines the tooltip version event payload: a GUID, an integer version and a string value, sent
 * under the tooltip type and version path. Unlike the other families, the base class builds its
 * own key and wraps itself in a BaseEvent, which subclasses may override.
 */
using System;
using Newtonsoft.Json;
using UnityEngine;

namespace Quanovia.Runtime.Common
{

public abstract class TooltipEventData : IEventData
{
    public const string Type = "tooltip";
    
    [JsonIgnore]
    public abstract string EventPath { get; }
    
    [JsonIgnore]
    public virtual Feature Feature => global::Features.Tooltips;
    
    [JsonIgnore]
    public virtual string EventType => Type;

    public string BuildKey(string projectId, string objectId)
    {
        return IEventExtensions.Join(new[] { objectId, EventType, objectId, EventPath });
    }

    public virtual IEvent BuildEvent(string projectId, string objectId)
    {
        return new BaseEvent(objectId, EventType, objectId, BuildKey(projectId, objectId), this);
    }
    
    public static class Paths
    {
        public const string VersionPath = "version";
    }
}

[Serializable]
public class TooltipVersionData : TooltipEventData
{
    /// <summary>
    /// HideInInspector keeps the GUID out of the Unity inspector while it stays serializable.
    /// </summary>
    [HideInInspector]
    public string       GUID;
    public int          Version;
    public string       Value;

    public override string              EventPath => Paths.VersionPath;
}

}
