using UnityEngine;

/// <summary>
/// Generates a volume mesh to bound the view frustrum. For use in removing model parts in Skeleton view.
/// </summary>
public interface IFrustumVolumeMeshGenerator
{
    /// <summary>
    /// Writes the frustum volume for a screen rectangle into the given mesh.
    /// </summary>
    void Generate(Rect screenArea, Camera camera, ref Mesh mesh);
    void Generate(Rect screenArea, Camera camera, float nearPlane, float farPlane, ref Mesh mesh);
}
