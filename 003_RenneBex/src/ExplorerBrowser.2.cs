/*
 * Hosts a native shell explorer browser inside a WinForms user control and adds a strip docked
 * along the top that holds an address combo box and a search box. A hidden ShellBrowser instance
 * holds the current folder: FolderIdList, Path, SpecialFolder and connector callbacks write to it
 * and then ask the native wrapper to browse there. Native NavigationCompleted callbacks write the
 * reached location back and report it to events and to a ShellControlConnector. The native browser
 * is built in OnCreateControl, torn down when the handle is destroyed, and rebuilt wholesale by
 * FullRefresh, which F5, content filter changes and the Refresh overloads lead to. A
 * BeginUpdate/EndUpdate counter suppresses nested refreshes and CheckMode changes during those
 * rebuilds, and an application message filter routes keyboard and mouse messages from the native
 * windows back into this control.
 */
namespace RenneBex
{
    using Cysaren.Design;
    using RenneBex.Com;
    using RenneBex.IO;
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Drawing;
    using System.Drawing.Design;
    using System.IO;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Threading;
    using System.Windows.Forms;

    [ToolboxBitmap(typeof(global::ResourceLocator), "RenneBex.Resources.ExplorerBrowser.png")]
    [ToolboxItem(true)]
    [Description("This component embeds the native windows ExplorerBrowser control into a .net component.")]
    public partial class ExplorerBrowser : UserControl, IMessageFilter, IShellControl, IShellControlConnectorTarget, ISupportInitialize, ISupportInitializeNotification, IShellBrowserEvents
    {
        /// <summary>
        /// Nesting counter for BeginUpdate/EndUpdate; while it is above zero FullRefresh returns at
        /// once and the CheckMode setter ignores its value. It is changed with Interlocked so
        /// paired calls always balance.
        /// </summary>
        private int m_LockFolderSettings;
        /// <summary>
        /// Supplies the window handle the native browser is created in and paints the design-time
        /// background.
        /// </summary>
        private PaintHelper m_Designer;
        private ShellComboBox m_ctlShell;
        private ShellSearchEdit m_ctlSearch;
        /// <summary>
        /// Top strip whose Panel1 holds the address combo box and Panel2 the search box; it stays
        /// null until OnCreateControl runs, and several methods test for that.
        /// </summary>
        private SplitContainer m_ctlView;
        private bool m_IsInitialized;
        /// <summary>
        /// COM object of the hosted browser. It is null before SetupExplorerBrowser, after
        /// CleanupExplorerBrowser, and on systems older than Vista, and that null makes tab
        /// handling, resizing, navigation and message filtering no-ops.
        /// </summary>
        private IComExplorerBrowser m_Explorer;
        private NativeExplorerBrowser m_Native;
        /// <summary>
        /// Holds the current folder for the whole control; navigation, path reporting and shell
        /// commands on the current folder all read their location from here.
        /// </summary>
        private ShellBrowser m_ctlShared;
        /// <summary>
        /// Lazily filled caches behind Items, SelectedItems and CheckedItems. CleanupSelectionCache
        /// drops them on every state change and navigation, and CleanupExplorerBrowser disposes
        /// them.
        /// </summary>
        private SystemShellListItemCollection<BaseShellItem> m_AddItemOwnElements;
        private SystemShellListItemCollection<BaseShellItem> m_SelOwnElements;
        private SystemShellListItemCollection<BaseShellItem> m_CheckedOwnElements;
        private ShellControlConnector m_ShellConnector;
        /// <summary>
        /// Timer that NavigationCompleted starts after each navigation.
        /// </summary>
        private System.Timers.Timer m_Timer;
        /// <summary>
        /// Sort direction cached from the last GroupBy or GroupDirection read or write; the GroupBy
        /// setter and Ungroup reuse it, so a column change keeps the previous direction.
        /// </summary>
        private ViewSortDirection m_GroupDirection;

        public ExplorerBrowser()
        {
            this.m_Native = new NativeExplorerBrowser();
            this.m_ctlShared = new ShellBrowser();
            this.m_ctlShared.SpecialFolder = ShellFolder.Drives;
            this.m_GroupDirection = ViewSortDirection.Ascending;
            // Filter changes only trigger a FullRefresh after EndInit, so designer-serialized
            // filter settings do not rebuild the browser during initialization.
            this.m_Native.Filter().FilterChanged += new EventHandler(this.OnContentFilterChanged);
            this.m_Designer = new PaintHelper(this);
            this.m_Timer = new System.Timers.Timer(200.0);
            this.m_Timer.Enabled = false;
            // With SynchronizingObject set to this control, Elapsed is marshalled onto the UI
            // thread, so the handler can touch controls directly.
            this.m_Timer.SynchronizingObject = this;
            this.m_Timer.Elapsed += new System.Timers.ElapsedEventHandler(this.OnTimerElapsed);
        }

        /// <summary>
        /// Custom tab order: a forward tab out of the top strip jumps into the navigation pane when
        /// that pane is visible and has a window, otherwise into the view. Every other case,
        /// including backward tabs and no native browser, uses the default WinForms handling.
        /// </summary>
        protected override bool ProcessTabKey(bool forward)
        {
            if (this.m_Explorer == null)
            {
                return base.ProcessTabKey(forward);
            }

            IntPtr ptr = IntPtr.Zero;
            if ((this.m_ctlView != null) && this.m_ctlView.ContainsFocus && forward)
            {
                if (!this.VisiblePanes.HasFlag(ExplorerPane.Navigation) || (this.m_Native.GetNavigationPaneHandle() == IntPtr.Zero))
                {
                    ptr = this.m_Native.GetViewHandle();
                }
                else
                {
                    ptr = this.m_Native.GetNavigationPaneHandle();
                }
            }
            if (ptr == IntPtr.Zero)
            {
                return base.ProcessTabKey(forward);
            }
            // A target equal to the combo box handle moves focus through WinForms; any other
            // target is a native window and gets focus directly.
            if (ptr == this.m_ctlShell.Handle)
            {
                this.m_ctlShell.SelectNextControl(this.m_ctlShell, true, true, true, true);
            }
            else
            {
                NativeMethods.ByteSizeFormat.SetFocus(ptr);
            }
            return true;
        }

        private void RaiseNavigationComplete()
        {
            if (this.NavigationComplete != null)
            {
                this.NavigationComplete(this, new EventArgs());
            }
        }

        private void OnContentFilterChanged(object sender, EventArgs e)
        {
            if (this.m_IsInitialized)
            {
                this.FullRefresh();
            }
        }

        /// <summary>
        /// Builds the top strip first so that SetupExplorerBrowser can subtract its height from the
        /// native browser's rectangle. The native browser is then created and navigated inside an
        /// update block, so a filter change or CheckMode assignment fired during setup cannot start
        /// a nested rebuild.
        /// </summary>
        protected override void OnCreateControl()
        {
            base.OnCreateControl();
            this.BackColor = SystemColors.Window;
            // The folder id list is handed to the native wrapper before any native object exists;
            // NavigateToCurrentFolder repeats this for every later navigation.
            this.m_Native.AliasIdList(this.m_ctlShared.FolderIdList);
            this.OnBeforeFullRefresh();
            this.m_ctlView = new SplitContainer();
            this.m_ctlView.Dock = DockStyle.Top;
            this.m_ctlView.SplitterWidth = 10;
            this.m_ctlView.SplitterDistance = this.m_ctlView.Width;
            this.m_ctlView.TabStop = false;
            this.m_ctlShell = new ShellComboBox();
            this.m_ctlShell.Parent = this;
            this.m_ctlShell.Dock = DockStyle.Fill;
            this.m_ctlView.Panel1.Controls.Add(this.m_ctlShell);
            this.m_ctlSearch = new ShellSearchEdit();
            this.m_ctlSearch.Parent = this;
            this.m_ctlSearch.Font = this.m_ctlShell.Font;
            this.m_ctlSearch.Dock = DockStyle.Fill;
            this.m_ctlView.Panel2.Controls.Add(this.m_ctlSearch);
            // The strip is as tall as the taller of its two children, e.g. 23 for a 23-pixel combo
            // box and a 21-pixel search box.
            this.m_ctlView.Height = Math.Max(this.m_ctlShell.Height, this.m_ctlSearch.Height);
            this.Controls.Add(this.m_ctlView);
            this.m_ctlView.BringToFront();
            this.BeginUpdate();
            try
            {
                this.SetupExplorerBrowser();
                // View and thumbnail size are read before navigating and written back afterwards
                // when the view is not Auto, so the configured view survives the first browse.
                FolderViewMode view = this.View;
                int thumbnailSize = this.ThumbnailSize;
                this.NavigateToCurrentFolder();
                if (this.View != FolderViewMode.Auto)
                {
                    this.m_Native.SetFolderSettings(view, thumbnailSize);
                }
            }
            finally
            {
                this.EndUpdate();
            }
            // An existing connector is kept; otherwise a fresh private one is created. Assigning
            // through the property registers this control, passes the connector to both child
            // controls and reports the current path.
            ShellControlConnector shellControlConnector = this.m_ShellConnector;
            if (shellControlConnector == null)
            {
                shellControlConnector = new ShellControlConnector();
            }
            this.ShellControlConnector = shellControlConnector;
            ((IShellBrowserEvents)this).SetPaneVisibility();
        }

        protected override void OnHandleDestroyed(EventArgs e)
        {
            // Releases the native browser and removes the message filter while the window still
            // exists; FullRefresh calls the same method before building a new browser.
            this.CleanupExplorerBrowser();
            base.OnHandleDestroyed(e);
        }

        private void RaiseSelectionChanged()
        {
            if (this.SelectionChanged != null)
            {
                this.SelectionChanged(this, new EventArgs());
            }
        }

        /// <summary>
        /// Raises DefaultAction with a default-command args object; a handler that sets
        /// InvocationProcessed cancels the native default action through the passed
        /// CancelEventArgs.
        /// </summary>
        private void RaiseDefaultAction(CancelEventArgs e)
        {
            InvokeCommandEventArgs args = new InvokeCommandEventArgs((string)ShellCommand.Default);
            args.InvocationProcessed = false;
            if (this.DefaultAction != null)
            {
                this.DefaultAction(this, args);
            }
            if (args.InvocationProcessed)
            {
                e.Cancel = true;
            }
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        /// <summary>
        /// Undoes SetupExplorerBrowser step by step: message filter, cached item collections, the
        /// three forwarded handlers, the COM reference and the native window. Nulling m_Explorer
        /// last makes every later native-dependent path inert until the next setup.
        /// </summary>
        private void CleanupExplorerBrowser()
        {
            Application.RemoveMessageFilter(this);
            if (this.m_AddItemOwnElements != null)
            {
                this.m_AddItemOwnElements.Dispose();
                this.m_AddItemOwnElements = null;
            }
            if (this.m_SelOwnElements != null)
            {
                this.m_SelOwnElements.Dispose();
                this.m_SelOwnElements = null;
            }
            if (this.m_CheckedOwnElements != null)
            {
                this.m_CheckedOwnElements.Dispose();
                this.m_CheckedOwnElements = null;
            }
            // Passes the event's current delegate value, the same way SetupExplorerBrowser
            // registers it.
            this.m_Native.RemoveAddItemHandler(this.AddItem);
            this.m_Native.RemoveNavigationPendingHandler(this.NavigationPending);
            this.m_Native.RemoveNavigationFailedHandler(this.NavigationFailed);
            NativeMethods.ByteSizeFormat.SafeRelease(this.m_Explorer, null);
            this.m_Native.Destroy();
            this.m_Explorer = null;
        }

        /// <summary>
        /// Reports design mode when the component's DesignMode is set, when the LicenseManager is
        /// in design-time mode, or when the current process name contains the literal checked
        /// below. The last test also covers designer hosts where DesignMode is still false, e.g.
        /// during construction.
        /// </summary>
        internal bool IsInDesignMode()
        {
            bool D = base.DesignMode;
            if (!D && (LicenseManager.UsageMode == LicenseUsageMode.Designtime))
            {
                D = true;
            }
            if (!D)
            {
                using (Process P = Process.GetCurrentProcess())
                {
                    return P.ProcessName.ToLowerInvariant().Contains("devenv");
                }
            }
            return D;
        }

        [Category("ShellBrowser")]
        [Description("Connects this control to a ShellControlConnector component, which allows to synchronize several shell controls.")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [DefaultValue((string)null)]
        public ShellControlConnector ShellControlConnector
        {
            get
            {
                return this.m_ShellConnector;
            }
            set
            {
                // Only a different connector is swapped: the old one deregisters this control and
                // the new one registers it. The propagation to the child controls and the path
                // report below run on every assignment, including assigning the same connector
                // again.
                if (this.m_ShellConnector != value)
                {
                    ShellControlConnector connector = this.m_ShellConnector;
                    while (connector != null)
                    {
                        connector.DeregisterShellControl(this);
                        break;
                    }
                    this.m_ShellConnector = value;
                    if (this.m_ShellConnector != null)
                    {
                        this.m_ShellConnector.RegisterShellControl(this);
                    }
                }
                if (this.m_ctlShell != null)
                {
                    this.m_ctlShell.ShellControlConnector = value;
                }
                if (this.m_ctlSearch != null)
                {
                    this.m_ctlSearch.ShellControlConnector = value;
                }
                if (this.m_ShellConnector != null)
                {
                    // Pushes the current folder so a newly attached connector and its other
                    // controls start at this control's location.
                    this.m_ShellConnector.PathChanged(this, this.m_ctlShared.FolderIdList);
                }
            }
        }

        [Category("ShellBrowser")]
        [Description("Gets or sets the current location.")]
        [EditorBrowsable(EditorBrowsableState.Always)]
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ItemIdList FolderIdList
        {
            get
            {
                return this.m_ctlShared.FolderIdList;
            }
            // SetFolderIdList rejects null, invalid and equal locations, so only a real change
            // navigates and reports to the connector. ArgumentException and
            // DirectoryNotFoundException become a NavigationFailed event; any other exception is
            // rethrown with its stack intact.
            set
            {
                try
                {
                    if (this.SetFolderIdList(value))
                    {
                        this.NavigateToCurrentFolder();
                        this.ReportPathChange();
                    }
                }
                catch (Exception exception)
                {
                    ArgumentException e = exception as ArgumentException;
                    if ((e != null) || (exception is DirectoryNotFoundException))
                    {
                        if (this.NavigationFailed != null)
                        {
                            this.NavigationFailed(this, new EventArgs());
                        }
                    }
                    else
                    {
                        throw;
                    }
                }
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public SHCOLUMNID GroupBy
        {
            get
            {
                // Reading GroupBy also refreshes the cached direction. When the view offers no
                // IFolderView2, the default info is returned.
                GroupByInfo info = this.GetGroupByInfo();
                this.m_GroupDirection = (ViewSortDirection)info.Direction;
                return info.ColumnId;
            }
            set
            {
                // Writes the column together with the cached direction, so setting GroupDirection
                // before GroupBy keeps that direction.
                this.SetGroupBy(value, this.m_GroupDirection == ViewSortDirection.Ascending);
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ViewSortDirection GroupDirection
        {
            get
            {
                this.m_GroupDirection = (ViewSortDirection)this.GetGroupByInfo().Direction;
                return this.m_GroupDirection;
            }
            set
            {
                // Regroups by the column currently in use with the new direction, then caches the
                // direction for later GroupBy writes and for Ungroup.
                this.SetGroupBy(this.GetGroupByInfo().ColumnId, value == ViewSortDirection.Ascending);
                this.m_GroupDirection = value;
            }
        }

        [Description("This property allows you to get or set path of the folder, that should be displayed.")]
        [Category("ShellBrowser")]
        public string Path
        {
            // Returns the folder's file-system path; when that is null or empty, the id list's
            // display path is returned instead.
            get
            {
                string folder = this.m_ctlShared.Folder;
                if (string.IsNullOrEmpty(folder))
                {
                    folder = this.m_ctlShared.FolderIdList.DisplayPath;
                }
                return folder;
            }
            set
            {
                // An unparsable or invalid path does not navigate; it shows a message or only
                // logs, depending on ShowErrorMessages. A valid one goes through the FolderIdList
                // setter and its change check.
                ItemIdList list = ItemIdList.Parse(value);
                while ((list == null) || list.IsInvalid)
                {
                    ShellBrowser.ShowErrorMessage(Strings.ExplorerBrowserInvalidPath + " (" + value + ")", this.ShowErrorMessages, null);
                    return;
                }
                this.FolderIdList = list;
            }
        }

        [Description("If set to true the component will show a MessageBox if an error occured otherwise the errors will only be logged to the Debug output.")]
        [DefaultValue(false)]
        [Category("Appearance")]
        public bool ShowErrorMessages
        {
            get
            {
                return this.m_ctlShared.ShowErrorMessages;
            }
            set
            {
                if (this.m_ctlShared.ShowErrorMessages != value)
                {
                    this.m_ctlShared.ShowErrorMessages = value;
                }
            }
        }

        [Description("SpecialFolder allows you to set or get the type of the currently listed folder.")]
        [Category("ShellBrowser")]
        [DefaultValue(ShellFolder.Drives)]
        public ShellFolder SpecialFolder
        {
            get
            {
                return this.m_ctlShared.SpecialFolder;
            }
            set
            {
                // UserNetwork, UserNetworkPlaces and Workgroup are ignored; every other value
                // navigates through the FolderIdList setter.
                while ((value != ShellFolder.UserNetwork) && (value != ShellFolder.UserNetworkPlaces))
                {
                    if (value != ShellFolder.Workgroup)
                    {
                        this.FolderIdList = new ItemIdList(value);
                    }
                    break;
                }
            }
        }

        [DefaultValue(FolderViewMode.Auto)]
        [Description("Allows to set the different view modes of the ExplorerBrowser control.")]
        [Category("ShellBrowser")]
        public FolderViewMode View
        {
            get
            {
                return this.m_Native.ViewModeGetCurrentView();
            }
            set
            {
                this.m_Native.ViewModeSetCurrentView(value);
            }
        }

        [Description("Gets or sets the size of the icons that is applied when ViewMode is set to FolderViewMode.Thumbnail")]
        [Category("ShellBrowser")]
        public int ThumbnailSize
        {
            get
            {
                return this.m_Native.ThumbnailSizeGet();
            }
            set
            {
                this.m_Native.ThumbnailSizeSet(value);
            }
        }

        [DefaultValue(ExplorerPane.Details)]
        [Description("Gets or sets the panes that are/should be visible.")]
        [Category("ShellBrowser")]
        [Editor(typeof(ExplorerPaneEditor), typeof(UITypeEditor))]
        public ExplorerPane VisiblePanes
        {
            get
            {
                return this.m_Native.PanesGet();
            }
            // The search box is only kept together with the address bar. If the search box is
            // currently shown and the new value lacks AddressBar, SearchBox is cleared, e.g.
            // AddressBar|SearchBox followed by SearchBox|Navigation yields Navigation. The test
            // reads the current panes, not the new value.
            set
            {
                bool searchBoxVisible = this.m_Native.PanesGet().HasFlag(ExplorerPane.SearchBox);
                if (searchBoxVisible && !value.HasFlag(ExplorerPane.AddressBar))
                {
                    value &= ~ExplorerPane.SearchBox;
                }
                this.m_Native.PanesSet(value);
            }
        }

        [Description("Gets or sets the FolderFlags that specify how the ListView displays its content.")]
        [Category("ShellBrowser")]
        [DefaultValue(FolderFlags.NoHeaderInAllViews)]
        public FolderFlags ViewFolderFlags
        {
            get
            {
                return this.m_Native.FolderFlagsGet();
            }
            // The flags are stored at once but are pushed to a live browser only when one exists,
            // passing -1 in place of a thumbnail size.
            set
            {
                this.m_Native.FolderFlagsSet(value);
                if (this.m_Explorer != null)
                {
                    this.m_Native.ApplyFolderSettings(-1);
                }
            }
        }

        [Description(" Gets or sets a value indicating whether the control displays checkboxes")]
        [Category("ShellBrowser")]
        [Browsable(false)]
        public bool AutoCheckSelect
        {
            get
            {
                return this.m_Native.AutoCheckSelectGetCurrent();
            }
            set
            {
                this.m_Native.AutoCheckSelectSetCurrent(value);
            }
        }

        [Description("Gets or sets a value defining the current CheckMode. Note: FolderViewMode.SmallIcon and CheckMode.Checkboxes do not work correctly, so in this ViewMode the value will be changed to AutoSelect.")]
        [Category("ShellBrowser")]
        [DefaultValue(CheckMode.Off)]
        public CheckMode CheckMode
        {
            get
            {
                return this.m_Native.CheckModeGet();
            }
            // Ignored while an update block is open, e.g. during OnCreateControl or FullRefresh.
            set
            {
                if (this.m_LockFolderSettings <= 0)
                {
                    this.m_Native.CheckModeSet(value);
                }
            }
        }

        [Description("Gets or sets a value indicating if column headers should be shown.")]
        [Category("ShellBrowser")]
        [DefaultValue(ExplorerShowHeader.FirstView)]
        public ExplorerShowHeader ShowHeader
        {
            get
            {
                return this.m_Native.ShowHeaderGet();
            }
            set
            {
                this.m_Native.ShowHeaderSet(value);
            }
        }

        [Category("ShellBrowser")]
        [Description("A ShellItemFilter specifying filter criteria for the control.")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [DefaultValue((string)null)]
        public ShellItemFilter ContentFilter
        {
            get
            {
                return this.m_Native.Filter();
            }
            set
            {
                this.m_Native.Filter(value);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Always)]
        [Browsable(false)]
        [Description("Collection of items contained in the ExplorerBrowser.")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public SystemShellListItemCollection<BaseShellItem> Items
        {
            // Built on first access from the native view and reused until a state change, a
            // navigation or a cleanup clears the cache. Callers holding the returned collection
            // therefore keep a snapshot.
            get
            {
                if (this.m_AddItemOwnElements == null)
                {
                    this.m_AddItemOwnElements = this.m_Native.FillAddItem();
                }
                return this.m_AddItemOwnElements;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Always)]
        [Browsable(false)]
        [Description("Collection of items that are selected in the ExplorerBrowser.")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public SystemShellListItemCollection<BaseShellItem> SelectedItems
        {
            get
            {
                if (this.m_SelOwnElements == null)
                {
                    this.m_SelOwnElements = this.m_Native.FillSelection();
                }
                return this.m_SelOwnElements;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Always)]
        [Browsable(false)]
        [Description("Gets or sets the selected item identifier list. A previous selection is removed.")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ItemIdList SelectedItemIdList
        {
            // Returns the absolute id list of the first selected item, or null when nothing is
            // selected.
            get
            {
                SystemShellListItemCollection<BaseShellItem> selectedItems = this.SelectedItems;
                while (selectedItems.Count >= 1)
                {
                    return selectedItems[0].AbsoluteItemIdList;
                }
                return null;
            }
            // Does nothing without a folder view. A null or invalid value clears the selection;
            // otherwise only the last part of the id list is passed to the view, which selects it
            // alone and scrolls it into view.
            set
            {
                IFolderViewObject folderView = this.GetFolderViewObject();
                if (folderView == null)
                {
                    return;
                }
                if ((value == null) || value.IsInvalid)
                {
                    folderView.SelectItem(IntPtr.Zero, SelectionFlags.DeselectOthers);
                    return;
                }
                folderView.SelectItem(value.LastPart().GetPidl(), SelectionFlags.Select | SelectionFlags.DeselectOthers | SelectionFlags.EnsureVisible);
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Description("Gets the checked items. Same as selected items.")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public SystemShellListItemCollection<BaseShellItem> CheckedItems
        {
            get
            {
                if (this.m_CheckedOwnElements == null)
                {
                    this.m_CheckedOwnElements = this.m_Native.FillCheckedItems();
                }
                return this.m_CheckedOwnElements;
            }
        }

        [Category("ShellBrowser")]
        [Description("This event occurs if a ListItem is to be added to the list. If the CanAdd property of the event args is set to false in an event handler, the item will not be added to the listview.")]
        public event EventHandler<AddBaseItemEventArgs> AddItem;

        [Description("This event occurs, if a selection changed in the listview")]
        [Category("ShellBrowser")]
        public event EventHandler SelectionChanged;

        [Description("This event occurs right before the FullRefresh method is called.")]
        [Category("ShellBrowser")]
        public event EventHandler BeforeFullRefresh;

        [Category("ShellBrowser")]
        [Description("This event occurs if the path changed that the control displays.")]
        public event EventHandler PathChanged;

        [Description("This event happens on view changes of the control.")]
        [Category("ShellBrowser")]
        public event EventHandler ViewChanged;

        [Category("ShellBrowser")]
        [Description("Occurs when navigating to a folder has been completed successfully.")]
        public event EventHandler NavigationComplete;

        [Category("ShellBrowser")]
        [Description("Occurs when navigating to a folder has failed.")]
        public event EventHandler NavigationFailed;

        [Category("ShellBrowser")]
        [Description("Occurs before navigating to a folder. The operation can be canceled using the Cancel property of the passed EventArgs. ")]
        public event EventHandler<FolderChangingEventArgs> NavigationPending;

        [Description("This event occurs when the user triggers the default command, e.g. double clicked on an item.")]
        [Category("ShellBrowser")]
        public event EventHandler<InvokeCommandEventArgs> DefaultAction;

        /// <summary>
        /// Returns a default-initialized state when no folder view is available.
        /// </summary>
        internal FolderViewState GetCurrentFolderViewState()
        {
            FolderViewState state = default(FolderViewState);
            IFolderViewObject folderView = this.GetFolderViewObject();
            if (folderView != null)
            {
                folderView.GetCurrentInfo(ref state);
            }
            return state;
        }

        public void BeginUpdate()
        {
            Interlocked.Increment(ref this.m_LockFolderSettings);
        }

        /// <summary>
        /// Decrements the counter without a floor check, so each EndUpdate must follow a
        /// BeginUpdate. In design mode the control is repainted after every EndUpdate.
        /// </summary>
        public void EndUpdate()
        {
            Interlocked.Decrement(ref this.m_LockFolderSettings);
            if (this.IsInDesignMode())
            {
                base.Invalidate();
            }
        }

        public bool IsUpdating()
        {
            return (this.m_LockFolderSettings > 0);
        }

        /// <summary>
        /// Before EndInit this does nothing; FullRefresh uses it to switch auto check-select off
        /// before the rebuild.
        /// </summary>
        private void SetAutoCheckSelect(bool pSet)
        {
            if (this.IsInitialized)
            {
                this.m_Native.EnableAutoCheckSelect(pSet);
            }
        }

        /// <summary>
        /// Reapplies folder settings with the thumbnail size saved before a rebuild; skipped before
        /// EndInit.
        /// </summary>
        private void SetChangeDisplay(int pThumbnailSize)
        {
            if (!this.IsInitialized)
            {
                return;
            }
            this.m_Native.ApplyFolderSettings(pThumbnailSize);
            if ((this.m_Explorer != null) && this.IsInDesignMode())
            {
                base.Invalidate();
            }
        }

        internal IFolderView GetFolderView()
        {
            return this.m_Native.GetFolderView();
        }

        internal IFolderViewObject GetFolderViewObject()
        {
            return this.m_Native.GetFolderViewObject();
        }

        /// <summary>
        /// Converts the view's ascending flag into Direction 1 or -1. Without an IFolderView2 the
        /// default info is returned.
        /// </summary>
        private GroupByInfo GetGroupByInfo()
        {
            GroupByInfo info = default(GroupByInfo);
            IFolderView folderView = this.GetFolderView();
            IFolderView2 folderView2 = folderView as IFolderView2;
            if (folderView2 != null)
            {
                SHCOLUMNID columnId;
                bool ascending;
                folderView2.GetGroupBy(out columnId, out ascending);
                info.ColumnId = columnId;
                info.Direction = ascending ? 1 : -1;
            }
            return info;
        }

        /// <summary>
        /// Returns false when the view lacks IFolderView2 or the call reports failure; callers
        /// ignore the result.
        /// </summary>
        private bool SetGroupBy(SHCOLUMNID pscid, bool ascending)
        {
            IFolderView folderView = this.GetFolderView();
            return (folderView is IFolderView2) && NativeMethods.Succeeded((folderView as IFolderView2).SetGroupBy(ref pscid, ascending));
        }

        /// <summary>
        /// Returns true only for a valid id list that differs from the current folder under the
        /// NavigationWindowSyncTreeFolderFilter comparison; an equal location stops here, so no
        /// navigation and no connector report follow.
        /// </summary>
        private bool SetFolderIdList(ItemIdList new_folder)
        {
            ItemIdList folderIdList = new_folder;
            while ((folderIdList == null) || folderIdList.IsInvalid)
            {
                return false;
            }
            if (new_folder.CompareTo(this.m_ctlShared.FolderIdList, ItemIdListComparison.NavigationWindowSyncTreeFolderFilter) == 0)
            {
                return false;
            }
            this.m_ctlShared.FolderIdList = new_folder;
            return true;
        }

        /// <summary>
        /// Design mode and a missing connector both skip the report.
        /// </summary>
        private void ReportPathChange()
        {
            if (this.ShellControlConnector == null || this.IsInDesignMode())
            {
                return;
            }
            this.ShellControlConnector.PathChanged(this, this.m_ctlShared.FolderIdList);
        }

        /// <summary>
        /// Hands the current folder to the native wrapper even when no browser exists yet, and
        /// browses there when one does. COM failures are swallowed silently; a missing file shows
        /// or logs an invalid-path message.
        /// </summary>
        private void NavigateToCurrentFolder()
        {
            if ((this.m_ctlShared == null) || (this.m_ctlShared.FolderIdList == null) || this.m_ctlShared.FolderIdList.IsInvalid)
            {
                return;
            }
            this.m_Native.AliasIdList(this.m_ctlShared.FolderIdList);
            if (this.m_Explorer != null)
            {
                try
                {
                    this.m_Explorer.BrowseToIDList(this.m_ctlShared.FolderIdList.GetPidl(), 0u);
                }
                catch (COMException)
                {
                }
                catch (FileNotFoundException exception)
                {
                    ShellBrowser.ShowErrorMessage(Strings.ExplorerBrowserInvalidPath, this.ShowErrorMessages, exception);
                }
            }
        }

        /// <summary>
        /// Sees key-up events both from WinForms and from PreFilterMessage, which adds the modifier
        /// keys so the Alt checks below work for keys pressed inside the native windows. F5
        /// rebuilds this control and asks the connector to refresh the others; Alt+Left and
        /// Alt+Right step the connector's history by -1 and +1.
        /// </summary>
        protected override void OnKeyUp(KeyEventArgs e)
        {
            base.OnKeyUp(e);
            if (e.Handled)
            {
                return;
            }
            while (e.KeyCode == Keys.F5)
            {
                this.FullRefresh();
                if (this.ShellControlConnector != null)
                {
                    this.ShellControlConnector.SmartRefreshControls(this);
                }
                e.Handled = true;
                return;
            }
            if (e.KeyCode == Keys.Left && e.Alt && this.ShellControlConnector != null)
            {
                this.ShellControlConnector.MoveInHistory(-1);
            }
            else if (e.KeyCode == Keys.Right && e.Alt && this.ShellControlConnector != null)
            {
                this.ShellControlConnector.MoveInHistory(1);
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            while (this.IsInDesignMode() && (e != null))
            {
                this.m_Designer.DrawBackgroundGraphics(e.Graphics);
                break;
            }
        }

        protected override void OnResize(EventArgs e)
        {
            this.UpdateSizes();
            base.OnResize(e);
        }

        /// <summary>
        /// The native browser sits below the top strip with a 5-pixel gap when the strip is
        /// visible, e.g. client 0,0,400,300 with a 23-pixel strip gives a top of 28.
        /// </summary>
        private void UpdateSizes()
        {
            if (this.m_Explorer == null)
            {
                return;
            }
            RECT rect = new RECT(base.ClientRectangle);
            if ((this.m_ctlView != null) && this.m_ctlView.Visible)
            {
                rect.top += this.m_ctlView.Height + 5;
            }
            this.m_Native.SetRectangle(rect);
        }

        protected virtual void OnBeforeFullRefresh()
        {
            if (this.BeforeFullRefresh != null)
            {
                this.BeforeFullRefresh(this, new EventArgs());
            }
        }

        protected virtual void OnPathChanged()
        {
            if (this.PathChanged != null)
            {
                this.PathChanged(this, new EventArgs());
            }
        }

        private void InvalidateCallback(object state)
        {
            base.Invalidate();
        }

        /// <summary>
        /// Design mode only: repaints now and queues a second repaint through WorkerThreadPool,
        /// passing the handle and 800 as arguments.
        /// </summary>
        private void InvalidateDelayed()
        {
            if (this.IsInDesignMode())
            {
                base.Invalidate();
                WorkerThreadPool.Instance.QueueUserWorkItem(new WaitCallback(this.InvalidateCallback), null, (int)this.Handle, 800);
            }
        }

        /// <summary>
        /// Drops the three cached collections without disposing them, so the next access to Items,
        /// SelectedItems or CheckedItems queries the native view again.
        /// </summary>
        private void CleanupSelectionCache()
        {
            this.m_AddItemOwnElements = null;
            this.m_SelOwnElements = null;
            this.m_CheckedOwnElements = null;
        }

        /// <summary>
        /// Creates the native browser only on Vista or later; on older systems m_Explorer stays
        /// null and the control shows just the top strip.
        /// </summary>
        private void SetupExplorerBrowser()
        {
            if (!ShellBrowserBase.IsVistaOrLater)
            {
                return;
            }
            RECT rect = new RECT(base.ClientRectangle);
            if ((this.m_ctlView != null) && this.m_ctlView.Visible)
            {
                rect.top += this.m_ctlView.Height + 5;
            }
            // Frames are always requested; the native border is dropped when this control has no
            // border.
            ExplorerBrowserOptions options = ExplorerBrowserOptions.ShowFrames;
            if (this.BorderStyle == BorderStyle.None)
            {
                options |= ExplorerBrowserOptions.NoBorder;
            }
            this.m_Native.Initialize(this.m_Designer.GetWindowHandle(), rect, !this.IsInDesignMode(), options);
            this.m_Native.SetEventSink(this);
            // Each call hands over the event's current delegate value. Delegates are immutable, so
            // handlers subscribed later are not part of that value until the next setup, e.g. a
            // FullRefresh.
            this.m_Native.AddNavigationFailedHandler(this.NavigationFailed);
            this.m_Native.AddNavigationPendingHandler(this.NavigationPending);
            this.m_Native.AddAddItemHandler(this.AddItem);
            this.m_Explorer = this.m_Native.GetExplorerObject();
            // The filter lets PreFilterMessage see messages meant for the native child windows;
            // CleanupExplorerBrowser removes it, so every rebuild adds exactly one filter again.
            Application.AddMessageFilter(this);
        }

        [Category("ShellBrowser")]
        [Description("The current version of the ShellBrowser.")]
        [Browsable(true)]
        [EditorBrowsable(EditorBrowsableState.Always)]
        public string Version
        {
            get
            {
                return Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }
        }

        public int IndexOf(ItemIdList pItemIdList)
        {
            return this.m_Native.IndexOf(pItemIdList, this.Items);
        }

        /// <summary>
        /// Looks the path up as a full id list first. When that yields a negative index, it retries
        /// with an id list built from the current shell folder and the path's file name alone, so a
        /// bare name in the current folder is also found.
        /// </summary>
        public int IndexOf(string pPath)
        {
            int index = this.IndexOf(new ItemIdList(pPath));
            if (index < 0)
            {
                index = this.IndexOf(ItemIdList.Create(((ShellBrowserBase)this.m_ctlShared).GetShellFolder(), ShellPathHelper.GetFileName(pPath)));
            }
            return index;
        }

        /// <summary>
        /// The index refers to the Items collection, which is built on demand if it is not cached.
        /// </summary>
        public void SelectItem(int pIndex, bool pAdd = true)
        {
            this.m_Native.SelectItem(this.GetFolderViewObject(), this.Items, pIndex, pAdd);
        }

        public void CheckItem(int pIndex)
        {
            this.m_Native.CheckItem(this.GetFolderViewObject(), this.Items, pIndex);
        }

        public void EnsureVisible(int pIndex)
        {
            this.m_Native.EnsureVisible(this.GetFolderViewObject(), this.Items, pIndex);
        }

        public void DeselectAll()
        {
            this.m_Native.DeselectAll(this.GetFolderViewObject());
        }

        public void Ungroup()
        {
            // Passes the invalid column id to clear grouping and keeps the cached direction.
            this.SetGroupBy(SHCOLUMNID.ShellColumnInvalid, this.m_GroupDirection == ViewSortDirection.Ascending);
        }

        /// <summary>
        /// Rebuilds the whole native browser: it saves the thumbnail size, destroys and recreates
        /// the browser, navigates back to the current folder and reapplies the settings. An open
        /// update block skips the call entirely, and the early return for a missing handle still
        /// runs EndUpdate in the finally block.
        /// </summary>
        public virtual void FullRefresh()
        {
            if (this.m_LockFolderSettings > 0)
            {
                return;
            }
            this.BeginUpdate();
            try
            {
                if (!base.IsHandleCreated)
                {
                    return;
                }
                this.OnBeforeFullRefresh();
                this.SetAutoCheckSelect(false);
                int thumbnailSize = this.ThumbnailSize;
                this.CleanupExplorerBrowser();
                this.SetupExplorerBrowser();
                this.NavigateToCurrentFolder();
                this.SetChangeDisplay(thumbnailSize);
            }
            finally
            {
                this.EndUpdate();
            }
        }

        /// <summary>
        /// Chooses the target from the selection. With nothing selected, paste goes to the current
        /// folder. With one item, opening a folder or a link to a folder navigates there instead of
        /// launching, and any other command runs on that item. Otherwise the command runs on the
        /// file paths of all selected items, and false comes back when there are none.
        /// </summary>
        public bool InvokeCommandOnSelected(ShellCommand command)
        {
            SystemShellListItemCollection<BaseShellItem> selectedItems = this.SelectedItems;
            if ((selectedItems.Count == 0) && ShellCommand.IsPaste(command))
            {
                using (ShellBrowser folder = new ShellBrowser())
                {
                    folder.AbsoluteItemIdList = this.m_ctlShared.FolderIdList;
                    return folder.InvokeContextMenuCommand(ShellCommand.Paste);
                }
            }
            if (selectedItems.Count == 1)
            {
                ItemIdList itemIdList = selectedItems[0].AbsoluteItemIdList;
                using (ShellBrowser item = new ShellBrowser(this.m_ctlShared))
                {
                    item.AbsoluteItemIdList = itemIdList;
                    if (ShellCommand.IsOpen(command) || ShellCommand.IsDefault(command))
                    {
                        ItemIdList linkTarget = (item.AbsoluteItemIdList == null) ? null : item.AbsoluteItemIdList.LinkTarget;
                        if ((linkTarget != null) && !linkTarget.IsInvalid && linkTarget.IsFolder)
                        {
                            // Unlike the FolderIdList setter, this skips the change check and
                            // ReportPathChange; the connector learns the new path when
                            // NavigationCompleted calls ReportPathChange.
                            this.m_ctlShared.FolderIdList = linkTarget;
                            this.NavigateToCurrentFolder();
                            return true;
                        }
                        if (item.IsFolder)
                        {
                            this.m_ctlShared.FolderIdList = itemIdList;
                            this.NavigateToCurrentFolder();
                            return true;
                        }
                    }
                    return item.InvokeContextMenuCommand(command);
                }
            }
            string[] filePaths = selectedItems.GetFilePaths();
            if (filePaths.Length < 1)
            {
                return false;
            }
            // The selected paths replace any earlier multi-object list on the shared browser
            // before the command runs.
            this.m_ctlShared.MultiObjects.Clear();
            this.m_ctlShared.MultiObjects.AddRange(filePaths);
            return this.m_ctlShared.InvokeContextMenuCommand(command);
        }

        public bool InvokeCommandOnFolder(ShellCommand command)
        {
            using (ShellBrowser folder = new ShellBrowser())
            {
                folder.AbsoluteItemIdList = this.m_ctlShared.FolderIdList;
                return folder.InvokeContextMenuCommand(command);
            }
        }

        /// <summary>
        /// Focus in the navigation pane means the command targets the current folder; any other
        /// focus targets the selection.
        /// </summary>
        public bool InvokeCommand(ShellCommand command)
        {
            if (NativeMethods.ByteSizeFormat.GetFocus() == this.m_Native.GetNavigationPaneHandle())
            {
                return this.InvokeCommandOnFolder(command);
            }
            return this.InvokeCommandOnSelected(command);
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ShellViewColumns Columns
        {
            get
            {
                return this.m_Native.GetColumns();
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ShellViewColumns AllColumns
        {
            get
            {
                return this.m_Native.GetAllColumns();
            }
        }

        public bool IsColumnAvailable(SHCOLUMNID pShellColumnId)
        {
            return this.AllColumns.Contains(pShellColumnId);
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
            // Assignments are discarded and the base value is always returned; the same holds for
            // BackgroundImage, BackgroundImageLayout and Font below.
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
        public override Font Font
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
        /// Returning true removes a message from normal dispatch. Messages for windows outside the
        /// native host, or any message while no browser exists, pass through untouched.
        /// </summary>
        bool IMessageFilter.PreFilterMessage(ref Message m)
        {
            int result = 1;
            if ((this.m_Explorer == null) || !NativeMethods.ByteSizeFormat.IsChild(this.m_Native.GetHostHandle(), m.HWnd))
            {
                return false;
            }
            bool isKeyMessage = false;
            KeyEventArgs eventArgs;
            switch (m.Msg)
            {
                // These codes are handled as key presses. The key code comes from WParam, and a
                // handler that sets Handled marks the message as consumed.
                case 0x100:
                case 0x104:
                    eventArgs = new KeyEventArgs((Keys)((int)m.WParam));
                    this.OnKeyDown(eventArgs);
                    isKeyMessage = true;
                    if (eventArgs.Handled)
                    {
                        result = 0;
                    }
                    break;

                case 0x101:
                case 0x105:
                    // Key releases also carry the current modifier keys, which OnKeyUp needs for
                    // its Alt shortcuts.
                    eventArgs = new KeyEventArgs(((Keys)((int)m.WParam)) | Control.ModifierKeys);
                    this.OnKeyUp(eventArgs);
                    isKeyMessage = true;
                    if (eventArgs.Handled)
                    {
                        result = 0;
                    }
                    break;

                // This range of codes is re-sent to this control's own window when the cursor lies
                // inside the client area; isKeyMessage stays false, so the original message is
                // still dispatched.
                case 0x201:
                case 0x202:
                case 0x203:
                case 0x204:
                case 0x205:
                case 0x206:
                case 0x207:
                case 0x208:
                case 0x209:
                    if (this.ClientRectangle.Contains(this.PointToClient(Cursor.Position)))
                    {
                        NativeMethods.ByteSizeFormat.SendMessage(base.Handle, m.Msg, m.WParam, m.LParam);
                    }
                    break;

                case 0x20a:
                    // The shifted value's low 16 bits are zero, so the Keys value holds only the
                    // current modifier keys and Control tests whether Ctrl is held. With Ctrl
                    // held, bits 16 to 31 of WParam are passed on as a signed delta, e.g.
                    // 0x00780000 gives 120 and 0xFF880000 gives -120.
                    eventArgs = new KeyEventArgs(((Keys)((ushort)(((long)m.WParam) << 0x10))) | Control.ModifierKeys);
                    if (eventArgs.Control)
                    {
                        short wheelDelta = (short)((((long)m.WParam) >> 0x10) & 0xffffL);
                        this.m_Native.MouseWheelScrolled(wheelDelta);
                    }
                    break;
            }
            if (!isKeyMessage)
            {
                return false;
            }
            // With focus in the navigation pane, the two key codes checked below go through
            // TranslateAcceleratorIO. Every other key message is sent straight to the pane and
            // always counts as consumed.
            if (NativeMethods.ByteSizeFormat.GetFocus() == this.m_Native.GetNavigationPaneHandle())
            {
                if ((Control.ModifierKeys == Keys.Control) && (((int)m.WParam) == 0x41))
                {
                    return ((IAcceleratorInput)this.m_Explorer).TranslateAcceleratorIO(ref m) == 0;
                }
                if (((int)m.WParam) == 9)
                {
                    return ((IAcceleratorInput)this.m_Explorer).TranslateAcceleratorIO(ref m) == 0;
                }
                NativeMethods.ByteSizeFormat.SendMessage(this.m_Native.GetNavigationPaneHandle(), m.Msg, m.WParam, m.LParam);
                return true;
            }
            // Focus inside the host lets the browser translate the key, and that result replaces
            // any Handled outcome from above. With focus outside the host, only Handled decides
            // whether the message is consumed.
            if (NativeMethods.ByteSizeFormat.IsChild(this.m_Native.GetHostHandle(), NativeMethods.ByteSizeFormat.GetFocus()))
            {
                result = ((IAcceleratorInput)this.m_Explorer).TranslateAcceleratorIO(ref m);
            }
            return (result == 0);
        }

        public void Refresh(RefreshLevel pLevel)
        {
            this.Refresh(pLevel, null);
        }

        /// <summary>
        /// Levels up to Partial rebuild the whole browser; higher levels do nothing, and the id
        /// list argument is not used.
        /// </summary>
        public void Refresh(RefreshLevel pLevel, ItemIdList pItemIdList)
        {
            if (pLevel <= RefreshLevel.Partial)
            {
                this.FullRefresh();
            }
        }

        public void SmartRefresh()
        {
            this.FullRefresh();
        }

        /// <summary>
        /// Null or invalid lists are ignored. Others go through the FolderIdList setter, so a
        /// location equal to the current one ends there without reporting back to the connector.
        /// </summary>
        public void FolderChanged(ItemIdList p_ItemIdList)
        {
            if (!(p_ItemIdList == null) && !p_ItemIdList.IsInvalid)
            {
                this.FolderIdList = p_ItemIdList;
            }
        }

        public void SelectedFileChange(ItemIdList p_ItemIdList)
        {
        }

        /// <summary>
        /// Returns false at the root, where the id list has no parts; otherwise it moves to the
        /// parent through the FolderIdList setter and returns true, even if that navigation then
        /// fails.
        /// </summary>
        public bool GoUp()
        {
            while (this.FolderIdList.Count != 0)
            {
                this.FolderIdList = this.FolderIdList.Parent;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Between BeginInit and EndInit, filter changes do not refresh, and SetAutoCheckSelect and
        /// SetChangeDisplay do nothing.
        /// </summary>
        public void BeginInit()
        {
            this.m_IsInitialized = false;
        }

        public void EndInit()
        {
            this.m_IsInitialized = true;
            if (this.Initialized != null)
            {
                this.Initialized(this, new EventArgs());
            }
        }

        public event EventHandler Initialized;

        [Browsable(false)]
        [Description("This property is true if the component is completely initialized.")]
        [Category("ShellBrowser")]
        public bool IsInitialized
        {
            get
            {
                return this.m_IsInitialized;
            }
        }

        /// <summary>
        /// Every native state change invalidates the cached collections, but only a selection
        /// change is raised as SelectionChanged.
        /// </summary>
        void IShellBrowserEvents.StateChanged(ExplorerBrowserEvents pChange)
        {
            this.CleanupSelectionCache();
            if (pChange == ExplorerBrowserEvents.SelectionChange)
            {
                this.RaiseSelectionChanged();
            }
        }

        /// <summary>
        /// Writes the reached location back into the shared browser before anything else, so
        /// PathChanged handlers, the connector report and NavigationComplete handlers all read the
        /// new folder. The item caches are cleared and the timer restarted first.
        /// </summary>
        void IShellBrowserEvents.NavigationCompleted(ItemIdList pItemIdList)
        {
            ShellBrowser shared = this.m_ctlShared;
            if (shared != null)
            {
                shared.FolderIdList = pItemIdList;
            }
            this.CleanupSelectionCache();
            this.m_Timer.Enabled = true;
            this.OnPathChanged();
            this.ReportPathChange();
            this.RaiseNavigationComplete();
            this.InvalidateDelayed();
        }

        void IShellBrowserEvents.ViewChanged()
        {
            if (this.ViewChanged != null)
            {
                this.ViewChanged(this, new EventArgs());
            }
            this.InvalidateDelayed();
        }

        /// <summary>
        /// Handlers may cancel the native default action through InvocationProcessed. With
        /// AutoCheckSelect on, the default command always runs here on the selection and the native
        /// action is cancelled.
        /// </summary>
        void IShellBrowserEvents.DefaultAction(CancelEventArgs pArgs)
        {
            this.RaiseDefaultAction(pArgs);
            if (this.AutoCheckSelect)
            {
                this.InvokeCommandOnSelected(ShellCommand.Default);
                pArgs.Cancel = true;
            }
        }

        /// <summary>
        /// Collapses each panel of the strip to match AddressBar and SearchBox and hides the whole
        /// strip when both are off. UpdateSizes then moves the native browser into the space that
        /// was freed or taken.
        /// </summary>
        void IShellBrowserEvents.SetPaneVisibility()
        {
            bool showAddressBar = (this.VisiblePanes & ExplorerPane.AddressBar) == ExplorerPane.AddressBar;
            if (this.m_ctlView != null)
            {
                bool showSearchBox = (this.VisiblePanes & ExplorerPane.SearchBox) == ExplorerPane.SearchBox;
                this.m_ctlView.Panel1Collapsed = !showAddressBar;
                this.m_ctlView.Panel2Collapsed = !showSearchBox;
                this.m_ctlView.Visible = showAddressBar | showSearchBox;
            }
            else if (this.m_ctlShell != null)
            {
                this.m_ctlShell.Visible = showAddressBar;
            }
            this.UpdateSizes();
        }

        /// <summary>
        /// Forwards to the WinForms OnDragDrop, raising this control's DragDrop event; the handlers
        /// below do the same for the other drag events and for the strip's handlers.
        /// </summary>
        private void OnDragDrop(object sender, DragEventArgs e)
        {
            this.OnDragDrop(e);
        }

        private void OnDragEnter(object sender, DragEventArgs e)
        {
            this.OnDragEnter(e);
        }

        private void OnDragLeave(object sender, EventArgs e)
        {
            this.OnDragLeave(e);
        }

        private void OnDragOver(object sender, DragEventArgs e)
        {
            this.OnDragOver(e);
        }

        private void m_ctlView_DragDrop(object sender, DragEventArgs e)
        {
            this.OnDragDrop(e);
        }

        private void m_ctlView_DragEnter(object sender, DragEventArgs e)
        {
            this.OnDragEnter(e);
        }

        private void m_ctlView_DragLeave(object sender, EventArgs e)
        {
            this.OnDragLeave(e);
        }

        private void m_ctlView_DragOver(object sender, DragEventArgs e)
        {
            this.OnDragOver(e);
        }
    }
}
