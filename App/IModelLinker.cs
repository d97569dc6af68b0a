/*
 * Declares the model linker contract: initialisation, dither and visibility mask sets, bounds,
 * per-instance visibility, setup and destruction.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public interface IModelLinker : IModelLinkerCommon
{
    SubObjectRenderFlags SubObjectRenderFlags { get; }

    /* Filtering actions */
    IPrioritisedMaskSet DitherMaskSet { get; }
    IPrioritisedMaskSet VisibilityMaskSet { get; }

    /* Events */
    event Action<IReadOnlyList<int>> OnShowInstances;

    /* Init */
    IEnumerator Init(LoadPayload payload);

    bool TryGetInstanceBounds(IReadOnlyList<int> instances, out Bounds bounds);

    void ApplyImmediately();

    bool IsInstanceVisible(int instanceID);

    void GatherEntityInstances(int instanceId, HashSet<int> instanceIds);

    void Setup();

    void Destroy();

    /// <summary>
    /// The default implementation means implementers only need to supply VisibilityMaskSet.
    /// </summary>
    IReadOnlyList<int> IModelLinkerCommon.GetOnInstances() => VisibilityMaskSet.GetOnInstances();
}
