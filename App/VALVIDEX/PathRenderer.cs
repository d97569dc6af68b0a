/*
 * Keeps a mesh, a collider and heatmap arrows in sync with a PathData. OnPathChanged rebuilds
 * everything through PathMeshGenerator. Owners call it on data changes, and for screen-space
 * widths it runs again every LateUpdate so the width follows the camera. Visibility needs two
 * flags to be true: that the last rebuild produced a mesh, and an external flag set by
 * SetRenderable.
 */
using System.Collections.Generic;
using VALVIDEX.Controller;
using UnityEngine;
using UnityEngine.Rendering;
using TELSANIA;
using Vector2 = UnityEngine.Vector2;
using Vector3 = UnityEngine.Vector3;

namespace VALVIDEX
{
    public class PathRenderer : MonoBehaviour
    {
        /// <summary>
        /// If IsRenderable
        /// </summary>
        private bool _isRenderable;
        /// <summary>
        /// Pooled arrow instances, released and re-acquired on every rebuild.
        /// </summary>
        private readonly ActivePrefabPool<GameObject> Arrows = new ActivePrefabPool<GameObject>();
        private readonly List<Renderer> ArrowRenderers = new List<Renderer>();

        [field: SerializeField]
        public MeshFilter Filter { get; private set; }

        [field: SerializeField]
        public Renderer Renderer { get; private set; }

        [field: SerializeField]
        public MeshCollider Collider { get; private set; }

        [field: SerializeField]
        public GameObject ArrowPrefab { get; private set; }

        [field: SerializeField]
        public float ScreenSpaceWidth { get; private set; }

        [field: SerializeField]
        public Gradient? Gradient { get; private set; }

        /// <summary>
        /// All global renderable checkers must be true for the path renderer to render
        /// </summary>
        private bool _globalRenderable = true;

        public PathData? Path { get; private set; }

        public bool DampenCurve { get; private set; }

        protected virtual void OnValidate()
        {
            // Fills references left empty in the inspector with components on this object, adding
            // them if they are absent.
            if (Filter == null) Filter = gameObject.GetOrAddComponent<MeshFilter>();
            if (Renderer == null) Renderer = gameObject.GetOrAddComponent<MeshRenderer>();
            if (Collider == null) Collider = gameObject.GetOrAddComponent<MeshCollider>();
        }

        protected virtual void Awake()
        {
            // If the gradient has no color keys then it's unset and we should ignore it
            if (Gradient != null && Gradient.colorKeys.Length == 0) Gradient = null;

            // Disabling the component stops LateUpdate, so only screen-space paths rebuild every
            // frame. Other paths rebuild only when OnPathChanged is called.
            if (ScreenSpaceWidth <= 0)
                enabled = false;
        }

        public void OnPathChanged(PathData? path, bool dampenCurve = false)
        {
            Path = path;
            DampenCurve = dampenCurve;

            if (!gameObject.IsNullOrDestroyed())
                gameObject.layer = LorsaniaLayers.Shapes;

            Arrows.Prefab = ArrowPrefab;
            Arrows.ReleaseAllAndClear();

            // Cleared first, so every early return below leaves the renderer and collider hidden.
            _isRenderable = false;

            if (path == null || path.Width <= 0)
            {
                UpdateEnabled();
                return;
            }

            if (path.Positions.Count <= 1)
            {
                Debug.LogWarning("Path doesn't have enough positions to create a mesh: " +
                                 path.Positions.DeepToString(", "), this);
                UpdateEnabled();
                return;
            }

            var t = transform;

            // The arrow lists are only acquired when there is a prefab. A null list tells the
            // generator and CreateArrows to skip arrows.
            var gatherArrows = Arrows.Prefab != null;
            var arrowPositions = gatherArrows ? ObjectPool.AcquireList<Vector3>() : null;
            var arrowRotations = gatherArrows ? ObjectPool.AcquireList<Vector3>() : null;

            var mesh = PathMeshGenerator.Generate(path, t, arrowPositions, arrowRotations, ScreenSpaceWidth,
                DampenCurve, Gradient);
            if (mesh == null)
            {
                UpdateEnabled();
                return;
            }
            _isRenderable = true;
            UpdateEnabled();

            // The same mesh serves rendering and picking, so clicks match the drawn ribbon.
            Filter.sharedMesh = mesh;
            Collider.sharedMesh = mesh;
            // Renderer.materials returns this renderer's own material instances, so the colour
            // change leaves the shared asset untouched.
            foreach (var material in Renderer.materials)
                material.color = path.Color.ToColor();

            // Gather arrows for the heatmap
            CreateArrows(t, arrowPositions, arrowRotations, path.Width);

            // Release the mid points for the arrow gathering
            if (arrowPositions != null)
            {
                ObjectPool.Release(arrowPositions);
                ObjectPool.Release(arrowRotations);
            }
        }

        protected virtual void LateUpdate()
        {
            // Re-position the tube for camera movement
            OnPathChanged(Path, DampenCurve);
        }

        /// <summary>
        /// This is an external switch and survives rebuilds, because OnPathChanged only resets
        /// _isRenderable.
        /// </summary>
        public void SetRenderable(bool isRenderable)
        {
            _globalRenderable = isRenderable;
            UpdateEnabled();
        }

        private void UpdateEnabled()
        {
            var finalEnabled = _isRenderable && _globalRenderable;

            Renderer.enabled = finalEnabled;
            Collider.enabled = finalEnabled;
        }

        /// <summary>
        /// Arrow generation for heatmap
        /// </summary>
        private void CreateArrows(Transform parent, List<Vector3> midPoints, List<Vector3> segments, float width)
        {
            // If there's no arrows to generate, then why continue
            if (midPoints == null)
                return;

            for (int i = 0; i < midPoints.Count; i++)
            {
                var midPoint = midPoints[i];
                // Raise the arrow gameobject off from the ground
                midPoint.y += 0.05f;
                var segment = segments[i];
                // The arrow faces along the segment. Its scale is X = width/2 and Z = length/5,
                // each clamped to 0.01..5; for example, width 4 and length 10 give (2, 1, 2).
                var rot = MathUtilities.SafeLookRotation(segment);
                
                GameObject go = Arrows.Acquire(parent);
                go.transform.SetLocalPositionAndRotation(midPoint, rot);

                // The larger the arrow's length, and the larger the path's width, the larger the arrow will be
                go.transform.localScale = new Vector3(
                    Mathf.Clamp(width * 0.5f, 0.01f, 5),
                    1,
                    Mathf.Clamp(segment.magnitude * 0.2f, 0.01f, 5));
            }
        }

        /// <summary>
        /// Returns a fresh array holding the first child renderer of each active arrow, skipping
        /// arrows that have none.
        /// </summary>
        public Renderer[] GatherArrowRenderers()
        {
            ArrowRenderers.Clear();
            foreach (var go in Arrows.ActiveItems)
            {
                var childRenderer = go.GetComponentInChildren<Renderer>();
                if (childRenderer != null)
                    ArrowRenderers.Add(childRenderer);
            }

            return ArrowRenderers.ToArray();
        }

        /// <summary>
        /// Draws the raw path points rather than the generated mesh: a sphere at each point with a
        /// radius of 10% of the width, joined by lines in world space.
        /// </summary>
        protected virtual void OnDrawGizmosSelected()
        {
            if (Path?.Positions == null)
                return;

            var t = transform;

            var radius = Path.Width * 0.1f;

            var last = new Vector3();
            for (var ii = 0; ii < Path.Positions.Count; ii++)
            {
                var pos = t.TransformPoint(Path.Positions[ii]);
                Gizmos.DrawSphere(pos, radius);

                if (ii > 0)
                    Gizmos.DrawLine(last, pos);

                last = pos;
            }
        }
    }
}
