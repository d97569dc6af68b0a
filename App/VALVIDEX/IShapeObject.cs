/*
 * The contract for a rendered, selectable shape component that exposes its shape data, its
 * renderer and its enable state. The generic form narrows the data to a concrete type and still
 * serves the untyped view.
 */
using System.Runtime.CompilerServices;
using VALVIDEX.Controller;
using UnityEngine;

namespace VALVIDEX
{
    public interface IShapeObject : IHasMesh, IComponent, IHasTransform, ISceneSelectable, ISelectable, IProxy<ITransformableObject>
    {
        bool SupportsScatter { get; }

        Color Color { get; set; }

        bool Enabled { get; }

        Renderer Renderer { get; }

        IShapeData Data { get; }

        void Initialise(Renderer[] renderers, Collider[] colliders);

        void SetEnabled(bool enabled);

        void SetTemporaryEnabled(bool enabled);

        void Destroy();

        ISelectable ISceneSelectable.Selectable => Data;
    }

    public interface IShapeObject<TData> : IShapeObject where TData : IShapeData
    {
        new TData Data { get; set; }

        /// <summary>
        /// This default implementation routes the untyped Data through the typed property, so
        /// implementers only supply the typed one.
        /// </summary>
        IShapeData IShapeObject.Data => Data;
    }
}
