namespace TELVOZO.Win32
{
    /// <summary>
    /// Window message identifier as user32 passes it (a 32-bit unsigned value); MSG and CWPSTRUCT carry it.
    /// </summary>
    public enum WM : uint
    {
        DROPFILES = 0x0233
    }
}
