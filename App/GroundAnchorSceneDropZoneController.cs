/*
 * Lets a dragged ground anchor be placed in the scene, gated by the AR ground anchor feature. A
 * drop is accepted while any dragged anchor lacks a valid position. Handling the drop gives the
 * hit point to the first such anchor only, so others stay unplaced.
 */
using System.Collections.Generic;
using Lorsania;
using VALVIDEX.Utility;
using UnityEngine;

public class GroundAnchorSceneDropZoneController : SceneDropZoneController<IArGroundAnchor>
{
    public override Feature Feature => Features.ArGroundAnchor;

    public GroundAnchorSceneDropZoneController(SceneDropZoneControllerReferences references) : base(references)
    {
    }

    protected override bool CanDrop(IReadOnlyList<IArGroundAnchor> items, VBRaycastHit target)
    {
        foreach (var item in items)
        {
            if (!item.Position.Value.IsValid)
                return true;
        }

        return false;
    }

    protected override bool HandleDrop(IReadOnlyList<IArGroundAnchor> items, VBRaycastHit target)
    {
        foreach (var item in items)
        {
            if (!item.Position.Value.IsValid)
            {
                item.Position.Value = target.Point.ToVbPosition();
                return true;
            }
        }

        return false;
    }
}
