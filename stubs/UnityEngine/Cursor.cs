// Stand-in for the Unity engine: the mouse cursor (no pointer is drawn headless; the last setting is kept).
namespace UnityEngine
{
    public enum CursorMode { Auto, ForceSoftware }
    public enum CursorLockMode { None, Locked, Confined }

    public static class Cursor
    {
        /// <summary>Stand-in only: the texture last given to SetCursor (null for the system cursor).</summary>
        public static Texture2D Texture { get; private set; }
        public static Vector2 Hotspot { get; private set; }
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }

        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode)
        {
            Texture = texture;
            Hotspot = hotspot;
        }
    }
}
