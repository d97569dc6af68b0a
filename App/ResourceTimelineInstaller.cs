/*
 * Registers the resource timeline's dependencies with Zenject: the two view interfaces go through
 * BindFromComponent, while the keyframe, item and row controllers, event handlers and models each
 * go through BindNewInstance.
 */
using TELSANIA;
using Zenject;

public class ResourceTimelineInstaller : VBMonoInstaller
{
    private void OnEnable()
    {
        // Runs on every enable and checks this installer's own GameObject against the
        // ResourceTimeline feature.
        FeatureEnforcer.Enforce(Features.ResourceTimeline, gameObject);
    }

    public override void InstallBindings()
    {
        base.InstallBindings();

        BindFromComponent<IResourceTimelineRowsView>();
        BindFromComponent<IResourceTimelineLabelsView>();

        BindNewInstance<ResourceKeyframeView.Controller>();
        BindNewInstance<ResourceKeyframeViewEventHandler>();
        BindNewInstance<ResourceKeyframePreviewEventHandler>();

        BindNewInstance<ResourceTimeline>();

        BindNewInstance<ResourceTimelineItems>();
        BindNewInstance<ResourceTimelineItems.Controller>();
        BindNewInstance<ResourceTimelineItemEventController>();

        BindNewInstance<ResourceTimelineRows>();
        BindNewInstance<ResourceTimelineRowsController>();

    }
}
