/*
 * Handles a plain left click on a project object that is a sub-selection target. The hit is mapped
 * from instance to entity and back to all instances of that entity. Those instance ids are applied
 * to the object's sub-selection with the current selection type, and the pointer event is
 * consumed. The handler is registered with the pointer manager at Last priority and removed with
 * that priority in Dispose.
 */
using System;
using VALVIDEX.Placement;
using VALVIDEX.Utility;
using UnityEngine;
using UnityEngine.EventSystems;

namespace VALVIDEX
{
    public sealed class SubSelectionController : IDisposable, IPointerUpHandler
    {
        public static readonly FormattedLogger Logger = FormattedLogger.NamedWithTwoParameters( "SubSelectionController" );
        public readonly IPointerManager PointerManager;
        public readonly ISceneRaycaster SceneRaycaster;
        public readonly ISelectionTypeController SelectionTypeController;
        public readonly ISubSelection SubSelection;
        public readonly IUndoRedo UndoRedo;

        public SubSelectionController (
            IPointerManager pointerManager,
            ISceneRaycaster sceneRaycaster,
            ISelectionTypeController selectionTypeController,
            ISubSelection subSelection,
            IUndoRedo undoRedo )
        {
            this.PointerManager = pointerManager;
            this.SceneRaycaster = sceneRaycaster;
            this.SelectionTypeController = selectionTypeController;
            this.SubSelection = subSelection;
            this.UndoRedo = undoRedo;

            this.PointerManager.AddHandler( PointerPriority.Last, this );
        }

        public void Dispose ()
        {
            this.PointerManager.RemoveHandler( PointerPriority.Last, this );
        }

        void IPointerUpHandler.OnPointerUp ( PointerEventData pointer )
        {
            // Drags, other buttons and an empty target set are ignored.
            if( pointer.dragging || pointer.button != PointerEventData.InputButton.Left || this.SubSelection.Targets.Count == 0 )
            {
                return;
            }

            VBRaycastHit raycast = this.SceneRaycaster.RayCast( pointer.position );

            // The hit must be a project object with data that is already one of the targets.
            if( raycast.Selectable is not IProjectObject projectObject || projectObject.Data == null || !this.SubSelection.Targets.Contains( projectObject ) )
            {
                return;
            }

            // The sub-selection entry is created before the instance check, so it can exist even
            // when the click selects nothing.
            ObjectSubSelection subSelection = this.SubSelection.GetOrCreate( projectObject );
            int instanceId = raycast.GetInstanceId( projectObject );

            if( instanceId < 0 )
            {
                return;
            }

            // Going through the entity id means a click on one instance selects every instance of
            // that entity.
            int entityId = projectObject.ModelLinker.InstanceIdToEntityId( instanceId );
            var instanceIds = ObjectPool.AcquireList<int>();

            if( projectObject.ModelLinker.TryConvertEntityIdToInstanceIds( entityId, instanceIds ) )
            {
                pointer.Use();

                SelectionType currentSelectionType = this.SelectionTypeController.CurrentType;

                subSelection.SelectedIds.ApplySelection( currentSelectionType, instanceIds );

                // Replace also narrows the target set to just this object.
                if( currentSelectionType == SelectionType.Replace )
                {
                    this.SubSelection.Targets.Set( projectObject );
                }
            }

            // The log is written whether or not the conversion succeeded. The pooled list is
            // released only after the log has read it.
            Logger.IfEnabled?.LogFormat( projectObject.Data.ModelFileName, $"{entityId}, {instanceIds.DeepToString( ", ", limit: 100 )}" );
            ObjectPool.Release( instanceIds );
        }
    }
}
