/*
 * Runtime gizmo targets and layers. Callers can add a target, optionally with a feature, or remove
 * one, and both calls return bool. They can also drop destroyed targets, clear all targets, and
 * create or remove layers.
 */
using RuntimeGizmos;
using UnityEngine;
using static TransformGizmoController;

public interface ITransformGizmoController
{
	ITransformGizmo TransformGizmo { get; }

	bool AddTarget(Transform target, Feature feature = null);
	bool RemoveTarget(Transform target);
	void RemoveDestroyedTargets();
	void ClearTargets();
	Layer CreateLayer();
	bool RemoveLayer(Layer layer);
}
