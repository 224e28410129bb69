/*
 * Hosts the shell's ExplorerBrowser inside a WinForms UserControl, with a ShellAddressBar docked
 * on top and the native browser filling the rest of the client area through
 * ExplorerBrowserNativeWrapper. The native instance is built in OnCreateControl or FullRefresh,
 * torn down in DestroyExplorerBrowserControl, and reports back through the IExplorerBrowserHost
 * callbacks. After NavigationCompleted a short timer waits for the view and tree windows before
 * attaching drop targets and focus watchers. _ShellBrowser holds the current folder that
 * properties, commands and the ShellControlConnector share. PreFilterMessage routes keyboard and
 * mouse messages from the native child windows into this control's events and the browser's
 * accelerators.
 */
namespace RenneBex
{
    using Cysaren.Design;
    using RenneBex.Com;
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Drawing;
    using System.Drawing.Design;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Threading;
    using System.Windows.Forms;
    using ToolboxBitmapAttribute = System.Drawing.ToolboxBitmapAttribute;

        [Description("This component embeds the native windows ExplorerBrowser control into a .net component.")]
        [ToolboxBitmap(typeof(ModuleRoot), "RenneBex.Resources.ExplorerBrowser.png")]
        [ToolboxItem(true)]
        public class ExplorerBrowser : UserControl, IMessageFilter, IShellControl, IShellControlConnectorTarget, ISupportInitializeNotification, IExplorerBrowserHost
        {
            /// <summary>
            /// Win32 message ids, compared against Message.Msg in WndProc, PreFilterMessage and the
            /// nested ShellViewWindow.
            /// </summary>
            private const int WM_SETFOCUS = 0x0007;
            private const int WM_KILLFOCUS = 0x0008;
            private const int WM_KEYDOWN = 0x0100;
            private const int WM_KEYUP = 0x0101;
            private const int WM_SYSKEYDOWN = 0x0104;
            private const int WM_SYSKEYUP = 0x0105;
            private const int WM_LBUTTONDOWN = 0x0201;
            private const int WM_LBUTTONUP = 0x0202;
            private const int WM_LBUTTONDBLCLK = 0x0203;
            private const int WM_RBUTTONDOWN = 0x0204;
            private const int WM_RBUTTONUP = 0x0205;
            private const int WM_RBUTTONDBLCLK = 0x0206;
            private const int WM_MBUTTONDOWN = 0x0207;
            private const int WM_MBUTTONUP = 0x0208;
            private const int WM_MBUTTONDBLCLK = 0x0209;
            private const int WM_MOUSEWHEEL = 0x020A;

            /// <summary>
            /// Nesting depth of BeginUpdate/EndUpdate pairs; while it is above zero, FullRefresh
            /// returns at once and the CheckMode setter ignores its value, so a refresh cannot
            /// re-enter itself.
            /// </summary>
            private int _BeginUpdateCounter;
            /// <summary>
            /// Supplies the window handle that the native browser is created under and paints the
            /// control via its Paint handler.
            /// </summary>
            private readonly ControlSnapshot _ControlSnapshot;
            private readonly ShellAddressBar _ShellAddressBar;
            private bool _IsInitialized;
            private IExplorerBrowser _IExplorerBrowser;
            /// <summary>
            /// Owns the native ExplorerBrowser instance and its view, tree, filter, column and
            /// selection state; most public properties here just forward to it.
            /// </summary>
            private readonly ExplorerBrowserNativeWrapper _ExplorerBrowserNativeWrapper = new ExplorerBrowserNativeWrapper();
            /// <summary>
            /// Drop targets are created only in NavigationCompletedTimer_Elapsed, once the matching
            /// native window handle exists.
            /// </summary>
            private DropTargetAdapter _ShellTreeDropTarget;
            private DropTargetAdapter _ShellViewDropTarget;
            /// <summary>
            /// Holds the folder currently shown and starts at the Desktop; SetFolderCore,
            /// NavigationCompleted and InvokeCommandOnSelected all write its FolderIdList.
            /// </summary>
            private readonly ShellBrowser _ShellBrowser = new ShellBrowser() {SpecialFolder = ShellFolder.Desktop};
            /// <summary>
            /// The three collections are fetched lazily from the wrapper and set back to null on
            /// every state change or navigation, so the next read builds a fresh one.
            /// </summary>
            private SystemShellListItemCollection<BaseShellItem> _ItemCollection;
            private SystemShellListItemCollection<BaseShellItem> _SelectedCollection;
            private SystemShellListItemCollection<BaseShellItem> _CheckedCollection;
            private ShellControlConnector _ShellControlConnector;
            /// <summary>
            /// Polls every 200 ms after a navigation until the native view window exists; it is
            /// enabled only by IExplorerBrowserHost.NavigationCompleted.
            /// </summary>
            private readonly System.Timers.Timer _NavigationCompletedTimer;
            /// <summary>
            /// Cached group direction, refreshed as a side effect of the GroupBy and GroupDirection
            /// getters and reused when only the group column is set.
            /// </summary>
            private ViewSortDirection _GroupSortDirection = ViewSortDirection.Ascending;
            /// <summary>
            /// Subclass the native tree and view windows so their focus messages raise
            /// FocusChanged; the handle is reassigned when a new native window replaces the old
            /// one.
            /// </summary>
            private ShellViewWindow _ShellTreeWindow;
            private ShellViewWindow _ShellViewWindow;
            /// <summary>
            /// Keeps every AddItem subscriber so the list can be attached to the wrapper each time
            /// the native control is created and detached when it is destroyed.
            /// </summary>
            private EventHandler<AddBaseItemEventArgs> _AddItem;

            public ExplorerBrowser()
            {
                // SynchronizingObject makes the timer raise Elapsed on this control's UI thread,
                // which the COM calls and window subclassing in the handler need.
                _NavigationCompletedTimer = new System.Timers.Timer(200) {SynchronizingObject = this};
				_NavigationCompletedTimer.Enabled = false;
                // The snapshot is told whether the control runs in a designer so it can paint
                // accordingly.
                _ControlSnapshot = new ControlSnapshot(this, IsDesignMode());
                _ShellAddressBar = new ShellAddressBar();
                _ShellAddressBar.Dock = DockStyle.Top;
                Controls.Add(_ShellAddressBar);
                Paint += _ControlSnapshot.PaintSnapshot;
                // A filter change refreshes the view, but only after EndInit, see
                // ContentFilter_FilterChanged.
                _ExplorerBrowserNativeWrapper.ContentFilter.FilterChanged += ContentFilter_FilterChanged;
                _NavigationCompletedTimer.Elapsed += NavigationCompletedTimer_Elapsed;
            }

            /// <summary>
            /// Finishes the setup that needs the native windows: it returns early, leaving the
            /// timer running so it fires again, until the view handle exists and, when the
            /// navigation pane is expected, the tree handle too. Then it stops the timer, reapplies
            /// the theme and, outside a designer, raises FocusChanged, wires drag events of the
            /// view and tree to this control and subclasses both windows.
            /// </summary>
            private void NavigationCompletedTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
            {
                if (_ExplorerBrowserNativeWrapper.ShellViewHandle == IntPtr.Zero)
                {
                    return;
                }
                if (_ExplorerBrowserNativeWrapper.ShellTreeHandle == IntPtr.Zero && (VisiblePanes == ExplorerPane.Default || VisiblePanes.HasFlag(ExplorerPane.Navigation)))
                {
                    return;
                }
                // An Elapsed already queued after the timer was disabled must not repeat the
                // setup.
                if (!_NavigationCompletedTimer.Enabled)
                {
                    return;
                }
                _NavigationCompletedTimer.Enabled = false;
                FixTheme();
                if (IsDesignMode())
                {
                    return;
                }
                OnFocusChanged(EventArgs.Empty);
                // A new drop target is built for the current view window on each completed
                // navigation.
                _ShellViewDropTarget = new DropTargetAdapter(_ExplorerBrowserNativeWrapper.ShellViewHandle, GetShellView());
                _ShellViewDropTarget.SetDropHandler(tView_DragDrop);
                _ShellViewDropTarget.SetDragEnterHandler(tView_DragEnter);
                _ShellViewDropTarget.SetDragLeaveHandler(tView_DragLeave);
                _ShellViewDropTarget.SetDragOverHandler(tView_DragOver);
                // The first navigation creates the focus watcher; later ones only move it when the
                // view window handle has changed.
                if (_ShellViewWindow == null)
                {
                    _ShellViewWindow = new ShellViewWindow(this, _ExplorerBrowserNativeWrapper.ShellViewHandle);
                }
                else if (_ShellViewWindow.Handle != _ExplorerBrowserNativeWrapper.ShellViewHandle)
                {
                    _ShellViewWindow.ReleaseHandle();
                    _ShellViewWindow.AssignHandle(_ExplorerBrowserNativeWrapper.ShellViewHandle);
                }
				if (_ExplorerBrowserNativeWrapper.ShellTreeHandle != IntPtr.Zero)
				{
					// The same id is passed as both the service id and the interface id; the
					// returned pointer is wrapped as a managed object for the tree's drop target.
					Guid iid = new Guid("028212A3-B627-47E9-8856-C14265554E4F");
					IntPtr p;
					ExceptionHandler.HandleHResult((_IExplorerBrowser as Com.IServiceProvider).QueryService(ref iid, ref iid, out p), ExceptionHandlingType.None);
					_ShellTreeDropTarget = new DropTargetAdapter(_ExplorerBrowserNativeWrapper.ShellTreeHandle, Marshal.GetObjectForIUnknown(p));
					_ShellTreeDropTarget.SetDropHandler(tTree_DragDrop);
					_ShellTreeDropTarget.SetDragEnterHandler(tTree_DragEnter);
					_ShellTreeDropTarget.SetDragLeaveHandler(tTree_DragLeave);
					_ShellTreeDropTarget.SetDragOverHandler(tTree_DragOver);
					if (_ShellTreeWindow != null)
					{
						if (_ShellTreeWindow.Handle != _ExplorerBrowserNativeWrapper.ShellTreeHandle)
						{
							_ShellTreeWindow.ReleaseHandle();
							_ShellTreeWindow.AssignHandle(_ExplorerBrowserNativeWrapper.ShellTreeHandle);
						}
					}
					else
					{
						_ShellTreeWindow = new ShellViewWindow(this, _ExplorerBrowserNativeWrapper.ShellTreeHandle);
					}
				}
				// The theme is applied a second time, after the windows have been subclassed and
				// the drop targets attached.
				FixTheme();
            }

            /// <summary>
            /// Makes forward Tab leave the address bar for the file view: when focus is in the
            /// search box, or in the breadcrumb bar while the search box is hidden, focus moves to
            /// the native browser and the key is consumed by returning true. Every other case,
            /// including Shift+Tab and the case before the native browser exists, falls back to
            /// normal WinForms tab handling.
            /// </summary>
            protected override bool ProcessTabKey(bool forward)
            {
                if (_IExplorerBrowser == null)
                {
                    return base.ProcessTabKey(forward);
                }
                IntPtr handle = IntPtr.Zero;
                // Control.FromHandle returns null when the focused window is a native one rather
                // than a WinForms control, so that case goes to the base handling.
                Control ctrl = Control.FromHandle(WindowNative.NativeMethods.GetFocus());
                if (_ShellAddressBar != null && _ShellAddressBar.ContainsFocus && ctrl != null)
                {
                    if (_ShellAddressBar.SearchEdit.ContainsFocus || (!_ShellAddressBar.VisiblePanes.HasFlag(ShellAddressBarPane.SearchEdit) && _ShellAddressBar.BreadCrumbBar.ContainsFocus))
                    {
                        if (forward)
                        {
                            handle = _ExplorerBrowserNativeWrapper.ShellViewHandle;
                        }
                    }
                }
                if (handle == IntPtr.Zero)
                {
                    return base.ProcessTabKey(forward);
                }
                if (handle != _ShellAddressBar.Handle)
                {
                    FocusShellBrowser();
                }
                else
                {
                    _ShellAddressBar.SelectNextControl(_ShellAddressBar, true, true, true, true);
                }
                return true;
            }

            private void OnNavigationComplete()
            {
                if (NavigationComplete != null)
                {
                    NavigationComplete(this, new EventArgs());
                }
            }

            /// <summary>
            /// Interlocked keeps the counter consistent if updates are started from another thread;
            /// calls must be paired with EndUpdate.
            /// </summary>
            public void BeginUpdate() => Interlocked.Increment(ref _BeginUpdateCounter);

            public void EndUpdate()
            {
                Interlocked.Decrement(ref _BeginUpdateCounter);
                // Only a designer repaints here, since the designer draws the control from the
                // snapshot rather than the live native window.
                if (IsDesignMode())
                {
                    Invalidate();
                }
            }

            public bool IsUpdating() => _BeginUpdateCounter > 0;

            /// <summary>
            /// Refreshing before EndInit is skipped, so setting ContentFilter during designer
            /// initialisation does not hit the native view.
            /// </summary>
            private void ContentFilter_FilterChanged(object sender, EventArgs e)
            {
                if (_IsInitialized)
                {
                    SmartRefresh();
                }
            }

            /// <summary>
            /// Builds and first navigates the native browser. View and ThumbnailSize are read
            /// before browsing and reapplied afterwards: thumbnail mode gets both values back, any
            /// other non-Auto mode is reapplied with -1 in place of a size. The update counter
            /// stays raised for the whole sequence so a FullRefresh triggered meanwhile does
            /// nothing. Afterwards a connector is always assigned, a new one if none was set, and
            /// pane visibility and focus are set.
            /// </summary>
            protected override void OnCreateControl()
            {
                base.OnCreateControl();
                BackColor = SystemColors.Window;
                // The filter is given the start folder before the native control exists and again
                // in BrowseToCurrentFolder.
                _ExplorerBrowserNativeWrapper.UpdateFilter(_ShellBrowser.FolderIdList);
                OnBeforeFullRefresh();
                BeginUpdate();
                try
                {
                    CreateExplorerBrowserControl();
                    var viewMode = View;
                    var iconSize = ThumbnailSize;
                    BrowseToCurrentFolder();
                    if (View != FolderViewMode.Auto)
                    {
                        if (viewMode == FolderViewMode.Thumbnail)
                        {
                            _ExplorerBrowserNativeWrapper.SetViewModeAndIconSize(viewMode, iconSize);
                        }
                        else
                        {
                            _ExplorerBrowserNativeWrapper.SetViewModeAndIconSizeInControl(-1);
                        }
                    }
                }
                finally
                {
                    EndUpdate();
                }
                var connector = _ShellControlConnector;
                if (_ShellControlConnector == null)
                {
                    connector = new ShellControlConnector();
                }
                // Assigning even the unchanged connector runs the setter, which passes it to the
                // address bar and publishes the current path.
                ShellControlConnector = connector;
                ((IExplorerBrowserHost)this).SetPaneVisibility();
                FocusShellBrowser();
            }

            /// <summary>
            /// The native browser lives on this control's window handle, so it is torn down before
            /// the handle goes away.
            /// </summary>
            protected override void OnHandleDestroyed(EventArgs e)
            {
                DestroyExplorerBrowserControl();
                base.OnHandleDestroyed(e);
            }

            private void RaiseDefaultAction(CancelEventArgs e)
            {
                var Event = new InvokeCommandEventArgs(ShellCommand.Default);
                Event.InvocationProcessed = false;
                if (DefaultAction != null)
                {
                    DefaultAction.Invoke(this, Event);
                }
                e.Cancel = Event.InvocationProcessed;
            }

            /// <summary>
            /// Only managed members are released here; the native browser itself goes away in
            /// OnHandleDestroyed.
            /// </summary>
            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                  _ShellAddressBar?.Dispose();
                  _ExplorerBrowserNativeWrapper?.Dispose();
                  _ShellBrowser?.Dispose();
                  _NavigationCompletedTimer?.Dispose();
                  _ShellTreeWindow?.ReleaseHandle();
                }
                base.Dispose(disposing);
            }

            /// <summary>
            /// Reverses CreateExplorerBrowserControl: stops message filtering, empties and drops
            /// the cached collections, unhooks the wrapper events, clears the COM site and destroys
            /// the native instance. Event handlers are removed before DestroyInstance so no
            /// callback reaches this control during teardown. Afterwards _IExplorerBrowser is null,
            /// which most other members check before touching the native side.
            /// </summary>
            private void DestroyExplorerBrowserControl()
            {
				Application.RemoveMessageFilter(this);
                if (_ItemCollection != null)
                {
                    _ItemCollection.ClearInternal();
                    _ItemCollection = null;
                }
                if (_SelectedCollection != null)
                {
                    _SelectedCollection.ClearInternal();
                    _SelectedCollection = null;
                }
                if (_CheckedCollection != null)
                {
                    _CheckedCollection.ClearInternal();
                    _CheckedCollection = null;
                }
                _ExplorerBrowserNativeWrapper.SelectionChanged -= SelectionChanged;
                _ExplorerBrowserNativeWrapper.AddItem -= _AddItem;
                _ExplorerBrowserNativeWrapper.NavigationPending -= NavigationPending;
                _ExplorerBrowserNativeWrapper.NavigationFailed -= NavigationFailed;
                // A failed HRESULT from clearing the site is only checked, not thrown.
                ShellApi.Failed(ShellApi.NativeMethods.IUnknown_SetSite(_IExplorerBrowser, null));
                _ExplorerBrowserNativeWrapper.DestroyInstance();
                _IExplorerBrowser = null;
            }

            /// <summary>
            /// True when WinForms reports DesignMode, when the LicenseManager is in design-time
            /// mode, or when the current process is named DEVENV or DESIGNTOOLSSERVER in any letter
            /// case; the process name check catches designer hosts where the first two tests do not
            /// report design mode.
            /// </summary>
            internal Boolean IsDesignMode()
            {
                bool result = DesignMode;
                if (!result)
                {
                    result = LicenseManager.UsageMode == LicenseUsageMode.Designtime;
                }
                if (result)
                {
                    return result;
                }
                // The Process object is disposed right after its name has been read.
                using (Process process = Process.GetCurrentProcess())
                {
                    return new[] { "DEVENV", "DESIGNTOOLSSERVER" }.Contains(process.ProcessName.ToUpperInvariant());
                }
			}

            [Category("ShellBrowser"), Description("Connects this control to a ShellControlConnector component, which allows to synchronize several shell controls."), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible), DefaultValue(null)]
            public ShellControlConnector ShellControlConnector
            {
                get => _ShellControlConnector;
                // Moves this control from the old connector to the new one only when the value
                // changes, but always hands the value to the address bar and publishes the current
                // folder to the connector, so reassigning the same connector resynchronises both.
                // Setting null deregisters and publishes nothing.
                set
                {
                    if (_ShellControlConnector != value)
                    {
                        if (_ShellControlConnector != null)
                        {
                            _ShellControlConnector.DeregisterShellControl(this);
                        }
                        _ShellControlConnector = value;
                        if (_ShellControlConnector != null)
                        {
                            _ShellControlConnector.RegisterShellControl(this);
                        }
                    }
                    if (_ShellAddressBar != null)
                    {
                        _ShellAddressBar.ShellControlConnector = value;
                    }
                    _ShellControlConnector?.PathChanged(this, _ShellBrowser.FolderIdList);
                }
            }

            [Description("Gets or sets the current location."), Category("ShellBrowser"), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), EditorBrowsable(EditorBrowsableState.Always), Browsable(false)]
            public ItemIdList FolderIdList
            {
                get => _ShellBrowser.FolderIdList;
                // Navigates only when SetFolderCore reports a real change, so setting the folder
                // already shown does nothing. Argument and directory-not-found errors become a
                // NavigationFailed event instead of an exception; any other exception is rethrown
                // to the caller.
                set
                {
                    try
                    {
                        var Changed = SetFolderCore(value);
                        if (Changed)
                        {
                            BrowseToCurrentFolder();
                            NotifyConnectorPathChanged();
                        }
                    }
                    catch (Exception FolderException)
                    {
                        if (!(FolderException is ArgumentException) &&
                            !(FolderException is DirectoryNotFoundException))
                        {
                            throw;
                        }
                        NavigationFailed?.Invoke(this, new EventArgs());
                    }
                }
            }

            [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
            public SHCOLUMNID GroupBy
            {
                // Reading the group column also stores the current group direction, which the
                // setter below reuses.
                get
                {
                    var Result = GetDefaultSortColumn();
                    _GroupSortDirection = (ViewSortDirection) Result.SortDirection;
                    return Result.ShellColumnId;
                }

                // Sets only the column, keeping the last cached direction; a direction of
                // Descending is passed as isAscending false.
                set => SetDefaultSortColumn(value, _GroupSortDirection == ViewSortDirection.Ascending);
            }

            [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
            public ViewSortDirection GroupDirection
            {
                get
                {
                    _GroupSortDirection = (ViewSortDirection) GetDefaultSortColumn().SortDirection;
                    return _GroupSortDirection;
                }

                // Reads the current group column first so that only the direction changes, then
                // caches the new direction.
                set
                {
                    SetDefaultSortColumn(GetDefaultSortColumn().ShellColumnId, value == ViewSortDirection.Ascending);
                    _GroupSortDirection = value;
                }
            }

            [Description("This property allows you to get or set path of the folder, that should be displayed."), Category("ShellBrowser")]
            public string Path
            {
                // Falls back to the display path of the id list when the folder has no path
                // string, as virtual folders may not.
                get
                {
                    var Result = _ShellBrowser.Folder;
                    if (String.IsNullOrEmpty(Result))
                    {
                        Result = _ShellBrowser.FolderIdList.DisplayPath;
                    }

                    return Result;
                }

                // A string that cannot be parsed into a valid id list is reported through
                // ShowErrorMessage, as a message box or debug output depending on
                // ShowErrorMessages, and the current folder stays as it is.
                set
                {
                    var Item = ItemIdList.Parse(value);
                    if (null != Item && !Item.IsInvalid)
                    {
                        FolderIdList = Item;
                        return;
                    }

                    ShellBrowser.ShowErrorMessage(ShellApi.GetErrorMessageText(3) + " (" + value + ")", ShowErrorMessages, null);
                }
            }

            [Description("If set to true the component will show a MessageBox if an error occured otherwise the errors will only be logged to the Debug output."), DefaultValue(false), Category("Appearance")]
            public bool ShowErrorMessages
            {
                get => _ShellBrowser.ShowErrorMessages;
                set
                {
                    if (_ShellBrowser.ShowErrorMessages == value)
                    {
                        return;
                    }

                    _ShellBrowser.ShowErrorMessages = value;
                }
            }

            [Description("SpecialFolder allows you to set or get the type of the currently listed folder."), DefaultValue(ShellFolder.Desktop), Category("ShellBrowser")]
            public ShellFolder SpecialFolder
            {
                get => _ShellBrowser.SpecialFolder;
                // ShellFolder.Path is rejected at once and Custom and None are ignored, since they
                // name no fixed location; every other value navigates through the FolderIdList
                // setter.
                set
                {
                    if (value == ShellFolder.Path)
                    {
                        return;
                    }

                    switch (value)
                    {
                        case ShellFolder.Custom:
                        case ShellFolder.None:
                            break;
                        default:
                            FolderIdList = new ItemIdList(value);
                            break;
                    }
                }
            }

            [Description("Allows to set the different view modes of the ExplorerBrowser control."), Category("ShellBrowser"), DefaultValue(FolderViewMode.Auto)]
            public FolderViewMode View
            {
                // Once initialized, the getter first reads the current mode back from the native
                // view, so a change made by the user in the browser is seen.
                get
                {
                    GetViewModeAndIconSizeFromControl(true);
                    return _ExplorerBrowserNativeWrapper.View;
                }
                set => _ExplorerBrowserNativeWrapper.View = value;
            }

            [Description("Gets or sets the size of the icons that is applied when ViewMode is set to FolderViewMode.Thumbnail"), Category("ShellBrowser")]
            public int ThumbnailSize
            {
                get => _ExplorerBrowserNativeWrapper.ThumbnailSize;
                // The new size is stored in the wrapper; RefreshControl repaints only in a
                // designer.
                set
                {
                    _ExplorerBrowserNativeWrapper.ThumbnailSize = value;
                    RefreshControl();
                }
            }

            /// <summary>
            /// Reapplies the wrapper's theme; with checkboxes on, the view flags are also
            /// reassigned to themselves, which runs the ViewFolderFlags setter and pushes the flags
            /// back into the native view.
            /// </summary>
            private void FixTheme()
            {
                _ExplorerBrowserNativeWrapper.ApplyTheme();
                if (CheckMode != CheckMode.Off)
                {
                    ViewFolderFlags = ViewFolderFlags;
                }
            }

            [Description("Gets or sets the panes that are/should be visible."), Category("ShellBrowser"), Editor(typeof(EnumFlagsEditor), typeof(UITypeEditor)), DefaultValue(ExplorerPane.Default)]
            public ExplorerPane VisiblePanes
            {
                get => _ExplorerBrowserNativeWrapper.VisiblePanes;
                // SearchBox and NavigationButtons are shown inside the address bar, so when they
                // are currently visible and the new value drops AddressBar, they are cleared from
                // the new value as well. Example: current AddressBar|SearchBox, new SearchBox
                // alone, stored SearchBox bit cleared. Only the flags currently set are checked,
                // not those in the new value.
                set
                {
                    if (_ExplorerBrowserNativeWrapper.VisiblePanes.HasFlag(ExplorerPane.SearchBox))
                    {
                        if (!value.HasFlag(ExplorerPane.AddressBar))
                        {
                            value &= ~ExplorerPane.SearchBox;
                        }
                    }
                    if (_ExplorerBrowserNativeWrapper.VisiblePanes.HasFlag(ExplorerPane.NavigationButtons))
                    {
                        if (!value.HasFlag(ExplorerPane.AddressBar))
                        {
                            value &= ~ExplorerPane.NavigationButtons;
                        }
                    }
                    _ExplorerBrowserNativeWrapper.VisiblePanes = value;
                }
            }

            [Description("Gets or sets the FolderFlags that specify how the ListView displays its content."), Category("ShellBrowser"), DefaultValue(FolderFlags.NoHeaderInAllViews)]
            public FolderFlags ViewFolderFlags
            {
                get => _ExplorerBrowserNativeWrapper.ViewFolderFlags;
                // The flags are stored always but pushed into the native view only once it exists,
                // again with -1 in place of an icon size.
                set {
                    _ExplorerBrowserNativeWrapper.ViewFolderFlags = value;
                    if (_IExplorerBrowser != null)
                    {
                        _ExplorerBrowserNativeWrapper.SetViewModeAndIconSizeInControl(-1);
                    }
                }
            }

            [Description("Gets or sets a value indicating whether the control displays checkboxes"), Category("ShellBrowser"), Browsable(false)]
            public Boolean AutoCheckSelect
            {
                get => _ExplorerBrowserNativeWrapper.AutoCheckSelect;
                set => _ExplorerBrowserNativeWrapper.AutoCheckSelect = value;
            }

            [Description("Gets or sets a value defining the current CheckMode."), Category("ShellBrowser"), DefaultValue(CheckMode.Off)]
            public CheckMode CheckMode
            {
                get => _ExplorerBrowserNativeWrapper.CheckMode;
                // Changes made during BeginUpdate/EndUpdate are dropped, not deferred.
                set
                {
                    if (_BeginUpdateCounter > 0)
                    {
                        return;
                    }

                    _ExplorerBrowserNativeWrapper.CheckMode = value;
                }
            }

            [Description("Gets or sets a value indicating if column headers should be shown."), Category("ShellBrowser"), DefaultValue(ExplorerShowHeader.Hide)]
            public ExplorerShowHeader ShowHeader
            {
                get => _ExplorerBrowserNativeWrapper.ShowHeader;
                set => _ExplorerBrowserNativeWrapper.ShowHeader = value;
            }

            [Description("A ShellItemFilter specifying filter criteria for the control."), Category("ShellBrowser"), DesignerSerializationVisibility(DesignerSerializationVisibility.Content), DefaultValue(null)]
            public ShellItemFilter ContentFilter
            {
                get => _ExplorerBrowserNativeWrapper.ContentFilter;
                set => _ExplorerBrowserNativeWrapper.ContentFilter = value;
            }

            [Description("Collection of items contained in the ExplorerBrowser."), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), EditorBrowsable(EditorBrowsableState.Always), Browsable(false)]
            public SystemShellListItemCollection<BaseShellItem> Items
            {
                // Cached until ResetItemCollections or DestroyExplorerBrowserControl sets it back
                // to null; a reference kept by a caller across a navigation is cleared or stale.
                get
                {
                    if (_ItemCollection == null)
                    {
                        _ItemCollection = _ExplorerBrowserNativeWrapper.Items;
                    }

                    return _ItemCollection;
                }
            }

            [Description("Collection of items that are selected in the ExplorerBrowser."), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), EditorBrowsable(EditorBrowsableState.Always), Browsable(false)]
            public SystemShellListItemCollection<BaseShellItem> SelectedItems
            {
                get
                {
                    if (_SelectedCollection == null)
                    {
                        _SelectedCollection = _ExplorerBrowserNativeWrapper.SelectedItems;
                    }

                    return _SelectedCollection;
                }
            }

            [Description("Gets or sets the selected item identifier list. A previous selection is removed."), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), EditorBrowsable(EditorBrowsableState.Always), Browsable(false)]
            public ItemIdList SelectedItemIdList
            {
                // Returns the absolute id of the first selected item, or null when nothing is
                // selected.
                get
                {
                    var selection = SelectedItems;
                    return selection.Count >= 1 ? selection[0].AbsoluteItemIdList : null;
                }
                // Selects by the last part of the id list, the item's id relative to its parent,
                // so the item must lie in the folder currently shown. Null or an invalid list
                // deselects everything; nothing happens before the shell view exists.
                set
                {
                    IShellView ShellView = GetShellView();
                    if (ShellView == null)
                    {
                        return;
                    }

                    if (value == null || value.IsInvalid)
                    {
                        ShellView.SelectItem(IntPtr.Zero, SVSI.DeselectOthers);
                    }
                    else
                    {
                        ShellView.SelectItem(value.LastPart().Win32Ptr, SVSI.Ensurevisible | SVSI.DeselectOthers | SVSI.Select);
                    }
                }
            }

            [Description("Gets the checked items. Same as selected items."), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), EditorBrowsable(EditorBrowsableState.Never), Browsable(false), Obsolete("Use SelectedItems instead")]
            public SystemShellListItemCollection<BaseShellItem> CheckedItems
            {
                // Cached like Items and reset at the same points.
                get
                {
                    if (_CheckedCollection == null)
                    {
                        _CheckedCollection = _ExplorerBrowserNativeWrapper.CheckedItems;
                    }

                    return _CheckedCollection;
                }
            }

            [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
            public ShellAddressBar AddressBar => _ShellAddressBar;

            [Description("This event occurs if a ListItem is to be added to the list. If the CanAdd property of the event args is set to false in an event handler, the item will not be added to the listview."), Category("ShellBrowser")]
            public event EventHandler<AddBaseItemEventArgs> AddItem
            {
                // The subscriber is kept in _AddItem and also added to the live wrapper, so it
                // works now and after the native control is rebuilt.
                add
                {
                    _AddItem += value;
                    if (_ExplorerBrowserNativeWrapper != null)
                    {
                        _ExplorerBrowserNativeWrapper.AddItem += value;
                    }
                }
                remove
                {
                    _AddItem -= value;
                    if (_ExplorerBrowserNativeWrapper != null)
                    {
                        _ExplorerBrowserNativeWrapper.AddItem -= value;
                    }
                }
            }

            [Description("This event occurs, if a selection changed in the listview"), Category("ShellBrowser")]
            public event EventHandler SelectionChanged;

            [Category("ShellBrowser"), Description("This event occurs right before the FullRefresh method is called.")]
            public event EventHandler BeforeFullRefresh;

            [Category("ShellBrowser"), Description("This event occurs if the path changed that the control displays.")]
            public event EventHandler PathChanged;

            [Category("ShellBrowser"), Description("This event happens on view changes of the control.")]
            public event EventHandler ViewChanged;

            [Category("ShellBrowser"), Description("Occurs when navigating to a folder has been completed successfully.")]
            public event EventHandler NavigationComplete;

            [Category("ShellBrowser"), Description("Occurs when navigating to a folder has failed.")]
            public event EventHandler NavigationFailed;

            [Category("ShellBrowser"), Description("Occurs before navigating to a folder. The operation can be canceled using the Cancel property of the passed EventArgs. ")]
            public event EventHandler<FolderChangingEventArgs> NavigationPending;

            [Category("ShellBrowser"), Description("This event occurs when the user triggers the default command, e.g. double clicked on an item.")]
            public event EventHandler<InvokeCommandEventArgs> DefaultAction;

            [Category("ShellBrowser"), Description("Occurs, when the focus inside the ExplorerBrowser changes.")]
            public event EventHandler FocusChanged;

            /// <summary>
            /// Returns a default FolderSettings when no shell view exists yet.
            /// </summary>
            internal FolderSettings GetFolderSettings()
            {
                FolderSettings Result = default(FolderSettings);
                IShellView shellview = GetShellView();
                if (shellview != null)
                {
                    shellview.GetCurrentInfo(ref Result);
                }
                return Result;
            }

            /// <summary>
            /// Reads view mode and icon size from the native view into the wrapper, only after
            /// EndInit; updateView is passed through unchanged.
            /// </summary>
            private void GetViewModeAndIconSizeFromControl(bool updateView)
            {
                if (IsInitialized)
                {
                    _ExplorerBrowserNativeWrapper.GetViewModeAndIconSizeFromControl(updateView);
                }
            }

            /// <summary>
            /// Writes the given icon size and the wrapper's view mode into the native view after
            /// EndInit, and repaints in a designer.
            /// </summary>
            private void SetViewModeAndIconSize(int iconSize)
            {
                if (!IsInitialized)
                {
                    return;
                }
                _ExplorerBrowserNativeWrapper.SetViewModeAndIconSizeInControl(iconSize);
                if (_IExplorerBrowser != null && IsDesignMode())
                {
                    this.Invalidate();
                }
            }

            /// <summary>
            ///     The current version of the ShellBrowser.
            /// </summary>
            [Category("ShellBrowser"), Description("The current version of the ShellBrowser."), Browsable(true), EditorBrowsable(EditorBrowsableState.Always)]
            public string Version => Assembly.GetExecutingAssembly().GetName().Version.ToString();

            internal IFolderView GetFolderView()
            {
                return _ExplorerBrowserNativeWrapper.FolderView;
            }

            internal IShellView GetShellView()
            {
                return _ExplorerBrowserNativeWrapper.ShellView;
            }

            /// <summary>
            /// Reads the group-by column, not a sort column, from IFolderView2 and maps ascending
            /// to 1 and descending to -1. If the view does not implement IFolderView2 or the call
            /// fails, the default struct is returned unchanged.
            /// </summary>
            private NativeSortColumn GetDefaultSortColumn()
            {
                NativeSortColumn Result = default(NativeSortColumn);
                IFolderView folderView = GetFolderView();

                if (folderView is IFolderView2 fView &&
                    ShellApi.Succeeded(fView.GetGroupBy(out SHCOLUMNID Id, out bool IsAscending)))
                {
                    Result.ShellColumnId = Id;

                    if (IsAscending)
                    {
                        Result.SortDirection = 1;
                    }
                    else
                    {
                        Result.SortDirection = -1;
                    }
                }
                return Result;
            }

            /// <summary>
            /// Returns false when the view does not implement IFolderView2 or SetGroupBy fails; no
            /// exception is raised.
            /// </summary>
            private Boolean SetDefaultSortColumn(SHCOLUMNID shellColumnIndex, Boolean isAscending)
            {
                Boolean Result = false;
                IFolderView View = GetFolderView();
                if (View is IFolderView2 FolderView)
                {
                    Result = ShellApi.Succeeded(FolderView.SetGroupBy(ref shellColumnIndex, isAscending));
                }
                return Result;
            }

            /// <summary>
            ///     Sets the ItemIdList that the ExplorerBrowser control displays.
            /// </summary>
            private Boolean SetFolderCore(ItemIdList pidlNew)
            {
                // Null and invalid lists are ignored, so FolderIdList's setter treats them as no
                // change rather than an error.
                if (pidlNew == null || pidlNew.IsInvalid)
                {
                    return false;
                }

                // Lists that point at the same file-system location count as equal, so such a
                // navigation is skipped.
                if (pidlNew.CompareTo(_ShellBrowser.FolderIdList, ItemIdListComparison.ToFileSystem) == 0)
                {
                    return false;
                }

                _ShellBrowser.FolderIdList = pidlNew;
                return true;
            }

            /// <summary>
            /// A designer never publishes path changes to the connector.
            /// </summary>
            private void NotifyConnectorPathChanged()
            {
                if (ShellControlConnector == null || IsDesignMode())
                {
                    return;
                }
                ShellControlConnector.PathChanged(this, _ShellBrowser.FolderIdList);
            }

            /// <summary>
            /// Sends the current folder to the native browser, after updating the filter for it.
            /// Without a native instance only the filter is updated. A COM failure is ignored; a
            /// file-not-found failure is reported through ShowErrorMessage.
            /// </summary>
            private void BrowseToCurrentFolder()
            {
                if (_ShellBrowser == null || _ShellBrowser.FolderIdList == null || _ShellBrowser.FolderIdList.IsInvalid)
                {
                    return;
                }
                _ExplorerBrowserNativeWrapper.UpdateFilter(_ShellBrowser.FolderIdList);
                if (_IExplorerBrowser != null)
                {
                    try
                    {
                        // ThrowExceptionForHR turns a failing HRESULT into the matching .NET
                        // exception, which the catches below sort.
                        Marshal.ThrowExceptionForHR(_IExplorerBrowser.BrowseToObject(_ShellBrowser.FolderIdList.NativeShellItem, 0));
                    }
                    catch (COMException) { }
                    catch (FileNotFoundException InvalidException)
                    {
                        ShellBrowser.ShowErrorMessage(ShellApi.GetErrorMessageText(3), ShowErrorMessages, InvalidException);
                    }
                }
            }

            /// <summary>
            /// F5 rebuilds this control and asks the connector to refresh the other controls;
            /// Alt+Left and Alt+Right step the connector history back and forward by one. Keys
            /// already handled by a subscriber are skipped. Alt arrives here because
            /// PreFilterMessage merges ModifierKeys into key-up events.
            /// </summary>
            protected override void OnKeyUp(KeyEventArgs e)
            {
                base.OnKeyUp(e);
                if (e.Handled)
                {
                    return;
                }

                Keys keyCode = e.KeyCode;
                if (keyCode == Keys.F5)
                {
                    FullRefresh();
                    if (ShellControlConnector != null)
                    {
                        ShellControlConnector.SmartRefreshControls(this);
                    }
                    e.Handled = true;
                }
                else if (keyCode == Keys.Left && e.Alt)
                {
                    if (_ShellControlConnector != null)
                    {
                        _ShellControlConnector.MoveInHistory(-1);
                    }
                }
                else if (keyCode == Keys.Right && e.Alt)
                {
                    if (_ShellControlConnector != null)
                    {
                        _ShellControlConnector.MoveInHistory(1);
                    }
                }
            }

            /// <summary>
            /// The native browser is resized before the base class raises Resize, so handlers see
            /// it already laid out.
            /// </summary>
            protected override void OnResize(EventArgs e)
            {
                ResizeBrowserWindow();
                base.OnResize(e);
            }

            protected internal virtual void OnFocusChanged(EventArgs e)
            {
                if (FocusChanged != null)
                {
                    FocusChanged(this, e);
                }
            }

            /// <summary>
            /// Gives the native browser the client rectangle minus the address bar when that bar is
            /// visible. Example: a 400 pixel high client with a 30 pixel bar yields a rectangle
            /// from top 30 to bottom 400.
            /// </summary>
            private void ResizeBrowserWindow()
            {
                if (_IExplorerBrowser == null)
                {
                    return;
                }
                // we have to make room for the Address bar here
                var newRect = new RECT(ClientRectangle);
                if (_ShellAddressBar != null && _ShellAddressBar.Visible)
                {
                    newRect.top += _ShellAddressBar.Height;
                }
                _ExplorerBrowserNativeWrapper.Resize(newRect);
            }

            protected virtual void OnBeforeFullRefresh()
            {
                if (BeforeFullRefresh != null)
                {
                    BeforeFullRefresh(this, new EventArgs());
                }
            }

            protected virtual void OnPathChanged()
            {
                if (PathChanged != null)
                {
                    PathChanged(this, new EventArgs());
                }
            }

            /// <summary>
            /// Only the references are dropped; the next access to Items, SelectedItems or
            /// CheckedItems asks the wrapper again.
            /// </summary>
            private void ResetItemCollections()
            {
                _ItemCollection = null;
                _SelectedCollection = null;
                _CheckedCollection = null;
            }

            /// <summary>
            /// Creates the native browser below the address bar, on systems reporting Vista or
            /// later only. It hooks the wrapper events, stores the COM instance and registers the
            /// message filter so PreFilterMessage sees the native child windows' messages. For the
            /// four events the delegates present at that moment are added; a handler subscribed
            /// later reaches the wrapper after the next FullRefresh rebuilds the control.
            /// </summary>
            private void CreateExplorerBrowserControl()
            {
                if (!ShellBrowserBase.IsVistaOrLater)
                {
                    return;
                }
                var rect = new RECT(ClientRectangle);
                if (_ShellAddressBar != null && _ShellAddressBar.Visible)
                {
                    rect.top += _ShellAddressBar.Height;
                }
                // Frames are always shown; a borderless control also gets a borderless browser.
                ExplorerBrowserOptions options = ExplorerBrowserOptions.ShowFrames;
                if (BorderStyle == BorderStyle.None)
                {
                    options |= ExplorerBrowserOptions.NoBorder;
                }
                // When NavigationButtons is in VisiblePanes the native travel log is turned off.
                if (VisiblePanes.HasFlag(ExplorerPane.NavigationButtons))
                {
                    options |= ExplorerBrowserOptions.NoTravelLog;
                }
                // The native window is parented to the snapshot's handle, and the third argument
                // is false inside a designer.
                _ExplorerBrowserNativeWrapper.CreateInstance(_ControlSnapshot.GetHandle(), rect, !IsDesignMode(), options);
                _ExplorerBrowserNativeWrapper.SetHost(this);
                _ExplorerBrowserNativeWrapper.NavigationFailed += NavigationFailed;
                _ExplorerBrowserNativeWrapper.NavigationPending += NavigationPending;
                _ExplorerBrowserNativeWrapper.AddItem += _AddItem;
                _ExplorerBrowserNativeWrapper.SelectionChanged += SelectionChanged;
                _IExplorerBrowser = _ExplorerBrowserNativeWrapper.ExplorerBrowserInstance;
                // Must be paired with RemoveMessageFilter in DestroyExplorerBrowserControl, or the
                // filter would keep this control alive.
                Application.AddMessageFilter(this);
                FixTheme();
            }

            public int IndexOf(ItemIdList pItemIdList)
            {
                return _ExplorerBrowserNativeWrapper.IndexOf(pItemIdList, Items);
            }

            /// <summary>
            /// Tries the full path first; if that item is not listed, retries with only the file
            /// name resolved inside the current shell folder. Returns the negative result of the
            /// second try when both fail.
            /// </summary>
            public int IndexOf(string pPath)
            {
                int index = IndexOf(new ItemIdList(pPath));
                if (index < 0)
                {
                    index = IndexOf(ItemIdList.CreateForShellFolderAndPath(_ShellBrowser.ShellFolder1, IO.Path.GetFileName(pPath)));
                }
                return index;
            }

            public void SelectItem(int pIndex, bool pAdd = true)
            {
                ExplorerBrowserNativeWrapper.SelectItem(GetShellView(), Items, pIndex, pAdd);
            }

            [Obsolete("Use SelectItem instead")]
            public void CheckItem(int pIndex)
            {
                _ExplorerBrowserNativeWrapper.CheckItem(GetShellView(), Items, pIndex);
            }

            public void EnsureVisible(int pIndex)
            {
                _ExplorerBrowserNativeWrapper.EnsureVisible(GetShellView(), Items, pIndex);
            }

            public void DeselectAll()
            {
                _ExplorerBrowserNativeWrapper.DeselectAll(GetShellView());
            }

            /// <summary>
            /// Passing the invalid column id to SetGroupBy turns grouping off, keeping the cached
            /// direction.
            /// </summary>
            public void Ungroup()
            {
                SetDefaultSortColumn(SHCOLUMNID.ShellColumnInvalid, _GroupSortDirection == ViewSortDirection.Ascending);
            }

            void IExplorerBrowserHost.FullRefresh()
            {
                FullRefresh();
            }

            /// <summary>
            /// Rebuilds the native browser from scratch: saves the icon size, destroys and
            /// recreates the instance, browses back to the current folder and restores the icon
            /// size. A call during an update does nothing. The counter is raised before the handle
            /// check so the finally block always balances it, even when there is no window handle
            /// and nothing happens.
            /// </summary>
            public virtual void FullRefresh()
            {
                if (_BeginUpdateCounter > 0)
                {
                    return;
                }
                BeginUpdate();
                try
                {
                    if (!IsHandleCreated)
                    {
                        return;
                    }
                    OnBeforeFullRefresh();
                    // Pulls the live view mode and icon size into the wrapper before the instance
                    // they come from is destroyed.
                    GetViewModeAndIconSizeFromControl(false);
                    int iconSize = ThumbnailSize;
                    DestroyExplorerBrowserControl();
                    CreateExplorerBrowserControl();
                    BrowseToCurrentFolder();
                    SetViewModeAndIconSize(iconSize);
                }
                finally
                {
                    EndUpdate();
                }
            }

            /// <summary>
            /// Runs a shell command on the selection. With nothing selected a paste goes into the
            /// current folder. With one item, Open or Default on a shortcut to a folder or on a
            /// folder navigates there instead of running a command; any other command runs the
            /// item's context menu. With several items the file paths are loaded into
            /// _ShellBrowser.MultiObjects and the command runs on them. Returns false when no file
            /// paths are left.
            /// </summary>
            public bool InvokeCommandOnSelected(ShellCommand command)
            {
                SystemShellListItemCollection<BaseShellItem> selection = SelectedItems;
                if (selection.Count == 0 && ShellCommand.IsPaste(command))
                {
                    using (var folderBrowser = new ShellBrowser())
                    {
                        folderBrowser.AbsoluteItemIdList = _ShellBrowser.FolderIdList;
                        return folderBrowser.InvokeContextMenuCommand(ShellCommand.Paste);
                    }
                }
                if (selection.Count == 1)
                {
                    ItemIdList itemIdList = selection[0].AbsoluteItemIdList;
                    using (var itemBrowser = new ShellBrowser(_ShellBrowser))
                    {
                        itemBrowser.AbsoluteItemIdList = itemIdList;
                        if (!ShellCommand.IsOpen(command) && !ShellCommand.IsDefault(command))
                        {
                            return itemBrowser.InvokeContextMenuCommand(command);
                        }
                        ItemIdList linkTarget = itemBrowser.AbsoluteItemIdList == null ? null : itemBrowser.AbsoluteItemIdList.LinkTarget;
                        if (linkTarget != null && !linkTarget.IsInvalid && linkTarget.IsFolder)
                        {
                            // Writing _ShellBrowser directly skips the FolderIdList setter and its
                            // no-change check; path events and connector updates come later from
                            // IExplorerBrowserHost.NavigationCompleted.
                            _ShellBrowser.FolderIdList = linkTarget;
                            BrowseToCurrentFolder();
                            return true;
                        }
                        if (itemBrowser.IsFolder)
                        {
                            _ShellBrowser.FolderIdList = itemIdList;
                            BrowseToCurrentFolder();
                            return true;
                        }
                        return itemBrowser.InvokeContextMenuCommand(command);
                    }
                }
                string[] filePaths = selection.GetFilePaths();
                if (filePaths.Length < 1)
                {
                    return false;
                }
                _ShellBrowser.MultiObjects.Clear();
                _ShellBrowser.MultiObjects.AddRange(filePaths);
                return _ShellBrowser.InvokeContextMenuCommand(command);
            }

            /// <summary>
            /// Runs the command on the current folder itself through a short-lived ShellBrowser,
            /// disposed after the call.
            /// </summary>
            public bool InvokeCommandOnFolder(ShellCommand command)
            {
                using (var folderBrowser = new ShellBrowser())
                {
                    folderBrowser.AbsoluteItemIdList = _ShellBrowser.FolderIdList;
                    return folderBrowser.InvokeContextMenuCommand(command);
                }
            }

            /// <summary>
            /// Chooses the target by focus: the navigation tree acts on the current folder,
            /// everything else on the file view selection.
            /// </summary>
            public bool InvokeCommand(ShellCommand command)
            {
                if (WindowNative.NativeMethods.GetFocus() == _ExplorerBrowserNativeWrapper.ShellTreeHandle)
                {
                    return InvokeCommandOnFolder(command);
                }
                return InvokeCommandOnSelected(command);
            }

            [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
            public ShellViewColumns Columns => _ExplorerBrowserNativeWrapper.Columns;

            [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
            public ShellViewColumns AllColumns => _ExplorerBrowserNativeWrapper.AllColumns;

            public bool IsColumnAvailable(SHCOLUMNID pShellColumnId)
            {
                return AllColumns.Contains(pShellColumnId);
            }

            /// <summary>
            /// BackColor stays settable because OnCreateControl sets it to the window color; the
            /// other appearance setters below discard their value since the native browser draws
            /// itself.
            /// </summary>
            [Browsable(false)]
            public override Color BackColor
            {
                get => base.BackColor;
                set => base.BackColor = value;
            }

            [Browsable(false)]
            public override Color ForeColor
            {
                get => base.ForeColor;
                set { }
            }

            [Browsable(false)]
            public override Image BackgroundImage
            {
                get => base.BackgroundImage;
                set { }
            }

            [Browsable(false)]
            public override ImageLayout BackgroundImageLayout
            {
                get => base.BackgroundImageLayout;
                set { }
            }

            [Browsable(false)]
            public override Font Font
            {
                get => base.Font;
                set { }
            }

            /// <summary>
            /// Focus goes to the native browser, and ActiveControl is cleared so WinForms does not
            /// hand focus back to the address bar.
            /// </summary>
            private void FocusShellBrowser()
            {
                if (_ExplorerBrowserNativeWrapper != null)
                {
                    _ExplorerBrowserNativeWrapper.Focus();
                }
                ActiveControl = null;
            }

            /// <summary>
            /// Focus given to this control is passed to the native browser at once, and the message
            /// is not passed to the base class.
            /// </summary>
            protected override void WndProc(ref Message m)
            {
                if (m.Msg == WM_SETFOCUS)
                {
                    FocusShellBrowser();
                    m.Result = IntPtr.Zero;
                    return;
                }
                base.WndProc(ref m);
            }

            /// <summary>
            /// Application message filter for windows inside the native browser; returning true
            /// swallows the message. Key messages first raise this control's KeyDown or KeyUp, then
            /// go to the browser's accelerator handling. Right-button presses raise MouseDown or
            /// MouseUp later through BeginInvoke, other clicks are copied to this control's window,
            /// Ctrl+wheel zooms, and every mouse message still reaches the browser.
            /// </summary>
            public virtual bool PreFilterMessage(ref Message m)
            {
                int result = 1;
                // Messages for windows outside the native browser, or any message before the
                // browser exists, are left alone.
                if (_IExplorerBrowser == null || !WindowNative.NativeMethods.IsChild(_ExplorerBrowserNativeWrapper.ExplorerBrowserHandle, m.HWnd))
                {
                    return false;
                }
                bool forwardToBrowser = false;
                KeyEventArgs keyArgs;
                switch (m.Msg)
                {
                    case WM_KEYDOWN:
                    case WM_SYSKEYDOWN:
                        // KeyDown gets the bare virtual key, while KeyUp below also carries the
                        // current modifiers, which OnKeyUp needs for Alt+Left and Alt+Right.
                        keyArgs = new KeyEventArgs((Keys)(int)m.WParam);
                        OnKeyDown(keyArgs);
                        forwardToBrowser = true;
                        if (keyArgs.Handled)
                        {
                            result = 0;
                        }
                        break;
                    case WM_KEYUP:
                    case WM_SYSKEYUP:
                        keyArgs = new KeyEventArgs((Keys)((int)m.WParam | (int)ModifierKeys));
                        OnKeyUp(keyArgs);
                        forwardToBrowser = true;
                        if (keyArgs.Handled)
                        {
                            result = 0;
                        }
                        break;
                    case WM_RBUTTONDOWN:
                    case WM_RBUTTONUP:
                        // MousePosition is in screen coordinates, so the MouseEventArgs carry
                        // screen rather than client positions.
                        Point position = MousePosition;
                        var mouseArgs = new MouseEventArgs(MouseButtons.Right, 0, position.X, position.Y, 0);
                        if (m.Msg == WM_RBUTTONUP)
                        {
                            BeginInvoke(new MouseMessageHandler(OnMouseUp), mouseArgs);
                        }
                        else
                        {
                            BeginInvoke(new MouseMessageHandler(OnMouseDown), mouseArgs);
                        }
                        break;
                    case WM_LBUTTONDOWN:
                    case WM_LBUTTONUP:
                    case WM_LBUTTONDBLCLK:
                    case WM_RBUTTONDBLCLK:
                    case WM_MBUTTONDOWN:
                    case WM_MBUTTONUP:
                    case WM_MBUTTONDBLCLK:
                        // Copied to this control only while the cursor is over its client area, so
                        // WinForms mouse events fire for clicks inside the browser.
                        if (ClientRectangle.Contains(PointToClient(Cursor.Position)))
                        {
                            WindowNative.NativeMethods.SendMessage(Handle, m.Msg, m.WParam, m.LParam);
                        }
                        break;
                    case WM_MOUSEWHEEL:
                        // The low word of wParam holds the key state and the signed high word the
                        // wheel delta, passed to Zoom when the key state reads as Control.
                        keyArgs = new KeyEventArgs((Keys)ShellApi.NativeMethods.LoWord(m.WParam));
                        if (keyArgs.Control)
                        {
                            short delta = (short)ShellApi.NativeMethods.HiWord(m.WParam);
                            _ExplorerBrowserNativeWrapper.Zoom(delta);
                        }
                        break;
                    default:
                        forwardToBrowser = false;
                        break;
                }
                // Messages not forwarded leave result at 1 unless a key handler set it to 0, so
                // mouse messages always return false here.
                if (!forwardToBrowser)
                {
                    return result == 0;
                }
                // In the navigation tree Ctrl+A and Tab go through the browser's accelerator
                // handling; other keys are sent straight to the tree window and swallowed.
                if (WindowNative.NativeMethods.GetFocus() == _ExplorerBrowserNativeWrapper.ShellTreeHandle)
                {
                    if (ModifierKeys == Keys.Control && (int)m.WParam == (int)Keys.A)
                    {
                        result = ((IControlActivation)_IExplorerBrowser).TranslateAcceleratorIO(ref m);
                    }
                    else if ((int)m.WParam == (int)Keys.Tab)
                    {
                        result = ((IControlActivation)_IExplorerBrowser).TranslateAcceleratorIO(ref m);
                    }
                    else
                    {
                        WindowNative.NativeMethods.SendMessage(_ExplorerBrowserNativeWrapper.ShellTreeHandle, m.Msg, m.WParam, m.LParam);
                        result = 0;
                    }
                }
                else if (WindowNative.NativeMethods.IsChild(_ExplorerBrowserNativeWrapper.ExplorerBrowserHandle, WindowNative.NativeMethods.GetFocus()))
                {
                    // TranslateAcceleratorIO returns S_OK, zero, when it processed the key, which
                    // then keeps the message from reaching its own window.
                    result = ((IControlActivation)_IExplorerBrowser).TranslateAcceleratorIO(ref m);
                }
                return result == 0;
            }

            public ExplorerPane FocusedPane
            {
                // Maps focus to a pane: the address bar or any of its children gives AddressBar,
                // the tree gives Navigation, the file view gives None, and anything else,
                // including focus outside the control, gives Default.
                get
                {
                    if (_ShellAddressBar.Focused || _ShellAddressBar.ContainsFocus)
                    {
                        return ExplorerPane.AddressBar;
                    }
                    else if (WindowNative.NativeMethods.GetFocus() == _ExplorerBrowserNativeWrapper.ShellTreeHandle)
                    {
                        return ExplorerPane.Navigation;
                    }
                    else if (WindowNative.NativeMethods.GetFocus() == _ExplorerBrowserNativeWrapper.ShellViewHandle)
                    {
                        return ExplorerPane.None;
                    }
                    return ExplorerPane.Default;
                }
            }

            public void Refresh(RefreshLevel pLevel)
            {
                Refresh(pLevel, null);
            }

            /// <summary>
            /// Full rebuilds the native browser, Smart only refreshes the view; other levels do
            /// nothing and the id list argument is ignored.
            /// </summary>
            public void Refresh(RefreshLevel pLevel, ItemIdList pItemIdList)
            {
                if (pLevel == RefreshLevel.Full)
                {
                    FullRefresh();
                    return;
                }
                else if (pLevel != RefreshLevel.Smart)
                {
                    return;
                }
                SmartRefresh();
            }

            /// <summary>
            /// Falls back to a full rebuild when no shell view exists, for example before the first
            /// navigation.
            /// </summary>
            public void SmartRefresh()
            {
                if (GetShellView() != null)
                {
                    GetShellView().Refresh();
                }
                else
                {
                    FullRefresh();
                }
            }

            /// <summary>
            /// Connector callback; null or invalid lists are ignored and a valid one navigates
            /// through the FolderIdList setter.
            /// </summary>
            public void FolderChanged(ItemIdList p_ItemIdList)
            {
                if (p_ItemIdList == null || p_ItemIdList.IsInvalid)
                {
                    return;
                }
                FolderIdList = p_ItemIdList;
            }

            public void SelectedFileChange(ItemIdList p_ItemIdList)
            {
            }

            /// <summary>
            /// Returns false at the root, where the id list has no parts; otherwise navigates to
            /// the parent and returns true.
            /// </summary>
            public Boolean GoUp()
            {
                if (FolderIdList.Count > 0)
                {
                    FolderIdList = FolderIdList.Parent;
                }
                else
                {
                    return false;
                }
                return true;
            }

            /// <summary>
            /// ISupportInitialize pair: until EndInit, filter changes do not refresh and view mode
            /// and icon size are not synced with the native view.
            /// </summary>
            public void BeginInit()
            {
                _IsInitialized = false;
            }

            public void EndInit()
            {
                _IsInitialized = true;
                if (Initialized != null)
                {
                    Initialized(this, new EventArgs());
                }
            }

            public event EventHandler Initialized;

            [Browsable(false), Category("ShellBrowser"), Description("This property is true if the component is completely initialized.")]
            public Boolean IsInitialized => _IsInitialized;

            /// <summary>
            /// Any change reported by the browser invalidates the cached collections, so the next
            /// read reflects the new state.
            /// </summary>
            void IExplorerBrowserHost.StateChanged(CDBOSC state)
            {
                ResetItemCollections();
            }

            /// <summary>
            /// Native callback after a navigation. It stores the new folder, drops cached
            /// collections and starts the timer that finishes window setup once the view exists,
            /// then raises PathChanged, informs the connector, raises NavigationComplete, repaints
            /// in a designer and reapplies the theme. The timer is started before the events so
            /// handlers cannot delay the window setup.
            /// </summary>
            void IExplorerBrowserHost.NavigationCompleted(ItemIdList folderIdList)
            {
                if (_ShellBrowser != null)
                {
                    _ShellBrowser.FolderIdList = folderIdList;
                }
                ResetItemCollections();
                _NavigationCompletedTimer.Enabled = true;
                OnPathChanged();
                NotifyConnectorPathChanged();
                OnNavigationComplete();
                RefreshControl();
                FixTheme();
            }

            void IExplorerBrowserHost.ViewChanged()
            {
                if (ViewChanged != null)
                {
                    ViewChanged(this, new EventArgs());
                }
                RefreshControl();
            }

            /// <summary>
            /// A DefaultAction handler that sets InvocationProcessed cancels the browser's own
            /// default action. With AutoCheckSelect on, the default command is run on the selection
            /// here and the native action is always cancelled.
            /// </summary>
            void IExplorerBrowserHost.DefaultAction(CancelEventArgs e)
            {
                RaiseDefaultAction(e);
                if (AutoCheckSelect)
                {
                    InvokeCommandOnSelected(ShellCommand.Default);
                    e.Cancel = true;
                }
            }

            /// <summary>
            /// Maps VisiblePanes to the address bar: AddressBar or Default shows the bar, SearchBox
            /// or Default adds its search edit, NavigationButtons adds its history buttons. The
            /// browser is resized afterwards because the bar's visibility changes the space left
            /// for it.
            /// </summary>
            void IExplorerBrowserHost.SetPaneVisibility()
            {
                if (_ShellAddressBar != null)
                {
                    var showAddressBar = VisiblePanes.HasFlag(ExplorerPane.AddressBar) || VisiblePanes.HasFlag(ExplorerPane.Default);
                    _ShellAddressBar.Visible = showAddressBar;
                    if (VisiblePanes.HasFlag(ExplorerPane.SearchBox) || VisiblePanes.HasFlag(ExplorerPane.Default))
                    {
                        _ShellAddressBar.VisiblePanes |= ShellAddressBarPane.SearchEdit;
                    }
                    else
                    {
                        _ShellAddressBar.VisiblePanes &= ~ShellAddressBarPane.SearchEdit;
                    }
                    if (VisiblePanes.HasFlag(ExplorerPane.NavigationButtons))
                    {
                        _ShellAddressBar.VisiblePanes |= ShellAddressBarPane.History;
                    }
                    else
                    {
                        _ShellAddressBar.VisiblePanes &= ~ShellAddressBarPane.History;
                    }
                }
                ResizeBrowserWindow();
            }

            /// <summary>
            /// The view's and the tree's drag events are both raised as this control's own, so a
            /// subscriber cannot tell which pane was dragged over.
            /// </summary>
            private void tView_DragDrop(object sender, DragEventArgs e)
            {
                OnDragDrop(e);
            }

            private void tView_DragEnter(object sender, DragEventArgs e)
            {
                OnDragEnter(e);
            }

            private void tView_DragLeave(object sender, EventArgs e)
            {
                OnDragLeave(e);
            }

            private void tView_DragOver(object sender, DragEventArgs e)
            {
                OnDragOver(e);
            }

            private void tTree_DragDrop(object sender, DragEventArgs e)
            {
                OnDragDrop(e);
            }

            private void tTree_DragEnter(object sender, DragEventArgs e)
            {
                OnDragEnter(e);
            }

            private void tTree_DragLeave(object sender, EventArgs e)
            {
                OnDragLeave(e);
            }

            private void tTree_DragOver(object sender, DragEventArgs e)
            {
                OnDragOver(e);
            }

            /// <summary>
            /// Repaints only in a designer: once now and once more through WorkerThreadPool with a
            /// value of 800, for a native view that updates after this call returns.
            /// </summary>
            private void RefreshControl()
            {
                if (!IsDesignMode())
                {
                    return;
                }
                this.Invalidate();
                WorkerThreadPool.Instance.QueueUserWorkItem(o => this.Invalidate(), null, (int)Handle, 800);
            }

            /// <summary>
            /// Subclasses a native tree or view window so that gaining or losing focus raises the
            /// owner's FocusChanged; all messages still go on to the window.
            /// </summary>
            private class ShellViewWindow : NativeWindow
            {
                private readonly ExplorerBrowser _Owner;

                public ShellViewWindow(ExplorerBrowser owner, IntPtr handle)
                {
                    _Owner = owner;
                    AssignHandle(handle);
                }

                protected override void WndProc(ref Message m)
                {
                    if (m.Msg == WM_SETFOCUS)
                    {
                        _Owner.OnFocusChanged(EventArgs.Empty);
                    }
                    else if (m.Msg == WM_KILLFOCUS)
                    {
                        _Owner.OnFocusChanged(EventArgs.Empty);
                    }
                    base.WndProc(ref m);
                }
            }

            /// <summary>
            /// Lets BeginInvoke call OnMouseUp and OnMouseDown with a single MouseEventArgs
            /// argument.
            /// </summary>
            private delegate void MouseMessageHandler(MouseEventArgs e);
        }
}
