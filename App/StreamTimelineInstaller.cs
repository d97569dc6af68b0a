/*
 * Registers the stream timeline's pieces with the container after the base installer's bindings.
 * The two view interfaces are bound from components. The items collection, its controller, the
 * rows and the time-span, path and keyframe-selection controllers are bound as new instances.
 */
using UnityEngine;
using Zenject;

public class StreamTimelineInstaller : VBMonoInstaller
{
    public override void InstallBindings()
    {
        base.InstallBindings();
            
        BindFromComponent<IStreamTimelineRowsView>();
        BindFromComponent<IStreamTimelineLabelsView>();

        BindNewInstance<StreamTimelineItems>();
        BindNewInstance<StreamTimelineItems.Controller>();
        
        BindNewInstance<StreamTimelineRows>();
        BindNewInstance<StreamTimelineRowsController>();
        
        BindNewInstance<StreamTimeSpanViewController>();

        BindNewInstance<StreamObjectPathController>();
        
        BindNewInstance<StreamObjectPathKeyframeSelectionController>();
    }
}
