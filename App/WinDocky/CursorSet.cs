/*
 * A ScriptableObject asset, created from the WinDocky asset menu, that holds five cursor
 * references: one for moving and four for vertical, horizontal and diagonal resizing.
 */
using UnityEngine;

namespace WinDocky
{
    /// <summary>
    /// The cursors the docking widgets choose from in ICustomCursorZone.GetCursor.
    /// </summary>
    [CreateAssetMenu(menuName = nameof(WinDocky) + "/Cursor Set")]
    public class CursorSet : ScriptableObject
    {
        /// <summary>
        /// The backing fields are serialized, so these are set on the asset while code can only
        /// read them.
        /// </summary>
        [field: SerializeField] public CursorData Move { get; private set; }
        [field: SerializeField] public CursorData ResizeVertical { get; private set; }
        [field: SerializeField] public CursorData ResizeHorizontal { get; private set; }
        [field: SerializeField] public CursorData ResizeDiagonalUpRight { get; private set; }
        [field: SerializeField] public CursorData ResizeDiagonalUpLeft { get; private set; }
    }
}
