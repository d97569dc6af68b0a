namespace Brimeto.Technology.TrimBim
{
    /// <summary>
    /// An entity identified by its DWG handle.
    /// </summary>
    public sealed class DwgHandleIdentifier : BaseIdentifier
    {
        public DwgHandleIdentifier(ulong handle)
        {
            Handle = handle;
        }

        public ulong Handle { get; }

        public override string ToString() => Handle.ToString("X");
    }
}
