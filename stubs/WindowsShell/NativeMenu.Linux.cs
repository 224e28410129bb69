// Linux stand-in for the user32 functions CreatePopupMenu, InsertMenuW and DestroyMenu (NativeMenu.NativeMethods),
// kept in the managed menu table of RenneBex.LinuxShell.MenuTable.
using System;
using RenneBex.LinuxShell;

namespace RenneBex
{
	internal static partial class NativeMenu
	{
		internal static class NativeMethods
		{
			public static bool InsertMenu(IntPtr hMenu, int uPosition, uint uFlags, IntPtr uIDNewItem, string lpNewItem)
			{
				return MenuTable.Insert(hMenu, uPosition, uFlags, uIDNewItem, lpNewItem, false);
			}

			public static IntPtr CreatePopupMenu()
			{
				return MenuTable.Create();
			}

			public static bool DestroyMenu(IntPtr hMenu)
			{
				return MenuTable.Destroy(hMenu);
			}
		}
	}
}
