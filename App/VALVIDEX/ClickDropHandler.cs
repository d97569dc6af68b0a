/*
 * Turns a left-button release into a drop of the whole current selection. The selection is copied
 * into a pooled list and handed to the drop zone under the pointer as a Drop. If the drop reports
 * it was used, the pointer event is consumed and the pointer manager is told.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using WinDocky;

namespace VALVIDEX
{
    public class ClickDropHandler : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        private ISelection _selection;
        private IPointerManager _pointerManager;

        /// <summary>
        /// Left empty, but Unity's event system only sends pointer-up to an object that also
        /// handles pointer-down.
        /// </summary>
        public void OnPointerDown ( PointerEventData pointer )
        {
        }

        public void OnPointerUp ( PointerEventData pointer )
        {
            if( pointer.button != PointerEventData.InputButton.Left )
            {
                return;
            }

            // The selection is resolved on each release rather than in a constructor.
            Injector.Resolve( ref this._selection );

            // An empty selection drops nothing, so no drop zone is asked.
            if( this._selection.Count == 0 )
            {
                return;
            }

            var selectionObjects = ObjectPool.AcquireList<object>();
            selectionObjects.AddRange( this._selection );

            DragDropState result = IDropZone.Handle( pointer.pointerEnter, selectionObjects, pointer.position, DragDropState.Drop );
            // The list goes back to the pool straight after Handle, so nothing may keep a
            // reference to it.
            ObjectPool.Release( selectionObjects );

            if( result.IsUsed() )
            {
                pointer.Use();
                Injector.Resolve( ref this._pointerManager );
                this._pointerManager.UsePointer( pointer );
            }
        }
    }
}
