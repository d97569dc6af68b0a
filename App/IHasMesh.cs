using UnityEngine;

/// <summary>
/// Any item with a mesh.
/// </summary>
public interface IHasMesh
{
    /// <summary>
    /// Renderers that make up the item's mesh.
    /// </summary>
    Renderer[] Renderers { get; }
}
