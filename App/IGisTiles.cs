/*
 * Tests whether raycast hits, renderers or materials belong to GIS tiles, and reads node
 * transparency.
 */
using UnityEngine;

public interface IGisTiles
{
    float GetNodeTransparency(VALVIDEX.Utility.VBRaycastHit hit);
    bool IsGisNode(VALVIDEX.Utility.VBRaycastHit hit);
    bool IsGisTile(MeshRenderer renderer);
    bool IsGisTile(Material material);
}
