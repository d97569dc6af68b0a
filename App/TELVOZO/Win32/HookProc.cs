/*
 * Hook callback signature whose lParam is marshalled by reference as a MSG.
 */
using System;

namespace TELVOZO.Win32
{
    public delegate System.IntPtr HookProc(int code, System.IntPtr wParam, ref MSG lParam);
}
