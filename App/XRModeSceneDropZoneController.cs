/*
 * Accepts a dragged XR mode toggle dropped into the scene and passes the hit point to the shared
 * XR data, which raises its dropped event.
 */
using Zenject;
using Esri.ArcGISMapsSDK.Components;
using VALVIDEX.Placement;
using VALVIDEX.Utility;

public class XRModeSceneDropZoneController : SceneDropZoneController<XRModeToggle>
{
    public readonly IXRModeData Data;

    public XRModeSceneDropZoneController(IXRModeData data, SceneDropZoneControllerReferences references) : base(references)
    {
        Data = data;
    }

    protected override bool CanDrop(System.Collections.Generic.IReadOnlyList<XRModeToggle> items, VBRaycastHit target)
    {
        // Allows a drop only when exactly one toggle is dragged; zero or several toggles are
        // refused.
        return items.Count == 1;
    }

    protected override bool HandleDrop(System.Collections.Generic.IReadOnlyList<XRModeToggle> items, VBRaycastHit target)
    {
        // Uses the raycast hit point as the position and the default rotation, so the orientation
        // of the hit surface is ignored.
        var transform = new VbTransform
        {
            Position = target.Point.ToVbPosition(),
            Rotation = VbRotation.Default
        };

        Data.DropXRMode(transform);

        return true;
    }
}
