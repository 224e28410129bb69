// Linux stand-in for the user32 functions TrackPopupMenuEx, GetMenuDefaultItem, GetMenuItemCount, GetMenuItemID
// and DeleteMenu used by Win32ShellContextMenuProvider, over the managed menu table of RenneBex.LinuxShell.MenuTable.
using System;
using RenneBex.LinuxShell;

namespace RenneBex
{
	public abstract partial class Win32ShellContextMenuProvider
	{
		private static int TrackPopupMenuEx(IntPtr hmenu, uint fuFlags, int x, int y, IntPtr hwnd, IntPtr lptpm)
		{
			return MenuTable.Track(hmenu, fuFlags, x, y, hwnd);
		}

		private static int GetMenuDefaultItem(IntPtr hMenu, uint fByPos, uint gmdiFlags)
		{
			return MenuTable.GetDefaultItem(hMenu, fByPos);
		}

		private static int GetMenuItemCount(IntPtr hMenu)
		{
			return MenuTable.GetItemCount(hMenu);
		}

		private static uint GetMenuItemID(IntPtr hMenu, int nPos)
		{
			return MenuTable.GetItemId(hMenu, nPos);
		}

		private static bool DeleteMenu(IntPtr hMenu, uint uPosition, uint uFlags)
		{
			return MenuTable.Delete(hMenu, uPosition, uFlags);
		}
	}
}
