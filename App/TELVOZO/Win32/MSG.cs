/*
 * Sequential-layout message record for interop: window handle, message, its two parameters, a time
 * and a point, in that order.
 */
using System.Runtime.InteropServices;

namespace TELVOZO.Win32
{
    [StructLayout(LayoutKind.Sequential)]
    public struct MSG
    {
        public System.IntPtr hwnd;
        public WM message;
        public System.IntPtr wParam;
        public System.IntPtr lParam;
        public ushort time;
        public POINT pt;
    }
}
