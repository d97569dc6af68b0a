/*
 * A shape tool view that exposes a procedural polygon shape.
 */
using UnityEngine.Events;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public interface IBasePolygonToolView : IShapeToolView {
   IProceduralPolygonShape ProceduralPolygonShape { get; }
}
