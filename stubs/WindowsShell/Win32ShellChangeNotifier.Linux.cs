// Linux stand-in for the shell32 functions SHChangeNotifyRegister, SHChangeNotifyDeregister, SHChangeNotification_Lock,
// SHChangeNotification_Unlock and SHChangeNotify used by Win32ShellChangeNotifier, over RenneBex.LinuxShell.ChangeNotify
// (FileSystemWatcher).
using System;
using System.Runtime.InteropServices;
using RenneBex.LinuxShell;

namespace RenneBex
{
	internal sealed partial class Win32ShellChangeNotifier
	{
		private static uint SHChangeNotifyRegister(IntPtr hwnd, int fSources, int fEvents, uint wMsg, int cEntries, SHChangeNotifyEntry[] pshcne)
		{
			// The fSources argument is not passed on here, while shell32 uses it to pick
			// interrupt-level or shell-level notices.
			return ChangeNotify.Register(hwnd, fEvents, wMsg, cEntries, pshcne);
		}

		private static bool SHChangeNotifyDeregister(uint ulID)
		{
			return ChangeNotify.Deregister(ulID);
		}

		private static IntPtr SHChangeNotification_Lock(IntPtr hChange, uint dwProcId, out IntPtr pppidl, out int plEvent)
		{
			// dwProcId is not passed on, unlike shell32.
			return ChangeNotify.Lock(hChange, out pppidl, out plEvent);
		}

		private static bool SHChangeNotification_Unlock(IntPtr hLock)
		{
			return ChangeNotify.Unlock(hLock);
		}

		private static void SHChangeNotify(int wEventId, uint uFlags, string dwItem1, string dwItem2)
		{
			IntPtr item1 = Marshal.StringToHGlobalUni(dwItem1), item2 = Marshal.StringToHGlobalUni(dwItem2);
			try
			{
				ChangeNotify.Notify(wEventId, uFlags, item1, item2);
			}
			finally
			{
				Marshal.FreeHGlobal(item1);
				Marshal.FreeHGlobal(item2);
			}
		}

		private static void SHChangeNotify(int wEventId, uint uFlags, IntPtr dwItem1, IntPtr dwItem2)
		{
			ChangeNotify.Notify(wEventId, uFlags, dwItem1, dwItem2);
		}
	}
}
