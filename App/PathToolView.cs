/*
 * View for path tools: it rebuilds the shape through the base path view, then passes the resulting
 * path data to a path renderer.
 */
using UnityEngine;
using WinDocky;
using VALVIDEX;

public interface IPathToolView : IShapeToolView
{
    PathRenderer PathRenderer { get; }
}

public sealed class PathToolView : BasePathToolView, IPathToolView
{
    [field: SerializeField] public PathRenderer PathRenderer { get; private set; }

    protected override bool RebuildShape(IShapeData shape)
    {
        if (!base.RebuildShape(shape))
        {
            return false;
        }

        // The renderer is only updated after a successful base rebuild.
        PathRenderer.OnPathChanged(shape as PathData, false);
        return true;
    }
}
