/*
 * Holds the property side of a shell folder list view: designer options, sort state, drop-target
 * highlighting, scroll position and the selected-file list, with several options forwarded to the
 * shared m_ShellBrowser instance. The sort column is stored per folder in m_ColumnPropertiesCache,
 * keyed by m_ShellBrowser.FolderIdList. SetSortOrder writes to that cache and sets
 * m_SortOrderDirty, and the SortColumn and SortColumnShellID getters call RefreshSortColumn to
 * rebuild the cached indices only when that flag is set. After BeginInit clears m_Initialized, the
 * SortColumn setter only records the requested index instead of sorting.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using WindowNative;
namespace RenneBex
{
	public partial class CysarenBaseShellListView : SystemListView, IShellControl,
		IShellControlConnectorTarget,
		System.ComponentModel.ISupportInitialize,
		System.ComponentModel.ISupportInitializeNotification,
		System.Collections.IComparer, IShellCommandInvokable
	{
		[Browsable(false), Obsolete("Property is obsolete. Don't use it.")]
		public SHCOLUMNID[] UsedShColumnIds
		{
			get
			{
				// Gathers the shell column ids of every non-custom column in column order; when
				// Columns is null the result is an empty array.
				var _usedShIds = new List<SHCOLUMNID>();
				if (Columns != null)
				{
					for (var i = 0;
						i < Columns.Count;
						i++)
					{
						if (!IsCustomColumn(i))
						{
							_usedShIds.Add(Columns[i].ShellColumnId);
						}
					}
				}
				return _usedShIds.ToArray();
			}
		}
		[Browsable(false)]
		public ContextMenuStrip HeaderMenuStrip
		{
			get
			{
				// The header menu is built on first read, and again on any later read after it has
				// been set to null.
				if (m_HeaderContextMenuStrip == null)
				{
					BuildHeaderContextMenu();
				}
				return m_HeaderContextMenuStrip;
			}
			set
			{
				m_HeaderContextMenuStrip = value;
			}
		}
		protected ShellListBaseItem DropItem {
			get { return m_DropItem; }
			set {
				// The old drop item is unflagged before the new one is stored, so moving the drop
				// target through this setter leaves only the new item flagged; assigning null just
				// clears the old one.
				IDropTarget target = m_DropItem;
				if (target != null)
				{
					target.IsDropTarget = false;
				}
				m_DropItem = value;
				target = m_DropItem;
				if (target != null)
				{
					target.IsDropTarget = true;
				}
			}
		}
		[Category("ShellBrowser"),DefaultValue(true),Description("Use this property to turn on or off the drop support with the Windows Explorer.")]
		public override bool AllowDrop
		{
			get { return base.AllowDrop; }
			set { base.AllowDrop = value;}
		}
		[Category("ShellBrowser"), DefaultValue(true), Description("Use this property to turn on or off drag support with the Windows Explorer.")]
		public virtual bool AllowDrag {
			get { return m_AllowDrag; }
			set { m_AllowDrag = value; }
		}
		[DefaultValue(false), Description("If set to true the ShellList component will show a MessageBox if an error occured " + "otherwise the errors will only be logged to the Debug output."), Category("Appearance")]
		public bool ShowErrorMessages
		{
			get { return m_ShellBrowser.ShowErrorMessages; }
			set {
				// The early return means OnShowOptionChanged fires only on a real change of value.
				if (m_ShellBrowser.ShowErrorMessages == value) return;
				m_ShellBrowser.ShowErrorMessages = value;
				OnShowOptionChanged();
			}
		}
		[Category("Appearance"), Description("If set to true, the context menu will be shown, if a right click event occurs."), DefaultValue(true)]
		public bool ShowContextMenu {
			get { return m_ShowContextMenu; }
			set {
				if (m_ShowContextMenu == value) return;
				m_ShowContextMenu = value;
				OnShowOptionChanged();
			}
		}
		[Browsable(false)]
		public ShellBrowser ShellBrowser
		{
			get { return m_ShellBrowser; }
			set { m_ShellBrowser = value; }
		}
		[Category("ShellBrowser"), Description("If set to true, the control will not fill automatically after it was created. The FullRefresh method must be called explicitly Since filling shell control with the appropriate items is a costly operation, this property can be useful to prevent unnecessary refreshes of the control."), DefaultValue(false)]
		public virtual bool NoFillOnStartup
		{
			get { return m_NoFillOnStartup; }
			set { m_NoFillOnStartup = value; }
		}

		[Category("ShellBrowser"), Browsable(false), Description("This property is true if the component is completely initialized.")]
		public bool IsInitialized
		{
			get { return m_Initialized; }
		}

		[Browsable(false)]
		public bool IsInitializing
		{
			// There is no separate state here; this is always the negation of m_Initialized.
			get { return !m_Initialized; }
		}
		/// <summary>
		/// Must be called before the component is initialized
		/// </summary>
		public void BeginInit()
		{
			m_Initialized = false;
			m_ShellChangeNotifier.BeginInit();
		}

		[Description("Gets or sets the sort order for items in the control.")]
		public SortOrder Sorting
		{
			get { return m_SortOrder; }
			set {
				// Column header bitmaps are refreshed only when the order actually changes.
				if (m_SortOrder != value) {
					m_SortOrder = value;
					UpdateColumnBitmaps();
				}
			}
		}
		[Category("ShellBrowser"), Description("The column according to which the listed objects are sorted." + "If this is set to a negative value, sorting is disabled, this is useful to" + "insert large amounts of items, e.g. during a search."), DefaultValue(-1)]
		public virtual int SortColumn
		{
			get {
				RefreshSortColumn();
				return m_SortColumnIndex;
			}
			set
			{
				// While initializing, the index is only kept in m_InitialSortColumnIndex and no
				// sort is applied.
				if (IsInitializing) {
					m_InitialSortColumnIndex = value;
					return;
				}
				// Example with 5 columns: 2 sorts by column 2's shell id, while -1 or 7 gives the
				// invalid id and turns sorting off; when Columns is null or empty, 0 still selects
				// the name column.
				if ((Columns != null) && (value >= 0) && (value < Columns.Count)) {
					SortColumnShellID = Columns[value].ShellColumnId;
				} else if (value == 0) {
					SortColumnShellID = SHCOLUMNID.ShellColumnName;
				} else {
					//Disable Sorting
					SortColumnShellID = SHCOLUMNID.ShellColumnInvalid;
				}
			}
		}

		void RefreshSortColumn()
		{
			// The sort column id is read from this folder's settings, then resolved. A shown
			// column gives its Index and ShellIndex. A hidden name column gives 0 for both. Any
			// other hidden column gives display index -1 and a shell index looked up through
			// ShellBrowser. The invalid id gives -1 for both.
			if ((m_SortOrderDirty)) {
				m_SortColumnShellId = m_ColumnPropertiesCache.GetSettings(m_ShellBrowser.FolderIdList).GetSortColumn();
				if (m_SortColumnShellId != SHCOLUMNID.ShellColumnInvalid) {
					if ((Columns != null) && ((Columns[m_SortColumnShellId] != null))) {
						m_SortColumnIndex = Columns[m_SortColumnShellId].Index;
						m_SortColumnShellIndex = Columns[m_SortColumnShellId].ShellIndex;
					} else if (m_SortColumnShellId == SHCOLUMNID.ShellColumnName) {
						m_SortColumnIndex = m_SortColumnShellIndex = 0;
					} else {
						m_SortColumnIndex = -1;
						m_SortColumnShellIndex = ShellBrowser.GetIndexOfShColumnID(m_SortColumnShellId);
					}
				} else {
					m_SortColumnIndex = m_SortColumnShellIndex = -1;
				}
				// Until SetSortOrder marks the state dirty again, later reads reuse these cached
				// indices.
				m_SortOrderDirty = false;
			}
		}

		[Browsable(false)]
		public SHCOLUMNID SortColumnShellID
		{
			get
			{
				RefreshSortColumn();
				return m_SortColumnShellId;
			}
			set
			{
				// Compares against the cached field without refreshing it. Choosing the current
				// column while it is ascending switches to descending; any other column, or the
				// current one while descending or unsorted, gives ascending; the invalid id gives
				// None.
				SortOrder _SortOrder;
				if (value == SHCOLUMNID.ShellColumnInvalid)
				{
					_SortOrder = SortOrder.None;
				}
				else if (value == m_SortColumnShellId && Sorting == SortOrder.Ascending)
				{
					_SortOrder = SortOrder.Descending;
				}
				else
				{
					_SortOrder = SortOrder.Ascending;
				}

				SetSortOrder(value, _SortOrder);
			}
		}
		protected void SetSortOrder(SHCOLUMNID p_SortColumnShellId)
		{
			// Sorts ascending unless the id is invalid, in which case sorting is turned off.
			SetSortOrder(p_SortColumnShellId, p_SortColumnShellId == SHCOLUMNID.ShellColumnInvalid ? SortOrder.None : SortOrder.Ascending);
		}

		protected void SetSortOrder(SHCOLUMNID p_SortColumnShellId, SortOrder p_SortOrder)
		{
			//Is the Sort Column Changed?
			bool _SortColumnChanged = (p_SortColumnShellId != m_SortColumnShellId);

			//Is the Sort Direction Changed?
			if (!_SortColumnChanged && (p_SortOrder == m_SortOrder) && (ListViewItemSorter != null)) {
				if (!(p_SortColumnShellId == SHCOLUMNID.ShellColumnInvalid)) {
					UpdateColumnBitmaps();
					return;
				}
			}
			if (_SortColumnChanged) {
				// Persisting the new column and marking the state dirty makes the next SortColumn
				// or SortColumnShellID read recompute both indices from the cache.
				m_ColumnPropertiesCache.GetSettings(m_ShellBrowser.FolderIdList).SetSortColumn(p_SortColumnShellId);
				m_SortOrderDirty = true;
			}
			if (!(p_SortOrder == Sorting))
				Sorting = p_SortOrder;
			UpdateColumnBitmaps();
			if (!(p_SortColumnShellId == SHCOLUMNID.ShellColumnInvalid)) {
				//Since we are sorting this is a slow call, set busy cursor
				SetCursor _1 = new SetCursor();
				try {
					// When no sorter exists yet, one is fetched from GetListViewItemSorter and the
					// method returns without calling Sort itself.
					if (ListViewItemSorter == null) {
						ListViewItemSorter = GetListViewItemSorter();
						return;
					}
					Sort();
				} finally {
					if ((_1 != null))
						_1.Dispose();
				}
				return;
			}
			// An invalid id removes the comparer.
			ListViewItemSorter = null;
		}

		[Category("ShellBrowser"), Description("Adjust the size of the given column index so that it fills the remaining horizontal space."), Browsable(true)]
		public int AutoSizeColumn
		{
			get { return m_AutoSizeColumn; }
			set
			{
				if (value == m_AutoSizeColumn)
					return;
				m_AutoSizeColumn = value;
				// Before the handle exists or initialization ends, the value is only stored.
				if ((IsHandleCreated && IsInitialized))
					DoAutoSizeColumn();
			}
		}

		[Browsable(false)]
		protected internal int NumShellColumns
		{
			// Reports 0 when InternalColumns is null.
			get { return (InternalColumns == null) ? 0 : InternalColumns.GetShellColumnCount(); }
		}

		private int GetScrollPosition(bool p_BypassCache)
		{
			// Only Details view reads the native scroll position, and GetScrollInfo failing gives
			// -1; other views report the index of TopItem in Items.
			if ((ViewState == ViewState.Details)) {
				SCROLLINFO si = default(SCROLLINFO);
				si.cbSize = (uint)Marshal.SizeOf(si);
				si.fMask = (uint)(1 + 2 + 4 + 16);
				if (WindowNative.NativeMethods.GetScrollInfo(Handle, (p_BypassCache ? 0 : 1), ref si)) {
					return si.nPos;
				}
				return -1;
			}
			return Items.IndexOf(TopItem);
		}
		protected int VerticalScrollPos
		{
			get { return GetScrollPosition(false); }
			set
			{
				// Outside Details view the value is an item index. In Details view the difference
				// from the current position is sent as LVM_SCROLL, so moving from 10 to 25 scrolls
				// by 15; nothing is sent when the difference is zero or the current position is
				// -1.
				if ((ViewState != ViewState.Details)) {
					TopItem = Items[value];
				} else {
					int _VScrollPos = GetScrollPosition(false);
					int _VScrolled = 0;
					_VScrolled = value - _VScrollPos;
					if (_VScrolled != 0) {
						if (_VScrollPos > -1) {
							WindowNative.NativeMethods.SendMessage(Handle, LVM.LVM_SCROLL, IntPtr.Zero, (IntPtr)_VScrolled);
						}
					}
				}
			}
		}
		[Category("ShellBrowser"), DefaultValue(true), Description("Indicates whether the Windows ShellContextMenu should be shown or not.")]
		public bool ShellContextMenu
		{
			get { return m_ShellContextMenu; }
			set { m_ShellContextMenu = value; }
		}
		[Category("ShellBrowser"), DefaultValue(false), Description("If a popup menu is already assigned to the control and this property is true, the " + "Windows Explorer context menu will be added on top, otherwise on bottom of the popup menu")]
		public bool ShowShellContextMenuOnTop
		{
			get { return ShellBrowser.ShowShellContextMenuOnTop; }
			set { ShellBrowser.ShowShellContextMenuOnTop = value; }
		}
		[Category("Behavior"), Description("Gets or sets the System.Windows.Forms.ContextMenuStrip associated with this control"), DefaultValue(null)]
		public ContextMenuStrip ContextMenuStrip {
			get { return m_ContextMenuStrip; }
			set { m_ContextMenuStrip = value; }
		}

		[Category("ShellBrowser"), Description("Provides a list of all selected files."), Browsable(false), EditorBrowsable(EditorBrowsableState.Always), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public PathCollection SelectedFiles
		{
			get {
				// The collection is created and subscribed to Selected_Changed only once.
				if ((m_SelectedFiles == null)) {
					m_SelectedFiles = new PathCollection();
					m_SelectedFiles.Change += Selected_Changed;
				}
				// With a selection, a non-empty collection is returned as it is, and an empty one
				// is rebuilt from the selected items; with no selection it is cleared.
				if ((SelectedItems.Count != 0)) {
					if ((m_SelectedFiles.Count <= 0)) {
						foreach (ShellListBaseItem item in SelectedItems)
						{
							// Placeholder items never contribute a path.
							if (item.Selected && !(item is PlaceholderShellItem))
							{
								// When m_CollectSelectedPaths is set, full paths are added.
								// Otherwise a temporary ShellBrowser copy tries the relative id
								// list, then the absolute one if that is invalid, and adds
								// ObjectName, or GetShellObjectName if that is empty. If it is
								// still invalid, the item text is added, and the copy is disposed
								// in the finally block.
								if(m_CollectSelectedPaths)
									m_SelectedFiles.AddPath(item.FullPath);
								else
								{
									var selectedFileSubDir = new ShellBrowser(m_ShellBrowser);
									try
									{
										selectedFileSubDir.ItemIdList = item.RelativeItemIdList;
										if (!selectedFileSubDir.CheckIfValid(false))
										{
											if ((!(item.AbsoluteItemIdList.IsInvalid)))
											{
												selectedFileSubDir.AbsoluteItemIdList = item.AbsoluteItemIdList;
											}
										}
										if ((selectedFileSubDir.CheckIfValid(false)))
										{
											var _SubDirName = selectedFileSubDir.ObjectName;
											if (string.IsNullOrEmpty(_SubDirName))
											{
												_SubDirName = selectedFileSubDir.GetShellObjectName();
											}
											m_SelectedFiles.AddPath(_SubDirName);
										}
										else
										{
											m_SelectedFiles.AddPath(item.Text);
										}
									}
									finally
									{
										if ((selectedFileSubDir != null))
											selectedFileSubDir.Dispose();
									}
								}

							}
						}
					} else {
						return m_SelectedFiles;
					}
				} else {
					m_SelectedFiles.Clear();
				}
				return m_SelectedFiles;
			}
		}

		[Category("ShellBrowser"), Description("The current version of the ShellBrowser."), Browsable(true), EditorBrowsable(EditorBrowsableState.Always)]
		public string Version {
			// Reports the version of the executing assembly.
			get { return System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString(); }
		}

		internal bool IsCacheFlagSet()
		{
			// The default-state flag lives in the same per-folder settings as the sort column.
			return m_ColumnPropertiesCache.GetSettings(m_ShellBrowser.FolderIdList).GetDefaultState();
		}
		internal void SetCacheFlag(bool p_DefaultState)
		{
			m_ColumnPropertiesCache.GetSettings(m_ShellBrowser.FolderIdList).SetDefaultState(p_DefaultState);
		}

		internal int EnsureWorkItemTag()
		{
			// The tag is taken from GetHashCode only while the stored tag is negative; after that
			// the stored value is returned.
			var _WorkItemTag = m_WorkItemTag;
			if (_WorkItemTag < 0) {
				m_WorkItemTag = GetHashCode();
			}
			return m_WorkItemTag;
		}

		[Category("ShellBrowser"), Browsable(true), DefaultValue(true)]
		public bool FastFolderThumbnails { get; set; }

		#region IVirtualListView Members

		#region IShellControl Members

		[Browsable(false)]
		public bool VirtualMode
		{
			// This control never runs in virtual mode; VirtualListSize below always reads 0 while
			// its setter still forwards to the base.
			get { return false; }
		}

		[Browsable(false)]
		public new int VirtualListSize
		{
			get { return 0; }
			set { base.VirtualListSize = value; }
		}
		#endregion

		#endregion
		protected virtual System.Collections.IComparer GetListViewItemSorter()
		{
			// Returning null means SetSortOrder leaves ListViewItemSorter null, so no sorting
			// happens unless a derived class supplies a comparer.
			return null;
		}
	}
}
