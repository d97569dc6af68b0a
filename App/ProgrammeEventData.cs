/*
 * Base of all programme event payloads: every one is of type "programme" under the Programme
 * feature, and each subclass names its path from the shared Paths constants. Keys built by
 * subclasses join these path segments, so changing a constant changes the keys of events it is
 * part of.
 */
using System;

public abstract class ProgrammeEventData : IEventData
{
    public const string Type = "programme";

    public static class Paths
    {
        public const string New = "new";
        public const string Refresh = "refresh";
        public const string Remove = "remove";
        public const string Resource = "resource";
        public const string Task = "task";
        public const string Edit = "edit";
        public const string Rename = "rename";
        public const string Assign = "assign";
        public const string Exclude = "exclude";
        public const string Update = "update";
        public const string KeyFrame = "keyframe";
        public const string Instance = "instance";
        public const string Batch = "batch";
        public const string SearchSetBimLinks = "searchsetbimlinks";
        public const string ManualBimLinks = "assignmanualbimlinks";

        /// <summary>
        /// Marked obsolete, so any use of this path raises a compiler warning.
        /// </summary>
        [Obsolete] public const string Lock = "lock";
    }

    public abstract string EventPath { get; }

    /// <summary>
    /// Virtual, so a subclass may report a different feature or event type.
    /// </summary>
    public virtual Feature Feature => Features.Programme;

    public virtual string EventType => Type;
}
