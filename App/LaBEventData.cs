using Newtonsoft.Json;

/// <summary>
/// <para>
/// Base class in the Event data hierarchy that represents a Live As-Built event,
/// intended only to be inherited from. This specifics class mainly declares the
/// <see cref="Type"/> string which denotes the top level event type for LaB
/// static (project and instrument) data.
/// </para>
/// <para>All <see cref="LaBEventData"/> must have constant serialization names.</para>
/// </summary>
public abstract class LaBEventData : IEventData {
    /// <summary>
    /// nameof makes each value equal to its identifier, so renaming a constant changes the event
    /// path sent.
    /// </summary>
    public static class Paths {
        public const string project = nameof(project);
        public const string instrument = nameof(instrument);
    }

    /// <summary>
    /// The top level event type for <see cref="LaBProjectData"/> and <see cref="LaBInstrumentData"/>.
    /// </summary>
    public const string Type = "liveasbuilt";

    /// <summary>
    /// Routing metadata, derived from fields or type. It is excluded from the JSON payload.
    /// </summary>
    [JsonIgnore]
    public abstract string EventPath { get; }

    [JsonIgnore]
    public abstract string ObjectId { get; }

    [JsonIgnore]
    public virtual Feature Feature => Features.LiveAsBuilt;

    [JsonIgnore]
    public virtual string EventType => Type;
}
