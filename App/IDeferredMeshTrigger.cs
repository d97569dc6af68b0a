/*
 * Named trigger that takes added mesh colliders, is activated at a pose and layer, and reports hit
 * colliders as a set.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public interface IDeferredMeshTrigger
{
    event Action<HashSet<Collider>> ProcessHits;

    string name { get; set; }

    void Activate(Vector3 position, Quaternion rotation, int layer, Action<HashSet<Collider>> processHits);

    MeshCollider AddCollider();
}
