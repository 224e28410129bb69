using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace RenneBex
{
	/// <summary>
	/// Provides the most basic ListView functionality to be inherited by other <see cref="ListView"/> representations, 
	/// like the more advanced <see cref="RenneBexListView"/> class, or the <see cref="IExplorerBrowser"/>.
	/// <para> </para>
	/// <para> </para>
	/// This class is NOT intended to be inherited from by end user developers. </summary>
	public partial class CysarenBaseShellListView : SystemListView, IShellControl, IShellControlConnectorTarget, ISupportInitialize, ISupportInitializeNotification, IComparer, IShellCommandInvokable
	{
		protected virtual bool IsColumnVisibleByDefault(int shellColumnId, out int columnWidth)
		{
			ShellBrowser.GetColumnInfo(shellColumnId, out columnWidth);
			return columnWidth > 0 && !ShellBrowser.GetShColumnIdFromColumnNumber(shellColumnId).Equals(SHCOLUMNID.ShellColumnCategory);
		}

		protected virtual void InitColumns()
		{
		}

		protected virtual ColumnHeader AddShellColumn(int pShellColumnIndex)
		{
			return AddShellColumn(pShellColumnIndex, 0);
		}

		/// <summary>
		/// Inserts the specified shell column to this <see cref="NativeListView.InternalColumns"/> collection at the specified position.
		/// </summary>
		/// <param name="pShellColumnIndex">The shell column.</param>
		/// <param name="pWidth">Width of the column.</param>
		protected virtual RenneBexColumnHeader AddShellColumn(int pShellColumnIndex, int pWidth)
		{
			if (pShellColumnIndex < 0)
			{
				return null;
			}

			// Column numbers above 290 are rejected the same way as negative ones, with null and
			// no header added.
			if (pShellColumnIndex > 290)
			{
				return null;
			}

			BeginUpdate();
			try
			{
				return InternalColumns.AddHeader(pShellColumnIndex);
			}
			finally
			{
				EndUpdate();
			}
		}

		/// <summary>
		/// Sets the visibility of a column to true or false.
		/// </summary>
		/// <param name="p_ColIndex">Index Of this Column witch should be checked.</param>
		/// <param name="visible">Bool wether this column should be visisble or not. </param>
		public int SetColumnVisibility(int p_ColIndex, bool visible)
		{
			// -3 means the column number is not available in the current folder.
			if (!m_ShellBrowser.IsColumnAvailable(p_ColIndex))
			{
				return -3;
			}

			var col_ID = m_ShellBrowser.GetShColumnIdFromColumnNumber(p_ColIndex);
			return SetColumnVisibility(col_ID, visible);
		}

		/// <summary>
		/// Sets the visibility of a column to true or false.
		/// </summary>
		/// <param name="p_ColID">Id Of this Column witch should be checked.</param>
		/// <param name="visible">Bool wether this column should be visisble or not. </param>
		public virtual int SetColumnVisibility(SHCOLUMNID p_ColID, bool visible)
		{
			try
			{
				// Returns the new column's index when shown. Otherwise it returns a negative code:
				// -1 for no columns or a completed hide, -2 when Name is protected. A column that
				// comes into view gets its cells in every item.
				if (!visible)
					return HideColumn(p_ColID);
				bool wasShown = Columns == null || Columns[p_ColID] != null;
				int index = ShowColumn(p_ColID);
				if (!wasShown && index >= 0)
					UpdateSubitemsAfterColumnGetsVisible(p_ColID, index);
				return index;
			}
			finally
			{
				// This runs in finally, so the sort order is marked dirty even if showing or
				// hiding the column throws.
				m_SortOrderDirty = true;
			}
		}

		protected internal void FinalizeColumnVisibilityChange()
		{
			// If the folder's stored settings name a column that is no longer in Columns, the
			// setting is reset to ShellColumnInvalid so it does not point at a missing column.
			var col_ID = m_ColumnPropertiesCache.GetSettings(m_ShellBrowser.FolderIdList).GetSortColumn();
			if (col_ID != SHCOLUMNID.ShellColumnInvalid)
			{
				if (Columns[col_ID] == null)
				{
					m_ColumnPropertiesCache.GetSettings(m_ShellBrowser.FolderIdList).SetSortColumn(SHCOLUMNID.ShellColumnInvalid);
				}
			}

			DoAutoSizeColumn();
		}

		protected virtual int ShowColumn(SHCOLUMNID pShellColumnId)
		{
			var cols = Columns;

			if (cols == null)
			{
				return -1;
			}

			// Column settings are saved even when Show returns null.
			var newCol = Columns.Show(pShellColumnId);
			SaveColumnSettings();

			if (newCol == null)
			{
				return -1;
			}

			return newCol.Index;
		}

		protected internal virtual void UpdateSubitemsAfterColumnGetsVisible(SHCOLUMNID p_ColID, int p_LocalIndex)
		{
			using (var temp_ShellBrowser = new ShellBrowser())
			{
				bool hasCustomColumns = InternalColumns.HasCustomColumns();

				for (int i = 0; i < Items.Count; i++)
				{
					// Items with no image index get empty text. They are skipped entirely unless
					// custom columns exist, in which case their subitem is still written (as
					// empty) so the subitem positions stay aligned.
					if (Items[i].ImageIndex < 0 && !hasCustomColumns)
						continue;

					var item = Items[i] as ShellListBaseItem;
					if (item == null || hasCustomColumns && item.ColumnInfoAvailable == false)
					{
						continue;
					}

					// One ShellBrowser is reused for every item by pointing it at each item's id
					// list, instead of creating one per item.
					temp_ShellBrowser.AbsoluteItemIdList = item.AbsoluteItemIdList;

					string col_Text = string.Empty;
					object col_Tooltip = null;
					if (Items[i].ImageIndex >= 0)
					{
						col_Text = temp_ShellBrowser.GetColumnText(p_ColID, false, out col_Tooltip);
					}

					item.SetSubItemValue(p_LocalIndex, col_Text, col_Tooltip);
				}
			}
		}

		protected virtual int HideColumn(SHCOLUMNID pShellColumnId)
		{
			var cols = Columns;

			if (cols == null)
			{
				return -1;
			}

			if (pShellColumnId == SHCOLUMNID.ShellColumnName)
			{
				return -2;  // The first ListView Column cannot be removed (Restriction of WindowsForms, where the first ColumnHeader is always ColumnName).
			}

			Columns.Remove(pShellColumnId);
			SaveColumnSettings();

			// A successful hide returns -1, the same value as the no-columns case, so callers
			// cannot tell the two apart.
			return -1;
		}

		// Displays a ContextMenu to manage the familiar windows columns.
		protected virtual void DisplayHeaderContextMenu(object sender, EventArgs e)
		{
			var hr = WindowNative.NativeMethods.EnumChildWindows(Handle, UpdateHeaderRectangle, IntPtr.Zero);
			ExceptionHandler.HandleHResult(hr, ExceptionHandlingType.Throw);

			var rect = HeaderRectangle;
			if (rect.Contains(MousePosition))
			{
				if (HeaderMenuStrip != null)
				{
					HeaderMenuStrip.Show(MousePosition);
				}
			}
		}

		#region WorkProcedure

		/// <summary>
		/// Saves all SelectedItems to a local buffer for selection restore. 
		/// Executed before the ListView gets clear()-ed. 
		/// 
		/// A Wrapper with SaveCheckedItems(); is sometimes needed.
		/// </summary>
		protected void SaveSelection()
		{
			// Every selected item must be a ShellListBaseItem, or Cast throws
			// InvalidCastException. The stored id lists are matched against reloaded items by
			// RestoreItemSelection.
			m_SelectedIdLists = SelectedItems.Cast<ShellListBaseItem>().Select(item => item.AbsoluteItemIdList).ToList();

			SaveCheckedItems();
		}

		/// <summary>
		/// Saves all CheckedItems (if any available) to a local buffer for state restore.
		/// Executed before the ListView gets clear()-ed. 
		/// 
		/// This procedure is called automatically in SaveSelection();
		/// </summary>
		protected void SaveCheckedItems()
		{
			if (CheckBoxMode == CheckBoxMode.UserControlled)
			{
				// This replaces m_CheckedIdLists only in UserControlled mode. In any other mode
				// the previous list stays as it was.
				m_CheckedIdLists = Items
					.Cast<ShellListBaseItem>()
					.Where(item => item.Checked)
					.Select(item => item.AbsoluteItemIdList).ToList();
			}
		}

		/// <summary>
		/// Compares saved selected ListViewItem-List with the recently loaded ListView items. 
		/// Recently loaded folder items, which were previously selected by the user get reselected.
		/// </summary>
		/// <param name="pItem">a currently loaded Item of this ListView.</param>
		protected void RestoreItemSelection(ShellListBaseItem pItem)
		{
			if (pItem == null)
				return;

			if (m_SelectedIdLists != null && m_SelectedIdLists.Count > 0)
			{
				// IndexOf finds the first stored id list equal to this item's. The match is
				// removed so that a duplicate entry can select only one loaded item, and later
				// lookups search a shorter list.
				var index = m_SelectedIdLists.IndexOf(pItem.AbsoluteItemIdList);
				if (index >= 0)
				{
					pItem.Selected = true;
					m_SelectedIdLists.RemoveAt(index);
				}
			}

			// Checked state is restored only in user-controlled checkbox mode, the same condition
			// under which SaveCheckedItems stores it.
			if (CheckBoxMode == CheckBoxMode.UserControlled && m_CheckedIdLists != null && m_CheckedIdLists.Count > 0)
			{
				var index = m_CheckedIdLists.IndexOf(pItem.AbsoluteItemIdList);
				if (index >= 0)
				{
					pItem.Checked = true;
					m_CheckedIdLists.RemoveAt(index);
				}
			}
		}

		#endregion

		#region Refreshing

		public virtual void Refresh(RefreshLevel pLevel)
		{
			Refresh(pLevel, null);
		}

		public virtual void Refresh(RefreshLevel pLevel, ItemIdList pItemIdList)
		{
			switch (pLevel)
			{
				case RefreshLevel.Full:
					FullRefresh();
					return;

				case RefreshLevel.SmartFull:
				case RefreshLevel.Smart:
					SmartRefresh();
					return;

				case RefreshLevel.Checkboxes:
					foreach (ShellListBaseItem item in Items)
						item.RefreshCheckState();
					return;
			}
		}

		/// <summary>
		/// Re-retrieves items from a folder. 
		/// <para></para>
		/// Item state wont be affected, hence newly arriving items are faded-in.
		/// </summary>
		public virtual void SmartRefresh()
		{
		}

		/// <summary>
		/// Re-retrieves items from a folder. 
		/// <para></para>
		/// Item state will be affected, hence newly arriving items are not faded-in.
		/// </summary>
		public virtual void FullRefresh()
		{
			// do nothing
		}

		#endregion

		protected virtual object GetUIObject(Guid riid)
		{
			return null;
		}

		public virtual bool GoUp()
		{
			return false;
		}

		#region IShellControl Members
		/// <summary>
		/// Gets called if the active folder should change.
		/// </summary>
		[Description("Gets called if the active folder should change.")]
		public virtual void FolderChanged(ItemIdList p_ItemIdList)
		{

		}
		/// <summary>
		/// Gets called if the selected file should change.
		/// </summary>
		[Description("Gets called if the selected file should change.")]
		public virtual void SelectedFileChange(ItemIdList p_ItemIdList)
		{

		}
		#endregion

		public virtual int Compare(object x, object y)
		{
			// Any Sorting value other than Ascending, including None, is treated as descending.
			int sortDir = Sorting == SortOrder.Ascending ? 1 : -1;

			int result = CustomCompare(x as ListViewItem, y as ListViewItem, sortDir);
			return result;
		}

		#region Internal overridables

		/// <summary>
		/// Removes <paramref name="item"/> 
		/// from the <see cref="NativeListView.Items"/> collection <b>only</b>.
		/// <para> </para>
		/// <para> </para>
		/// This method is used when moving items for example.
		/// </summary>
		/// <param name="item"></param>
		protected internal virtual void RemoveItemFromList(ShellListBaseItem item)
		{
			Items.Remove(item);
		}

		#endregion

		/// <summary>
		/// https://msdn.microsoft.com/en-us/library/ms171646.aspx
		/// </summary> 
		protected override void ScaleControl(SizeF factor, BoundsSpecified specified)
		{
			base.ScaleControl(factor, specified);
			// The control is rescaled only when at least one factor differs from 1. If it does,
			// the thumbnail image list is rebuilt and assigned to LargeImageList for LargeIcon and
			// Tile views, and to SmallImageList for all other views.
			bool ncs = factor.Width != 1;
			bool horz = factor.Height != 1;
			if (!ncs && !horz)
				return;

			if (GetThumbnailHelper() != null)
			{
				GetThumbnailHelper().Rescale(factor);
				if (View == View.LargeIcon || View == View.Tile)
					LargeImageList = GetThumbnailHelper().GetOrCreateImageList();
				else SmallImageList = GetThumbnailHelper().GetOrCreateImageList();
			}

			if (!TileSize.IsEmpty) TileSize = TileSize.Scale(factor);

			if (Columns != null && Columns.Count > 0)
			{
				BeginUpdate();
				try
				{
					foreach (RenneBexColumnHeader item in Columns)
					{
						// Only the width factor is applied. The cast truncates, so a width of 101
						// at factor 1.25 becomes 126.
						item.Width = (int)(item.Width * factor.Width);
					}
				}
				finally
				{
					EndUpdate();
				}
			}

			// A full reload follows the rescale, so items are rebuilt against the rescaled image
			// lists.
			FullRefresh();
		}

		/// <summary>
		/// http://msdn.microsoft.com/en-us/library/ms156280(v=vs.90).aspx
		/// </summary>     
		protected override void WndProc(ref Message m)
		{
			const int WM_PAINT = 0x000F;

			// The default paint runs first, so the empty-folder text is drawn over the finished
			// list, and only while there are no items.
			base.WndProc(ref m);
			if (m.Msg == WM_PAINT &&
				!string.IsNullOrEmpty(GetEmptyText())
				&& Items.Count == 0)
			{
				using (Graphics grfx = Graphics.FromHwnd(this.Handle))
				{
					var rectangle = ClientRectangle;
					var ptr = WindowNative.NativeMethods.SendMessage(Handle, LVM.GETHEADER, IntPtr.Zero, IntPtr.Zero);
					int y;

					// The text starts 10 pixels below the header when a header window exists,
					// otherwise 10 pixels below the top. It is centred horizontally on the
					// measured string width.
					if (ptr != IntPtr.Zero)
					{
						rectangle = ShellControlHelper.GetWindowBounds(ptr);
						y = CommonHelpFunctions.ScaledPixels(rectangle.Height);
					}
					else
						y = 0;

					y += 10;

					int x = (ClientRectangle.Width - (int)grfx.MeasureString(GetEmptyText(), Font).ToSize().Width) / 2;

					TextRenderer.DrawText(grfx, GetEmptyText(), Font, new Point(x, y), ForeColor);
				}
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Queued worker and thumbnail jobs carrying this control's tag are ended before
				// the objects they might use are disposed.
				WorkerThreadPool.Instance.TerminateWorkItemsForTag(EnsureWorkItemTag());
				ShellThumbnailExtractor.TerminateWorkItemsForTag(EnsureWorkItemTag());

				if (m_HeaderContextMenuStrip != null)
					m_HeaderContextMenuStrip.Dispose();

				if (m_SelectedFiles != null)
					m_SelectedFiles.Dispose();

				if (m_ShellBrowser != null)
					m_ShellBrowser.Dispose();

				if (m_ShellChangeNotifier != null)
					m_ShellChangeNotifier.Dispose();

				if (m_PastedFiles != null)
					m_PastedFiles.Dispose();

				var imageListHelper = GetThumbnailHelper();
				if (imageListHelper != null)
					imageListHelper.Dispose();
			}

			base.Dispose(disposing);
		}

		/// <summary>
		/// Tell the ListView to resort itself ASAP for the case that columns visibilities/positions change.
		/// <para> </para>
		/// An example would be a <see cref="RenneBexListView.View"/>=<see cref="Forms.View.Tile"/>, which 
		/// wants to display only two columns.
		/// </summary>
		protected void InvalidateSortColumns()
		{
			m_SortOrderDirty = true;
		}

		/// <summary>
		/// Resets the column state of all items.
		/// </summary>
		protected void ResetItems()
		{
			foreach (ShellListBaseItem item in Items)
			{
				item.ResetColumnState();
			}
		}

		/// <summary>
		/// Gets a value indicating wether the column with this index or Tag was added custom.
		/// </summary>
		/// <param name="index">The index.</param>
		/// <returns></returns>
		public bool IsCustomColumn(int index)
		{
			var columns = Columns;
			if (columns != null && Columns.Count > index)
			{
				// A column with a null Tag is treated as custom. A negative index passes the Count
				// check and makes Columns[index] throw.
				return Columns[index].Tag == null;
			}

			return false;
		}

		protected int CustomCompare(ListViewItem pItem1, ListViewItem pItem2, int pSortOrder)
		{
			var lastColumn = SortColumn;

			// SortColumn -1 means no sort column, and a stale index past the last column can
			// remain after columns are hidden. Either way every pair compares equal, so the
			// current order is kept.
			if (lastColumn == -1 || Columns == null || lastColumn > Columns.Count - 1)
			{
				return 0;
			}

			// An item with fewer subitems than the sort column has no text to compare. If both
			// items lack it they count as equal, and an item that lacks it sorts before one that
			// has it. This does not depend on sort direction.
			if (lastColumn >= pItem1.SubItems.Count && lastColumn >= pItem2.SubItems.Count)
			{
				return 0;
			}
			if (lastColumn >= pItem1.SubItems.Count)
			{
				return -1;
			}
			if (SortColumn >= pItem2.SubItems.Count)
			{
				return 1;
			}

			// Sorts with StrCmpLogicalW, so digit runs compare as numbers ("file2" comes before
			// "file10"), and case is ignored. Multiplying by pSortOrder (1 or -1) flips the result
			// for descending order.
			int compareResult = ShellApi.NativeMethods.StrCmpLogicalW(pItem1.SubItems[lastColumn].Text, pItem2.SubItems[lastColumn].Text);
			return pSortOrder * compareResult;
		}

		public virtual void ResetColumns()
		{
			// Order matters: columns are cleared and the cache flag reset before InitColumns
			// rebuilds them. Item column state is reset last, so the next fill uses the new
			// columns.
			ClearColumns();

			SetCacheFlag(false);

			InitColumns();

			ResetItems();
		}

		public virtual void ClearColumns()
		{
			// Columns are kept while the control is still initialising at run time. In the
			// designer they are always cleared.
			if (!IsInitialized && !DesignMode)
			{
				return;
			}

			HeaderMenuStrip = null;

			if (Columns != null)
			{
				Columns.Clear();
			}
		}

		public virtual void Clear()
		{
			// Clear removes the columns as well as the items.
			ClearColumns();
			base.Clear();
		}
	}
}
