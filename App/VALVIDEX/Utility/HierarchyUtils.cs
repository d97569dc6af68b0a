/*
 * Static helpers for renderer bounds, ray picking and hidden component hosts. HitTestRenderers
 * raycasts against each renderer's own MeshCollider. A renderer without one is tested with a
 * single hidden shared MeshCollider, which is posed over the renderer and given its mesh. The
 * nearest hit is kept through VBRaycastHit.TryReCastCloser. That shared collider is built lazily
 * through CreateComponentHolder and reused by every call.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Rendering;

namespace VALVIDEX.Utility {
    public static class HierarchyUtils {
        #region TryGetBounds
        
        /// <summary>
        /// Returns false with default bounds when the list is reported null or empty, or holds only
        /// null entries. The first loop seeds min and max from the first non-null renderer, and the
        /// second loop widens them per axis. Example: (0,0,0)-(1,1,1) and (-1,2,0)-(0,3,5) merge
        /// into (-1,0,0)-(1,3,5).
        /// </summary>
        public static bool TryGetBounds(this IReadOnlyList<Renderer> renderers, out Bounds bounds) {
            bounds = default;
            
            if (renderers.IsNullOrEmpty()) {
                return false;
            }
            
            var i = 0;
            var min = new Vector3();
            var max = new Vector3();
            var foundAny = false;
            
            for (; i < renderers.Count; i++) {
                var renderer = renderers[i];
                if (renderer == null) {
                    continue;
                }
                
                var rendererBounds = renderer.bounds;
                min = rendererBounds.min;
                max = rendererBounds.max;
                foundAny = true;
                break;
            }
            
            // Starts again at the seeding renderer; merging it with itself leaves min and max
            // unchanged.
            for (; i < renderers.Count; i++) {
                var renderer = renderers[i];
                
                if (renderer == null) {
                    continue;
                }
                
                var rendererBounds = renderer.bounds;
                var rendererBoundsMin = rendererBounds.min;
                var rendererBoundsMax = rendererBounds.max;
                
                min.Set(Min(min.x, rendererBoundsMin.x), Min(min.y, rendererBoundsMin.y), Min(min.z, rendererBoundsMin.z));
                max.Set(Max(max.x, rendererBoundsMax.x), Max(max.y, rendererBoundsMax.y), Max(max.z, rendererBoundsMax.z));
            }
            
            if (foundAny) {
                bounds.SetMinMax(min, max);
            }
            
            return foundAny;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static float Min(float a, float b) {
            return a < b ? a : b;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static float Max(float a, float b) {
            return a > b ? a : b;
        }

        /// <summary>
        /// Builds the axis-aligned box around a transformed box. The center goes through the full
        /// matrix, including translation. Each half-extent axis goes through MultiplyVector, which
        /// ignores translation. Summing absolute components per world axis gives the enclosing
        /// extents. Example: a 90° turn about Z maps extents (2,1,0) to axes (0,2,0) and (-1,0,0),
        /// giving extents (1,2,0).
        /// </summary>
        public static Bounds TransformBounds(Matrix4x4 transform, Bounds localBounds) {
            var center = transform.MultiplyPoint(localBounds.center);
                
            var extents = localBounds.extents;
                
            var axisX = transform.MultiplyVector(new Vector3(extents.x, 0, 0));
            var axisY = transform.MultiplyVector(new Vector3(0, extents.y, 0));
            var axisZ = transform.MultiplyVector(new Vector3(0, 0, extents.z));
                
            extents.x = Mathf.Abs(axisX.x) + Mathf.Abs(axisY.x) + Mathf.Abs(axisZ.x);
            extents.y = Mathf.Abs(axisX.y) + Mathf.Abs(axisY.y) + Mathf.Abs(axisZ.y);
            extents.z = Mathf.Abs(axisX.z) + Mathf.Abs(axisY.z) + Mathf.Abs(axisZ.z);

            return new Bounds {
                center = center,
                extents = extents,
            };
        }

        #endregion

        #region Colliders & Cursor Testing

        private static MeshCollider _tempCollider;

        /// <summary>
        /// Unity's null check also rebuilds the hidden, unsaved host after its GameObject has been
        /// destroyed.
        /// </summary>
        private static MeshCollider TempCollider {
            get {
                if (_tempCollider == null) {
                    _tempCollider = CreateComponentHolder<MeshCollider>();
                    _tempCollider.gameObject.hideFlags = HideFlags.HideAndDontSave;
                    _tempCollider.cookingOptions = MeshColliderCookingOptions.None;
                }

                return _tempCollider;
            }
        }

        /// <summary>
        /// A null map or a missing entry returns false with a null renderer.
        /// </summary>
        public static bool IsColliderRendererVisible(Collider collider, Dictionary<Collider, Renderer> colliderToRenderer, out Renderer renderer) {
            if (colliderToRenderer != null && colliderToRenderer.TryGetValue(collider, out renderer)) {
                return renderer.IsRendering();
            }

            renderer = null;
            return false;
        }

        /// <summary>
        /// Returns Default, with infinite distance and IsValid false, when nothing is hit.
        /// </summary>
        public static VBRaycastHit HitTestRenderers(Ray ray, IEnumerable<Renderer> renderers) {
            var result = VBRaycastHit.Default;

            var tempColliderTransform = TempCollider.transform;
            // Back-face hits are enabled for the loop so faces seen from behind register, and the
            // caller's setting is restored afterwards.
            var queriesHitBackFaces = Physics.queriesHitBackfaces;
            Physics.queriesHitBackfaces = true;

            foreach (var renderer in renderers) {
                if (renderer.IsRendering() == false ||
                    renderer.TryGetSharedMesh(out var mesh) == false) {
                    continue;
                }

                var reCastWithTriangle = true;

                // A single line or point submesh excludes the whole renderer.
                for (int j = 0; j < mesh.subMeshCount; j++) {
                    var topology = mesh.GetSubMesh(j).topology;
                    var isReCastable = topology is MeshTopology.Quads or MeshTopology.Triangles;
                    reCastWithTriangle &= isReCastable;
                }

                if (reCastWithTriangle == false) {
                    continue;
                }

                MeshCollider collider;
                
                // Without its own MeshCollider, the renderer's world bounds act as a cheap reject
                // before the shared collider is posed.
                if (renderer.TryGetComponent(out collider) == false) {
                    if (renderer.bounds.IntersectRay(ray) == false) {
                        continue;
                    }

                    var rendererTransform = renderer.transform;
                    // Sharing the renderer's parent and copying its local position, rotation and
                    // scale gives the collider the renderer's world transform. The collider stays
                    // under that parent after the call.
                    tempColliderTransform.SetParent(rendererTransform.parent, false);
                    tempColliderTransform.localPosition = rendererTransform.localPosition;
                    tempColliderTransform.localRotation = rendererTransform.localRotation;
                    tempColliderTransform.localScale = rendererTransform.localScale;
                    TempCollider.sharedMesh = mesh;

                    collider = TempCollider;
                }

                // Each raycast is capped at the best distance so far, so only the nearest hit
                // survives.
                result.TryReCastCloser(ray, collider, renderer);
            }

            Physics.queriesHitBackfaces = queriesHitBackFaces;

            return result;
        }

        #endregion

        #region Component Host

        public static T CreateComponentHolder<T>(bool isActive = true) where T : Component {
            return CreateComponentHolder<T>(typeof(T).Name, isActive);
        }
        
        /// <summary>
        /// Deactivating first means an added MonoBehaviour gets no Awake until activation.
        /// TryGetComponent returns a component the GameObject already has, such as Transform,
        /// instead of adding another.
        /// </summary>
        public static T CreateComponentHolder<T>(string name, bool isActive = true) where T : Component {
            var go = new GameObject(name);
            
            if (isActive == false) {
                go.SetActive(false);
            }
            
            if (go.TryGetComponent<T>(out var component)) {
                return component;
            }
            else {
                return go.AddComponent<T>();
            }
        }
        
        public static Component CreateComponentHolder(Type type, bool isActive = true) {
            return CreateComponentHolder(type, type.Name, isActive);
        }
        
        /// <summary>
        /// Runtime-type counterpart of the generic overload, with the same rules.
        /// </summary>
        public static Component CreateComponentHolder(Type type, string name, bool isActive = true) {
            var go = new GameObject(name);
            
            if (isActive == false) {
                go.SetActive(false);
            }
            
            if (go.TryGetComponent(type, out var component)) {
                return component;
            }
            else {
                return go.AddComponent(type);
            }
        }

        #endregion
    }
}
