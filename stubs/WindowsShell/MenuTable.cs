// Linux stand-in for the user32 popup menus (HMENU): a table of managed menus behind CreatePopupMenu,
// InsertMenu, DestroyMenu, GetMenuItemCount, GetMenuItemID, GetMenuDefaultItem, DeleteMenu and
// TrackPopupMenuEx, the last one shown as a WinForms ContextMenuStrip.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace RenneBex.LinuxShell
{
	internal static class MenuTable
	{
		private const uint MF_GRAYED = 0x0001;
		private const uint MF_DISABLED = 0x0002;
		private const uint MF_CHECKED = 0x0008;
		private const uint MF_POPUP = 0x0010;
		private const uint MF_BYPOSITION = 0x0400;
		private const uint MF_SEPARATOR = 0x0800;
		private const uint TPM_RETURNCMD = 0x0100;
		private const int WM_COMMAND = 0x0111;

		/// <summary>One menu entry; a popup entry carries its submenu handle instead of a command id.</summary>
		private sealed class Entry
		{
			public uint Flags;
			public IntPtr IdOrSubMenu;
			public string Text;
			public bool Default;
		}

		private static readonly Dictionary<IntPtr, List<Entry>> s_Menus = new Dictionary<IntPtr, List<Entry>>();
		private static int s_LastHandle = 0x10000;

		public static IntPtr Create()
		{
			lock (s_Menus)
			{
				IntPtr handle = new IntPtr(++s_LastHandle);
				s_Menus.Add(handle, new List<Entry>());
				return handle;
			}
		}

		public static bool Destroy(IntPtr hMenu)
		{
			lock (s_Menus)
			{
				List<Entry> entries;
				if (!s_Menus.TryGetValue(hMenu, out entries))
					return false;
				s_Menus.Remove(hMenu);
				foreach (Entry entry in entries)
				{
					if ((entry.Flags & MF_POPUP) != 0)
						Destroy(entry.IdOrSubMenu);
				}
				return true;
			}
		}

		/// <summary>
		/// Inserts before the entry at uPosition (MF_BYPOSITION) or before the entry with that command id;
		/// -1 or an unknown place appends.
		/// </summary>
		public static bool Insert(IntPtr hMenu, int uPosition, uint uFlags, IntPtr uIDNewItem, string lpNewItem, bool pDefault)
		{
			lock (s_Menus)
			{
				List<Entry> entries;
				if (!s_Menus.TryGetValue(hMenu, out entries))
					return false;
				int index = (uFlags & MF_BYPOSITION) != 0 ? uPosition : entries.FindIndex(e => (e.Flags & MF_POPUP) == 0 && e.IdOrSubMenu.ToInt64() == uPosition);
				if (index < 0 || index > entries.Count)
					index = entries.Count;
				entries.Insert(index, new Entry { Flags = uFlags & ~MF_BYPOSITION, IdOrSubMenu = uIDNewItem, Text = lpNewItem, Default = pDefault });
				return true;
			}
		}

		public static int GetItemCount(IntPtr hMenu)
		{
			lock (s_Menus)
			{
				List<Entry> entries;
				return s_Menus.TryGetValue(hMenu, out entries) ? entries.Count : -1;
			}
		}

		/// <summary>The command id at the position; 0 for a separator, 0xFFFFFFFF for a submenu or no entry.</summary>
		public static uint GetItemId(IntPtr hMenu, int nPos)
		{
			Entry entry = EntryAt(hMenu, nPos);
			if (entry == null || (entry.Flags & MF_POPUP) != 0)
				return 0xFFFFFFFF;
			return (entry.Flags & MF_SEPARATOR) != 0 ? 0 : unchecked((uint)entry.IdOrSubMenu.ToInt64());
		}

		/// <summary>The command id (or with fByPos the position) of the default entry, -1 when there is none.</summary>
		public static int GetDefaultItem(IntPtr hMenu, uint fByPos)
		{
			lock (s_Menus)
			{
				List<Entry> entries;
				if (!s_Menus.TryGetValue(hMenu, out entries))
					return -1;
				int index = entries.FindIndex(e => e.Default);
				if (index < 0 || fByPos != 0)
					return index;
				return (int)entries[index].IdOrSubMenu.ToInt64();
			}
		}

		/// <summary>Removes the entry at uPosition (MF_BYPOSITION) or with that command id, destroying its submenu.</summary>
		public static bool Delete(IntPtr hMenu, uint uPosition, uint uFlags)
		{
			lock (s_Menus)
			{
				List<Entry> entries;
				if (!s_Menus.TryGetValue(hMenu, out entries))
					return false;
				int index = (uFlags & MF_BYPOSITION) != 0 ? (int)uPosition : entries.FindIndex(e => (e.Flags & (MF_POPUP | MF_SEPARATOR)) == 0 && e.IdOrSubMenu.ToInt64() == uPosition);
				if (index < 0 || index >= entries.Count)
					return false;
				if ((entries[index].Flags & MF_POPUP) != 0)
					Destroy(entries[index].IdOrSubMenu);
				entries.RemoveAt(index);
				return true;
			}
		}

		/// <summary>
		/// Shows the menu as a ContextMenuStrip at the screen position and runs the message loop until it
		/// closes (an entry or a place outside the menu is clicked). With TPM_RETURNCMD the chosen command id
		/// (0 for none) is returned, otherwise the choice is sent to hwnd as WM_COMMAND and the result tells
		/// whether an entry was chosen.
		/// </summary>
		private static readonly PropertyInfo s_KeyboardActive = typeof(ToolStrip).GetProperty("KeyboardActive", BindingFlags.NonPublic | BindingFlags.Instance);

		public static int Track(IntPtr hMenu, uint fuFlags, int x, int y, IntPtr hwnd)
		{
			if (GetItemCount(hMenu) < 0)
				return 0;
			int chosen = 0;
			bool closed = false;
			using (ContextMenuStrip strip = new ContextMenuStrip())
			{
				ToolStripItemClickedEventHandler clicked = delegate(object sender, ToolStripItemClickedEventArgs e)
				{
					if (e.ClickedItem.Tag is int)
						chosen = (int)e.ClickedItem.Tag;
				};
				Fill(strip, strip, hMenu, clicked);
				// Closing a menu does not end Mono's keyboard capture by it (the end of TrackPopupMenu does on
				// Windows): the next keys would go to the disposed menu.
				strip.Closed += delegate { closed = true; s_KeyboardActive.SetValue(strip, false); };
				// The menu holds the mouse while no submenu is open, so a click away from it closes it.
				strip.MouseDown += delegate
				{
					if (!strip.Bounds.Contains(Control.MousePosition))
						strip.Close(ToolStripDropDownCloseReason.AppClicked);
				};
				strip.Show(new Point(x, y));
				strip.Capture = true;
				while (!closed)
				{
					Application.DoEvents();
					Thread.Sleep(10);
				}
				Application.DoEvents();
			}
			if ((fuFlags & TPM_RETURNCMD) != 0)
				return chosen;
			if (chosen != 0)
				WindowMessages.Send(hwnd, WM_COMMAND, new IntPtr(chosen), IntPtr.Zero);
			return chosen != 0 ? 1 : 0;
		}

		private static void Fill(ContextMenuStrip pRoot, ToolStripDropDown dropDown, IntPtr hMenu, ToolStripItemClickedEventHandler clicked)
		{
			dropDown.ItemClicked += clicked;
			if (dropDown != pRoot)
			{
				dropDown.Opened += delegate { pRoot.Capture = false; };
				dropDown.Closed += delegate { pRoot.Capture = pRoot.Visible && !IsSubMenuOpen(pRoot); };
			}
			List<Entry> entries;
			lock (s_Menus)
				entries = new List<Entry>(s_Menus[hMenu]);
			foreach (Entry entry in entries)
			{
				if ((entry.Flags & MF_SEPARATOR) != 0)
				{
					dropDown.Items.Add(new ToolStripSeparator());
					continue;
				}
				ToolStripMenuItem item = new ToolStripMenuItem(entry.Text);
				item.Enabled = (entry.Flags & (MF_GRAYED | MF_DISABLED)) == 0;
				item.Checked = (entry.Flags & MF_CHECKED) != 0;
				if (entry.Default)
					item.Font = new Font(item.Font, FontStyle.Bold);
				if ((entry.Flags & MF_POPUP) != 0 && GetItemCount(entry.IdOrSubMenu) >= 0)
					Fill(pRoot, item.DropDown, entry.IdOrSubMenu, clicked);
				else
					item.Tag = (int)entry.IdOrSubMenu.ToInt64();
				dropDown.Items.Add(item);
			}
		}

		private static bool IsSubMenuOpen(ToolStripDropDown pDropDown)
		{
			foreach (ToolStripItem item in pDropDown.Items)
			{
				ToolStripMenuItem menuItem = item as ToolStripMenuItem;
				if (menuItem != null && menuItem.HasDropDownItems && menuItem.DropDown.Visible)
					return true;
			}
			return false;
		}

		private static Entry EntryAt(IntPtr hMenu, int nPos)
		{
			lock (s_Menus)
			{
				List<Entry> entries;
				if (!s_Menus.TryGetValue(hMenu, out entries) || nPos < 0 || nPos >= entries.Count)
					return null;
				return entries[nPos];
			}
		}
	}
}
