/*
 * Declares the user32 calls and constants that MainWindow's ActivateWindow uses to restore a
 * minimized window and bring it to the foreground.
 */
using System;
using System.Runtime.InteropServices;

namespace IrisNotification {
	/// <summary>
	/// Use this class to hold native method calls.
	/// </summary>
	public class Win32 {
		
		/// <summary>
		/// Passed as the wParam of a WM_SYSCOMMAND message to ask for a restore.
		/// </summary>
		public static IntPtr SC_RESTORE = new IntPtr(0xF120);
		public const uint WM_SYSCOMMAND = 0x0112;
		
		[DllImport("user32.dll")]
		public static extern int SendMessage(IntPtr hWnd, uint wMsg, IntPtr wParam, IntPtr lParam);
		
		[DllImport("user32.dll")]
		public static extern bool SetForegroundWindow(IntPtr hWnd);
		
		[DllImport("user32.dll")]
		public static extern bool IsIconic(IntPtr hWnd);
	}
}
