/*
 * Value type holding one ray hit plus the renderer, selectable and instance index tied to it.
 * Default has infinite distance, -1 indices and a zero normal, so it reads as invalid and any real
 * hit is nearer. TryReCastCloser overwrites the whole struct when a collider reports a nearer hit,
 * so one variable can collect the closest hit across many colliders. Renderer and Selectable are
 * looked up from Collider on first read and then stored.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace VALVIDEX.Utility {
    public struct VBRaycastHit {
        public static VBRaycastHit Default => new() {
            Distance = float.PositiveInfinity,
            TriangleIndex = -1,
            InstanceId = -1,
        };

        #region Property

        public Ray Ray { readonly get; set; }
        public Vector3 Point { readonly get; set; }
        public Vector3 Normal { readonly get; set; }
        public float Distance { readonly get; set; }
        public int TriangleIndex { readonly get; set; }
        public Transform Transform { readonly get; set; }
        public Collider Collider { readonly get; set; }

        public Renderer Renderer {
            get {
                if (_renderer == null && Collider != null) {
                    Collider.TryGetComponent(out _renderer);
                }

                return _renderer;
            }
            set => _renderer = value;
        }

        public ISceneSelectable Selectable {
            get {
                if (_selectable == null && Collider != null) {
                    // Searches the collider's own GameObject, then its parents.
                    _selectable = Collider.GetComponentInParent<ISceneSelectable>();
                }
                
                return _selectable;
            }
            set => _selectable = value;
        }
        
        public int InstanceId { readonly get; set; }
        
        /// <summary>
        /// A stored non-negative InstanceId wins; otherwise this returns Renderer's index in
        /// projectObject.Renderers, or -1 when it is absent.
        /// </summary>
        public int GetInstanceId(IProjectObject projectObject) {
            if (InstanceId >= 0) {
                return InstanceId;
            }

            // ReSharper disable once AssignNullToNotNullAttribute
            return Array.IndexOf(projectObject.Renderers, Renderer);
        }

        private Renderer _renderer;
        private ISceneSelectable _selectable;

        #endregion

        #region Helpers

        /// <summary>
        /// A real surface hit has a non-zero normal, so a zero normal marks an empty result such as
        /// Default.
        /// </summary>
        public bool IsValid => Normal != default;

        #endregion

        #region Constructor

        public VBRaycastHit(
            Vector3 point, Vector3 normal, float distance,
            int triangleIndex = -1,
            Transform transform = null, Collider collider = null, Renderer renderer = null, 
            ISceneSelectable selectable = null, int instanceId = -1
        ) {
            Ray = default;
            Point = point;
            Normal = normal;
            Distance = distance;
            TriangleIndex = triangleIndex;
            Transform = transform;
            Collider = collider;
            _renderer = renderer;
            _selectable = selectable;
            InstanceId = instanceId;
        }

        public VBRaycastHit(Ray ray, RaycastHit hit, Collider collider, Renderer renderer = null,
            ISceneSelectable selectable = null, int instanceId = -1
        ) {
            Ray = ray;
            Point = hit.point;
            Normal = hit.normal;
            Distance = hit.distance;
            TriangleIndex = hit.triangleIndex;
            Transform = hit.transform;
            Collider = collider;
            _renderer = renderer;
            _selectable = selectable;
            InstanceId = instanceId;
        }

        public VBRaycastHit(Ray ray, RaycastHit raycastHit, Renderer renderer = null,
            ISceneSelectable selectable = null, int instanceId = -1) : this(ray, raycastHit, raycastHit.collider,
            renderer, selectable, instanceId) { }

        /// <summary>
        /// The id is the renderer's position in renderers; -1 when it is absent, which
        /// GetInstanceId treats as unset.
        /// </summary>
        public VBRaycastHit(Ray ray, RaycastHit raycastHit, Renderer renderer, IList<Renderer> renderers, 
            ISceneSelectable selectable = null) : this(ray, raycastHit, 
            renderer, selectable, renderers.IndexOf(renderer)) { }

        #endregion

        public bool TryReCastCloser(Ray ray, Collider collider, Renderer renderer = null) {
            // Capping at the current Distance skips farther hits; from Default's infinite
            // distance, the first hit is always taken.
            if (collider.Raycast(ray, out var newHit, Distance) == false) {
                return false;
            }

            // An equal distance keeps the earlier hit.
            if (Distance <= newHit.distance) {
                return false;
            }

            // The new value drops any stored selectable and resets InstanceId to -1.
            this = new VBRaycastHit(ray, newHit, collider, renderer);

            return true;
        }
    }
}
