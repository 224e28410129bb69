/*
 * Imports the user32 menu calls a context menu needs. TrackPopupMenuEx shows the menu at screen
 * coordinates and, with the return-command flag, yields the chosen item ID, while the other calls
 * read or remove items by position or command.
 */
using System;
using System.Runtime.InteropServices;

namespace RenneBex
{
	public abstract partial class Win32ShellContextMenuProvider
	{
		[DllImport("user32.dll", CharSet = CharSet.Unicode, ExactSpelling = true)]
		private static extern int TrackPopupMenuEx(IntPtr hmenu, uint fuFlags, int x, int y, IntPtr hwnd, IntPtr lptpm);

		/// <summary>
		/// Returns -1 when the menu has no default item.
		/// </summary>
		[DllImport("user32.dll", CharSet = CharSet.Unicode, ExactSpelling = true)]
		private static extern int GetMenuDefaultItem(IntPtr hMenu, uint fByPos, uint gmdiFlags);

		[DllImport("user32.dll", CharSet = CharSet.Unicode, ExactSpelling = true)]
		private static extern int GetMenuItemCount(IntPtr hMenu);

		[DllImport("user32.dll", CharSet = CharSet.Unicode, ExactSpelling = true)]
		private static extern uint GetMenuItemID(IntPtr hMenu, int nPos);

		[DllImport("user32.dll", CharSet = CharSet.Unicode, ExactSpelling = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		private static extern bool DeleteMenu(IntPtr hMenu, uint uPosition, uint uFlags);
	}
}
