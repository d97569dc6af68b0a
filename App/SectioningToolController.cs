/*
 * Drives the sectioning plane tool from settings, pointer input and key input. Turning on
 * PlaneToolEnabled enters placement mode: the plane follows the surface under the mouse every
 * frame until a left click fixes it and writes the clipping data into the shared settings. Escape,
 * right click or deselection cancels, which either restores the last placement or clears
 * everything. A placed plane can be clicked to re-place it or dragged along its normal. Its
 * previous position and direction are saved at each start, so a cancel can return to them.
 */
using System;
using System.Collections.Generic;
using VALVIDEX;
using VALVIDEX.Controller;
using VALVIDEX.Placement;
using VALVIDEX.Utility;
using UnityEngine;

public class SectioningToolController : ISectionToolController, IDisposable, IKeyInputHandler,
    UnityEngine.EventSystems.IPointerUpHandler, UnityEngine.EventSystems.IDragHandler
{
    public readonly IAssetReferencesPC AssetReferences;
    public readonly IInstantiator Instantiator;
    public readonly IKeyInputManager KeyInputManager;
    public readonly IPointerManager PointerManager;
    public readonly ICoroutineRunner CoroutineRunner;
    public readonly ISceneRaycaster SceneRaycaster;
    public readonly IMainCamera MainCamera;
    public readonly ISectioningSettings SectionSettings;
    public readonly ISectioningSelection Selection;

    public VbTransform GetSectionToolTransform
    {
        get
        {
            if (!SectionSettings.IsClipping)
            {
                return default;
            }

            return _sectioningPlane.From();
        }
    }

    /// <summary>
    /// Created once in the constructor from the prefab and reused for every placement; destroyed in
    /// Dispose.
    /// </summary>
    private ISectioningPlane _sectioningPlane;
    /// <summary>
    /// Set when a left drag grabs the plane and cleared on the next left pointer up, so that
    /// release is not treated as a click.
    /// </summary>
    private bool _draggingSectioningTool;

    /// <summary>
    /// The last committed placement, captured on entering placement mode or starting a drag.
    /// RestorePreviousTool uses it on cancel.
    /// </summary>
    private Vector3 _previousPos;
    private Vector3 _previousDir;

    /// <summary>
    /// Pushes the clip position against the normal. For example, a plane at (0,1,0) facing up clips
    /// at (0,0.99,0).
    /// </summary>
    private const float ZClippingPlaneOffset = -0.01f;

    public virtual KeyCode[] KeysHandled { get; } = new[]
    {
        KeyCode.Delete,
        KeyCode.Escape
    };

    public SectioningToolController(IAssetReferencesPC assetReferences, IInstantiator instantiator,
        IKeyInputManager keyInputManager, IPointerManager pointerManager, ICoroutineRunner coroutineRunner,
        ISceneRaycaster sceneRaycaster, IMainCamera mainCamera, ISectioningSettings sectionSettings, ISectioningSelection selection)
    {
        AssetReferences = assetReferences;
        Instantiator = instantiator;
        KeyInputManager = keyInputManager;
        PointerManager = pointerManager;
        CoroutineRunner = coroutineRunner;
        SceneRaycaster = sceneRaycaster;
        MainCamera = mainCamera;
        this.SectionSettings = sectionSettings;
        Selection = selection;

        GetPlanePrefab();

        SectionSettings.PlaneToolEnabled.OnValueChangedTo += OnPlaneTypeToggled;
        SectionSettings.ShowOverlay.OnValueChangedTo += OnShowToggled;

        CoroutineRunner.AddUpdateAction(ScalePlaneTool);
        Selection.OnItemRemoved += OnToolRemoved;
        PointerManager.AddHandler(PointerPriority.Scene, this);
        KeyInputManager.AddHandler(this);
    }

    public void Dispose()
    {
        if (!_sectioningPlane.IsNullOrDestroyed())
        {
            UnityEngine.Object.Destroy(_sectioningPlane.gameObject);
        }

        SectionSettings.PlaneToolEnabled.OnValueChangedTo -= OnPlaneTypeToggled;
        SectionSettings.ShowOverlay.OnValueChangedTo -= OnShowToggled;

        CoroutineRunner.RemoveUpdateAction(ScalePlaneTool);
        Selection.OnItemRemoved -= OnToolRemoved;
        PointerManager.RemoveHandler(PointerPriority.Scene, this);
        KeyInputManager.RemoveHandler(this);
    }

    private void OnToolRemoved(ISectioningTool tool)
    {
        // Losing the selection during placement counts as a cancel; a placed, idle plane is left
        // alone.
        if(tool.IsBeingPlaced)
            this.CancelTool();
    }

    private void GetPlanePrefab()
    {
        _sectioningPlane = Instantiator.Instantiate<ISectioningPlane>(AssetReferences.SectioningPlanePrefab);

        _sectioningPlane.ResetTool();
    }

    private void ScalePlaneTool()
    {
        if (_sectioningPlane != null && _sectioningPlane.IsActive)
        {
            _sectioningPlane.Scale(MainCamera.Camera);
        }
    }

    private void UpdatePlaneToolPosition()
    {
        // Casts a ray from the mouse, passing the plane's own colliders. With no valid hit, the
        // plane is hidden until the mouse is over a surface again.
        var vbRaycastHit = SceneRaycaster.MouseRayCast(-5,
            _sectioningPlane.Colliders);

        if (vbRaycastHit.IsValid)
        {
            _sectioningPlane.Place(vbRaycastHit.Point, vbRaycastHit.Normal);
        }
        else
        {
            _sectioningPlane.Hide();
        }
    }

    public virtual KeyInputPriority KeyPriority => KeyInputPriority.ShapeTools;

    public virtual void OnKeyEvent(KeyInputEvent keyEvent)
    {
        // Delete clears the tool whenever the sectioning selection holds anything. Escape only
        // cancels a placement in progress.
        if (Selection.Count > 0 &&
            keyEvent.Key == KeyCode.Delete)
        {
            ClearTool();
        }
        else if (keyEvent.Key == KeyCode.Escape && 
                   _sectioningPlane.IsBeingPlaced)
        {
            CancelTool();
        }
    }

    private void OnShowToggled(bool isOn)
    {
        if (!_sectioningPlane.IsPlaced) return;

        if (isOn)
        {
            _sectioningPlane.Show();
        }
        else
        {
            _sectioningPlane.Hide();
        }
    }

    private void OnPlaneTypeToggled(bool isOn)
    {
        if (isOn)
        {
            this.EnterPlacementMode();
        }
        else
        {
            ClearTool();
        }
    }

    private void EnterPlacementMode()
    {
        // The function handed to PointerTools selects the plane and saves a placed plane's pose
        // for a later cancel. It then shows the plane, starts per-frame mouse following and
        // returns the plane.
        PointerTools.TrySelectTool(this.CancelTool, () =>
        {
            this.Selection.Add(_sectioningPlane);
            if (_sectioningPlane.IsPlaced)
            {
                _previousPos = _sectioningPlane.transform.position;
                _previousDir = _sectioningPlane.transform.up;
            }

            _sectioningPlane.IsBeingPlaced = true;
            _sectioningPlane.Show();
            // Paired with the removal in ExitPlacementMode, which only removes it while
            // IsBeingPlaced is set.
            CoroutineRunner.AddUpdateAction(UpdatePlaneToolPosition);
            return _sectioningPlane;
        }, this.CancelTool);
    }


    public void OnPointerUp(UnityEngine.EventSystems.PointerEventData eventData)
    {
        switch (eventData.button)
        {
            case UnityEngine.EventSystems.PointerEventData.InputButton.Left:
                if (!_draggingSectioningTool)
                {
                    // While placing, a left click fixes the plane. Otherwise, a click that hits a
                    // placed plane re-enters placement mode so the plane can be moved.
                    if (_sectioningPlane.IsBeingPlaced)
                    {
                        OnLeftClickPlacement();
                        eventData.Use();
                    }
                    else if (_sectioningPlane.IsPlaced)
                    {
                        var ray = SceneRaycaster.ScreenPointToRay(Input.mousePosition);
                        if (_sectioningPlane.HitTest(ray))
                        {
                            EnterPlacementMode();
                            eventData.Use();
                        }
                    }
                }

                _draggingSectioningTool = false;
                break;

            case UnityEngine.EventSystems.PointerEventData.InputButton.Right:
                if (_sectioningPlane.IsBeingPlaced && !_draggingSectioningTool)
                {
                    eventData.Use();
                    this.CancelTool();
                }

                break;
        }
    }

    public void OnDrag(UnityEngine.EventSystems.PointerEventData eventData)
    {
        // Dragging only moves a placed plane that is not currently following the mouse.
        if (_sectioningPlane.IsBeingPlaced || !_sectioningPlane.IsPlaced) return;

        if (eventData.button == UnityEngine.EventSystems.PointerEventData.InputButton.Left)
        {
            // Until the plane is grabbed, each left drag event tests the mouse ray. The first one
            // over the plane grabs it and saves its pose for a cancel.
            if (!_draggingSectioningTool)
            {
                var ray = SceneRaycaster.ScreenPointToRay(Input.mousePosition);
                if (_sectioningPlane.HitTest(ray))
                {
                    _draggingSectioningTool = true;
                    _previousPos = _sectioningPlane.transform.position;
                    _previousDir = _sectioningPlane.transform.up;
                    eventData.Use();
                }
            }
        }

        if(!_draggingSectioningTool)
            return;
            
        eventData.Use();
        OnDraggingPlaneTool();
    }

    private void OnDraggingPlaneTool()
    {
        var ray = SceneRaycaster.ScreenPointToRay(Input.mousePosition);
        var camPos = this.MainCamera.Camera.transform.position;
        // The drag plane passes through the tool, with its normal pointing toward the camera.
        var camPlaneDir = (camPos - _sectioningPlane.transform.position);
        var dragPlane = new Plane(camPlaneDir, _sectioningPlane.transform.position);
        
        // A ray parallel to the drag plane or pointing away from it gives no hit and leaves the
        // tool where it is.
        if(!dragPlane.Raycast(ray, out var distance))
            return;
            
        var pos = ray.GetPoint(distance);
        // Only the offset along the tool's normal is kept, so the tool slides along its normal.
        // For example, a hit 2 above and 3 beside an upward-facing plane moves it 2 up.
        var dis = Vector3.Dot(pos - _sectioningPlane.transform.position, this._sectioningPlane.transform.up);
        _sectioningPlane.SetTranslation(dis);
        SetClipping(this._sectioningPlane.transform.position, this._sectioningPlane.transform.up);
    }

    private void OnLeftClickPlacement()
    {
        var vbRaycastHit = SceneRaycaster.MouseRayCast(-5,
            _sectioningPlane.Colliders);

        if (!vbRaycastHit.IsValid) return;

        SetClipping(vbRaycastHit.Point, vbRaycastHit.Normal);
        ExitPlacementMode();
    }

    private void CancelTool()
    {
        // Zero position and direction is the value ResetClipping writes, meaning there is no
        // previous clip. In that case the tool is cleared instead of restored.
        if (SectionSettings.ClippingData.Value.Position != Vector3.zero &&
            SectionSettings.ClippingData.Value.Direction != Vector3.zero)
        {
            RestorePreviousTool();
        }
        else
        {
            ClearTool();
        }
    }

    public void ClearTool()
    {
        // ExitPlacementMode runs after the reset. IsBeingPlaced is still set at that point, so the
        // per-frame mouse following is still removed.
        PointerTools.ReleaseCurrentTool(_sectioningPlane);

        _sectioningPlane.ResetTool();
        ResetClipping();

        SectionSettings.PlaneToolEnabled.Value = false;
        ExitPlacementMode();
    }

    private void RestorePreviousTool()
    {
        _sectioningPlane.Place(_previousPos, _previousDir);
        SetClipping(_previousPos, _previousDir);
        ExitPlacementMode();
    }

    private void ExitPlacementMode()
    {
        // Reapplies the overlay preference, so a committed plane stays hidden while the gizmo is
        // switched off, even though clipping still applies.
        OnShowToggled(SectionSettings.ShowOverlay.Value);

        if (_sectioningPlane.IsBeingPlaced)
        {
            CoroutineRunner.RemoveUpdateAction(UpdatePlaneToolPosition);
        }

        _sectioningPlane.IsBeingPlaced = false;
        Selection.Remove(_sectioningPlane);

        PointerTools.ReleaseCurrentTool(_sectioningPlane);
    }

    private void SetClipping(Vector3 pos, Vector3 dir)
    {
        // The flag is set before the data, and the stored position is offset by
        // ZClippingPlaneOffset along the normal.
        SectionSettings.IsClipping.Value = true;
        SectionSettings.ClippingData.Value = new ClippingData(pos + dir * ZClippingPlaneOffset, dir);
    }

    private void ResetClipping()
    {
        SectionSettings.IsClipping.Value = false;
        // CancelTool reads these zero vectors as meaning there is no previous clip.
        SectionSettings.ClippingData.Value = new ClippingData(Vector3.zero, Vector3.zero);
    }

    public void SetSectionToolTransform(Vector3 position, Quaternion direction)
    {
        // Enabling the setting may enter placement mode through OnPlaneTypeToggled.
        // ExitPlacementMode right after ends it, so the plane is placed directly at the given
        // pose.
        SectionSettings.PlaneToolEnabled.SetValue(true);
        ExitPlacementMode();
        _sectioningPlane.Place(position, direction * Vector3.up);
        SetClipping(position, direction * Vector3.up);
        OnShowToggled(SectionSettings.ShowOverlay.Value);
    }
}
