using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace RenneBex
{
	/// <summary>
	/// Owns the native IExplorerBrowser of an <see cref="ExplorerBrowser"/> control: creates and destroys it,
	/// keeps the view settings (view mode, icon size, folder flags, panes, check mode) and applies them to the
	/// current view, reads the items from the view, and is the browser's site: it receives the browser's
	/// events (IExplorerBrowserEvents), filters and reports the items and the default command
	/// (ICommDlgBrowser) and tells which panes to show (IExplorerPaneVisibility), passing them to the host.
	/// </summary>
	internal sealed class ExplorerBrowserNativeWrapper : IDisposable, IShellViewProvider, IExplorerBrowserEvents,
		ICommDlgBrowser, Com.IServiceProvider, IExplorerPaneVisibility
	{
		private const int S_OK = 0;
		private const int S_FALSE = 1;
		private const int E_NOINTERFACE = unchecked((int)0x80004002);
		private const int ERROR_CANCELLED_HRESULT = unchecked((int)0x800704C7);
		private const uint CLSCTX_INPROC_SERVER = 1;
		private const int SVUIA_ACTIVATE_FOCUS = 2;
		private const int ZoomStep = 16;
		private const int MinIconSize = 16;
		private const int MaxIconSize = 256;

		private IExplorerBrowser m_ExplorerBrowser;
		private ExplorerBrowser m_Host;
		private uint m_EventsCookie;
		private ItemIdList m_FolderIdList;
		private ShellItemFilter m_ContentFilter = new ShellItemFilter();
		private ShellViewColumns m_Columns;
		private ShellViewColumns m_AllColumns;
		private FolderViewMode m_View = FolderViewMode.Auto;
		private int m_ThumbnailSize = 96;
		private FolderFlags m_FolderFlags = FolderFlags.NoHeaderInAllViews;
		private FolderFlags m_AppliedFolderFlags;
		private ExplorerShowHeader m_ShowHeader = ExplorerShowHeader.Hide;
		private ExplorerPane m_VisiblePanes = ExplorerPane.Default;

		public event EventHandler<AddBaseItemEventArgs> AddItem;
		public event EventHandler<FolderChangingEventArgs> NavigationPending;
		public event EventHandler NavigationFailed;
		public event EventHandler SelectionChanged;

		#region Instance

		/// <summary>
		/// Creates the native browser as a child of pParent; without pAllowNavigation it navigates only once.
		/// </summary>
		public void CreateInstance(IntPtr pParent, RECT pRect, bool pAllowNavigation, ExplorerBrowserOptions pOptions)
		{
			DestroyInstance();
			object instance;
			int hr = ShellApi.NativeMethods.CoCreateInstance(ExplorerBrowserIds.CLSID_ExplorerBrowser, IntPtr.Zero, CLSCTX_INPROC_SERVER, ExplorerBrowserIds.IID_IExplorerBrowser, out instance);
			ExceptionHandler.HandleHResult(hr, ExceptionHandlingType.Throw);
			m_ExplorerBrowser = (IExplorerBrowser)instance;
			// The site must be set before Initialize, the browser asks it for ICommDlgBrowser and the panes.
			ShellApi.NativeMethods.IUnknown_SetSite(m_ExplorerBrowser, this);
			if (!pAllowNavigation)
				pOptions |= ExplorerBrowserOptions.NavigateOnce;
			m_ExplorerBrowser.SetOptions(pOptions);
			FolderSettings settings = GetFolderSettings();
			ExceptionHandler.HandleHResult(m_ExplorerBrowser.Initialize(pParent, ref pRect, ref settings), ExceptionHandlingType.Throw);
			m_ExplorerBrowser.Advise(this, out m_EventsCookie);
		}

		public void DestroyInstance()
		{
			if (m_ExplorerBrowser == null)
				return;
			IExplorerBrowser browser = m_ExplorerBrowser;
			m_ExplorerBrowser = null;
			ResetColumns();
			if (m_EventsCookie != 0)
			{
				browser.Unadvise(m_EventsCookie);
				m_EventsCookie = 0;
			}
			ShellApi.NativeMethods.IUnknown_SetSite(browser, null);
			browser.Destroy();
			if (Marshal.IsComObject(browser))
				Marshal.ReleaseComObject(browser);
		}

		public void SetHost(ExplorerBrowser pHost)
		{
			m_Host = pHost;
		}

		public IExplorerBrowser ExplorerBrowserInstance
		{
			get { return m_ExplorerBrowser; }
		}

		public void Resize(RECT pRect)
		{
			if (m_ExplorerBrowser == null)
				return;
			IntPtr hdwp = IntPtr.Zero;
			m_ExplorerBrowser.SetRect(ref hdwp, pRect);
		}

		/// <summary>Gives the keyboard focus to the item view.</summary>
		public void Focus()
		{
			IShellView view = ShellView;
			if (view == null)
				return;
			view.UIActivate(SVUIA_ACTIVATE_FOCUS);
			IntPtr handle = ShellViewHandle;
			if (handle != IntPtr.Zero)
				WindowNative.NativeMethods.SetFocus(handle);
		}

		public void Dispose()
		{
			DestroyInstance();
			m_Host = null;
		}

		#endregion

		#region View objects and windows

		public IShellView ShellView
		{
			get
			{
				if (m_ExplorerBrowser == null)
					return null;
				Guid iid = typeof(IShellView).GUID;
				object view;
				if (ShellApi.Failed(m_ExplorerBrowser.GetCurrentView(ref iid, out view)))
					return null;
				return view as IShellView;
			}
		}

		public IFolderView FolderView
		{
			get { return ShellView as IFolderView; }
		}

		IShellView IShellViewProvider.GetShellView()
		{
			return ShellView;
		}

		/// <summary>The window of the whole native browser.</summary>
		public IntPtr ExplorerBrowserHandle
		{
			get
			{
				IntPtr handle = IntPtr.Zero;
				IOleWindow window = m_ExplorerBrowser as IOleWindow;
				if (window != null)
					window.GetWindow(out handle);
				return handle;
			}
		}

		/// <summary>The window of the item view that takes the focus (inside the view's DefView window).</summary>
		public IntPtr ShellViewHandle
		{
			get
			{
				IShellView view = ShellView;
				IntPtr defView = IntPtr.Zero;
				if (view == null || ShellApi.Failed(view.GetWindow(out defView)) || defView == IntPtr.Zero)
					return IntPtr.Zero;
				IntPtr list = WindowNative.NativeMethods.FindWindowEx(defView, IntPtr.Zero, "DirectUIHWND", IntPtr.Zero);
				if (list == IntPtr.Zero)
					list = WindowNative.NativeMethods.FindWindowEx(defView, IntPtr.Zero, "SysListView32", IntPtr.Zero);
				return list != IntPtr.Zero ? list : defView;
			}
		}

		/// <summary>The tree of the navigation pane, IntPtr.Zero while it is not shown.</summary>
		public IntPtr ShellTreeHandle
		{
			get
			{
				IntPtr browser = ExplorerBrowserHandle;
				return browser == IntPtr.Zero ? IntPtr.Zero : FindDescendant(browser, "SysTreeView32");
			}
		}

		private static IntPtr FindDescendant(IntPtr pParent, string pClassName)
		{
			IntPtr found = WindowNative.NativeMethods.FindWindowEx(pParent, IntPtr.Zero, pClassName, IntPtr.Zero);
			if (found != IntPtr.Zero)
				return found;
			IntPtr child = IntPtr.Zero;
			while ((child = WindowNative.NativeMethods.FindWindowEx(pParent, child, null, IntPtr.Zero)) != IntPtr.Zero)
			{
				found = FindDescendant(child, pClassName);
				if (found != IntPtr.Zero)
					return found;
			}
			return IntPtr.Zero;
		}

		/// <summary>Gives the tree and the item view the explorer look.</summary>
		public void ApplyTheme()
		{
			IntPtr tree = ShellTreeHandle;
			if (tree != IntPtr.Zero)
				WindowsThemes.NativeMethods.SetWindowThemeChecked(tree, "Explorer", null);
			IntPtr view = ShellViewHandle;
			if (view != IntPtr.Zero)
				WindowsThemes.NativeMethods.SetWindowThemeChecked(view, "Explorer", null);
		}

		#endregion

		#region View settings

		private FolderSettings GetFolderSettings()
		{
			FolderSettings settings = new FolderSettings();
			settings.ViewMode = m_View;
			settings.FolderFlags = m_FolderFlags;
			return settings;
		}

		public FolderViewMode View
		{
			get { return m_View; }
			set
			{
				m_View = value;
				SetViewModeAndIconSizeInControl(value == FolderViewMode.Thumbnail ? m_ThumbnailSize : -1);
			}
		}

		/// <summary>Icon size applied in the thumbnail view.</summary>
		public int ThumbnailSize
		{
			get { return m_ThumbnailSize; }
			set
			{
				m_ThumbnailSize = value;
				if (m_View == FolderViewMode.Thumbnail)
					SetViewModeAndIconSizeInControl(value);
			}
		}

		public FolderFlags ViewFolderFlags
		{
			get { return m_FolderFlags; }
			set
			{
				m_FolderFlags = value;
				ApplyFolderFlags();
			}
		}

		public ExplorerShowHeader ShowHeader
		{
			get { return m_ShowHeader; }
			set
			{
				m_ShowHeader = value;
				if (value == ExplorerShowHeader.Hide)
					ViewFolderFlags = m_FolderFlags | FolderFlags.NoHeaderInAllViews;
				else
					ViewFolderFlags = m_FolderFlags & ~FolderFlags.NoHeaderInAllViews;
			}
		}

		/// <summary>Check box and selection go together (FWF_AUTOCHECKSELECT).</summary>
		public bool AutoCheckSelect
		{
			get { return (m_FolderFlags & FolderFlags.AutoCheckSelect) != 0; }
			set { ViewFolderFlags = value ? m_FolderFlags | FolderFlags.AutoCheckSelect : m_FolderFlags & ~FolderFlags.AutoCheckSelect; }
		}

		public CheckMode CheckMode
		{
			get
			{
				if ((m_FolderFlags & FolderFlags.CheckSelect) != 0)
					return CheckMode.Checkboxes;
				if ((m_FolderFlags & FolderFlags.AutoCheckSelect) != 0)
					return CheckMode.Translucent;
				return CheckMode.Off;
			}
			set
			{
				CheckMode oldMode = CheckMode;
				if (oldMode == value)
					return;
				FolderFlags flags = m_FolderFlags & ~(FolderFlags.CheckSelect | FolderFlags.AutoCheckSelect);
				if (value == CheckMode.Checkboxes)
					flags |= FolderFlags.CheckSelect | FolderFlags.AutoCheckSelect;
				else if (value == CheckMode.Translucent)
					flags |= FolderFlags.AutoCheckSelect;
				m_FolderFlags = flags;
				// Check boxes on every item need a new view; the other changes apply to the current one.
				if ((oldMode == CheckMode.Checkboxes || value == CheckMode.Checkboxes) && m_ExplorerBrowser != null && m_Host != null)
					((IExplorerBrowserHost)m_Host).FullRefresh();
				else
					ApplyFolderFlags();
			}
		}

		public ExplorerPane VisiblePanes
		{
			get { return m_VisiblePanes; }
			set
			{
				if (m_VisiblePanes == value)
					return;
				m_VisiblePanes = value;
				if (m_Host == null)
					return;
				((IExplorerBrowserHost)m_Host).SetPaneVisibility();
				// The browser asks for the panes only when it is created.
				if (m_ExplorerBrowser != null)
					((IExplorerBrowserHost)m_Host).FullRefresh();
			}
		}

		private void ApplyFolderFlags()
		{
			if (m_ExplorerBrowser == null)
				return;
			FolderSettings settings = GetFolderSettings();
			m_ExplorerBrowser.SetFolderSettings(ref settings);
			IFolderView2 view = FolderView as IFolderView2;
			// Only the flags set here before or now are changed; the view keeps its own other flags.
			if (view != null && ShellApi.Succeeded(view.SetCurrentFolderFlags((uint)(m_AppliedFolderFlags | m_FolderFlags), (uint)m_FolderFlags)))
				m_AppliedFolderFlags = m_FolderFlags;
		}

		/// <summary>Stores the view mode and icon size and applies them to the current view.</summary>
		public void SetViewModeAndIconSize(FolderViewMode pViewMode, int pIconSize)
		{
			m_View = pViewMode;
			SetViewModeAndIconSizeInControl(pIconSize);
		}

		/// <summary>
		/// Applies the stored folder flags and view mode to the current view; pIconSize -1 keeps the view's icon size.
		/// </summary>
		public void SetViewModeAndIconSizeInControl(int pIconSize)
		{
			if (pIconSize > 0 && m_View == FolderViewMode.Thumbnail)
				m_ThumbnailSize = pIconSize;
			ApplyFolderFlags();
			IFolderView2 view = FolderView as IFolderView2;
			if (view == null || m_View == FolderViewMode.Auto)
				return;
			view.SetViewModeAndIconSize((int)m_View, pIconSize);
		}

		/// <summary>Reads the icon size (and with pUpdateView the view mode) back from the current view.</summary>
		public void GetViewModeAndIconSizeFromControl(bool pUpdateView)
		{
			IFolderView2 view = FolderView as IFolderView2;
			int viewMode, iconSize;
			if (view == null || ShellApi.Failed(view.GetViewModeAndIconSize(out viewMode, out iconSize)))
				return;
			if (pUpdateView)
				m_View = (FolderViewMode)viewMode;
			if (iconSize > 0)
				m_ThumbnailSize = iconSize;
		}

		/// <summary>Enlarges (positive wheel delta) or shrinks the icons of the view by one step.</summary>
		public void Zoom(short pDelta)
		{
			IFolderView2 view = FolderView as IFolderView2;
			int viewMode, iconSize;
			if (pDelta == 0 || view == null || ShellApi.Failed(view.GetViewModeAndIconSize(out viewMode, out iconSize)))
				return;
			int newSize = Math.Max(MinIconSize, Math.Min(MaxIconSize, iconSize + (pDelta > 0 ? ZoomStep : -ZoomStep)));
			FolderViewMode mode = newSize >= m_ThumbnailSize ? FolderViewMode.Thumbnail : FolderViewMode.Icon;
			if (ShellApi.Succeeded(view.SetViewModeAndIconSize((int)mode, newSize)))
			{
				m_View = mode;
				if (mode == FolderViewMode.Thumbnail)
					m_ThumbnailSize = newSize;
				if (m_Host != null)
					((IExplorerBrowserHost)m_Host).ViewChanged();
			}
		}

		#endregion

		#region Filter and columns

		public ShellItemFilter ContentFilter
		{
			get { return m_ContentFilter; }
			set { m_ContentFilter = value ?? new ShellItemFilter(); }
		}

		/// <summary>Makes the filter (and the item list) work relative to the folder.</summary>
		public void UpdateFilter(ItemIdList pFolderIdList)
		{
			if (pFolderIdList == null || pFolderIdList.IsInvalid)
				return;
			m_FolderIdList = pFolderIdList;
			if (m_ContentFilter.Browser != null)
				m_ContentFilter.ParentFolder = pFolderIdList;
		}

		/// <summary>The columns shown in the view.</summary>
		public ShellViewColumns Columns
		{
			get { return m_Columns ?? (m_Columns = new ShellViewColumns(this, false)); }
		}

		/// <summary>All columns the view offers (read-only).</summary>
		public ShellViewColumns AllColumns
		{
			get { return m_AllColumns ?? (m_AllColumns = new ShellViewColumns(this, true)); }
		}

		private void ResetColumns()
		{
			if (m_Columns != null)
				m_Columns.ResetCache();
			if (m_AllColumns != null)
				m_AllColumns.ResetCache();
		}

		#endregion

		#region Items

		public SystemShellListItemCollection<BaseShellItem> Items
		{
			get { return GetItems(0); }
		}

		public SystemShellListItemCollection<BaseShellItem> SelectedItems
		{
			get { return GetItems(SVSI.Select); }
		}

		/// <summary>The items with a checked check box (with AutoCheckSelect the selected items).</summary>
		public SystemShellListItemCollection<BaseShellItem> CheckedItems
		{
			get { return GetItems((m_FolderFlags & FolderFlags.CheckSelect) != 0 ? SVSI.Check : SVSI.Select); }
		}

		/// <summary>Reads the view's items in view order; with pState only those having that selection state.</summary>
		private SystemShellListItemCollection<BaseShellItem> GetItems(SVSI pState)
		{
			SystemShellListItemCollection<BaseShellItem> result = new SystemShellListItemCollection<BaseShellItem>(true);
			IFolderView view = FolderView;
			IFolderView2 view2 = view as IFolderView2;
			int count;
			if (view == null || m_FolderIdList == null || ShellApi.Failed(view.ItemCount((uint)SVGIO.ALLVIEW, out count)))
				return result;
			for (int i = 0; i < count; i++)
			{
				IntPtr child;
				if (ShellApi.Failed(view.Item(i, out child)) || child == IntPtr.Zero)
					continue;
				using (ItemIdList relative = new ItemIdList(child))
				{
					if (pState != 0)
					{
						uint state;
						if (view2 == null || ShellApi.Failed(view2.GetSelectionState(child, out state)) || (state & (uint)pState) == 0)
							continue;
					}
					result.AddInternal(new BaseShellItem(m_FolderIdList.Concat(relative)));
				}
			}
			return result;
		}

		public int IndexOf(ItemIdList pItemIdList, SystemShellListItemCollection<BaseShellItem> pItems)
		{
			if (pItemIdList == null || pItems == null)
				return -1;
			for (int i = 0; i < pItems.Count; i++)
			{
				if (pItemIdList.Equals(pItems[i].AbsoluteItemIdList))
					return i;
			}
			return -1;
		}

		private static int SelectItem(IShellView pView, SystemShellListItemCollection<BaseShellItem> pItems, int pIndex, SVSI pFlags)
		{
			if (pView == null || pItems == null || pIndex < 0 || pIndex >= pItems.Count)
				return E_NOINTERFACE;
			using (ItemIdList child = pItems[pIndex].AbsoluteItemIdList.LastPart())
				return pView.SelectItem(child.Handle, pFlags);
		}

		/// <summary>Selects the item; without pAdd the other items are deselected.</summary>
		public static void SelectItem(IShellView pView, SystemShellListItemCollection<BaseShellItem> pItems, int pIndex, bool pAdd)
		{
			SelectItem(pView, pItems, pIndex, pAdd ? SVSI.Select : SVSI.Select | SVSI.DeselectOthers);
		}

		public void CheckItem(IShellView pView, SystemShellListItemCollection<BaseShellItem> pItems, int pIndex)
		{
			SelectItem(pView, pItems, pIndex, SVSI.Select | SVSI.Check);
		}

		public void EnsureVisible(IShellView pView, SystemShellListItemCollection<BaseShellItem> pItems, int pIndex)
		{
			SelectItem(pView, pItems, pIndex, SVSI.Ensurevisible);
		}

		public void DeselectAll(IShellView pView)
		{
			if (pView != null)
				pView.SelectItem(IntPtr.Zero, SVSI.DeselectOthers);
		}

		#endregion

		#region IExplorerBrowserEvents

		int IExplorerBrowserEvents.OnNavigationPending(IntPtr pidlFolder)
		{
			ItemIdList folder = new ItemIdList(ItemIdList.CopyItemIdList(pidlFolder));
			FolderChangingEventArgs e = new FolderChangingEventArgs(folder);
			if (NavigationPending != null)
				NavigationPending(m_Host, e);
			if (e.Cancel)
				return ERROR_CANCELLED_HRESULT;
			// The new folder's items are filtered while it is enumerated, before the navigation completes.
			UpdateFilter(folder);
			return S_OK;
		}

		int IExplorerBrowserEvents.OnViewCreated(IShellView psv)
		{
			ResetColumns();
			// A new view starts with the browser's folder settings.
			m_AppliedFolderFlags = m_FolderFlags;
			if (m_Host != null)
				((IExplorerBrowserHost)m_Host).ViewChanged();
			return S_OK;
		}

		int IExplorerBrowserEvents.OnNavigationComplete(IntPtr pidlFolder)
		{
			ItemIdList folder = new ItemIdList(ItemIdList.CopyItemIdList(pidlFolder));
			UpdateFilter(folder);
			// A new view starts with the browser's folder settings; mode and icon size are set again.
			SetViewModeAndIconSizeInControl(m_View == FolderViewMode.Thumbnail ? m_ThumbnailSize : -1);
			if (m_Host != null)
				((IExplorerBrowserHost)m_Host).NavigationCompleted(folder);
			return S_OK;
		}

		int IExplorerBrowserEvents.OnNavigationFailed(IntPtr pidlFolder)
		{
			if (NavigationFailed != null)
				NavigationFailed(m_Host, EventArgs.Empty);
			return S_OK;
		}

		#endregion

		#region ICommDlgBrowser

		/// <summary>S_OK: the host handled the default command; S_FALSE: the view runs it.</summary>
		int ICommDlgBrowser.OnDefaultCommand(IntPtr ppshv)
		{
			if (m_Host == null)
				return S_FALSE;
			CancelEventArgs e = new CancelEventArgs();
			((IExplorerBrowserHost)m_Host).DefaultAction(e);
			return e.Cancel ? S_OK : S_FALSE;
		}

		int ICommDlgBrowser.OnStateChange(IntPtr ppshv, uint uChange)
		{
			if (m_Host != null)
				((IExplorerBrowserHost)m_Host).StateChanged((CDBOSC)uChange);
			if ((CDBOSC)uChange == CDBOSC.SELCHANGE && SelectionChanged != null)
				SelectionChanged(m_Host, EventArgs.Empty);
			return S_OK;
		}

		/// <summary>S_OK shows the item (relative to the current folder), S_FALSE hides it.</summary>
		int ICommDlgBrowser.IncludeObject(IntPtr ppshv, IntPtr pidl)
		{
			if (!m_ContentFilter.IsSet() && AddItem == null)
				return S_OK;
			ItemIdList relative = new ItemIdList(ItemIdList.CopyItemIdList(pidl));
			if (m_ContentFilter.Browser != null && !m_ContentFilter.IsIncluded(relative))
				return S_FALSE;
			if (AddItem == null || m_FolderIdList == null)
				return S_OK;
			AddBaseItemEventArgs e = new AddBaseItemEventArgs(new BaseShellItem(m_FolderIdList.Concat(relative)));
			AddItem(m_Host, e);
			return e.CanAdd ? S_OK : S_FALSE;
		}

		#endregion

		#region IServiceProvider, IExplorerPaneVisibility

		int Com.IServiceProvider.QueryService(ref Guid guidService, ref Guid riid, out IntPtr ppvObject)
		{
			ppvObject = IntPtr.Zero;
			if (riid == ExplorerBrowserIds.IID_ICommDlgBrowser)
				ppvObject = Marshal.GetComInterfaceForObject(this, typeof(ICommDlgBrowser));
			else if (guidService == ExplorerBrowserIds.SID_ExplorerPaneVisibility && riid == ExplorerBrowserIds.IID_IExplorerPaneVisibility)
				ppvObject = Marshal.GetComInterfaceForObject(this, typeof(IExplorerPaneVisibility));
			return ppvObject == IntPtr.Zero ? E_NOINTERFACE : S_OK;
		}

		/// <summary>
		/// The navigation tree follows VisiblePanes; address bar, search and history buttons are drawn by the
		/// host, so the browser's other panes are off unless the default panes are asked for.
		/// </summary>
		int IExplorerPaneVisibility.GetPaneState(ref Guid ep, out ExplorerPaneState peps)
		{
			bool defaultPanes = (m_VisiblePanes & ExplorerPane.Default) != 0;
			if (ep == ExplorerBrowserIds.EP_NavPane)
				peps = defaultPanes || (m_VisiblePanes & ExplorerPane.Navigation) != 0 ? ExplorerPaneState.DefaultOn : ExplorerPaneState.DefaultOff | ExplorerPaneState.Force;
			else
				peps = defaultPanes ? ExplorerPaneState.DontCare : ExplorerPaneState.DefaultOff | ExplorerPaneState.Force;
			return S_OK;
		}

		#endregion
	}
}
