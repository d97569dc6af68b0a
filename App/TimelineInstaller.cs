/*
 * Registers the timeline's scene components and a new time span view with the container. Stream
 * timelines stop there, while other timelines also get a task filter, its controller and the view
 * controllers.
 */
using UnityEngine;
using Zenject;

public class TimelineInstaller : VBMonoInstaller
{
    [field:SerializeField] public bool IsStreamTimeline { get; private set; }

	public override void InstallBindings()
	{
        base.InstallBindings();
        
        BindFromComponent<ITaskFilterSettingsView>();
        BindFromComponent<IHorizontalMinMaxScrollbar>();
        BindFromComponent<ITimelinePopup>();
        BindNewInstance<TimeSpanView>();

        if(IsStreamTimeline)
            return;

        BindNewInstance<TaskFilter>();
        BindNewInstance<TaskFilter.Controller>();
        BindNewInstance<TaskFilterSettingsViewController>();
        BindNewInstance<ProjectTimeSpanViewController>();
        BindNewInstance<DateRangePickingController>();
	}
}
