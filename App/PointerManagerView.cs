/*
 * Invisible UI Graphic that forwards EventSystem pointer callbacks to an IPointerManager and calls
 * its OnUpdate every frame so touches are polled. It draws nothing, because the Graphic rebuild
 * and dirty overrides are empty. Raycast always returns true, so the graphic accepts every point
 * the raycaster tests against it. Enabling, disabling or swapping the manager first clears its
 * pointers, which sends up events for anything still held.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

[RequireComponent(typeof(CanvasRenderer))]
public class PointerManagerView : Graphic,
    IPointerDownHandler,
    IPointerUpHandler,
    IDragHandler,
    IPointerEnterHandler,
    IPointerExitHandler
{
    private IPointerManager _pointerManager = global::PointerManager.Instance;
    public IPointerManager PointerManager
    {
        get => _pointerManager;
        set
        {
            _pointerManager.ClearPointers();
            _pointerManager = value;
        }
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        _pointerManager.ClearPointers();
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        _pointerManager.ClearPointers();
    }

    /// <summary>
    /// Touch emulation in the manager runs only while something calls OnUpdate each frame, as this
    /// method does.
    /// </summary>
    protected virtual void Update()
    {
        _pointerManager.OnUpdate();
    }

    public void OnPointerDown(PointerEventData pointer)
    {
        _pointerManager.OnPointerDown(pointer);
    }

    public void OnPointerUp(PointerEventData pointer)
    {
        _pointerManager.OnPointerUp(pointer);
    }

    public void OnDrag(PointerEventData pointer)
    {
        _pointerManager.OnDrag(pointer);
    }

    public void OnPointerEnter(PointerEventData pointer)
    {
        _pointerManager.OnPointerEnter(pointer);
    }

    public void OnPointerExit(PointerEventData pointer)
    {
        _pointerManager.OnPointerExit(pointer);
    }

    #region Graphic
    public override void SetVerticesDirty() { }
    public override void SetMaterialDirty() { }
    public override void Rebuild(CanvasUpdate update) { }
    protected override void UpdateGeometry() { }
    protected override void UpdateMaterial() { }
    protected override void OnDidApplyAnimationProperties() { }
    public override bool Raycast(Vector2 sp, Camera eventCamera) { return true; }
    public override Material defaultMaterial => defaultGraphicMaterial;
    #endregion
}
