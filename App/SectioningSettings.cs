/*
 * Sectioning options: persisted preferences for the gizmo and for per-category cutting, plus
 * transient clipping state hidden from the field UI. Two queries decide whether a selectable or a
 * point gets cut.
 */
using Deets;
using UnityEngine;

public class SectioningSettings : ISectioningSettings, IItemData
{
    [field: DisplayName("Show Section Gizmo")]
    public EventfulValue<bool> ShowOverlay { get; } = LocalPrefs.Bool.Get("PreferencesViewController.ShowPlaneTool", true);

    [field: HideField]
    public EventfulValue<bool> IsClipping { get; } = new EventfulValue<bool>(false);

    [field: HideField]
    public EventfulValue<bool> PlaneToolEnabled { get; } = new EventfulValue<bool>(false);

    [field: HideField]
    public EventfulValue<ClippingData> ClippingData { get; } = new EventfulValue<ClippingData>();

    [field: DisplayName("Cut BIM Models")]
    public EventfulValue<bool> CutBim { get; } = LocalPrefs.Bool.Get("PreferencesViewController.CutBim", true);

    [field: DisplayName("Cut Resource")]
    public EventfulValue<bool> CutResource { get; } = LocalPrefs.Bool.Get("PreferencesViewController.CutResource", true);

    [field: DisplayName("Cut GIS")]
    public EventfulValue<bool> CutGis { get; } = LocalPrefs.Bool.Get("PreferencesViewController.CutGis", true);

    public bool IsSelectableClipped(ISceneSelectable sceneSelectable)
    {
        // Design models follow CutBim and other project objects follow CutResource. Distributables
        // follow CutResource, location markers are never cut, and any other selectable always is.
        return sceneSelectable switch
        {
            ProjectObject projectObject => projectObject.Data.IsDesignModel() ? CutBim : CutResource,
            DistributableObject => CutResource,
            LocationMarkerView => false,
            _ => true
        };
    }

    public bool IsClippedPosition(Vector3 position)
    {
        if (!IsClipping) return false;
        // A point is clipped when it lies on the side the direction points to. For example, with
        // the plane at the origin facing up and the point at (0,2,0), dot((0,-2,0),(0,1,0)) = -2 <
        // 0, so the point is clipped.
        return Vector3.Dot(ClippingData.Value.Position - position, ClippingData.Value.Direction) < 0f;
    }
}
