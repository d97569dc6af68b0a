/*
 * Hit-tests a ray against the renderers directly under the ArcGIS renderer object. The renderer's
 * transform is found once and cached. The first search covers the whole scene for the renderer
 * component, inactive objects included; failing that, it looks under the map component. Active
 * child renderers are gathered into a pooled list and handed to HierarchyUtils.HitTestRenderers.
 */
using Esri.ArcGISMapsSDK.Components;
using VALVIDEX.Utility;
using UnityEngine;

namespace VALVIDEX.Placement
{
    /// <summary>
    /// Test rays against the GIS layer.
    /// </summary>
    public class ArcGisRaycaster : ITerrainRaycaster
    {
        private Transform _gisRendererTransform;

        public VBRaycastHit RayCast(Ray ray)
        {
            var rendererList = ObjectPool.AcquireList<Renderer>();

            if (_gisRendererTransform == null)
            {
                // Fast case: if a sole ArcGISRenderer was found
                // go straight for its Transform
                ArcGISRendererComponent rendererComp = Object.FindAnyObjectByType<ArcGISRendererComponent>(FindObjectsInactive.Include);
                if (rendererComp != null)
                {
                    _gisRendererTransform = rendererComp.transform;
                }
                else
                {
                    // Not found; find the ArcGISMap
                    // and get the first child renderer
                    ArcGISMapComponent mapComp = Object.FindAnyObjectByType<ArcGISMapComponent>(
                        FindObjectsInactive.Include);
                    rendererComp = mapComp != null
                        ? mapComp.GetComponentInChildren<ArcGISRendererComponent>(true)
                        : null;
                    if (rendererComp != null)
                    {
                        _gisRendererTransform = rendererComp.transform;
                    }
                    else
                    {
                        // With no renderer found anywhere, the cache stays empty and the lookup is
                        // retried on the next call.
                        return VBRaycastHit.Default;
                    }
                }
            }

            // An inactive renderer hierarchy yields the default hit.
            if (!_gisRendererTransform.gameObject.activeInHierarchy)
                return VBRaycastHit.Default;

            int count = _gisRendererTransform.childCount;
            // Capacity is raised to the child count so that adding renderers in the loop below
            // does not reallocate the list.
            if (count > rendererList.Capacity)
            {
                rendererList.Capacity = count;
            }
            foreach (Transform child in _gisRendererTransform)
            {
                // Only direct children are checked, and only those that are active themselves and
                // carry a Renderer.
                if (child.gameObject.activeSelf && child.TryGetComponent<Renderer>(out var childRenderer))
                {
                    rendererList.Add(childRenderer);
                }
            }

            var result = HierarchyUtils.HitTestRenderers(ray, rendererList);

            ObjectPool.Release(rendererList);

            return result;
        }
    }
}
