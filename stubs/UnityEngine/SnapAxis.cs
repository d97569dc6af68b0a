// Stand-in for the Unity engine: the axes a snap applies to.
namespace UnityEngine
{
    [System.Flags]
    public enum SnapAxis { None = 0, X = 1, Y = 2, Z = 4, All = X | Y | Z }
}
