// Linux stand-in for delivering a window message (user32 SendMessage semantics) to a window of this
// process: the message goes to the window procedure of the managed NativeWindow or Control behind the handle.
using System;
using System.Reflection;
using System.Windows.Forms;

namespace RenneBex.LinuxShell
{
	internal static class WindowMessages
	{
		private static readonly MethodInfo s_NativeWindowProc = typeof(NativeWindow).GetMethod("WndProc",
			BindingFlags.Instance | BindingFlags.NonPublic, null, new Type[] { typeof(Message).MakeByRefType() }, null);
		private static readonly MethodInfo s_ControlProc = typeof(Control).GetMethod("WndProc",
			BindingFlags.Instance | BindingFlags.NonPublic, null, new Type[] { typeof(Message).MakeByRefType() }, null);

		/// <summary>
		/// Runs the window procedure of the window on the calling thread; false when no managed window of
		/// this process has the handle.
		/// </summary>
		public static bool Send(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam)
		{
			object[] args = { Message.Create(hwnd, msg, wParam, lParam) };
			NativeWindow window = NativeWindow.FromHandle(hwnd);
			if (window != null)
			{
				s_NativeWindowProc.Invoke(window, args);
				return true;
			}
			Control control = Control.FromHandle(hwnd);
			if (control == null)
				return false;
			s_ControlProc.Invoke(control, args);
			return true;
		}
	}
}
