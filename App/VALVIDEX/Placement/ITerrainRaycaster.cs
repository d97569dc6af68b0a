/*
 * Casts a Ray and returns a VBRaycastHit, not a success flag.
 */
using VALVIDEX.Utility;
using UnityEngine;

namespace VALVIDEX.Placement
{
    public interface ITerrainRaycaster
    {
        VBRaycastHit RayCast(Ray ray);
    }
}
