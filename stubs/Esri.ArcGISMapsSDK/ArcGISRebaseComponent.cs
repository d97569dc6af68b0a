// Stand-in for the Esri ArcGIS Maps SDK: keeps the camera near the world origin by moving the
// map's HPRoot to the camera when it has gone farther than RebaseDistance.
using Esri.HPFramework;
using Unity.Mathematics;
using UnityEngine;

namespace Esri.ArcGISMapsSDK.Components
{
    [DisallowMultipleComponent]
    public class ArcGISRebaseComponent : MonoBehaviour
    {
        public float RebaseDistance = 4000f;

        private void LateUpdate()
        {
            if (transform.position.magnitude <= RebaseDistance) return;
            var root = GetComponentInParent<HPRoot>();
            if (root == null) return;
            var worldRotation = root.WorldMatrix;
            root.SetRootUniverse(root.InverseTransformPoint(HPMath.ToDouble3(transform.position)), Utils.Math.Quaterniond.FromColumns(
                HPMath.Normalize(worldRotation.c0.xyz), HPMath.Normalize(worldRotation.c1.xyz), HPMath.Normalize(worldRotation.c2.xyz)));
        }
    }
}
