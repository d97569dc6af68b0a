/*
 * Sequential layout keeps the fields in declared order for native interop: lParam, wParam,
 * message, then the window handle.
 */
using System.Runtime.InteropServices;

namespace TELVOZO.Win32
{
    [StructLayout(LayoutKind.Sequential)]
    public struct CWPSTRUCT
    {
        public System.IntPtr lParam;
        public System.IntPtr wParam;
        public WM message;
        public System.IntPtr hwnd;
    }

}
