/*
 * Callback taking a window handle and a pointer-sized value, returning bool.
 */
namespace TELVOZO.Win32
{
    public delegate bool EnumThreadDelegate(System.IntPtr Hwnd, System.IntPtr lParam);
}
