/*
 * Handles a click on an assignment preview at a normalized position.
 */
using VALVIDEX.Controller;

public interface IResourceKeyframePreviewEventHandler
{
    void OnPreviewClicked(ResourceTaskAssignment assignment, double normalizedPosition); 
}
