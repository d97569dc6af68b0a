/*
 * The base component for rendered shapes: it links to its data, caches its renderers and
 * colliders, and switches them on and off. Initialise supplies the renderer and collider arrays.
 * Enabled holds the persistent state, and SetTemporaryEnabled can only hide the shape on top of
 * it. The self-referencing TThis parameter lets subclasses such as PathObject name their own type.
 * Destroying the component also destroys its data.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using VALVIDEX.Utility;
using UnityEngine;
using UnityEngine.Events;
using TELSANIA;

namespace VALVIDEX
{
    /// <summary>
    /// A rendered shape
    /// </summary>
    public abstract class ShapeObject<TThis, TData> : MonoBehaviour, IShapeObject<TData>
        where TThis : ShapeObject<TThis, TData> where TData : IShapeData
    {
        private TData? _data;
        /// Cached data if the shape has one
        public virtual TData? Data
        {
            get => _data;
            set
            {
                _data = value;
                // The back-reference lets the data reach its owning object, and value must be
                // non-null here.
                _data!.Object = this;
            }
        }

        public Renderer[]? Renderers { get; private set; }

        public Collider[]? Colliders { get; private set; }

        private Renderer[]? _extraRenderers;

        public Renderer[]? ExtraRenderers
        {
            get => _extraRenderers;
            // Renderers assigned later, such as arrows, take the current Enabled state as soon as
            // they are set.
            set
            {
                _extraRenderers = value;
                SetRenderersEnabled(_extraRenderers, Enabled);
            }
        }

        protected Renderer? _renderer;

        public string SelectableName => Data!.Name;
        public string SelectableType => Data!.SelectableType;

        /// <summary>
        /// Cached on first access. Initialise seeds it with the first supplied renderer; otherwise
        /// GetComponent is used.
        /// </summary>
        public Renderer Renderer => _renderer = _renderer != null ? _renderer : GetComponent<Renderer>();

        public Color Color
        {
            get => Renderer.sharedMaterial.color;
            // Setting goes through Renderer.material, which gives this renderer its own material
            // instance, so other users of the shared material keep their colour.
            set => Renderer.material.color = value;
        }

        public bool Enabled { get; protected set; } = true;

        public abstract bool SupportsScatter { get; }

        # region Overrides

        public void Initialise(Renderer[] renderers, Collider[] colliders)
        {
            Renderers = renderers;
            Colliders = colliders;

            if (!renderers.IsNullOrEmpty())
                _renderer = renderers[0];
        }

        # endregion

        # region IProxy

        bool ISceneSelectable.AllowClickThrough => true;
        ITransformableObject IProxy<ITransformableObject>.Proxy => Data!;

        public bool IsHitVisible(ref VBRaycastHit hit)
        {
            // A hit counts only when the shape is enabled and the collider belongs to it. The hit
            // is then tagged with this shape's renderer.
            if (Enabled && Array.IndexOf(Colliders!, hit.Collider) > -1)
            {
                hit.Renderer = Renderer;
                return true;
            }

            return false;
        }

        # endregion

        # region Methods

        /// <summary>
        /// The persistent state: stored in Enabled and applied to the renderers, the extra
        /// renderers and the colliders.
        /// </summary>
        public void SetEnabled(bool enabled)
        {
            Enabled = enabled;
            SetObjectsEnabled(enabled);
        }

        public void SetTemporaryEnabled(bool enabled)
        {
            // ANDed with Enabled and not stored, so it can hide a shape but never show one that
            // SetEnabled turned off. For example, Enabled false with true gives false.
            SetObjectsEnabled(enabled & Enabled);
        }

        protected virtual void SetObjectsEnabled(bool enabled)
        {
            SetRenderersEnabled(Renderers!, enabled);
            SetRenderersEnabled(_extraRenderers, enabled);
            SetCollidersEnabled(Colliders!, enabled);
        }

        protected static void SetRenderersEnabled(Renderer[] renderers, bool enabled)
        {
            if (renderers != null)
            {
                for (var ii = 0; ii < renderers.Length; ii++)
                {
                    renderers[ii].enabled = enabled;
                }
            }
        }

        public static void SetCollidersEnabled(Collider[] colliders, bool enabled)
        {
            if (colliders != null)
            {
                foreach (var collider in colliders)
                {
                    // Null entries are skipped.
                    if (collider != null) collider.enabled = enabled;
                }
            }
        }

        public virtual void Destroy()
        {
            Destroy(gameObject);
        }

        # endregion

        #region IHasTransform

        string IComponent.name => name;
        GameObject IComponent.gameObject => gameObject;

        bool IComponent.enabled
        {
            get => enabled;
            set => enabled = value;
        }

        bool IComponent.TryGetComponent<T>(out T component)
        {
            return TryGetComponent(out component);
        }

        T IComponent.GetComponent<T>()
        {
            return GetComponent<T>();
        }

        T[] IComponent.GetComponents<T>()
        {
            return GetComponents<T>();
        }

        void IComponent.GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            GetComponentsInChildren(includeInactive, results);
        }

        Transform IHasTransform.transform => transform;

        #endregion

        /// <summary>
        /// The data's Destroy runs whenever this component is destroyed, including through
        /// Destroy() above.
        /// </summary>
        protected virtual void OnDestroy()
        {
            Data?.Destroy();
        }
    }
}
