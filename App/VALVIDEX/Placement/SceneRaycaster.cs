/*
 * Casts rays into the physics scene and filters hits through sectioning clip settings, GIS tile
 * transparency and per-selectable hit tests. RayCast steps along the ray one collider at a time,
 * restarting just past each rejected or ignored hit, for up to 128 steps. It adds the distance
 * travelled so far to the returned hit. RayCastAll instead fills a shared static buffer with every
 * hit, sorted nearest first.
 */
using VALVIDEX.Utility;
using UnityEngine;
using VBRaycastHit = VALVIDEX.Utility.VBRaycastHit;

namespace VALVIDEX.Placement
{
    using System;
    using System.Collections.Generic;

    public class SceneRaycaster : ISceneRaycaster
    {
        /// <summary>
        /// Shared by every instance and returned directly from RayCastAll, so results stay valid
        /// only until the next call; it starts at 256 entries.
        /// </summary>
        static RaycastHit[] _raycastHits = new RaycastHit[16 * 16];
        public class DistanceComparer : IComparer<RaycastHit>
        {
            public static readonly DistanceComparer Instance = new();

            public int Compare(RaycastHit x, RaycastHit y)
            {
                return x.distance.CompareTo(y.distance);
            }
        }

        public readonly ISectioningSettings SectionSettings;
        public readonly IGisTiles GisTiles;

        /// <summary>
        /// GisTiles may be null, in which case the tile checks are skipped.
        /// </summary>
        public SceneRaycaster(ISectioningSettings sectionSettings, [InjectOptional] IGisTiles gisTiles)
        {
            SectionSettings = sectionSettings;
            GisTiles = gisTiles;
        }

        public int RayCastAll(Ray ray, int layerMask, out RaycastHit[] hits)
        {
            float distance = Camera.main.farClipPlane;
            int hitCount;
            // A completely full buffer may have dropped hits, so the cast repeats with twice the
            // size: 256, then 512, and so on.
            while ((hitCount = Physics.RaycastNonAlloc(ray, _raycastHits, distance, layerMask)) >= _raycastHits.Length)
            {
                _raycastHits = new RaycastHit[_raycastHits.Length * 2];
            }
            hits = _raycastHits;
            // Physics.RaycastNonAlloc does not return hits in distance order, so only the filled
            // range is sorted.
            Array.Sort(hits, 0, hitCount, DistanceComparer.Instance);
            return hitCount;
        }

        public VBRaycastHit RayCast(Ray ray, int layerMask = Physics.DefaultRaycastLayers, ICollection<object> ignore = null, bool prioritiseSelectables = false)
        {
            float rayDistance = 0;
            float distance = Camera.main.farClipPlane;
            VBRaycastHit vbHit = VBRaycastHit.Default;
            // The counter is checked first, so at most 128 probes are made before the warning
            // below.
            for (int i = 0; i++ < 128;)
            {
                if (!Physics.Raycast(ray, out var unityHit, distance, layerMask))
                    return vbHit;
                var probeHit = new VBRaycastHit(ray, unityHit, unityHit.collider);
                
                if (ignore != null && ignore.Contains(probeHit.Collider))
                {
                    // Ignore the hit
                }
                else
                {
                    var selectable = probeHit.Selectable;
                    if (selectable != null)
                    {
                        // With hitIsUsable false, a selectable that is not ignored and passes its
                        // hit test is returned at once with its accumulated distance.
                        bool hitIsUsable = false;

                        if ((ignore == null || !ignore.Contains(selectable)) &&
                            (!hitIsUsable || !vbHit.IsValid) &&
                            HitTestSelectable(ref probeHit))
                        {
                            probeHit.Distance += rayDistance;
                            if (hitIsUsable)
                                vbHit = probeHit;
                            else
                                return probeHit;
                        }
                    }
                    else if (HitTest(ref probeHit))
                    {
                        if (prioritiseSelectables && vbHit.IsValid)
                        {
                            return vbHit;
                        }
                        else
                        {
                            // The distance is measured from the original ray origin by adding the
                            // distance already travelled.
                            probeHit.Distance += rayDistance;
                            return probeHit;
                            
                        }
                    }
                }

                // The next probe starts 0.01 past this hit so the same surface is not hit again,
                // and that offset is also counted in rayDistance.
                rayDistance += unityHit.distance + 0.01f;
                distance -= rayDistance;
                ray.origin = unityHit.point + ray.direction * 0.01f;
            }
            Debug.LogWarning("MappedHitTester: max raycast iterations exceeded.");
            return vbHit;
        }

        /// <summary>
        /// A non-selectable hit is rejected when its point lies in a clipped region; GIS tile hits
        /// are checked for transparency first.
        /// </summary>
        bool HitTest(ref VBRaycastHit hit)
        {
            // Check Tiles
            if (GisTiles != null && GisTiles.IsGisNode(hit))
            {
                if (GisTiles.GetNodeTransparency(hit) == 0)
                {
                    // Skip transparent nodes
                    return false;
                }

                if (SectionSettings.IsClippedPosition(hit.Point))
                {
                    return false;
                }
                
                return true;
            }

            // Can't hit anything the clip
            if (SectionSettings.IsClippedPosition(hit.Point))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// The clip position matters only for selectables the section settings clip. Selectables
        /// with a custom hit test then get the final say through IsHitVisible, which receives the
        /// hit by reference.
        /// </summary>
        bool HitTestSelectable(ref VBRaycastHit hit)
        {
            var selectable = hit.Selectable;
            if (SectionSettings.IsSelectableClipped(selectable))
            {
                if (SectionSettings.IsClippedPosition(hit.Point))
                {
                    return false;
                }
            }

            if (selectable.HasCustomHitTest)
            {
                if (!selectable.IsHitVisible(ref hit))
                {
                    return false;
                }
            }

            return true;
        }
    }
}
