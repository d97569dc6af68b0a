/*
 * Connects a PC-specific project object controller to data and GIS events, leaving the actual
 * handling to inherited methods. Initialize subscribes to five data-controller events and one GIS
 * event, then initializes the object manager. Dispose removes the same subscriptions before
 * running the base cleanup. The GIS handler unsubscribes itself before forwarding, so only the
 * first GIS data setup after Initialize reaches OnProjectGisDataCreated.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class ProjectObjectControllerPC : ProjectObjectController {
  public ProjectObjectControllerPC(
    ICoroutineRunner coroutineHost,
    IProjectObjectDataController dataController,
    IGisLayerController gisLayerController,
    IProjectObjectLoader projectObjectLoader,
    IProjectObjectManager projectObjectManager,
    ISafeMode safeMode,
    IProjectLoadingScreenView projectLoadingScreenView
  ) : base(
    coroutineHost,
    dataController,
    gisLayerController,
    projectObjectLoader,
    projectObjectManager,
    safeMode,
    projectLoadingScreenView
  ) {
  }

  /// <summary>
  /// Handlers are attached before the manager initializes. Each subscription needs a matching
  /// removal in Dispose, or the data controller keeps referencing this instance and calls it after
  /// disposal.
  /// </summary>
  public override void Initialize() {
    DataController.OnProjectObjectCreated += LoadProjectObject;
    DataController.OnProjectObjectTransformed += OnProjectObjectTransformedInternal;
    DataController.OnProjectObjectRemoved += OnProjectObjectRemovedInternal;
    DataController.OnProjectObjectTerrainCuttingSet += OnProjectObjectTerrainCuttingSet;
    DataController.OnProjectObjectGeoLocationSet += OnProjectObjectGeoLocationSet;

    GisLayerController.OnProjectGisDataSetup += OnProjectGisDataSetup;

    ProjectObjectManager.Initialize();
  }

  public override void Dispose() {
    DataController.OnProjectObjectCreated -= LoadProjectObject;
    DataController.OnProjectObjectTransformed -= OnProjectObjectTransformedInternal;
    DataController.OnProjectObjectRemoved -= OnProjectObjectRemovedInternal;
    DataController.OnProjectObjectTerrainCuttingSet -= OnProjectObjectTerrainCuttingSet;
    DataController.OnProjectObjectGeoLocationSet -= OnProjectObjectGeoLocationSet;
    
    // This removal does nothing if the GIS handler has already unsubscribed itself, since removing
    // an absent delegate is harmless in C#.
    GisLayerController.OnProjectGisDataSetup -= OnProjectGisDataSetup;

    base.Dispose();
  }

  void OnProjectGisDataSetup(ProjectGisData gis) {
    // Unsubscribing here makes the handler one-shot, so later GIS setup events are ignored.
    GisLayerController.OnProjectGisDataSetup -= OnProjectGisDataSetup;
    OnProjectGisDataCreated(gis);
  }
}
