using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace RenneBex
{
	/// <summary>
	/// Drop-down menu of the breadcrumbs of an AddressBar. It lists the subfolders of a
	/// breadcrumb, or the hidden breadcrumbs for the address button, and navigates to the chosen
	/// one.
	/// </summary>
	internal class AddressEditor : ContextMenuStrip
	{
		private readonly AddressBar m_AddressBar;
		private bool m_ShowHidden;
		private int m_MaxItemCount = 18;
		private bool m_Refilling;

		public AddressEditor(AddressBar addressBar)
		{
			m_AddressBar = addressBar;
			ShowCheckMargin = false;
			ShowImageMargin = true;
		}

		/// <summary>
		/// Fills the menu for the breadcrumb and shows it below the breadcrumb.
		/// </summary>
		internal void ShowBelow(SearchFolderButton button)
		{
			m_Refilling = true;
			try
			{
				Close();
				ClearItems();

				List<ItemIdList> folders = button is EmptyTextFolderButton ? m_AddressBar.GetHiddenBreadcrumbs() : GetSubFolders(button.GetItemIdList());
				int dpi = DPIHelper.GetCurrentDPI(m_AddressBar.Handle);
				foreach (ItemIdList folder in folders)
				{
					ToolStripMenuItem item = new ToolStripMenuItem(folder.Caption);
					item.Tag = folder;
					item.ToolTipText = folder.DisplayPath;
					item.Image = SystemImageListHelper.CreateIconBitmap(dpi, SystemImageList.GetIndexFromItemIdList(folder, false), SystemImageListSize.SmallIcons);
					Items.Add(item);
				}

				if (Items.Count == 0)
				{
					// Nothing to list: the breadcrumb is released again once the bar has marked
					// it pressed.
					m_AddressBar.BeginInvoke(new MethodInvoker(delegate { m_AddressBar.ShowDropDown(null); }));
					return;
				}

				// At most m_MaxItemCount items are visible; the menu scrolls the others.
				int itemHeight = Items[0].GetPreferredSize(Size.Empty).Height;
				MaximumSize = new Size(0, itemHeight * m_MaxItemCount + Padding.Vertical + 4);
				Show(m_AddressBar, new Point(button.Rectangle.Left, m_AddressBar.Height));
			}
			finally
			{
				m_Refilling = false;
			}
		}

		/// <summary>
		/// Sets the number of items shown without scrolling.
		/// </summary>
		internal void SetMaxVisibleItems(int count)
		{
			m_MaxItemCount = Math.Max(1, count);
		}

		/// <summary>
		/// Sets whether the items show the full path as tooltip.
		/// </summary>
		internal void SetShowTips(bool showTips)
		{
			ShowItemToolTips = showTips;
		}

		/// <summary>
		/// Sets whether hidden folders are listed.
		/// </summary>
		internal void SetShowHidden(bool showHidden)
		{
			m_ShowHidden = showHidden;
		}

		private List<ItemIdList> GetSubFolders(ItemIdList parent)
		{
			List<KeyValuePair<string, ItemIdList>> folders = new List<KeyValuePair<string, ItemIdList>>();
			using (ShellBrowser browser = new ShellBrowser())
			{
				browser.FolderIdList = parent;
				try
				{
					while (browser.Next())
					{
						if (browser.IsFolder && (m_ShowHidden || !browser.IsHidden()))
							folders.Add(new KeyValuePair<string, ItemIdList>(browser.ObjectName, browser.AbsoluteItemIdList));
					}
				}
				catch (UnauthorizedAccessException)
				{
					// A folder that cannot be opened has no entries to list.
				}
			}
			folders.Sort(delegate(KeyValuePair<string, ItemIdList> x, KeyValuePair<string, ItemIdList> y)
			{
				return ShellApi.NativeMethods.StrCmpLogicalW(x.Key, y.Key);
			});
			return folders.ConvertAll(delegate(KeyValuePair<string, ItemIdList> folder) { return folder.Value; });
		}

		private void ClearItems()
		{
			ToolStripItem[] items = new ToolStripItem[Items.Count];
			Items.CopyTo(items, 0);
			Items.Clear();
			foreach (ToolStripItem item in items)
			{
				if (item.Image != null)
					item.Image.Dispose();
				item.Dispose();
			}
		}

		protected override void OnItemClicked(ToolStripItemClickedEventArgs e)
		{
			base.OnItemClicked(e);
			ItemIdList folder = e.ClickedItem.Tag as ItemIdList;
			if (folder == null)
				return;
			// The menu is closed before the address changes, because the change rebuilds the
			// breadcrumbs.
			Close(ToolStripDropDownCloseReason.ItemClicked);
			m_AddressBar.SetAddress(folder);
		}

		protected override void OnClosed(ToolStripDropDownClosedEventArgs e)
		{
			base.OnClosed(e);
			if (!m_Refilling)
				m_AddressBar.ShowDropDown(null);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				ClearItems();
			base.Dispose(disposing);
		}
	}
}
