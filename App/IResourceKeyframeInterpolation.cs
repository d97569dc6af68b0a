/*
 * Sets interpolation on keyframes and exposes whether the selection is interpolated and whether it
 * can be set.
 */
using System;
using Deets;

public interface IResourceKeyframeInterpolation
{
    event Action<bool> OnSetInterpolate;

    void SetInterpolate(bool interpolate);

    EventfulValue<bool> IsSelectionInterpolated { get; }
    EventfulValue<bool> CanSetInterpolate { get; }
}
