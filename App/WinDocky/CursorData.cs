using UnityEngine;

namespace WinDocky
{
    /// <summary>
    /// A cursor image a zone asks for; see ICustomCursorZone.
    /// </summary>
    public class CursorData : ScriptableObject
    {
        /// <summary>
        /// Puts the system cursor back, e.g. when a resize drag ends.
        /// </summary>
        public static void Deactivate()
        {
            Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
        }
    }
}
