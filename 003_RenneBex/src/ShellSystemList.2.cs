using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Text.RegularExpressions;
using System.Threading;
using System.Timers;
using System.Windows.Forms;
using RenneBex;
using RenneBex.Com;
using RenneBex.IO;

namespace RenneBex
{
	/// <summary>
	/// This ShellControl hosts the Windows shell folder view and displays the contents of a folder.
	/// </summary>
	[ToolboxItem(false)]
	[Obsolete("Use ExplorerBrowser instead")]
	public partial class ShellSystemList : Control, IShellListSite, IShellBrowserWindow, IShellControl, IShellControlConnectorTarget, ISupportInitialize, ISupportInitializeNotification, IShellListCallback, IShellListExtendedCallback, IShellViewProvider
	{
		private IFolderViewObject m_ShellView;
		private IFolderView m_FolderView;
		private System.Runtime.InteropServices.ComTypes.IStream m_ViewStateStream;
		private int m_IconSize;
		private int m_HandleId;
		private bool m_InRefresh;
		private IntPtr handle;
		private IntPtr viewHandle;
		private ListViewWindow lstv;
		private ShellViewWindow vlist;
		private ShellBrowser m_ShellBrowser;
		private FolderViewMode m_View;
		private FolderFlags m_Flags;
		private ShellSystemListItemCollection m_ShellSystemListItemCollection;
		private bool m_ShowContextMenu;
		private bool m_ShowBackgroundContextMenu;
		private ShellItemFilter m_ContentFilter;
		private Color? m_TextColor;
		private bool m_Transparent;
		private IntPtr inPlaceEditHandle;
		private bool m_StartEditing;
		private FOLDERSETTINGS m_FolderSettings;
		private string m_OldSelectedPath;
		private int m_LastSelectionChange;

		public ShellSystemList()
		{
			// This is the default thumbnail edge length. It is applied only in thumbnail view.
			m_IconSize = 96;
			// -1 means the id has not been assigned yet. OnHandleCreated sets it once, and it keys
			// the deferred refresh work.
			m_HandleId = -1;
			// _Timer is assigned again below and the configured instance is the one used.
			_Timer = new System.Timers.Timer();
			m_ShellBrowser = new ShellBrowser();
			m_View = FolderViewMode.Unspecified;
			m_Flags = FolderFlags.NoClientEdge;
			m_ShowContextMenu = true;
			m_ShowBackgroundContextMenu = true;
			m_ContentFilter = new ShellItemFilter();
			inPlaceEditHandle = IntPtr.Zero;
			m_OldSelectedPath = string.Empty;

			m_ShellSystemListItemCollection = new ShellSystemListItemCollection(this);

			m_ShellBrowser.BeforeShellCommand += new EventHandler<BeforeShellCommandEventArgs>(m_ShellBrowser_BeforeShellCommand);
			m_ContentFilter.ApplyTo(GetShellBrowser());
			m_ContentFilter.FilterChanged += new EventHandler(ContentFilter_FilterChanged);

			_Timer = new System.Timers.Timer();
			_Timer.Enabled = false;
			// The connector is told about a selection change 300 ms later rather than on every
			// state change.
			_Timer.Interval = 300;
			// Elapsed runs on the UI thread because the control acts as the synchronizing object.
			_Timer.SynchronizingObject = this;
			_Timer.Elapsed += new ElapsedEventHandler(_Timer_Elapsed);

			this.Width = 400;
			this.Height = 300;
		}

		private void _Timer_Elapsed(object sender, ElapsedEventArgs e)
		{
			// The timer is stopped so it fires once per selection change.
			_Timer.Stop();
			if (m_ShellControlConnector == null)
				return;
			if (m_ShellView == null)
				return;

			ShellSystemListItem selected = Selected;
			if (selected != null && selected.AbsoluteItemIdList != null)
			{
				m_ShellControlConnector.SelectedFileChanged(this, Selected.AbsoluteItemIdList);
				return;
			}
			// An empty or pathless selection is reported to the connector as null.
			m_ShellControlConnector.SelectedFileChanged(this, null);
		}

		void ContentFilter_FilterChanged(object sender, EventArgs e)
		{
			// Before initialization a filter change neither refreshes nor raises
			// ShowOptionChanged.
			if (m_Initialized == false)
				return;
			FullRefresh();
			OnShowOptionChanged();
		}

		internal IFolderView GetFolderView()
		{
			return m_FolderView;
		}

		internal IFolderViewObject GetActiveView()
		{
			return m_ShellView;
		}

		/// <summary>
		/// Get or set the ItemIdList of the folder the component currently displays respectively the folder the component shall display.
		/// </summary>
		/// <remarks>
		/// Do <b>not</b> dispose the assigned ItemIdList!
		/// </remarks>
		[Category("ShellBrowser")]
		[Description("Get or set the ItemIdList of the folder the component currently displays respectively the folder the component shall display.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public ItemIdList FolderIdList
		{
			get
			{
				return m_ShellBrowser.FolderIdList;
			}
			set
			{
				// Null or invalid id lists are ignored without an error.
				if (value == null)
					return;
				if (value.IsInvalid)
					return;

				// The browser is updated first, then the connector is informed, then the view is
				// rebuilt from the new folder.
				m_ShellBrowser.FolderIdList = value;
				InformPathChanged();
				FullRefresh();
			}
		}

		/// <summary>
		/// This property allows you to get or set the folder, which contents should be displayed.
		/// </summary>
		[Description("This property allows you to get or set the folder, which contents should be displayed.")]
		[Category("ShellBrowser")]
		public string Path
		{
			get
			{
				GetShellBrowser().IsLicenseInvalid(DesignMode);
				return m_ShellBrowser.Folder;
			}
			set
			{
				if (GetShellBrowser().IsLicenseInvalid(DesignMode))
					return;

				// An equal path causes no refresh and no connector notification.
				if (PathCollection.SamePath(m_ShellBrowser.Folder, value))
					return;
				try
				{
					m_ShellBrowser.Folder = value;
					InformPathChanged();
					FullRefresh();
				}
				catch (System.IO.DirectoryNotFoundException ex)
				{
					// In design mode a missing directory is ignored silently. Other exceptions
					// propagate.
					if (DesignMode == false)
						ShellBrowser.HandleError(ex.Message, ShowErrorMessages, ex);
				}
			}
		}

		/// <summary>
		/// SpecialFolder allows you to set or get the type of the currently listed folder.
		/// </summary>
		[Description("SpecialFolder allows you to set or get the type of the currently listed folder.")]
		[DefaultValue(ShellFolder.Drives)]
		[Category("ShellBrowser")]
		public ShellFolder SpecialFolder
		{
			get
			{
				return m_ShellBrowser.SpecialFolder;
			}
			set
			{
				if (GetShellBrowser().IsLicenseInvalid(DesignMode) || value == ShellFolder.Invalid)
					return;
				// Nothing happens if the current folder already is this special folder.
				if (FolderIdList.IsSpecialFolder(value))
					return;
				try
				{
					m_ShellBrowser.SpecialFolder = value;
					InformPathChanged();
					FullRefresh();
				}
				catch (ArgumentException)
				{
				}
			}
		}

		private ShellControlConnector m_ShellControlConnector;

		/// <summary>
		/// Connects this control to a ShellControlConnector component, which allows to synchronize several shell controls.
		/// </summary>
		[Category("ShellBrowser")]
		[Description("Connects this control to a ShellControlConnector component, which allows to synchronize several shell controls.")]
		[DefaultValue(null)]
		public ShellControlConnector ShellControlConnector
		{
			get
			{
				return m_ShellControlConnector;
			}
			set
			{
				// Assigning the same connector again is a no-op, which avoids registering twice.
				// The old connector is deregistered before the new one is registered.
				if (m_ShellControlConnector == value)
					return;

				if (m_ShellControlConnector != null)
					m_ShellControlConnector.DeregisterShellControl(this);
				m_ShellControlConnector = value;
				if (m_ShellControlConnector != null)
					m_ShellControlConnector.RegisterShellControl(this);
			}
		}

		/// <summary>
		/// If set to true, a MessageBox is shown if an error occurs, otherwise errors are only logged.
		/// </summary>
		[Description("If set to true the ShellList component will show a MessageBox if an error occured otherwise the errors will only be logged to the Debug output.")]
		[DefaultValue(false)]
		[Category("Appearance")]
		public bool ShowErrorMessages
		{
			get
			{
				return m_ShellBrowser.ShowErrorMessages;
			}
			set
			{
				if (m_ShellBrowser.ShowErrorMessages == value)
					return;
				m_ShellBrowser.ShowErrorMessages = value;
				OnShowOptionChanged();
			}
		}

		/// <summary>
		/// The items that have been added to the view.
		/// </summary>
		[Browsable(false)]
		public ShellSystemListItemCollection Items
		{
			get
			{
				return m_ShellSystemListItemCollection;
			}
		}

		/// <summary>
		/// Overrides CreateParams to remove the client edge of the control.
		/// </summary>
		protected override CreateParams CreateParams
		{
			[SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.UnmanagedCode)]
			get
			{
				CreateParams createParams = base.CreateParams;
				// This clears the extended client-edge style so the host shows no sunken border,
				// since the hosted view is created with NoClientEdge as well.
				createParams.ExStyle &= ~0x200;
				return createParams;
			}
		}

		/// <summary>
		/// This property allows to set the different view modes of the windows explorer listview control.
		/// In comparison to the ShellListView the ShellSystemList provides a greater variety of possibilities.
		/// </summary>
		[Category("ShellBrowser")]
		[Description("This property allows to set the different view modes of the windows explorer listview control. In comparison to the ShellListView the ShellSystemList provides a greater variety of possibilities.")]
		[DefaultValue(FolderViewMode.Unspecified)]
		public FolderViewMode View
		{
			get
			{
				return m_View;
			}
			set
			{
				if (m_View == value)
					return;
				// Content view is ignored before Windows 7. View keeps its previous value and no
				// event is raised.
				if (value == FolderViewMode.Content && ShellBrowserBase.IsWindows7OrLater == false)
					return;
				m_View = value;
				// The refresh runs before ViewChanged so that handlers see the new view.
				FullRefresh();
				RaiseViewChanged();
			}
		}

		/// <summary>
		/// Obsolete - use View = FolderViewMode.Thumbnail instead.
		/// </summary>
		[Category("ShellBrowser")]
		[Description("Obsolete - use View = FolderViewMode.Thumbnail instead.")]
		[Browsable(false)]
		[DefaultValue(false)]
		public bool Thumbnails
		{
			get
			{
				return View == FolderViewMode.Thumbnail;
			}
			set
			{
				if (value == true)
					this.View = FolderViewMode.Thumbnail;
				else
					this.View = FolderViewMode.Unspecified;
			}
		}

		/// <summary>
		/// The icon size used in thumbnail view.
		/// </summary>
		public int ThumbnailSize
		{
			get
			{
				return m_IconSize;
			}
			// The size is not validated. Outside thumbnail view it is stored and applied at the
			// next refresh in that mode.
			set
			{
				m_IconSize = value;
				if (View == FolderViewMode.Thumbnail)
					ApplyViewIconSize();
			}
		}

		private void ApplyViewIconSize()
		{
			if (IsInitialized == false)
				return;
			IFolderView2 folderView2 = GetFolderView() as IFolderView2;
			if (folderView2 == null)
				return;

			// -1 is passed for every mode other than Thumbnail, so m_IconSize only affects
			// thumbnail view.
			int iconSize = -1;
			if (View == FolderViewMode.Thumbnail)
				iconSize = m_IconSize;

			int hr = folderView2.SetViewModeAndIconSize((int)View, iconSize);
			if (!NativeMethods.Succeeded(hr))
				ShellBrowser.HandleError("ViewMode and/or iconSize could not be set: " + NativeMethods.FormatErrorMessage(hr), ShowErrorMessages, null);
		}

		/// <summary>
		/// Get or set the FolderFlags that specify how the ListView displays
		/// it's content. The flags can be or'ed together, ie. 
		/// "FolderFlags.NoColumnHeader | FolderFlags.AbbreviatedNames"
		/// in the designer this is specified by a comma-separation: 
		/// NoColumnHeader,AbbreviatedNames
		/// Not all of the flags are supported by the control currently.
		/// </summary>
		[Category("ShellBrowser")]
		[Description("Get or set the FolderFlags that specify how the ListView displaysit's content. The flags can be or'ed together, ie. \"FolderFlags.NoColumnHeader | FolderFlags.AbbreviatedNames\"in the designer this is specified by a comma-separation: NoColumnHeader,AbbreviatedNames Not all of the flags are supported by the control currently.")]
		public FolderFlags ViewFolderFlags
		{
			get
			{
				return m_Flags;
			}
			set
			{
				if (m_Flags == value)
					return;

				m_Flags = value;
				FullRefresh();
			}
		}

		private void ApplyCurrentFolderFlags()
		{
			IFolderView2 folderView2 = GetFolderView() as IFolderView2;
			if (folderView2 != null)
			{
				// Only the two check-selection bits are updated on the live view. Other bits in
				// m_Flags take effect only through FullRefresh.
				uint mask = (uint)(FolderFlags.CheckSelect | FolderFlags.AutoCheckSelect);

				folderView2.SetCurrentFolderFlags(mask, (uint)m_Flags);
			}
		}

		/// <summary>
		/// Gets or sets a value defining the current CheckMode.
		/// Note: FolderViewMode.SmallIcon and CheckMode.Checkboxes do not work correctly.
		/// </summary>
		[Category("ShellBrowser")]
		[Description(" Gets or sets a value defining the current CheckMode. Note: FolderViewMode.SmallIcon and CheckMode.Checkboxes do not work correctly.")]
		public CheckMode CheckMode
		{
			get
			{
				CheckMode mode = CheckMode.None;
				// CheckSelect is tested first because the Checkbox setting sets both bits.
				// Reversing the test order would report AutoCheckSelect for check boxes.
				if ((m_FolderSettings.Flags & FolderFlags.CheckSelect) == FolderFlags.CheckSelect)
					mode = CheckMode.Checkbox;
				else if ((m_FolderSettings.Flags & FolderFlags.AutoCheckSelect) == FolderFlags.AutoCheckSelect)
					mode = CheckMode.AutoCheckSelect;

				return mode;
			}
			set
			{
				FolderViewMode oldViewMode = this.View;
				// Check boxes are replaced by AutoCheckSelect in SmallIcon view, and
				// AutoCheckSelect by None before Vista.
				if (oldViewMode == FolderViewMode.SmallIcon && value == CheckMode.Checkbox)
					value = CheckMode.AutoCheckSelect;

				if (value == CheckMode.AutoCheckSelect && ShellBrowserBase.IsVistaOrLater == false)
					value = CheckMode.None;

				// The old mode must be read before the flags below are changed.
				CheckMode oldMode = this.CheckMode;

				if (value == CheckMode.None)
				{
					m_FolderSettings.Flags &= ~FolderFlags.CheckSelect;
					m_FolderSettings.Flags &= ~FolderFlags.AutoCheckSelect;
				}
				else if (value == CheckMode.Checkbox)
				{
					m_FolderSettings.Flags |= FolderFlags.CheckSelect;
					m_FolderSettings.Flags |= FolderFlags.AutoCheckSelect;
				}
				else if (value == CheckMode.AutoCheckSelect)
				{
					m_FolderSettings.Flags &= ~FolderFlags.CheckSelect;
					m_FolderSettings.Flags |= FolderFlags.AutoCheckSelect;
				}

				m_Flags = m_FolderSettings.Flags;
				// Switching to or from check boxes needs a new view window. Moving between None
				// and AutoCheckSelect only updates the live flags.
				if (oldMode == CheckMode.Checkbox || value == CheckMode.Checkbox)
					FullRefresh();
				else
					ApplyCurrentFolderFlags();
			}
		}

		/// <summary>
		/// This method performs 'Up' navigation within the listview.
		/// </summary>
		protected void SelectParent()
		{
			m_ShellBrowser.SelectParent();
			FullRefresh();
		}

		/// <summary>
		/// Selects the item at index. -1 deselects all items, -2 selects all items.
		/// </summary>
		public void SelectItem(int index)
		{
			// Index -1 in the native call addresses all items, so -2 selects all and -1 clears the
			// selection.
			if (index == -2)
			{
				NativeListViewMethods.SetItemState(handle, -1, ListViewItemState.Selected, ListViewItemState.Selected);
				return;
			}
			if (index == -1)
			{
				NativeListViewMethods.SetItemState(handle, -1, ListViewItemState.None, ListViewItemState.Selected);
				return;
			}
			// If nothing is selected yet, the item also gets focus. Otherwise it is added to the
			// selection and the focus stays where it is.
			if (SelCount != 0)
				NativeListViewMethods.SetItemState(handle, index, ListViewItemState.Selected, ListViewItemState.Selected);
			else
				NativeListViewMethods.SetItemState(handle, index, ListViewItemState.Focused | ListViewItemState.Selected, ListViewItemState.Focused | ListViewItemState.Selected);
		}

		/// <summary>
		/// Returns the number of selected items in the listview.
		/// </summary>
		public int SelCount
		{
			get
			{
				int count = 0;
				for (int i = 0; i <= ItemCount - 1; i++)
				{
					if (IsSelected(i))
						count++;
				}
				return count;
			}
		}

		/// <summary>
		/// Gets the selected item <see cref="ShellItem"/>.
		/// </summary>
		[Browsable(false)]
		public ShellSystemListItem Selected
		{
			get
			{
				return GetShellItem(this.SelectedIndex);
			}
		}

		/// <summary>
		/// Returns a list of full paths for the items selected in the view. Objects that do not have a filesystem path, are not within this list.
		/// </summary>
		[Category("ShellBrowser")]
		[Description("Returns a list of full paths for the items selected in the view. Objects that do not have a filesystem path, are not within this list.")]
		public List<string> SelectedFiles
		{
			get
			{
				List<string> ret = new List<string>();
				ItemIdList[] itemIDs = this.SelectedItemIdLists();
				string name;

				for (int i = 0; i < itemIDs.Length; i++)
				{
					name = itemIDs[i].Path;
					// Items without a file-system path have an empty Path, so the result can be
					// shorter than the selection.
					if ((name.Length > 0))
					{
						ret.Add(name);
					}
				}

				return ret;
			}
		}

		/// <summary>
		/// Gets the amount of items in the listview.
		/// </summary>
		public int ItemCount
		{
			get
			{
				IFolderView folderView = GetFolderView();
				// Before a folder view exists, the count comes from the native list view.
				if (folderView == null)
					return NativeListViewMethods.GetItemCount(GetListViewHandle());

				int count = 0;
				GetFolderView().ItemCount(2u, out count);	// SVGIO_ALLVIEW
				return count;
			}
		}

		/// <summary>
		/// Returns the selected state of the item at index pIndex.
		/// </summary>
		public bool IsSelected(int pIndex)
		{
			// Without a list view handle every item counts as unselected. The result is masked
			// down to the selected bit.
			return GetListViewHandle() != IntPtr.Zero && (NativeListViewMethods.GetItemState(GetListViewHandle(), pIndex, ListViewItemState.Selected) & 2) == 2;
		}

		/// <summary>
		/// Get the selected index in the SystemShellView. This property is -1, if nothing is selected.
		/// Please use 'SelectedItemIdList' if you want to determine if nothing at all is selected, since determining the selected index involves a search via 'IndexOf(ItemIdList)'.
		/// </summary>
		[Category("ShellBrowser")]
		[Description("Get the selected index in the SystemShellView. This property is -1, if nothing is selected. Please use 'SelectedItemIdList' if you want to determine if nothing at all is selected, since determining the selected index involves a search via 'IndexOf(ItemIdList)'.")]
		public int SelectedIndex
		{
			get
			{
				// The lowest selected index is returned, not the focused one.
				for (int i = 0; i <= ItemCount - 1; i++)
				{
					if (IsSelected(i))
						return i;
				}
				return -1;
			}
		}

		/// <summary>
		/// Get the full path of the selected item. Returns null if nothing is selected.
		/// </summary>
		[Category("ShellBrowser")]
		[Description("Get the full path of the selected item. Returns null if nothing is selected.")]
		public string SelectedPath
		{
			get
			{
				ItemIdList itemIdList = this.SelectedItemIdList;
				if (itemIdList != null)
					return itemIdList.Path;
				else
					return null;
			}
		}

		/// <summary>
		/// An array of pidls currently selected in the view.
		/// </summary>
		private ItemIdList[] SelectedItemIdLists()
		{
			DataObject dataobject = GetDataObject(ShellDataSource.Selection);
			ItemIdList[] idl = null;
			if (dataobject != null)
				idl = ShellBrowser.GetItemIDListsFromDataObject(dataobject).ToArray();

			// The result is never null: no view or no selection gives an empty array.
			if (idl == null)
				return new ItemIdList[0];
			return idl;
		}

		private CysarenItemIdListCollection GetSelectedItemIdLists()
		{
			CysarenItemIdListCollection coll = new CysarenItemIdListCollection();
			coll.AddRange(this.SelectedItemIdLists());
			return coll;
		}

		/// <summary>
		/// Returns the absolute pidl of the selected item in the view.
		/// </summary>
		[Browsable(false)]
		public ItemIdList SelectedItemIdList
		{
			get
			{
				DataObject dataobject = GetDataObject(ShellDataSource.Selection);
				if (dataobject == null)
					return null;

				List<ItemIdList> idl = ShellBrowser.GetItemIDListsFromDataObject(dataobject);
				if (idl != null && idl.Count > 0)
					return idl[0];

				return null;
			}
			protected set
			{
				if (m_ShellView == null)
					return;
				// The child pidl is relative to the current folder. Null clears the selection.
				m_ShellView.SelectItem(value != null ? value.GetChildPidl() : IntPtr.Zero, SelectionFlags.DeselectOthers);
			}
		}

		internal DataObject GetDataObject(ShellDataSource source)
		{
			// Null is returned when there is no view or the view supplies no data object. The
			// HRESULT is not checked.
			if (m_ShellView == null)
				return null;

			Guid riid = NativeMethods.IID_IDataObject;
			object objRet = null;
			m_ShellView.GetItemObject(source, ref riid, out objRet);

			if (objRet == null)
				return null;

			return new DataObject(objRet as System.Runtime.InteropServices.ComTypes.IDataObject);
		}

		/// <summary>
		/// Gets the item index of the ItemIdList that matches the given path <paramref name="pPath"/>.
		/// Note that this function is slow because it has to go through every index to compare the ItemIdList of the items with the given ItemIdList.
		/// </summary>
		/// <param name="pPath">A path for a filesystem object.</param>
		public int IndexOf(string pPath)
		{
			int ret = this.IndexOf(new ItemIdList(pPath));
			// If the absolute pidl built from the path matches nothing, only the file name is
			// resolved inside the current shell folder and searched again.
			if (ret < 0)
				ret = this.IndexOf(ItemIdList.FromDisplayName(GetShellBrowser().GetShellFolder(), ShellPathHelper.GetFileName(pPath)));
			return ret;
		}

		/// <summary>
		/// Gets the item index of the ItemIdList <paramref name="pItemIdList"/>.
		/// Note that this function is slow because it has to go through every index to compare the ItemIdList of the items with the given ItemIdList.
		/// </summary>
		/// <param name="pItemIdList">An ItemIdList</param>
		public int IndexOf(ItemIdList pItemIdList)
		{
			if (pItemIdList == null)
				return -1;

			int i = 0;
			try
			{
				// The walk stops at the first index for which no item can be obtained. A
				// COMException raised meanwhile also ends the search with -1.
				for (ShellSystemListItem shItem = this.GetShellItem(i); shItem != null; shItem = this.GetShellItem(++i))
				{
					if (shItem.AbsoluteItemIdList.Equals(pItemIdList))
						return i;
				}
			}
			catch (COMException) { }
			return -1;
		}

		/// <summary>
		/// Gets the ShellItem at the given index, returns null if index is invalid
		/// </summary>
		public ShellSystemListItem GetShellItem(int index)
		{
			if (m_FolderView == null)
				return null;
			if (index < 0)
				return null;

			ItemIdList item = this.GetItem(index);
			if (item != null)
				return new ShellSystemListItem(item);

			return null;
		}

		/// <summary>
		/// Returns an item's id list determined by the item's index id number.
		/// The value for index lies between 0 and ItemCount-1.
		/// </summary>
		/// <param name="index">
		/// The index of an item whose id list is to be returned.
		/// Must be between 0 and <see cref="ItemCount"/>-1.
		/// </param>
		public ItemIdList GetItem(int index)
		{
			if (m_FolderView == null)
				return null;
			if (index < 0)
				return null;

			ItemIdList objectIdList = null;
			IntPtr pidlP = IntPtr.Zero;
			try
			{
				if (!NativeMethods.Succeeded(m_FolderView.Item(index, ref pidlP)))
					return objectIdList;

				// GetItem overwrites m_ShellBrowser.ItemIdList as a side effect. Code that relies
				// on that property afterwards sees the last item queried here.
				m_ShellBrowser.ItemIdList = new ItemIdList(pidlP);
				objectIdList = m_ShellBrowser.AbsoluteItemIdList;
			}
			catch (COMException)
			{
				if (ShowErrorMessages)
					throw;
			}

			return objectIdList;
		}

		/// <summary>
		/// The current version of the ShellBrowser.
		/// </summary>
		[Category("ShellBrowser")]
		[Description("The current version of the ShellBrowser.")]
		[Browsable(true)]
		[EditorBrowsable(EditorBrowsableState.Always)]
		public string Version
		{
			get
			{
				return System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
			}
		}

		/// <summary>
		/// Get or set the TextColor of the Control
		/// </summary>
		[Category("ShellBrowser"), Description("Get or set the TextColor of the Control")]
		public Color? TextColor
		{
			get
			{
				return this.m_TextColor;
			}
			set
			{
				if (m_TextColor != value)
				{
					this.m_TextColor = value;
					FullRefresh();
				}
			}
		}

		/// <summary>
		/// Get or set the transparency value of the Control
		/// </summary>
		[Category("ShellBrowser"), Description("Get or set the transparency value of the Control"), DefaultValue(false)]
		public bool Transparent
		{
			get
			{
				return this.m_Transparent;
			}
			set
			{
				this.m_Transparent = value;
				FullRefresh();
			}
		}

		[Browsable(false)]
		public override Color BackColor
		{
			get
			{
				return base.BackColor;
			}
			set
			{
				base.BackColor = value;
			}
		}

		[Browsable(false)]
		public override Color ForeColor
		{
			get
			{
				return base.ForeColor;
			}
			set
			{
			}
		}

		[Browsable(false)]
		public override Image BackgroundImage
		{
			get
			{
				return base.BackgroundImage;
			}
			set
			{
			}
		}

		[Browsable(false)]
		public override ImageLayout BackgroundImageLayout
		{
			get
			{
				return base.BackgroundImageLayout;
			}
			set
			{
			}
		}

		[Browsable(false)]
		public override System.Drawing.Font Font
		{
			get
			{
				return base.Font;
			}
			set
			{
			}
		}

		/// <summary>
		/// Occurs before a refresh is started.
		/// </summary>
		public event EventHandler BeforeFullRefresh;

		/// <summary>
		/// Occurs after the content has been refreshed.
		/// </summary>
		public event EventHandler Populated;

		/// <summary>
		/// Occurs when the path have been changed.
		/// </summary>
		public event EventHandler PathChanged;

		/// <summary> 
		/// This event is fired after a ShellSystemListView executed a shell operation like pasting.
		/// </summary>
		[Description("This event is fired after a ShellSystemListView executed a shell operation like pasting.")]
		[Category("ShellBrowser")]
		public event EventHandler<OperationEventArgs> OperationPerformed;

		/// <summary>
		/// This event notifies an item about to be added to the folder view.
		/// </summary>
		public event EventHandler<AddSystemListItemEventArgs> AddItem;

		/// <summary>
		/// This event is fired whenever the selection changed.
		/// </summary>
		public event EventHandler SelectionChanged;

		protected virtual void OnBeforeFullRefresh()
		{
			if (BeforeFullRefresh != null)
				BeforeFullRefresh(this, new EventArgs());
		}

		protected virtual void OnPopulated()
		{
			if (Populated != null)
				Populated(this, new EventArgs());
		}

		protected virtual void OnPathChanged()
		{
			if (PathChanged != null)
				PathChanged(this, new EventArgs());
		}

		protected virtual void OnAddItem(AddSystemListItemEventArgs eventArgs)
		{
			if (AddItem != null)
				AddItem(this, eventArgs);
		}

		private void OnSelectionChanged()
		{
			if (SelectionChanged != null)
				SelectionChanged(this, new EventArgs());
		}

		/// <summary>
		/// This method performs notification within the <see cref="ShellControlConnector"/> for immediate synchronization.
		/// </summary>
		protected void InformPathChanged()
		{
			ItemIdList folderIdList = m_ShellBrowser.FolderIdList;
			// The connector is not notified in design mode or when no connector is assigned.
			if (ShellControlConnector == null || DesignMode)
				return;

			this.ShellControlConnector.PathChanged(this, folderIdList);
		}

		protected override void CreateHandle()
		{
			base.CreateHandle();
		}

		/// <summary>
		/// Retrieves the specified user interface (UI) object corresponding to the active item(s) in the object.
		/// </summary>
		protected object GetUIObject(Guid riid)
		{
			ShellBrowser sb = new ShellBrowser();
			try
			{
				ItemIdList[] idl = this.SelectedItemIdLists();

				// No UI object is requested for an empty selection. The temporary browser is
				// disposed in every case.
				if (idl.Length == 0)
					return null;

				return sb.GetUIObject(riid, idl);
			}
			finally
			{
				if (sb != null) sb.Dispose();
			}
		}

		private bool SelectedToMultiObjects()
		{
			string[] items = SelectedFiles.ToArray();
			// When nothing with a file-system path is selected, MultiObjects keeps its earlier
			// contents and false is returned.
			if ((items.Length == 0))
				return false;

			m_ShellBrowser.MultiObjects.Clear();

			foreach (string s in items)
				m_ShellBrowser.MultiObjects.Add(s);

			return true;
		}

		/// <summary>
		/// Invokes the specified command on the selected items in the control.
		/// </summary>
		/// <param name="command"></param>
		/// <returns></returns>
		public bool InvokeCommandOnSelected(string command)
		{
			bool result = false;
			DataObject dataObject = GetDataObject(ShellDataSource.Selection);
			if (dataObject == null)
				return false;

			List<ItemIdList> idlist = ShellBrowser.GetItemIDListsFromDataObject(dataObject);
			if (idlist.Count == 0)
			{
				if (!ShellCommand.IsPaste(command))
					return false;
			}

			// With one item, only the open and default verbs can navigate. A folder is browsed in
			// place, a link whose target is a folder navigates to that target, and everything else
			// goes to the context-menu command.
			if (idlist.Count == 1)
			{
				ItemIdList item = idlist[0];
				m_ShellBrowser.AbsoluteItemIdList = item;

				if (!ShellCommand.IsOpen(command) && !ShellCommand.IsDefault(command))
				{
					result = m_ShellBrowser.InvokeContextMenuCommand(command);
				}
				else if (ShellBrowserBase.IsWindows7OrLater && item.Caption.Equals(ShellStrings.DesktopCaption(), StringComparison.CurrentCultureIgnoreCase))
				{
					result = m_ShellBrowser.InvokeContextMenuCommand(command);
				}
				else
				{
					ItemIdList real = m_ShellBrowser.AbsoluteItemIdList == null ? null : m_ShellBrowser.AbsoluteItemIdList.LinkTarget;
					if (m_ShellBrowser.IsFolder)
					{
						m_ShellBrowser.BrowseObject();
						InformPathChanged();
						FullRefresh();
						result = true;
					}
					else if (real == null || real.IsInvalid || real.IsFolder == false)
					{
						result = m_ShellBrowser.InvokeContextMenuCommand(command);
					}
					else
					{
						m_ShellBrowser.FolderIdList = real;
						InformPathChanged();
						FullRefresh();
						result = true;
					}
				}
			}
			else
			{
				// With several items, only those that have a file-system path reach MultiObjects;
				// with none of them no command runs, as it would act on the browser's earlier object.
				// An empty selection allowed for paste also takes this branch, and
				// SelectedToMultiObjects then leaves MultiObjects unchanged.
				if (!SelectedToMultiObjects() && idlist.Count > 0)
					return false;
				result = m_ShellBrowser.InvokeContextMenuCommand(command);
			}

			// Cut items are marked whatever the command returned.
			if (ShellCommand.IsCut(command))
				MarkSelectedItemsAsCut();

			return result;
		}

		private void MarkSelectedItemsAsCut()
		{
			// The cut state of every item is cleared first, with index -1, so that only the
			// current selection appears cut.
			NativeListViewMethods.SetItemState(GetListViewHandle(), -1, ListViewItemState.None, ListViewItemState.Cut);
			for (int i = 0; i <= ItemCount - 1; i++)
			{
				if (IsSelected(i))
					NativeListViewMethods.SetItemState(GetListViewHandle(), i, ListViewItemState.Cut, ListViewItemState.Cut);
			}
			OnOperation(ShellOperation.Cut, new PathCollection(this.SelectedFiles), null);
		}

		/// <summary>
		/// Invokes a shell command on the current folder.
		/// </summary>
		/// <param name="command"></param>
		/// <returns></returns>
		public bool InvokeCommandOnFolder(string command)
		{
			ShellBrowser sb = new ShellBrowser();
			try
			{
				// A separate browser targets the current folder itself, so m_ShellBrowser's item
				// state is not changed.
				sb.AbsoluteItemIdList = m_ShellBrowser.FolderIdList;
				return sb.InvokeContextMenuCommand(command);
			}
			finally
			{
				if (sb != null) sb.Dispose();
			}
		}

		/// <summary>
		/// This method performs some default key processing: Backspace navigates up, Alt+Enter shows the properties, F2 starts renaming.
		/// </summary>
		/// <param name="e"></param>
		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown(e);
			Keys key = e.KeyCode;
			if (key == Keys.Back)
			{
				GoUp();
				e.Handled = true;
				return;
			}

			if (key == Keys.Return)
			{
				if (ModifierKeys == Keys.Alt)
				{
					this.InvokeCommandOnSelected(ShellCommand.Properties);
					e.Handled = true;
				}
				return;
			}

			if (key == Keys.F2)
			{
				int focus = SelectedIndex;
				if (focus >= 0)
				{
					// The returned edit control handle drives InEditMode until the end-of-edit
					// notification clears it.
					inPlaceEditHandle = NativeMethods.ByteSizeFormat.SendListViewMessage(handle, ListViewMessage.EditLabel, (IntPtr)focus, IntPtr.Zero);
					e.Handled = true;
				}
			}
		}

		protected override void OnKeyUp(KeyEventArgs e)
		{
			base.OnKeyUp(e);

			if (e.KeyCode == Keys.F5)
			{
				this.FullRefresh();
				// The control refreshes itself first and then asks the connector to refresh the
				// other connected controls.
				if (this.ShellControlConnector != null)
					this.ShellControlConnector.SmartRefreshControls(this);
				e.Handled = true;
			}
		}

		/// <summary>
		/// This method selects all items in the listview.
		/// </summary>
		public void SelectAll()
		{
			SelectItem(-2);
		}

		/// <summary>
		/// This method deselects all items in the ListView.
		/// </summary>
		public void DeselectAll()
		{
			if (m_ShellView == null)
				return;
			m_ShellView.SelectItem(IntPtr.Zero, SelectionFlags.DeselectOthers);
		}

		/// <summary>
		/// Creates a new directory in the current folder.
		/// </summary>
		/// <param name="p_Name">The name of the directory to create. If empty, the default name for new folders is used.</param>
		/// <param name="p_EditMode">If set to true, item is put into edit mode after creation, e.g. the user can edit the name of the folder.</param>
		/// <returns></returns>
		[Description("Creates a new directory in the current folder.")]
		public bool CreateDir(string p_Name, bool p_EditMode)
		{
			// A null name throws NullReferenceException here. Only an empty name is replaced by
			// the default name.
			if (p_Name.Length <= 0)
				p_Name = ShellStrings.DefaultNewFolderName();

			string path = ShellPathHelper.Combine(Path, p_Name);
			// A failed create is accepted when the directory already exists. The method still
			// returns false in that case but sends the change notification and starts editing.
			bool woe = OleDragHelper.CreateDirectory(path, ShowErrorMessages);
			if (woe == false)
			{
				if (ShellFileHelper.DirectoryExists(path) == false)
					return woe;
			}

			// The shell change notification lets other views of this folder pick up the new
			// directory.
			ShellChangeNotifier.SendChangeNotify(NotificationEvents.MKDIR, path);
			if (p_EditMode)
			{
				// Selection and editing of the new folder happen after the asynchronous part of
				// the refresh, in FinishRefreshThreaded.
				m_OldSelectedPath = path;
				m_StartEditing = true;
				SmartRefresh();
			}

			return woe;
		}

		/// <summary>
		/// Determines if the given shell column id is available for the current folder.
		/// </summary>
		/// <param name="pColKey">The column id to check.</param>
		/// <returns>True if column is available.</returns>
		public bool IsColumnAvailable(SHCOLUMNID pColKey)
		{
			// Before Vista no column is reported as available.
			if (ShellBrowserBase.IsVistaOrLater == false)
				return false;
			else
				return this.AllColumns.Contains(pColKey);
		}

		/// <summary>
		/// Resizes the view window to the size of the control.
		/// </summary>
		/// <param name="e"></param>
		protected override void OnResize(EventArgs e)
		{
			int padding = 0;
			NativeMethods.ByteSizeFormat.SetWindowPos(viewHandle, IntPtr.Zero, padding, padding, Width - padding, Height - padding, 0x14); // SWP_NOZORDER | SWP_NOACTIVATE
			base.OnResize(e);
		}

		/// <summary>
		/// Handles CmdKeys and forwardes them to the native listview.
		/// </summary>
		/// <param name="msg"></param>
		/// <param name="keyData"></param>
		/// <returns></returns>
		protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
		{
			// Shift is stripped so that Shift+arrow range selection is forwarded to the list view
			// as well.
			Keys key = keyData & ~Keys.Shift;

			switch (key)
			{
				case Keys.Left:
				case Keys.Right:
				case Keys.Up:
				case Keys.Down:
				case Keys.Return:
					{
						bool handled = true;
						// While a label is being edited, navigation keys go to the edit control
						// instead of the list view.
						if (InEditMode)
						{
							if (inPlaceEditHandle != IntPtr.Zero)
								NativeMethods.ByteSizeFormat.SendMessage(inPlaceEditHandle, msg.Msg, msg.WParam, msg.LParam);
						}
						else if (key != Keys.Return)
						{
							NativeMethods.ByteSizeFormat.SendMessage(handle, msg.Msg, msg.WParam, msg.LParam);
						}
						else if ((keyData & Keys.Alt) != Keys.Alt)
						{
							this.InvokeCommandOnSelected(ShellCommand.Default);
						}
						else
							handled = false;

						if (handled)
							return true;
						break;
					}
			}
			// Only Delete without modifiers matches here. In edit mode it deletes text instead of
			// items.
			if (keyData == Keys.Delete)
			{
				if (this.InEditMode)
				{
					if (inPlaceEditHandle != IntPtr.Zero)
						NativeMethods.ByteSizeFormat.SendMessage(inPlaceEditHandle, msg.Msg, msg.WParam, msg.LParam);
				}
				else
				{
					this.InvokeCommandOnSelected(ShellCommand.Delete);
				}
				return true;
			}
			if ((keyData & Keys.Control) == Keys.Control)
			{
				key = keyData & ~Keys.Control;
				switch (key)
				{
					case Keys.A: this.SelectAll(); return true;
					case Keys.C:
						// While editing, Ctrl+C is left to the edit control so it copies text
						// rather than files.
						if (this.InEditMode == false)
						{ this.InvokeCommandOnSelected(ShellCommand.Copy); return true; }
						break;
					case Keys.V: this.InvokeCommandOnFolder(ShellCommand.Paste); return true;
					case Keys.X: this.InvokeCommandOnSelected(ShellCommand.Cut); return true;
				}
			}
			if ((keyData & Keys.Alt) == Keys.Alt)
			{
				key = keyData & ~Keys.Alt;
				if (key == Keys.Return)
				{
					this.InvokeCommandOnSelected(ShellCommand.Properties);
					return true;
				}
			}
			return base.ProcessCmdKey(ref msg, keyData);
		}

		/// <summary>
		/// Sets the focus to the native listview when the control is entered.
		/// </summary>
		/// <param name="e"></param>
		protected override void OnEnter(EventArgs e)
		{
			// Focus is passed on to the native list view, which handles keyboard input.
			NativeMethods.ByteSizeFormat.SetFocus(handle);
			base.OnEnter(e);
		}

		/// <summary>
		/// Gets or sets if the View has focus.
		/// Setting to true will result in focusing.
		/// </summary>
		public bool Focused
		{
			get
			{
				// This is true when the focus is on this control or any window inside it, such as
				// the list view or an edit control.
				return NativeMethods.ByteSizeFormat.IsChild(base.Handle, NativeMethods.ByteSizeFormat.GetFocus());
			}
			set
			{
				// Setting the property to false does nothing.
				if (value)
					NativeMethods.ByteSizeFormat.SetFocus(handle);
			}
		}

		internal IntPtr GetViewWindowHandle()
		{
			return viewHandle;
		}

		internal IntPtr GetListViewHandle()
		{
			return handle;
		}

		/// <summary>
		/// Raises the MouseDoubleClick event.
		/// </summary>
		/// <param name="e"></param>
		protected override void OnMouseDoubleClick(MouseEventArgs e)
		{
			base.OnMouseDoubleClick(e);
		}

		public void Refresh(RefreshLevel pLevel)
		{
			Refresh(pLevel, null);
		}

		public void Refresh(RefreshLevel pLevel, ItemIdList pItemIdList)
		{
			// Only levels 0 and 1 cause a refresh. The uint cast also turns negative levels into
			// large values, which are ignored. pItemIdList is not used.
			if ((uint)pLevel <= 1u)
				FullRefresh();
		}

		/// <summary>
		/// Perform a complete refresh of all contents
		/// </summary>
		public virtual void FullRefresh()
		{
			if (!IsInitialized && !DesignMode)
				return;
			// This guards against re-entry while the view is being replaced. Callbacks inside this
			// method can call FullRefresh again; the error path clears it before going up.
			if (m_InRefresh)
				return;

			m_InRefresh = true;

			try
			{
				ShellItemFilter f = ContentFilter;
				f.ApplyTo(m_ShellBrowser);
				if (this.Handle == IntPtr.Zero)
					return;

				OnBeforeFullRefresh();

				// preserve the focus over this operation
				bool hasFocus = Focused;
				IFolderViewObject oldShellView = m_ShellView;

				Guid theView = NativeMethods.IID_IShellView;
				object comObject;
				try
				{
					// A fresh movable global memory block backs a new stream on every refresh.
					// GetViewStateStream later hands this stream to the view, and the stream owns
					// and frees the block.
					Marshal.ThrowExceptionForHR(NativeMethods.ByteSizeFormat.CreateStreamOnHGlobal(NativeMethods.ByteSizeFormat.GlobalAlloc(258u, UIntPtr.Zero), true, out m_ViewStateStream)); // GHND
					Marshal.ThrowExceptionForHR(m_ShellBrowser.GetShellFolder().CreateViewObject(this.Handle, ref theView, out comObject));
				}
				catch (Exception ex)
				{
					// Only COM and bad-image failures are reported and answered by moving to the
					// parent folder. Every other exception propagates.
					if (!(ex is COMException) && !(ex is BadImageFormatException))
						throw;

					if (ShowErrorMessages)
					{
						string errtitle = NativeMethods.LoadResourceString(ShellResourceId.ErrorCaption);
						MessageBox.Show(ex.Message, errtitle != null ? errtitle : Resources.ErrorCaption(), MessageBoxButtons.OK, MessageBoxIcon.Error);
					}
					m_InRefresh = false;
					GoUp();
					return;
				}

				// From here on m_ShellView already refers to the new view, while oldShellView
				// stays alive until the new window exists. Creating the new window with the old
				// view as its predecessor lets the view take over settings from it.
				m_ShellView = comObject as IFolderViewObject;

				//inject flags
				m_Flags |= FolderFlags.NoClientEdge;
				m_Flags |= FolderFlags.ExtendedTiles;
				if (this.Transparent)
					m_Flags |= FolderFlags.Transparent;

				if (ShellBrowserBase.IsVistaOrLater)
					m_Flags |= FolderFlags.AutoArrange;

				m_Flags |= FolderFlags.NoHeaderInAllViews;

				m_FolderSettings.Flags = m_Flags;
				m_FolderSettings.ViewMode = View;
				int padding = 0;
				RECT viewRECT = new RECT(padding, padding, this.Width - padding, this.Height - padding);
				viewHandle = IntPtr.Zero;
				IShellBrowserWindow browser = this;
				// Items must be emptied before the view window is created. During creation the
				// view calls IncludeObject, which refills Items and takes each item's index from
				// Items.Count.
				Items.Clear();
				IntPtr oldViewHandle = viewHandle;

				int result = 0;
				try
				{
					// CreateViewWindow3 is used when the view offers it, because ForceViewMode and
					// ForceFolderFlags make the view honour View and m_Flags. Otherwise the plain
					// call passes them through m_FolderSettings.
					IShellViewWindowExtended extendedView = m_ShellView as IShellViewWindowExtended;
					if (extendedView == null)
						result = m_ShellView.CreateViewWindow(oldShellView, ref m_FolderSettings, browser, ref viewRECT, ref viewHandle);
					else
					{
						ShellViewKind kind = ShellViewKind.ForceViewMode | ShellViewKind.ForceFolderFlags;
						uint hwndView = 0;
						result = extendedView.CreateViewWindow3(browser, oldShellView, kind, m_Flags, m_Flags, (int)View, 0, ref viewRECT, out hwndView);
						viewHandle = new IntPtr((long)hwndView);
					}
					Marshal.ThrowExceptionForHR(result);
				}
				catch (System.IO.FileNotFoundException ex3)
				{
					// These two specific failures end the refresh quietly, with no message and no
					// move to the parent folder. All other exceptions of these types are rethrown.
					if (ex3.Message.Contains("HRESULT: 0x80070015"))
						return;
					throw;
				}
				catch (COMException ex2)
				{
					if (ex2.ErrorCode == -2147023673)	// 0x800704C7
						return;
					throw;
				}
				catch (SystemException ex)
				{
					if (!(ex is BadImageFormatException) && !(ex is UnauthorizedAccessException))
						throw;

					if (ShowErrorMessages)
					{
						string errtitle = NativeMethods.LoadResourceString(ShellResourceId.ErrorCaption);
						MessageBox.Show(ex.Message, errtitle != null ? errtitle : Resources.ErrorCaption(), MessageBoxButtons.OK, MessageBoxIcon.Error);
					}
					m_InRefresh = false;
					GoUp();
					return;
				}

				m_ShellView.UIActivate(1);

				IntPtr lastSubClassedWindow = handle;
				// The list view is located by its window class under the view window. If the view
				// hosts no such child, handle becomes IntPtr.Zero and the list-view calls in this
				// class act on no window.
				handle = NativeMethods.ByteSizeFormat.FindWindowEx(viewHandle, IntPtr.Zero, "SysListView32", IntPtr.Zero);

				// The NativeWindow wrappers are reattached only when the window handles changed.
				// ShellViewWindow watches label-edit notifications, which InEditMode depends on.
				if (oldViewHandle != viewHandle)
				{
					if (vlist == null)
						vlist = new ShellViewWindow(this);
					else
						vlist.DestroyHandle();
					vlist.AssignHandle(viewHandle);
				}
				if (lastSubClassedWindow != handle)
				{
					if (lstv == null)
						lstv = new ListViewWindow(this);
					else
						lstv.DestroyHandle();
					lstv.AssignHandle(handle);
				}

				// A newly created list view starts with default colours, so the text colour has to
				// be sent again after every refresh. ColorTranslator.ToWin32 produces the COLORREF
				// layout the list view expects.
				if (m_TextColor.HasValue)
				{
					int color = ColorTranslator.ToWin32(m_TextColor.Value);
					NativeMethods.ByteSizeFormat.SendListViewMessage(handle, ListViewMessage.SetTextColor, IntPtr.Zero, (IntPtr)color);
				}

				OnPathChanged();

				if (hasFocus)
					NativeMethods.ByteSizeFormat.SetFocus(handle);

				// The old view is destroyed only after the new one has been created and activated.
				// The control therefore never shows an empty area, and the old view stays
				// available to CreateViewWindow.
				if (oldShellView != null)
					oldShellView.DestroyViewWindow();

				try
				{
					m_FolderView = (IFolderView)m_ShellView;
					// Populated, reselection of m_OldSelectedPath and the start of in-place
					// editing are deferred to FinishRefreshThreaded through the worker pool
					// instead of running inline. The pool call is keyed by m_HandleId.
					WorkerThreadPool.Instance.QueueUserWorkItem(new WaitCallback(FinishRefreshThreaded), null, m_HandleId, 400);
				}
				catch (InvalidCastException)
				{
				}

				// The icon size and check flags need the live IFolderView2, so they can only be
				// applied after the view exists.
				if (View == FolderViewMode.Thumbnail)
					ApplyViewIconSize();
				ApplyCurrentFolderFlags();
			}
			finally
			{
				m_InRefresh = false;
			}
		}

		private void FinishRefreshThreaded(object state)
		{
			FinishRefreshThreaded();
		}

		private void FinishRefreshThreaded()
		{
			// Calls from the worker pool are marshalled onto the UI thread.
			// InvalidOperationException is swallowed because the handle can be destroyed between
			// the checks and Invoke.
			if (this.InvokeRequired && this.IsHandleCreated)
			{
				if (this.Disposing == false)
				{
					if (IsDisposed == false)
					{
						try
						{
							this.Invoke(new MethodInvoker(FinishRefreshThreaded));
						}
						catch (InvalidOperationException)
						{
						}
						return;
					}
				}
			}

			this.OnPopulated();
			// After GoUp, m_OldSelectedPath holds the folder that was just left, so it is selected
			// inside its parent. After CreateDir it holds the new folder.
			if (!string.IsNullOrEmpty(m_OldSelectedPath))
			{
				int index = this.IndexOf(m_OldSelectedPath);
				if (index >= 0)
					this.SelectItem(index);
			}

			// The flag is cleared only after the editor was started. This makes the edit begin
			// once per CreateDir, not on every later refresh.
			if (m_StartEditing)
			{
				FocusTheInPlaceEditor();
				m_StartEditing = false;
			}
		}

		/// <summary>
		/// Performs a soft refresh, which for this control is a full refresh.
		/// </summary>
		public void SmartRefresh()
		{
			FullRefresh();
		}

		/// <summary>
		/// A concrete implementation of the IShellChangeRecvr.FolderChanged method.
		/// </summary>
		/// <param name="p_ItemIdList">The pidl of the folder to display.</param>
		public void FolderChanged(ItemIdList p_ItemIdList)
		{
			if (p_ItemIdList == null)
				return;
			if (p_ItemIdList.IsInvalid)
				return;

			// On Windows 7 and later the desktop is opened through its default command instead of
			// being listed. The control's folder stays unchanged.
			if (ShellBrowserBase.IsWindows7OrLater)
			{
				if (p_ItemIdList.Caption.Equals(ShellStrings.DesktopCaption(), StringComparison.CurrentCultureIgnoreCase))
				{
					InformPathChanged();
					using (ShellBrowser sbr = new ShellBrowser(p_ItemIdList))
						sbr.InvokeContextMenuCommand("default");
					return;
				}
			}
			m_ShellBrowser.FolderIdList = p_ItemIdList;
			// The remembered selection belongs to the previous folder, so it is cleared to avoid
			// reselecting a stale path.
			m_OldSelectedPath = string.Empty;
			InformPathChanged();
			FullRefresh();
		}

		/// <summary>
		/// A concrete implementation of the IShellChangeRecvr.SelectedFileChange method.
		/// </summary>
		/// <param name="p_ItemIdList">The pidl of the file that have been selected.</param>
		public void SelectedFileChange(ItemIdList p_ItemIdList)
		{
		}

		/// <summary>
		/// This method performs 'Up' navigation within the listview.
		/// </summary>
		public bool GoUp()
		{
			ShellFolder sf = m_ShellBrowser.SpecialFolder;
			// At the desktop there is no parent, so nothing changes and false is returned.
			if (sf == ShellFolder.Desktop)
				return false;

			// The folder being left is remembered so that FinishRefreshThreaded selects it in the
			// parent.
			m_OldSelectedPath = m_ShellBrowser.Folder;
			m_ShellBrowser.SelectParent();
			InformPathChanged();
			FullRefresh();
			return true;
		}

		/// <summary>
		/// This flag determines whether the control has been initialized.
		/// </summary>
		private bool m_Initialized;
		private System.Timers.Timer _Timer = null;

		/// <summary>
		/// Signals that initialization starts.
		/// </summary>
		public void BeginInit()
		{
			// IsInitialized becomes true only in OnHandleCreated. EndInit only raises Initialized.
			m_Initialized = false;
		}

		/// <summary>
		/// Called, when a handle is created for this control
		/// </summary>
		/// <param name="e"></param>
		protected override void OnHandleCreated(EventArgs e)
		{
			base.OnHandleCreated(e);
			m_Initialized = true;
			// The id is taken from the first handle only and keeps that value if the handle is
			// recreated.
			if (m_HandleId < 0)
				m_HandleId = (int)this.Handle;

			if (Enabled == true && Visible == true)
			{
				// Without a folder the control starts at the desktop. The view is built only while
				// the control is enabled and visible.
				if (m_ShellBrowser.GetShellFolder() == null)
					m_ShellBrowser.SpecialFolder = ShellFolder.Desktop;
				FullRefresh();
			}
		}

		/// <summary>
		/// Called, when all design time constraints are set and the control is about to run.
		/// </summary>
		public void EndInit()
		{
			if (Initialized != null)
				Initialized(this, new EventArgs());
		}

		/// <summary>
		/// Event that is raised when ShellList control has been initialized.
		/// </summary>
		public event EventHandler Initialized;

		[Browsable(false)]
		public bool IsInitialized
		{
			get
			{
				return m_Initialized;
			}
		}

		/// <summary>
		/// Part of the IOleWindow interface for obtaining the window handle.
		/// </summary>
		/// <param name="phwnd">Receives the handle of the control.</param>
		/// <returns>Returns S_OK in any case.</returns>
		public int GetWindow(out IntPtr phwnd)
		{
			phwnd = this.Handle;
			return 0;
		}

		/// <summary>
		/// Part of the IOleWindow interface (not used, returns S_OK).
		/// </summary>
		/// <param name="fEnterMode">Indicates whether to enable or disable context-sensitive help mode.</param>
		/// <returns>Returns S_OK in any case.</returns>
		public int ContextSensitiveHelp(bool fEnterMode)
		{
			return 0;
		}

		/// <summary>
		/// If set to true, the Windows Explorer context menu will be shown, if a right click event occurs.
		/// </summary>
		[Description("If set to true, the Windows Explorer context menu will be shown, if a right click event occurs.")]
		[DefaultValue(true)]
		[Category("Appearance")]
		public bool ShowContextMenu
		{
			get
			{
				return m_ShowContextMenu;
			}
			set
			{
				if (m_ShowContextMenu == value)
					return;
				m_ShowContextMenu = value;
				OnShowOptionChanged();
			}
		}

		/// <summary>
		/// If set to true, the Windows Explorer background context menu will be shown, if a right click event occurs.
		/// </summary>
		[Description("If set to true, the Windows Explorer background context menu will be shown, if a right click event occurs.")]
		[DefaultValue(true)]
		[Category("Appearance")]
		public bool ShowBackgroundContextMenu
		{
			get
			{
				return m_ShowBackgroundContextMenu;
			}
			set
			{
				if (m_ShowBackgroundContextMenu == value)
					return;
				m_ShowBackgroundContextMenu = value;
				OnShowOptionChanged();
			}
		}

		/// <summary>
		/// Contains diverse settings concerning the filtering of contents
		/// </summary>
		[Description("Contains diverse settings concerning the filtering of contents")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Category("ShellBrowser")]
		public ShellItemFilter ContentFilter
		{
			get
			{
				return this.m_ContentFilter;
			}
			set
			{
				this.m_ContentFilter = value;
			}
		}

		/// <summary>
		/// Is set to 'true', hidden elements will also be shown
		/// </summary>
		[Description("Is set to 'true', hidden elements will also be shown")]
		[DefaultValue(true)]
		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public bool ShowHidden
		{
			get
			{
				return ContentFilter.ShowHidden;
			}
			set
			{
				ContentFilter.ShowHidden = value;
			}
		}

		/// <summary>
		/// If set to 'false', the Network Neighbourhood will be hidden
		/// </summary>
		[Description("If set to 'false', the Network Neighbourhood will be hidden")]
		[DefaultValue(true)]
		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public bool ShowNetHood
		{
			get
			{
				return ContentFilter.ShowNethood;
			}
			set
			{
				ContentFilter.ShowNethood = value;
			}
		}

		/// <summary>
		/// If set to true, files will be shown in the control
		/// </summary>
		[Description("If set to true, files will be shown in the control")]
		[DefaultValue(true)]
		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public bool ShowFiles
		{
			get
			{
				return ContentFilter.ShowFiles;
			}
			set
			{
				ContentFilter.ShowFiles = value;
			}
		}

		/// <summary>
		/// Allow folders in the control.
		/// </summary>
		[DefaultValue(true)]
		[Description("Allow folders in the control.")]
		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public bool ShowFolders
		{
			get
			{
				return ContentFilter.ShowFolders;
			}
			set
			{
				ContentFilter.ShowFolders = value;
			}
		}

		/// <summary>
		/// If set to true, the recycle bin will be visible, otherwise hidden
		/// </summary>
		[Description("If set to true, the recycle bin will be visible, otherwise hidden")]
		[DefaultValue(true)]
		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public bool ShowRecycleBin
		{
			get
			{
				return ContentFilter.ShowRecycleBin;
			}
			set
			{
				ContentFilter.ShowRecycleBin = value;
			}
		}

		/// <summary>
		/// Use FileSystemOnly to specify, if only file system objects should be displayed.
		/// </summary>
		[Description("Use FileSystemOnly to specify, if only file system objects should be displayed.")]
		[DefaultValue(false)]
		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public bool FileSystemOnly
		{
			get
			{
				return ContentFilter.FileSystemOnly;
			}
			set
			{
				ContentFilter.FileSystemOnly = value;
			}
		}

		/// <summary>
		/// Allows you to filter objects by filename patterns. E.g. "*.png;*.jpg"
		/// </summary>
		[Description("Allows you to filter objects by filename patterns. E.g. '*.png;*.jpg'")]
		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public string Filter
		{
			get
			{
				return ContentFilter.FilePatternFilter;
			}
			set
			{
				ContentFilter.FilePatternFilter = value;
			}
		}

		/// <summary>
		/// Allows you to filter objects by regular expressions. Use this property within your code.
		/// </summary>
		[Description("Allows you to filter objects by regular expressions. Use this property within your code.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public Regex FilterRegex
		{
			get
			{
				return ContentFilter.FilterRegex;
			}
			set
			{
				ContentFilter.FilterRegex = value;
			}
		}

		/// <summary>
		/// This event is fired if a ShowOption was changed.
		/// </summary>
		[Description("This event is fired if a ShowOption was changed.")]
		public event EventHandler ShowOptionChanged;

		/// <summary>
		/// This event occurs if the user triggers the default command, e.g. double clicked on an item.
		/// </summary>
		[Category("ShellBrowser")]
		[Description("This event occurs if the user triggers the default command, e.g. double clicked on an item.")]
		public event EventHandler<InvokeCommandEventArgs> DefaultAction;

		/// <summary>
		/// method only used to overcome restrictions with the design environment
		/// </summary>
		/// <param name="p_Folder"></param>
		private void SetPath(string p_Folder)
		{
			this.Path = p_Folder;
		}

		/// <summary>
		/// method only used to overcome restrictions with the design environment
		/// </summary>
		/// <param name="p_Folder"></param>
		private void SetSpecialFolder(ShellFolder p_Folder)
		{
			if (p_Folder != ShellFolder.Invalid)
				this.SpecialFolder = p_Folder;
		}

		ContextMenuStrip contextmenustrip = null;

		/// <summary>
		/// Gets or sets the System.Windows.Forms.ContextMenuStrip associated with this control
		/// </summary>
		[Description("Gets or sets the System.Windows.Forms.ContextMenuStrip associated with this control")]
		[Category("Behavior")]
		[DefaultValue(null)]
		public ContextMenuStrip ContextMenuStrip
		{
			get
			{
				return this.contextmenustrip;
			}
			set
			{
				this.contextmenustrip = value;
			}
		}

		public new ContextMenu ContextMenu
		{
			get
			{
				return base.ContextMenu;
			}
			set
			{
				base.ContextMenu = value;
			}
		}

		internal void OnRenameItemSelected(object sender, EventArgs e)
		{
			int itemIndex = this.SelectedIndex;
			if (itemIndex >= 0)
				inPlaceEditHandle = NativeMethods.ByteSizeFormat.SendListViewMessage(handle, ListViewMessage.EditLabel, (IntPtr)itemIndex, IntPtr.Zero);
		}

		/// <summary>
		/// <p>Method that allows programmatically displaying the shell context menu at a given point, e.g. if the user performs a context menu request.</p>
		/// </summary>
		/// <param name="p">The coordinates of the context menu, e.g. Cursor.Position to create the menu at the mouse cursors location.</param>
		/// <returns>Usually the command that is performed on the selelected elements, e.g. "open", "delete", "properties" etc.</returns>
		public string DisplayContextMenu(Point p)
		{
			string result = string.Empty;
			if (ShowContextMenu == false)
				return result;
			if (SelCount == 0)
				return result;
			// The selection is captured before the menu runs. The copied browser carries it in
			// MultiObjects, so m_ShellBrowser's own selection is not changed.
			CysarenItemIdListCollection itemIdLists = GetSelectedItemIdLists();
			using (ShellBrowser sb = new ShellBrowser(this.m_ShellBrowser))
			{
				sb.MultiObjects.AddRange(itemIdLists);
				if (this.m_ShellBrowser.CanRename())
					this.m_ShellBrowser.RenameItemSelected += new EventHandler(OnRenameItemSelected);
				sb.BeforeShellCommand += new EventHandler<BeforeShellCommandEventArgs>(m_ShellBrowser_BeforeShellCommand);
				sb.RenameItemSelected += new EventHandler(OnRenameItemSelected);
				result = sb.DisplayContextMenuOnSelection(p, ContextMenuStrip, sb);
				sb.RenameItemSelected -= new EventHandler(OnRenameItemSelected);
			}
			if (ShellCommand.IsDelete(result))
				OnOperation(ShellOperation.Delete | ShellOperation.Remove, new PathCollection(this.SelectedFiles), null);
			if (ShellCommand.IsPaste(result))
				OnOperation(ShellOperation.Paste | ShellOperation.Add, new PathCollection(System.Windows.Forms.Clipboard.GetFileDropList()), itemIdLists[0].Path);
			if (ShellCommand.IsCut(result))
			{
				MarkSelectedItemsAsCut();
				OnOperation(ShellOperation.Cut, new PathCollection(itemIdLists), null);
			}

			return result;
		}

		void m_ShellBrowser_BeforeShellCommand(object sender, BeforeShellCommandEventArgs e)
		{
			// Opening a single folder is redirected into navigation inside this control, and the
			// shell's own open is cancelled.
			if (ShellCommand.IsOpen(e.Verb) && e.Items.Count == 1 && e.Items[0].IsFolder)
			{
				InvokeCommandOnSelected(e.Verb);
				e.Cancel = true;
			}
		}

		/// <summary>
		/// Performs event notification on an operation, which was successful (e.g. Move, Paste, Cut, Delete, Remove)
		/// </summary>
		/// <param name="p_Operation">The operation, e.g. 'Cut'.</param>
		/// <param name="p_Paths">The paths of the file system objects that were affected. Note: In case of a cut operation you can determine the file(s) or folder(s) that were cut out but you can't determine the place where it was moved (the new path(s)).</param>
		/// <param name="p_Destination">The destination path in case of moving an object.</param>
		protected void OnOperation(ShellOperation p_Operation, PathCollection p_Paths, string p_Destination)
		{
			// No event is raised for null or empty path collections.
			if (p_Paths == null)
				return;
			if (p_Paths.Count == 0)
				return;

			if (this.OperationPerformed != null)
				this.OperationPerformed(this, new OperationEventArgs(this, p_Operation, p_Paths, p_Destination));

			// Only operations with one of the bits in 0x282 make connected controls refresh.
			if ((0x282 & (int)p_Operation) > 0)
			{
				if (this.ShellControlConnector != null)
					this.ShellControlConnector.SmartRefreshControls(this);
			}
		}

		private void OnShowOptionChanged()
		{
			if (this.ShowOptionChanged != null)
				this.ShowOptionChanged(this, new EventArgs());
		}

		private ShellBrowser GetShellBrowser()
		{
			return m_ShellBrowser;
		}

		/// <summary>
		/// Returns true if the object name matches the regular expression filter or if no such filter is set.
		/// </summary>
		protected bool FilterMatch(string p_ObjectName)
		{
			// Without a regular expression every name matches.
			if (ContentFilter.FilterRegex == null)
				return true;
			return ContentFilter.FilterRegex.Match(p_ObjectName).Success;
		}

		/// <summary>
		/// Determines whether the given object is shown in the view.
		/// </summary>
		protected virtual bool IncludeObjectInList(ItemIdList p_ItemIdList)
		{
			return ContentFilter.IsIncluded(p_ItemIdList);
		}

		#region IShellListCallback members

		/// <summary>
		/// Is invoked if the user triggers the default command, e.g. doubleclicks an item. 
		/// </summary>
		int IShellListCallback.OnDefaultCommand(IntPtr ppshv)
		{
			if (DesignMode)
				return 0;

			// A DefaultAction handler can set InvocationProcessed to suppress the built-in default
			// command.
			if (this.DefaultAction != null)
			{
				InvokeCommandEventArgs ice = new InvokeCommandEventArgs(ShellCommand.Default);
				this.DefaultAction(this, ice);
				if (ice.InvocationProcessed)
					return 0;
			}
			this.InvokeCommandOnSelected(ShellCommand.Default);
			return 0;
		}

		/// <summary>
		/// Decides whether an object is included in the view.
		/// </summary>
		int IShellListCallback.IncludeObject(IntPtr ppshv, IntPtr pidl)
		{
			// 1 excludes the object and 0 includes it. The object is included only when the filter
			// accepts it and no AddItem handler clears CanAdd.
			int result = 1;

			// The pidl is copied because the view keeps ownership of the pointer it passes in.
			ItemIdList pItemIdList = new ItemIdList(ItemIdList.CopyItemIdList(pidl));
			bool include = this.IncludeObjectInList(pItemIdList);
			if (include)
			{
				// The index is the position in Items, so it follows the order in which objects
				// were accepted.
				ShellSystemListItem item = new ShellSystemListItem(this, pItemIdList, this.Items.Count);
				AddSystemListItemEventArgs e = new AddSystemListItemEventArgs(item);
				this.OnAddItem(e);
				if (e.CanAdd)
				{
					this.Items.Add(item);
					result = 0;
				}
			}
			return result;
		}

		/// <summary>
		/// Is invoked if the state of the view changes.
		/// </summary>
		int IShellListCallback.OnStateChange(IntPtr ppshv, uint uChange)
		{
			if (uChange == 2) // CDBOSC_SELCHANGE
			{
				// Selection changes within 100 ms of the last handled one are dropped. For
				// example, last = 1000 and now = 1050 gives 50 and is ignored. The int subtraction
				// stays correct when Environment.TickCount wraps to negative values.
				if (Environment.TickCount - m_LastSelectionChange > 100)
				{
					ShellSystemListItem selitem = Selected;
					if (selitem != null)
						m_OldSelectedPath = selitem.FullPath;
					OnSelectionChanged();
					m_LastSelectionChange = Environment.TickCount;
					// The connector learns of the new selection 300 ms later, on the UI thread,
					// through _Timer_Elapsed.
					_Timer.Start();
				}
			}
			return 0;
		}

		#endregion

		#region IShellListExtendedCallback members

		int IShellListExtendedCallback.OnDefaultCommand(IntPtr ppshv)
		{
			return ((IShellListCallback)this).OnDefaultCommand(ppshv);
		}

		int IShellListExtendedCallback.IncludeObject(IntPtr ppshv, IntPtr pidl)
		{
			return ((IShellListCallback)this).IncludeObject(ppshv, pidl);
		}

		int IShellListExtendedCallback.OnStateChange(IntPtr ppshv, uint uChange)
		{
			return ((IShellListCallback)this).OnStateChange(ppshv, uChange);
		}

		int IShellListExtendedCallback.Notify(IntPtr ppshv, uint dwNotifyType)
		{
			uint viewMode = 0;
			// Only this notification type re-reads the view mode. m_View is written directly,
			// without FullRefresh or ViewChanged, so View follows mode changes made inside the
			// shell view.
			if (dwNotifyType == 1)
			{
				IFolderView folderView = (IFolderView)Marshal.GetTypedObjectForIUnknown(ppshv, typeof(IFolderView));
				if (folderView != null)
				{
					if (folderView.GetCurrentViewMode(ref viewMode) == 0)
						this.m_View = (FolderViewMode)viewMode;
				}
			}
			return 0;
		}

		/// <summary>
		/// Occurs when the view mode has been changed.
		/// </summary>
		public event EventHandler ViewChanged;

		private void RaiseViewChanged()
		{
			if (ViewChanged != null)
				ViewChanged(this, new EventArgs());
		}

		/// <summary>
		/// Queries the text to be displayed for the default command item in the context menu.
		/// </summary>
		int IShellListExtendedCallback.GetDefaultMenuText(IntPtr ppshv, string pszText, int cchMax)
		{
			pszText = "\0\0";
			return 0;
		}

		/// <summary>
		/// Gets the view flags of the underlying shell folder view.
		/// </summary>
		int IShellListExtendedCallback.GetViewFlags(ref uint pdwFlags)
		{
			pdwFlags = 1;
			return 0;
		}

		#endregion

		#region IShellBrowserWindow members

		int IShellBrowserWindow.InsertMenusSB(IntPtr pIntPtrShared, ref IntPtr lpMenuWidths)
		{
			return 0;
		}

		int IShellBrowserWindow.SetMenuSB(IntPtr pIntPtrShared, IntPtr holemenuRes, IntPtr pIntPtrActiveObject)
		{
			return 0;
		}

		int IShellBrowserWindow.RemoveMenusSB(IntPtr pIntPtrShared)
		{
			return 0;
		}

		int IShellBrowserWindow.SetStatusTextSB(string pszStatusText)
		{
			return 0;
		}

		int IShellBrowserWindow.EnableModelessSB(bool fEnable)
		{
			return 0;
		}

		int IShellBrowserWindow.TranslateAcceleratorSB(IntPtr pmsg, short wID)
		{
			return 0;
		}

		int IShellBrowserWindow.BrowseObject(IntPtr pidl, uint wFlags)
		{
			return 0;
		}

		/// <summary>
		/// Returns the view-state stream that was created for the current view.
		/// </summary>
		int IShellBrowserWindow.GetViewStateStream(uint grfMode, out System.Runtime.InteropServices.ComTypes.IStream ppStrm)
		{
			// The view receives the stream created by the last FullRefresh.
			ppStrm = m_ViewStateStream;
			return 0;
		}

		int IShellBrowserWindow.GetControlWindow(uint id, out IntPtr lpIntPtr)
		{
			lpIntPtr = IntPtr.Zero;
			return 0;
		}

		int IShellBrowserWindow.SendControlMsg(uint id, uint uMsg, uint wParam, uint lParam, ref long pret)
		{
			return 0;
		}

		/// <summary>
		/// Returns the currently active shell view.
		/// </summary>
		int IShellBrowserWindow.QueryActiveShellView(ref IFolderViewObject ppshv)
		{
			// This is null before the first successful refresh.
			ppshv = this.m_ShellView;
			return 0;
		}

		int IShellBrowserWindow.OnViewWindowActive(IFolderViewObject ppshv)
		{
			return 0;
		}

		int IShellBrowserWindow.SetToolbarItems(IntPtr lpButtons, uint nButtons, uint uFlags)
		{
			return 0;
		}

		#endregion

		#region In-Place editing

		protected bool InEditMode
		{
			get
			{
				return inPlaceEditHandle != IntPtr.Zero;
			}
		}

		internal void ClearEditHandle()
		{
			this.inPlaceEditHandle = IntPtr.Zero;
		}

		/// <summary>
		/// The edit control is queried here because an edit can also start from a user click, not
		/// only from F2 or the rename command.
		/// </summary>
		internal void BeginEditHandle()
		{
			this.inPlaceEditHandle = NativeMethods.ByteSizeFormat.SendMessage(lstv.Handle, 0x1018, IntPtr.Zero, IntPtr.Zero); // LVM_GETEDITCONTROL
		}

		private void FocusTheInPlaceEditor()
		{
			// A simulated F2 key-down goes through OnKeyDown. That starts the label edit on
			// SelectedIndex, which FinishRefreshThreaded has just selected.
			this.Focused = true;
			NativeMethods.ByteSizeFormat.SendMessage(this.Handle, 0x100, new IntPtr(0x71), IntPtr.Zero); // WM_KEYDOWN, VK_F2
		}

		#endregion

		IFolderViewObject IShellViewProvider.GetShellView()
		{
			return GetActiveView();
		}

		/// <summary>
		/// A native window wrapper class for capturing window messages from the FolderView.
		/// </summary>
		internal class ShellViewWindow : NativeWindow
		{
			private const int WM_NOTIFY = 0x4E;

			private ShellSystemList m_Owner;

			public ShellViewWindow(ShellSystemList owner)
			{
				m_Owner = owner;
			}

			protected override void WndProc(ref Message m)
			{
				if (m.Msg == WM_NOTIFY)
				{
					// Label edit begin and end keep inPlaceEditHandle current, and InEditMode and
					// key routing rely on it. The base call always runs, so the view still
					// receives every notification.
					ShellNotifyHeader code = (ShellNotifyHeader)((ShellNotifyWrapper)Marshal.PtrToStructure(m.LParam, typeof(ShellNotifyWrapper))).Code;
					if (code == ShellNotifyHeader.EndLabelEdit)
						m_Owner.ClearEditHandle();
					else if (code == ShellNotifyHeader.BeginLabelEdit)
						m_Owner.BeginEditHandle();
				}
				base.WndProc(ref m);
			}
		}

		internal class ListViewWindow : NativeWindow
		{
			private ShellSystemList m_Owner;

			public ListViewWindow(ShellSystemList owner)
			{
				m_Owner = owner;
			}
		}
	}
}
