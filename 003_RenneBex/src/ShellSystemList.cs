/*
 * Hosts a shell folder view inside a Windows Forms control. The control acts as the shell browser
 * and common-dialog browser for a view object that the current folder creates, and it builds that
 * view again on every FullRefresh. Navigation setters and commands change the folder held by an
 * internal ShellBrowser, tell a connected ShellControlConnector, then call FullRefresh.
 * FullRefresh creates the view window, attaches subclasses to its host and list-view windows, and
 * queues a delayed populate step that restores the selection and label editing. The shell calls
 * back into IncludeObject to filter and collect items, and into OnStateChange to report selection
 * changes, which are debounced and later passed to the connector by a timer. No view is built
 * until the handle exists, because OnHandleCreated is the only place that marks the control
 * initialized.
 */
using System;
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Threading;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Reflection;
using RenneBex;
using RenneBex.IO;
using System.Drawing;
using RenneBex.Com;
using HWND = System.IntPtr;
using BOOL = System.Boolean;
namespace RenneBex
{
	/** \defgroup ShellControls   Shell Controls
	 * These are .NET specific components and controls.
	 */
	#region ShellSystemList

	/** \ingroup ShellControls
	 * \brief  SystemShellView is a .NET control that provides an implementation of the shell listview (now: ExplorerBrowser).
	 * \Deprecated  use ExplorerBrowser instead
	 */
	[ToolboxItem( false )]
	[Obsolete( "Use ExplorerBrowser instead" )]
	public class ShellSystemList : Control, IOleWindow, IShellBrowser, IShellControl, IShellControlConnectorTarget, ISupportInitialize, ISupportInitializeNotification, ICommDlgBrowser, ICommDlgBrowser2, IShellViewProvider
	{
		//--------------------------------------------------------------------------------
		#region Fields
		private const int SELECTED_ITEM_CHANGE_DELAY = 0;
		private const int HERE_GOES_A_KEY = 1;
		private const string SYS_LISTVIEW32 = "SysListView32";
		private const uint SHOW_FILE_EXT = ( 0x00000002 );
		private const uint SHOW_LARGE_ICON = ( 0x00000100 );
		private const uint CDB2N_CONTEXTMENU_DONE = ( 0x00000001 );

		#region Private Fields
		/// <summary>
		/// Icon size passed to SetViewModeAndIconSize while View is Thumbnail; every other view
		/// mode passes -1 instead. No range check is made when it is assigned.
		/// </summary>
		private int m_iThumbnailSize = 96;
		private FolderViewMode m_eViewMode = FolderViewMode.Unknown;
		/// <summary>
		/// Flags handed to the view on each FullRefresh. FullRefresh ORs several flags into this
		/// field itself, so those flags stay set on every later refresh even if ViewFolderFlags is
		/// assigned without them.
		/// </summary>
		private FolderFlags m_eFolderFlags = FolderFlags.NoClientEdge;
		/// <summary>
		/// Current view object. FullRefresh replaces it, and it is null until the first view has
		/// been created, which DeselectAll, the SelectedItemIdList setter and the timer handler
		/// check for.
		/// </summary>
		private IShellView m_pShellView;
		/// <summary>
		/// The same view seen through IFolderView, set only after its window exists. GetItem,
		/// GetShellItem and ItemCount use it when it is set.
		/// </summary>
		private IFolderView m_pFolderView;
		/// <summary>
		/// A new stream is created on each FullRefresh and handed to the view through
		/// GetViewStateStream.
		/// </summary>
		private IStream m_pViewStateStream;
		private ContextMenuStrip m_pContextMenu;
		private Boolean m_bShowContextMenu = true;
		private Boolean m_bShowBackgroundContextMenu = true;
		private Boolean m_bRefreshing = false;
		/// <summary>
		/// Set only in OnHandleCreated and cleared by BeginInit. FullRefresh (outside design mode),
		/// ApplyView and ContentFilterChanged do nothing while it is false.
		/// </summary>
		private Boolean m_bInitialized = false;
		/// <summary>
		/// One-shot delay between an accepted selection change and the report to the connector. The
		/// constructor configures it to run on this control's thread.
		/// </summary>
		private System.Timers.Timer m_pChangeSelectionTimer = new System.Timers.Timer();
		/// <summary>
		/// Handle of the label-edit box while a rename is in progress, zero otherwise. InEditMode
		/// reads it, and ProcessCmdKey sends keys to this box while it is set.
		/// </summary>
		private IntPtr m_hWndNewEdit = IntPtr.Zero;
		/// <summary>
		/// Window returned by CreateViewWindow. OnResize keeps it filling the control, and it is
		/// the parent that receives the list view's notifications.
		/// </summary>
		private IntPtr m_hWndHost;
		/// <summary>
		/// SysListView32 child of the host, looked up again after each view creation.
		/// Selection-state queries, label editing and text colour messages go to this window.
		/// </summary>
		private IntPtr m_hWndListView;
		private ListViewMessageWindow m_pListViewWndProc;
		private HostWndProc m_pHostWndProc;
		ShellControlConnector m_pShellControlConnector;
		/// <summary>
		/// Shared browser that holds the current folder. GetItem and InvokeCommandOnSelected also
		/// change its current item as a side effect.
		/// </summary>
		private readonly ShellBrowser m_pShellBrowser = new ShellBrowser();

		/// <summary>
		/// Filled by IncludeObject while the view enumerates, and emptied before each new view
		/// window is created.
		/// </summary>
		private readonly ShellSystemListItemCollection m_pItems;
		private ShellItemFilter m_pContentFilter = new ShellItemFilter();

		/// <summary>
		/// Full path to select after the next populate. GoUp stores the folder being left,
		/// OnStateChange the selected item and CreateDir the new folder. FolderChanged clears it.
		/// </summary>
		private String m_sShellViewInitialPath = String.Empty;
		/// <summary>
		/// Key passed to the worker pool with the delayed populate. It is taken from the window
		/// handle value the first time a handle is created.
		/// </summary>
		private Int32 m_iWatchThreadId = -1;
		/// <summary>
		/// When set, FullRefresh sends it to each new list view as its text colour. Null sends
		/// nothing, so the new view keeps its own colour.
		/// </summary>
		private Color? m_iTextColor = null;
		private Boolean m_bTransparent = false;
		private EventHandler m_pBeforeFullRefresh;
		private EventHandler m_pPopulated;
		private EventHandler m_pPathChanged;
		private EventHandler<OperationEventArgs> m_pOperationPerformed;
		private EventHandler<AddSystemListItemEventArgs> m_pAddItem;
		private EventHandler m_pSelectionChanged;
		/// <summary>
		/// Makes the next delayed populate start label editing on the item that
		/// m_sShellViewInitialPath selected. It is cleared after use.
		/// </summary>
		private Boolean m_bEditModeForNextFullRefresh = false;
		/// <summary>
		/// Column wrappers created on first use: this one for the visible columns, m_pAllColumns
		/// for all columns. Both are Reset whenever a new view is created.
		/// </summary>
		private ShellViewColumns m_pColumns;
		private ShellViewColumns m_pAllColumns;
		private EventHandler m_pInitialized;
		private EventHandler m_pShowOptionChanged;
		private EventHandler<InvokeCommandEventArgs> m_pDefaultAction;
		#endregion

		#region COM Interfaces
		/// <summary>
		/// Settings passed by reference to CreateViewWindow. Its FolderFlags also back the
		/// CheckMode getter.
		/// </summary>
		private FolderSettings m_pFolderSetting;
		#endregion
		#endregion

		public ShellSystemList()
		{
			m_pItems = new ShellSystemListItemCollection( this );
			m_pShellBrowser.BeforeShellCommand += new EventHandler<BeforeShellCommandEventArgs>( HandleBeforeShellCommand );
			m_pContentFilter.ShellBrowser = GetShellBrowser();
			m_pContentFilter.FilterChanged += new EventHandler( ContentFilterChanged );
			// The timer's SynchronizingObject is this control, so Elapsed runs on the control's
			// thread and can use the window handles. The 300 ms interval is the wait between an
			// accepted selection change and the report to the connector.
			m_pChangeSelectionTimer = new System.Timers.Timer();
			m_pChangeSelectionTimer.Enabled = false;
			m_pChangeSelectionTimer.Interval = 300d;
			m_pChangeSelectionTimer.SynchronizingObject = this;
			m_pChangeSelectionTimer.Elapsed += new System.Timers.ElapsedEventHandler( ChangeSelectionTimerElapsed );
			Width = 400;
			Height = 300;
		}

		/// <summary>
		/// Stops itself first, so it runs once per accepted change. It reports the absolute
		/// ItemIdList of the lowest selected item to the connector, or null when nothing is
		/// selected. It does nothing when there is no connector or no view yet.
		/// </summary>
		private void ChangeSelectionTimerElapsed( object sender, System.Timers.ElapsedEventArgs e )
		{
			m_pChangeSelectionTimer.Stop();
			if ( m_pShellControlConnector == null )
				return;
			if ( m_pShellView == null )
				return;
			ShellSystemListItem pSelected = Selected;
			if ( pSelected != null && pSelected.AbsoluteItemIdList != null )
			{
				m_pShellControlConnector.SelectedFileChanged( this, Selected.AbsoluteItemIdList );
				return;
			}
			m_pShellControlConnector.SelectedFileChanged( this, null );
		}

		/// <summary>
		/// Ignored until the handle has been created. After that, a filter change rebuilds the view
		/// so IncludeObject runs again under the new filter, and then ShowOptionChanged is raised.
		/// </summary>
		private void ContentFilterChanged( object sender, EventArgs e )
		{
			if ( !m_bInitialized )
				return;
			FullRefresh();
			OnShowOptionChanged();
		}

		//--------------------------------------------------------------------------------
		#region Methods
		internal IFolderView GetFolderView()
		{
			return m_pFolderView;
		}
		internal IShellView GetShellView() { return m_pShellView; }


		#region Public Methods


		#region Public Properties

		[Category( "ShellBrowser" )]
		[Description( "Get or set the ItemIdList of the folder the component currently displays respectively the folder the component shall display." )]
		[DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
		public ItemIdList FolderIdList
		{
			get
			{
				return m_pShellBrowser.FolderIdList;
			}

			// Null or invalid lists are ignored without an error. A valid list moves the browser
			// there, tells the connector, then rebuilds the view.
			set
			{
				if ( value == null ) return;
				if ( value.IsInvalid ) return;
				m_pShellBrowser.FolderIdList = value;
				InformPathChanged();
				FullRefresh();
			}
		}

		[Description( "This property allows you to get or set the folder, which contents should be displayed." )]
		[Category( "ShellBrowser" )]
		public String Path
		{
			get
			{
				GetShellBrowser().CheckDesignTimeUsage( DesignMode );

				return m_pShellBrowser.Folder;
			}
			// At design time nothing changes. Setting the folder that is already shown, as judged
			// by PathCollection.SamePath, skips the refresh. A missing directory is reported
			// through ShowErrorMessage (not at design time), and no refresh takes place.
			set
			{
				if ( GetShellBrowser().CheckDesignTimeUsage( DesignMode ) ) return;

				if ( PathCollection.SamePath( m_pShellBrowser.Folder, value ) ) return;

				try
				{
					m_pShellBrowser.Folder = value;
					InformPathChanged();
					FullRefresh();
				}
				catch ( System.IO.DirectoryNotFoundException exception )
				{
					if ( !DesignMode ) ShellBrowser.ShowErrorMessage( exception.Message, ShowErrorMessages, exception );
				}
			}
		}

		[Description( "SpecialFolder allows you to set or get the type of the currently listed folder." )]
		[DefaultValue( ShellFolder.Drives )]
		[Category( "ShellBrowser" )]
		public ShellFolder SpecialFolder
		{
			get
			{
				return m_pShellBrowser.SpecialFolder;
			}
			set
			{
				// FileSystem is rejected, and when FolderIdList already is the requested special
				// folder nothing happens. An ArgumentException from the browser is swallowed, so a
				// value the browser refuses leaves the current folder in place.
				if ( GetShellBrowser().CheckDesignTimeUsage( DesignMode ) || value == ShellFolder.FileSystem ) return;
				if ( FolderIdList.IsSpecialFolder( value ) )
					return;
				try
				{
					m_pShellBrowser.SpecialFolder = value;
					InformPathChanged();
					FullRefresh();
				}
				catch ( System.ArgumentException ) { }
			}
		}

		[Category( "ShellBrowser" )]
		[Description( "Connects this control to a ShellControlConnector component, which allows to synchronize several shell controls." )]
		[DefaultValue( null )]
		public ShellControlConnector ShellControlConnector
		{
			get
			{
				return m_pShellControlConnector;
			}
			set
			{
				// Registration moves: the old connector deregisters this control before the new
				// one registers it. Assigning the same connector again does nothing.
				if ( m_pShellControlConnector == value ) return;
				ShellControlConnector priorConnector = m_pShellControlConnector;
				if ( priorConnector != null )
					m_pShellControlConnector.DeregisterShellControl( this );
				m_pShellControlConnector = value;
				if ( m_pShellControlConnector != null )
					m_pShellControlConnector.RegisterShellControl( this );
			}
		}

		[Description( "If set to true the ShellList component will show a MessageBox if an error occured otherwise the errors will only be logged to the Debug output." )]
		[DefaultValue( false )]
		[Category( "Appearance" )]
		public Boolean ShowErrorMessages
		{
			get { return m_pShellBrowser.ShowErrorMessages; }
			set
			{
				if ( m_pShellBrowser.ShowErrorMessages == value )
					return;
				m_pShellBrowser.ShowErrorMessages = value;
				OnShowOptionChanged();
			}
		}

		[Browsable( false )]
		public ShellSystemListItemCollection Items
		{
			get
			{
				return m_pItems;
			}
		}

		protected override CreateParams CreateParams
		{
			[System.Security.Permissions.SecurityPermission( System.Security.Permissions.SecurityAction.LinkDemand, Flags = System.Security.Permissions.SecurityPermissionFlag.UnmanagedCode )]
			get
			{
				CreateParams oCreateParams = base.CreateParams;

				// Clears one extended window style bit from the base parameters before the
				// control's window is created.
				oCreateParams.ExStyle &= ~( (int)0x00000200 );

				return oCreateParams;
			}
		}

		[Category( "ShellBrowser" )]
		[Description( "This property allows to set the different view modes of the windows explorer listview control. In comparison to the ShellListView the ShellSystemList provides a greater variety of possibilities." )]
		[DefaultValue( FolderViewMode.Unknown )]
		public FolderViewMode View
		{
			get { return m_eViewMode; }
			set
			{
				// Content view is accepted only on Windows 7 or later. Elsewhere the assignment is
				// dropped without an error and View keeps its value. An accepted change rebuilds
				// the view, which receives the mode through the folder settings, and then raises
				// ViewChanged.
				if ( m_eViewMode == value ) return;
				switch ( value )
				{
					case FolderViewMode.Content:
						if ( !ShellBrowserBase.IsWindows7OrLater )
							return;
						break;
				}
				m_eViewMode = value;
				FullRefresh();
				ViewModeChanged();
			}
		}

		[Category( "ShellBrowser" )]
		[Description( "Obsolete - use View = FolderViewMode.Thumbnail instead." )]
		[Browsable( false )]
		[DefaultValue( false )]
		public Boolean Thumbnails
		{
			get { return View == FolderViewMode.Thumbnail; }
			// Turning thumbnails off sets Unknown, not the mode that was active before thumbnails
			// were turned on.
			set { View = value ? FolderViewMode.Thumbnail : FolderViewMode.Unknown; }
		}

		public Int32 ThumbnailSize
		{
			get
			{
				return m_iThumbnailSize;
			}
			set
			{
				// The size is stored in every case. It is applied at once only in Thumbnail view;
				// otherwise it waits for the next ApplyView in Thumbnail mode.
				m_iThumbnailSize = value;
				if ( View == FolderViewMode.Thumbnail )
				{
					ApplyView();
				}
			}
		}
		/// <summary>
		/// Needs an initialized control and a view that implements IFolderView2; otherwise it
		/// returns quietly. Only Thumbnail gets an explicit size. For example, Thumbnail with size
		/// 96 calls SetViewModeAndIconSize(mode, 96), while Details calls it with -1. A failing
		/// HRESULT goes to ShowErrorMessage with the shell's error text.
		/// </summary>
		private void ApplyView()
		{
			if ( !IsInitialized ) return;
			if ( !( GetFolderView() is IFolderView2 oFolderView2 ) ) return;
			Int32 iconSize = -1;
			switch ( View )
			{
				case FolderViewMode.Thumbnail:
					iconSize = m_iThumbnailSize;
					break;
			}
			Int32 hr = oFolderView2.SetViewModeAndIconSize( ( Int32 )View, iconSize );
			if ( !ShellApi.Succeeded( hr ) )
			{
				ShellBrowser.ShowErrorMessage( "ViewMode and/or iconSize could not be set: " + ShellApi.GetErrorMessageText( hr ), ShowErrorMessages, null );
			}
		}

		[Category( "ShellBrowser" )]
		[Description( "Get or set the FolderFlags that specify how the ListView displaysit's content. The flags can be or'ed together, ie. \"FolderFlags.NoColumnHeader | FolderFlags.AbbreviatedNames\"in the designer this is specified by a comma-separation: NoColumnHeader,AbbreviatedNames Not all of the flags are supported by the control currently." )]
		public FolderFlags ViewFolderFlags
		{
			get { return m_eFolderFlags; }
			set
			{
				// Any real change rebuilds the whole view, because the folder flags are passed in
				// only when the view window is created.
				if ( m_eFolderFlags == value ) return;
				m_eFolderFlags = value;
				FullRefresh();
			}
		}
		/// <summary>
		/// The mask limits the update to the two check-box flags, so only those bits of
		/// m_eFolderFlags reach the live view. For example, with AutoCheckSelect set and
		/// CheckSelect clear, the view gets CheckSelect cleared and AutoCheckSelect set, and its
		/// other flags stay as they are.
		/// </summary>
		private void UpdateFolderFlags()
		{
			if ( !( GetFolderView() is IFolderView2 oFolderView2 ) ) return;
			UInt32 temp;
			temp = ( UInt32 )( FolderFlags.CheckSelect | FolderFlags.AutoCheckSelect );
			oFolderView2.SetCurrentFolderFlags( temp, ( UInt32 )m_eFolderFlags );
		}

		[Category( "ShellBrowser" )]
		[Description( " Gets or sets a value defining the current CheckMode. Note: FolderViewMode.SmallIcon and CheckMode.Checkboxes do not work correctly." )]
		public CheckMode CheckMode
		{
			get
			{
				// Derived from the folder settings flags. CheckSelect is tested first, so both
				// flags set reads as Checkboxes, and AutoCheckSelect alone reads as Translucent.
				CheckMode eCheckMode = CheckMode.Off;
				if ( ( m_pFolderSetting.FolderFlags & FolderFlags.CheckSelect ) == FolderFlags.CheckSelect )
					eCheckMode = CheckMode.Checkboxes;
				else if ( ( m_pFolderSetting.FolderFlags & FolderFlags.AutoCheckSelect ) == FolderFlags.AutoCheckSelect )
					eCheckMode = CheckMode.Translucent;
				return eCheckMode;
			}
			set
			{
				// Checkboxes in SmallIcon view becomes Translucent, and Translucent before Vista
				// becomes Off. Checkboxes sets both flags; Translucent sets only AutoCheckSelect.
				FolderViewMode eCurrentMode = View;
				if ( eCurrentMode == FolderViewMode.SmallIcon && value == CheckMode.Checkboxes )
					value = CheckMode.Translucent;
				if ( value == CheckMode.Translucent )
					if ( !ShellBrowserBase.IsVistaOrLater )
						value = CheckMode.Off;
				// Read before the flags change, so the refresh decision at the end can see the
				// previous mode. For example, going from Checkboxes to Translucent still rebuilds
				// the view fully.
				CheckMode eOldCheckMode = this.CheckMode;
				if ( value == CheckMode.Off )
				{
					m_pFolderSetting.FolderFlags &= ~FolderFlags.CheckSelect;
					m_pFolderSetting.FolderFlags &= ~FolderFlags.AutoCheckSelect;
				}
				else if ( value == CheckMode.Checkboxes )
				{
					m_pFolderSetting.FolderFlags |= FolderFlags.CheckSelect;
					m_pFolderSetting.FolderFlags |= FolderFlags.AutoCheckSelect;
				}
				else if ( value == CheckMode.Translucent )
				{
					m_pFolderSetting.FolderFlags &= ~FolderFlags.CheckSelect;
					m_pFolderSetting.FolderFlags |= FolderFlags.AutoCheckSelect;
				}
				// Copied back because FullRefresh builds the folder settings from m_eFolderFlags.
				// Changes that involve Checkboxes take a full refresh; Off and Translucent changes
				// go through UpdateFolderFlags.
				m_eFolderFlags = m_pFolderSetting.FolderFlags;
				if ( eOldCheckMode == CheckMode.Checkboxes || value == CheckMode.Checkboxes )
					FullRefresh();
				else
					UpdateFolderFlags();
			}
		}

		protected void SelectParent()
		{
			m_pShellBrowser.SelectParent();
			FullRefresh();
		}

		/// <summary>
		/// -2 selects every item and -1 clears the selection; both address item -1, which the list
		/// view applies to all items. A real index is added to an existing selection without moving
		/// the focus. With nothing selected it also becomes the focused item. For example,
		/// SelectItem(3) with two items selected marks item 3 and leaves the focus where it was.
		/// </summary>
		public void SelectItem( Int32 index )
		{
			if ( index == -2 )
				ListViewHelpers.SetItemState( m_hWndListView, -1, LVIS.SELECTED, LVIS.SELECTED );
			else if ( index == -1 )
				ListViewHelpers.SetItemState( m_hWndListView, -1, 0, LVIS.SELECTED );
			else if ( SelCount > 0 )
				ListViewHelpers.SetItemState( m_hWndListView, index, LVIS.SELECTED, LVIS.SELECTED );
			else
				ListViewHelpers.SetItemState( m_hWndListView, index, LVIS.FOCUSED | LVIS.SELECTED, LVIS.FOCUSED | LVIS.SELECTED );
		}

		public Int32 SelCount
		{
			get
			{
				// Counts by querying each item's state in the list view, so the cost grows with
				// ItemCount. The result is 0 when there is no list-view handle.
				Int32 iSelected = 0;
				Int32 index = 0;
				while ( true )
				{
					if ( index > ItemCount - 1 )
						break;
					if ( IsSelected( index ) )
						iSelected++;

					index++;
				}
				return iSelected;
			}
		}

		[Browsable( false )]
		public ShellSystemListItem Selected
		{
			get
			{
				// Wraps the lowest selected index. The result is null when nothing is selected,
				// because GetShellItem rejects -1, or when no folder view exists.
				return GetShellItem( SelectedIndex );
			}
		}

		[Category( "ShellBrowser" )]
		[Description( "Returns a list of full paths for the items selected in the view. Objects that do not have a filesystem path, are not within this list." )]
		public List<String> SelectedFiles
		{
			get
			{
				// Selected items whose Path is empty are skipped, so the list can be shorter than
				// the selection.
				List<String> shellItems = new List<String>();
				foreach ( ICysarenItemIdList itemIdList in GetSelectedPidls() )
				{
					String sShellItem = ((ItemIdList) itemIdList).Path;
					if ( sShellItem.Length > 0 )
						shellItems.Add( sShellItem );
				}
				return shellItems;
			}
		}

		public Int32 ItemCount
		{
			get
			{
				Int32 count;
				// Once a folder view exists it is asked for the count of all items. Before that,
				// the list view's own item count is used.
				if ( GetFolderView() != null )
				{
					count = 0;
					GetFolderView().ItemCount( ( UInt32 )SVGIO.ALLVIEW, out count );
				}
				else
				{
					count = ListViewHelpers.GetItemCount( GetListViewHandle() );
				}
				return count;
			}
		}

		public Boolean IsSelected( Int32 pIndex )
		{
			// False without a list-view handle. Otherwise it tests bit 2 in the state returned for
			// the item.
			if ( GetListViewHandle() == IntPtr.Zero )
				return false;
			return ( ListViewHelpers.GetItemState( GetListViewHandle(), pIndex, LVIS.SELECTED ) & 2 ) == 2;
		}

		[Category( "ShellBrowser" )]
		[Description( "Get the selected index in the SystemShellView. This property is -1, if nothing is selected. Please use 'SelectedItemIdList' if you want to determine if nothing at all is selected, since determining the selected index involves a search via 'IndexOf(ItemIdList)'." )]
		public Int32 SelectedIndex
		{
			get
			{
				// A linear scan of item states, so with several items selected it returns the
				// lowest index. It returns -1 when nothing is selected.
				for ( Int32 index = 0; index <= ItemCount - 1; index++ )
				{
					if ( IsSelected( index ) )
						return index;
				}
				return -1;
			}
		}

		[Category( "ShellBrowser" )]
		[Description( "Get the full path of the selected item. Returns null if nothing is selected." )]
		public String SelectedPath
		{
			get
			{
				ItemIdList pSelected = SelectedItemIdList;
				if ( pSelected == null )
					return null;
				return pSelected.Path;
			}
		}

		/// <summary>
		/// Builds the list from the view's data object for the selection. When the view returns no
		/// data object, the result is an empty array rather than null, so callers can count or
		/// index without a null check.
		/// </summary>
		private ICysarenItemIdList[] GetSelectedPidls()
		{
			DataObject temp = GetSelectedDataObject( SVGIO.SELECTION );
			ICysarenItemIdList[] pidls = null;
			if ( temp != null )
				pidls = new CysarenItemIdListCollection( ( System.Runtime.InteropServices.ComTypes.IDataObject )temp ).ToArray();
			if ( pidls == null )
				return new ICysarenItemIdList[] { };
			return pidls;
		}

		private CysarenItemIdListCollection GetSelectedPidlCollection()
		{
			CysarenItemIdListCollection pidls = new CysarenItemIdListCollection();
			pidls.AddRange( GetSelectedPidls() );
			return pidls;
		}


		[Browsable( false )]
		public ItemIdList SelectedItemIdList
		{
			get
			{
				// The first entry of the selection's item lists, or null when nothing is selected.
				ICysarenItemIdList[] pidls = GetSelectedPidls();
				if ( pidls != null )
					if ( pidls.Length >= 1 )
						return pidls[ 0 ] as ItemIdList;
				return null;
			}
			protected set
			{
				// Null deselects everything; a list selects that item and deselects all others.
				// Nothing happens before a view exists.
				if ( m_pShellView == null )
					return;
				m_pShellView.SelectItem(
					value != null ? value.Win32Ptr : IntPtr.Zero,
					value != null ? SVSI.Select | SVSI.DESELECTOTHERS : SVSI.DESELECTOTHERS );
			}
		}

		/// <summary>
		/// Asks the current view for an IDataObject covering the given scope and wraps it in a
		/// DataObject. The result is null when the view returns no object.
		/// </summary>
		internal DataObject GetSelectedDataObject( SVGIO uFrom )
		{
			Guid IID_IDataObject = ShellApi.IID_IDataObject;
			object pUnknown = null;
			m_pShellView.GetItemObject( uFrom, ref IID_IDataObject, out pUnknown );
			if ( pUnknown != null )
				return new DataObject( pUnknown as System.Runtime.InteropServices.ComTypes.IDataObject );
			return null;
		}

		/// <summary>
		/// First tries an ItemIdList built from the full path. When that is not listed, it retries
		/// with the file name inside the current shell folder. For example, C:\A\b.txt falls back
		/// to b.txt within the listed folder.
		/// </summary>
		public Int32 IndexOf( String pPath )
		{
			Int32 index = IndexOf( new ItemIdList( pPath ) );
			if ( index < 0 )
				index = IndexOf( ItemIdList.CreateForShellFolderAndPath( GetShellBrowser().ShellFolder1, RenneBex.IO.Path.GetFileName( pPath ) ) );
			return index;
		}

		/// <summary>
		/// Walks indexes from 0 until GetShellItem returns null and compares absolute lists. A null
		/// argument, no match or a COMException during the walk all give -1.
		/// </summary>
		public Int32 IndexOf( ItemIdList pItemIdList )
		{
			if ( pItemIdList == null )
				return -1;

			Int32 index = 0;
			try
			{
				ShellSystemListItem oShellListViewItem = GetShellItem( index );
				while ( oShellListViewItem != null )
				{
					if ( oShellListViewItem.AbsoluteItemIdList.Equals( pItemIdList ) )
						return index;
					index = index + 1;
					oShellListViewItem = GetShellItem( index );
				}
			}
			catch ( COMException )
			{
			}
			return -1;
		}


		public ShellSystemListItem GetShellItem( Int32 index )
		{
			// Null without a folder view, for a negative index, or when GetItem finds nothing at
			// that index.
			if ( m_pFolderView == null ) return null;
			if ( index < 0 ) return null;
			ItemIdList pidlPointer = GetItem( index );
			if ( pidlPointer != null )
				return new ShellSystemListItem( pidlPointer );

			return null;
		}
		/// <summary>
		/// The view returns a list relative to the folder. Assigning it to the shared browser's
		/// ItemIdList and reading AbsoluteItemIdList turns it into an absolute list, which also
		/// changes the browser's current item on every call. A failing HRESULT returns null. A
		/// COMException is rethrown only when ShowErrorMessages is set; otherwise null is returned.
		/// </summary>
		public ItemIdList GetItem( Int32 index )
		{
			if ( m_pFolderView == null ) return null;
			if ( index < 0 ) return null;
			ItemIdList pidlPointer = null;
			IntPtr tempPidlPointer = IntPtr.Zero;
			try
			{
				if ( !ShellApi.Succeeded( m_pFolderView.Item( index, out tempPidlPointer ) ) )
				{
					return pidlPointer;
				}
				m_pShellBrowser.ItemIdList = new ItemIdList( tempPidlPointer );
				pidlPointer = m_pShellBrowser.AbsoluteItemIdList;
			}
			catch ( System.Runtime.InteropServices.COMException )
			{
				if ( ShowErrorMessages )
					throw;
			}
			return pidlPointer;
		}
		#endregion

		#region Public -> Version
		[Category( "ShellBrowser" )]
		[Description( "The current version of the ShellBrowser." )]
		[Browsable( true )]
		[EditorBrowsable( EditorBrowsableState.Always )]
		public String Version
		{
			get
			{
				// Reports the version of the assembly that contains this control, not the version
				// of the host application.
				Assembly pAssembly = Assembly.GetExecutingAssembly();
				return pAssembly.GetName().Version.ToString();
			}
		}
		#endregion

		#region TextColor
		[Category( "ShellBrowser" )]
		[Description( "Get or set the TextColor of the Control" )]
		public Color? TextColor
		{
			get { return m_iTextColor; }
			set
			{
				// The colour is applied only through FullRefresh, which sends it to the new list
				// view.
				if ( m_iTextColor != value )
				{
					m_iTextColor = value;
					
					FullRefresh();
				}
			}
		}
		#endregion

		[Category( "ShellBrowser" )]
		[Description( "Get or set the transparency value of the Control" )]
		[DefaultValue( false )]
		public Boolean Transparent
		{
			get { return m_bTransparent; }
			set
			{
				// Takes effect through FullRefresh, which adds the Transparent folder flag. The
				// refresh runs even when the value has not changed.
				m_bTransparent = value;
				FullRefresh();
			}
		}

		#region BackColor, ForeColor, BackGroundImage, BackGroundImageLayout, Font
		[Browsable( false )]
		public override Color BackColor
		{
			get { return base.BackColor; }
			set { base.BackColor = value; }
		}

		[Browsable( false )]
		public override Color ForeColor
		{
			get
			{
				return base.ForeColor;
			}
			set
			{ }
		}

		[Browsable( false )]
		public override Image BackgroundImage
		{
			get
			{
				return base.BackgroundImage;
			}
			set
			{ }
		}

		[Browsable( false )]
		public override ImageLayout BackgroundImageLayout
		{
			get
			{
				return base.BackgroundImageLayout;
			}
			set
			{ }
		}

		[Browsable( false )]
		public override Font Font
		{
			get
			{
				return base.Font;
			}
			set
			{ }
		}
		#endregion
		#endregion

		#region Events

		public event EventHandler BeforeFullRefresh
		{
			// Each event in this control adds and removes handlers the same way. It combines or
			// removes against the current delegate and retries when another thread replaced the
			// field between the read and the CompareExchange.
			add
			{
				EventHandler oldHandler;
				EventHandler newHandler;
				do
				{
					oldHandler = m_pBeforeFullRefresh;
					newHandler = ( EventHandler )Delegate.Combine( oldHandler, value );
				} while ( Interlocked.CompareExchange<EventHandler>( ref m_pBeforeFullRefresh, newHandler, oldHandler ) != oldHandler );
			}
			remove
			{
				EventHandler oldHandler;
				EventHandler newHandler;
				do
				{
					oldHandler = m_pBeforeFullRefresh;
					newHandler = ( EventHandler )Delegate.Remove( oldHandler, value );
				} while ( Interlocked.CompareExchange<EventHandler>( ref m_pBeforeFullRefresh, newHandler, oldHandler ) != oldHandler );
			}
		}

		public event EventHandler Populated
		{
			add
			{
				EventHandler oldHandler;
				EventHandler newHandler;
				do
				{
					oldHandler = m_pPopulated;
					newHandler = ( EventHandler )Delegate.Combine( oldHandler, value );
				} while ( Interlocked.CompareExchange<EventHandler>( ref m_pPopulated, newHandler, oldHandler ) != oldHandler );
			}
			remove
			{
				EventHandler oldHandler;
				EventHandler newHandler;
				do
				{
					oldHandler = m_pPopulated;
					newHandler = ( EventHandler )Delegate.Remove( oldHandler, value );
				} while ( Interlocked.CompareExchange<EventHandler>( ref m_pPopulated, newHandler, oldHandler ) != oldHandler );
			}
		}

		public event EventHandler PathChanged
		{
			add
			{
				EventHandler oldHandler;
				EventHandler newHandler;
				do
				{
					oldHandler = m_pPathChanged;
					newHandler = ( EventHandler )Delegate.Combine( oldHandler, value );
				} while ( Interlocked.CompareExchange<EventHandler>( ref m_pPathChanged, newHandler, oldHandler ) != oldHandler );
			}
			remove
			{
				EventHandler oldHandler;
				EventHandler newHandler;
				do
				{
					oldHandler = m_pPathChanged;
					newHandler = ( EventHandler )Delegate.Remove( oldHandler, value );
				} while ( Interlocked.CompareExchange<EventHandler>( ref m_pPathChanged, newHandler, oldHandler ) != oldHandler );
			}
		}

		[Description( "This event is fired after a ShellSystemListView executed a shell operation like pasting." )]
		[Category( "ShellBrowser" )]
		public event EventHandler<OperationEventArgs> OperationPerformed
		{
			add
			{
				EventHandler<OperationEventArgs> oldHandler;
				EventHandler<OperationEventArgs> newHandler;
				do
				{
					oldHandler = m_pOperationPerformed;
					newHandler = ( EventHandler<OperationEventArgs> )Delegate.Combine( oldHandler, value );
				} while ( Interlocked.CompareExchange<EventHandler<OperationEventArgs>>( ref m_pOperationPerformed, newHandler, oldHandler ) != oldHandler );
			}
			remove
			{
				EventHandler<OperationEventArgs> oldHandler;
				EventHandler<OperationEventArgs> newHandler;
				do
				{
					oldHandler = m_pOperationPerformed;
					newHandler = ( EventHandler<OperationEventArgs> )Delegate.Remove( oldHandler, value );
				} while ( Interlocked.CompareExchange<EventHandler<OperationEventArgs>>( ref m_pOperationPerformed, newHandler, oldHandler ) != oldHandler );
			}
		}

		public event EventHandler<AddSystemListItemEventArgs> AddItem
		{
			add
			{
				EventHandler<AddSystemListItemEventArgs> oldHandler;
				EventHandler<AddSystemListItemEventArgs> newHandler;
				do
				{
					oldHandler = m_pAddItem;
					newHandler = ( EventHandler<AddSystemListItemEventArgs> )Delegate.Combine( oldHandler, value );
				} while ( Interlocked.CompareExchange<EventHandler<AddSystemListItemEventArgs>>( ref m_pAddItem, newHandler, oldHandler ) != oldHandler );
			}
			remove
			{
				EventHandler<AddSystemListItemEventArgs> oldHandler;
				EventHandler<AddSystemListItemEventArgs> newHandler;
				do
				{
					oldHandler = m_pAddItem;
					newHandler = ( EventHandler<AddSystemListItemEventArgs> )Delegate.Remove( oldHandler, value );
				} while ( Interlocked.CompareExchange<EventHandler<AddSystemListItemEventArgs>>( ref m_pAddItem, newHandler, oldHandler ) != oldHandler );
			}
		}

		public event EventHandler SelectionChanged
		{
			add
			{
				EventHandler oldHandler;
				EventHandler newHandler;
				do
				{
					oldHandler = m_pSelectionChanged;
					newHandler = ( EventHandler )Delegate.Combine( oldHandler, value );
				} while ( Interlocked.CompareExchange<EventHandler>( ref m_pSelectionChanged, newHandler, oldHandler ) != oldHandler );
			}
			remove
			{
				EventHandler oldHandler;
				EventHandler newHandler;
				do
				{
					oldHandler = m_pSelectionChanged;
					newHandler = ( EventHandler )Delegate.Remove( oldHandler, value );
				} while ( Interlocked.CompareExchange<EventHandler>( ref m_pSelectionChanged, newHandler, oldHandler ) != oldHandler );
			}
		}

		/// <summary>
		/// Raised by FullRefresh after the handle check and before the new view object is created,
		/// so handlers still see the old view in place.
		/// </summary>
		protected virtual void OnBeforeFullRefresh()
		{
			if ( m_pBeforeFullRefresh != null )
				m_pBeforeFullRefresh( this, new EventArgs() );
		}

		/// <summary>
		/// Raised by ForceFolderViewPopulate on the control's thread, before the remembered item is
		/// selected again.
		/// </summary>
		protected virtual void OnPopulated()
		{
			if ( m_pPopulated != null )
				m_pPopulated( this, new EventArgs() );
		}
		/// <summary>
		/// Raised by FullRefresh once the new view window exists, whatever caused the refresh.
		/// </summary>
		protected virtual void OnPathChanged()
		{
			if ( m_pPathChanged != null )
				m_pPathChanged( this, new EventArgs() );
		}
		/// <summary>
		/// Raised by IncludeObject for each item that passes the content filter. The item is added
		/// only if CanAdd is true afterwards.
		/// </summary>
		protected virtual void OnAddItem( AddSystemListItemEventArgs eventArgs )
		{
			if ( m_pAddItem != null )
				m_pAddItem( this, eventArgs );
		}

		private void OnSelectionChanged()
		{
			if ( m_pSelectionChanged != null )
				m_pSelectionChanged( this, new EventArgs() );
		}

		#endregion

		#region Delegates
		private delegate void GenericCallback();
		private delegate void PathCallback( String e );
		private delegate void FolderCallback( ShellFolder e );
		private delegate void ActionCallback();
		#endregion

		/// <summary>
		/// Passes the browser's current folder to the connector so linked controls can follow. It
		/// is skipped without a connector and at design time. Navigation code calls it after
		/// changing the folder and before FullRefresh.
		/// </summary>
		protected void InformPathChanged()
		{
			ItemIdList pObject = m_pShellBrowser.FolderIdList;
			if ( ShellControlConnector == null || DesignMode ) return;
			ShellControlConnector.PathChanged( this, pObject );
		}

		/// <summary>
		/// Erstellt das Handle für das Steuerelement.
		/// </summary>
		protected override void CreateHandle()
		{
			base.CreateHandle();
		}

		#region Public -> Control Methods

		/// <summary>
		/// Replaces the browser's MultiObjects with the file system paths of the selection. It
		/// returns false and leaves MultiObjects unchanged when no selected item has a path.
		/// </summary>
		private Boolean CreateItemColection()
		{
			String[] selectedFiles = SelectedFiles.ToArray();
			if ( selectedFiles.Length < 1 )
				return false;
			m_pShellBrowser.MultiObjects.Clear();
			foreach ( String selectedFile in selectedFiles )
				m_pShellBrowser.MultiObjects.Add( selectedFile );
			return true;
		}

		private void MarkedCuttedItems()
		{
			// First clears the cut state on all items through index -1, then sets it on each
			// selected item, so only the latest cut stays marked. Afterwards a Cut operation is
			// reported with the selected files.
			ListViewHelpers.SetItemState( GetListViewHandle(), -1, LVIS.CUT, 0 );
			for ( Int32 i = 0; i <= ItemCount - 1; i++ )
			{
				if ( IsSelected( i ) )
					ListViewHelpers.SetItemState( GetListViewHandle(), i, LVIS.CUT, LVIS.CUT );
			}
			OnOperation(
				ShellOperation.Cut,
				new PathCollection( SelectedFiles ),
				null );
		}

		public Boolean InvokeCommandOnSelected( String command )
		{
			// With no selection, only a paste may run. With one item, verbs other than open and
			// default go to the item's context menu, while open or default on a folder navigates
			// inside the control. For example, default on a selected folder Docs makes Docs the
			// current folder, tells the connector and refreshes. A cut also marks the items.
			Boolean result = false;
			CysarenItemIdListCollection idLists = GetSelectedPidlCollection();
			if ( idLists.Count == 0 )
			{
				if ( !ShellCommand.IsPaste( ( ShellCommand )command ) )
					return false;
			}

			if ( idLists.Count == 1 )
			{
				ItemIdList classItemIdList = ( ItemIdList )idLists[ 0 ];
				m_pShellBrowser.AbsoluteItemIdList = classItemIdList;
				if ( !ShellCommand.IsOpen( ( ShellCommand )command ) &&
					!ShellCommand.IsDefault( ( ShellCommand )command ) )
				{
					result = m_pShellBrowser.InvokeContextMenuCommand( ( ShellCommand )command );
				}
				else if ( ShellBrowserBase.IsWindows7OrLater &&
					classItemIdList.Caption.Equals( ShellStrings.GetLabel(), StringComparison.OrdinalIgnoreCase ) )
				{
					result = m_pShellBrowser.InvokeContextMenuCommand( ( ShellCommand )command );
				}
				else
				{
					// Link target of the current item. It is used below to follow a shortcut whose
					// target is a folder; when there is no target, the verb goes to the context
					// menu.
					ItemIdList actIdList =
						( m_pShellBrowser.AbsoluteItemIdList != null ) ? m_pShellBrowser.AbsoluteItemIdList.LinkTarget : null;
					if ( m_pShellBrowser.IsFolder )
					{
						m_pShellBrowser.BrowseObject();
						InformPathChanged();
						FullRefresh();
						result = true;
					}
					else if ( ( actIdList != null ) && ( !actIdList.IsInvalid ) && ( actIdList.IsFolder ) )
					{
						m_pShellBrowser.FolderIdList = actIdList;
						InformPathChanged();
						FullRefresh();
						result = true;
					}
					else
						result = m_pShellBrowser.InvokeContextMenuCommand( ( ShellCommand )command );
				}
			}
			else
			{
				// Several selected items are copied into MultiObjects so the context-menu command
				// applies to all of them. Non-filesystem items are left out because SelectedFiles
				// skips them; a selection with none of them runs no command, as it would otherwise
				// act on the browser's earlier object.
				if ( !CreateItemColection() && idLists.Count > 0 )
					return false;
				result = m_pShellBrowser.InvokeContextMenuCommand( ( ShellCommand )command );
			}
			if ( ShellCommand.IsCut( ( ShellCommand )command ) )
				MarkedCuttedItems();
			return result;
		}

		/// <summary>
		/// Runs the verb on the current folder itself through a separate browser, so the shared
		/// browser's current item stays as it was. The temporary browser is disposed even when the
		/// command throws. Ctrl+V uses this.
		/// </summary>
		public Boolean InvokeCommandOnFolder( String command )
		{
			ShellBrowser pShellBrowser = new ShellBrowser();
			try
			{
				pShellBrowser.AbsoluteItemIdList = m_pShellBrowser.FolderIdList;
				return pShellBrowser.InvokeContextMenuCommand( ( ShellCommand )command );
			}
			finally
			{
				if ( pShellBrowser != null ) pShellBrowser.Dispose();
			}
		}

		protected override void OnKeyDown( KeyEventArgs e )
		{
			// Reached both through normal key handling and through the list-view subclass, which
			// posts its key-downs here. F2 edits the label of the lowest selected item, Alt+Enter
			// shows properties, and Backspace moves to the parent folder.
			base.OnKeyDown( e );
			switch ( e.KeyCode )
			{
				case Keys.F2:
					Int32 iIndex = SelectedIndex;
					if ( iIndex < 0 )
						break;
					// The list view returns the edit-box handle, which is kept so that
					// ProcessCmdKey sends arrows, Enter and Delete there while editing.
					m_hWndNewEdit = WindowNative.NativeMethods.SendMessage( m_hWndListView, LVM.EDITLABELA, new IntPtr( iIndex ), IntPtr.Zero );
					e.Handled = true;
					break;
				case Keys.Return:
					// Only Alt alone counts here. Plain Enter is handled in ProcessCmdKey as the
					// default command.
					if ( ModifierKeys != Keys.Alt )
						break;
					InvokeCommandOnSelected( ( String )ShellCommand.Properties );
					e.Handled = true;
					break;
				case Keys.Back:
					GoUp();
					e.Handled = true;
					break;
			}
		}

		protected override void OnKeyUp( KeyEventArgs e )
		{
			base.OnKeyUp( e );
			switch ( e.KeyCode )
			{
				case Keys.F5:
					// F5 rebuilds this view and then asks the connector to refresh the other
					// linked controls.
					FullRefresh();
					if ( ShellControlConnector != null )
						ShellControlConnector.SmartRefreshControls( this );
					e.Handled = true;
					break;
			}
		}

		public void SelectAll()
		{
			SelectItem( -2 );
		}

		public void DeselectAll()
		{
			if ( m_pShellView == null )
				return;
			m_pShellView.SelectItem( IntPtr.Zero, SVSI.DESELECTOTHERS );
		}

		/// <param name="p_Name">I.d.R. "New Folder"</param>
		/// <param name="p_EditMode">When EditMode is set, the new folder will be put into edit mode, so the user can change the name.</param>
		[Description( "Creates a new directory in the current folder." )]
		public Boolean CreateDir( String p_Name, Boolean p_EditMode )
		{
			// An empty name falls back to ShellStrings.GetVersionLabel(). If creation fails but
			// the directory exists, the method goes on as if it had been created but still returns
			// false. A change notification follows. In edit mode the path is stored so that the
			// delayed populate selects the folder and starts renaming it. For example,
			// CreateDir("", true) in C:\Work refreshes, selects the new folder and sends F2.
			if ( p_Name.Length <= 0 )
				p_Name = ShellStrings.GetVersionLabel();
			String sGeneratedFilepath = RenneBex.IO.Path.Combine( Path, p_Name );
			Boolean bRes = ShellHelpers.DragDropNative.CreateDirectoryOrWarn( sGeneratedFilepath, ShowErrorMessages );
			if ( !bRes && !RenneBex.IO.Directory.Exists( sGeneratedFilepath ) )
				return bRes;
			ShellChangeNotifier.SendChangeNotify( NotificationEvents.SHCNE_MKDIR, sGeneratedFilepath );
			if ( p_EditMode )
			{
				m_sShellViewInitialPath = sGeneratedFilepath;
				m_bEditModeForNextFullRefresh = true;
				SmartRefresh();
			}
			return bRes;
		}

		public ShellViewColumns Columns
		{
			get
			{
				// Null before Vista. The wrapper is created on first use and reused afterwards;
				// FullRefresh resets it when a new view is built. AllColumns below follows the
				// same pattern for every column.
				if ( !ShellBrowserBase.IsVistaOrLater )
					return null;
				if ( m_pColumns == null )
					m_pColumns = new ShellViewColumns( this, false );
				return m_pColumns;
			}
		}

		public ShellViewColumns AllColumns
		{
			get
			{
				if ( !ShellBrowserBase.IsVistaOrLater )
					return null;
				if ( m_pAllColumns == null )
					m_pAllColumns = new ShellViewColumns( this, true );
				return m_pAllColumns;
			}
		}

		public Boolean IsColumnAvailable( SHCOLUMNID pColKey )
		{
			// False before Vista; otherwise the key is looked up in AllColumns.
			if ( !ShellBrowserBase.IsVistaOrLater ) return false;
			return AllColumns.Contains( pColKey );
		}

		protected override void OnResize( EventArgs e )
		{
			// Keeps the host window filling the control. With a margin of 0 it is placed at 0,0
			// with the control's full width and height. Nothing happens before a view window
			// exists.
			if ( m_hWndHost != IntPtr.Zero )
			{
				Int32 margin = 0;
				WindowNative.NativeMethods.SetWindowPos( m_hWndHost, IntPtr.Zero, margin, margin, Width - margin, Height - margin, ( uint )( SWP.NOZORDER | SWP.NOACTIVATE ) );
			}
			base.OnResize( e );
		}

		protected override bool ProcessCmdKey( ref Message msg, Keys keyData )
		{
			Boolean skip = false;
			// Shift is removed, so Shift+Down still matches Down and is sent to the list view with
			// the original message. While a label is edited, arrows and Enter go to the edit box
			// instead. Outside editing, Enter runs the default command on the selection.
			Keys key = ( keyData & ( ~Keys.Shift ) );

			switch ( key )
			{
				case Keys.Up:
				case Keys.Down:
				case Keys.Left:
				case Keys.Right:
				case Keys.Return:
					skip = true;
					break;
			}
			if ( skip )
			{
				if ( InEditMode )
				{
					if ( m_hWndNewEdit != IntPtr.Zero )
						WindowNative.NativeMethods.SendMessage( m_hWndNewEdit, msg.Msg, msg.WParam, msg.LParam );
				}
				else if ( key != Keys.Return )
					WindowNative.NativeMethods.SendMessage( m_hWndListView, msg.Msg, msg.WParam, msg.LParam );
				else if ( ( keyData & Keys.Alt ) != Keys.Alt )
					InvokeCommandOnSelected( ( String )ShellCommand.Default );
				else
					skip = false;
				if ( skip )
					return true;
			}
			// Only Delete with no modifier is handled here: in the edit box while editing, as the
			// delete command otherwise. The key is consumed in both cases.
			if ( keyData == Keys.Delete )
			{
				if ( InEditMode )
				{
					if ( m_hWndNewEdit != IntPtr.Zero )
						WindowNative.NativeMethods.SendMessage( m_hWndNewEdit, msg.Msg, msg.WParam, msg.LParam );
				}
				else
					InvokeCommandOnSelected( ( String )ShellCommand.Delete );
				return true;
			}
			if ( ( keyData & Keys.Control ) == Keys.Control )
			{
				key = ( keyData & ~Keys.Control );
				switch ( key )
				{
					case Keys.A:
						SelectAll();
						return true;
					case Keys.C:
						// During label editing, Ctrl+C is not consumed here and goes on to the
						// base handling.
						if ( !InEditMode )
						{
							InvokeCommandOnSelected( ( String )ShellCommand.Copy );
							return true;
						}
						break;
					case Keys.V:
						// Paste targets the current folder, not the selected items.
						InvokeCommandOnFolder( ( String )ShellCommand.Paste );
						return true;
					case Keys.X:
						InvokeCommandOnSelected( ( String )ShellCommand.Cut );
						return true;
				}
			}
			if ( ( keyData & Keys.Alt ) == Keys.Alt )
			{
				key = ( keyData & ~Keys.Alt );
				switch ( key )
				{
					case Keys.Return:
						InvokeCommandOnSelected( ( String )ShellCommand.Properties );
						return true;
				}
			}
			return base.ProcessCmdKey( ref msg, keyData );
		}

		protected override void OnEnter( EventArgs e )
		{
			// Focus entering the control is passed on to the list view, so keyboard input reaches
			// the shell view.
			WindowNative.NativeMethods.SetFocus( m_hWndListView );
			base.OnEnter( e );
		}

		public new Boolean Focused
		{
			get
			{
				// True when the window that has the focus is a descendant of this control, which
				// covers the list view and the edit box. Assigning true moves the focus to the
				// list view.
				return WindowNative.NativeMethods.IsChild( Handle, WindowNative.NativeMethods.GetFocus() );
			}
			set
			{
				if ( value )
					WindowNative.NativeMethods.SetFocus( m_hWndListView );
			}
		}

		internal IntPtr GetShellViewWindowHandle()
		{
			return m_hWndHost;
		}

		internal IntPtr GetListViewHandle()
		{
			return m_hWndListView;
		}

		protected override void OnMouseDoubleClick( MouseEventArgs e )
		{
			base.OnMouseDoubleClick( e );
		}
		#endregion

		#region Public -> Shell methods
		public void Refresh( RefreshLevel pLevel )
		{
			Refresh( pLevel, null );
		}
		public void Refresh( RefreshLevel pLevel, ItemIdList pItemIdList )
		{
			// Only the two lowest RefreshLevel values lead to a full rebuild; other levels change
			// nothing.
			if ( ( uint )pLevel <= 1u )
			{
				FullRefresh();
			}
		}

		public virtual void FullRefresh()
		{
			// Rebuilds the view for the browser's current folder. It creates a view object and its
			// window, moves the native subclasses to the new windows, destroys the previous window
			// and queues a delayed populate. When the view cannot be created, an error is shown if
			// enabled and the control moves to the parent folder, which refreshes again.
			if ( !IsInitialized && !DesignMode ) return;
			// This guard blocks re-entrant refreshes. Handlers of BeforeFullRefresh and PathChanged
			// can call FullRefresh again; the error path clears it before going up.
			if ( m_bRefreshing ) return;

			m_bRefreshing = true;

			try
			{
				ShellItemFilter pFilter = ContentFilter;
				ShellBrowser pShellBrowser = m_pShellBrowser;
				pFilter.ShellBrowser = pShellBrowser;

				// Reading Handle creates the window if it does not exist yet. A zero handle ends
				// the refresh.
				if ( Handle == IntPtr.Zero )
					return;
				OnBeforeFullRefresh();
				// The focus state is taken before anything changes, so it can be given to the new
				// list view afterwards.
				Boolean bShouldShowCaret = Focused;
				IShellView oldShellView = m_pShellView;
				Guid IID_IShellView = ShellApi.IID_IShellView;
				Object pUnknown;
				try
				{
					// A new movable memory stream backs the view state of each new view. The shell
					// folder then creates the view object with this control's window as owner.
					Marshal.ThrowExceptionForHR( ShellApi.NativeMethods.CreateStreamOnHGlobal( ShellApi.NativeMethods.GlobalAlloc( ( uint )ShellApi.GMEM.MOVEABLE | ( uint )ShellApi.GMEM.DISCARDABLE, UIntPtr.Zero ), true, out m_pViewStateStream ) );
					Marshal.ThrowExceptionForHR( m_pShellBrowser.ShellFolder1.CreateViewObject( Handle, ref IID_IShellView, out pUnknown ) );
				}
				catch ( Exception ex )
				{
					// Only COM and bad-image errors are handled here. Any other exception goes to
					// the caller, with m_bRefreshing cleared by the finally block.
					if ( !( ex is COMException ) && !( ex is System.BadImageFormatException ) )
						throw;
					if ( ShowErrorMessages )
					{
						String errorTextOrNull = NativeResources.GetShell32ResourceString( NativeResources.RES_ID_SHELL32.IDS_FOLDER_EMPTY_GENERIC );
						MessageBox.Show( ex.Message, errorTextOrNull != null ? errorTextOrNull : Resources.GetLocationUnavailable(), MessageBoxButtons.OK, MessageBoxIcon.Error );
					}
					m_bRefreshing = false;
					GoUp();
					return;
				}

				m_pShellView = pUnknown as IShellView;

				// The column wrappers describe the old view, so they are reset before the new one
				// is used.
				if ( m_pColumns != null )
					m_pColumns.Reset();
				if ( m_pAllColumns != null )
					m_pAllColumns.Reset();

				// These flags are ORed into the field and not only into the settings, so they stay
				// set across later refreshes and are also part of what UpdateFolderFlags applies.
				m_eFolderFlags |= FolderFlags.NoClientEdge;
				m_eFolderFlags |= FolderFlags.ExtendedTiles;
				if ( Transparent ) m_eFolderFlags |= FolderFlags.Transparent;
				if ( ShellBrowserBase.IsVistaOrLater ) m_eFolderFlags |= FolderFlags.AutoArrange;
				m_eFolderFlags |= FolderFlags.NoHeaderInAllViews;

				m_pFolderSetting.FolderFlags = m_eFolderFlags;
				m_pFolderSetting.ViewMode = View;
				RECT rect = new RECT( 0, 0, Width, Height );
				m_hWndHost = IntPtr.Zero;
				IShellBrowser browser = this;
				// Emptied before the new window is created, because the view calls IncludeObject
				// for each item while it fills.
				m_pItems.ClearInternal();
				// Taken after the host handle was cleared, so the comparison further down is true
				// whenever a non-zero host window comes back, and the host subclass is attached to
				// it each time.
				IntPtr hWndHostOld = m_hWndHost;
				Int32 hr = 0;
				try
				{
					// A view that implements IShellView3 is created through CreateViewWindow3 with
					// the view mode and folder flags forced. Its host handle comes back as an
					// unsigned integer and is converted to IntPtr.
					if ( !( m_pShellView is IShellView3 oShellView3 ) )
						hr = m_pShellView.CreateViewWindow( oldShellView, ref m_pFolderSetting, browser, ref rect, ref m_hWndHost );
					else
					{
						SV3CVW3_FLAGS dwFlags = SV3CVW3_FLAGS.FORCEVIEWMODE | SV3CVW3_FLAGS.FORCEFOLDERFLAGS;
						UInt32 hWndHost = 0;
						hr = oShellView3.CreateViewWindow3( browser, oldShellView, dwFlags, m_eFolderFlags, m_eFolderFlags, ( Int32 )View, 0, ref rect, out hWndHost );
						m_hWndHost = new IntPtr( ( long )hWndHost );
					}
					Marshal.ThrowExceptionForHR( hr );
				}
				catch ( System.IO.FileNotFoundException ex )
				{
					// A FileNotFoundException carrying this HRESULT text ends the refresh quietly;
					// any other one goes to the caller.
					if ( ex.Message.Contains( "HRESULT: 0x80070015" ) )
						return;
					throw;
				}
				catch ( COMException ex )
				{
					if ( ex.ErrorCode == -2147023673 )
						// User Cancelled Exception
						return;
					throw;
				}
				catch ( SystemException ex )
				{
					// Only bad-image and access-denied errors lead to the message and the move to
					// the parent folder. Other system errors go to the caller.
					if ( !( ( ex is System.BadImageFormatException ) ||
						( ex is System.UnauthorizedAccessException ) ) )
						throw;
					if ( ShowErrorMessages )
					{
						String errorTextOrNull = NativeResources.GetShell32ResourceString( NativeResources.RES_ID_SHELL32.IDS_FOLDER_EMPTY_GENERIC );
						MessageBox.Show( ex.Message, errorTextOrNull != null ? errorTextOrNull : Resources.GetLocationUnavailable(), MessageBoxButtons.OK, MessageBoxIcon.Error );
					}
					m_bRefreshing = false;
					GoUp();
					return;
				}
				m_pShellView.UIActivate( 1 );
				IntPtr hWndListOld = m_hWndListView;
				// The list view is the SysListView32 child of the host. Selection, text colour and
				// label-edit messages go to it.
				m_hWndListView = WindowNative.NativeMethods.FindWindowEx( m_hWndHost, IntPtr.Zero, SYS_LISTVIEW32, IntPtr.Zero );
				if ( hWndHostOld != m_hWndHost )
				{
					if ( m_pHostWndProc == null )
						m_pHostWndProc = new HostWndProc( this );
					else
						m_pHostWndProc.DestroyHandle();
					// DestroyHandle is called first when the wrapper already exists, because
					// AssignHandle can only attach a NativeWindow that holds no handle. The same
					// pattern is used for the list-view subclass below.
					m_pHostWndProc.AssignHandle( m_hWndHost );
				}
				if ( hWndListOld != m_hWndListView )
				{
					if ( m_pListViewWndProc == null )
						m_pListViewWndProc = new ListViewMessageWindow( this );
					else
						m_pListViewWndProc.DestroyHandle();
					m_pListViewWndProc.AssignHandle( m_hWndListView );
				}
				if ( m_iTextColor.HasValue )
				{
					// ColorTranslator.ToWin32 gives the BGR integer the list view expects. For
					// example, pure red (255,0,0) becomes 0x0000FF.
					Int32 bgrColor = ColorTranslator.ToWin32( m_iTextColor.Value );
					WindowNative.NativeMethods.SendMessage( m_hWndListView, LVM.SETTEXTCOLOR, IntPtr.Zero, ( IntPtr )bgrColor );
				}
				OnPathChanged();
				if ( bShouldShowCaret )
					WindowNative.NativeMethods.SetFocus( m_hWndListView );
				// The previous view window is destroyed only after the new window has been created
				// with that view passed in as the previous one.
				if ( oldShellView != null )
				{
					oldShellView.DestroyViewWindow();
				}
				try
				{
					// If the view is not an IFolderView, the cast throws, m_pFolderView is not
					// assigned and no delayed populate is queued.
					m_pFolderView = ( IFolderView )( m_pShellView );
					WorkerThreadPool.Instance.QueueUserWorkItem( new WaitCallback( DelayedPopulate ), null, m_iWatchThreadId, 400 );
				}
				catch ( InvalidCastException )
				{
				}
				// Thumbnail size and check-box flags are applied after the window exists, because
				// both work through IFolderView2 on the live view.
				if ( View == FolderViewMode.Thumbnail )
				{
					ApplyView();
				}
				UpdateFolderFlags();
			}
			finally
			{
				m_bRefreshing = false;
			}
		}

		private void DelayedPopulate( object stateInfo )
		{
			ForceFolderViewPopulate();
		}

		private void ForceFolderViewPopulate()
		{
			// Called from the worker thread, it runs itself again on the control's thread through
			// Invoke. An InvalidOperationException from Invoke, as when the handle goes away in
			// the meantime, is dropped.
			if ( InvokeRequired && IsHandleCreated && !Disposing && !IsDisposed )
			{
				try
				{
					Invoke( new MethodInvoker( ForceFolderViewPopulate ) );
				}
				catch ( InvalidOperationException )
				{
				}
				return;
			}
			OnPopulated();
			// Selects the remembered item when it is listed. If CreateDir asked for editing, the
			// rename starts on that item and the request is cleared.
			if ( !String.IsNullOrEmpty( m_sShellViewInitialPath ) )
			{
				Int32 iItemIndex = this.IndexOf( m_sShellViewInitialPath );
				if ( iItemIndex >= 0 )
				{
					SelectItem( iItemIndex );
				}
			}
			if ( m_bEditModeForNextFullRefresh )
			{
				DeferredEditNewItem();
				m_bEditModeForNextFullRefresh = false;
			}
		}
		public void SmartRefresh()
		{
			FullRefresh();
		}

		public void FolderChanged( ItemIdList p_ItemIdList )
		{
			// Null or invalid lists are ignored. On Windows 7 or later, an item captioned like
			// ShellStrings.GetLabel() has its default verb run instead of becoming the folder, and
			// the connector is told the unchanged folder. Otherwise the control navigates, forgets
			// the item to select, and refreshes.
			if ( p_ItemIdList == null || p_ItemIdList.IsInvalid ) return;

			if ( ShellBrowserBase.IsWindows7OrLater && p_ItemIdList.Caption.Equals( ShellStrings.GetLabel(), StringComparison.OrdinalIgnoreCase ) )
			{
				InformPathChanged();
				using ( ShellBrowser browser = new ShellBrowser( p_ItemIdList ) )
					browser.InvokeContextMenuCommand( ( ShellCommand )"default" );
				return;
			}
			m_pShellBrowser.FolderIdList = p_ItemIdList;
			m_sShellViewInitialPath = String.Empty;
			InformPathChanged();
			FullRefresh();
		}

		public void SelectedFileChange( ItemIdList p_ItemIdList )
		{
		}

		public Boolean GoUp()
		{
			// Stops at the Desktop and returns false. Otherwise the folder being left is stored,
			// so it is selected once the parent is populated. For example, going up from C:\Work
			// shows C:\ with Work selected.
			if ( m_pShellBrowser.SpecialFolder == ShellFolder.Desktop )
				return false;
			m_sShellViewInitialPath = m_pShellBrowser.Folder;
			m_pShellBrowser.SelectParent();
			InformPathChanged();
			FullRefresh();
			return true;
		}

		public void BeginInit()
		{
			// Marks the control uninitialized until the handle is created; EndInit does not set it
			// back.
			m_bInitialized = false;
		}

		protected override void OnHandleCreated( EventArgs e )
		{
			base.OnHandleCreated( e );
			// Without a folder the browser starts at the Desktop. An enabled, visible control
			// builds its view at once; otherwise the view waits for the next navigation or
			// refresh.
			m_bInitialized = true;
			if ( m_iWatchThreadId < 0 )
				m_iWatchThreadId = ( Int32 )Handle;
			if ( Enabled && Visible )
			{
				if ( m_pShellBrowser.ShellFolder1 == null )
					m_pShellBrowser.SpecialFolder = ShellFolder.Desktop;
				FullRefresh();
			}
		}

		public void EndInit()
		{
			// Only raises Initialized; initialization state itself depends on the handle.
			if ( m_pInitialized != null )
				m_pInitialized( this, new EventArgs() );
		}
		#region Initialized

		public event EventHandler Initialized
		{
			add
			{
				EventHandler oldHandler;
				EventHandler newHandler;
				do
				{
					oldHandler = m_pInitialized;
					newHandler = ( EventHandler )Delegate.Combine( oldHandler, value );
				} while ( Interlocked.CompareExchange<EventHandler>( ref m_pInitialized, newHandler, oldHandler ) != oldHandler );
			}
			remove
			{
				EventHandler oldHandler;
				EventHandler newHandler;
				do
				{
					oldHandler = m_pInitialized;
					newHandler = ( EventHandler )Delegate.Remove( oldHandler, value );
				} while ( Interlocked.CompareExchange<EventHandler>( ref m_pInitialized, newHandler, oldHandler ) != oldHandler );
			}
		}

		[Browsable( false )]
		public Boolean IsInitialized
		{
			get { return m_bInitialized; }
		}
		#endregion
		#endregion

		#region Options

		[Description( "If set to true, the Windows Explorer context menu will be shown, if a right click event occurs." )]
		[DefaultValue( true )]
		[Category( "Appearance" )]
		public Boolean ShowContextMenu
		{
			get { return m_bShowContextMenu; }
			set
			{
				// Read by the list-view subclass and by DisplayContextMenu when a menu is
				// requested, so a change needs no refresh and only raises ShowOptionChanged.
				if ( m_bShowContextMenu == value )
					return;
				m_bShowContextMenu = value;
				OnShowOptionChanged();
			}
		}

		[Description( "If set to true, the Windows Explorer background context menu will be shown, if a right click event occurs." )]
		[DefaultValue( true )]
		[Category( "Appearance" )]
		public Boolean ShowBackgroundContextMenu
		{
			get { return m_bShowBackgroundContextMenu; }
			set
			{
				if ( m_bShowBackgroundContextMenu == value )
					return;
				m_bShowBackgroundContextMenu = value;
				OnShowOptionChanged();
			}
		}

		[Description( "Contains diverse settings concerning the filtering of contents" )]
		[DesignerSerializationVisibility( DesignerSerializationVisibility.Content )]
		[Category( "ShellBrowser" )]
		public ShellItemFilter ContentFilter
		{
			// FullRefresh assigns the browser to whatever filter is current, and IncludeObject
			// checks it for every item. The Show and filter properties below forward to it and
			// store nothing here.
			get { return m_pContentFilter; }
			set { m_pContentFilter = value; }
		}

		[Description( "Is set to 'true', hidden elements will also be shown" )]
		[DefaultValue( true )]
		[Browsable( false )]
		[EditorBrowsable( EditorBrowsableState.Never )]
		public Boolean ShowHidden
		{
			get { return ContentFilter.ShowHidden; }
			set { ContentFilter.ShowHidden = value; }
		}

		[Description( "If set to 'false', the Network Neighbourhood will be hidden" )]
		[DefaultValue( true )]
		[Browsable( false )]
		[EditorBrowsable( EditorBrowsableState.Never )]
		public Boolean ShowNetHood
		{
			get { return ContentFilter.ShowNethood; }
			set { ContentFilter.ShowNethood = value; }
		}

		[Description( "If set to true, files will be shown in the control" )]
		[DefaultValue( true )]
		[Browsable( false )]
		[EditorBrowsable( EditorBrowsableState.Never )]
		public Boolean ShowFiles
		{
			get { return ContentFilter.ShowFiles; }
			set { ContentFilter.ShowFiles = value; }
		}

		[DefaultValue( true )]
		[Description( "Allow folders in the control." )]
		[Browsable( false )]
		[EditorBrowsable( EditorBrowsableState.Never )]
		public Boolean ShowFolders
		{
			get { return ContentFilter.ShowFolders; }
			set { ContentFilter.ShowFolders = value; }
		}

		[Description( "If set to true, the recycle bin will be visible, otherwise hidden" )]
		[DefaultValue( true )]
		[Browsable( false )]
		[EditorBrowsable( EditorBrowsableState.Never )]
		public Boolean ShowRecycleBin
		{
			get { return ContentFilter.ShowRecycleBin; }
			set { ContentFilter.ShowRecycleBin = value; }
		}

		[Description( "Use FileSystemOnly to specify, if only file system objects should be displayed." )]
		[DefaultValue( false )]
		[Browsable( false )]
		[EditorBrowsable( EditorBrowsableState.Never )]
		public Boolean FileSystemOnly
		{
			get { return ContentFilter.FileSystemOnly; }
			set { ContentFilter.FileSystemOnly = value; }
		}

		[Description( "Allows you to filter objects by filename patterns. E.g. '*.png;*.jpg'" )]
		[Browsable( false )]
		[EditorBrowsable( EditorBrowsableState.Never )]
		public String Filter
		{
			get { return ContentFilter.FilePatternFilter; }
			set { ContentFilter.FilePatternFilter = value; }
		}

		[Description( "Allows you to filter objects by regular expressions. Use this property within your code." )]
		[DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
		[Browsable( false )]
		[EditorBrowsable( EditorBrowsableState.Never )]
		public Regex FilterRegex
		{
			get { return ContentFilter.FilterRegex; }
			set { ContentFilter.FilterRegex = value; }
		}

		[Description( "This event is fired if a ShowOption was changed." )]
		public event EventHandler ShowOptionChanged
		{
			add
			{
				EventHandler oldHandler;
				EventHandler newHandler;
				do
				{
					oldHandler = m_pShowOptionChanged;
					newHandler = ( EventHandler )Delegate.Combine( oldHandler, value );
				} while ( Interlocked.CompareExchange<EventHandler>( ref m_pShowOptionChanged, newHandler, oldHandler ) != oldHandler );
			}
			remove
			{
				EventHandler oldHandler;
				EventHandler newHandler;
				do
				{
					oldHandler = m_pShowOptionChanged;
					newHandler = ( EventHandler )Delegate.Remove( oldHandler, value );
				} while ( Interlocked.CompareExchange<EventHandler>( ref m_pShowOptionChanged, newHandler, oldHandler ) != oldHandler );
			}
		}

		[Category( "ShellBrowser" )]
		[Description( "This event occurs if the user triggers the default command, e.g. double clicked on an item." )]
		public event EventHandler<InvokeCommandEventArgs> DefaultAction
		{
			add
			{
				EventHandler<InvokeCommandEventArgs> oldHandler;
				EventHandler<InvokeCommandEventArgs> newHandler;
				do
				{
					oldHandler = m_pDefaultAction;
					newHandler = ( EventHandler<InvokeCommandEventArgs> )Delegate.Combine( oldHandler, value );
				} while ( Interlocked.CompareExchange<EventHandler<InvokeCommandEventArgs>>( ref m_pDefaultAction, newHandler, oldHandler ) != oldHandler );
			}
			remove
			{
				EventHandler<InvokeCommandEventArgs> oldHandler;
				EventHandler<InvokeCommandEventArgs> newHandler;
				do
				{
					oldHandler = m_pDefaultAction;
					newHandler = ( EventHandler<InvokeCommandEventArgs> )Delegate.Remove( oldHandler, value );
				} while ( Interlocked.CompareExchange<EventHandler<InvokeCommandEventArgs>>( ref m_pDefaultAction, newHandler, oldHandler ) != oldHandler );
			}
		}

		private void ChangePath( String e )
		{
			Path = e;
		}

		private void ChangeSpecialFolder( ShellFolder e )
		{
			// FileSystem is filtered out here as well as in the SpecialFolder setter.
			if ( e != ShellFolder.FileSystem )
				SpecialFolder = e;
		}

		[Description( "Gets or sets the System.Windows.Forms.ContextMenuStrip associated with this control" )]
		[Category( "Behavior" )]
		[DefaultValue( null )]
		public new ContextMenuStrip ContextMenuStrip
		{
			get { return m_pContextMenu; }
			set { m_pContextMenu = value; }
		}

		internal void HandleRenameItemSelected( object sender, EventArgs e )
		{
			// Starts editing the label of the lowest selected item, as F2 does, when a context
			// menu's rename entry is chosen.
			Int32 iIndex = SelectedIndex;
			if ( iIndex >= 0 )
				m_hWndNewEdit = WindowNative.NativeMethods.SendMessage( m_hWndListView, LVM.EDITLABELA, new IntPtr( iIndex ), IntPtr.Zero );
		}

		public String DisplayContextMenu( Point p )
		{
			// Returns an empty verb when item menus are off or nothing is selected. The menu runs
			// on a copy of the browser loaded with the selection, with rename and open-on-folder
			// handlers attached. The chosen verb then decides what is reported: delete reports the
			// selected files, paste reports the clipboard's files with the first selected item as
			// destination, and cut marks the items and reports their paths.
			String sCommand = String.Empty;
			if ( !ShowContextMenu )
				return sCommand;
			if ( SelCount == 0 )
				return sCommand;
			CysarenItemIdListCollection pidls = GetSelectedPidlCollection();
			using ( ShellBrowser pShellBrowser = new ShellBrowser( m_pShellBrowser ) )
			{
				pShellBrowser.MultiObjects.AddRange( pidls );
				if ( m_pShellBrowser.CanRename() )
					m_pShellBrowser.RenameItemSelected += new EventHandler( HandleRenameItemSelected );
				pShellBrowser.BeforeShellCommand += new EventHandler<BeforeShellCommandEventArgs>( HandleBeforeShellCommand );
				pShellBrowser.RenameItemSelected += new EventHandler( HandleRenameItemSelected );
				sCommand = pShellBrowser.ShowContextMenuCore( p, ContextMenuStrip, pShellBrowser );
				pShellBrowser.RenameItemSelected -= new EventHandler( HandleRenameItemSelected );
			}
			if ( ShellCommand.IsDelete( ( ShellCommand )sCommand ) )
				OnOperation( ShellOperation.Delete | ShellOperation.Remove, new PathCollection( SelectedFiles ), null );
			if ( ShellCommand.IsPaste( ( ShellCommand )sCommand ) )
				OnOperation( ShellOperation.Paste | ShellOperation.Add, new PathCollection( Clipboard.GetFileDropList() ), pidls[ 0 ].Path );
			if ( ShellCommand.IsCut( ( ShellCommand )sCommand ) )
			{
				MarkedCuttedItems();
				OnOperation( ShellOperation.Cut, new PathCollection( System.Linq.Enumerable.Select( pidls, p => p.Path ) ), null );
			}
			return sCommand;
		}

		private void HandleBeforeShellCommand( object sender, BeforeShellCommandEventArgs e )
		{
			// Intercepts open on exactly one folder. It navigates inside this control through
			// InvokeCommandOnSelected and cancels the shell's own handling. Other verbs and other
			// selections pass through unchanged.
			if ( !ShellCommand.IsOpen( e.Verb ) )
				return;
			if ( e.Items.Count != 1 )
				return;
			if ( !e.Items[ 0 ].IsFolder )
				return;
			InvokeCommandOnSelected( ( String )e.Verb );
			e.Cancel = true;
		}

		protected void OnOperation( ShellOperation p_Operation, PathCollection p_Paths, String p_Destination )
		{
			// A null or empty path list reports nothing. After the event is raised, the operation
			// flags are tested against a fixed mask, and a match asks the connector to refresh the
			// other linked controls.
			if ( p_Paths == null || p_Paths.Count == 0 )
				return;
			if ( m_pOperationPerformed != null )
				m_pOperationPerformed( this, new OperationEventArgs( this, p_Operation, p_Paths, p_Destination, null ) );
			if ( ( 642 & ( Int32 )p_Operation ) > 0 )
			{
				if ( ShellControlConnector != null )
					ShellControlConnector.SmartRefreshControls( this );
			}
		}

		private void OnShowOptionChanged()
		{
			if ( m_pShowOptionChanged != null )
				m_pShowOptionChanged( this, new EventArgs() );
		}

		private ShellBrowser GetShellBrowser()
		{
			return m_pShellBrowser;
		}

		protected Boolean FilterMatch( String p_ObjectName )
		{
			// Without a regex everything matches. Otherwise any match inside the name counts, not
			// only a match of the whole name.
			if ( ContentFilter.FilterRegex == null )
				return true;
			return ContentFilter.FilterRegex.Match( p_ObjectName ).Success;
		}

		protected virtual Boolean IncludeObjectInList( ItemIdList p_ItemIdList )
		{
			// Hook used by IncludeObject for each item; by default the content filter decides.
			return ContentFilter.IsIncluded( p_ItemIdList );
		}
		#endregion

		#region COM Interfaces
		#region IOleWindow

		public int GetWindow( out IntPtr phwnd )
		{
			// Gives the view this control's window whenever it asks for the browser window.
			phwnd = Handle;
			return 0;//HRESULT.ERROR_SUCCESS;
		}

		public int ContextSensitiveHelp( bool fEnterMode )
		{
			return 0;//HRESULT.ERROR_SUCCESS;
		}
		#endregion

		#region IShellBrowser
		int IShellBrowser.InsertMenusSB( IntPtr e, ref IntPtr m )
		{
			// This member and the other IShellBrowser members that only return 0 report success
			// without acting. Menus, status text, toolbars and browse requests from the view
			// therefore change nothing in this control.
			return 0;//HRESULT.ERROR_SUCCESS;
		}

		int IShellBrowser.SetMenuSB( IntPtr e, IntPtr m, IntPtr p )
		{
			return 0;//HRESULT.ERROR_SUCCESS;
		}

		int IShellBrowser.RemoveMenusSB( IntPtr e )
		{
			return 0;//HRESULT.ERROR_SUCCESS;
		}

		int IShellBrowser.SetStatusTextSB( string e )
		{
			return 0;//HRESULT.ERROR_SUCCESS;
		}

		int IShellBrowser.EnableModelessSB( bool e )
		{
			return 0;//HRESULT.ERROR_SUCCESS;
		}

		int IShellBrowser.TranslateAcceleratorSB( IntPtr e, short m )
		{
			return 0;//HRESULT.ERROR_SUCCESS;
		}

		int IShellBrowser.BrowseObject( IntPtr e, uint m )
		{
			return 0;//HRESULT.ERROR_SUCCESS;
		}

		int IShellBrowser.GetViewStateStream( uint e, out System.Runtime.InteropServices.ComTypes.IStream m )
		{
			// Hands the view the stream created in the last FullRefresh.
			m = m_pViewStateStream;
			return 0;//HRESULT.ERROR_SUCCESS;
		}

		int IShellBrowser.GetControlWindow( uint e, out IntPtr m )
		{
			m = IntPtr.Zero;
			return 0;//HRESULT.ERROR_SUCCESS;
		}

		int IShellBrowser.SendControlMsg( uint e, uint m, uint p, uint x, ref long y )
		{
			return 0;//HRESULT.ERROR_SUCCESS;
		}

		int IShellBrowser.QueryActiveShellView( ref IShellView e )
		{
			// Returns the current view, which FullRefresh replaces each time.
			e = m_pShellView;
			return 0;//HRESULT.ERROR_SUCCESS;
		}

		int IShellBrowser.OnViewWindowActive( IShellView e )
		{
			return 0;//HRESULT.ERROR_SUCCESS;
		}

		int IShellBrowser.SetToolbarItems( IntPtr e, uint m, uint p )
		{
			return 0;//HRESULT.ERROR_SUCCESS;
		}
		#endregion

		#region ICommDlgBrowser
		#region ICommDlgBrowser.OnDefaultCommand
		int ICommDlgBrowser.OnDefaultCommand( IntPtr e )
		{
			// Runs when the view triggers an item's default command, for example on double-click.
			// DefaultAction handlers run first, and if one sets InvocationProcessed nothing else
			// happens. Otherwise the default verb runs on the selection, which navigates into a
			// folder. At design time it returns at once.
			if ( this.DesignMode ) return 0;
			InvokeCommandEventArgs pEventArgs;
			EventHandler<InvokeCommandEventArgs> pEventHandler = m_pDefaultAction;
			if ( pEventHandler != null )
			{
				pEventArgs = new InvokeCommandEventArgs( ( String )ShellCommand.Default );
				m_pDefaultAction( this, pEventArgs );
				if ( pEventArgs.InvocationProcessed )
					return 0;//HRESULT.S_OK;
			}
			InvokeCommandOnSelected( ( String )ShellCommand.Default );
			return 0;//HRESULT.S_OK;
		}
		#endregion

		#region ICommDlgBrowser.IncludeObject
		int ICommDlgBrowser.IncludeObject( nint e, nint m )
		{
			// The view asks this once per item while it fills. The item list is copied and
			// wrapped, checked against the content filter, then offered to AddItem handlers. Only
			// an item that passes both is added to Items, with the current count as its index;
			// returning 1 keeps an item out of the view.
			Int32 iResult = 1;//HRESULT.S_FALSE;
			ItemIdList pCom_ItemIdList = new ItemIdList( ItemIdList.CopyItemIdList( m ) );
			Boolean iItemIdListIsIncludedInFiltered = IncludeObjectInList( pCom_ItemIdList );
			if ( iItemIdListIsIncludedInFiltered )
			{
				ShellSystemListItem pShellSystemListItem = new ShellSystemListItem( this, pCom_ItemIdList, Items.Count );
				AddSystemListItemEventArgs pEventArgs = new AddSystemListItemEventArgs( pShellSystemListItem );
				OnAddItem( pEventArgs );
				if ( pEventArgs.CanAdd )
				{
					Items.AddInternal( pShellSystemListItem );
					iResult = 0;//HRESULT.S_OK;
				}
			}
			return iResult;
		}
		#endregion

		#region ICommDlgBrowser.OnStateChange
		/// <summary>
		/// TickCount of the last selection change that was passed on, used to drop notifications
		/// that follow within 100 ms.
		/// </summary>
		private Int32 m_iSelectionChangedMarker;
		/// <summary>
		/// Only selection changes are handled. A change within 100 ms of the last accepted one is
		/// dropped. For example, changes at ticks 1000, 1050 and 1200 raise SelectionChanged at
		/// 1000 and 1200 only. An accepted change stores the selected path for reselection after a
		/// refresh, raises SelectionChanged and starts the timer that informs the connector.
		/// </summary>
		int ICommDlgBrowser.OnStateChange( IntPtr e, uint m )
		{
			Int32 iResult = 0;
			if ( ( CDBOSC )m == CDBOSC.SELCHANGE )
			{
				if ( System.Environment.TickCount - m_iSelectionChangedMarker > 100 )
				{
					ShellSystemListItem tempSelected = Selected;
					if ( tempSelected != null )
						m_sShellViewInitialPath = tempSelected.FullPath;
					OnSelectionChanged();
					m_iSelectionChangedMarker = System.Environment.TickCount;
					m_pChangeSelectionTimer.Start();
				}
			}
			return iResult;
		}
		#endregion
		#endregion

		#region ICommDlgBrowser2
		#region ICommDlgBrowser.OnDefaultCommand
		int ICommDlgBrowser2.OnDefaultCommand( IntPtr e )
		{
			// The ICommDlgBrowser2 members forward to the ICommDlgBrowser implementations, so both
			// interfaces behave the same way.
			return ( ( ICommDlgBrowser )this ).OnDefaultCommand( e );
		}
		#endregion

		#region ICommDlgBrowser.IncludeObject
		int ICommDlgBrowser2.IncludeObject( nint e, nint e1 )
		{
			return ( ( ICommDlgBrowser )this ).IncludeObject( e, e1 );
		}
		#endregion

		#region ICommDlgBrowser.OnStateChange
		int ICommDlgBrowser2.OnStateChange( nint e, uint e1 )
		{
			return ( ( ICommDlgBrowser )this ).OnStateChange( e, e1 );
		}
		#endregion

		#region ICommDlgBrowser2.Notify
		int ICommDlgBrowser2.Notify( nint e, uint m )
		{
			// When the view's own context menu has closed, the view mode is read back from the
			// view, so a mode picked from that menu shows in View. The field is set directly, so
			// no refresh and no ViewChanged follow. A failed query leaves View unchanged.
			if ( m == CDB2N_CONTEXTMENU_DONE )
			{
				IFolderView folderView = ( IFolderView )Marshal.GetTypedObjectForIUnknown( e, typeof( IFolderView ) );
				if ( folderView == null )
					return 0;//HRESULT.S_OK;
				UInt32 viewMode;
				if ( folderView.GetCurrentViewMode( out viewMode ) != 0 )
					return 0;//HRESULT.S_OK;
				m_eViewMode = ( FolderViewMode )viewMode;
			}
			return 0;//HRESULT.S_OK;
		}
		#endregion

		public event EventHandler ViewChanged
		{
			add
			{
				EventHandler oldHandler;
				EventHandler newHandler;
				do
				{
					oldHandler = m_pViewChanged;
					newHandler = ( EventHandler )Delegate.Combine( oldHandler, value );
				} while ( Interlocked.CompareExchange<EventHandler>( ref m_pViewChanged, newHandler, oldHandler ) != oldHandler );
			}
			remove
			{
				EventHandler oldHandler;
				EventHandler newHandler;
				do
				{
					oldHandler = m_pViewChanged;
					newHandler = ( EventHandler )Delegate.Remove( oldHandler, value );
				} while ( Interlocked.CompareExchange<EventHandler>( ref m_pViewChanged, newHandler, oldHandler ) != oldHandler );
			}
		}

		private EventHandler m_pViewChanged;

		private void ViewModeChanged()
		{
			// Raised by the View setter after the rebuild.
			if ( m_pViewChanged != null )
				m_pViewChanged( this, new EventArgs() );
		}

		int ICommDlgBrowser2.GetDefaultMenuText( nint e, string m, int p )
		{
			m = "\0\0";
			return 0;//HRESULT.ERROR_SUCCESS;
		}

		int ICommDlgBrowser2.GetViewFlags( ref uint e )
		{
			// Returns the same fixed flag for every folder, independent of ContentFilter.
			e = ( uint )CDB2GVF.SHOWALLFILES;
			return 0;//HRESULT.ERROR_SUCCESS;
		}
		#endregion

		#region Label editing
		protected Boolean InEditMode
		{
			// True from the start to the end of a label edit, as tracked by F2 handling and by the
			// host subclass.
			get { return m_hWndNewEdit != IntPtr.Zero; }
		}

		internal void ClearEditHandle()
		{
			m_hWndNewEdit = IntPtr.Zero;
		}

		internal void SetEditHandleFromEdit()
		{
			// Asks the list view for its edit control when editing begins, so edits the list view
			// starts itself are tracked as well.
			m_hWndNewEdit = WindowNative.NativeMethods.SendMessage( m_pListViewWndProc.Handle, ( Int32 )LVM.GETEDITCONTROL, IntPtr.Zero, IntPtr.Zero );
		}

		/// <summary>
		/// Focuses the list view and sends F2 as a key-down to this control. That reaches
		/// OnKeyDown, which edits the label of the item ForceFolderViewPopulate has just selected.
		/// </summary>
		private void DeferredEditNewItem()
		{
			Focused = true;
			WindowNative.NativeMethods.SendMessage( Handle, ( Int32 )ShellApi.WM.KEYDOWN, new IntPtr( ( Int32 )Keys.F2 ), IntPtr.Zero );
		}
		#endregion

		#region IShellViewProvider

		IShellView IShellViewProvider.GetShellView()
		{
			return GetShellView();
		}
		#endregion
		#endregion
		#endregion

		#region Window procedures
		/// <summary>
		/// Subclass of the view's host window. The list view reports label editing to this parent
		/// through notifications: the start stores the edit-box handle and the end clears it, which
		/// keeps InEditMode correct. Every message still goes on to the host's own window
		/// procedure.
		/// </summary>
		internal class HostWndProc : NativeWindow
		{
			private readonly ShellSystemList m_pOwner;

			public HostWndProc( ShellSystemList owner )
			{
				m_pOwner = owner;
			}

			protected override void WndProc( ref Message m )
			{
				if ( m.Msg == ( Int32 )ShellApi.WM.NOTIFY )
				{
					// Every WM_NOTIFY is read as an NMHDR to get its code; other codes pass
					// through unchanged.
					LVN code = ( LVN )( ( NMHDR )Marshal.PtrToStructure( m.LParam, typeof( NMHDR ) ) ).code;
					if ( code == LVN.ENDLABELEDITW )
						m_pOwner.ClearEditHandle();
					else if ( code == LVN.BEGINLABELEDITW )
						m_pOwner.SetEditHandleFromEdit();
				}
				base.WndProc( ref m );
			}
		}

		/// <summary>
		/// Subclass of the list view that turns its keyboard and mouse input into the owner's
		/// events. Most events are posted with BeginInvoke, so owner handlers run after the list
		/// view has processed the message; the double-click is raised synchronously.
		/// </summary>
		internal class ListViewMessageWindow : NativeWindow
		{
			private readonly ShellSystemList m_pOwner;

			public ListViewMessageWindow( ShellSystemList owner )
			{
				m_pOwner = owner;
			}

			protected override void WndProc( ref Message m )
			{
				Point pMousePosition;
				switch ( ( ShellApi.WM )m.Msg )
				{
					case ShellApi.WM.KILLFOCUS:
						m_pOwner.Focused = false;
						break;
					case ShellApi.WM.CHAR:
						// The character comes from wParam and is posted to the owner's OnKeyPress.
						KeyPressEventArgs pKeyPressEventArgs = new KeyPressEventArgs( Convert.ToChar( ( Int32 )m.WParam ) );
						m_pOwner.BeginInvoke( new KeyPressCallback( m_pOwner.OnKeyPress ), new object[] { pKeyPressEventArgs } );
						break;
					case ShellApi.WM.KEYDOWN:
					case ShellApi.WM.SYSKEYDOWN:
						KeyEventArgs pKeyDownEventArgs = new KeyEventArgs( ( Keys )( Int32 )m.WParam );
						m_pOwner.BeginInvoke( new KeyEventCallback( m_pOwner.OnKeyDown ), new object[] { pKeyDownEventArgs } );
						break;
					// Key-ups return early, so the list view itself never receives them. The
					// owner's OnKeyUp handles F5.
					case ShellApi.WM.KEYUP:
					case ShellApi.WM.SYSKEYUP:
						KeyEventArgs pKeyUpEventArgs = new KeyEventArgs( ( Keys )( Int32 )m.WParam );
						m_pOwner.BeginInvoke( new KeyEventCallback( m_pOwner.OnKeyUp ), new object[] { pKeyUpEventArgs } );
						return;
					case ShellApi.WM.CONTEXTMENU:
						if ( m_pOwner.DesignMode )
							break;
						// With nothing selected, the message goes on to the list view when
						// background menus are allowed and is swallowed otherwise. With a
						// selection, the message is swallowed, and when item menus are on the
						// owner's DisplayContextMenu is posted instead.
						ICysarenItemIdList[] pSelected = m_pOwner.GetSelectedPidls();
						if ( pSelected.Length == 0 )
						{
							if ( m_pOwner.ShowBackgroundContextMenu )
								break;
							return;
						}
						if ( !m_pOwner.ShowContextMenu )
							return;
						// Uses the current cursor position in screen coordinates from
						// Control.MousePosition, not the position carried by the message. The
						// mouse cases below build their event arguments the same way.
						pMousePosition = Control.MousePosition;
						m_pOwner.BeginInvoke( new ContextMenuCallback( m_pOwner.DisplayContextMenu ), new object[] { pMousePosition } );
						return;
					case ShellApi.WM.MOUSEMOVE:
						pMousePosition = Control.MousePosition;
						MouseEventArgs pMoveEventArgs = new MouseEventArgs( MouseButtons.None, 0, pMousePosition.X, pMousePosition.Y, 0 );
						m_pOwner.BeginInvoke( new MouseEventCallback( m_pOwner.OnMouseMove ), new object[] { pMoveEventArgs } );
						break;
					case ShellApi.WM.LBUTTONDOWN:
						pMousePosition = Control.MousePosition;
						MouseEventArgs pDownEventArgs = new MouseEventArgs( MouseButtons.Left, 0, pMousePosition.X, pMousePosition.Y, 0 );
						m_pOwner.BeginInvoke( new MouseEventCallback( m_pOwner.OnMouseDown ), new object[] { pDownEventArgs } );
						break;
					case ShellApi.WM.LBUTTONUP:
						pMousePosition = Control.MousePosition;
						MouseEventArgs pUpEventArgs = new MouseEventArgs( MouseButtons.Left, 0, pMousePosition.X, pMousePosition.Y, 0 );
						m_pOwner.BeginInvoke( new MouseEventCallback( m_pOwner.OnMouseUp ), new object[] { pUpEventArgs } );
						break;
					case ShellApi.WM.LBUTTONDBLCLK:
						pMousePosition = Control.MousePosition;
						MouseEventArgs pDoubleClickEventArgs = new MouseEventArgs( MouseButtons.Left, 2, pMousePosition.X, pMousePosition.Y, 0 );
						m_pOwner.OnMouseDoubleClick( pDoubleClickEventArgs );
						break;
				}
				base.WndProc( ref m );
			}

			internal delegate void KeyEventCallback( KeyEventArgs e );
			internal delegate void MouseEventCallback( MouseEventArgs e );
			internal delegate void KeyPressCallback( KeyPressEventArgs e );
			internal delegate String ContextMenuCallback( Point p );
		}
		#endregion
	}

	#endregion
}
