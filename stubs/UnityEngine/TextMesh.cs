// Stand-in for the Unity engine: TextMesh (3D text); it keeps its text and draws nothing.
namespace UnityEngine
{
    public sealed class TextMesh : Component
    {
        public string text { get; set; } = "";
    }
}
