/// <summary>
/// When enabled, passes the object to FeatureEnforcer for the TaskTimeline feature. Binding
/// installs the base bindings first, then the bars view from a component and new instances of the
/// timeline, items, rows, their controllers and the task creation controller.
/// </summary>
public class TaskTimelineInstaller : VBMonoInstaller
{
    private void OnEnable()
    {
        FeatureEnforcer.Enforce(Features.TaskTimeline, gameObject);
    }

    public override void InstallBindings()
    {
        base.InstallBindings();

        BindFromComponent<ITaskTimelineBarsView>();
        BindNewInstance<TaskTimeline>();

        BindNewInstance<TaskTimelineItemEventController>();
        BindNewInstance<TaskTimelineItems>();
        BindNewInstance<TaskTimelineItems.Controller>();

        BindNewInstance<TaskTimelineRows>();
        BindNewInstance<TaskTimelineRowsController>();

        BindNewInstance<TaskCreationController>();
    }
}
