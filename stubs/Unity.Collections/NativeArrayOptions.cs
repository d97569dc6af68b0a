// Stand-in for Unity.Collections.NativeArrayOptions (managed memory is always cleared).
namespace Unity.Collections
{
    public enum NativeArrayOptions
    {
        UninitializedMemory = 0,
        ClearMemory = 1,
    }
}
