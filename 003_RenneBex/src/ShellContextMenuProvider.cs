/*
 * Merges a WinForms ContextMenuStrip into the native shell context menu. AttachMenuStrip walks the
 * strip depth-first and records every drop-down item with a command id counting up from 500, and
 * separators without one. CreatePopupMenu mirrors those entries into native items above or below
 * the shell section, with a divider between them. HandleMenuItem routes ids of 500 or more back to
 * the matching item's click. A strip must be attached before the menu is built, because the entry
 * list is created on attach.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows.Forms;

namespace RenneBex
{
	#region [Documentation]
	/// <summary>This provider can be used to add custom entries to a context menu that comes from the Shell.</summary>
	#endregion
	public class ShellContextMenuProvider : Win32ShellContextMenuProvider, IDisposable
	{
		
		/// <summary>
		/// HandleMenuItem treats ids at or above this as custom. The first collected item gets 500.
		/// </summary>
		private const int FirstCustomCommandId = 500;
		private ContextMenuStrip customMenuStrip;
		private List<ShellContextMenuProvider.MenuEntry> menuEntries;
		private bool showShellContextMenuOnTop;
		private bool disposed;

		private void CollectMenuEntries(ToolStripItemCollection items)
		{
			foreach (ToolStripItem item in items)
			{
				ToolStripDropDownItem dropDownItem = item as ToolStripDropDownItem;
				if (dropDownItem != null)
				{
					MenuEntry entry = new MenuEntry();
					entry.SetItem(item);
					// Ids follow list position, separators included: an item, a separator and an
					// item get 500, none and 502. Children are collected before the following
					// siblings.
					entry.SetCommandId(FirstCustomCommandId + menuEntries.Count);
					menuEntries.Add(entry);
					if (dropDownItem.HasDropDownItems)
					{
						CollectMenuEntries(dropDownItem.DropDownItems);
					}
				}
				else if (item is ToolStripSeparator)
				{
					// Separators keep command id 0.
					MenuEntry entry = new MenuEntry();
					entry.SetItem(item);
					menuEntries.Add(entry);
				}
			}
		}

		internal ContextMenuStrip GetCustomMenuStrip()
		{
			return this.customMenuStrip;
		}

		internal void AttachMenuStrip(ContextMenuStrip menuStrip)
		{
			this.customMenuStrip = menuStrip;
			if (this.customMenuStrip != null)
			{
				// The list is rebuilt on each attach, so ids restart at 500.
				menuEntries = new List<MenuEntry>();
				CollectMenuEntries(this.customMenuStrip.Items);
			}
		}

		
		public ContextMenuStrip CustomMenuStrip
		{
			get
			{
				return this.GetCustomMenuStrip();
			}
		}

		public bool ShowShellContextMenuOnTop
		{
			get
			{
				return this.showShellContextMenuOnTop;
			}
			set
			{
				this.showShellContextMenuOnTop = value;
			}
		}

		
		/// <summary>
		/// The shell menu's owner-draw messages are handled by a ContextMenuWindow.
		/// </summary>
		internal override IContextMenuMessageHandler CreateMessageHandler(IContextMenu contextMenu)
		{
			return new ContextMenuWindow(contextMenu);
		}

		
		private void InsertMenuEntries(IntPtr menuHandle, ToolStripItemCollection items)
		{
			foreach (ToolStripItem item in items)
			{
				MenuItemFilter filter = new MenuItemFilter();
				filter.MenuItem = item;
				// Entries are matched to strip items by reference. First throws if an item was
				// added to the strip after AttachMenuStrip.
				MenuEntry entry = menuEntries.Where(filter.MatchesItem).First();

				ToolStripDropDownItem dropDownItem = filter.MenuItem as ToolStripDropDownItem;
				if (dropDownItem != null)
				{
					if (dropDownItem.HasDropDownItems)
					{
						// An item with children gets its own popup, appended at position -1 and
						// filled recursively.
						entry.SetNativeHandle(base.CreatePopupMenu());
						NativeMenu.NativeMethods.InsertMenu(menuHandle, -1, 1040u, entry.GetNativeHandle(), dropDownItem.Text);
						InsertMenuEntries(entry.GetNativeHandle(), dropDownItem.DropDownItems);
					}
					else
					{
						NativeMenu.NativeMethods.InsertMenu(menuHandle, -1, 1024u, new IntPtr(entry.GetCommandId()), dropDownItem.Text);
					}
				}
				else if (filter.MenuItem is ToolStripSeparator)
				{
					NativeMenu.NativeMethods.InsertMenu(menuHandle, -1, 3072u, IntPtr.Zero, string.Empty);
				}
				else
				{
					Type itemType = filter.MenuItem.GetType();
					throw new NotSupportedException("ToolStripItem subtype not supported: " + (itemType == null ? null : itemType.ToString()));
				}
			}
		}

		
		protected override IntPtr CreatePopupMenu()
		{
			IntPtr menuHandle = base.CreatePopupMenu();
			ContextMenuStrip menuStrip = this.GetCustomMenuStrip();
			if (menuStrip != null)
			{
				// The divider goes before the custom items when the shell section is on top, and
				// after them otherwise.
				if (this.showShellContextMenuOnTop)
				{
					NativeMenu.NativeMethods.InsertMenu(menuHandle, -1, 3072u, IntPtr.Zero, string.Empty);
				}
				this.InsertMenuEntries(menuHandle, this.GetCustomMenuStrip().Items);
				if (!this.showShellContextMenuOnTop)
				{
					NativeMenu.NativeMethods.InsertMenu(menuHandle, -1, 3072u, IntPtr.Zero, string.Empty);
				}
				// With custom items first, the shell items start after the top-level items plus
				// the divider. For example, 3 top-level items give 4.
				base.ShellMenuStartsAt = this.showShellContextMenuOnTop ? 0 : this.GetCustomMenuStrip().Items.Count + 1;
			}
			return menuHandle;
		}

		
		protected override bool HandleMenuItem(int pCommandId)
		{
			CommandIdFilter filter = new CommandIdFilter();
			filter.CommandId = pCommandId;
			// If no strip is attached, or the id is below 500, the command goes to the base class.
			if (this.GetCustomMenuStrip() != null && filter.CommandId >= FirstCustomCommandId)
			{
				MenuEntry entry = menuEntries.Where(filter.MatchesCommandId).First();
				if (entry != null)
				{
					// PerformClick raises the item's normal Click handlers.
					entry.GetItem().PerformClick();
					return true;
				}
				return false;
			}
			return base.HandleMenuItem(filter.CommandId);
		}

		
		public ShellContextMenuProvider(CysarenItemIdListCollection pSourceItems) : base(pSourceItems)
		{
		}

		public ShellContextMenuProvider(ItemIdList pItemIdList) : base(pItemIdList)
		{
		}

		/// <summary>
		/// Release runs only when disposing. The flag turns repeat calls into no-ops.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (!this.disposed)
			{
				if (disposing)
				{
					this.Release();
				}
				this.disposed = true;
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Links a strip item to its native command id and, for items with children, the popup
		/// handle created for it.
		/// </summary>
		private class MenuEntry
		{
			private int commandId;
			private ToolStripItem item;
			private IntPtr nativeHandle;

			public int GetCommandId()
			{
				return commandId;
			}

			public void SetCommandId(int value)
			{
				commandId = value;
			}

			public ToolStripItem GetItem()
			{
				return item;
			}

			public void SetItem(ToolStripItem value)
			{
				item = value;
			}

			public IntPtr GetNativeHandle()
			{
				return nativeHandle;
			}

			public void SetNativeHandle(IntPtr value)
			{
				nativeHandle = value;
			}
		}

		/// <summary>
		/// Holds the item for the LINQ lookup in InsertMenuEntries.
		/// </summary>
		private sealed class MenuItemFilter
		{
			public ToolStripItem MenuItem;

			internal bool MatchesItem(MenuEntry entry)
			{
				return (object)entry.GetItem() == (object)MenuItem;
			}
		}

		/// <summary>
		/// Holds the chosen id for the LINQ lookup in HandleMenuItem.
		/// </summary>
		private sealed class CommandIdFilter
		{
			public int CommandId;

			internal bool MatchesCommandId(MenuEntry entry)
			{
				return entry.GetCommandId() == CommandId;
			}
		}
	}
}
