/*
 * Acts as a shared interpolation hub: SetInterpolate only raises OnSetInterpolate, and two
 * eventful flags expose the current selection state.
 */
using System;
using Deets;

public class ResourceKeyframeInterpolation : IResourceKeyframeInterpolation
{
	public void SetInterpolate(bool interpolate)
	{
		OnSetInterpolate(interpolate);
	}

	public event Action<bool> OnSetInterpolate = _ => { };
	public EventfulValue<bool> IsSelectionInterpolated { get; } = new();
	public EventfulValue<bool> CanSetInterpolate { get; } = new();
}
