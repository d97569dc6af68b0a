/*
 * Lists where a drop lands on a panel: nowhere, the center, or one of four edges.
 */
using UnityEngine;

namespace WinDocky
{
    public enum PanelDropTarget
    {
        None,
        Center,
        Left,
        Top,
        Right,
        Bottom
    }
}
