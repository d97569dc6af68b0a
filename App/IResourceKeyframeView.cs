/*
 * Shows one task assignment's keyframes as normalized positions with interpolation flags, and
 * forwards clicks and drags to an event handler.
 */
using System;
using System.Collections.Generic;
using VALVIDEX.Controller;

public interface IResourceKeyframeView
{
    ResourceTaskAssignment Assignment { get; }
    List<DateTime> KeyframeDates { get; }

    /// <summary>
    /// The handler is settable, so it can be attached or swapped after the view exists.
    /// </summary>
    IResourceKeyframeViewEventHandler EventHandler { get; set; }

    void SetContent(
        ResourceTaskAssignment assignment,
        List<double> normalizedPositions,
        List<bool> interpolations);
}

public interface IResourceKeyframeViewEventHandler
{
    void OnInterpolationClicked(IResourceKeyframeView view, int index);
    void OnKeyframeClicked(IResourceKeyframeView view, int index);
    /// <summary>
    /// dragDelta is passed by ref, so the handler can change the value the caller sees after the
    /// call; width and release come along with it.
    /// </summary>
    void OnKeyframeDrag(IResourceKeyframeView view, int index, ref float dragDelta, float width, bool release);
}
