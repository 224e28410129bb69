/*
 * Imports the shell change-notification API. SHChangeNotifyRegister asks shell32 to post wMsg to a
 * window for the watched events and returns an ID that SHChangeNotifyDeregister later releases.
 * When a message arrives, SHChangeNotification_Lock unpacks its event code and PIDLs, which stay
 * valid only until SHChangeNotification_Unlock. The SHChangeNotify overloads raise events
 * themselves, taking paths or PIDLs as uFlags specifies.
 */
using System;
using System.Runtime.InteropServices;

namespace RenneBex
{
	internal sealed partial class Win32ShellChangeNotifier
	{
		/// <summary>
		/// Returns zero when registration fails, so no deregistration is needed in that case.
		/// </summary>
		[DllImport("shell32.dll", CharSet = CharSet.Unicode, ExactSpelling = true)]
		private static extern uint SHChangeNotifyRegister(IntPtr hwnd, int fSources, int fEvents, uint wMsg, int cEntries,
			[In, MarshalAs(UnmanagedType.LPArray)] SHChangeNotifyEntry[] pshcne);

		[DllImport("shell32.dll", CharSet = CharSet.Unicode, ExactSpelling = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		private static extern bool SHChangeNotifyDeregister(uint ulID);

		[DllImport("shell32.dll", CharSet = CharSet.Unicode, ExactSpelling = true)]
		private static extern IntPtr SHChangeNotification_Lock(IntPtr hChange, uint dwProcId, out IntPtr pppidl, out int plEvent);

		[DllImport("shell32.dll", CharSet = CharSet.Unicode, ExactSpelling = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		private static extern bool SHChangeNotification_Unlock(IntPtr hLock);

		[DllImport("shell32.dll", CharSet = CharSet.Unicode, ExactSpelling = true)]
		private static extern void SHChangeNotify(int wEventId, uint uFlags, string dwItem1, string dwItem2);

		[DllImport("shell32.dll", CharSet = CharSet.Unicode, ExactSpelling = true)]
		private static extern void SHChangeNotify(int wEventId, uint uFlags, IntPtr dwItem1, IntPtr dwItem2);
	}
}
