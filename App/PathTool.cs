/*
 * General path tool that completes only once at least two points are placed.
 */
using JetBrains.Annotations;
using UnityEngine;

public class PathTool : PathTool<IPathToolView>
{
    public override void CompleteTool()
    {
        if (PlacedPointCount <= 1)
        {
            return;
        }

        DeactivateContextualInput();
        base.CompleteTool();
    }
}
