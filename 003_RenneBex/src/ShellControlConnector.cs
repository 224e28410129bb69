/*
 * Keeps a list of registered shell controls and relays changes between them: when one control
 * reports a new folder or selected file, the connector passes it to every other registered control
 * and then raises its own FolderChanged or FileChanged event. A counter raised around each
 * broadcast makes PathChanged, SelectedFileChanged and the three-argument Refresh return at once
 * while a broadcast is running, so a target reacting to a passed-on change cannot send it back
 * around. Folder changes from PathChanged are also recorded in a bounded back/forward history,
 * which MoveInHistory replays to the targets. When ConsiderRootedAtProperty is set, the first
 * ShellTreeView in the list decides whether a new folder lies inside its root, and folders outside
 * it are not passed on. Changes to the selection list trigger a checkbox-level refresh of every
 * control.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Threading;

namespace RenneBex
{
    [Description("This component is able to synchronize several of the visual shell components ShellTreeView, ShellListView and ThumbnailImage. " +
            "Just drop a ShellControlConnector component to this form and assign the ShellControlConnector property of all shell components to the ShellControlConnector component. " +
            "You can refresh all connected shell controls by using the FullRefresh() method. " +
            "If you want to use CheckBoxes in a ShellTreeView or ShellListView, that must be connected to a ShellControlConnector. The ShellControlConnector will synchronize the selected files and folder in the different shell controls.")]
    [ToolboxBitmap(typeof(ModuleRoot), "RenneBex.Resources.ShellControlConnector.png")]
    public class ShellControlConnector : Component, IShellControlConnector
    {
        /// <summary>
        /// Nesting depth of BeginUpdate/EndUpdate calls; any value above zero means a broadcast is
        /// in progress and incoming notifications are dropped.
        /// </summary>
        private int m_UpdateCounter;
        private List<IShellControlConnectorTarget> m_ShellControlList = new List<IShellControlConnectorTarget>();
        /// <summary>
        /// Set only by RecordHistory, so moving through the history with MoveInHistory leaves it
        /// unchanged.
        /// </summary>
        private ItemIdList m_CurrentFolderIdList;
        /// <summary>
        /// Set by SelectedFileChanged once the Enabled and update checks pass, before the targets
        /// are notified.
        /// </summary>
        private ItemIdList m_CurrentFileIdList;
        private bool m_ConsiderRootedAtProperty;
        private bool m_Enabled = true;
        private EventHandler m_FolderChanged;
        private EventHandler m_FileChanged;
        private bool m_ShowParentfolderItem = true;

        private PathSelectionList m_SelectionList = new PathSelectionList();



        #region Constructors and Destructors

        public ShellControlConnector()
        {
            // A null sender makes Refresh reach every registered control, so checkbox states are
            // redrawn in all of them when the selection changes.
            SelectionList.SelectionChanged += delegate(object sender, EventArgs e) { Refresh(RefreshLevel.Checkboxes); };
            SelectionList.Change += delegate(object sender, EventArgs e) { Refresh(RefreshLevel.Checkboxes); };
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The selection list is owned by the connector and disposed with it, which also
                // ends the handlers attached in the constructor.
                m_SelectionList.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

        #region IShellControlConnector Members

        internal void BeginUpdate()
        {
            m_UpdateCounter++;
        }

        internal void EndUpdate()
        {
            // The guard keeps the counter from going negative, so an extra EndUpdate cannot cancel
            // a later BeginUpdate.
            if (m_UpdateCounter > 0)
            {
                m_UpdateCounter--;
            }
        }

        private bool isUpdating()
        {
            return m_UpdateCounter > 0;
        }


        protected virtual void OnFolderChanged()
        {
            if (m_FolderChanged != null) m_FolderChanged(this, new EventArgs());
        }

        protected virtual void OnFileChanged()
        {
            if (m_FileChanged != null) m_FileChanged(this, new EventArgs());
        }
        #endregion

        #region IShellControlConnector Members

        public virtual void RegisterShellControl(IShellControlConnectorTarget aControl)
        {
            // Duplicates are ignored so each control receives a broadcast once.
            if (!m_ShellControlList.Contains(aControl))
            {
                m_ShellControlList.Add(aControl);
            }
        }

        public virtual void DeregisterShellControl(IShellControlConnectorTarget aControl)
        {
            m_ShellControlList.Remove(aControl);
        }


        /// <summary>
        /// Unlike Refresh, this ignores Enabled and the update counter; the calling control is
        /// skipped by reference, and only targets that also implement IShellControl are refreshed.
        /// </summary>
        public virtual void SmartRefreshControls(IShellControl p_CallingControl)
        {
            foreach (IShellControlConnectorTarget l_Control in m_ShellControlList)
            {
                if (l_Control != p_CallingControl && l_Control is IShellControl)
                {
                    ((IShellControl)l_Control).SmartRefresh();
                }
            }
        }

        public virtual void Refresh(IShellControl pSenderControl, RefreshLevel pLevel, ItemIdList pItemIdList)
        {
            // A disabled connector or one in the middle of a broadcast does not pass on refreshes.
            if (Enabled && !isUpdating())
            {
                foreach (IShellControlConnectorTarget l_Control in m_ShellControlList)
                {
                    if (l_Control != pSenderControl && l_Control is IShellControl)
                    {
                        ((IShellControl)l_Control).Refresh(pLevel, pItemIdList);
                    }
                }
            }
        }


        public void Refresh(RefreshLevel pLevel)
        {
            // Passing null as the sender means no registered control is skipped.
            Refresh(null, pLevel, null);
        }

        public virtual void FullRefreshControls(IShellControl p_CallingControl)
        {
            Refresh(p_CallingControl, RefreshLevel.Full, null);
        }

        [Description("This public method is used by the connected controls for synchronization. Usually this method should not be called by the user directly.")]
        public virtual void PathChanged(IShellControlConnectorTarget p_Sender, ItemIdList p_ItemIdList)
        {
            // A disabled or busy connector neither records history nor raises FolderChanged.
            if (!Enabled || isUpdating())
            {
                return;
            }
            // History is recorded before the targets are notified, and OnFolderChanged runs even
            // when the root check in notifyFolderChanged stops the broadcast.
            RecordHistory(p_ItemIdList);
            notifyFolderChanged(p_Sender, p_ItemIdList);
            OnFolderChanged();
        }

        [Category("ShellBrowser")]
        [DefaultValue(false)]
        [Description("Suppress informing connected controls on paths outside ShellTreeView.RootedAt/RootedAtFileSystemFolder")]
        public bool ConsiderRootedAtProperty
        {
            get { return m_ConsiderRootedAtProperty; }
            set { m_ConsiderRootedAtProperty = value; }
        }


        /// <summary>
        /// Decides whether an item lies under a special-folder root: a null item is outside, a
        /// Desktop root contains everything, and otherwise the item's own special folder is
        /// compared with the root before falling back to the root's file-system path.
        /// </summary>
        internal static bool IsFolderWithinRoot(RenneBex.ShellFolder p_Folder, ItemIdList p_ItemIdList)
        {
            if (p_ItemIdList == null)
            {
                return false;
            }
            if (p_Folder == ShellFolder.Desktop)
            {
                return true;
            }
            ShellFolder l_ShellFolder = p_ItemIdList.SpecialFolder;
            // Items without a recognized special folder count as ordinary locations: they lie
            // under a Computer root, and under a Network root only when IsInNetwork is true.
            if (l_ShellFolder == ShellFolder.None || l_ShellFolder == ShellFolder.Unknown || l_ShellFolder == ShellFolder.Custom)
            {
                if (p_Folder == ShellFolder.Computer)
                {
                    return true;
                }
                if (p_Folder == ShellFolder.Network && p_ItemIdList.IsInNetwork)
                {
                    return true;
                }
            }
            else
            {
                if (p_Folder == l_ShellFolder)
                {
                    return true;
                }
                // For a Computer root, an item whose special folder is Desktop, Internet, Network,
                // Connections or ComputersNearMe is outside; any other special folder counts as
                // inside.
                if (p_Folder == ShellFolder.Computer)
                {
                    switch (l_ShellFolder)
                    {
                        case ShellFolder.Desktop:
                        case ShellFolder.Internet:
                        case ShellFolder.Network:
                        case ShellFolder.Connections:
                        case ShellFolder.ComputersNearMe:
                            return false;
                        default:
                            return true;
                    }
                }
            }
            // The root is resolved to its file-system folder; a root with no such path (empty
            // Folder) cannot contain anything by path, so the result is false.
            using (ShellBrowser l_ShellBrowser = new ShellBrowser(p_Folder))
            {
                string l_RootedAtFileSystemFolder = l_ShellBrowser.Folder;
                if (String.IsNullOrEmpty(l_RootedAtFileSystemFolder))
                {
                    return false;
                }
                else
                {
                    return IsPathWithinFolder(l_RootedAtFileSystemFolder, p_ItemIdList);
                }
            }
        }

        /// <summary>
        /// Returns true when the item's path equals the folder or lies below it; an item with an
        /// empty path or one that is the Desktop itself is never inside. For example, with folder
        /// C:\Data, C:\Data and C:\Data\Sub are inside and C:\Other is not.
        /// </summary>
        internal static bool IsPathWithinFolder(string p_FileSystemFolder, ItemIdList p_ItemIdList)
        {
            string l_Path = p_ItemIdList.Path;
            if (String.IsNullOrEmpty(l_Path))
            {
                return false;
            }
            if (p_ItemIdList.SpecialFolder == ShellFolder.Desktop)
            {
                return false;
            }
            if (PathCollection.SamePath(p_FileSystemFolder, l_Path))
            {
                return true;
            }
            return PathCollection.IsSubPathOf(p_FileSystemFolder, l_Path);
        }

        private void notifyFolderChanged(IShellControlConnectorTarget p_Sender, ItemIdList p_ItemIdList)
        {
            // Raising the counter here makes the targets' own calls back into PathChanged or
            // SelectedFileChanged return early; the finally block lowers it again even on the
            // early return below.
            BeginUpdate();
            try
            {
                if (m_ConsiderRootedAtProperty)
                {
                    // Only the first ShellTreeView found is checked because of the break; if its
                    // root does not contain the new folder, no target is notified at all.
                    foreach (IShellControlConnectorTarget l_Control in m_ShellControlList)
                    {
                        ShellTreeView l_TreeView = l_Control as ShellTreeView;
                        if (l_TreeView != null)
                        {
                            ShellFolder l_RootedAt = l_TreeView.RootedAt;
                            bool l_IsWithinRoot;
                            // When IsRootedAtSpecialFolder() is true, the RootedAt special folder is checked;
                            // otherwise RootedAtFileSystemFolder is checked.
                            if (l_TreeView.IsRootedAtSpecialFolder())
                            {
                                l_IsWithinRoot = IsFolderWithinRoot(l_RootedAt, p_ItemIdList);
                            }
                            else
                            {
                                l_IsWithinRoot = IsPathWithinFolder(l_TreeView.RootedAtFileSystemFolder, p_ItemIdList);
                            }
                            if (!l_IsWithinRoot)
                            {
                                return;
                            }
                            break;
                        }
                    }
                }
                // The sender is skipped via Equals; a null sender, as from MoveInHistory, notifies
                // every target.
                foreach (IShellControlConnectorTarget aControl in m_ShellControlList)
                {
                    if (!aControl.Equals(p_Sender))
                    {
                        aControl.FolderChanged(p_ItemIdList);
                    }
                }
            }
            finally
            {
                EndUpdate();
            }
        }



        #endregion

        #region History

        #region Readonly-Eigenschaften

        /// <summary>
        /// Returns the internal list itself, so callers see later changes and any edit they make
        /// alters the entries HistoryCursor indexes.
        /// </summary>
        [Browsable(false)]
        public List<ShellItem> HistoryItems
        {
            get
            {
                return m_HistoryItems;
            }
        }

        private readonly List<ShellItem> m_HistoryItems = new List<ShellItem>();

        [Browsable(false)]
        [Description("This property contains the index of the current item in the history list")]
        public int HistoryCursor
        {
            get
            {
                return m_HistoryCursor;
            }
        }

        #endregion

        /// <summary>
        /// -1 means the history is empty; otherwise it indexes the current entry, and after
        /// RecordHistory adds an item it always points at the last one.
        /// </summary>
        private int m_HistoryCursor = -1;
        private int m_MaxHistoryItems = 100;

        /// <summary>
        /// Works like browser history: a new folder discards entries after the cursor, is appended
        /// and becomes current, while a folder equal to the current entry only replaces that entry.
        /// </summary>
        internal void RecordHistory(ItemIdList p_ItemIdList)
        {
            m_CurrentFolderIdList = p_ItemIdList;
            ShellItem l_NewShellItem = new ShellItem(p_ItemIdList);
            ShellItem l_OldShellItem = null;
            if (m_HistoryCursor >= 0)
            {
                // Re-entering the same folder swaps in the fresh ShellItem, and since the old item
                // then compares equal, nothing is appended below.
                if (m_HistoryItems[m_HistoryCursor].CompareTo(l_NewShellItem) == 0)
                {
                    m_HistoryItems.RemoveAt(m_HistoryCursor);
                    m_HistoryItems.Insert(m_HistoryCursor, l_NewShellItem);
                }
                l_OldShellItem = m_HistoryItems[m_HistoryCursor];
            }
            // Items with a missing or invalid PIDL are never added to the history.
            if (l_NewShellItem != null && l_NewShellItem.PIDL != null && !l_NewShellItem.PIDL.IsInvalid && l_NewShellItem.CompareTo(l_OldShellItem) != 0)
            {
                if (m_HistoryItems.Count > 0)
                {
                    // Cuts off the forward entries. For example, with 5 items and cursor 2,
                    // entries 3 and 4 are removed, leaving 3 items with the cursor on the last.
                    m_HistoryItems.RemoveRange(m_HistoryCursor + 1, m_HistoryItems.Count - (m_HistoryCursor + 1));
                }
                // Drops the oldest entries and shifts the cursor by the same amount so it stays on
                // the last entry. With 100 as limit and 105 items left after truncation, 5 are
                // removed, 100 remain, and the Add below makes 101.
                if (m_HistoryItems.Count > m_MaxHistoryItems)
                {
                    int l_RemoveItems = m_HistoryItems.Count - m_MaxHistoryItems;
                    m_HistoryItems.RemoveRange(0, l_RemoveItems);
                    m_HistoryCursor -= l_RemoveItems;
                }
                m_HistoryItems.Add(l_NewShellItem);
                m_HistoryCursor++;
            }
        }

        /// <summary>
        /// Moves the cursor by delta, clamped to the list bounds, then tells every target about
        /// that folder. From cursor 2 of 5 items, delta -4 lands on 0 and delta +10 on 4.
        /// </summary>
        public void MoveInHistory(int delta)
        {
            if (m_HistoryCursor == -1)
            {
                return;
            }
            if (delta == 0)
            {
                return;
            }
            if (m_HistoryCursor + delta >= m_HistoryItems.Count)
            {
                m_HistoryCursor = m_HistoryItems.Count - 1;
            }
            else if (m_HistoryCursor + delta < 0)
            {
                m_HistoryCursor = 0;
            }
            else
            {
                m_HistoryCursor += delta;
            }
            // The cursor has already moved when Reload fails or throws a Win32Exception, in which
            // case the targets are not told and the exception is swallowed.
            ItemIdList pidl = m_HistoryItems[m_HistoryCursor].PIDL;
            try
            {
                if (pidl.Reload())
                {
                    // Goes straight to notifyFolderChanged rather than PathChanged, so no history
                    // is recorded, FolderChanged is not raised and the Enabled flag is not
                    // checked.
                    notifyFolderChanged(null, pidl);
                }
            }
            catch (Win32Exception)
            {
            }
        }

        /// <summary>
        /// Unlike MoveInHistory this does not clamp: a move past either end is reported as
        /// impossible. With cursor 2 of 5 items, delta 2 gives true and delta 3 gives false; delta
        /// 0 is possible whenever the history is non-empty.
        /// </summary>
        public bool IsMovePossible(int delta)
        {
            if (m_HistoryCursor == -1)
            {
                return false;
            }
            if (delta == 0)
            {
                return true;
            }
            if (m_HistoryCursor + delta >= m_HistoryItems.Count)
            {
                return false;
            }
            return m_HistoryCursor + delta >= 0;
        }

        public ShellItem GetHistoryElement(int p_Index)
        {
            // Out-of-range indexes give null instead of throwing, which
            // GetCaptionForHistoryElement relies on to return null as well.
            if (p_Index < 0 || p_Index >= m_HistoryItems.Count)
            {
                return null;
            }
            else
            {
                return m_HistoryItems[p_Index];
            }
        }

        [Description("The count of the items available in the history. This property is useful to call e.g. MoveInHistory")]
        [Browsable(false)]
        public int HistoryCount
        {
            get
            {
                return m_HistoryItems.Count;
            }
        }

        public string GetCaptionForHistoryElement(int p_Index)
        {
            ShellItem l_ShellItem = GetHistoryElement(p_Index);
            if (l_ShellItem == null)
            {
                return null;
            }
            else
            {
                return l_ShellItem.Caption;
            }
        }

        #endregion

        #region Selected File

        [Description("This public method is used by the connected controls for synchronization. Usually this method should not be called by the user directly.")]
        public virtual void SelectedFileChanged(IShellControlConnectorTarget p_Sender, ItemIdList p_ItemIdList)
        {

            // The Enabled and update checks come first, so a file change arriving during a
            // broadcast neither updates the current file nor reaches any target.
            if (!Enabled || isUpdating())
            {
                return;
            }

            BeginUpdate();
            m_CurrentFileIdList = p_ItemIdList;
            try
            {
                foreach (IShellControlConnectorTarget aControl in m_ShellControlList)
                {
                    if (!aControl.Equals(p_Sender))
                    {
                        aControl.SelectedFileChange(p_ItemIdList);
                    }
                }
            }
            finally
            {
                EndUpdate();
            }
            // The event is raised after EndUpdate, so handlers that call back into the connector
            // are not blocked by this broadcast.
            OnFileChanged();
        }

        #endregion

        internal ItemIdList GetCurrentFolderIdList()
        {
            return m_CurrentFolderIdList;
        }

        internal ItemIdList GetCurrentFileIdList()
        {
            return m_CurrentFileIdList;
        }

        #region Properties for the Designer

        [Category("ShellBrowser")]
        [Description("The current version of the ShellBrowser.")]
        [Browsable(true)]
        [EditorBrowsable(EditorBrowsableState.Always)]
        public string Version
        {
            get
            {
                // Reports the version of the assembly that contains this component.
                Version l_Version = Assembly.GetExecutingAssembly().GetName().Version;
                return l_Version.ToString();
            }
        }

        [Category("ShellBrowser")]
        public bool Enabled
        {
            get
            {
                return m_Enabled;
            }
            set
            {
                m_Enabled = value;
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool ShowParentfolderItem
        {
            get { return m_ShowParentfolderItem; }
            set { m_ShowParentfolderItem = value; }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public PathSelectionList SelectionList
        {
            get { return m_SelectionList; }
        } 
        #endregion

        #region Public Events

        [Category("ShellBrowser")]
        [Description("EventHandler for the FolderChanged event, which is triggered when the path has changed in one of the connected controls.")]
        public event EventHandler FolderChanged
        {
            add
            {
                // Lock-free add: the combined delegate is stored only if the field still holds the
                // value read, otherwise the loop retries with the newer value, so concurrent
                // subscriptions are not lost.
                EventHandler prevHandler;
                EventHandler currHandler = m_FolderChanged;
                do
                {
                    prevHandler = currHandler;
                    EventHandler newHandler = (EventHandler)Delegate.Combine(prevHandler, value);
                    currHandler = System.Threading.Interlocked.CompareExchange(ref m_FolderChanged, newHandler, prevHandler);
                } while (currHandler != prevHandler);
            }
            remove
            {
                // Same compare-and-retry loop for removal; Delegate.Remove returns the list
                // unchanged when the handler is not subscribed.
                EventHandler prevHandler;
                EventHandler currHandler = m_FolderChanged;
                do
                {
                    prevHandler = currHandler;
                    EventHandler newHandler = (EventHandler)Delegate.Remove(prevHandler, value);
                    currHandler = System.Threading.Interlocked.CompareExchange(ref m_FolderChanged, newHandler, prevHandler);
                } while (currHandler != prevHandler);
            }
        }

        [Category("ShellBrowser")]
        [Description("EventHandler for the FolderChanged event, which is triggered when the selected files has changed in one of the connected controls.")]
        public event EventHandler FileChanged
        {
            add
            {
                // Same lock-free compare-and-retry pattern as FolderChanged, applied to the
                // file-change handler field.
                EventHandler prevHandler;
                EventHandler currHandler = m_FileChanged;
                do
                {
                    prevHandler = currHandler;
                    EventHandler newHandler = (EventHandler)Delegate.Combine(prevHandler, value);
                    currHandler = System.Threading.Interlocked.CompareExchange(ref m_FileChanged, newHandler, prevHandler);
                } while (currHandler != prevHandler);
            }
            remove
            {
                // Removal retries until the exchange succeeds against an unchanged field, just as
                // for FolderChanged.
                EventHandler prevHandler;
                EventHandler currHandler = m_FileChanged;
                do
                {
                    prevHandler = currHandler;
                    EventHandler newHandler = (EventHandler)Delegate.Remove(prevHandler, value);
                    currHandler = System.Threading.Interlocked.CompareExchange(ref m_FileChanged, newHandler, prevHandler);
                } while (currHandler != prevHandler);
            }
        }
        #endregion
    }
}
