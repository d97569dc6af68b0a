/*
 * Declares a component that holds one render mesh and a set of mesh colliders, with flags for
 * convexity, triggers and separate collider objects, and raises an event when either the render
 * mesh or the collider meshes change.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Deets;

public interface IProceduralPolygonShape : IComponent
{
    bool CollidersEnabled { get; set; }
    bool IsConvex { get; set; }
    bool IsTrigger { get; set; }
    bool SeparateColliderObjects { get; set; }

    /// <summary>
    /// ActiveColliders is exposed apart from AllColliders, so the two lists can differ.
    /// </summary>
    List<MeshCollider> ActiveColliders { get; }
    List<MeshCollider> AllColliders { get; }
    MeshFilter Filter { get; }
    MeshRenderer Renderer { get; }
    Mesh SharedMesh { get; set; }

    event Action OnCollisionMeshesChanged;
    event Action OnRenderMeshChanged;

    void Clear();
    /// <summary>
    /// Fills the caller's list instead of returning a new one, so the caller owns that list and can
    /// reuse it.
    /// </summary>
    void GetColliderMeshes(List<Mesh> meshes);
    Mesh GetOrCreateMesh();
    void SetColliderMesh(Mesh mesh);
    /// <summary>
    /// Both positions and rotations default to null.
    /// </summary>
    void SetColliderMeshes(
        List<Mesh> meshes,
        List<Vector3> positions = null,
        List<Quaternion> rotations = null);
    void SetTransform(VbTransform transform);
}
