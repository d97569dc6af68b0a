/*
 * Provides the base for interactive tools that draw and edit a point-by-point shape in the scene.
 * The constructor subscribes to mode changes, key and pointer input, a per-frame update and
 * pointer-target changes on shared services, and Dispose undoes those subscriptions. Each frame,
 * Update raycasts the cursor and applies snapping and any typed length, then stores the resulting
 * target; the target-change handler picks the click operation and moves the drawing point. In Draw
 * mode the last entry of Shape.Positions can be a temporary point that follows the cursor, flagged
 * by IsLastPointTemporary and left out of PlacedPointCount. Clicks add points, keys delete, cancel
 * or toggle between Draw and Edit, and CompleteTool recentres the pivot and hands the shape to the
 * tool controller.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public abstract class ShapeTool : IPointerTool, IKeyInputHandler, IPointerUpHandler
{
	/// <summary>
	/// Resolved from the injector inside the base constructor, so a subclass override runs before
	/// the subclass's own constructor body and cannot depend on its fields; the resolved object
	/// must implement IShapeToolView or the cast throws.
	/// </summary>
	protected abstract Type ViewType { get; }
	public readonly ShapeToolReferences References;
	public readonly IShapeToolView View;

	#region Shape properties
	/// <summary>
	/// Mode and shape are held on the shared tool state rather than on the tool, so other listeners
	/// of that state see the same values.
	/// </summary>
	public EventfulValue<ToolMode> Mode => References.State.Mode;

	public EventfulValue<IShapeData> EventfulShape => References.State.Shape;
	public IShapeData Shape => EventfulShape.Value;

	public event Action OnToolCancelled;

	/// <summary>
	/// True while the last entry of Shape.Positions is the cursor-following point rather than a
	/// placed one; the view receives this same instance.
	/// </summary>
	public readonly EventfulValue<bool> IsLastPointTemporary;

	public virtual bool CanMultiSelect => true;

	/// <summary>
	/// Falls back to the enum's default value when multi-select is disabled.
	/// </summary>
	public SelectionType SelectionType => CanMultiSelect ? References.SelectionTypeController.CurrentType
	                                                     : default;
	#endregion
		
	/// <summary>
	/// Lets listeners react to in-place edits of Positions, since mutating the list does not change
	/// the stored reference and so raises nothing by itself.
	/// </summary>
	public void OnShapeChanged() => EventfulShape.InvokeOnValueChanged();

	/// <summary>
	/// Takes the shared tool services and the scene's view of ViewType (showing the tool's shape), and registers what Dispose removes.
	/// </summary>
	protected ShapeTool()
	{
		References = Injector.Resolve<ShapeToolReferences>();
		View = (IShapeToolView)Injector.Resolve(ViewType);
		IsLastPointTemporary = new EventfulValue<bool>();
		View.SetShape(EventfulShape, IsLastPointTemporary);
		Mode.OnValueChanging += OnModeChanging;
		Mode.OnValueChangedFromTo += OnModeChanged;
		References.KeyInputManager.AddHandler(this);
		References.PointerManager.AddHandler(PointerPriority.Draw, this);
		References.CoroutineRunner.AddUpdateAction(Update);
		References.PointerTarget.Target.OnValueChangedTo += OnTargetChanged;
		References.Snapping.ShowView.Value = true;
		References.State.IsToolActive.Value = true;
	}


	#region Create

	/// <summary>
	/// Reuses the selection when it holds exactly one T with an empty GUID; otherwise cancels the
	/// current tool and builds a new T. With an active task the shape takes the task's colour and
	/// id; without one the colour comes from the new object's hash code and the task set is empty.
	/// </summary>
	public static T CreateAndSelect<T>(string name) where T : IShapeData, new()
	{
		// This needs to happen before we try to cancel the controller's current tool
		SelectionInspectorController.Open();

		var selection = Injector.Resolve<ISelection>();
		if (selection.TryGetOnlyOne(out var selectable) &&
		    selectable is T asT &&
		    asT.GUID.IsNullOrEmpty())
		{
			return asT;
		}

		Injector.Resolve<IToolController>()
		        .CancelTool();

		var activeTask            = Injector.Resolve<IActiveTask>();
		var projectTimeline       = Injector.Resolve<IProjectTimeline>();

		var shape = new T
		{
			Name = name
		};

		var activeTaskValue = activeTask.Value;
		if (activeTaskValue != null)
		{
			// ensure that we are inside the task period
			projectTimeline.ClampCurrentDateTime(activeTaskValue);

			shape.Color   = VALVIDEX.Controller.Unity.Colour(activeTaskValue).ToVBColor32();
			shape.TaskIds = new HashSet<int>
			{
				activeTaskValue.UniqueId
			};
		}
		else
		{
			shape.Color   = VALVIDEX.Controller.Unity.GetColour(shape.GetHashCode()).ToVBColor32();
			shape.TaskIds = new HashSet<int>();
		}

		// This will kick off the inspector for the selection
		selection.SetContents(shape);

		return shape;
	}

	#endregion


	#region Cancel

	/// <summary>
	/// Reverses every registration made in the constructor and also clears the selection, pointer
	/// target, typed length and shape; the view is told only when it still exists.
	/// </summary>
	public virtual void Dispose()
	{
		Mode.OnValueChanging -= OnModeChanging;
		Mode.OnValueChangedFromTo -= OnModeChanged;
		References.KeyInputManager.RemoveHandler(this);
		References.PointerManager.RemoveHandler(PointerPriority.Draw, this);
		References.CoroutineRunner.RemoveUpdateAction(Update);
		References.Selection.Clear();
		References.PointerTarget.Clear();
		References.PointerTarget.Target.OnValueChangedTo -= OnTargetChanged;
		References.Snapping.ShowView.Value = false;
		References.State.IsToolActive.Value = false;
		DeactivateContextualInput();

		EventfulShape.Value = null;
		if (!View.IsNullOrDestroyed())
		{
			View.SetShape(null, null);
		}
	}

	/// <summary>
	/// Counts every entry, including a temporary drawing point.
	/// </summary>
	protected virtual bool ExitWouldLoseData => Shape.Positions.Count > 0;

	/// <summary>
	/// Escape is handled in stages: a typed length is cleared first; then, if points exist, a
	/// confirmation dialog is shown and cancellation happens only if Exit is pressed. Returns true
	/// only when the tool was cancelled immediately.
	/// </summary>
	public bool TryCancel()
	{
		if (References.ContextualInput.HasValue)
		{
			References.ContextualInput.Clear();
			UpdateDrawingPoint();
			return false;
		}

		if (ExitWouldLoseData)
		{
			var dialog = IPopupFactory<IUserInputView>.Create();
			dialog.Title = "Exit Current Tool?";
			dialog.AddLabel("Exit and discard changes?");
			dialog.AddButton("Exit", References.ToolController.CancelTool);
			dialog.AddCancelButton("Cancel");
			return false;
		}

		References.ToolController.CancelTool();
		return true;
	}

	public void RemoveToolCancelledListeners()
	{
		// Assigning null removes every subscriber at once.
		OnToolCancelled = null;
	}
	#endregion


	#region Initialise
	
	/// <summary>
	/// Edits a fresh copy so the caller's object is untouched. Missing positions become an empty
	/// list, which starts Draw mode with the temporary flag set; any existing positions start Edit
	/// mode. The shape is stored before the mode is forced, so mode-change handlers see the new
	/// shape.
	/// </summary>
	public void Initialise<T>(T shape)
		where T : IShapeData, new()
	{
		var copy = new T();
		if (shape != null)
		{
			copy.CopyFrom(shape);
		}

		shape = copy;
		shape.Positions ??= new List<Vector3>();
		shape.Color ??= VBColor32.White;

		if (shape == null || shape.Positions.IsNullOrEmpty())
		{
			IsLastPointTemporary.Value = true;
			ValidateShape(shape, true);
			EventfulShape.Value = shape;
			Mode.ForceSetValue(ToolMode.Draw);
		}
		else
		{
			ValidateShape(shape, false);
			EventfulShape.Value = shape;
			Mode.ForceSetValue(ToolMode.Edit);
		}
	}

	/// <summary>
	/// Hook for subclasses; isNew is true when the shape arrived with no positions.
	/// </summary>
	protected virtual void ValidateShape(IShapeData shape, bool isNew)
	{
	}

	#endregion
	
		
	#region Local/Real-World Conversions

	/// <summary>
	/// Shape positions are kept in the view's local space, and the view's transform is moved to the
	/// first placed point in AddPoint.
	/// </summary>
	protected Vector3 LocalToWorld(Vector3 localPoint)
		=> ((IHasTransform)View).transform.TransformPoint(localPoint);

	protected Vector3 WorldToLocal(Vector3 worldPoint)
		=> ((IHasTransform)View).transform.InverseTransformPoint(worldPoint);

	#endregion



	
	#region Mode Changes

	/// <summary>
	/// Vetoes a switch to Edit by writing the current mode back into the requested value; with the
	/// default rule this happens while fewer than two points are placed.
	/// </summary>
	private void OnModeChanging(ref ToolMode mode)
	{
		if (mode == ToolMode.Edit && Shape != null && !CanEnterEditMode)
		{
			mode = Mode;
		}
	}

	protected virtual bool CanEnterEditMode => PlacedPointCount >= 2;

	/// <summary>
	/// Example: positions [A, B, C, cursor] while drawing give three placed points, and A is
	/// compared with C.
	/// </summary>
	public virtual bool CanCloseLoop => PlacedPointCount >= 3 && Shape.Positions[0] != Shape.Positions[PlacedPointCount - 1];

	public virtual bool CanCompleteShape => PlacedPointCount >= 2;

	/// <summary>
	/// Ends drawing first, so the loop is closed over placed points only; listeners are notified
	/// only when TryCloseLoop reports success.
	/// </summary>
	public virtual void CloseLoop()
	{
		if (Shape == null) return;
		
		IsDrawingNextPoint = false;
		if (Shape.TryCloseLoop(true))
		{
			OnShapeChanged();
			OnLoopClosed();
		}
	}

	protected virtual void OnLoopClosed()
	{
	}

	/// <summary>
	/// Order matters: the temporary point is removed before the pivot is computed, so it does not
	/// affect the bounds.
	/// </summary>
	public virtual void CompleteTool()
	{
		IsDrawingNextPoint = false;
		RecenterPivotPoint();
		Shape.SanitizePositions();
		References.ToolController.CompleteTool(Shape);
	}

	/// <summary>
	/// Shifts every local position by -pivot, so the pivot becomes the local origin. The shape's
	/// transform is then moved to the pivot's world position, leaving the world geometry in place.
	/// When the pivot is default, no vertices move, but the transform is still set to the world
	/// position of the local origin.
	/// </summary>
	protected void RecenterPivotPoint()
	{
		var pivot = GetDesiredPivotPoint();
		if (pivot != default)
		{
			MeshBuilder.MoveVertices(Shape.Positions, 0, Shape.Positions.Count, -pivot);
		}
		pivot                      = LocalToWorld(pivot);
		var shapeTransform = Shape.VbTransform;
		shapeTransform.Position = pivot.ToVbPosition();
		Shape.VbTransform  = shapeTransform;
	}

	/// <summary>
	/// Returns the bottom centre of the bounds. For example, centre (2, 3, 0) with extents (1, 1,
	/// 0) gives (2, 2, 0). Returns default when no bounds are returned.
	/// </summary>
	protected virtual Vector3 GetDesiredPivotPoint()
	{
		var bounds = MeshBuilder.CalculateBounds(Shape.Positions);
		return bounds.HasValue ? new Vector3(bounds.Value.center.x,
		                                     bounds.Value.center.y - bounds.Value.extents.y,
		                                     bounds.Value.center.z)
		                       : default;
	}

	#endregion
	
		
	#region Draw
	protected bool IsDrawingNextPoint
	{
		// Requires Draw mode, the temporary flag and at least one position.
		get => IsLastPointTemporary && Mode == ToolMode.Draw && Shape != null && Shape.Positions.Count > 0;
		set
		{
			// When TrySetValue reports no change, nothing else happens, so a cursor point is never
			// added twice.
			if (!IsLastPointTemporary.TrySetValue(value)) return;

			if (Shape != null)
			{
				if (value)
				{
					// Appends the cursor point and moves it straight to the current target.
					Shape.Positions.Add(default);
					UpdateDrawingPoint();
				}
				else if (Shape.Positions.Count > 1)
				{
					Shape.Positions.RemoveAt(Shape.Positions.Count - 1);
					OnShapeChanged();
				}
			}

			// Re-raises the current target so the click operation and drawing point are recomputed
			// for the new state.
			References.PointerTarget.Target.InvokeOnValueChanged();
		}
	}

	protected int PlacedPointCount
	{
		get
		{
			var count = Shape.Positions.Count;
			// For example, four positions while drawing count as three placed points.
			if (IsDrawingNextPoint) count--;
			return count;
		}
	}

	/// <summary>
	/// Runs every frame through the coroutine runner.
	/// </summary>
	protected virtual void Update()
	{
		if (Mode == ToolMode.Draw && !IsLastPointTemporary)
		{
			// Do nothing until a point has been placed
			References.PointerTarget.Target.Value = ShapeToolRaycastHit.Default;
			return;
		}

		var target = Raycast();
		ClampTarget(ref target);
		References.PointerTarget.Target.Value = target;
	}

	/// <summary>
	/// Hits on the view's own vertices, lines or faces take precedence. Only when the view reports
	/// None is the scene raycast; a scene hit is marked Other, snapped to the wireframe, and
	/// optionally snapped to an angle.
	/// </summary>
	ShapeToolRaycastHit Raycast()
	{
		var mousePosition = Input.mousePosition;
		var ray           = References.SceneRaycaster.ScreenPointToRay(mousePosition);

		// While drawing, the temporary last point is left out of the view's raycast, so the cursor
		// can land on the placed vertices, for example to close the outline, but not on itself.
		var ignoreLastPoints = IsDrawingNextPoint ? 1 : 0;
		var target      = View.Raycast(ray, ignoreLastPoints);
		if (target.type == ShapeToolRaycastHit.TargetType.None)
		{
			var hit = References.SceneRaycaster.RayCast(ray);
			if (hit.IsValid)
			{
				target.type      = ShapeToolRaycastHit.TargetType.Other;
				target.position  = hit.Point;
				target.normal    = hit.Normal;

				References.Snapping.SnapToWireframe(
					mousePosition, 
					hit, 
					ref target.position, 
					ref target.nearestPosition,
					ref target.isSnapped);

				if (CanSnapToAngle)
				{
					var positions = Shape.Positions;
					if (positions.Count >= 3)
					{
						// For [A, B, C, cursor], the last placed segment B to C is used as the
						// reference for angle snapping.
						References.Snapping.SnapToAngle(LocalToWorld(positions[^3]),
							LocalToWorld(positions[^2]),
							ref target.position);
					}
				}
			}
		}
		return target;
	}

	protected virtual bool CanSnapToAngle => true;
	/// <summary>
	/// The reference point is counted from the end of Positions; 2 skips the temporary point, so
	/// [A, B, cursor] measures from B.
	/// </summary>
	protected virtual int LastPositionOffset => 2;

	/// <summary>
	/// When a length has been typed, moves the target along the cursor's direction so that it lies
	/// exactly that distance from the previous point.
	/// </summary>
	protected virtual void ClampTarget(ref ShapeToolRaycastHit target)
	{
		if (References.ContextualInput.HasValue &&
		    IsLastPointTemporary &&
		    Shape.Positions.Count >= 2)
		{
			var positions     = Shape.Positions;
			var previousPoint = LocalToWorld(positions[^LastPositionOffset]);
			References.ContextualInput.TryClampValue(previousPoint, ref target.position);
		}
	}

	protected virtual void OnTargetChanged(ShapeToolRaycastHit target)
	{
		References.PointerTarget.Operation.Value = GetPointerTargetOperation(target);
		// A None target still updates the operation, but it leaves the drawing point and the
		// distance display unchanged.
		if (target.type == ShapeToolRaycastHit.TargetType.None) return;

		UpdateDrawingPoint();
		// The live distance is shown only while the user has not typed a value, so a typed length
		// is not overwritten.
		if (!References.ContextualInput.HasValue &&
		    TryGetCurrentDistance(target.position, out var distance, out _))
		{
			References.ContextualInput.SetDisplayValue(distance);
		}
	}

	/// <summary>
	/// Measures in local space from the reference point at LastPositionOffset and returns a unit
	/// direction; it returns false when there are fewer than two positions.
	/// </summary>
	protected virtual bool TryGetCurrentDistance(Vector3 worldPosition, out float distance, out Vector3 direction)
	{
		if (Shape.Positions.Count < 2)
		{
			distance  = 0;
			direction = Vector3.zero;
			return false;
		}

		var position     = WorldToLocal(worldPosition);
		var positions     = Shape.Positions;
		var previousPoint = positions[^LastPositionOffset];
		direction = position - previousPoint;
		distance  = direction.magnitude;
		direction /= distance;
		return true;
	}

	/// <summary>
	/// In Draw mode, any hit places a point. In Edit mode, a line hit bifurcates, a face or any
	/// other view hit selects, and None or a scene hit does nothing.
	/// </summary>
	protected virtual ShapeToolClickOperation GetPointerTargetOperation(ShapeToolRaycastHit target)
	{
		switch (Mode.Value)
		{
		case ToolMode.Draw:
			if (target.type == ShapeToolRaycastHit.TargetType.None)
				return ShapeToolClickOperation.None;
				
			return ShapeToolClickOperation.Place;
			
		case ToolMode.Edit:
			switch (target.type)
			{
			case ShapeToolRaycastHit.TargetType.None:
			case ShapeToolRaycastHit.TargetType.Other:
				return ShapeToolClickOperation.None;
				
			default:
			case ShapeToolRaycastHit.TargetType.Face:
				return ShapeToolClickOperation.Select;
				
			case ShapeToolRaycastHit.TargetType.Line:
				return ShapeToolClickOperation.Bifurcate;
			}

		default:
			return ShapeToolClickOperation.None;
		}
	}

	protected virtual void UpdateDrawingPoint()
	{
		if (!IsDrawingNextPoint) return;

		var target    = References.PointerTarget.Target.Value;
		var positions = Shape.Positions;
		// Overwrites the temporary last entry with the current target, converted to local space.
		positions[^1] = WorldToLocal(target.position);
		OnShapeChanged();
	}
	
	protected void ActivateContextualInput()
	{
		// Always discards a typed value, but activates input only while a temporary point exists
		// for it to apply to.
		References.ContextualInput.Clear();
		if (IsDrawingNextPoint) References.ContextualInput.Activate();
	}

	protected void DeactivateContextualInput()
	{
		References.ContextualInput.Deactivate();
	}

	#endregion
	
		
	#region Keyboard Events

	public virtual KeyInputPriority KeyPriority => KeyInputPriority.Tool;

	// The keys OnKeyEvent handles.
	public virtual KeyCode[] KeysHandled { get; } = { KeyCode.A, KeyCode.Return, KeyCode.KeypadEnter, KeyCode.Backspace, KeyCode.Delete, KeyCode.Escape, KeyCode.Space };

	public virtual void OnKeyEvent(KeyInputEvent keyEvent)
	{
		switch (keyEvent.Key)
		{
		case KeyCode.A:
			OnAKey(keyEvent);
			break;

		case KeyCode.Return:
		case KeyCode.KeypadEnter:
			OnReturnKey(keyEvent);
			break;

		case KeyCode.Backspace:
		case KeyCode.Delete:
			OnDeleteKey(keyEvent);
			break;

		case KeyCode.Escape:
			OnEscapeKey(keyEvent);
			break;

		case KeyCode.Space:
			OnSpaceKey(keyEvent);
			break;
		}
	}

	protected virtual void OnEscapeKey(KeyInputEvent keyEvent)
	{
		// The event is consumed in every phase, but the tool acts only when the key is released.
		keyEvent.Use();
		if (keyEvent.Phase == KeyInputPhase.End)
		{
			TryCancel();
		}
	}

	protected virtual void OnDeleteKey(KeyInputEvent keyEvent)
	{
		keyEvent.Use();
		if (keyEvent.Phase != KeyInputPhase.End) return;

		switch (Mode.Value)
		{
		case ToolMode.Draw:
			if (IsDrawingNextPoint) RemoveLastPoint();
			break;

		case ToolMode.Edit:
			DeleteSelectedPoints();
			break;
		}
	}

	/// <summary>
	/// Example: selected {3, 1} over [A, B, C, D] are sorted, then removed at 3 and then 1, leaving
	/// [A, C]. Indices beyond the list are skipped. When one point or none is left, the tool
	/// returns to Draw, because Edit needs two placed points by default.
	/// </summary>
	public void DeleteSelectedPoints()
	{
		References.ContextualInput.Clear();

		var selectedPoints = References.Selection.Points;
		if (selectedPoints.Count > 0)
		{
			var positions = Shape.Positions;
			var toDeleteList = ObjectPool.AcquireList<int>();
			toDeleteList.AddRange(selectedPoints);
			
			// We have to sort the list ourselves
			toDeleteList.Sort();

			// Iterate backwards to avoid shifting issues during removal
			for (int i = toDeleteList.Count - 1; i >= 0; i--)
			{
				int index = toDeleteList[i];
				if (index < positions.Count)
				{
					positions.RemoveAt(index);
				}
			}
			ObjectPool.Release(toDeleteList);

			// Clear selected points after deletion
			selectedPoints.Clear();

			if (positions.Count <= 1)
			{
				Mode.Value = ToolMode.Draw;
			}
			
			OnShapeChanged();
		}
	}

	protected virtual void OnReturnKey(KeyInputEvent keyEvent)
	{
		// Consumes Return without acting; subclasses can override this to add behaviour.
		keyEvent.Use();
	}

	protected virtual void OnAKey(KeyInputEvent keyEvent)
	{
		// Ctrl+A in Edit mode selects every index, or only index 0 when multi-select is off.
		if (Mode.Value == ToolMode.Edit && keyEvent.Control)
		{
			keyEvent.Use();
			if (keyEvent.Phase == KeyInputPhase.End)
			{
				if (CanMultiSelect)
				{
					for (int i = 0; i < Shape.Positions.Count; i++)
						References.Selection.Points.Add(i);
				}
				else
				{
					References.Selection.Points.Add(0);
				}
			}
		}
	}
	
	protected virtual void OnSpaceKey(KeyInputEvent keyEvent)
	{
		// A plain Space is not consumed and passes on to other handlers.
		if (!keyEvent.Control) return;
		
		keyEvent.Use();
		if (keyEvent.Phase == KeyInputPhase.End)
		{
			ToggleMode();
		}
	}

	#endregion
	
		
	#region Pointer Events

	void IPointerUpHandler.OnPointerUp(PointerEventData pointer)
	{
		// Releases that end a drag are ignored. Clicks act on the target computed in the last
		// Update, not on the pointer's own position.
		if (pointer.dragging) return;
		
		switch (pointer.button)
		{
		case PointerEventData.InputButton.Left:
			pointer.Use();
			OnLeftClick(References.PointerTarget.Target.Value);
			break;
		
		case PointerEventData.InputButton.Right:
			pointer.Use();
			OnRightClick(References.PointerTarget.Target.Value);
			break;
		}
	}
	
	protected virtual void OnLeftClick(ShapeToolRaycastHit target)
	{
		if (target.type != ShapeToolRaycastHit.TargetType.None && Mode == ToolMode.Draw)
		{
			AddPoint(target.position);
		}
	}

	protected virtual void OnRightClick(ShapeToolRaycastHit target) { }

	#endregion
	
		
	#region Adding/Removing Points

	protected virtual void AddPoint(Vector3 worldPosition)
	{
		References.ContextualInput.TryClear();
		// The first click moves the view and the shape transform to the click, so both initial
		// entries sit at the local origin: one placed point and one temporary point.
		if (Shape.Positions.Count == 0)
		{
			// First point also sets position
			((IHasTransform)View).transform.position = worldPosition;
			Shape.VbTransform = new VbTransform(
				worldPosition.ToVbPosition(),
				VbRotation.Default);
			
			// Add this first point twice - the second "start" point will be moved around as they drag
			var positions = Shape.Positions;
			positions.Add(default);
			positions.Add(default);
			ActivateContextualInput();
		}
		else
		{
			// A later click appends after the temporary point, which already sits at the clicked
			// target. The old temporary point therefore becomes placed, and the new entry becomes
			// the cursor point. For [A, cursor], the duplicate check compares against A.
			var localPoint    = WorldToLocal(worldPosition);
			var positions     = Shape.Positions;
			var placedPointCount = PlacedPointCount;
			if (placedPointCount > 0 && localPoint == positions[placedPointCount - 1])
			{
				// Don't allow points to be in the same position
				return;
			}
			
			positions.Add(localPoint);
		}

		OnShapeChanged();
	}

	public virtual void RemoveLastPoint()
	{
		var positions = Shape.Positions;
		// For [A, B, cursor], the cursor entry is dropped and B is moved to the cursor, so B
		// becomes the temporary point. With one or two entries, the shape is emptied; when it is
		// already empty, the tool is cancelled. TryClear keeps a typed length while Shift is held.
		if (positions.Count > 2)
		{
			References.ContextualInput.TryClear();
			positions.RemoveAt(positions.Count - 1);
			UpdateDrawingPoint();
		}
		else if (positions.Count > 0)
		{
			DeactivateContextualInput();
			positions.Clear();
			OnShapeChanged();
		}
		else
		{
			DeactivateContextualInput();
			References.ToolController.CancelTool();
		}
	}
	#endregion
		
	#region Mode

	protected virtual void OnModeChanged(ToolMode from, ToolMode to)
	{
		switch (to)
		{
		case ToolMode.Draw:
			OnEnterDrawMode();
			break;

		case ToolMode.Edit:
			OnEnterEditMode();
			break;
		}
	}

	protected virtual void OnEnterDrawMode()
	{
		// Restores the temporary point and clears the selection. Typed-length input is reactivated
		// when at least one position exists.
		IsDrawingNextPoint = true;
		References.Selection.Clear();

		References.ContextualInput.Clear();
		if (Shape != null)
		{
			var positions = Shape.Positions;
			if (positions.Count > 1)
			{
				ActivateContextualInput();
			}
			else if (positions.Count == 1)
			{
				UpdateDrawingPoint();
				ActivateContextualInput();
			}
			else
			{
				DeactivateContextualInput();
			}
		}
		
		References.PointerTarget.Target.InvokeOnValueChanged();
	}

	protected virtual void OnEnterEditMode()
	{
		// Removes the temporary point and stops typed-length input before the target is re-raised,
		// so Edit-mode operations are recomputed.
		IsDrawingNextPoint = false;
		DeactivateContextualInput();
		References.PointerTarget.Target.InvokeOnValueChanged();
	}

	protected void ToggleMode()
	{
		// A switch to Edit may still be vetoed by OnModeChanging.
		Mode.Value = Mode == ToolMode.Edit ? ToolMode.Draw : ToolMode.Edit;
	}
	#endregion

	public enum ToolMode
	{
		Draw,
		Edit
	}
}
