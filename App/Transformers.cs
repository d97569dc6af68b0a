/*
 * Converts transforms between world space and the local spaces of transformers registered by GUID.
 * ITransformer defines the conversions and the parameter structs that carry a transform with a
 * date and a progress. Transformers is a registry exposed through Instance until that instance is
 * disposed. Lookups evict transformers that have become invalid, and each conversion returns the
 * input transform unchanged when no valid transformer exists for the GUID.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using JetBrains.Annotations;

/// <summary>
/// Type that transforms a value in one coordinate space to another.
/// </summary>
public interface ITransformer {
    readonly struct Parameters {
        public readonly VbTransform Transform;
        public readonly DateTime DateTime;
        public readonly float Progress;

        public Parameters(VbTransform transform, DateTime dateTime = default, float progress = 0f) {
            Transform = transform;
            DateTime = dateTime;
            Progress = progress;
        }

        /// <summary>
        /// Keeps the date and progress and swaps only the transform; LocalToLocal uses this to pass
        /// a world result on to the next conversion.
        /// </summary>
        public Parameters CloneWithTransform(VbTransform transform) => new(transform, DateTime, Progress);

        public override string ToString() => $"({Transform}, {DateTime}, {Progress})";
    }

    readonly struct ParametersWithGUID {
        public readonly string TransformerGUID;
        public readonly Parameters Parameters;

        public ParametersWithGUID(string transformerGUID) : this(transformerGUID, new Parameters()) { }

        public ParametersWithGUID(string transformerGUID, Parameters parameters) {
            TransformerGUID = transformerGUID;
            Parameters = parameters;
        }

        public ParametersWithGUID(
            string transformerGUID,
            VbTransform transform = default,
            DateTime dateTime = default,
            float progress = 0f
        ) : this(transformerGUID, new Parameters(transform, dateTime, progress)) { }

        public ParametersWithGUID CloneWithTransform(VbTransform transform) =>
            new(TransformerGUID, Parameters.CloneWithTransform(transform));

        public override string ToString() =>
            $"({TransformerGUID}, {Parameters.Transform}, {Parameters.DateTime}, {Parameters.Progress})";
    }

    bool IsValid { get; }

    [CanBeNull]
    string DisplayName { get; }

    [CanBeNull]
    ISelectable Selectable { get; }

    /// <returns>
    /// The created transform.
    /// Returns the same <see cref="Parameters.Transform"/> on failure.
    /// </returns>
    VbTransform LocalToWorld(Parameters parameters);

    /// <returns>
    /// The created transform.
    /// Returns the same <see cref="Parameters.Transform"/> on failure.
    /// </returns>
    VbTransform WorldToLocal(Parameters parameters);

    /// <summary>
    /// Given a position in world space, finds the closest progress in this DD transformer.
    /// </summary>
    /// <param name="worldPosition">A position in world space</param>
    /// <returns>The closest progress to the given position, or 0 if no solution exists</returns>
    float GetClosestProgress(VbVector3 worldPosition) => 0;
}

/// <summary>
/// A dictionary keyed by <see cref="ITransformer"/> GUIDs.
/// </summary>
public class Transformers : IDisposable {
    /// <summary>
    /// Each constructor call replaces this value, and only disposing the current instance clears
    /// it.
    /// </summary>
    public static Transformers Instance { get; private set; }

    private readonly Dictionary<string, ITransformer> GuidToTransformer = new();

    public Transformers() {
        if (Instance != null) {
            Log.Message($"The previous {nameof(Transformers)}.{nameof(Instance)} {GetHashCode()} wasn't {nameof(Dispose)}d.");
        }
        Instance = this;
    }

    public void Dispose() {
        // Disposing an instance that was already replaced leaves the newer Instance in place.
        if (Instance == this) {
            Instance = null;
        }
    }

    public int Count => GuidToTransformer.Count;

    [Conditional("LOG_TRANSFORMERS")]
    private static void DebugLog(object message) => Log.Message(message);

    public void Set(string guid, ITransformer transformer) {
        // Null or empty GUIDs and invalid transformers are logged and ignored. A valid transformer
        // replaces any existing entry for the same GUID.
        if (string.IsNullOrEmpty(guid)) {
            Log.Message($"{nameof(Transformers)}.{nameof(Set)} was given a {(guid == null ? "Null" : "Empty")} GUID");
            return;
        }

        if (!transformer.IsValid) {
            Log.Message($"{nameof(Transformers)}.{nameof(Set)} was given an invalid {nameof(ITransformer)}: {transformer}");
            return;
        }

        GuidToTransformer[guid] = transformer;
    }

    /// <summary>
    /// Removes the entry only if it is this same transformer, so a stale owner cannot remove a
    /// newer transformer registered under its GUID. A null GUID returns false.
    /// </summary>
    public bool TryRemove(string guid, ITransformer transformer) =>
        guid != null &&
        GuidToTransformer.TryGetValue(guid, out ITransformer value) &&
        value == transformer &&
        GuidToTransformer.Remove(guid);

    public void Clear() => GuidToTransformer.Clear();

    public bool TryGet(string guid, out ITransformer transformer) {
        if (string.IsNullOrEmpty(guid)) {
            transformer = null;
            return false;
        }

        // Validity is checked on every read. An entry that has become invalid since Set is
        // removed, so later lookups for that GUID miss straight away.
        if (GuidToTransformer.TryGetValue(guid, out transformer)) {
            // Cache hit
            if (transformer.IsValid) return true;

            // Map value is not valid
            GuidToTransformer.Remove(guid);
        }

        return false;
    }

    public VbTransform LocalToWorld(ITransformer.ParametersWithGUID parameters) {
        // When no valid transformer is found, the transform is returned as given, matching the
        // ITransformer failure contract.
        if (!TryGet(parameters.TransformerGUID, out var transformer)) return parameters.Parameters.Transform;
        return transformer.LocalToWorld(parameters.Parameters);
    }

    public VbTransform WorldToLocal(ITransformer.ParametersWithGUID parameters) {
        if (!TryGet(parameters.TransformerGUID, out var transformer)) return parameters.Parameters.Transform;
        return transformer.WorldToLocal(parameters.Parameters);
    }

    public VbTransform LocalToLocal(ITransformer.ParametersWithGUID fromParameters, ITransformer.ParametersWithGUID toParameters) {
        // The same GUID on both sides returns the input unchanged without calling any transformer,
        // even if the date or progress differ.
        if (fromParameters.TransformerGUID == toParameters.TransformerGUID) return fromParameters.Parameters.Transform;

        VbTransform localToWorld = LocalToWorld(fromParameters);
        // The world result replaces the target's transform while the target's own date and
        // progress are kept; for example, a transform taken from path A at progress 0.3 becomes
        // world space, then local to B at B's progress.
        toParameters = toParameters.CloneWithTransform(localToWorld);
        return WorldToLocal(toParameters);
    }
}
