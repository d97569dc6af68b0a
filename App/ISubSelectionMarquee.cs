/*
 * Tests whether any visible sub-object of a project object or mesh lies within a screen rectangle.
 */
using UnityEngine;

public interface ISubSelectionMarquee
{
	bool IsAnyVisibleSubObjectWithinRect(IProjectObject projectObject, Rect screenRect);
	bool IsAnyVisibleSubObjectWithinRect(IHasMesh transformable, Rect screenRect);
}
