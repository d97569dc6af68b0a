/*
 * Installer for the task inspector that binds the inspector view from a component, a new
 * TaskInspectorController and the inspector data providers, including the visualisation style
 * provider.
 */
using VALVIDEX.Controller;
using VALVIDEX;
using UnityEngine;

public class TaskInspectorInstaller : VBMonoInstaller
{
    private void OnEnable()
    {
        // Applies the TaskInspector feature check to this game object each time it is enabled.
        FeatureEnforcer.Enforce(Features.TaskInspector, gameObject, false);
    }

    public override void InstallBindings()
    {
        base.InstallBindings();

        BindFromComponent<IInspectorView>();
        BindNewInstance<TaskInspectorController>();

        BindDataProviders();
    }

    private void BindDataProviders()
    {
        BindNewInstance<InspectorDataProviders>();
        BindVisualisation();
    }

    private void BindVisualisation()
    {
        BindNewInstance<BimLinksVisualisationStyleDataProvider>();
    }
}
