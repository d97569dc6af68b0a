using VBRaycastHit = VALVIDEX.Utility.VBRaycastHit;

namespace VALVIDEX.Placement
{
    using System.Collections.Generic;
    using UnityEngine;

    public interface ISceneRaycaster
    {
        /// <summary>
        /// Shared by all implementations; when set, rays come from the left eye of the main camera
        /// instead of the mono view.
        /// </summary>
        public static bool IsVR;

        /// <summary>
        /// Pass-through raycast.
        /// Use for raw/special raycast operations; e.g. when hit tests are to be performed manually.
        /// </summary>
        public int RayCastAll(Ray ray, int layerMask, out RaycastHit[] hits);

        /// <summary>
        /// Cast a ray into the scene.
        /// </summary>
        /// <param name="ray">Input ray</param>
        /// <param name="layerMask">Layers to use for hit test.</param>
        /// <param name="ignore">An optional collection of objects to treat as invisible.
        /// Useful for repeated hits into the scene while dragging selections and the like.</param>
        /// <param name="prioritiseSelectables">If true, when a selectable is hit and a non-selectable was also hit subsequently,
        /// the selectable is preferred.</param>
        public VBRaycastHit RayCast(Ray ray, int layerMask = Physics.DefaultRaycastLayers, ICollection<object> ignore = null, bool prioritiseSelectables = false);

        public Ray ScreenPointToRay(Vector3 screenPosition)
        {
            return Camera.main.ScreenPointToRay(screenPosition, IsVR ? Camera.MonoOrStereoscopicEye.Left : Camera.MonoOrStereoscopicEye.Mono);
        }

        /// <summary>
        /// Screen-space variant; the same ignore and priority rules apply as for the ray overload.
        /// </summary>
        public VBRaycastHit RayCast(Vector2 screenPosition, int layerMask = Physics.DefaultRaycastLayers, ICollection<object> ignore = null, bool prioritiseSelectables = false)
        {
            return RayCast(ScreenPointToRay(screenPosition), layerMask, ignore, prioritiseSelectables);
        }

        /// <summary>
        /// Uses the current mouse position, so it is only meaningful with mouse input.
        /// </summary>
        public VBRaycastHit MouseRayCast(int layerMask = Physics.DefaultRaycastLayers, ICollection<object> ignore = null, bool prioritiseSelectables = false)
        {
            return RayCast((Vector2) Input.mousePosition, layerMask, ignore, prioritiseSelectables);
        }
    }
}
