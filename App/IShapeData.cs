using VALVIDEX;
using System;
using System.Collections.Generic;
using Lorsania.Unity;
using UnityEngine;

/// <summary>
/// Shared contract for the shapes in the scene. A shape with no positions counts as invalid and has
/// no description.
/// </summary>
public interface IShapeData :
  ISelectable,
  ITransformableObject,
  IHasTransform,
  IHasMesh,
  ISceneSelectable
{
  event Action<IShapeData> OnDestroyed;

  string Name { get; set; }

  string GUID { get; set; }

  bool Favourite { get; set; }

  bool Removed { get; set; }

  /// <summary>
  /// Contains the total calculated surface area for this shape.
  /// </summary>
  float SurfaceCapacity { get; set; }

  VBColor32 Color { get; set; }

  VbTransform VbTransform { get; set; }

  List<Vector3> Positions { get; set; }

  HashSet<int> TaskIds { get; set; }

  /// <summary>
  /// Holds an <see cref="IShapeObject"/> corresponding with this <see cref="IShapeData"/>. Usually either a <see cref="Polygon"/> or <see cref="Path"/>.
  /// </summary>
  IShapeObject Object { get; set; }
  
  void CopyFrom(IShapeData other);
  
  void SanitizePositions();

  bool TryCloseLoop(bool isClosed = true);
  
  string GetDescriptionInternal();

  void Edit();
  
  void Remove();
  
  void Destroy();
  
  void SetTasks(HashSet<int> taskIds);
  
  string ISelectable.SelectableName => Name;

  public bool IsValid => !this.Positions.IsNullOrEmpty();

  /// <summary>
  /// Returns null for invalid shapes without calling GetDescriptionInternal.
  /// </summary>
  public string GetDescription() => !this.IsValid ? null : this.GetDescriptionInternal();
}
