using VALVIDEX.Utility;
using UnityEngine;

/// <summary>
/// Provides methods to aid in raycasting.
/// </summary>
/// <remarks>
/// The hit tester receives a call each frame from 
/// <see cref="ProjectObjectSelectable.UpdateRaycastInfo"/>
/// <para>
/// This allows the behaviours to cache heavy raycast
/// operations, such as checking if the hit renderer's
/// instance id is visible.
/// </para>
/// <para>
/// This also allows the user to hit the same renderer and
/// instance id while manipulating the selected behaviour.
/// </para>
/// </remarks>
public abstract class HitTester
{
    protected readonly IProjectObject ProjectObject;

    public HitTester(IProjectObject projectObject) => ProjectObject = projectObject;

    /// <summary>
    /// Returns <see langword="true"/> if the ray has hit a visible
    /// renderer and instance. Override this to provide different
    /// methods of obtaining the renderer and instance id.
    /// </summary>
    /// <example>
    /// <para>
    /// The <see cref="NormalHitTester"/> assumes the hit collider is 
    /// the <see cref="MeshRenderer"/>'s mesh, allowing a fast lookup 
    /// between collider and renderer.
    /// </para>
    /// <para>
    /// The <see cref="MappedHitTester"/> sets the renderer using the 
    /// <see cref="UnityEngine.MeshCollider"/>'s mesh.
    /// </para>
    /// </example>
    /// <param name="hit"></param>
    /// <returns></returns>
    public abstract bool IsHitVisible(ref VBRaycastHit hit);
}

public class MappedHitTester : HitTester
{
    private readonly VBModelMapping ModelMapping;

    /// <inheritdoc />
    public MappedHitTester(IProjectObject behaviour, VBModelMapping modelMapping) : base(behaviour) =>
        ModelMapping = modelMapping;

    /// <inheritdoc />
    public override bool IsHitVisible(ref VBRaycastHit hit)
    {
        IModelLinker linker = ProjectObject.ModelLinker;
        // Without a linker, instance visibility cannot be checked, so the hit is rejected.
        if (linker is null)
        { return false; }

        if (!HierarchyUtils.IsColliderRendererVisible(hit.Collider, ProjectObject.ColliderToRenderer, out Renderer renderer))
        { return false; }

        // The triangle index picks the mapped instance inside the renderer's mesh.
        int instanceId = ModelMapping.GetInstanceId(ProjectObject.Renderers, renderer, hit.TriangleIndex);
        if (!linker.IsInstanceVisible(instanceId))
        { return false; }

        // The renderer and instance are written back only on success, so a failed hit leaves them
        // unchanged.
        hit.Renderer = renderer;
        hit.InstanceId = instanceId;
        return true;
    }
}

public class NormalHitTester : HitTester
{
    /// <inheritdoc />
    public NormalHitTester(IProjectObject behaviour) : base(behaviour) { }

    /// <inheritdoc />
    public override bool IsHitVisible(ref VBRaycastHit hit) =>
        HierarchyUtils.IsColliderRendererVisible(hit.Collider, ProjectObject.ColliderToRenderer, out _);
}
