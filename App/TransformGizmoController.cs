/*
 * Keeps a stack of target sets for the transform gizmo, and only the top layer's targets are shown
 * by the gizmo. The bottom layer is made in the constructor, and the public target methods edit
 * that layer. CreateLayer pushes an empty layer on top, and RemoveLayer takes a layer out. Every
 * change goes through DelayedApply, which hands Apply to DelayCall instead of updating the gizmo
 * at once.
 */
using System;
using System.Collections.Generic;
using RuntimeGizmos;
using UnityEngine;

public class TransformGizmoController : ITransformGizmoController
{
    public ITransformGizmo TransformGizmo { get; }

    private readonly List<Layer> Layers = new List<Layer>();

    private Layer BottomLayer => Layers[0];
    private Layer TopLayer => Layers[Layers.Count - 1];

    public TransformGizmoController(ITransformGizmo transformGizmo, ITransformGizmoMode preferences)
    {
        TransformGizmo = transformGizmo;
        Layers.Add(new Layer(this));

        TransformGizmo.SetTransformType(preferences.Type.Value);
    }

    /// <summary>
    /// A feature below Advanced level is refused with false; a null feature goes straight to the
    /// bottom layer.
    /// </summary>
    public bool AddTarget(Transform target, Feature? feature = null) => 
        feature is { Level: < FeatureLevel.Advanced } ? 
            false : BottomLayer.AddTarget(target);

    public bool RemoveTarget(Transform target) =>
        BottomLayer.RemoveTarget(target);

    public void RemoveDestroyedTargets() => 
        BottomLayer.RemoveDestroyedTargets();

    public void ClearTargets() =>
        BottomLayer.ClearTargets();

    public Layer CreateLayer()
    {
        var layer = new Layer(this);
        Layers.Add(layer);

        layer.DelayedApply();

        return layer;
    }

    public bool RemoveLayer(Layer layer)
    {
        var lastIndex = Layers.Count - 1;
        // The loop stops at index 1, so the bottom layer can never be removed and returns false,
        // like an unknown layer.
        for (int i = lastIndex; i >= 1; i--)
        {
            if (ReferenceEquals(Layers[i], layer))
            {
                Layers.RemoveAt(i);
                // Only removing the top layer changes what the gizmo shows, so only then does the
                // new top layer reapply its targets.
                if (i == lastIndex)
                    TopLayer.DelayedApply();
                return true;
            }
        }
        return false;
    }

    public class Layer
    {
        public readonly TransformGizmoController Controller;

        private readonly HashSet<Transform> Targets = new HashSet<Transform>();

        public Layer(TransformGizmoController controller)
        {
            Controller = controller;
        }

        public bool AddTarget(Transform target)
        {
            // A null or duplicate target returns false and queues no apply.
            if (target == null || !Targets.Add(target)) 
                return false;

            DelayedApply();
            return true;
        }

        public bool RemoveTarget(Transform target)
        {
            if (target is null || !Targets.Remove(target)) 
                return false;

            DelayedApply();
            return true;
        }

        public void RemoveDestroyedTargets()
        {
            // Unity's == null also matches destroyed objects, which the is null check in
            // RemoveTarget does not, so destroyed transforms are dropped here.
            if (Targets.RemoveWhere(target => target == null) > 0)
                DelayedApply();
        }

        public void ClearTargets()
        { 
            Targets.Clear();
            DelayedApply();
        }

        #region Apply

        public void DelayedApply()
        {
            if (this != Controller.TopLayer)
                return;

            DelayCall.AddUnique(Apply);
        }

        public void Apply()
        {
            // This is checked again because layers may be added or removed between DelayedApply
            // and the queued call.
            if (this != Controller.TopLayer)
                return;

            Controller.TransformGizmo.ClearTargets();
            Controller.TransformGizmo.AddTargets(Targets);
        }

        #endregion
    }
}
