/*
 * Registers the selection inspector's services with the dependency container. These are the panel
 * data providers, the inspector view and its controller, and the resource, automation and
 * streaming helpers used by the panels. Each bind method covers one feature area. The view
 * interfaces come from scene components through BindFromComponent, while controllers and providers
 * are registered with BindNewInstance. Constructor dependencies of these types are resolved by the
 * container, for example the sub-selection for the mesh details provider and the main token for
 * the project user provider.
 */
using Zenject;
using Lorsania.Builder;
using TELSANIA.Resources;

public class SelectionInspectorInstaller : VBMonoInstaller 
{
    public override void InstallBindings()
    {
        // The base bindings are installed before this installer's own bindings.
        base.InstallBindings();
        
        BindDataProviders();
        BindAR();
        BindAutomations();
        BindBimElement();
        BindInspector();
        BindMaterials();
        BindObjectStreaming();
        BindProjectUsers();
        BindResourceParenting();
        BindResources();
        BindSelectionSets();
        BindSequences();
        BindViewStates();
    }

	/// <summary>
	/// Binds the general inspector panel providers and the transform providers.
	/// InspectorDataProviders is bound last in this group.
	/// </summary>
	private void BindDataProviders()
	{
		// This provider shows the shared context actions.
		BindNewInstance<SelectionContextActionsDataProvider>();

		// The transform providers are bound in a separate group, together with the clipboard
		// reader.
		BindTransformDataProviders();
		BindNewInstance<TELSANIA.Resources.ResourceActionsDataProvider>();
		BindNewInstance<TELSANIA.Resources.ResourceKeyframeDataProvider>();
		BindNewInstance<TELSANIA.Resources.ResourceMountDataProvider>();
		BindNewInstance<TELSANIA.Resources.ResourcePathDataProvider>();
		BindNewInstance<TELSANIA.Resources.ResourceDeploymentDataProvider>();
		BindNewInstance<AnnotationTaskLinksDataProvider>();
		BindNewInstance<AnnotationSettingsDataProvider>();
		BindNewInstance<AutomationSettingsDataProvider>();
		BindNewInstance<BimAppearanceDataProvider>();
		BindNewInstance<ImportSettingsDataProvider>();
		BindNewInstance<ProjectFileInspectorDataProvider>();
		BindNewInstance<ResourceTaskLinksDataProvider>();
		BindNewInstance<ShapeTaskLinksDataProvider>();
		BindNewInstance<AreaMeasurementInspectorDataProvider>();
		BindNewInstance<BoxZoneInspectorDataProvider>();
		BindNewInstance<CylinderZoneInspectorDataProvider>();
		BindNewInstance<DistanceMeasurementInspectorDataProvider>();
		BindNewInstance<PathInspectorDataProvider>();
		BindNewInstance<PolygonZoneInspectorDataProvider>();
		BindNewInstance<SelectableTaskSettingsDataProvider>();
		BindNewInstance<SequenceKeyframeSettingsDataProvider>();
		
		BindNewInstance<InspectorDataProviders>();
	}

	/// <summary>
	/// Binds one transform provider for each object kind that can be selected, together with a
	/// clipboard reader.
	/// </summary>
	private void BindTransformDataProviders()
	{
		BindNewInstance<BimTransformDataProvider>();
		BindNewInstance<ShapeTransformDataProvider>();
		BindNewInstance<AnnotationTransformDataProvider>();
		BindNewInstance<ResourceTransformDataProvider>();
		BindNewInstance<GroundAnchorTransformDataProvider>();
		BindNewInstance<LocationMarkerTransformDataProvider>();
		BindNewInstance<SystemClipboardReader>();
	}

	/// <summary>
	/// Binds the settings providers for AR view, visibility sets and location markers.
	/// </summary>
	private void BindAR()
	{
		BindNewInstance<ArViewSettingsDataProvider>();
		BindNewInstance<VisibilitySetSettingsDataProvider>();
		BindNewInstance<LocationMarkerSettingsDataProvider>();
	}

	/// <summary>
	/// Binds the automation context actions and the automation selection.
	/// </summary>
	private void BindAutomations()
	{
		BindNewInstance<Automation.AutomationContextActions>();
		BindNewInstance<Automation.AutomationSelection>();
	}

	/// <summary>
	/// Binds the BIM conflicts data and the BIM properties provider.
	/// </summary>
	private void BindBimElement()
	{
		BindNewInstance<BimConflictsInspectorData>();
		BindNewInstance<BimPropertiesInspectorDataProvider>();
	}

	/// <summary>
	/// The inspector view is taken from a scene component, and the selection controller is bound
	/// with it.
	/// </summary>
	private void BindInspector()
	{
		BindFromComponent<IInspectorView>();
		BindNewInstance<SelectionInspectorController>();
	}

	/// <summary>
	/// Binds the material providers and the mesh statistics provider.
	/// </summary>
	private void BindMaterials()
	{
		BindNewInstance<MaterialAssignmentDataProvider>();
		BindNewInstance<MaterialPropertiesDataProvider>();
		BindNewInstance<MaterialRenderDataProvider>();
		BindNewInstance<MeshDetailsDataProvider>();
	}

	/// <summary>
	/// Binds the object streaming settings and status providers and the alert providers.
	/// </summary>
	private void BindObjectStreaming()
	{
		BindNewInstance<LorsaniaSensGridAlertInspectorDataProvider>();
		BindNewInstance<LorsaniaSensGridProjectSettingsDataProvider>();
		BindNewInstance<ObjectStreamingSettingsDataProvider>();
		BindNewInstance<ObjectStreamingStatusDataProvider>();
	}

	/// <summary>
	/// Binds the project user provider.
	/// </summary>
	private void BindProjectUsers()
	{
		BindNewInstance<ProjectUserSettingsDataProvider>();
	}

	/// <summary>
	/// The mount point picker view comes from a component, and it is bound before the mounting,
	/// parenting and pathing controllers and menus.
	/// </summary>
	private void BindResourceParenting()
	{
		BindFromComponent<TELSANIA.Resources.IResourceMountPointPickerView>();

		BindNewInstance<TELSANIA.Resources.ResourceMountingController>();
		BindNewInstance<TELSANIA.Resources.ResourceParentMenu>();
		BindNewInstance<TELSANIA.Resources.ResourceChildrenMenu>();
		BindNewInstance<TELSANIA.Resources.ResourceMountingMenuController>();
		BindNewInstance<TELSANIA.Resources.ResourceMountPointPicker>();
		BindNewInstance<TELSANIA.Resources.ResourcePathingMenuViewController>();
	}

	/// <summary>
	/// The advanced resource views come from components, and each one gets its own view controller.
	/// </summary>
	private void BindResources()
	{
		BindFromComponent<IResourcesAdvancedView>();
		BindFromComponent<IResourcesTemplateAdvancedView>();

		BindNewInstance<ResourcesAdvancedViewController>();
		BindNewInstance<ResourcesTemplateAdvancedViewController>();
	}

	/// <summary>
	/// Binds the selection set provider.
	/// </summary>
	private void BindSelectionSets()
	{
		BindNewInstance<SelectionSetSettingsDataProvider>();
	}

	/// <summary>
	/// Binds the sequence provider.
	/// </summary>
	private void BindSequences()
	{
		BindNewInstance<SequenceInspectorDataProvider>();
	}

	/// <summary>
	/// Binds the view state provider.
	/// </summary>
	private void BindViewStates()
	{
		BindNewInstance<ViewStateInspectorDataProvider>();
	}
}
