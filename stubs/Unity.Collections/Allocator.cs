// Stand-in for Unity.Collections.Allocator: memory here is managed, so the kind is only kept.
namespace Unity.Collections
{
    public enum Allocator
    {
        Invalid = 0,
        None = 1,
        Temp = 2,
        TempJob = 3,
        Persistent = 4,
    }
}
