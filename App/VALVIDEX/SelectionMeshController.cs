/*
 * Tints the materials and sprites of selected items and restores their colours when they leave the
 * selection. Changes in any of five selection collections schedule one deferred rebuild. The
 * rebuild refreshes shader globals, restores everything tinted last time, then tints the current
 * project objects, resource instances, shapes and annotations again. Original colours are kept in
 * dictionaries so they can be put back.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace VALVIDEX
{
    public class SelectionMeshController : IDisposable
    {
        /// <summary>
        /// Only its alpha is used, as the blend weight in ApplySelectionColor.
        /// </summary>
        public static readonly Color SelectionColor = new Color( 0.5f, 0.5f, 1, 0.5f );
        public readonly ISelection Selection;

        public readonly IAnnotationSelection AnnotationSelection;
        public readonly IResourceInstanceSelection ResourceInstanceSelection;
        public readonly IResourceKeyframeSelection ResourceKeyframeSelection;
        public readonly IProjectObjectSelection ProjectObjectSelection;
        public readonly IShapeSelection ShapeSelection;

        public readonly IAssetReferences AssetReferences;

        /// <summary>
        /// Each dictionary stores what to restore and also marks an item as already tinted. A
        /// material shared by several renderers is therefore tinted only once.
        /// </summary>
        private readonly Dictionary< Material, Color > MaterialToOriginalColor = new Dictionary< Material, Color >( 1024 );
        private readonly Dictionary< SpriteRenderer, Color > SpriteRendererToOriginalColor = new Dictionary< SpriteRenderer, Color >( 128 );
        /// <summary>
        /// Shape materials keep their shape rather than a colour, because the restore colour is
        /// read from the shape data again.
        /// </summary>
        private readonly Dictionary< Material, IShapeData > MaterialToShapeData = new Dictionary< Material, IShapeData >( 128 );

        public SelectionMeshController (
            ISelection selection,
            IAnnotationSelection annotationSelection,
            IResourceInstanceSelection resourceInstanceSelection,
            IResourceKeyframeSelection resourceKeyframeSelection,
            IProjectObjectSelection projectObjectSelection,
            IShapeSelection shapeSelection,
            IAssetReferences assetReferences )
        {
            this.Selection = selection;

            this.AnnotationSelection = annotationSelection;
            this.ResourceInstanceSelection = resourceInstanceSelection;
            this.ResourceKeyframeSelection = resourceKeyframeSelection;
            this.ProjectObjectSelection = projectObjectSelection;
            this.ShapeSelection = shapeSelection;

            this.AssetReferences = assetReferences;

            this.AnnotationSelection.OnCollectionModified += this.OnSelectionChanged;
            this.ResourceInstanceSelection.OnCollectionModified += this.OnSelectionChanged;
            this.ResourceKeyframeSelection.OnCollectionModified += this.OnSelectionChanged;
            this.ProjectObjectSelection.OnCollectionModified += this.OnSelectionChanged;
            this.ShapeSelection.OnCollectionModified += this.OnSelectionChanged;

            // Shader globals are set at construction, before any selection change happens.
            this.SyncShaderGlobals();
        }

        public void Dispose()
        {
            this.AnnotationSelection.OnCollectionModified -= this.OnSelectionChanged;
            this.ResourceInstanceSelection.OnCollectionModified -= this.OnSelectionChanged;
            this.ResourceKeyframeSelection.OnCollectionModified -= this.OnSelectionChanged;
            this.ProjectObjectSelection.OnCollectionModified -= this.OnSelectionChanged;
            this.ShapeSelection.OnCollectionModified -= this.OnSelectionChanged;
        }

        private void OnSelectionChanged ()
        {
            // The rebuild is deferred through DelayCall.AddUnique instead of running inside each
            // collection event.
            DelayCall.AddUnique( this.UpdateSelectedMaterials );
        }

        private void UpdateSelectedMaterials ()
        {
            this.SyncShaderGlobals();
            // Everything from the previous pass is restored first, so items that were deselected
            // get their original colours back.
            this.ResetColors();

            foreach( IProjectObject projectObject in this.ProjectObjectSelection )
            {
                // Combined models are never tinted.
                if( !projectObject.Data.IsCombinedModel() )
                {
                    this.SelectRenderers( projectObject.Renderers );
                }
            }

            foreach( ResourceInstance instance in this.ResourceInstanceSelection.GetProxyEnumerator() )
            {
                if( instance.DistributableObject != null )
                {
                    this.SelectRenderers( ObjectDistribution.DistributableObject( instance ).Renderers );
                }
            }

            foreach( IShapeData shape in this.ShapeSelection )
            {
                // A shape with no Object gives null renderers, which SelectShapeRenderers ignores.
                this.SelectShapeRenderers( shape, shape.Object?.Renderers );
            }

            foreach( AnnotationPC annotation in this.AnnotationSelection )
            {
                // Destroyed annotation objects are skipped.
                if( !annotation.Object.IsNullOrDestroyed() )
                {
                    this.SelectSpriteRenderer( annotation.Object.CenterPanelSpriteRenderer );
                }
            }
        }

        private void SyncShaderGlobals ()
        {
            Color color = AssetReferences.SelectionColor;
            Shader.SetGlobalColor( "_SelectedColor", color );

            // The sub-selection colour depends on the selection count: more than one item uses the
            // multi colour.
            if( this.Selection.Count > 1 )
            {
                color = AssetReferences.MultiSubSelectionColor;
            }
            else
            {
                color = AssetReferences.SingleSubSelectionColor;
            }

            Shader.SetGlobalColor( "_SubSelectedColor", color );
        }

        private void SelectShapeRenderers ( IShapeData shapeData, Renderer[] renderers )
        {
            if( renderers is null )
            {
                return;
            }

            foreach( Renderer renderer in renderers )
            {
                this.SelectShapeRenderer( shapeData, renderer );
            }
        }

        private void SelectShapeRenderer ( IShapeData shapeData, Renderer renderer )
        {
            foreach( Material material in renderer.materials )
            {
                this.SelectShapeMaterial( shapeData, material );
            }
        }

        private void SelectShapeMaterial ( IShapeData shapeData, Material material )
        {
            // Already tinted in this pass, so it is not tinted again.
            if( this.MaterialToShapeData.ContainsKey( material ) )
            {
                return;
            }

            this.MaterialToShapeData.Add( material, shapeData );

            // The tint starts from the shape's data colour, not from the material's current
            // colour.
            Color color = this.ApplySelectionColor( shapeData.Color.ToColor() );
            material.color = color;
        }

        private void SelectRenderers ( Renderer[] renderers )
        {
            if( renderers is null )
            {
                return;
            }

            foreach( Renderer renderer in renderers )
            {
                this.SelectRenderer( renderer );
            }
        }

        private void SelectRenderer ( Renderer renderer )
        {
            // Unity's implicit bool check also rejects destroyed renderers.
            if( !renderer )
            {
                return;
            }

            foreach( Material material in renderer.materials )
            {
                this.SelectMaterial( material );
            }
        }

        private void SelectMaterial ( Material material )
        {
            if( this.MaterialToOriginalColor.ContainsKey( material ) )
            {
                return;
            }

            // The glTF colour is stored before tinting, so ResetColors can write it back with
            // SetColorGLTF.
            Color color = MaterialData.GetColorGLTF( material );

            this.MaterialToOriginalColor.Add( material, color );

            color = this.ApplySelectionColor( color );

            MaterialData.SetColorGLTF( material, color );
        }

        private void SelectSpriteRenderer ( SpriteRenderer spriteRenderer )
        {
            if( this.SpriteRendererToOriginalColor.ContainsKey( spriteRenderer ) )
            {
                return;
            }

            Color color = spriteRenderer.color;

            this.SpriteRendererToOriginalColor.Add( spriteRenderer, color );

            color = this.ApplySelectionColor( color );

            spriteRenderer.color = color;
        }

        private void ResetColors ()
        {
            foreach( KeyValuePair<Material, Color> pair in this.MaterialToOriginalColor )
            {
                // Unity's null comparison skips materials destroyed since they were tinted.
                if( pair.Key != null )
                {
                    MaterialData.SetColorGLTF( pair.Key, pair.Value );
                }
            }

            this.MaterialToOriginalColor.Clear();

            foreach( KeyValuePair<SpriteRenderer, Color> pair in this.SpriteRendererToOriginalColor )
            {
                if( !pair.Key.IsNullOrDestroyed() )
                {
                    pair.Key.color = pair.Value;
                }
            }

            this.SpriteRendererToOriginalColor.Clear();

            foreach( KeyValuePair<Material, IShapeData> pair in this.MaterialToShapeData )
            {
                if( pair.Key != null )
                {
                    // The colour is restored from the shape's data colour as it is now, not as it
                    // was at selection time.
                    pair.Key.color = pair.Value.Color.ToColor();
                }
            }

            this.MaterialToShapeData.Clear();
        }

        /// <summary>
        /// Example: with AssetReferences.SelectionColor (0,0,1) and colour (1,0,0,0.8), the
        /// difference is (-1,0,1), and a halfway blend gives (0,0,0.5). Alpha is then set back to
        /// 0.8.
        /// </summary>
        private Color ApplySelectionColor ( Color color )
        {
            float originalAlpha = color.a;

            Color selectionColor = this.AssetReferences.SelectionColor - color;
            color = Color.Lerp( color, selectionColor, SelectionColor.a );

            color.a = originalAlpha;

            return color;
        }
    }
}
