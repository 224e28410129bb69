using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Collections.Specialized;
using System.Drawing;
using RenneBex.Controls;


namespace RenneBex {
	/// <summary>
	/// The BaseShellListView is the base component for ShellListView and adds some internal Shell stuff. 
	/// </summary>
	public partial class CysarenBaseShellListView : SystemListView, IShellControl, IShellControlConnectorTarget, ISupportInitialize, ISupportInitializeNotification, IComparer, IShellCommandInvokable {

		static CysarenBaseShellListView() {
			CysarenHiddenColumnWidth = -3;

			cViewForViewState = new Dictionary<ViewState, System.Windows.Forms.View> {
				{ ViewState.Details, System.Windows.Forms.View.Details },
				{ ViewState.SmallIcons, System.Windows.Forms.View.List },
				{ ViewState.LargeIcons, System.Windows.Forms.View.LargeIcon },
				{ ViewState.LargerIcons, System.Windows.Forms.View.LargeIcon }, 
				{ ViewState.ExtraLargeIcons, System.Windows.Forms.View.LargeIcon },
				{ ViewState.List, System.Windows.Forms.View.List },
				{ ViewState.Tile, System.Windows.Forms.View.Tile },
				{ ViewState.Thumbnails, System.Windows.Forms.View.LargeIcon }
			};
			cSizeForViewState = new Dictionary<ViewState, SystemImageListSize> {
				{ ViewState.Details, SystemImageListSize.SmallIcons },
				{ ViewState.SmallIcons, SystemImageListSize.SmallIcons },
				{ ViewState.LargeIcons, SystemImageListSize.LargeIcons },
				{ ViewState.LargerIcons, SystemImageListSize.JumboIcons },
				{ ViewState.ExtraLargeIcons, SystemImageListSize.ExtraLargeIcons },
				{ ViewState.List, SystemImageListSize.SmallIcons },
				{ ViewState.Tile, SystemImageListSize.LargeIcons },
				{ ViewState.Thumbnails, SystemImageListSize.ExtraLargeIcons }
			};
		}

		#region Events abstraction

		/// <summary>
		/// Fires CreateColums Event
		/// </summary>
		protected void OnCreateColumns() {
			// Columns are only created when a handler is attached; with none, the existing columns
			// are left as they are.
			if (createColumnsHandler != null) {
				createColumnsHandler(this, new EventArgs());

				// add standard columns - see .NET Bug-report: https://connect.microsoft.com/VisualStudio/feedback/ViewFeedback.aspx?FeedbackID=107558
				if (Columns[SHCOLUMNID.ShellColumnName] == null) {
					// The name column is put back at position zero when no handler added it, so
					// the list always has a first column to show item names.
					Columns.Insert(0, SHCOLUMNID.ShellColumnName);
				}
			}
		}

		/// <summary>
		/// Fires ThumbnailUpdated Event
		/// </summary>
		/// <param name="item"></param>
		/// <param name="thumbnail"></param>
		/// <returns></returns>
		internal bool TryUpdateThumbnail(ShellListBaseItem item, ref System.Drawing.Image thumbnail) {
			if (thumbnailUpdatedHandler != null) {
				var eventArgs = new ThumbnailUpdatedEventArgs(item, thumbnail);
				thumbnailUpdatedHandler(this, eventArgs);
				// A handler may replace the image, so the caller receives whatever the arguments
				// hold after the call, which may be null.
				thumbnail = eventArgs.Thumbnail;
				// True means a handler ran, not that the thumbnail changed.
				return true;
			}
			return false;
		}

		/// <summary>
		/// Fires BeforeShellDrop Event
		/// </summary>
		/// <param name="p_EventArgs"></param>
		protected void OnBeforeShellDrop(BeforeShellDropEventArgs p_EventArgs) {
			if (beforeDropHandler != null)
				beforeDropHandler(this, p_EventArgs);
		}

		/// <summary>
		/// Fires ShowOptionChanged Event
		/// </summary>
		protected void OnShowOptionChanged() {
			if (showOptionChangedHandler != null)
				showOptionChangedHandler(this, new EventArgs());
		}

		/// <summary>
		/// Force RefreshControls if a operation has done on sub folders
		/// </summary>
		/// <param name="p_Operation"></param>
		/// <param name="p_Paths"></param>
		/// <param name="p_Destination"></param>
		/// <param name="pException"></param>
		protected void OnOperation(ShellOperation p_Operation, StringCollection p_Paths, String p_Destination, Exception pException) {
			// The collection is disposed as soon as the handlers return, so handlers must not keep
			// a reference to it.
			using (var paths = new PathCollection()) {
				// Duplicates are kept so that every path reported by the operation reaches the
				// handler, even if it repeats.
				paths.AllowDuplicates = true;
				paths.Add(p_Paths);
				OnOperation(p_Operation, paths, p_Destination, pException);
			}
		}

		/// <summary>
		/// Force RefreshControls if a operation has done on sub folders
		/// </summary>
		/// <param name="p_Operation"></param>
		/// <param name="p_Paths"></param>
		/// <param name="p_Destination"></param>
		/// <param name="pException"></param>
		protected void OnOperation(ShellOperation p_Operation, PathCollection p_Paths, String p_Destination, Exception pException) {
			// Empty or null path lists raise no event and trigger no refresh, so listeners never
			// see an operation without paths.
			if (p_Paths == null || p_Paths.Count == 0)
				return;

			if (operationCompletedHandler != null) {
				operationCompletedHandler(this, new OperationEventArgs(this, p_Operation, p_Paths, p_Destination, pException));
			}

			// Any bit shared between the operation and the mask triggers a refresh of the
			// connected controls; the handler above runs first, so it sees the state from before
			// that refresh.
			if (((int)p_Operation & 650) > 0 && this.ShellControlConnector != null)
				this.ShellControlConnector.SmartRefreshControls(this);
		}

		/// <summary>
		/// Fires CheckStateChanged event.
		/// </summary>
		/// <param name="item">The item which has the changed state.</param>
		/// <param name="oldCheckState">The old check state.</param>
		protected internal void OnCheckStateChanged(ShellListBaseItem item, CheckState oldCheckState) {
			if (checkStateChangedHandler == null)
				return;
			var args = new CheckStateChangedEventArgs(item, oldCheckState);
			checkStateChangedHandler(this, args);
		}

		/// <summary>
		/// Fires ItemChecked event.
		/// </summary>
		/// <param name="pItem">The checked item.</param>
		protected internal virtual void OnItemChecked(ShellListBaseItem pItem) {
			// The handler is copied to a local first so that it cannot become null between the
			// test and the call.
			var l_ItemChecked = itemCheckedHandler; // threadsafe
			if (l_ItemChecked != null)
				l_ItemChecked(this, new ListItemCheckedEventArgs(pItem));
		}

		/// <summary>
		/// Fires BeforeShellColumnChanged event.
		/// </summary>
		/// <param name="eventArgs">args for the BeforeShellColumnHandle</param>
		protected internal void OnBeforeShellColumnChanged(BeforeShellColumnChangedCancelArgs eventArgs) {
			if (beforeColumnChanged != null)
				beforeColumnChanged(this, eventArgs);
		}

		#endregion

		#region Events

		/// <summary>
		/// Notifies the shell list view that the column width has been changed.
		/// </summary>
		/// <param name="e">Contains the column index and new width.</param>
		protected override void OnColumnWidthChanged(ColumnWidthChangedEventArgs e) {
			base.OnColumnWidthChanged(e);

			// Both bounds are checked because the event can report an index that no longer matches
			// the column collection.
			if (e.ColumnIndex >= Columns.Count)
				return;
			if (e.ColumnIndex < 0)
				return;

			var column = this.InternalColumns[e.ColumnIndex];
			// Width changes made while a column is still being set up are not stored, so a loaded
			// width is not written back over itself.
			if (column.IsInitializing()) {
				return;
			}
			if (!column.IsCustomColumn()) {
				// don't save the width of a custom column
				m_ColumnPropertiesCache.GetSettings(this.ShellBrowser.FolderIdList).GetWidths()[column.ShellIndex] = column.Width;
			}
		}

		protected override void OnColumnWidthChanging(ColumnWidthChangingEventArgs e) {
			// Resizing is blocked in the designer by cancelling and restoring the current width.
			if (this.DesignMode) {
				e.Cancel = true;
				e.NewWidth = Columns[e.ColumnIndex].Width;
				return;
			}
			base.OnColumnWidthChanging(e);
		}

		#endregion

		#region Helper Classes

		/// <summary>
		/// Represents the collection of selected items in a <see cref="CysarenBaseShellListView"/>.
		/// </summary>
		public class ShellListViewSelectedItemCollection<T> : ListView.SelectedListViewItemCollection where T : ListViewItem {
			/// <summary>
			/// Initializes a new instance of the <see cref="ShellListViewSelectedItemCollection"/> class.
			/// </summary>
			/// <param name="owner">The owner of this collection.</param>
			public ShellListViewSelectedItemCollection(ListView owner)
				: base(owner) {
			}

			/// <summary>
			/// Represents the item in a <see cref="CysarenBaseShellListView"/> with the specified display index.
			/// </summary>
			/// <param name="index">The display position of the item to retrieve from the ListView.</param>
			/// <returns>A <see cref="ListViewItem"/> at the specified display position in the ListView, or a null reference (<b>Nothing</b>
			/// in Visual Basic) if the index is not a valid index of an item in the ListView.</returns>
			public T this[int index] {
				// The cast yields null both for an index with no item and for an item that is not
				// of type T.
				get { return base[index] as T; }
			}
		}

		/// <summary>
		/// Represents a collection of <see cref="ListViewItem"/> objects in a <see cref="CysarenBaseShellListView"/> control.
		/// </summary>
		public class ShellListViewItemCollection<T> : ListView.ListViewItemCollection where T : ListViewItem {
			private CysarenBaseShellListView m_Owner;

			/// <summary>
			/// Initializes a new instance of the <see cref="ListViewItemCollection"/> class.
			/// </summary>
			/// <param name="owner">The owner of this collection.</param>
			public ShellListViewItemCollection(ListView owner)
				: base(owner) {
				// The owner must be a CysarenBaseShellListView; any other list view makes this cast
				// throw.
				this.m_Owner = (CysarenBaseShellListView)owner;
			}

			/// <summary>
			/// Represents the item in a <see cref="CysarenBaseShellListView"/> with the specified display index.
			/// </summary>
			/// <param name="index">The display position of the item to retrieve from the ListView.</param>
			/// <returns>A non-null <see cref="ListViewItem"/> at the specified display position in the ListView, or a null reference (<b>Nothing</b>
			/// in Visual Basic) if the index is not a valid index of an item in the ListView.</returns>
			public new T this[int index] {
				get { return base[index] as T; }
			}

			/// <summary>
			/// Removes all items from the list view and the system object which supports this control.
			/// </summary>
			public override void Clear() {
				base.Clear();

				// Clearing the items also empties the thumbnail caches, so that no image of a
				// removed item is reused.
				var browser = this.m_Owner.GetThumbnailHelper();
				if (browser == null)
					return;
				browser.ClearCaches();
			}

		}

		#endregion
	}

	internal class ColumnPropertiesCache {
		internal SHCOLUMNID GetColumnId() {
			return this.m_ColumnId;
		}
				
		internal void SetColumnId(SHCOLUMNID m_CurrentSortColumn) {
			this.m_ColumnId = m_CurrentSortColumn;
		}

		public object GetKey() {
			return this.m_Key;
		}

		/// <summary>
		/// This also makes the key current, so the check state methods below act on the last folder
		/// passed here.
		/// </summary>
		public void EnsureEntry(object m_ColumnPropertiesCacheKey) {
			this.m_Key = m_ColumnPropertiesCacheKey;
			if (!this.m_Settings.ContainsKey(this.m_Key))
				this.m_Settings.Add(this.m_Key, new ColumnSettings(this.GetColumnId()));
		}

		private ColumnSettings GetOrCreateSettings(object m_ColumnPropertiesCacheKey) {
			this.EnsureEntry(m_ColumnPropertiesCacheKey);
			return this.m_Settings[m_ColumnPropertiesCacheKey];
		}

		/// <summary>
		/// Folders that share a key share column settings. An invalid or null list maps to
		/// ShellFolder.Invalid, and a special folder other than MyComputer is its own key.
		/// </summary>
		private static object GetFolderKey(ItemIdList item_id_list) {
			if (item_id_list == null || ((ItemIdListBase2)item_id_list).IsInvalid)
				return ShellFolder.Invalid;

			var special_folder_ = item_id_list.SpecialFolder;
			if (special_folder_ != ShellFolder.MyComputer)
				return special_folder_;

			// A folder under Libraries takes the key of the known folder it lies in, so a library
			// and the folder behind it share settings.
			if (item_id_list.IsInSpecialFolder(ShellFolder.Libraries)) {
				if (item_id_list.IsInSpecialFolder(ShellFolder.MyDocuments))
					return ShellFolder.MyDocuments;
				if (item_id_list.IsInSpecialFolder(ShellFolder.MyMusic))
					return ShellFolder.MyMusic;
				if (item_id_list.IsInSpecialFolder(ShellFolder.MyPictures))
					return ShellFolder.MyPictures;
				if (item_id_list.IsInSpecialFolder(ShellFolder.MyVideo))
					return ShellFolder.MyVideo;
				return special_folder_;
			}

			// A path starting with two backslashes and holding two ids is treated as a network
			// server.
			if (item_id_list.Path.StartsWith(@"\\", StringComparison.Ordinal) && item_id_list.Count == 2) {
				return "UNCServer";
			}

			if (ShellBrowserBase.HasFileExtension(item_id_list.Path, ".ZIP")) {
				return "ZIP-FILE";
			}		

			// An item with a display name keeps the MyComputer key; only nameless items fall
			// through to the two remaining keys, split by their depth.
			if (!string.IsNullOrEmpty(item_id_list.GetDisplayName(ItemIdList.DisplayNameFormat.NormalDisplay)))
				return special_folder_;

			if (item_id_list.Count > 2)
				return "MOBILEPATH";
			return "MOBILEROOT";
		}

		internal ColumnSettings GetSettings(ItemIdList folder_id_list) {
			return this.GetOrCreateSettings(GetFolderKey(folder_id_list));
		}

		internal ColumnSettings GetState(ItemIdList folder_id_list) {
			return this.GetSettings(folder_id_list);
		}

		internal ColumnSettings this[ItemIdList folder_id_list] {
			get { return this.GetSettings(folder_id_list); }
		}

		internal bool GetChecked() {
			// This throws if no entry exists for the current key, which only happens before
			// EnsureEntry has been called.
			return this.m_Settings[this.m_Key].IsChecked();
		}

		internal void SetChecked(bool m_IsDetailsMode) {
			this.m_Settings[this.m_Key].SetChecked(m_IsDetailsMode);
		}

		#region Fields

		private SHCOLUMNID m_ColumnId = SHCOLUMNID.ShellColumnInvalid;
		private object m_Key = ShellFolder.Invalid;
		private Dictionary<object, ColumnSettings> m_Settings = new Dictionary<object, ColumnSettings>();

		#endregion
	}

	internal class ColumnSettings {
		public ColumnSettings(SHCOLUMNID type_resolver_column) {
			m_ColumnId = type_resolver_column;
			SetChecked(false);
			// Every width starts hidden until a width is stored for that column.
			m_Widths = new int[290];
			for (int col = 0; col < m_Widths.Length; col++) {
				m_Widths[col] = CysarenBaseShellListView.CysarenHiddenColumnWidth;
			}
		}

		public SHCOLUMNID GetColumnId() {
			return m_ColumnId;
		}

		public void SetColumnId(SHCOLUMNID m_CurrentSortColumn) {
			m_ColumnId = m_CurrentSortColumn;
		}

		public bool IsChecked() {
			return m_Checked;
		}
		public void SetChecked(bool m_IsDetailsMode) {
			m_Checked = m_IsDetailsMode;
		}
		public int GetDefaultWidth() {
			return m_DefaultWidth;
		}
		public void SetDefaultWidth(int m_ColumnsCountCache) {
			m_DefaultWidth = m_ColumnsCountCache;
		}
		public int[] GetWidths() {
			// The live array is returned, so writes through it change the stored settings
			// directly.
			return m_Widths;
		}
		public SHCOLUMNID[] GetColumnOrder() {
			return m_ColumnOrder;
		}

		public void SetColumnOrder(SHCOLUMNID[] m_ColumnOrder) {
			this.m_ColumnOrder = m_ColumnOrder;
		}

		// The names the columns and the list call: ids in display order, widths by shell index, the cache flag and
		// the sort column.
		public SHCOLUMNID[] GetColumnIds() {
			return GetColumnOrder() ?? new SHCOLUMNID[0];
		}
		public int[] GetColumnWidths() {
			return GetWidths();
		}
		public SHCOLUMNID[] VisibleColumns {
			get { return GetColumnIds(); }
		}
		public int[] ColumnWidths {
			get { return GetWidths(); }
		}
		public bool GetDefaultState() {
			return IsChecked();
		}
		public void SetDefaultState(bool p_DefaultState) {
			SetChecked(p_DefaultState);
		}
		public SHCOLUMNID GetSortColumn() {
			return GetColumnId();
		}
		public void SetSortColumn(SHCOLUMNID p_SortColumn) {
			SetColumnId(p_SortColumn);
		}

		private SHCOLUMNID m_ColumnId;
		private bool m_Checked;
		private int[] m_Widths;
		private SHCOLUMNID[] m_ColumnOrder;
		private int m_DefaultWidth = 289;
	}
}
