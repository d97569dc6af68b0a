/*
 * Wraps a mesh renderer and a pool of mesh colliders so that a procedural shape can swap its
 * render mesh and collision meshes at runtime. Awake makes sure the renderer, the filter, a
 * kinematic rigidbody and both collider lists exist. AllColliders is a pool that only grows, and
 * ActiveColliders is the part of it in use. GetOrAddCollider fills the active list in index order,
 * and ClearMeshesAfter trims it from the end by disabling colliders, not destroying them. The
 * convex, trigger and enabled flags are pushed onto colliders when they change and when a collider
 * is created.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Used for procedural shapes defined by meshes.
/// </summary>
public class ProceduralPolygonShape : MonoBehaviour, IProceduralPolygonShape
{
    /// <summary>
    /// The property setters below keep these flags and the colliders in step, and GetOrAddCollider
    /// copies them onto new colliders.
    /// </summary>
    [SerializeField] private bool _isConvex = true;
    [SerializeField] private bool _isTrigger;
    [SerializeField] private bool _collidersEnabled = true;
    [SerializeField] private bool _separateColliderObjects;

    /// <summary>
    /// Renders the shape.
    /// </summary>
    [field: SerializeField] public MeshRenderer Renderer { get; private set; }

    /// <summary>
    /// Container on the <see cref="Renderer"/> that holds the shape mesh.
    /// </summary>
    [field: SerializeField] public MeshFilter Filter { get; private set; }

    /// <summary>
    /// All of the colliders that were created for the shape.
    /// </summary>
    [field: SerializeField] public List<MeshCollider> AllColliders { get; private set; }

    /// <summary>
    /// Colliders that are actively being used by the shape. Primarily for quick replacing <see cref="MeshCollider"/>s.
    /// </summary>
    [field: SerializeField] public List<MeshCollider> ActiveColliders { get; private set; }

    /// <inheritdoc/>
    public bool IsConvex
    {
        get => _isConvex;
        set
        {
            if (_isConvex == value)
            {
                return;
            }

            _isConvex = value;
            // Turning convexity off forces IsTrigger off, so a trigger is never left non-convex;
            // with both true, setting false here clears the trigger, and that setter stops because
            // its value is false.
            if (!value)
            {
                IsTrigger = false;
            }

            if (AllColliders != null)
            {
                for (int i = 0; i < AllColliders.Count; i++)
                {
                    AllColliders[i].convex = value;
                }
            }
        }
    }

    /// <inheritdoc/>
    public bool IsTrigger
    {
        get => _isTrigger;
        set
        {
            if (_isTrigger == value)
            {
                return;
            }

            _isTrigger = value;
            if (value)
            {
                // Mirror of the rule in IsConvex: a trigger is always made convex. _isTrigger is
                // already set, so the nested IsConvex(true) call does not call back here.
                IsConvex = true;
            }

            if (AllColliders != null)
            {
                for (int i = 0; i < AllColliders.Count; i++)
                {
                    AllColliders[i].isTrigger = value;
                }
            }
        }
    }

    /// <summary>
    /// Determines if the colliders should be spread out on multiple objects or be on only this object.
    /// </summary>
    public bool SeparateColliderObjects
    {
        get => _separateColliderObjects;
        set
        {
            if (_separateColliderObjects == value)
            {
                return;
            }

            _separateColliderObjects = value;
            // Existing colliders sit on the wrong holder for the new mode, so both lists are
            // emptied and the next GetOrAddCollider builds fresh ones.
            AllColliders.DestroyAllAndClear();
            ActiveColliders.DestroyAllAndClear();
        }
    }

    /// <summary>
    /// Is this enabling for pieces that can't be disabled outright, for example FluidStructure.
    /// </summary>
    public bool CollidersEnabled
    {
        get => _collidersEnabled;
        set
        {
            if (_collidersEnabled == value)
            {
                return;
            }

            _collidersEnabled = value;
            // Only active colliders are switched; pooled ones stay disabled until GetOrAddCollider
            // reuses them, checking _collidersEnabled first.
            if (ActiveColliders != null)
            {
                for (int i = 0; i < ActiveColliders.Count; i++)
                {
                    ActiveColliders[i].enabled = value;
                }
            }
        }
    }

    /// <inheritdoc/>
    public Mesh SharedMesh
    {
        get { return Filter.sharedMesh; }
        set
        {
            Filter.sharedMesh = value;
            // Raised on every assignment, including null from Clear.
            OnRenderMeshChanged();
        }
    }

    /// <inheritdoc/>
    public event Action OnRenderMeshChanged = () => { };

    /// <inheritdoc/>
    public event Action OnCollisionMeshesChanged = () => { };

    public Mesh GetOrCreateMesh()
    {
        var mesh = SharedMesh;
        // A new mesh returned here is not put on the filter; the caller must assign SharedMesh.
        return mesh != null ? mesh : new();
    }

    /// <summary>
    /// If colliders do not exist create the to be used with the <see cref="MeshFilter"/> on top of them.
    /// </summary>
    protected virtual void Awake()
    {
        gameObject.layer = LorsaniaLayers.Shapes;

        if (Renderer == null)
        {
            Renderer = gameObject.GetOrAddComponent<MeshRenderer>();
        }

        if (Filter == null)
        {
            Filter = gameObject.GetOrAddComponent<MeshFilter>();
        }

        var body = gameObject.GetOrAddComponent<Rigidbody>();
        body.isKinematic = true;

        AllColliders ??= new();
        ActiveColliders ??= new();
    }

    /// <inheritdoc/>
    public void GetColliderMeshes(List<Mesh> meshes)
    {
        if (AllColliders == null)
        {
            return;
        }

        for (int i = 0; i < AllColliders.Count; i++)
        {
            // Reads the whole pool, so meshes of colliders disabled by ClearMeshesAfter are
            // included too.
            meshes.Add(AllColliders[i].sharedMesh);
        }
    }

    /// <inheritdoc/>
    public void SetColliderMesh(Mesh mesh)
    {
        GetOrAddCollider(0).sharedMesh = mesh;
        ClearMeshesAfter(1);
        OnCollisionMeshesChanged();
    }

    /// <inheritdoc/>
    public void SetColliderMeshes(List<Mesh> meshes, List<Vector3> positions = null, List<Quaternion> rotations = null)
    {
        int count = 0;
        for (int i = 0; i < meshes.Count; i++)
        {
            var mesh = meshes[i];
            // Invalid meshes are skipped without using a collider slot, but positions and
            // rotations are still read by source index i; meshes [a, bad, c] put a on collider 0
            // and c on collider 1 with positions[2], then ClearMeshesAfter(2).
            if (!mesh.IsValidCollider())
            {
                continue;
            }

            var collider = GetOrAddCollider(count);
            collider.sharedMesh = mesh;
            // In single-object mode every collider shares this transform, so offsets apply only to
            // separate holders.
            if (SeparateColliderObjects)
            {
                if (positions != null)
                {
                    collider.transform.localPosition = positions[i];
                }

                if (rotations != null)
                {
                    collider.transform.localRotation = rotations[i];
                }
            }

            count += 1;
        }

        ClearMeshesAfter(count);
        OnCollisionMeshesChanged();
    }

    private MeshCollider GetOrAddCollider(int index)
    {
        // The slot is appended to ActiveColliders only when it is the next free one, so callers
        // must ask for indices in ascending order from 0, as both Set methods do.
        if (index < AllColliders.Count)
        {
            var existing = AllColliders[index];
            if (_collidersEnabled)
            {
                existing.enabled = true;
            }

            if (index == ActiveColliders.Count)
            {
                ActiveColliders.Add(existing);
            }

            return existing;
        }

        // New holders are named by pool position and take this object's layer; otherwise all
        // colliders stack on this GameObject.
        GameObject holder = SeparateColliderObjects ? new($"Collider {AllColliders.Count}") { layer = gameObject.layer } : gameObject;
        if (SeparateColliderObjects)
        {
            var newHolder = holder.transform;
            // Parented without keeping world position and reset to identity, so the child starts
            // on the shape's own local frame.
            newHolder.SetParent(transform, false);
            newHolder.SetLocalPositionAndRotation(Vector3.zero, Quaternion.identity);
            newHolder.localScale = Vector3.one;
        }

        var collider = holder.AddComponent<MeshCollider>();
        collider.convex = IsConvex;
        collider.isTrigger = IsTrigger;

        if (!_collidersEnabled)
        {
            collider.enabled = false;
        }

        AllColliders.Add(collider);
        ActiveColliders.Add(collider);
        return collider;
    }

    /// <inheritdoc/>
    public void Clear()
    {
        SharedMesh = null;
        ClearMeshesAfter();
    }

    private void ClearMeshesAfter(int index = 0)
    {
        if (ActiveColliders == null)
        {
            return;
        }

        // Walks backward so removals from the end keep lower indices valid; with 3 active and
        // index 1, slots 2 then 1 are removed and disabled, and slot 0 stays.
        for (int i = ActiveColliders.Count - 1; i >= index; i--)
        {
            ActiveColliders.RemoveAtGet(i).enabled = false;
        }
    }

    public void SetTransform(VbTransform transform)
    {
        // The parameter shadows the component's transform, hence this.transform.
        var local = this.transform;
        local.SetHPParent(false);
        transform.Apply(local, true);
    }
}
