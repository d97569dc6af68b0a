/*
 * Turns up to six point-and-direction pairs into plane equations and publishes them, with a plane
 * count, as global shader values for shaders to clip against.
 */
using UnityEngine;

public static class ClipPlaneHelper
{
    private static readonly int ClipPlaneCountId = Shader.PropertyToID("_ClipPlaneCount");
    private static readonly int ClipPlanesId = Shader.PropertyToID("_ClipPlanes");
    private const int MaxClipPlanes = 6;

    public static void SetClipPlanes(Vector3[] positions, Vector3[] directions)
    {
        // Bad input publishes a count of zero and an all-zero array, so no plane set earlier stays
        // active.
        if (positions == null || directions == null || positions.Length != directions.Length)
        {
            Debug.LogError("ClipPlaneHelper: positions and directions must be non-null and of the same length.");
            Shader.SetGlobalInt(ClipPlaneCountId, 0);
            Shader.SetGlobalVectorArray(ClipPlanesId, new Vector4[MaxClipPlanes]);
            return;
        }

        // Pairs past the sixth are dropped; the shader array always has exactly six entries.
        int count = Mathf.Min(positions.Length, MaxClipPlanes);
        Vector4[] clipPlanes = new Vector4[MaxClipPlanes];

        for (int i = 0; i < count; i++)
        {
            Vector3 normalizedDir = directions[i].normalized;
            // Example: point (0,2,0) and direction (0,5,0) give normal (0,1,0) and d = 2, stored
            // as (0,1,0,-2), so dot(normal, p) + w is zero on the plane.
            float d = Vector3.Dot(positions[i], normalizedDir);
            clipPlanes[i] = new Vector4(normalizedDir.x, normalizedDir.y, normalizedDir.z, -d);
        }

        for (int i = count; i < MaxClipPlanes; i++)
        {
            clipPlanes[i] = Vector4.zero;
        }

        Shader.SetGlobalInt(ClipPlaneCountId, count);
        Shader.SetGlobalVectorArray(ClipPlanesId, clipPlanes);
    }
}
