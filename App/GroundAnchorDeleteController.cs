/*
 * Removes the selected ground anchors by setting each anchor's position to VbPosition.NaN instead
 * of deleting the object. The prompt uses "Remove" as its verb and omits body text. The handler
 * shares its feature with location markers.
 */
using System.Collections.Generic;

public class GroundAnchorDeleteController : DeleteHandler<IArGroundAnchor>, IGroundAnchorDeleteController
{
    public override DeletePriority Priority => DeletePriority.GroundAnchor;
    public override Feature Feature => Features.LocationMarkers;
    protected override string DeleteVerb => "Remove";
    protected override bool IncludeBodyText => false;

    public GroundAnchorDeleteController(
        IDeleteManager deleteManager,
        IGroundAnchorSelection groundAnchorSelection
    ) : base(deleteManager, groundAnchorSelection)
    {
    }

    protected override void OnDelete(IEnumerable<IArGroundAnchor> arGroundAnchors)
    {
        foreach (var arGroundAnchor in arGroundAnchors)
        {
            arGroundAnchor.Position.Value = VbPosition.NaN;
        }
    }
}
