/*
 * Holds the resource timeline's mode flags. IsAnimationMode is read lazily on first access from a
 * local preference keyed by the project's data guid, defaulting to true, so ProjectController must
 * be usable by then.
 */
using UnityEngine;

public class ResourceTimeline : Timeline, IResourceTimeline
{
    public readonly IProjectController ProjectController;
    
    public EventfulValue<ResourceTimelineMode> Mode { get; } = new ();
    
    private EventfulValue<bool> _isAnimationMode;
    public EventfulValue<bool> IsAnimationMode => _isAnimationMode ?? (_isAnimationMode = LocalPrefs.Bool.Get(ProjectController.ProjectDataGuid + ".TimelineSettings.IsAnimating", true));

    public EventfulValue<bool> IsIsolatingResource { get; } = new ();
    
    public ResourceTimeline(IProjectController projectController)
    {
        ProjectController = projectController;
    }
}
