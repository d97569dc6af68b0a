/*
 * View for the polygon tool, adding nothing to the polygon tool view.
 */
using UnityEngine;
using WinDocky;

public interface IPolygonToolView : IBasePolygonToolView { }

public sealed class PolygonToolView : BasePolygonToolView, IPolygonToolView
{
}
