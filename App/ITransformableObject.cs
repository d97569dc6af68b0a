using System;
using UnityEngine;
/// <summary>
/// Basic object that can be selected, transformed, and rendered in the 3D scene.
/// </summary>
public interface ITransformableObject : IHasTransform, IHasMesh, ISceneSelectable
{
    /// <summary>
    /// User-permissions for gizmo transforms.
    /// </summary>
    Feature Feature { get; }

    void BeginTransforming();

    void EndTransforming();

    /// <summary>
    /// Called whenever the object is: <br/>
    /// - created and <br/>
    /// - edited via transform manager.
    /// </summary>
    [Obsolete("Use TransformableUtils.Transformed instead.")]
    void OnTransformed();

    Renderer[] IHasMesh.Renderers
    {
        get
        {
            // A destroyed transform returns an empty array, so callers can iterate without a null
            // check.
            if (transform.IsNullOrDestroyed(true))
            { return Array.Empty<Renderer>(); }

            // Inactive children are included so that instance indices stay stable while parts are
            // hidden.
            return transform.GetComponentsInChildren<Renderer>(includeInactive: true);
        }
    }
    Collider[] Colliders
    {
        get
        {
            if (transform.IsNullOrDestroyed(true))
            { return Array.Empty<Collider>(); }

            return transform.GetComponentsInChildren<Collider>(includeInactive: true);
        }
    }
}

public static class TransformableUtils
{
    public static event Action<ITransformableObject> OnTransformed;

    public static void Transformed(this ITransformableObject transformable)
    {
        // Calls the obsolete per-object hook first, then raises the static event.
        transformable.OnTransformed();
        OnTransformed?.Invoke(transformable);
    }

    /// <summary>
    /// Raises only the static event, without calling the object's own OnTransformed.
    /// </summary>
    public static void InvokeTransformed(ITransformableObject transformable) =>
        OnTransformed?.Invoke(transformable);
}
