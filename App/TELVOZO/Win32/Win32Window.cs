/*
 * Declares POINT and RECT structs laid out like the user32 point and rectangle types, and a static
 * Window class of user32 imports. These imports enumerate a thread's windows, read window bounds
 * and visibility, and fetch a window's class name and title. The raw class-name and title imports
 * are private and wrapped by public string overloads that size a StringBuilder and cut it to the
 * character count the call reports.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace TELVOZO.Win32
{
	/// <summary>
	/// Sequential layout keeps x then y in declared order so the struct can be passed to native
	/// calls as a point.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct POINT
	{
		public int x;
		public int y;

		public POINT(int aX, int aY)
		{
			x = aX;
			y = aY;
		}

		public override readonly string ToString()
		{
			// Formats as "(x, y)", e.g. x = 3, y = 4 gives "(3, 4)".
			return string.Format("({0}, {1})", x, y);
		}
	}

	[StructLayout(LayoutKind.Sequential)]
	public struct RECT
	{
		public int Left;
		public int Top;
		public int Right;
		public int Bottom;
		public RECT(int left, int top, int right, int bottom)
		{
			Left = left;
			Top = top;
			Right = right;
			Bottom = bottom;
		}

		public override readonly string ToString()
		{
			// Formats the edges in Left, Top, Right, Bottom order, e.g. "(0, 0, 800, 600)".
			return string.Format("({0}, {1}, {2}, {3})", Left, Top, Right, Bottom);
		}
	}

	public static class Window
    {
		/// <summary>
		/// EnumThreadWindows invokes the callback for each top-level window owned by the thread and
		/// passes lParam through to it.
		/// </summary>
		[DllImport("user32.dll")]
		public static extern bool EnumThreadWindows(uint dwThreadId, EnumThreadDelegate lpfn, IntPtr lParam);

		[DllImport("user32.dll", SetLastError = true)]
		public static extern bool GetWindowRect(IntPtr hwnd, out RECT lpRect);

		[DllImport("user32.dll")]
		public static extern bool IsWindowVisible(IntPtr hWnd);

		[DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Auto)]
		static extern int GetClassName(IntPtr hWnd, StringBuilder lpClassName, int nMaxCount);

		public static string GetClassName(IntPtr hWnd)
		{
			var buff = new StringBuilder(256);
			// Win32 returns the number of characters copied, or 0 on failure, so a failed call
			// yields an empty string. Names longer than 255 characters are truncated to fit the
			// 256-slot buffer.
			var count = GetClassName(hWnd, buff, 256);
			return buff.ToString(0, count);
		}

		[DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Auto)]
		static extern int GetWindowTextLength(IntPtr hWnd);

		[DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
		static extern int GetWindowText(IntPtr hWnd, StringBuilder lpString, int nMaxCount);

		public static string GetWindowText(IntPtr hWnd)
		{
			// The extra room covers the terminating null. For example, a 5-character title gives a
			// 7-slot buffer and count 5, while an untitled window gives a 2-slot buffer and an
			// empty string.
			int length = GetWindowTextLength(hWnd) + 2;
			var sb = new System.Text.StringBuilder(length);
			int count = GetWindowText(hWnd, sb, length);
			return sb.ToString(0, count);
		}
	}
}
