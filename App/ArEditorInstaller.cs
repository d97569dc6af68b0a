/*
 * Binds the AR editor's view component and controller, plus its ground anchor and location marker
 * helpers, into this installer's dependency container.
 */
using UnityEngine;
using Zenject;

public class ArEditorInstaller : VBMonoInstaller
{
  public override void InstallBindings()
  {
    // Runs the base installer's bindings before adding these.
    base.InstallBindings();
    BindFromComponent<IArEditorView>();
    BindNewInstance<ArEditorController>();
    BindNewInstance<ArViewTimeDataGatherer>();
    BindNewInstance<LocationMarkerPlacementController>();
    BindNewInstance<LocationMarkerSceneDropZoneController>();
    BindNewInstance<GroundAnchorSceneDropZoneController>();
    BindNewInstance<GroundAnchorSelection>();
    BindNewInstance<GroundAnchorSelectionController>();
    BindNewInstance<GroundAnchorDeleteController>();
  }
}
