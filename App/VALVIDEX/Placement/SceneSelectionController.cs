/*
 * Turns left-button clicks that were not drags into selection changes, using a scene raycast that
 * prefers selectables. Repeated clicks along an identical ray cycle through stacked selectables
 * that allow click-through. Each such hit is added to ClickThrough and ignored on the next cast,
 * so the following click reaches the object behind it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace VALVIDEX.Placement
{
    using VBRaycastHit = VALVIDEX.Utility.VBRaycastHit;

    public class SceneSelectionController : IDisposable, IPointerUpHandler
    {
        public readonly IPointerManager PointerManager;
        public readonly ISceneRaycaster SceneRaycaster;
        public readonly ISelection Selection;
        public readonly ISelectionTypeController SelectionTypeController;

        public SceneSelectionController(IPointerManager pointerManager, ISceneRaycaster sceneRaycaster, ISelection selection, [InjectOptional] ISelectionTypeController selectionTypeController)
        {
            PointerManager = pointerManager;
            SceneRaycaster = sceneRaycaster;
            Selection = selection;
            SelectionTypeController = selectionTypeController;
            // Registered at construction, so Dispose must be called to remove the handler.
            PointerManager.AddHandler(PointerPriority.Minor, this);
        }

        public void Dispose()
        {
            PointerManager.RemoveHandler(PointerPriority.Minor, this);
        }

        private readonly HashSet<object> ClickThrough = new();
        private Ray _lastRay;

        public void OnPointerUp(PointerEventData pointer)
        {
            if (pointer.dragging || pointer.button != PointerEventData.InputButton.Left)
            {
                // Drags and other buttons end any click-through cycle without selecting.
                ClickThrough.Clear();
                return;
            }

            var ray = SceneRaycaster.ScreenPointToRay(pointer.position);
            if (ClickThrough.Count > 0)
            {
                // Any change in ray origin or direction, such as a moved pointer or camera,
                // restarts the cycle.
                if (_lastRay.origin != ray.origin || _lastRay.direction != ray.direction)
                    ClickThrough.Clear();
            }
            _lastRay = ray;

            VBRaycastHit hit = SceneRaycaster.RayCast(ray, ignore: ClickThrough, prioritiseSelectables: true);
            ISceneSelectable sceneSelectable = hit.Selectable;

            // Hitting a selectable without click-through, or hitting nothing, clears the set, so
            // the next click starts from the front again.
            if (sceneSelectable is { AllowClickThrough: true })
                ClickThrough.Add(sceneSelectable);
            else
                ClickThrough.Clear();

            Select(sceneSelectable, pointer);
        }

        private void Select(ISceneSelectable target, PointerEventData pointer)
        {
            // The event is marked used either way, and a null target still applies the selection
            // type, with null as the selectable.
            pointer.Use();

            // Without a selection type controller, the click sets the selection to the target.
            SelectionType type = SelectionTypeController == null ? SelectionType.Set : SelectionTypeController.CurrentType;

            Selection.ApplySelection(type, target?.Selectable);
        }
    }
}
