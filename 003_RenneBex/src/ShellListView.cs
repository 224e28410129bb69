/*
 * Shows the contents of one shell folder as an owner-drawn list and keeps that list current.
 * FullRefresh clears and rebuilds the columns and items by enumerating the shared ShellBrowser.
 * SmartRefresh enumerates again but only adds new items and removes vanished ones; both collect
 * new items in itemList and then add them to Items in one batch. Shell change notifications reach
 * ChangeNotificationHandler, which edits single items directly or restarts a 600 ms timer that
 * later runs SmartRefresh on the UI thread. Keyboard, mouse, command and drag-and-drop handlers
 * move the shared ShellBrowser between folders and items, and report navigation and selection to
 * ShellControlConnector when one is set.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Reflection;
using System.Threading;
using System.Timers;
using System.Windows.Forms;
using System.IO;
using ListViewItem = System.Windows.Forms.ListViewItem;

namespace RenneBex
{
	/// <summary>
	/// Owner drawing is forced on because item details are loaded from OnDrawItem.
	/// ISupportInitializeNotification lets the designer set many properties in a row, and
	/// FullRefresh does nothing until IsInitialized is true.
	/// </summary>
	[ToolboxItem(true)]
	[Description("The ShellListView Component is an Explorer compatible filelist supporting the win32 shell extensions and much more")]
	[ToolboxBitmap(typeof(ModuleRoot), "RenneBex.Resources.ShellListView.png")]
	public class ShellListView : CysarenBaseShellListView, ISupportInitializeNotification
	{
		/// <summary>
		/// Debounce timer for change notifications. FileChange stops and starts it, so each call
		/// pushes the pending SmartRefresh back by the full 600 ms interval.
		/// </summary>
		private System.Timers.Timer fileChangeTimer = new System.Timers.Timer();
		/// <summary>
		/// Mask applied to the effects a drop may use. All is treated as "no restriction", so
		/// OnDragOver and OnDragDrop only apply the mask when it differs from All.
		/// </summary>
		private DragDropEffects copyMode = DragDropEffects.All;
		private int autoScrollDelay = 150;
		/// <summary>
		/// Shell drop target for the item currently under the mouse. OnDragOver replaces it when
		/// that item changes, and OnDragLeave or OnDragDrop finish with it.
		/// </summary>
		private IDragDropTarget dragDropHelper;
		/// <summary>
		/// Set by SmartRefresh when it adds or removes items after a drag left the control;
		/// OnMouseUp reads it and resets it.
		/// </summary>
		private bool listChangedAfterDragLeave;
		/// <summary>
		/// Set by OnDragLeave; OnMouseUp uses it to decide whether a SmartRefresh and the
		/// listViewState adjustment are due, then clears it.
		/// </summary>
		private bool dragLeaveOccurred;
		private bool useThreadPool = true;
		/// <summary>
		/// Staging buffer: AddShellItem appends here instead of to Items, and every caller moves
		/// the contents into Items and then clears the buffer.
		/// </summary>
		private List<ListViewItem> itemList = new List<ListViewItem>();
		private bool showHidden = true;
		private bool showNetHood = true;
		private bool showOverlayIcons;
		private bool showRecycleBin = true;
		private bool showFiles = true;
		private Color showColorCompressed;
		private Color showColorEncrypted;
		/// <summary>
		/// File names from the last paste or drop. After the next timer-driven refresh,
		/// RestoreSelectedSendingListViewToBin selects the matching items, then sets this to null.
		/// </summary>
		private List<string> sendingListViewToBin;
		private EventHandler beforeFullRefresh;
		private EventHandler populated;
		private EventHandler pathChanged;
		private EventHandler<AddItemEventArgs> addItem;
		private bool showParentfolderItem;
		private bool showFolders = true;

		/// <summary>
		/// Gives subclasses access to the drag-leave flags that OnMouseUp consumes.
		/// </summary>
		protected bool ListChangedAfterDragLeave
		{
			get
			{
				return listChangedAfterDragLeave;
			}
			set
			{
				listChangedAfterDragLeave = value;
			}
		}

		protected bool DragLeaveOccurred
		{
			get
			{
				return dragLeaveOccurred;
			}
			set
			{
				dragLeaveOccurred = value;
			}
		}

		protected override Type GetSelectedItemCollectionType()
		{
			return typeof(ShellListViewSelectedItemCollection<ShellListItem>);
		}

		protected override Type GetItemCollectionType()
		{
			return typeof(ShellListViewItemCollection<ShellListItem>);
		}

		/// <summary>
		/// Starts in Details view at My Computer, sorted by the shell name column at index 0. The
		/// timer starts disabled, and SynchronizingObject is set to the control so Elapsed is
		/// marshalled onto the thread that owns the items. The notifier is configured between
		/// BeginInit and the event filter. It forwards creates, deletes, renames, directory, drive,
		/// media, share and update events to ChangeNotificationHandler.
		/// </summary>
		public ShellListView()
		{
			OwnerDraw = true;
			ViewState = ViewState.Details;
			ShellBrowser.SpecialFolder = ShellFolder.MyComputer;
			SortColumnShellID = SHCOLUMNID.ShellColumnName;
			GetColumnPropertiesCache().SetColumnId(SHCOLUMNID.ShellColumnName);
			m_InitialSortColumnIndex = 0;
			ShellContextMenu = true;
			LabelEdit = true;
			AllowDrop = true;
			// Forwards selection changes to the connected controls through ItemSelectionChange.
			ItemSelectionChanged += ItemSelectionChange;
			fileChangeTimer.Enabled = false;
			fileChangeTimer.Interval = 600;
			fileChangeTimer.SynchronizingObject = this;
			fileChangeTimer.Elapsed += fileChangeTimer_Elapsed;
			AutomaticRefresh_Internal = true;
			ShellChangeNotifier.BeginInit();
			ShellChangeNotifier.ChangePIDL += ChangeNotificationHandler;
			ShellChangeNotifier.Recursive = false;
			ShellChangeNotifier.EventFilter = NotificationEvents.SHCNE_RENAMEITEM
				| NotificationEvents.SHCNE_CREATE
				| NotificationEvents.SHCNE_DELETE
				| NotificationEvents.SHCNE_MKDIR
				| NotificationEvents.SHCNE_RMDIR
				| NotificationEvents.SHCNE_MEDIAINSERTED
				| NotificationEvents.SHCNE_MEDIAREMOVED
				| NotificationEvents.SHCNE_DRIVEREMOVED
				| NotificationEvents.SHCNE_DRIVEADD
				| NotificationEvents.SHCNE_NETSHARE
				| NotificationEvents.SHCNE_UPDATEDIR
				| NotificationEvents.SHCNE_UPDATEITEM
				| NotificationEvents.SHCNE_DRIVEADDGUI
				| NotificationEvents.SHCNE_RENAMEFOLDER;
			// The background menu created here is linked back to this list by the
			// BackgroundContextMenu setter.
			BackgroundContextMenu = new BackgroundContextMenu();
		}

		/// <summary>
		/// SetIgnoreChanges(true) runs first, even when disposing is false. Any notification that
		/// arrives during teardown is then dropped by the ShouldIgnoreChanges check in
		/// ChangeNotificationHandler and SmartRefresh.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			SetIgnoreChanges(true);
			if (disposing)
			{
				fileChangeTimer.Dispose();
				ShellChangeNotifier.Dispose();
				ShellControlConnector = null;
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// After initialization ends, the starting folder is entered into the connector's history,
		/// so back navigation has a first entry.
		/// </summary>
		public override void EndInit()
		{
			base.EndInit();
			if (ShellControlConnector != null)
				ShellControlConnector.RecordHistory(ShellBrowser.FolderIdList);
		}

		protected void OnBeforeFullRefresh()
		{
			if (beforeFullRefresh != null)
				beforeFullRefresh(this, new EventArgs());
		}

		protected void OnPopulated()
		{
			if (populated != null)
				populated(this, new EventArgs());
		}

		protected void OnPathChanged()
		{
			if (pathChanged != null)
				pathChanged(this, new EventArgs());
		}

		/// <summary>
		/// With no AddItem handlers every item is accepted. Otherwise the handlers may set CanAdd
		/// to false on the shared event args to reject pItem.
		/// </summary>
		protected bool OnAddItem(ShellListItem pItem)
		{
			if (addItem == null) return true;
			AddItemEventArgs e = new AddItemEventArgs(pItem);
			addItem(this, e);
			return e.CanAdd;
		}

		/// <summary>
		/// Each time an item is painted, its icon and subitem details are requested. This makes
		/// detail loading lazy: items that are never scrolled into view are never completed.
		/// </summary>
		protected override void OnDrawItem(DrawListViewItemEventArgs e)
		{
			e.DrawDefault = true;
			ShellListItem ListViewItem = e.Item as ShellListItem;
			if (ListViewItem != null)
			{
				CompleteDetails(ListViewItem);
			}
			base.OnDrawItem(e);
		}

		/// <summary>
		/// DrawDefault is set before the base call so that subclasses or handlers can turn it off.
		/// If it is still set afterwards, the background is drawn here.
		/// </summary>
		protected override void OnDrawSubItem(DrawListViewSubItemEventArgs e)
		{
			e.DrawDefault = true;
			base.OnDrawSubItem(e);
			if (e.DrawDefault)
				e.DrawBackground();
		}

		protected override void OnDrawColumnHeader(DrawListViewColumnHeaderEventArgs e)
		{
			e.DrawDefault = true;
			base.OnDrawColumnHeader(e);
		}

		/// <summary>
		/// The control itself is the sorter, so Sort uses Compare below.
		/// </summary>
		protected override IComparer GetListViewItemSorter()
		{
			return this;
		}

		/// <summary>
		/// Loads the image indices either on the thread pool or synchronously, depending on
		/// UseThreadPool. It then fills the subitems asynchronously, marking the icon as final when
		/// the folder is slow or when the folder is My Computer.
		/// </summary>
		protected void CompleteDetails(ShellListItem aItem)
		{
			if (UseThreadPool)
			{
				AcquireImageIndecesViaThreadPool(aItem);
			}
			else
			{
				aItem.CompleteDetails(this);
			}
			bool iconIsFinal = this.FolderIdList.IsSlow || this.SpecialFolder == ShellFolder.MyComputer;
			aItem.FillSubitemsAsync(iconIsFinal);
		}

		protected void AcquireImageIndecesViaThreadPool(ShellListItem pItem)
		{
			if (pItem != null)
			{
				pItem.CompleteDetailsAsync(this);
			}
		}

		/// <summary>
		/// Walks the shared ShellBrowser with Next until it stops returning Normal, adding each
		/// accepted entry to itemList and restoring its earlier selection. ErrorFolderNotFound on
		/// the first step is passed back as is. A finished walk yields Free, and an access denial
		/// yields ErrorUnauthorizedAccess; FullRefresh reports anything other than Free.
		/// </summary>
		private ShellBrowserBase.AsyncResult InsertItems()
		{
			ShellBrowserBase.AsyncResult rtRc;
			try
			{
				ShellBrowserBase.AsyncResult rc = ShellBrowser.Next(ShellChangeNotifier);
				if (rc == ShellBrowserBase.AsyncResult.ErrorFolderNotFound)
					return rc;
				while (rc == ShellBrowserBase.AsyncResult.Normal)
				{
					ShellListItem itm = AddShellItem(ShellBrowser);
					RestoreItemSelection(itm);
					rc = ShellBrowser.Next(ShellChangeNotifier);
				}
				rtRc = ShellBrowserBase.AsyncResult.Free;
			}
			catch (System.UnauthorizedAccessException)
			{
				rtRc = ShellBrowserBase.AsyncResult.ErrorUnauthorizedAccess;
			}
			return rtRc;
		}

		/// <summary>
		/// Turns the entry the browser currently points at into a ShellListItem. Entries with an
		/// empty name are skipped, and so are entries the show options filter out. On Windows 7 or
		/// later, two desktop entries matched by ShellStrings labels are skipped as well. The item
		/// is only staged in itemList, so the caller must move it into Items.
		/// </summary>
		protected ShellListItem AddShellItem(ShellBrowser pShellBrowser)
		{
			if (pShellBrowser == null)
				pShellBrowser = this.ShellBrowser;

			string itemName = pShellBrowser.GetShellObjectName();

			if (string.IsNullOrEmpty(itemName))
				return null;

			if (ShellBrowserBase.IsWindows7OrLater)
			{
				if (pShellBrowser.FolderIdList.IsSpecialFolder(ShellFolder.DesktopFolder))
				{
					if ((itemName.Equals(ShellStrings.GetLabel(), StringComparison.OrdinalIgnoreCase)
					     && pShellBrowser.IsFolder)
					    || itemName.Equals(ShellStrings.GetDescription(), StringComparison.OrdinalIgnoreCase))
						return null;
				}
			}

			if (ShowOptionsShouldShow(pShellBrowser) == false)
				return null;

			ShellListItem NewItem = new ShellListItem(pShellBrowser.AbsoluteItemIdList,
				pShellBrowser.ItemIdList,
				itemName,
				pShellBrowser.IsFolder);

			// Subitems are prepared up front only when AddItem handlers exist, so those handlers
			// can inspect the columns before they decide.
			if (addItem != null)
			{
				NewItem.PrepareSubitems(this);
			}
			bool b = this.OnAddItem(NewItem);
			if (b == false)
				return null;
			
			itemList.Add(NewItem);
			return NewItem;
		}

		// This method basically just calls AddShellItem with an ItemIdList instead a ShellBrowser object.
		protected void AddShellItem(ItemIdList pItemIdList)
		{
			int itemCount = pItemIdList.Count;
			if (itemCount <= 0)
				return;
			if (this.FolderIdList.IsParentOf(pItemIdList) == false)
				return;

			// A copy of the browser is used so that moving to pItemIdList does not disturb the
			// position of the shared ShellBrowser.
			using (ShellBrowser sbTemp = new ShellBrowser(ShellBrowser))
			{
				sbTemp.AbsoluteItemIdList = pItemIdList;

				ShellListItem pItem = AddShellItem(sbTemp);
				if (pItem == null) 
					return;

				RestoreItemSelection(pItem);
				// The new item is the only thing staged at this point, so it is taken from index 0
				// and the buffer is emptied at once.
				this.Items.Add(itemList[0]);
				itemList.Clear();
			}
		}

		/// <summary>
		/// Inserts the ".." placeholder pointing at the parent folder when ShowParentFolder is on
		/// and the connector does not turn it off. At the root (Count 0) there is no parent, so
		/// nothing is added. The placeholder goes straight into Items ahead of the enumerated
		/// items.
		/// </summary>
		protected void AddParentFolderItem()
		{
			if (!showParentfolderItem || (ShellControlConnector != null 
				&& ShellControlConnector.ShowParentfolderItem == false))
				return;

			if (FolderIdList.Count <= 0)
				return;

			ShellListItem Item = new PlaceholderShellItem();
			Item.AbsoluteItemIdList = FolderIdList.Parent;
			Item.CheckState = CheckState.None;
			Items.Add(Item);
			CompleteDetails(Item);
		}

		/// <summary>
		/// Builds the default column set by probing column indices 0 through 289. Every index the
		/// shell reports as visible by default gets a header with the default width.
		/// </summary>
		private void HandleCustomColumns()
		{
			for (int i = 0; i < 290; i++)
				if (IsColumnVisibleByDefault(i, out var ColumnDefaultWidth))
					InternalColumns.AddHeader(i).Width = ColumnDefaultWidth;
		}

		/// <summary>
		/// Rebuilds the column layout saved for this folder: each saved id that is neither custom
		/// nor invalid gets a header and its saved width, looked up by the header's ShellIndex. The
		/// method returns false as soon as a header has no shell index (negative), and FullRefresh
		/// then falls back to the default columns.
		/// </summary>
		private bool CheckWhetherCurrentFolderHasBeenManipulated()
		{
			SHCOLUMNID[] ids = GetColumnPropertiesCache().GetSettings(ShellBrowser.FolderIdList).GetColumnIds();

			int i = 0;
			while (i < ids.Length)
			{
				SHCOLUMNID id = ids[i];
				if ((id.IsCustomId() == false) && id.IsInvalid() == false)
				{
					RenneBexColumnHeader columnHeader = InternalColumns.AddHeader(id);
					if (columnHeader.ShellIndex < 0)
						return false;
					columnHeader.Width = GetColumnPropertiesCache().GetSettings(ShellBrowser.FolderIdList).GetColumnWidths()[columnHeader.ShellIndex];
				}
				i++;
			}
			return true;
		}

		/// <summary>
		/// Runs a SmartRefresh first so that widths are measured against current items. Resizing an
		/// empty list is skipped.
		/// </summary>
		public void AutoResizeColumn(int columnIndex, ColumnHeaderAutoResizeStyle headerAutoResize)
		{
			SmartRefresh();
			if (Items.Count > 0)
				base.AutoResizeColumn(columnIndex, headerAutoResize);
		}

		public void AutoResizeColumns(ColumnHeaderAutoResizeStyle headerAutoResize)
		{
			SmartRefresh();
			if (Items.Count > 0)
				base.AutoResizeColumns(headerAutoResize);
		}

		/// <summary>
		/// Navigates to p_ItemIdList. Null or invalid lists are ignored, and so is a request for
		/// the folder already shown while items exist. Before the handle exists, only the folder is
		/// stored; the first refresh fills the list later. A missing directory leaves the list
		/// empty.
		/// </summary>
		[Description("Gets called if the active folder should change.")]
		public override void FolderChanged(ItemIdList p_ItemIdList)
		{
			if (p_ItemIdList == null || ((ItemIdListBase2)p_ItemIdList).IsInvalid) 
				return;
			
			if (p_ItemIdList.CompareTo(this.FolderIdList, ItemIdListComparison.RefersToTheSameFolder) == 0 
				&& this.Items.Count > 0) 
				return;

			try
			{
				ShellBrowser.FolderIdList = p_ItemIdList;
				if (IsHandleCreated == false)
					return;

				this.SelectedItems.Clear();
				this.InformPathChanged();
				this.FullRefresh();
			}
			catch (DirectoryNotFoundException)
			{
				Items.Clear();
			}
		}

		/// <summary>
		/// Selection is cleared first, so a null or foreign item still ends with nothing selected.
		/// The item is only selected when its parent is the current folder.
		/// </summary>
		[Description("Gets called if the selected file should change.")]
		public override void SelectedFileChange(ItemIdList p_ItemIdList)
		{
			this.SelectedFiles.Clear();
			this.SelectedItems.Clear();

			if (p_ItemIdList == null)
				return;

			if (ShellBrowser.FolderIdList.Equals(p_ItemIdList.Parent) == false)
				return;

			ShellBrowser.AbsoluteItemIdList = p_ItemIdList;
			SelectPidl(p_ItemIdList.LastPart());
		}

		/// <summary>
		/// Reports to the connector only when no item is selected (null) or exactly one is. A
		/// selection of two or more items is not forwarded. The event args are not read, which is
		/// why ChangeNotificationHandler can pass null.
		/// </summary>
		internal override void ItemSelectionChange(object sender, ListViewItemSelectionChangedEventArgs e)
		{
			if (SelectedFiles_Internal != null)
				SelectedFiles_Internal.Clear();
			if (ShellControlConnector == null)
				return;
			if (SelectedItems.Count == 0)
			{
				ShellControlConnector.SelectedFileChanged(this,null);
				return;
			}
			if (SelectedItems.Count != 1)
				return;
			ShellListBaseItem item = SelectedItems[0];
			
			if (((ItemIdListBase2)item.AbsoluteItemIdList).IsInvalid == false)
			{
				this.ShellControlConnector.SelectedFileChanged(this, item.AbsoluteItemIdList);
			}
		}

		private bool sendingListViewToBinExists()
		{
			if (sendingListViewToBin != null)
			{
				return sendingListViewToBin.Count > 0;
			}
			return false;
		}

		private void setSendingListViewToBinList(PathCollection selFiles)
		{
			if (sendingListViewToBin == null)
				sendingListViewToBin = new List<String>();
			else
				sendingListViewToBin.Clear();

			sendingListViewToBin.AddRange(selFiles);
		}

		/// <summary>
		/// Deselects everything, then selects each item whose file name matches a stored name,
		/// ignoring case. The first match is scrolled into view. Example: after pasting "a.txt" and
		/// "b.txt", both items are selected. The list is set to null before the loop, so it is
		/// applied once.
		/// </summary>
		private void RestoreSelectedSendingListViewToBin()
		{
			if(sendingListViewToBin == null) 
				return;
			if(sendingListViewToBin.Count <= 0) 
				return;
			// we loop through the stored filenames rather than the selected items
			String[] files = sendingListViewToBin.ToArray();
			sendingListViewToBin = null;
			ShellListItem topSelItem = null;
			String nfn;
			this.Focus();
			SelectAll(true);
			foreach (ShellListItem xItem in Items)
			{
				for (int k = 0; k < files.Length; k++)
				{
					nfn = RenneBex.IO.Path.GetFileName(files[k]);
					if (RenneBex.IO.Path.GetFileName(xItem.FullPath).Equals(nfn, StringComparison.OrdinalIgnoreCase))
					{
						if (topSelItem == null)
							topSelItem = xItem;
						xItem.Selected = true;
						xItem.Focused = true;
						break;
					}
				}
			}
			if (topSelItem != null)
			{
				topSelItem.EnsureVisible();
			}
		}

		/// <summary>
		/// The Enabled check drops an Elapsed call that was already queued before the timer was
		/// stopped. Disabling the timer makes each countdown fire once, until something restarts
		/// it.
		/// </summary>
		private void fileChangeTimer_Elapsed(object sender, EventArgs e)
		{
			if (!fileChangeTimer.Enabled) 
				return;
			fileChangeTimer.Enabled = false;

			SmartRefresh();
			RestoreSelectedSendingListViewToBin();
		}

		/// <summary>
		/// Items in a search folder come from many folders, so they are matched by full path.
		/// Elsewhere, the last id in the list is enough to identify the item.
		/// </summary>
		private ShellListItem FindItemForPidl(ItemIdList pidl)
		{
			if (pidl == null)
				return null;
			if (FolderIdList.IsSearchFolder)
				return FindPath(pidl.Path, false) as ShellListItem;
			return ItemOfPidl(pidl.LastPart()) as ShellListItem;
		}

		/// <summary>
		/// Checks are ordered: ignored states, then enumeration events, then removals, updates,
		/// creates and renames. Any event that none of them consumes restarts the refresh timer.
		/// Rename events reach that restart too, unless the renamed folder is the current one.
		/// Events are tested either as bit flags or by exact equality, depending on the branch.
		/// </summary>
		protected void ChangeNotificationHandler(object sender, ChangeNotificationPidlEventArgs e)
		{
			if (IsHandleCreated == false || DesignMode || ShouldIgnoreChanges() || Disposing)
				return;

			if (e == null)
				throw new ArgumentNullException(nameof(e));

			// ItemFound delivers search results one at a time. For a search folder, sorting is
			// turned off with -1 so results are appended as they arrive.
			if (e.Event == NotificationEvents.ItemFound && e.Pidl1 != null)
			{
				if (FolderIdList.IsSearchFolder && SortColumn >= 0)
					SortColumn = -1;
				AddShellItem(e.Pidl1);
				return;
			}

			if (e.Event == NotificationEvents.EnumerationFinished)
			{
				OnPopulated();
				// An empty search result shows a native resource string as the empty-list text.
				if (FolderIdList.IsSearchFolder && Items.Count == 0)
					SetEmptyText(NativeResources.GetResourceString(13333u, 0u, "Shell32.dll", string.Empty));
				return;
			}

			// If removed media or a removed drive contains the current folder, the view jumps to
			// My Computer. Any other media, drive or share change triggers a full refresh instead.
			if ((e.Event & (NotificationEvents.SHCNE_MEDIAREMOVED | NotificationEvents.SHCNE_DRIVEREMOVED | NotificationEvents.SHCNE_NETSHARE)) != 0)
			{
				fileChangeTimer.Enabled = false;
				if ((e.Event & (NotificationEvents.SHCNE_MEDIAREMOVED | NotificationEvents.SHCNE_DRIVEREMOVED)) != 0
				    && e.Pidl1 != null && e.Pidl1.IsParentOf(FolderIdList))
				{
					SpecialFolder = ShellFolder.MyComputer;
					return;
				}
				FullRefresh();
				return;
			}

			// Deletes remove the single matching item. If it was selected, the connector is told
			// about the new selection state.
			if ((e.Event & (NotificationEvents.SHCNE_DELETE | NotificationEvents.SHCNE_RMDIR)) != 0)
			{
				ShellListItem removedItem = FindItemForPidl(e.Pidl1);
				if (removedItem == null)
					return;
				bool wasSelected = removedItem.Selected;
				removedItem.Remove();
				if (wasSelected)
					ItemSelectionChange(this, null);
				return;
			}

			// In thumbnail view, updates to a Thumbs.db file are ignored.
			if (ViewState == ViewState.Thumbnails && (e.Event & NotificationEvents.SHCNE_UPDATEITEM) != 0
			    && e.Pidl1.Path.EndsWith("Thumbs.db", StringComparison.Ordinal))
				return;

			// A directory update is only handled when it concerns the folder being shown.
			if ((e.Event & NotificationEvents.SHCNE_UPDATEDIR) != 0
			    && !PathCollection.SamePath(e.Pidl1.Path, Path))
				return;

			// An update to an item in this folder reloads only that item. If a paste or drop is
			// waiting to be reselected, the timer is restarted so the reselection runs after the
			// update.
			if ((e.Event & NotificationEvents.SHCNE_UPDATEITEM) != 0
			    && (FolderIdList.IsParentOf(e.Pidl1) || FolderIdList.Equals(e.Pidl1.Parent)))
			{
				ShellListItem updatedItem = ItemOfPidl(e.Pidl1.LastPart()) as ShellListItem;
				if (updatedItem == null)
					return;
				updatedItem.Reload(e.Pidl1);
				if (sendingListViewToBinExists())
					ExtensionMethods.Restart(fileChangeTimer);
				return;
			}

			// A created file or folder is added only when its parent is this folder and no item
			// for it exists yet, so a duplicate notification does not add it twice.
			if (e.Event == NotificationEvents.SHCNE_CREATE || e.Event == NotificationEvents.SHCNE_MKDIR)
			{
				if (FolderIdList.Equals(e.Pidl1.Parent) && !(ItemOfPidl(e.Pidl1.LastPart()) is ShellListItem))
				{
					AddShellItem(e.Pidl1);
					if (sendingListViewToBinExists())
						ExtensionMethods.Restart(fileChangeTimer);
				}
				return;
			}

			// The connector's selection list is told the new path. When the current folder itself
			// is renamed, the view follows it to the new path with a full refresh.
			if (e.Event == NotificationEvents.SHCNE_RENAMEITEM || e.Event == NotificationEvents.SHCNE_RENAMEFOLDER)
			{
				if (ShellControlConnector != null)
					ShellControlConnector.SelectionList.PathWasRenamed(e.Pidl1.Path, e.Pidl2.Path);

				if (e.Event == NotificationEvents.SHCNE_RENAMEFOLDER && PathCollection.SamePath(e.Pidl1.Path, Path))
				{
					ShellBrowser.Folder = e.Pidl2.Path;
					FullRefresh();
					return;
				}
			}

			ExtensionMethods.Restart(fileChangeTimer);
		}

		/// <summary>
		/// Returns 0 when SortColumn is negative, which leaves items unsorted. The ".." placeholder
		/// returns -1 or 1 without the direction factor, so it stays first in both ascending and
		/// descending order. dCorrectlyResult is +1 or -1 and flips every other result for
		/// descending order.
		/// </summary>
		[Description("Compare two ShellListItem objects with their ItemIdList with eachother. User added columns will be compared by the item's SubItem strings at the SortColumn index.")]
		public override int Compare(Object x, Object y)
		{
			int sortColummnID = SortColumn;
			if (sortColummnID < 0)
				return 0;
			ShellListItem lvItem1 = x as ShellListItem;
			ShellListItem lvItem2 = y as ShellListItem;
			if ((lvItem1 == null) || (lvItem2 == null))
				return 0;
			if (lvItem1 is PlaceholderShellItem)
				return -1;
			if (lvItem2 is PlaceholderShellItem)
				return 1;

			int dCorrectlyResult = Sorting == SortOrder.Ascending ? 1 : -1;

			if (this.IsCustomColumn(sortColummnID))
				return CustomCompare(lvItem1, lvItem2, dCorrectlyResult);

			// CompareIDs of the current folder is used for the name column, for systems before
			// Vista, and for ordinary folders. On Vista or later, search and library folders with
			// a column above 0 compare the property values with VariantCompare instead.
			if (!ShellBrowserBase.IsVistaOrLater || (SortColumn <= 0)
			    || (!this.FolderIdList.IsSearchFolder && !this.FolderIdList.IsInSpecialFolder(ShellFolder.Libraries)))
			{
				return dCorrectlyResult * this.ShellBrowser.CompareIDs(lvItem1.RelativeItemIdList_Internal, lvItem2.RelativeItemIdList_Internal, m_SortColumnShellIndex);
			}

			object oItem1 = lvItem1.GetVariantValue(SortColumnShellID, true);
			object oItem2 = lvItem2.GetVariantValue(SortColumnShellID, true);

			return dCorrectlyResult * (PropertySystem.NativeMethods.VariantCompare(ref oItem1, ref oItem2));
		}

		/// <summary>
		/// After a drag has left the control, a SmartRefresh runs only if no refresh has changed
		/// the list since then. The private listViewState of ListView is then read by reflection.
		/// Bits 20 and 27 are cleared only when both are set, and the two flags are reset.
		/// </summary>
		protected override void OnMouseUp(MouseEventArgs e)
		{
			if (dragLeaveOccurred)
			{
				if (listChangedAfterDragLeave == false)
					SmartRefresh();

				// workaround for .Net bug:
				FieldInfo field = typeof(ListView).GetField("listViewState", BindingFlags.Instance | BindingFlags.NonPublic);
				if (field != null)
				{
					BitVector32? value = field.GetValue(this) as BitVector32?;
					if (value != null)
					{
						int mask = 1 << 20;
						int num2 = 1 << 27;
						if (value.Value[mask] && value.Value[num2])
						{
							BitVector32 state = value.Value;
							state[mask] = false;
							state[num2] = false;
							field.SetValue(this, state);
						}
					}
				}
				listChangedAfterDragLeave = false;
				dragLeaveOccurred = false;
			}

			// The mouse back and forward buttons move one step through the connector's history.
			if (e.Button == MouseButtons.XButton1)
			{
				if (ShellControlConnector != null)
					ShellControlConnector.MoveInHistory(-1);
			}
			if (e.Button == MouseButtons.XButton2)
			{
				if (ShellControlConnector != null)
					ShellControlConnector.MoveInHistory(1);
			}

			base.OnMouseUp(e);
		}

		/// <summary>
		/// e.Handled starts as true, and each branch that does not act sets it back to false. This
		/// way only the keys acted on are marked handled before base.OnKeyDown runs.
		/// </summary>
		protected override void OnKeyDown(KeyEventArgs e)
		{
			e.Handled = true;

			switch (e.KeyCode)
			{
				case Keys.Return:
				{
					// Context Menu "Properties"
					if (e.Alt)
						InvokeCommandOnSelected(ShellCommand.Properties);
					else
						InvokeCommandOnSelected(ShellCommand.Default);
					break;
				}
				// Backspace goes up, unless a connector is present and its ShowParentfolderItem is
				// off.
				case Keys.Back:
				{
					if (ShellControlConnector == null || ShellControlConnector.ShowParentfolderItem)
						GoUp();
					break;
				}
				case Keys.Space:
				{
					if (CheckBoxes == false)
						break;
					ShellListItem focusedItem = FocusedItem as ShellListItem;
					if (focusedItem == null)
						break;
					focusedItem.InvertCheckState();
					break;
				}
				case Keys.Delete:
				{
					InvokeCommandOnSelected(ShellCommand.Delete);
					break;
				}
				case Keys.Left:
				{
					if (e.Alt && ShellControlConnector != null)
						ShellControlConnector.MoveInHistory(-1);
					else
						e.Handled = false;
					break;
				}
				case Keys.Right:
				{
					if (e.Alt && ShellControlConnector != null)
						ShellControlConnector.MoveInHistory(1);
					else
						e.Handled = false;
					break;
				}
				case Keys.Up:
				{
					if (e.Alt)
						GoUp();
					else
						e.Handled = false;
					break;
				}
				case Keys.A:
				{
					if (e.Control)
						SelectAll();
					else
						e.Handled = false;
					break;
				}
				case Keys.C:
				{
					if (e.Control)
						InvokeCommandOnSelected(ShellCommand.Copy);
					else
						e.Handled = false;
					break;
				}
				case Keys.V:
				{
					if (e.Control)
					{
						// After a successful paste into the folder, the connected controls are
						// told to refresh.
						if (InvokeCommandOnFolder(ShellCommand.Paste))
							if (ShellControlConnector != null)
								ShellControlConnector.SmartRefreshControls(this);
					}
					else
						e.Handled = false;
					break;
				}
				case Keys.X:
				{
					if (e.Control)
						InvokeCommandOnSelected(ShellCommand.Cut);
					else
						e.Handled = false;
					break;
				}
				case Keys.F2:
				{
					InvokeCommandOnSelected(ShellCommand.Rename);
					break;
				}
				case Keys.F5:
					FullRefresh();
					break;
				case Keys.F10:
				{
					if (e.Shift)
					{
						if (ShowContextMenu)
						{
							DisplayContextMenu();
							break;
						}
					}
					e.Handled = false;
					break;
				}
				// With no selection, the background menu opens at (0, 0). The shell menu opens
				// unless the only selected item is the ".." placeholder. In that case, or when
				// ShellContextMenu is off, the ContextMenuStrip opens at the mouse if one is set.
				case Keys.Apps:
				{
					e.Handled = ShowContextMenu;
					if (ShowContextMenu)
					{
						if (SelectedItems.Count == 0)
						{
							DisplayBackgroundContextMenu(new Point(0, 0));
							break;
						}

						if (ShellContextMenu)
						{
							if (SelectedItems.Count != 1 || SelectedItems[0] is PlaceholderShellItem == false)
							{
								DisplayContextMenu();
								break;
							}
						}

						if (ContextMenuStrip == null)
							break;

						ContextMenuStrip.Show(Control.MousePosition);
					}
					break;
				}
				default:
					e.Handled = false;
					break;
			}
			base.OnKeyDown(e);
		}

		/// <summary>
		/// Selects all Items of the current ShellListView
		/// </summary>
		/// <returns>Returns TRUE on success, else FALSE. </returns>
		[Description("Selects all items in a RenneBexList.")]
		public bool SelectAll(bool pUnselect = false)
		{
			BeginUpdate();
			SuspendLayout();
			try
			{
				foreach (ShellListItem item in Items)
				{
					item.Selected = !pUnselect;
				}
			}
			finally
			{
				ResumeLayout();
				EndUpdate();
			}
			return true;
		}

		protected override void OnDoubleClick(EventArgs e)
		{
			base.OnDoubleClick(e);
			InvokeCommandOnSelected(ShellCommand.Default);
		}

		[Description("Creates a new directory in the current folder.")]
		public void CreateDir(string p_Name, bool p_EditMode)
		{
			if (string.IsNullOrEmpty(Path))
			{
				throw new InvalidOperationException("Operation not possible in virtual folders");
			}

			if (p_EditMode && FocusedItem != null)
			{
				if (ShouldIgnoreChanges())
				{
					WindowNative.NativeMethods.SendMessage(Handle, LVM.CANCELEDITLABEL, (IntPtr)FocusedItem.Index, IntPtr.Zero);
				}
			}

			if (string.IsNullOrEmpty(p_Name))
				p_Name = ShellStrings.GetVersionLabel();

			string pathNameNewFolder = RenneBex.IO.Path.Combine(Path, p_Name);
			string reNamedFolder = p_Name;
			for (int subNameNumber = 2; RenneBex.IO.Directory.Exists(pathNameNewFolder); subNameNumber++)
			{
				reNamedFolder = p_Name + " (" + subNameNumber.ToString() + ")";
				pathNameNewFolder = RenneBex.IO.Path.Combine(Path, reNamedFolder);
			}
			ShellHelpers.DragDropNative.CreateDirectoryOrWarn(pathNameNewFolder, ShowErrorMessages);

			// Only edit mode continues: the list is refreshed, the new folder is found by its
			// text, an MKDIR notification is sent, and the item is selected and put into label
			// edit.
			if (p_EditMode == false)
				return;

			SmartRefresh();
			ListViewItem folderItem = FindItemWithText(reNamedFolder);
			if (folderItem == null)
				return;
			Win32ShellChangeNotifier.SendChangeNotify(NotificationEvents.SHCNE_MKDIR, ((ShellListItem)folderItem).AbsoluteItemIdList, p_abID2: null);
			SelectedItems.Clear();
			folderItem.Selected = true;
			folderItem.BeginEdit();
		}

		/// <summary>
		/// Creates a new shortcut in current folder.
		/// </summary>
		[Description("Creates a new shortcut in the current folder.")]
		public void CreateShortcut(string pName, string pTarget)
		{
			string lnkFilename, reNamedFolder;
			int subNameNumber;

			if (string.IsNullOrEmpty(pName))
				pName = ShellStrings.GetHint();

			string baseName = pName;
			if (ShellBrowserBase.HasFileExtension(pName, "lnk"))
			{
				baseName = pName.Substring(0, pName.Length - 4);
			}

			lnkFilename = RenneBex.IO.Path.Combine(this.Path, RenneBex.ShellBrowser.EnsureExtension(pName, ".lnk"));
			for (subNameNumber = 1; RenneBex.IO.File.Exists(lnkFilename); subNameNumber++)
			{
				reNamedFolder = baseName + " (" + subNameNumber.ToString() + ")";
				lnkFilename = RenneBex.IO.Path.Combine(this.Path, RenneBex.ShellBrowser.EnsureExtension(reNamedFolder, ".lnk"));
				if (subNameNumber > 10)
					return;
			}

			ShellLinkHelper.CreateShellShortcut(pTarget, lnkFilename);
		}

		/// <summary>
		/// Opening the ".." placeholder goes up and cancels the command. Commands on exactly one
		/// item may be turned into navigation within this control. A paste records the pasted files
		/// so they can be reselected after the timer refresh.
		/// </summary>
		public override void OnBeforeInvokeCommand(BeforeShellCommandEventArgs e)
		{
			// The parent folder item navigates upwards instead of executing the command
			if (this.SelectedItems.Count > 0)
			{
				PlaceholderShellItem parentFolderItem = SelectedItems[0] as PlaceholderShellItem;
				if ((parentFolderItem != null)
				    && (ShellCommand.IsDefault(e.Verb) || ShellCommand.IsOpen(e.Verb)))
				{
					GoUp();
					e.Cancel = true;
					return;
				}
			}

			base.OnBeforeInvokeCommand(e);

			if (e.Cancel)
				return;

			if (e.Items.Count != 1)
				return;

			if (ShellCommand.IsPaste(e.Verb))
				this.setSendingListViewToBinList(this.PastedFiles);

			using (ShellBrowser tShBrowser = new ShellBrowser(ShellBrowser))
			{
				tShBrowser.AbsoluteItemIdList = (ItemIdList)e.Items[0];

				// Only the default and open verbs are redirected from here on. Every other verb
				// goes on to the shell.
				if (!ShellCommand.IsDefault(e.Verb) && !ShellCommand.IsOpen(e.Verb))
					return;

				// Opening a folder item navigates into the folder inside this control
				if (tShBrowser.IsFolder
				    && (!FileSystemOnly || !ShellBrowserBase.HasFileExtension(tShBrowser.ObjectName, ".zip"))
				    && !this.ShellBrowser.SpecialFolder.Equals(ShellFolder.RecycleBinFolder)
				    && tShBrowser.IsEnumerable)
				{
					try
					{
						if (tShBrowser.AbsoluteItemIdList.IsSearchFolder)
						{
							this.ShellBrowser.FolderIdList = new ItemIdList(tShBrowser.AbsoluteItemIdList.Path);
						}
						else
						{
							this.ShellBrowser.FolderIdList = tShBrowser.AbsoluteItemIdList;
						}
						if (this.ShellBrowser.CheckIfValid(false, true))
						{
							InformPathChanged();
							FullRefresh();
							e.Cancel = true;
						}
					}
					catch (System.IO.DirectoryNotFoundException)
					{
						Items.Clear();
					}
					return;
				}

				// Eingabe ist ein Link
				if (tShBrowser.IsLink())
				{
					if (tShBrowser.AbsoluteItemIdList.LinkTarget.IsFolder)
					{
						this.ShellBrowser.FolderIdList = tShBrowser.AbsoluteItemIdList.LinkTarget;
						this.InformPathChanged();
						this.FullRefresh();
						e.Cancel = true;
					}
				}
			}
		}

		/// <summary>
		/// Without automatic refresh, no notification will update the list after a delete, so the
		/// refresh timer is started instead.
		/// </summary>
		public override void OnAfterInvokeCommand(ShellCommandEventArgs e)
		{
			base.OnAfterInvokeCommand(e);
			if (ShellCommand.IsDelete(e.Verb) && AutomaticRefresh == false)
				FileChange();
		}

		/// <summary>
		/// A copy of the browser is pointed at the current folder itself, so the command applies to
		/// the folder and not to a selected item.
		/// </summary>
		public bool InvokeCommandOnFolder(ShellCommand command)
		{
			using (ShellBrowser sb = new ShellBrowser(ShellBrowser))
			{
				sb.AbsoluteItemIdList = ShellBrowser.FolderIdList;
				return sb.InvokeCommand(command, this, null);
			}
		}

		/// <summary>
		/// Builds the shell UI object (a data object, for example) from the relative ids of the
		/// selection. The placeholder and items with invalid ids are skipped.
		/// </summary>
		protected override object GetUIObject(Guid riid)
		{
			ItemIdList[] pILs = new ItemIdList[SelectedItems.Count];

			int count = 0;
			foreach (ShellListItem item in SelectedItems)
			{
				if (item is PlaceholderShellItem || ((ItemIdListBase2)item.RelativeItemIdList).IsInvalid)
					continue;

				pILs[count++] = item.RelativeItemIdList;
			}

			return this.ShellBrowser.GetUIObject(riid, pILs);
		}

		/// <summary>
		/// Returns false at the root or when the browser cannot move to the parent. The id the
		/// browser points at after SelectParent is kept and selected again once the parent has been
		/// refreshed.
		/// </summary>
		public override bool GoUp()
		{
			int itemIdListCount = FolderIdList.Count;
			if (itemIdListCount == 0)
				return false;

			if (ShellBrowser.SelectParent() == false)
				return false;

			ItemIdList OldPid = this.ShellBrowser.ItemIdList;

			// updates Address-, Tree- and Places-Bar
			InformPathChanged();
			this.FullRefresh();
			ClearSelectedFiles();

			this.SelectPidl(OldPid);
			return true;
		}

		/// <summary>
		/// Clears the selection and resets sorting to ascending only while a handle exists. The
		/// connector and PathChanged subscribers are notified either way.
		/// </summary>
		protected void InformPathChanged()
		{
			if (this.IsHandleCreated)
			{
				this.SelectedItems.Clear();
				Sorting = SortOrder.Ascending;
			}

			if (ShellControlConnector != null) 
				ShellControlConnector.PathChanged(this, this.ShellBrowser.FolderIdList);
			
			OnPathChanged();
		}

		#region Drag and drop Stuff
		public static string GetFullPath(ShellListBaseItem aItem)
		{
			if (aItem == null)
				throw new ArgumentNullException(nameof(aItem));
			return aItem.FullPath;
		}

		/// <summary>
		/// Without ShellDragDrop the WinForms default applies. Otherwise a shell data object is
		/// built from the selection, and a missing file ends the drag silently. The allowed effects
		/// start as Copy|Move|Link|Scroll and are narrowed by each item. Example: one item allows
		/// Copy|Link and another allows Copy, so the result is Copy. The loop moves the shared
		/// ShellBrowser to each item.
		/// </summary>
		protected override void OnItemDrag(ItemDragEventArgs e)
		{
			if (this.ShellDragDrop == false)
			{
				base.OnItemDrag(e);
				return;
			}
			if (this.AllowDrag == false)
				return;

			// Get Drop Target IDataObject
			try
			{
				DraggedDataObject = GetUIObject(ShellApi.IID_IDataObject) as System.Runtime.InteropServices.ComTypes.IDataObject;
			}
			catch (System.IO.FileNotFoundException)
			{
			}

			if (DraggedDataObject == null)
				return;

			try
			{
				DragDropEffects dropEffects = 
					  DragDropEffects.Copy 
					| DragDropEffects.Move 
					| DragDropEffects.Link 
					| DragDropEffects.Scroll;

				foreach (ShellListBaseItem item in SelectedItems)
				{
					if (item is PlaceholderShellItem)
						continue;

					// Sets the ShellBrowser to the new selected item
					ShellBrowser.ItemIdList = item.RelativeItemIdList_Internal;
					// Restricts the effects to those that the file supports
					dropEffects &= ShellBrowser.GetDragEffects();
				}

				// Raising ItemDrag here lets handlers cancel by setting AllowDrag to false before
				// the drag starts.
				base.OnItemDrag(e);

				if (this.AllowDrag == false)
					return;

				int res;

				// On Vista or later the native drag loop is used with this window as owner, and a
				// failed HRESULT throws. Earlier systems use the WinForms DoDragDrop.
				if (ShellBrowserBase.IsVistaOrLater)
				{
					IntPtr hOwner = this.Handle;

					ExceptionHandler.HandleHResult(
							ShellHelpers.DragDropNative.DoDragDrop(hOwner, DraggedDataObject, null, (int)dropEffects, out res), 
							ExceptionHandlingType.ThrowOnFail);
				}
				else
				{
					// Save effect selected from target
					res = (int)DoDragDrop(DraggedDataObject, dropEffects);
				}

				DragDropEffects resEffect = (DragDropEffects)res;

				// Inform ShellBrowser that a shell operation had been performed
				if (resEffect != DragDropEffects.None)
				{
					ShellOperation operation = ShellOperation.Drag;

					if ((resEffect & DragDropEffects.Copy) != 0)
						operation |= ShellOperation.Copy;

					if ((resEffect & DragDropEffects.Move) != 0)
						operation |= ShellOperation.Move | ShellOperation.Remove;

					base.OnOperation(operation, new DataObject(DraggedDataObject).GetFileDropList(), null, null);
				}
			}
			finally
			{
				// Clearing DraggedDataObject marks the end of an outgoing drag; GetDropTarget and
				// OnDragOver use it to tell their own drags apart from external ones.
				this.DraggedDataObject = null;
			}
		}

		/// <summary>
		/// The effect offered to the source is AllowedEffect masked by CopyMode and then by the
		/// drop target's answer. If auto-scrolling scrolled the view, the method returns early, and
		/// the finally block still calls the base handler.
		/// </summary>
		protected override void OnDragOver(DragEventArgs drgevent)
		{
			if (DesignMode)
				return;
			
			if (this.ShellDragDrop == false)
			{
				base.OnDragOver(drgevent);
				return;
			}
			DetectRightClick = false;
			DetectLeftClick = false;
			try
			{
				// Determine point in ListView from current position
				Point mouseLoc = this.PointToClient(new Point(drgevent.X, drgevent.Y));

				// Get Item under mouse, null if no Item on coordinates
				ShellListItem itemUnderMouse = (ShellListItem)this.GetItemAt(mouseLoc.X, mouseLoc.Y);

				DragDropEffects res = drgevent.AllowedEffect;

				if (CopyMode != DragDropEffects.All)
					res &= CopyMode;

				if (AutoScrollDelay > 0)
				{
					if (drgevent.Y > 0)
					{
						if (ShellHelpers.ScrollWhenDragging(this, mouseLoc, AutoScrollDelay))
						{
							return;
						}
					}
				}

				// If drag target item changed call DragLeave for old target
				if (DropItem != itemUnderMouse || dragDropHelper == null)
				{
					if (dragDropHelper != null)
					{
						ExceptionHandler.HandleHResult(dragDropHelper.DragLeave(), ExceptionHandlingType.ThrowOnFail);
						dragDropHelper = null;
					}

					// Get drop target of Item under mouse
					dragDropHelper = GetDropTarget(itemUnderMouse);

					if (dragDropHelper == null)
					{
						// On Vista or later, an external drag with no target for this point is
						// handled again with coordinates (-1, -1). The X >= 0 test stops a second
						// retry, and the inner call's effect is copied back.
						if (ShellBrowserBase.IsVistaOrLater)
						{
							if (DraggedDataObject == null && drgevent.X >= 0)
							{
								DragEventArgs newDragEvent = 
									new DragEventArgs(drgevent.Data, drgevent.KeyState,-1,-1, drgevent.AllowedEffect, drgevent.Effect);

								OnDragOver(newDragEvent);
								drgevent.Effect = newDragEvent.Effect;
								return;
							}
						}
						dragDropHelper = null;
						if (DropItem != null)
							((IDropTarget)DropItem).IsDropTarget = false;
					}
					else 
					{
						// Item under mouse can be drop target
						if (ShellApi.Succeeded(dragDropHelper.DragEnter
							(DroppedDataObject, drgevent.KeyState, new POINTL(), ref res)) == false)
						{
							// DragEnter failed, we can't drag to the Item under
							// the mouse
							dragDropHelper = null;
						}
						else
						{
							// Set current DropTarget
							DropItem = itemUnderMouse;
						}
					}
				}
				
				if (dragDropHelper != null)
				{
					ExceptionHandler.HandleHResult(dragDropHelper.DragOver(drgevent.KeyState, new POINTL(), ref res), ExceptionHandlingType.ThrowOnFail);
				}
				else
				{
					// Not allowed to drop on target
					res = DragDropEffects.None;
				}
				// Inform OS which drop action can be performed
				drgevent.Effect = res;
			}
			finally 
			{
				base.OnDragOver(drgevent);
			}
		}

		/// <summary>
		/// A drop with effect None is treated as leaving. Before the shell drop, BeforeShellDrop
		/// subscribers may set ExecuteShellDrop to false, and the dropped files are recorded for
		/// later reselection. The target that ran the drop may publish "Performed DropEffect". Its
		/// first 4 bytes are read as the effect, and a shorter buffer makes BitConverter throw
		/// ArgumentException, which leaves None in place.
		/// </summary>
		[SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope")]
		protected override void OnDragDrop(System.Windows.Forms.DragEventArgs drgevent)
		{
			if (DesignMode)
				return;
			if (this.ShellDragDrop == false)
			{
				base.OnDragDrop(drgevent);
				return;
			}
			BaseOnDragDrop(drgevent);
			if (drgevent.Effect == DragDropEffects.None)
			{
				OnDragLeave(drgevent);
				return;
			}
			// get the source dragdrop object -for the own-drop-processing:
			PathCollection PastedFiles_DD1 = new WinFormsPathCollection(drgevent.Data);

			DragDropEffects dropEffect = drgevent.AllowedEffect;
			if (CopyMode != DragDropEffects.All)
				dropEffect &= CopyMode;

			String viewItemPath = null;
			bool dropResult = false;
			BeforeShellDropEventArgs be = new BeforeShellDropEventArgs(DropItem, PastedFiles_DD1, drgevent.Data);
			DragDropEffects performedDropEffect = DragDropEffects.None;
			if (dragDropHelper != null)
			{
				OnBeforeShellDrop(be);
				if (be.ExecuteShellDrop)
				{
					if (GetDropTargetHelper() != null)
						ExceptionHandler.HandleHResult(GetDropTargetHelper().DragLeave(), ExceptionHandlingType.ThrowOnFail);

					setSendingListViewToBinList(PastedFiles_DD1);

					System.Runtime.InteropServices.ComTypes.IDataObject dataObj = drgevent.Data as System.Runtime.InteropServices.ComTypes.IDataObject;
					dropResult = ShellApi.Succeeded(
						this.dragDropHelper.Drop(dataObj, drgevent.KeyState, new POINTL(drgevent.X, drgevent.Y), ref dropEffect));

					MemoryStream ms = (System.IO.MemoryStream)drgevent.Data.GetData("Performed DropEffect");
					if (ms != null)
					{
						byte[] pv = ms.ToArray();
						try
						{
							performedDropEffect = (DragDropEffects)BitConverter.ToUInt32(pv, 0);
						}
						catch (ArgumentException)
						{
						}
					}
				}
			}

			// The operation is reported against the item dropped on, or against the current folder
			// when the drop landed on the background.
			if (DropItem != null)
				viewItemPath = DropItem.FullPath;
			else
				viewItemPath = this.Path;

			base.OnDragDrop(drgevent);

			ShellOperation operaton = ShellOperation.Drop;

			if (dropResult == false || be.ExecuteShellDrop == false)
				return;

			this.Focus();
			// If the target did not report an effect, the requested effect is used. Only an exact
			// Move or Copy adds a flag, so a combined value like Copy|Move reports a plain Drop.
			if (performedDropEffect == DragDropEffects.None)
			{
				if (dropEffect != DragDropEffects.None)
				{
					performedDropEffect = dropEffect;
				}
			}

			if (performedDropEffect != DragDropEffects.None)
			{
				if (performedDropEffect == DragDropEffects.Move)
				{
					operaton |= ShellOperation.Move;
				}

				if (performedDropEffect == DragDropEffects.Copy)
				{
					operaton |= ShellOperation.Copy;
				}
			}

			base.OnOperation(operaton, PastedFiles_DD1, viewItemPath, null);
		}

		/// <summary>
		/// Marks that a drag left the control, so the next mouse-up can refresh the list and reset
		/// the state.
		/// </summary>
		protected override void OnDragLeave(EventArgs e)
		{
			if (DesignMode)
				return;
			if (this.ShellDragDrop == false)
			{
				base.OnDragLeave(e);
				return;
			}
			// If dragged over my window no target is under mouse, only have to call DragLeave
			if (dragDropHelper != null)
				ExceptionHandler.HandleHResult(dragDropHelper.DragLeave(), ExceptionHandlingType.ThrowOnFail);

			dragDropHelper = null;
			dragLeaveOccurred = true;

			base.OnDragLeave(e);
		}

		// Gets the drop target for an item
		internal IDragDropTarget GetDropTarget(ShellListBaseItem itemUnderMouse)
		{
			IDragDropTarget rc = null;
			if (itemUnderMouse == null)
			{
				if (DraggedDataObject != null)
					return null;

				// Gets the drop target of the current displayed folder
				ShellBrowser.SelectParent();
				rc = ShellBrowser.GetDropTarget();
				ShellBrowser.BrowseObject();
			}
			else
			if (itemUnderMouse is PlaceholderShellItem)
			{
				using (ShellBrowser parentBrowser = new ShellBrowser())
				{
					parentBrowser.FolderIdList = this.ShellBrowser.FolderIdList;
					parentBrowser.SelectParent();
					parentBrowser.SelectParent();
					rc = parentBrowser.GetDropTarget();
				}
			}
			else
			{
				// Gets the drop target of the item under mouse
				this.ShellBrowser.ItemIdList = itemUnderMouse.RelativeItemIdList;
				rc = ShellBrowser.GetDropTarget();
			}
			return rc;
		}
		#endregion
		/// <summary>
		/// A list with SortOrder.None is switched to ascending first, so calling Sort always orders
		/// the items.
		/// </summary>
		public void Sort()
		{
			if (Sorting == SortOrder.None)
				Sorting = SortOrder.Ascending;
			base.Sort();
		}

		/// <summary>
		/// Re-retrieves the folder: its columns, the parent folder item and all items.
		/// </summary>
		[Description("Re-retrieves the items of the folder.")]
		public override void FullRefresh()
		{
			// Before initialization and creation nothing is filled; EndInit and OnCreateControl refresh then.
			if (!IsInitialized || !IsHandleCreated || IsRefreshing() || FolderIdList == null)
				return;

			// SetRefreshing(true) makes nested FullRefresh calls and SmartRefresh return early
			// until the finally block clears it. BeginUpdate also stops repainting while Items is
			// emptied and refilled.
			OnBeforeFullRefresh();
			SetRefreshing(true);
			BeginUpdate();
			try
			{
				Items.Clear();
				// The columns the user arranged for this kind of folder, else the shell's default columns.
				ClearColumns();
				// Columns are cleared a second time before the defaults are built, because a
				// failed restore may already have added some headers.
				if (!CheckWhetherCurrentFolderHasBeenManipulated() || Columns.Count == 0)
				{
					ClearColumns();
					HandleCustomColumns();
				}
				// The placeholder is added before the enumerated batch.
				AddParentFolderItem();
				ShellBrowserBase.AsyncResult rc = InsertItems();
				try
				{
					Items.AddRange(itemList.ToArray());
				}
				finally
				{
					// The buffer is emptied in finally, so a failed AddRange cannot leave stale
					// items for the next refresh.
					itemList.Clear();
				}
				if (rc != ShellBrowserBase.AsyncResult.Free && ShowErrorMessages)
					MessageBox.Show(FolderIdList.DisplayPath, Resources.GetLocationUnavailable(), MessageBoxButtons.OK, MessageBoxIcon.Error);
				// Sorting and restoring state happen after every item is in place. Populated is
				// raised only after refreshing has ended.
				Sort();
				RestoreState();
			}
			finally
			{
				EndUpdate();
				SetRefreshing(false);
			}
			OnPopulated();
		}

		/// <summary>
		/// Performs a quick refresh of the contents
		/// </summary>
		[Description("Performs a quick refresh of the contents of the ShellListView.")]
		public override void SmartRefresh()
		{
			if (Enabled == false)
				return;

			if (ShouldIgnoreChanges())
				return;

			if (GetSuppressCheckChanges())
				return;

			if (IsRefreshing() || FolderIdList == null || FolderIdList.IsSearchFolder)
				return;

			// Trick, reason: the SmartRefresh method causes a high usage of the handles.
			// To reduce this number we lock the control while the list is refreshed completely.
			if (Items.Count > 500 || this.FolderIdList.IsSpecialFolder(ShellFolder.DesktopRoot))
			{
				int savedScrollPos = VerticalScrollPos;
				WindowNative.NativeMethods.LockWindowUpdate(Handle);
				try
				{
					FullRefresh();
					if (savedScrollPos <= Items.Count - 1 && savedScrollPos > -1)
						VerticalScrollPos = savedScrollPos;
				}
				finally
				{
					WindowNative.NativeMethods.LockWindowUpdate(IntPtr.Zero);
				}
				return;
			}

			try
			{
				// Mark and sweep: every real item is first marked as gone, and enumeration marks
				// the ones it meets again. Entries without an item are staged through
				// AddShellItem. Under My Computer the names are refreshed. In thumbnail view,
				// items changed less than 10 seconds ago reload their details; one changed 3 s ago
				// is reloaded, one changed 15 s ago is not.
				ShellBrowserBase.AsyncResult Rc = ShellBrowser.Next(ShellChangeNotifier);
				if (Rc == ShellBrowserBase.AsyncResult.ErrorFolderNotFound)
					return;

				// if the old folder existed, mark them all for refresh:
				foreach (ShellListItem item in Items)
				{
					if (item is PlaceholderShellItem == false)
						item.StillExists = false;
				}

				while (Rc == ShellBrowserBase.AsyncResult.Normal)
				{
					if (ShowOptionsShouldShow(ShellBrowser))
					{
						ShellListItem lvItemOld = ItemOfPidl(ShellBrowser.ItemIdList) as ShellListItem;
						if (lvItemOld == null)
						{
							AddShellItem(ShellBrowser);
						}
						else
						{
							// The item exists already, so it doesn't need to be inserted anymore:
							lvItemOld.StillExists = true;
							if (ShellBrowser.FolderIdList.IsSpecialFolder(ShellFolder.MyComputer))
							{
								lvItemOld.Text = ShellBrowser.GetShellObjectName();
							}
							if (ViewState == ViewState.Thumbnails)
							{
								TimeSpan ts = System.DateTime.Now - ShellBrowser.GetLastChangeDate();
								if (ts.TotalSeconds < 10)
								{
									lvItemOld.CompleteDetails(this);
								}
							}
						}
					}
					Rc = ShellBrowser.Next(ShellChangeNotifier);
				}
			}
			catch (SystemException ex)
			{
				ExceptionHandler.HandleException(ex, ExceptionHandlingType.Log, "");
			}

			// Add all newly added items, which may cause the auto-resizing of the width...
			try
			{
				ListViewItem[] lvis = new ListViewItem[itemList.Count];
				itemList.CopyTo(lvis);
				if (lvis.Length != 0)
				{
					Items.AddRange(lvis);
					// A change to the list after a drag has left is recorded, so OnMouseUp skips
					// its own refresh.
					if (dragLeaveOccurred)
					{
						listChangedAfterDragLeave = true;
					}
				}
			}
			finally
			{
				itemList.Clear();
			}

			// RemoveAll items, which no longer exists:
			using (var paths = new PathCollection())
			{
				// Every remaining item refreshes its check state. Items still marked as gone are
				// removed. Removed items that were cut are collected and reported as one
				// Cut|Remove operation.
				foreach (ShellListItem lvItemOld in Items)
				{
					if (lvItemOld == null)
						continue;
					lvItemOld.RefreshCheckState();
					if (lvItemOld.StillExists)
						continue;
					if (lvItemOld.Cut)
						paths.Add(lvItemOld.FullPath);
					lvItemOld.Remove();
					if (dragLeaveOccurred)
					{
						listChangedAfterDragLeave = true;
					}
				}
				if (paths.Count > 0)
					base.OnOperation(ShellOperation.Cut | ShellOperation.Remove, paths, string.Empty, null);
			}
		}

		#region FileSystemWacherStuff
		/// <summary>
		/// Stop and Start restart the countdown, so a burst of calls produces one SmartRefresh 600
		/// ms after the last call. Nothing happens in the designer.
		/// </summary>
		protected void FileChange()
		{
			if (DesignMode)
				return;
			fileChangeTimer.Stop();
			fileChangeTimer.Start();
		}
		#endregion

		/// <summary>
		/// FolderIdList contains a pointer to the ItemIdList of the current folder.
		/// </summary>
#nullable enable
		[Description("FolderIdList contains a pointer to the ItemIdList of the current folder.")]
		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public ItemIdList FolderIdList
		{
			// Null and invalid lists are ignored. Any other value moves the browser and triggers a
			// full refresh.
			set
			{
				if (value is not null)
				{
					if (((ItemIdListBase2)value).IsInvalid == false)
					{
						this.ShellBrowser.FolderIdList = value;
						FullRefresh();
					}
				}
				return;
			}
			get
			{
				return this.ShellBrowser.FolderIdList;
			}
		}
#nullable restore

		/// <summary>
		/// Use FileSystemOnly to specify, if only file system objects should be displayed.
		/// </summary>
		[DefaultValue(false)]
		[Description("Use FileSystemOnly to specify, if only file system objects should be displayed.")]
		[Category("ShellBrowser")]
		public bool FileSystemOnly
		{
			get
			{
				return this.ShellBrowser.FileSystemOnly;
			}
			// Every set triggers a full refresh, even when the value is unchanged.
			set
			{
				this.ShellBrowser.FileSystemOnly = value;
				this.FullRefresh();
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether the label text of the list items can be edited.
		/// </summary>
		/// <value>
		/// <paramref name="true"/> if the label text of the list items can be edited; otherwise, <paramref name="false"/>. The default is <paramref name="true"/>.
		/// </value>
		[Category("Behavior")]
		[Description("Gets or sets a value indicating whether the label text of the list items can be edited.")]
		[DefaultValue(true)]
		public new bool LabelEdit
		{
			get
			{
			return base.LabelEdit;
			}
			set
			{
			base.LabelEdit = value;
			}
		}

		/// <summary>
		/// Allows you to filter objects by filename patterns. Use ';' as delimiter for patterns.
		/// </summary>
#nullable enable
		[Description("Allows you to filter objects by filename patterns. Use ';' as delimiter for patterns.")]
		[Category("ShellBrowser")]
		public string? Filter
		{
			get
			{
				return this.ShellBrowser.Filter;
			}
			set
			{
				// A filter that differs only in letter case is treated as unchanged and does not
				// refresh.
				if (string.Equals(this.ShellBrowser.Filter, value, StringComparison.OrdinalIgnoreCase))
					return;

				this.ShellBrowser.Filter = value;
				FullRefresh();
			}
		}
#nullable restore

		/// <summary>
		/// This property allows you to get or set the folder which has contents to display.
		/// </summary>
#nullable enable
		[Description("This property allows you to get or set the folder, which contents should be displayed.")]
		[Category("ShellBrowser")]
		public string? Path
		{
			get
			{
				this.ShellBrowser.CheckDesignTimeUsage(DesignMode);
				return this.ShellBrowser.Folder;
			}
			// At design time nothing changes. During initialization the list is cleared and only
			// the folder is stored, and EndInit then builds the view. The same path is ignored
			// only when more than one item is shown. A missing directory is reported in a message
			// box if ShowErrorMessages is on.
			set
			{
				bool isDesignTimeUsage = this.ShellBrowser.CheckDesignTimeUsage(DesignMode);

				if (isDesignTimeUsage)
					return;

				if (this.IsInitializing)
				{
					Clear();
					this.ShellBrowser.Folder = value;
					return;
				}
				
				if (PathCollection.SamePath(this.ShellBrowser.Folder, value) 
					&& Items.Count > 1)
					return;

				try
				{
					this.ShellBrowser.Folder = value;
					this.SelectedFiles.Clear();
					InformPathChanged();
					this.FullRefresh();
				}
				catch (DirectoryNotFoundException ex)
				{
					if (ShowErrorMessages)
					{
						MessageBox.Show(ex.Message);
					}
				}
			}
		}
#nullable restore

		/// <summary>
		/// Overrides the System.Windows.Forms.Control.ContextMenu property.
		/// </summary>
		[DefaultValue(null)]
		[Description("Gets or sets the ContextMenuStrip that is displayed if no item of the " + 
		"listview is under the cursor if the user clicks the right mouse button")]
		[Category("ShellBrowser")]
		public override ContextMenuStrip BackgroundContextMenu
		{
			get
			{
			return base.BackgroundContextMenu;
			}
			// A BackgroundContextMenu instance is given this control as its list view, so its
			// commands act on this folder.
			set
			{
			base.BackgroundContextMenu = value;
			BackgroundContextMenu bg =	value as BackgroundContextMenu;
			if (bg!=null) 
				bg.ListView = this;			
			}
		}

		/// <summary>
		/// The column according to which the listed objects are sorted.
		/// If this is set to a negative value, sorting is disabled, this is useful to insert large amounts
		/// of items, e.g. during a search.
		/// </summary>
		[DefaultValue(0)]
		[Description("The column according to which the listed objects are sorted." + 
		"If this is set to a negative value, sorting is disabled, this is useful to insert large amounts " + 
		"of items, e.g. during a search.")]
		[Category("ShellBrowser")]
		public new int SortColumn
		{
			get
			{
				return base.SortColumn;
			}
			set
			{
				base.SortColumn = value;
			}
		}

		/// <summary>
		/// SpecialFolder allows you to set or get the type of the currently listed folder.
		/// </summary>
		[DefaultValue(ShellFolder.MyComputer)]
		[Description("SpecialFolder allows you to set or get the type of the currently listed folder.")]
		[Category("ShellBrowser")]
		public ShellFolder SpecialFolder
		{
			get
			{
				return this.ShellBrowser.SpecialFolder;
			}
			// Design-time use and CustomSpecialFolder are ignored, and so is the special folder
			// already shown. An ArgumentException from the browser leaves the view unchanged.
			set
			{
				bool isDesignTimeUsage = ShellBrowser.CheckDesignTimeUsage(DesignMode);
				if (isDesignTimeUsage || value == ShellFolder.CustomSpecialFolder)
					return;
				if (this.FolderIdList.IsSpecialFolder(value))
					return;
				try
				{
					this.ShellBrowser.SpecialFolder = value;
					InformPathChanged();
					FullRefresh();
				}
				catch (ArgumentException)
				{
				}
			}
		}

		/// <summary>
		/// Load item details in the background
		/// </summary>
		[Category("ShellBrowser")]
		[Description("Loads item details in the background.")]
		[DefaultValue(true)]
		[Browsable(false)]
		public bool UseThreadPool
		{
			get
			{
				return useThreadPool;
			}
			set
			{
				useThreadPool = value;
			}
		}

		[Category("ShellBrowser")]
		[Description("Gets or sets how items are displayed in the ShellListView control.")]
		[DefaultValue(ViewState.Details)]
		[Browsable(true)]
		public new ViewState ViewState
		{
			get
			{
				return base.ViewState;
			}
			set
			{
				base.ViewState = value;
			}
		}

		/// <summary>
		/// Returns a collection containing all ShellListItems in the ShellListView.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Description("Returns a collection containing all ShellListItems in the ShellListView.")]
		public new ShellListViewItemCollection<ShellListItem> Items
		{
			// The handle is recreated if needed before the items are returned, so callers always
			// get the collection of a live control.
			get
			{
				RecreateHandleIfNeeded();
				return base.Items as ShellListViewItemCollection<ShellListItem>;
			}
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		[Description("The value of the OwnerDraw property must always be true.")]
		public new bool OwnerDraw
		{
			get
			{
				return base.OwnerDraw;
			}
			// Any attempt to turn owner drawing off is refused, with a message outside the
			// designer, because detail loading depends on OnDrawItem.
			set
			{
				if (value == false)
				{
					if (DesignMode == false)
					{
						MessageBox.Show(Resources.GetListViewOwnerDraw());
					}
				}
				base.OwnerDraw = true;
			}
		}

		/// <summary>
		/// Copy mode allows you to control the behaviour when files or folders get dropped.
		/// </summary>
		[Category("ShellBrowser")]
		[Description("Copy mode allows you to control the behaviour when files or folders get " +
		"dropped.")]
		[DefaultValue(DragDropEffects.All)]
		public DragDropEffects CopyMode
		{
			get
			{
				return copyMode;
			}
			set
			{
				copyMode = value;
			}
		}

		/// <summary>
		/// The delay in milliseconds after that the control scrolls automatically during a drag and drop
		/// operation.
		/// </summary>
		[Category("ShellBrowser")]
		[Description("The delay in milliseconds after that the control scrolls automatically during a drag " + 
		"and drop operation.")]
		[DefaultValue(150)]
		public int AutoScrollDelay
		{
			get
			{
				return autoScrollDelay;
			}
			set
			{
				autoScrollDelay = value;
			}
		}

		[Browsable(false)]
		public new ShellListViewSelectedItemCollection<ShellListItem> SelectedItems
		{
			get
			{
				return base.SelectedItems as ShellListViewSelectedItemCollection<ShellListItem>;
			}
		}
#nullable enable
		/// <summary>
		/// Specifies, whether filename are presented with file extensions or not. 
		/// By default, this depends on the respective setting in Windows Explorer.
		/// </summary>
		[Browsable(true)]
		[DefaultValue(FileNameFormat.Default)]
		[Description("Specifies, whether filename are presented with file extensions or not. " + 
		"By default, this depends on the respective setting in Windows Explorer.")]
		[Category("ShellBrowser")]
		public FileNameFormat FileNameFormat
		{
			get
			{
				return this.ShellBrowser.FileNameFormat;
			}
			set
			{
				this.ShellBrowser.FileNameFormat = value;
			}
		}
#nullable restore
		#region events
		/// <summary>
		/// This event is fired just before the FullRefresh-procedure erases and load again all the 
		/// database informations for the current folder.
		/// </summary>
		[Description("This event is fired when a FullRefresh() has been executed.")]
		[Category("ShellBrowser")]
		public event EventHandler BeforeFullRefresh
		{
			// The handler is added lock-free: the delegate is combined and swapped with
			// CompareExchange, and the loop retries when another thread changed the field between
			// the read and the swap. The three other events below use the same pattern.
			add
			{
				EventHandler previousHandler, currentHandler = this.beforeFullRefresh;
				do
				{
					previousHandler = currentHandler;
					currentHandler = Interlocked.CompareExchange(ref this.beforeFullRefresh,
						(EventHandler)Delegate.Combine(currentHandler, value), currentHandler);
				}
				while (currentHandler != previousHandler);
			}
			remove
			{
				EventHandler previousHandler, currentHandler = this.beforeFullRefresh;
				do
				{
					previousHandler = currentHandler;
					currentHandler = Interlocked.CompareExchange(ref this.beforeFullRefresh,
						(EventHandler)Delegate.Remove(currentHandler, value), currentHandler);
				}
				while (currentHandler != previousHandler);
			}
		}

		/// <summary>
		/// This event is fired, if the ShellListView has been filled in with its underling folder items.
		/// </summary>
		[Description("This event is fired after a ShellListView was filled completely.")]
		[Category("ShellBrowser")]
		public event EventHandler Populated
		{
			add
			{
				EventHandler previousHandler, currentHandler = this.populated;
				do
				{
					previousHandler = currentHandler;
					currentHandler = Interlocked.CompareExchange(ref this.populated,
						(EventHandler)Delegate.Combine(currentHandler, value), currentHandler);
				}
				while (currentHandler != previousHandler);
			}
			remove
			{
				EventHandler previousHandler, currentHandler = this.populated;
				do
				{
					previousHandler = currentHandler;
					currentHandler = Interlocked.CompareExchange(ref this.populated,
						(EventHandler)Delegate.Remove(currentHandler, value), currentHandler);
				}
				while (currentHandler != previousHandler);
			}
		}
		/// <summary>
		/// This event is fired if the user or the application have changed the current folder.
		/// </summary>
		[Description("This event is fired when the users changes the path.")]
		[Category("ShellBrowser")]
		public event EventHandler PathChanged
		{
			add
			{
				EventHandler previousHandler, currentHandler = this.pathChanged;
				do
				{
					previousHandler = currentHandler;
					currentHandler = Interlocked.CompareExchange(ref this.pathChanged,
						(EventHandler)Delegate.Combine(currentHandler, value), currentHandler);
				}
				while (currentHandler != previousHandler);
			}
			remove
			{
				EventHandler previousHandler, currentHandler = this.pathChanged;
				do
				{
					previousHandler = currentHandler;
					currentHandler = Interlocked.CompareExchange(ref this.pathChanged,
						(EventHandler)Delegate.Remove(currentHandler, value), currentHandler);
				}
				while (currentHandler != previousHandler);
			}
		}

		/// <summary>This event is fired whenever a new item is added to an ShellListView</summary>
		[Description("This event is fired whenever a new item is added to a ShellListView")]
		[Category("ShellBrowser")]
		public event EventHandler<AddItemEventArgs> AddItem
		{
			add
			{
				EventHandler<AddItemEventArgs> previousHandler, currentHandler = this.addItem;
				do
				{
					previousHandler = currentHandler;
					currentHandler = Interlocked.CompareExchange(ref this.addItem,
						(EventHandler<AddItemEventArgs>)Delegate.Combine(currentHandler, value), currentHandler);
				}
				while (currentHandler != previousHandler);
			}
			remove
			{
				EventHandler<AddItemEventArgs> previousHandler, currentHandler = this.addItem;
				do
				{
					previousHandler = currentHandler;
					currentHandler = Interlocked.CompareExchange(ref this.addItem,
						(EventHandler<AddItemEventArgs>)Delegate.Remove(currentHandler, value), currentHandler);
				}
				while (currentHandler != previousHandler);
			}
		}
		#endregion

		/// <summary>
		/// Returns false for hidden items when ShowHidden is off, and for files or folders when
		/// ShowFiles or ShowFolders is off. With both off, nothing is shown. The Network, NetHood
		/// and Recycle Bin checks apply only to top-level ids (Count 1), so those folders are
		/// hidden only where they appear directly under the root.
		/// </summary>
		internal virtual bool ShowOptionsShouldShow(ShellBrowser sbOrParent)
		{
			if (ShowHidden == false)
			{
				if (sbOrParent.IsHidden())
					return false;
			}
			{
				ShellFolder folderParent = ShellFolder.None;
				if (sbOrParent.AbsoluteItemIdList.Count == 1)
					folderParent = sbOrParent.AbsoluteItemIdList.SpecialFolder;
				if (ShowNetHood == false && (folderParent == ShellFolder.Network 
				                             || folderParent == ShellFolder.NetHood))
					return false;

				if (ShowRecycleBin == false && folderParent == ShellFolder.RecycleBinFolder)
					return false;
			}
			if (ShowFiles == false)
			{
				if (sbOrParent.IsFolder == false)
					return false;
			}
			if (ShowFolders == false)
			{
				if (sbOrParent.IsFolder)
					return false;
			}
			return true;
		}

		#region doubled ShellListView functions
		/// <summary>
		/// If set, encrypted files and folders will be shown in that particular color, 
		/// show normally otherwise (if null).
		/// </summary>
		[DefaultValue(null)]
		[Description("If set, encrypted files and folders will be shown in that particular color, " + 
		"show normally otherwise (if null).")]
		[Category("Appearance")]
		public Color ShowColorEncrypted
		{
			get { return showColorEncrypted; }
			// Colors are compared with Equals, so setting the current color again does nothing. A
			// new color rebuilds the list and raises the show-option notification. Each Show
			// setter below follows the same pattern.
			set
			{
				if (showColorEncrypted.Equals(value))
					return;

				showColorEncrypted = value;
				FullRefresh();

				OnShowOptionChanged();
			}
		}
		/// <summary>
		/// If set, compressed files and folders will be shown in that particular color, 
		/// show normally otherwise (if null).
		/// </summary>
		[DefaultValue(null)]
		[Description("If set, compressed files and folders will be shown in that particular color, " + 
		"show normally otherwise (if null).")]
		[Category("Appearance")]
		public Color ShowColorCompressed
		{
			get { return showColorCompressed; }
			set
			{
				if (showColorCompressed.Equals(value))
					return;
				showColorCompressed = value;
				FullRefresh();
				OnShowOptionChanged();
			}
		}

		[DefaultValue(false)]
		[Description("Use this property to show an additional folder \"..\" to navigate upwards")]
		[Category("Appearance")]
		public bool ShowParentFolder
		{
			get { return showParentfolderItem; }
			set
			{
				if (showParentfolderItem == value)
					return;
				showParentfolderItem = value;
				FullRefresh();
				OnShowOptionChanged();
			}
		}

		/// <summary>
		/// Allow folders in the control.
		/// </summary>
		[DefaultValue(true)]
		[Description("Allow folders in the control.")]
		[Category("Appearance")]
		public bool ShowFolders
		{
			get { return showFolders; }
			set
			{
				if (showFolders == value)
					return;
				showFolders = value;
				FullRefresh();
				OnShowOptionChanged();
			}
		}

		/// <summary>
		/// Is set to 'true', hidden elements will also be shown
		/// </summary>
		[DefaultValue(true)]
		[Description("Is set to 'true', hidden elements will also be shown")]
		[Category("Appearance")]
		public bool ShowHidden
		{
			get { return showHidden; }
			set
			{
				if (showHidden == value)
					return;
				showHidden = value;
				FullRefresh();
				OnShowOptionChanged();
			}
		}
		/// <summary>
		/// If set to 'false', no overlay icons will be shown, which 
		/// improves the performance of the control
		/// </summary>
		[DefaultValue(false)]
		[Description("If set to 'false', no overlay icons will " +
		"be shown, which improves the performance of the control")]
		[Category("Appearance")]
		public bool ShowOverlayIcons
		{
			get { return showOverlayIcons; }
			set
			{
				if (showOverlayIcons == value)
					return;
				showOverlayIcons = value;
				FullRefresh();
				OnShowOptionChanged();
			}
		}

		[DefaultValue(true)]
		[Description("If set to true, files will be shown in the control")]
		[Category("Appearance")]
		public bool ShowFiles
		{
			get { return showFiles; }
			set
			{
				if (showFiles == value)
					return;
				showFiles = value;
				FullRefresh();
				OnShowOptionChanged();
			}
		}
		
		/// <summary>
		/// If set to 'false', the Network Neighbourhood will be hidden
		/// </summary>
		[DefaultValue(true)]
		[Description("If set to 'false', the Network Neighbourhood will be hidden")]
		[Category("Appearance")]
		public bool ShowNetHood
		{
			get { return showNetHood; }
			set
			{
				if (showNetHood == value)
					return;
				showNetHood = value;
				FullRefresh();
				OnShowOptionChanged();
			}
		}

		/// <summary>
		/// If set to true, the recycle bin will be visible, otherwise hidden
		/// </summary>
		[DefaultValue(true)]
		[Description("If set to true, the recycle bin will be visible, otherwise hidden")]
		[Category("Appearance")]
		public bool ShowRecycleBin
		{
			get { return showRecycleBin; }
			set
			{
				if (showRecycleBin == value)
					return;
				showRecycleBin = value;
				FullRefresh();
				OnShowOptionChanged();
			}
		}
		#endregion

		/// <summary>
		/// Private alias that reports a path change through InformPathChanged.
		/// </summary>
		private void RaisePathChanged()
		{
			InformPathChanged();
		}
	}
}
