/*
 * Accepts a drop of exactly one interactive toggle onto the scene. It turns the raycast hit into a
 * transform and passes both to the menu data, which raises the dropped event that the menu
 * controller handles.
 */
using VALVIDEX.Utility;
using System.Collections.Generic;

/// <summary>
/// Controller handling drops of interactive toggles into the scene.
/// </summary>
public class InteractiveSceneDropZoneController : SceneDropZoneController<InteractiveToggle>
{
    public readonly IInteractiveMenuData Data;

    public InteractiveSceneDropZoneController(
        IInteractiveMenuData data,
        SceneDropZoneControllerReferences references) 
        : base(references)
    {
        Data = data;
    }

    /// <inheritdoc/>
    protected override bool CanDrop(IReadOnlyList<InteractiveToggle> items, VBRaycastHit target)
        => items.Count == 1;

    protected override bool HandleDrop(IReadOnlyList<InteractiveToggle> items, VBRaycastHit target)
    {
        if (!items.TryGetOnlyOne(out var toggle))
            return false;

        // The position comes from the hit point and the rotation is always the default, so the
        // angle of the hit surface is ignored.
        var vbTransform = new VbTransform
        {
            Position = target.Point.ToVbPosition(),
            Rotation = VbRotation.Default
        };

        Data.InteractiveDropped(toggle, vbTransform);
        return true;
    }
}
