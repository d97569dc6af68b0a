/*
 * Holds the sectioning menu's state as observable values: clipping, clipping data, plane tool,
 * overlay, and which kinds of content are cut. It also tests whether a position or a selectable is
 * clipped.
 */
using VALVIDEX.Controller;
using UnityEngine;
using Deets;
using System.Runtime.CompilerServices;

/// <summary>
/// Sectioning menu state
/// </summary>
public interface ISectioningSettings : IItemData
{
    EventfulValue<bool> IsClipping { get; }
    EventfulValue<ClippingData> ClippingData { get; }
    EventfulValue<bool> PlaneToolEnabled { get; }
    EventfulValue<bool> ShowOverlay { get; }
    EventfulValue<bool> CutBim { get; }
    EventfulValue<bool> CutGis { get; }
    EventfulValue<bool> CutResource { get; }
    /// <summary>
    /// Answers for a single world position.
    /// </summary>
    bool IsClippedPosition(Vector3 position);
    bool IsSelectableClipped(ISceneSelectable sceneSelectable);
}
