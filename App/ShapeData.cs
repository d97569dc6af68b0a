/*
 * Shared state and behaviour for shapes such as paths and work zones: identity, colour, task ids,
 * local positions and a stored VbTransform, plus the live scene object in Object. Subclasses
 * supply the description, editing, removal, task updates and how a finished transform is
 * committed. The explicit ITransformableObject members forward the end of a transform to that
 * hook, and RegisterUndo lets the hook record the change. Destroy notifies subscribers before
 * tearing down the scene object.
 */
using VALVIDEX;
using System;
using System.Collections.Generic;
using Lorsania.Unity;
using UnityEngine;

public abstract class ShapeData : IShapeData, ISelectable, ITransformableObject, IHasTransform, IHasMesh, ISceneSelectable
{
  public Feature Feature => Features.Shapes;

  public abstract string SelectableType { get; }

  public string Name { get; set; }

  public string GUID { get; set; }

  public bool Favourite { get; set; }

  public bool Removed { get; set; }

  /// <summary>
  /// Contains the total calculated surface area for this shape.
  /// </summary>
  public float SurfaceCapacity { get; set; }
  
  public VBColor32 Color { get; set; } = VBColor32.White;

  public VbTransform VbTransform { get; set; }

  public List<Vector3> Positions { get; set; }

  public HashSet<int> TaskIds { get; set; }

  /// <summary>Holds an <see cref="T:Lorsania.Programme.Unity.IShapeObject" /> corresponding with this <see cref="T:Lorsania.Programme.Unity.IShapeData" />. Usually either a <see cref="T:Lorsania.Programme.Unity.Polygon" /> or <see cref="T:Lorsania.Programme.Unity.Path" />.</summary>
  public IShapeObject Object { get; set; }

  /// <summary>
  /// Yields null when no live Object is attached; otherwise it reads the transform of the scene
  /// object through IHasTransform.
  /// </summary>
  public Transform transform => !this.Object.IsNullOrDestroyed() ? (this.Object as IHasTransform).transform : null;

  public string SelectableName => Name;
  
  protected ShapeData()
  {
  }

  /// <summary>
  /// Keeps the given task set and positions list by reference, so the caller and this shape share
  /// the same instances.
  /// </summary>
  protected ShapeData(string guid, string name, VBColor32 color, HashSet<int> taskIds, VbTransform transform, List<Vector3> positions)
  {
    GUID = guid;
    Name = name;
    Color = color;
    TaskIds = taskIds;
    VbTransform = transform;
    Positions = positions;
  }

  public abstract string GetDescriptionInternal();

  public abstract void Edit();

  public abstract void Remove();

  public abstract void SetTasks(HashSet<int> taskIds);

  /// <summary>Copies everything over from the other shape data, but does not copy the pointer to <see cref="P:Lorsania.Programme.Unity.ShapeData.Object" />.</summary>
  public virtual void CopyFrom(IShapeData other)
  {
    Name = other.Name;
    GUID = other.GUID;
    Favourite = other.Favourite;
    Removed = other.Removed;
    SurfaceCapacity = other.SurfaceCapacity;
    Color = other.Color;
    VbTransform = other.VbTransform;
    Positions = CollectionExtensions.ToListCopy<Vector3>(other.Positions);
    TaskIds = CollectionExtensions.ToSetNew<int>(other.TaskIds);
  }

  public virtual void SanitizePositions()
  {
    if (Positions.IsNullOrEmpty())
      return;
    Positions.RemoveDuplicates(1f);
  }

  /// <summary>
  /// Needs at least two points, else returns false with nothing changed. Closing appends the first
  /// point when the last differs, so A,B,C becomes A,B,C,A; opening drops the last point only when
  /// it equals the first, turning A,B,C,A back into A,B,C.
  /// </summary>
  public virtual bool TryCloseLoop(bool isClosed = true)
  {
    if (Positions == null || Positions.Count < 2)
      return false;

    Vector3 first = Positions[0];
    Vector3 last = Positions[Positions.Count - 1];
    if (isClosed)
    {
      if (last != first)
        Positions.Add(first);
    }
    else if (last == first)
      Positions.RemoveAt(Positions.Count - 1);
    // Reports success even when the points were already in the requested state.
    return true;
  }
  
  public void Destroy()
  {
    // Raised before Object is destroyed, so handlers can still reach the scene object.
    OnDestroyed?.Invoke(this);
    Object?.Destroy();
  }

  public event Action<IShapeData> OnDestroyed = _ => { };

  void ITransformableObject.BeginTransforming()
  {
  }

  void ITransformableObject.EndTransforming()
  {
    EndTransforming();
  }

  protected abstract void EndTransforming();

  /// <summary>
  /// Pushes the stored VbTransform onto the scene transform, the reverse of the subclasses'
  /// EndTransforming, which reads the scene transform into a new VbTransform.
  /// </summary>
  void ITransformableObject.OnTransformed()
  {
    VbTransform.Apply(transform, true);
  }

  /// <summary>Registers an eventsourced data object. Use when editors close.</summary>
  /// <typeparam name="TUndoData">The undodata type</typeparam>
  /// <param name="resultEvent">The result event</param>
  /// <param name="undoData">The undo data</param>
  protected void RegisterUndo<TUndoData>(IEvent resultEvent, TUndoData undoData, IUndoRedoGroup undoRedoGroup) where TUndoData : class, IEventData
  {
    Injector.Resolve<IUndoRedoEventSourcedController>().RegisterEvent(resultEvent, undoData, undoRedoGroup);
  }
}
