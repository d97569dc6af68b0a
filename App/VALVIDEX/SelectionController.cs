/*
 * Keeps the selection context menu in step with four selection collections and carries out its
 * Geolocate, Reload and Remove commands. Any change to those collections rebuilds the menu entries
 * through CheckContextActions. Geolocate and Reload open a confirmation popup whose button does
 * the work. Project-object select and deselect callbacks mark objects with the Selected render
 * flag and watch them for destruction, so destroyed objects leave the selection. Dispose removes
 * exactly the handlers the constructor added.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace VALVIDEX
{
    public class SelectionController : IDisposable
    {
        public readonly IAnnotationSelection AnnotationSelection;
        public readonly IProjectObjectSelection ProjectObjectSelection;
        public readonly IProjectObjectDataSelection ProjectObjectDataSelection;
        public readonly IShapeSelection ShapeSelection;
        public readonly IKeyInputManager KeyInputManager;

        public readonly IDistributableObjects DistributableObjects;
        public readonly IProjectController ProjectController;
        public readonly IProjectObjectController ProjectObjectController;

        public readonly ISelectionContextActions ContextActions;
        public readonly IAnnotationDeleteController AnnotationDeleteController;
        public readonly IProjectObjectDeleteController ProjectObjectDeleteController;
        public readonly IProjectObjectDataDeleteController ProjectObjectDataDeleteController;
        public readonly IShapeDeleteController ShapeDeleteController;

        /// <summary>
        /// Created once and reused. The geolocate and remove actions are instead rebuilt on every
        /// check.
        /// </summary>
        private readonly NamedAction ReloadAction;
        
        private NamedAction _geolocateAction;
        private NamedAction _removeAction;

        public SelectionController (
            IAnnotationSelection annotationSelection,
            IProjectObjectSelection projectObjectSelection,
            IProjectObjectDataSelection projectObjectDataSelection,
            IShapeSelection shapeSelection,
            IKeyInputManager keyInputManager,
            IDistributableObjects distributableObjects,
            IProjectController projectController,
            IProjectObjectController projectObjectController,
            ISelectionContextActions contextActions,
            IAnnotationDeleteController annotationDeleteController,
            IProjectObjectDeleteController projectObjectDeleteController,
            IProjectObjectDataDeleteController projectObjectDataDeleteController,
            IShapeDeleteController shapeDeleteController )
        {
            this.AnnotationSelection = annotationSelection;
            this.ProjectObjectSelection = projectObjectSelection;
            this.ProjectObjectDataSelection = projectObjectDataSelection;
            this.ShapeSelection = shapeSelection;
            this.KeyInputManager = keyInputManager;
            
            this.DistributableObjects = distributableObjects;
            this.ProjectController = projectController;
            this.ProjectObjectController = projectObjectController;

            this.ContextActions = contextActions;
            this.AnnotationDeleteController = annotationDeleteController;
            this.ProjectObjectDeleteController = projectObjectDeleteController;
            this.ProjectObjectDataDeleteController = projectObjectDataDeleteController;
            this.ShapeDeleteController = shapeDeleteController;

            this.ReloadAction = new NamedAction( "Reload BIM Selection", this.ReloadCurrentSelection );

            // Project-object selection changes also get per-item callbacks, used for the render
            // flag and the destroy hook.
            this.ProjectObjectSelection.AddEvents( this.OnSelectProjectObject, this.OnDeselectProjectObject );

            this.ProjectObjectSelection.OnCollectionModified += this.CheckContextActions;
            this.ProjectObjectDataSelection.OnCollectionModified += this.CheckContextActions;
            this.ShapeSelection.OnCollectionModified += this.CheckContextActions;
            this.AnnotationSelection.OnCollectionModified += this.CheckContextActions;
        }

        public void Dispose()
        {
            this.ProjectObjectSelection.RemoveEvents( this.OnSelectProjectObject, this.OnDeselectProjectObject );

            this.ProjectObjectSelection.OnCollectionModified -= this.CheckContextActions;
            this.ProjectObjectDataSelection.OnCollectionModified -= this.CheckContextActions;
            this.ShapeSelection.OnCollectionModified -= this.CheckContextActions;
            this.AnnotationSelection.OnCollectionModified -= this.CheckContextActions;
        }

        private void CheckContextActions ()
        {
            // All is true for an empty collection, so in that case only ContainsEntireSelection
            // decides. Otherwise every selected object must have imported geo data.
            bool canGeolocate = this.ProjectObjectSelection.ContainsEntireSelection
                && this.ProjectObjectSelection.All( po => po.GetImportedGeoData( out _ ) );
            // The old instance is removed before a new one is made. Otherwise the previous action
            // object would stay in the menu beside the new one.
            this.ContextActions.Remove( this._geolocateAction );
            this._geolocateAction = new NamedAction( "Geolocate BIM Selection", this.GeolocateCurrentSelection );
            // Passed by ref, so the feature check may change or replace the action before it is
            // added.
            FeatureEnforcer.Enforce( Features.BIM, ref this._geolocateAction );

            this.ContextActions.AddOrRemove( canGeolocate, this._geolocateAction );
            // Reload is offered only when project-object data makes up the entire selection.
            this.ContextActions.AddOrRemove( this.ProjectObjectDataSelection.ContainsEntireSelection, this.ReloadAction );
            this.ContextActions.Remove( this._removeAction );
            this._removeAction = new NamedAction( "Remove Selection", this.RemoveSelection );
            FeatureEnforcer.Enforce( Features.BIM, ref this._removeAction );

            // Remove is rebuilt the same way as Geolocate and shown only when CanRemoveSelection
            // holds.
            this.ContextActions.AddOrRemove( this.CanRemoveSelection(), this._removeAction );
        }

        private void GeolocateCurrentSelection ()
        {
            // Objects are sorted into two lists once, when the popup opens. The button closure
            // later uses this snapshot, not the live selection.
            List<IProjectObject> relocatableObjects = new List<IProjectObject>();
            List<IProjectObject> nonRelocatableObjects = new List<IProjectObject>();

            foreach( IProjectObject projectObject in this.ProjectObjectSelection )
            {
                bool canGeolocate = projectObject.GetImportedGeoData( out _ );

                if( canGeolocate )
                {
                    relocatableObjects.Add( projectObject );
                }
                else
                {
                    nonRelocatableObjects.Add( projectObject );
                }
            }

            IUserInputView inputView = IPopupFactory<IUserInputView>.Create();

            inputView.Title = "Geolocate BIM Selection?";
            inputView.AddMultiLineTextField( "Can Geolocate" )
                     .Set( string.Join( '\n', relocatableObjects.Select( x => x.Data.ModelFileName ) ) );

            // The second field appears only when at least one object lacks geolocation data.
            if( nonRelocatableObjects.Count > 0 )
            {
                inputView.AddMultiLineTextField( "Cannot Geolocate (No Geolocation Data)" )
                         .Set( string.Join( '\n', nonRelocatableObjects.Select( x => x.Data.ModelFileName ) ) );
            }

            inputView.AddButton( "Geolocate", () =>
            {
                foreach( IProjectObject obj in relocatableObjects )
                {
                    // Only objects with geo data are relocated, each against the project's current
                    // grid offset.
                    obj.ReGeoLocate( this.ProjectController.ProjectData.gridOffset, true );
                }
            } );
            inputView.AddCancelButton( "Cancel" );
        }

        private void ReloadCurrentSelection ()
        {
            IUserInputView inputView = IPopupFactory<IUserInputView>.Create();

            inputView.Title = "Reload BIM Selection?";
            inputView
                .AddMultiLineTextField( "BIM(s) to reload" )
                .Set( string.Join( '\n', this.ProjectObjectDataSelection.Select( x => x.ModelFileName ) ) );

            // Reloads every selected data entry in turn, then empties the data selection.
            inputView.AddButton( "Reload", () =>
            {
                foreach( ProjectObjectData po in this.ProjectObjectDataSelection )
                {
                    this.ProjectObjectController.ReloadProjectObjectData( po );
                }

                this.ProjectObjectDataSelection.Clear();
            } );
            inputView.AddCancelButton( "Cancel" );
        }

        private void OnSelectProjectObject ( IProjectObject projectObject )
        {
            // Pairs with the unsubscribe in OnDeselectProjectObject, so a destroyed selected
            // object removes itself from the selection.
            projectObject.OnDestroyed += this.OnProjectObjectDestroyed;
            projectObject.SubObjectRenderFlags.AddFlag( SubObjectRenderFlags.Selected );
        }

        private void OnProjectObjectDestroyed ( IProjectObject projectObject )
        {
            this.ProjectObjectSelection.Remove( projectObject );
        }

        private void OnDeselectProjectObject ( IProjectObject projectObject )
        {
            // A destroyed object needs neither its event handler nor its render flag undone, so it
            // is skipped.
            if( projectObject.IsNullOrDestroyed() )
            {
                return;
            }

            projectObject.OnDestroyed -= this.OnProjectObjectDestroyed;
            projectObject.SubObjectRenderFlags.RemoveFlag( SubObjectRenderFlags.Selected );
        }

        private bool CanRemoveSelection ()
        {
            // Example: two project objects and one shape make a sum of 3. If Base also holds 3
            // items, removal is offered. If a fourth item of another kind is selected, Base is 4
            // and removal is hidden. Base must also be non-empty.
            int count = this.ProjectObjectSelection.Count + this.ProjectObjectDataSelection.Count + this.ShapeSelection.Count + this.AnnotationSelection.Count;
            return this.ProjectObjectSelection.Base.Count > 0 && this.ProjectObjectSelection.Base.Count == count;
        }

        private void RemoveSelection ()
        {
            // Only the first non-empty category in this order is deleted. With project objects and
            // shapes both selected, only the project objects are requested.
            if( !this.ProjectObjectSelection.IsNullOrEmpty() )
            {
                this.ProjectObjectDeleteController.RequestDelete( this.ProjectObjectSelection );
            }
            else if( !this.ProjectObjectDataSelection.IsNullOrEmpty() )
            {
                this.ProjectObjectDataDeleteController.RequestDelete( this.ProjectObjectDataSelection );
            }
            else if( !this.ShapeSelection.IsNullOrEmpty() )
            {
                this.ShapeDeleteController.RequestDelete( this.ShapeSelection );
            }
            else if( !this.AnnotationSelection.IsNullOrEmpty() )
            {
                this.AnnotationDeleteController.RequestDelete( this.AnnotationSelection );
            }
        }
    }
}
