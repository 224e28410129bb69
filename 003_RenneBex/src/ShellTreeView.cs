/*
 * A TreeView subclass that shows shell namespace items (ItemIdList based) as nodes and keeps them
 * in step with the file system. The constructor sets display defaults, a debounce timer and a
 * shell change notifier. Handle creation attaches the small system icon list and subscribes to
 * change notifications. The notification handler turns each event kind into a GotoFolderIdList
 * action, a node lookup or a node refresh. Expanding fills placeholder nodes lazily with
 * notifications paused, and label editing is allowed only for items the shell can rename.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using System.Runtime.Versioning;

using RenneBex.Com;
using WindowNative;
using System.Runtime.InteropServices.ComTypes;
namespace RenneBex
{
    /// <summary>
    ///                 The ShellTreeView Component is an Explorer compatible filetree supporting the
    ///                     win32 shell extensions and much more
    /// </summary>
    [ToolboxBitmap(typeof(ModuleRoot), "RenneBex.Resources.ShellTreeView.png")]
    [Description("The ShellTreeView Component is an Explorer compatible filetree supporting the win32 shell extensions and much more")]
    public partial class ShellTreeView:TreeView, IShellControl, IShellControlConnectorTarget, ISupportInitialize, ISupportInitializeNotification, IComparer, IShellCommandInvokable
    {
        internal const int MaxItemsPerBatch = 500;
        /// <summary>
        /// Interval in milliseconds that OnDebounceTick leaves on the debounce timer after it
        /// fires, replacing the initial delay.
        /// </summary>
        private const int MinChangeDelay = 1;
        /// <summary>
        /// Initial value of changeDelay set by the constructor, in milliseconds.
        /// </summary>
        private const int DefaultRefreshDelay = 500;

        private string rootPath;
        private ShellImageListHelper iconCache;
        private ImageList baseImageList;
        private int changeDelay;
        private bool isLoaded;
        private ItemIdList pendingFolderIdList;
        private bool initDone;
        private CheckBoxMode checkBoxMode;
        private IDragDropHelper dragDropHelper;
        private System.Runtime.InteropServices.ComTypes.IDataObject dragDataObject;
        private ShellTreeNode dragOverNode;
        private IDragDropTarget dropTarget;
        private ShellTreeNode anchorNode;
        private ShellTreeNode editingNode;
        private int dropKeyState;
        private int lastAutoExpandTick;
        private bool suppressExpandEvents;
        private ContextMenuStrip contextMenu;
        private bool isDragging;
        private ShellTreeNode cutNode;
        private ShellTreeNode dropHighlightNode;
        private MultipleRoots multipleRoots;
        private SynchronizationContext syncContext;
        private PathCollection clipboardPaths;
        private bool beginEditPending;
        private bool labelEditActive;
        private System.Windows.Forms.Timer editTimer;
        private System.Windows.Forms.Timer expandTimer;
        private int nodeSpacing;
        private const int DefaultItemHeight = 19;
        private const int LargeItemHeight = 35;
        private bool pendingRootRebuild;
        private EventHandler<AddTreeNodeEventArgs> addTreeNodeHandler;
        private EventHandler<UpdateFolderEventArgs> folderUpdatedHandler;
        private EventHandler<OperationEventArgs> operationHandler;
        private EventHandler<BeforeShellCommandEventArgs> beforeShellCommandHandler;
        private EventHandler<InvokeCommandEventArgs> beforeInvokeCommandHandler;
        private EventHandler<BeforeShellDropEventArgs> beforeShellDropHandler;
        private EventHandler changedHandler;
        private EventHandler<NodeCheckStateChangedEventArgs> checkStateChangedHandler;
        private EventHandler<TreeNodeCheckedEventArgs> nodeCheckedHandler;
        private bool hasPendingInit;
        private ShellControlConnector controlConnector;
        private EventHandler initializedHandler;
        private bool isRecreatingHandle;
        private bool isHoverExpanding;
        private bool isScrolling;
        private Color colorCompressed;
        private Color colorEncrypted;

        /// <summary>
        /// Template browser: OnBeforeLabelEdit builds a short-lived ShellBrowser from it for each
        /// rename check, and Dispose releases it.
        /// </summary>
        ShellBrowser browser = new ShellBrowser();

        private ShellFolder rootFolder = ShellFolder.Desktop;
        private ShellChangeNotifier changeNotifier = new ShellChangeNotifier();

        /// <summary>
        /// Debounce timer whose Tick runs OnDebounceTick. It is disabled and re-armed there, so
        /// each enabling gives at most one report.
        /// </summary>
        private System.Windows.Forms.Timer changeTimer = new System.Windows.Forms.Timer();
        private int instanceHash = -1;
        private bool allowDrag = true;
        private DragDropEffects allowedDropEffects = DragDropEffects.All;
        private int autoExpandDelayMs = 1600;
        private int autoScrollDelayMs = 150;
        private bool sortFolders = true;
        /// <summary>
        /// DPI last recorded for this window, starting at the Windows default of 96. ScaleControl
        /// compares it with the live value to detect a monitor change.
        /// </summary>
        private int currentDpi = 96;
        private string editCaption = string.Empty;
        private ArrayList pendingNodes = new ArrayList();
        private bool showFileIcons = true;
        private bool showHiddenItems = true;
        private bool showContextMenu = true;
        private bool enableDragScroll = true;

        private int GetCurrentDpi()
        {
            return currentDpi;
        }

        private void SetCurrentDpi(int dpi)
        {
            currentDpi = dpi;
        }

        public ShellTreeView()
        {
            // Captures whatever context is current on the constructing thread, or null if that
            // thread has none.
            syncContext = SynchronizationContext.Current;
            // TreeView properties
            base.ShowRootLines = false;
            base.ShowLines = false;
            base.HideSelection = false;
            changeDelay = DefaultRefreshDelay;
            SetTimerInterval(ChangeDelay);
            changeTimer.Tick += OnDebounceTick;
            Sorted = false;
            LabelEdit = true;
            AllowDrop = true;
            ShellContextMenu = true;
            multipleRoots = MultipleRoots.MultipleRoots;
            ShowRootLines = true;

            changeNotifier.BeginInit();
            changeNotifier.Enabled = true;

            // Mono draws only the text of an OwnerDrawAll node, even with DrawDefault; with OwnerDrawText it draws the
            // expand glyphs and icons as Windows does.
            base.DrawMode = OSVersion.IsWindows ? TreeViewDrawMode.OwnerDrawAll : TreeViewDrawMode.OwnerDrawText;
            UseSystemFont = true;
            ShellDragDrop = true;
            // Small-icon cache. OnHandleCreated and ScaleControl take the tree's ImageList from
            // it.
            iconCache = new ShellImageListHelper(SystemImageListSize.SmallIcons);
        }
        /// <summary>
        /// One-shot tick: the timer switches itself off and drops its interval from the initial 500
        /// ms to 1 ms. It then reports the node selected at that moment, not the one selected when
        /// the timer started.
        /// </summary>
        void OnDebounceTick(object sender, EventArgs e)
        {
            changeTimer.Enabled = false;
            changeTimer.Interval = MinChangeDelay;
            InformPathChanged(SelectedNode);
        }
        /// <summary>
        /// Creates the native window only when missing, so callers that read Handle, such as the
        /// DPI query in ScaleControl, work on a real window.
        /// </summary>
        internal void EnsureHandleCreated()
        {
            if (!IsHandleCreated)
                CreateHandle();
        }
        internal System.Windows.Forms.Timer GetDebounceTimer()
        {
            return changeTimer;
        }
        /// <summary>
        /// True when the tree's root is any folder other than the Desktop.
        /// </summary>
        internal bool HasRootedFolder()
        {
            return RootedAt != ShellFolder.Desktop;
        }
        protected override void OnCreateControl()
        {
            base.OnCreateControl();   //important for functionality
            ItemIdList oldSelectedItem = null;

            // Zero or one node means the tree is empty or holds only a root, so it is rebuilt
            // here. Larger trees are kept as they are.
            if (Nodes.Count <= 1)
            {
                // The selection is saved as an absolute id list because the nodes themselves are
                // replaced by the rebuild below.
                if (SelectedNode != null)
                    oldSelectedItem = SelectedNode.AbsoluteItemIdList;
                // Assigning RootedAt to itself runs the property setter again, which rebuilds the
                // nodes under the current root.
                RootedAt = RootedAt;
                if (oldSelectedItem != null && !oldSelectedItem.IsInvalid)
                    GotoFolderIdList(oldSelectedItem, GotoFolderIdListAction.Select);
            }
            ((ISupportInitialize)this).EndInit();
        }
        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);

            // Runs on every handle creation, recreation included, so a new native window gets the
            // cached icon list again.
            ImageList = iconCache.GetOrCreateImageList();
            // we want most events
            changeNotifier.EventFilter =
                NotificationEvents.DeleteItem | NotificationEvents.MakeDirectory |
                NotificationEvents.RemoveDirectory | NotificationEvents.MediaInserted |
                NotificationEvents.MediaRemoved | NotificationEvents.DriveRemoved |
                NotificationEvents.DriveAdd | NotificationEvents.NetShare |
                NotificationEvents.UpdateDir | NotificationEvents.DriveAddGui |
                NotificationEvents.RenameFolder;
            // Item-level create and rename events are added only when files are shown. DeleteItem
            // is already in the filter, so OR-ing it again changes nothing.
            if (ShowFiles)
                changeNotifier.EventFilter = changeNotifier.EventFilter | NotificationEvents.DeleteItem | NotificationEvents.CreateItem | NotificationEvents.RenameItem;

            changeNotifier.ChangePIDL += new EventHandler<ChangeNotificationPidlEventArgs>(ChangeNotificationHandler);
            changeNotifier.Recursive = true;
            ApplyIconSize(pendingRootRebuild);

            // A recreated handle loses its native styles and checkbox overlays, so both are
            // restored. A first creation instead records the monitor's DPI as the baseline for
            // ScaleControl.
            if (RecreatingHandle)
            {
                if (UseSystemStyles)
                    EnableSystemStyles();
                InvokeForRootSiblings(CheckboxRefreshState.Instance.EnsureOverlayLoaded, null);
            }
            else
                SetCurrentDpi(DPIHelper.GetCurrentDPI(Handle));
        }

        protected override void Dispose(bool disposing)
        {
            // Runs on both the dispose and finalizer paths, so background work tagged with this
            // instance's hash is stopped either way.
            WorkerThreadPool.Instance.TerminateWorkItemsForTag(GetInstanceHash());
            if (disposing)
            {
                changeNotifier?.Dispose();
                changeTimer?.Dispose();
                clipboardPaths?.Dispose();
                editTimer?.Dispose();
                expandTimer?.Dispose();
                browser?.Dispose();
                ShellControlConnector = null;
            }
            base.Dispose(disposing);
            // The icon cache is released only after base.Dispose, so the image list it supplies
            // stays valid while the tree view tears down.
            if (disposing)
                iconCache?.Dispose();
        }
        /// <summary>
        /// Rescales only when the window's DPI really changed, so repeated calls at one DPI do not
        /// compound. Example: moving from 96 to 144 DPI gives factor 1.5, so ItemHeight 19 becomes
        /// (int)28.5 = 28 and Indent scales the same way.
        /// </summary>
        protected override void ScaleControl(SizeF factor, BoundsSpecified specified)
        {
            base.ScaleControl(factor, specified);
            EnsureHandleCreated();

            // do this when moving window between monitors with different DPI scale level
            if (GetCurrentDpi() != DPIHelper.GetCurrentDPI(Handle))
            {
                SetCurrentDpi(DPIHelper.GetCurrentDPI(Handle));
                iconCache.Rescale(factor);
                ImageList = iconCache.GetOrCreateImageList();
                ItemHeight = (int)(ItemHeight * factor.Height);
                Indent = (int)(Indent * factor.Width);
                EnsureSharedWorker();
            }
        }
        /// <summary>
        /// Notifications are dropped while initializing, without a handle, during any edit, or in
        /// the designer. The null check comes after those tests, so a null argument is only
        /// rejected when none of them returns first.
        /// </summary>
        protected void ChangeNotificationHandler(object sender, ChangeNotificationPidlEventArgs e)
        {
            if (IsInitializing || (!IsHandleCreated) || IsEditing) return;
            if (labelEditActive || DesignMode) return;
            if (e is null)
                throw new ArgumentNullException(nameof(e));
            ShellTreeNode tn = null;
            NotificationEvents eventmask = e.Event;
            switch (eventmask)
            {
                case NotificationEvents.RenameItem:
                case NotificationEvents.RenameFolder:
                    // A rename whose old and new ids are equal is ignored. Otherwise the node for
                    // the old id is retargeted, unless the reloaded new id already resolves to
                    // that same node.
                    if (e.Pidl1 != null && !e.Pidl1.Equals(e.Pidl2))
                    {
                        tn = FindNode(e.Pidl1, false);
                        if (tn != null && !ItemIdList.IsNullOrInvalid(e.Pidl2))
                        {
                            e.Pidl2.Reload();
                            ShellTreeNode renamedNode = FindNode(e.Pidl2, false);
                            if (tn != renamedNode)
                                tn.SetItemIdListAndRefresh(e.Pidl2);
                        }
                    }
                    break;
                case NotificationEvents.CreateItem:
                case NotificationEvents.MakeDirectory:
                    // When Check does not handle the new item, the selected node is refreshed as a
                    // fallback so its contents can still pick up the change.
                    if (!GotoFolderIdList(e.Pidl1, GotoFolderIdListAction.Check))
                    {
                        if (SelectedNode != null)
                            TryRefreshNode(SelectedNode, false);
                    }
                    break;
                case NotificationEvents.DeleteItem:
                case NotificationEvents.RemoveDirectory:
                case NotificationEvents.DriveRemoved:
                    GotoFolderIdList(e.Pidl1, GotoFolderIdListAction.Delete);
                    break;
                case NotificationEvents.MediaRemoved:
                case NotificationEvents.NetShare:
                case NotificationEvents.NetUnShare:
                case NotificationEvents.UpdateDir:
                case NotificationEvents.UpdateItem:
                    GotoFolderIdList(e.Pidl1, GotoFolderIdListAction.Refresh);
                    break;
                case NotificationEvents.ItemAdded:
                    GotoFolderIdList(e.Pidl1, GotoFolderIdListAction.Add);
                    break;
                case NotificationEvents.ItemReleased:
                    // Unlike the other lookups, this one passes true as FindNode's second
                    // argument. A node that is found gives up its browser.
                    tn = FindNode(e.Pidl1, true);
                    if (tn != null)
                        tn.ReleaseBrowser();
                    break;
                default:
                    // Any event kind not listed above refreshes the parent of the item it names.
                    GotoFolderIdList(e.Pidl1, GotoFolderIdListAction.RefreshParent);
                    break;
            }
            if (this.ShellControlConnector != null)
            {
                // For rename events the connector's selection list is updated from old to new
                // path, whatever the tree itself did with the rename.
                if (((NotificationEvents.RenameFolder | NotificationEvents.RenameItem) & e.Event) != 0)
                {
                    ShellControlConnector.SelectionList.PathWasRenamed(e.Pidl1.Path, e.Pidl2.Path);
                }
            }

        }
        protected override void OnBeforeExpand(TreeViewCancelEventArgs e)
        {
            // Notifications are paused while the folder is filled, so its own enumeration is not
            // reacted to mid-population. The finally block resumes them even if filling throws.
            changeNotifier.PauseNotifications();
            try
            {
                ShellTreeNode node = (ShellTreeNode)e.Node;
                if (node.AbsoluteItemIdList != null)
                {
                    // Network folders are marked as populated before the placeholder check.
                    if (node.AbsoluteItemIdList.IsSpecialFolder(ShellFolder.Network))
                        node.SetIsPopulated(true);
                }
                // A DummyHasChildrenTreeNode as first child marks a folder not yet enumerated.
                // FillFolder replaces it with the real children.
                if (node.HasChildren && ((node.Nodes[0] is DummyHasChildrenTreeNode)))
                    FillFolder(node);
                if (CheckBoxMode != CheckBoxMode.None)
                    node.RefreshCheckState(ShellTreeNode.RefreshDirection.DESCEND);
            }
            finally
            {
                changeNotifier.ResumeNotifications();
            }
            // The BeforeExpand event is raised only after filling, so subscribers already see the
            // real children.
            base.OnBeforeExpand(e); //fire event
        }

        protected override void OnBeforeCollapse(TreeViewCancelEventArgs e)
        {
            ShellTreeNode node = (ShellTreeNode)e.Node;

            // Clearing the populated mark lets the next expand treat the folder as needing a fresh
            // look.
            node.SetIsPopulated(false);

            base.OnBeforeCollapse(e); //fire event

            // Removable nodes drop their browser and children after the event is raised.
            // HasChildren is set back to true so the expand glyph stays and the next expand
            // enumerates again.
            if (node.GetFlag(NodeFlags.Removable))
            {
                node.ReleaseBrowser();
                node.Nodes.Clear();
                node.HasChildren = true;
            }
        }


        protected override void OnBeforeLabelEdit(NodeLabelEditEventArgs e)
        {
            ShellTreeNode tn = e.Node as ShellTreeNode;
            // Non-shell nodes return here before base.OnBeforeLabelEdit, so no BeforeLabelEdit
            // event is raised for them.
            if (tn == null)
                return;

            // ConfirmRename is asked only when no edit was requested ahead of time. The pending
            // flag is consumed either way, so it covers a single edit.
            if (!beginEditPending && !ConfirmRename())
            {
                e.CancelEdit = true;
                return;
            }
            beginEditPending = false;
            if ((tn.AbsoluteItemIdList != null) && (!tn.AbsoluteItemIdList.IsInvalid))
            {
                using (ShellBrowser shBrowser = new ShellBrowser(browser))
                {
                    shBrowser.AbsoluteItemIdList = tn.AbsoluteItemIdList;
                    // When the absolute id list yields no relative id, the node's last id part is
                    // used so CanRename has an item to test.
                    if (shBrowser.ItemIdList == null)
                        shBrowser.ItemIdList = tn.GetLastPart();
                    e.CancelEdit = !shBrowser.CanRename();
                }
            }

            // Subscribers run after the shell check and may still change CancelEdit. The edit box
            // is touched only if the edit survives.
            base.OnBeforeLabelEdit(e);
            if (e.CancelEdit)
                return;

            // TVM_GETEDITCONTROL returns the native edit box the tree view opened for the label. A
            // zero handle means there is none, and the caption is then left as it is.
            IntPtr edithWnd = WindowNative.NativeMethods.SendMessage(new HandleRef(this, this.Handle), TREEVIEW.TVM_GETEDITCONTROL, IntPtr.Zero, System.IntPtr.Zero);
            if (edithWnd != System.IntPtr.Zero)
                ShellControlHelper.SetEditableCaption(edithWnd, tn, tn.Text, ref editCaption);
        }
    }
}
