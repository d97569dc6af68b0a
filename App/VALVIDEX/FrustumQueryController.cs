/*
 * Builds a trigger volume covering a screen rectangle's view frustum, so colliders inside it can
 * be collected for a selection query. The depth range from the near to the far clip plane is cut
 * into slices that grow eight times per step. Each slice is its own mesh collider on the deferred
 * trigger, which is activated at the camera pose first and later passes the hit colliders to the
 * callback.
 */
using System;
using System.Collections.Generic;
using VALVIDEX.Placement;
using UnityEngine;

namespace VALVIDEX
{
    public class FrustumQueryController : IFrustumQueryController
    {
        public readonly IDeferredMeshTrigger DeferredMeshTrigger;
        public readonly IFrustumVolumeMeshGenerator FrustumVolumeMeshGenerator;

        public FrustumQueryController ( IDeferredMeshTrigger deferredMeshTrigger, IFrustumVolumeMeshGenerator frustumVolumeMeshGenerator )
        {
            this.DeferredMeshTrigger = deferredMeshTrigger;
            this.FrustumVolumeMeshGenerator = frustumVolumeMeshGenerator;
            this.DeferredMeshTrigger.name = nameof( FrustumQueryController );
        }

        public void Activate ( Camera camera, Rect screenRect, int layer, Action<HashSet<Collider>> processHits )
        {
            // A rectangle thinner than one pixel is widened to one pixel, so a click without a
            // drag still gives a volume with some area.
            if( screenRect.width < 1f )
            {
                screenRect.width = 1f;
            }

            if( screenRect.height < 1f )
            {
                screenRect.height = 1f;
            }

            float minDist = camera.nearClipPlane;
            // Example: near 0.3 gives CeilToInt 1, then NextPowerOfTwo 1, so the first slice ends
            // at 8. With far 1000 the slices are 0.3–8, 8–64, 64–512 and 512–1000.
            float farDistance = Mathf.NextPowerOfTwo( Mathf.CeilToInt( minDist ) ) * 8f;

            float maxDist = camera.farClipPlane;

            // The trigger is placed and given its layer and callback before any collider is added
            // to it.
            this.DeferredMeshTrigger.Activate(
                camera.transform.position,
                camera.transform.rotation,
                layer,
                processHits );

            while( true )
            {
                if( farDistance > maxDist )
                {
                    farDistance = maxDist;
                }

                MeshCollider collider = this.DeferredMeshTrigger.AddCollider();
                Mesh mesh = collider.sharedMesh;
                // The mesh is passed by ref, so the generator may fill the existing mesh or
                // replace it; the result is written back to the collider.
                this.FrustumVolumeMeshGenerator.Generate( screenRect, camera, minDist, farDistance, ref mesh );
                collider.sharedMesh = mesh;

                // The loop stops only after the slice that ends exactly at the far clip plane.
                if( farDistance >= maxDist )
                {
                    break;
                }

                minDist = farDistance;
                farDistance *= 8f;
            }
        }
    }
}
