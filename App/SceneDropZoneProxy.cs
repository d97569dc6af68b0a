/*
 * Forwards drag-drop events from the nearest IDropZone above its tab content to the injected scene
 * drop zone, and forwards pointer exits to it as well. It registers on enable and unregisters on
 * disable. It also re-registers whenever the tab moves to another panel, because the parent drop
 * zone depends on where the tab sits.
 */
using Lorsania;
using UnityEngine;
using UnityEngine.EventSystems;
using WinDocky;
using Zenject;
using VALVIDEX;

/// <summary>
/// Wraps <see cref="ISceneDropZone"/> so it can be hooked onto a <see cref="TabContent"/>, passing on events from the
/// specified drop zone.
/// </summary>
public class SceneDropZoneProxy : ClickDropHandler, IPointerExitHandler
{
    #region Properties
    [field: SerializeField]
    public TabContent TabContent { get; private set; }
    [Inject]
    public readonly ISceneDropZone SceneDropZone;
    #endregion Properties

    #region Private Properties
    private IDropZone _parent = null;
    #endregion Private Properties

    #region Monobehaviour Messages
    protected virtual void OnEnable()
    {
        TabContent.Tab.OnPanelChanged += OnPanelChanged;
        RegisterDragAndDrop();
    }

    protected virtual void OnDisable()
    {
        TabContent.Tab.OnPanelChanged -= OnPanelChanged;
        UnRegisterDragAndDrop();
    }
    #endregion Monobehaviour Messages

    #region Private Methods
    private void OnPanelChanged(Panel oldPanel, Panel newPanel)
    {
        UnRegisterDragAndDrop();
        RegisterDragAndDrop();
    }

    private void RegisterDragAndDrop()
    {
        // The search starts at the content's parent, so a drop zone on the content itself is never
        // found.
        _parent = TabContent.Transform.parent.GetComponentInParent<IDropZone>();

        if (_parent == null)
        {
            return;
        }

        // Don't register the drop zone with itself.
        if (_parent == SceneDropZone)
        {
            _parent = null;
            return;
        }

        _parent.HandleDragDrop += OnDragDrop;
    }

    private void UnRegisterDragAndDrop()
    {
        // _parent is not cleared here; RegisterDragAndDrop always overwrites it before subscribing
        // again.
        if (_parent is not null)
        {
            _parent.HandleDragDrop -= OnDragDrop;
        }
    }

    private void OnDragDrop(System.Collections.Generic.IReadOnlyList<object> dragging, Vector2 pointerPosition, ref DragDropState state)
    {
        // State is passed by ref, so changes made by the scene drop zone reach the original
        // sender.
        SceneDropZone?.HandleDragDrop?.Invoke(dragging, pointerPosition, ref state);
    }

    /// <summary>
    /// The injected zone must implement IPointerExitHandler, or the cast throws.
    /// </summary>
    void IPointerExitHandler.OnPointerExit(PointerEventData pointer)
    {
        ((IPointerExitHandler)SceneDropZone).OnPointerExit(pointer);
    }
    #endregion Private Methods
}
