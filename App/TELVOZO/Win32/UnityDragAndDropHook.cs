using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace TELVOZO.Win32
{
	/// <summary>
	/// Files dropped from the desktop onto the application window: the window is made to accept
	/// dropped files, and a message hook on this thread reads each WM_DROPFILES and raises
	/// OnDroppedFiles with the paths and the drop point. Only Windows has the hook; elsewhere
	/// nothing is installed and no drop arrives.
	/// </summary>
	public static class UnityDragAndDropHook
	{
		public static event Action<List<string>, POINT> OnDroppedFiles;

		const int WH_GETMESSAGE = 3;
		const uint AllFiles = 0xFFFFFFFF;

		static IntPtr _hook = IntPtr.Zero;
		static IntPtr _window = IntPtr.Zero;
		// Kept in a field so the delegate is not collected while the native hook calls it.
		static HookProc _callback;

		public static void InstallHook()
		{
			if (!OperatingSystem.IsWindows() || _hook != IntPtr.Zero)
				return;

			uint threadId = GetCurrentThreadId();
			Window.EnumThreadWindows(threadId, (hWnd, _) =>
			{
				if (Window.GetClassName(hWnd) != "UnityWndClass")
					return true;
				_window = hWnd;
				return false;
			}, IntPtr.Zero);

			DragAcceptFiles(_window, true);
			_callback = Callback;
			_hook = SetWindowsHookEx(WH_GETMESSAGE, _callback, GetModuleHandle(null), threadId);
		}

		public static void UninstallHook()
		{
			if (_hook == IntPtr.Zero)
				return;

			UnhookWindowsHookEx(_hook);
			DragAcceptFiles(_window, false);
			_hook = IntPtr.Zero;
			_callback = null;
		}

		static IntPtr Callback(int code, IntPtr wParam, ref MSG msg)
		{
			if (code == 0 && msg.message == WM.DROPFILES)
			{
				IntPtr drop = msg.wParam;
				DragQueryPoint(drop, out POINT position);

				uint count = DragQueryFile(drop, AllFiles, null, 0);
				var filePaths = new List<string>((int)count);
				for (uint i = 0; i < count; i++)
				{
					// The length excludes the terminating null, which the buffer must also hold.
					uint length = DragQueryFile(drop, i, null, 0) + 1;
					var buffer = new StringBuilder((int)length);
					DragQueryFile(drop, i, buffer, length);
					filePaths.Add(buffer.ToString());
				}

				DragFinish(drop);
				OnDroppedFiles?.Invoke(filePaths, position);
			}

			return CallNextHookEx(_hook, code, wParam, ref msg);
		}

		[DllImport("kernel32.dll")]
		static extern uint GetCurrentThreadId();

		[DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
		static extern IntPtr GetModuleHandle(string lpModuleName);

		[DllImport("user32.dll", SetLastError = true)]
		static extern IntPtr SetWindowsHookEx(int idHook, HookProc lpfn, IntPtr hMod, uint dwThreadId);

		[DllImport("user32.dll")]
		static extern bool UnhookWindowsHookEx(IntPtr hhk);

		[DllImport("user32.dll")]
		static extern IntPtr CallNextHookEx(IntPtr hhk, int nCode, IntPtr wParam, ref MSG lParam);

		[DllImport("shell32.dll")]
		static extern void DragAcceptFiles(IntPtr hWnd, bool fAccept);

		[DllImport("shell32.dll", CharSet = CharSet.Unicode)]
		static extern uint DragQueryFile(IntPtr hDrop, uint iFile, StringBuilder lpszFile, uint cch);

		[DllImport("shell32.dll")]
		static extern bool DragQueryPoint(IntPtr hDrop, out POINT lppt);

		[DllImport("shell32.dll")]
		static extern void DragFinish(IntPtr hDrop);
	}
}
