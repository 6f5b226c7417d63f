/*
 * Declares Win32 functions from user32 and kernel32 for P/Invoke: the foreground window and its
 * thread, thread-input attachment, system metrics, a window's minimised state and its bounds. It
 * also has a clipboard helper and the GetSystemMetrics indexes the code names.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace ZalsaTro.Win32 {
	public static class WinApi {
		/// <summary>
		/// The sequential layout makes the four ints match the Win32 RECT that GetWindowRect fills,
		/// field for field. They hold edges, not a width and a height.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct RECT {
			public int left;
			public int top;
			public int right;
			public int bottom;
		}

		[DllImport("user32.dll")]
		public static extern IntPtr GetForegroundWindow();

		/// <summary>
		/// Returns the id of the thread that created the window.
		/// </summary>
		[DllImport("user32.dll")]
		public static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint processId);

		[DllImport("kernel32.dll")]
		public static extern uint GetCurrentProcessId();

		[DllImport("kernel32.dll")]
		public static extern uint GetCurrentThreadId();

		[DllImport("user32.dll")]
		public static extern bool AttachThreadInput(uint idAttach, uint idAttachTo, bool fAttach);

		[DllImport("user32.dll")]
		public static extern bool SetForegroundWindow(IntPtr hWnd);

		[DllImport("user32.dll")]
		public static extern int GetSystemMetrics(int index);

		[DllImport("user32.dll")]
		public static extern bool IsIconic(IntPtr hWnd);

		/// <summary>
		/// RECT is passed by ref so the function can write the window's screen edges into the
		/// caller's struct.
		/// </summary>
		[DllImport("user32.dll")]
		public static extern bool GetWindowRect(IntPtr hWnd, ref RECT rect);
	}

	public static class WinApiUtils {
		public static void CopyTextToClipboard(string text) {
			Clipboard.SetText(text);
		}
	}
}

namespace ZalsaTro.Win32.Constants {
	/// <summary>
	/// GetSystemMetrics indexes.
	/// </summary>
	public enum SM {
		CXVSCROLL = 2,
		CYHSCROLL = 3
	}
}

namespace ZalsaTro.Win32.Types {
}
