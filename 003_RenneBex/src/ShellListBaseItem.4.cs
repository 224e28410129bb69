using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices.ComTypes;
using System.Threading;
using System.Windows.Forms;
using System.Drawing;
using Microsoft.Win32;
using RenneBex.Controls;
using RenneBex.IO;

namespace RenneBex
{
    /// <summary>
    /// Base class for the items shown in a shell list view
    /// </summary>
    [Serializable]
    public abstract partial class ShellListBaseItem: ListViewItem, IShellItem, IRenneBexItemOperations, IRenneBexItemVisuals, ICysarenDropTargetNotifications
    {
        #region Fields

        /// <summary>
        /// the file system path (id list)
        /// </summary>
        protected internal ItemIdList m_AbsoluteItemIdList;
        /// <summary>
        /// the path part, relative to the desktop folder
        /// </summary>
        protected internal ItemIdList m_RelativeItemIdList;

        /// <summary>
        /// the state of this item, using bitflags
        /// </summary>
        protected internal ItemState m_ItemState;

        /// <summary>
        /// the column values read from the windows shell
        /// </summary>
        protected internal object[] m_VariantColumnTexts;
        /// <summary>
        /// the workitem for retrieving details
        /// </summary>
        protected IWorkItem itemIdListWorkItem;
        /// <summary>
        /// the workitem for retrieving detailed tooltips
        /// </summary>
        protected IWorkItem tooltipWorkItem;

        /// <summary>
        /// internal bookkeeping: when queued complete details work item
        /// </summary>
        protected WaitCallback queuedCompleteDetailsWorkItem;

        private CysarenBaseShellListView shellListView = null;
        /// <summary>
        /// the overlay image index
        /// </summary>
        protected int m_OverlayImage;
        #endregion // Fields

        #region Constructors

        /// <summary>
        /// initializes a new instance of "ShellListBaseItem"
        /// </summary>
        /// <param name="p_Text">the name this listviewitem</param>
        protected ShellListBaseItem(string p_Text)
            : base(p_Text)
        {
        }

        #endregion // Constructors

        #region Properties

        /// <summary>
        /// the item id list workitem which
        /// fetches additional details from the filesystem
        /// </summary>
        protected IWorkItem ItemIdListWorkItem
        {
            get { return itemIdListWorkItem; }
            set { itemIdListWorkItem = value; }
        }

        /// <summary>
        /// Returns the CysarenBaseShellListView containing this item
        /// or null if this item is not added to a ListView
        /// </summary>
        public CysarenBaseShellListView ShellListView
        {
            get
            {
                // The first non-null lookup is cached and is not looked up again afterwards.
                if (shellListView == null)
                    shellListView = this.ListView as CysarenBaseShellListView;

                return shellListView;
            }
        }

        /// <summary>
        /// Gets or set whether all details of this ListViewItem have been loaded.
        /// </summary>
        public bool DetailsCompleted
        {
            get { return ((ItemState.DetailsCompleted == (m_ItemState & ItemState.DetailsCompleted))); }
            protected set
            {
                if (value) {
                    m_ItemState |= ItemState.DetailsCompleted;
                } else {
                    m_ItemState &= ~ItemState.DetailsCompleted;
                }
            }
        }

        /// <summary>
        /// delegate holding a reference to CompleteDetails(parameter)
        /// </summary>
        protected internal WaitCallback QueuedCompleteDetailsWorkItem
        {
            get { return queuedCompleteDetailsWorkItem; }
            set { queuedCompleteDetailsWorkItem = value; }
        }

        /// <summary>
        /// workItem which loads shell extractor data from off the shell thread
        /// </summary>
        protected internal IWorkItem TooltipWorkItem
        {
            get { return tooltipWorkItem; }
            set { tooltipWorkItem = value; }
        }

        /// <summary>
        /// gets the absolute filesystem path of this item
        /// </summary>
        public string FullPath
        {
            get
            {
                if (m_AbsoluteItemIdList == null)
                    this.GetItemPidls();

                return m_AbsoluteItemIdList.Path;
            }
        }

        /// <summary>
        /// gets or sets the absolute item id list of this item
        /// </summary>
        public ItemIdList AbsoluteItemIdList
        {
            get
            {
                if (m_AbsoluteItemIdList == null)
                    GetItemPidls();

                return m_AbsoluteItemIdList;
            }
            internal set
            {
                this.m_AbsoluteItemIdList = value;
                // Null is stored as given, and an invalid list is stored too; both leave the
                // relative id list as it was.
                if (m_AbsoluteItemIdList == null) return;
                // only determine if not already valid
                // which is the case for extended shell items
                if (!m_AbsoluteItemIdList.IsInvalid)
                {
                    // just fetch the last part for relative
                    m_RelativeItemIdList = (ItemIdList)AbsoluteItemIdList.LastPart();
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the check box for this item is checked.
        /// A convenience boolean based interface to the CheckState property.
        /// </summary>
        public bool Checked
        {
            get { return (this.CheckState == CheckState.Checked); }
            set { this.CheckState = (value ? CheckState.Checked : CheckState.UnChecked); }
        }
        /// <summary>
        /// gets the checked status of this item
        /// </summary>
        public CheckState CheckState {
            get { return (CheckState)StateImageIndex; }
            set
            {
                // An unchanged value returns early, so the selection list gets no repeated add or
                // remove and no events are raised again.
                if (StateImageIndex == (int)value) return;
                // The check state is stored as the state image index, so the state images must be
                // ordered like the CheckState values.
                this.StateImageIndex = (int)value;
                CysarenBaseShellListView lv = this.ListView as CysarenBaseShellListView;
                if (lv != null && lv.ShellControlConnector != null)
                {
                    switch (value)
                    {
                        case CheckState.Checked:
                            // SetCheckedAndRaiseEvents(true) is set before the selection list
                            // changes and set back to false after the switch.
                            lv.SetCheckedAndRaiseEvents(true);
                            lv.ShellControlConnector.SelectionList.AddPathToSelection(this.FullPath);
                            break;
                        case CheckState.UnChecked:
                            lv.SetCheckedAndRaiseEvents(true);
                            lv.ShellControlConnector.SelectionList.RemovePathFromSelection(this.FullPath);
                            break;
                        // Grayed, None and Disabled only change the state image and leave the
                        // shared selection list untouched.
                        default:
                            return;
                    }
                    lv.SetCheckedAndRaiseEvents(false);
                }
            }
        }
        /// <summary>
        /// Item is loaded with partial details from a FileSystemEntryInfo object
        /// </summary>
        public virtual bool ColumnInfoAvailable
        {
            get { return (ItemState.ColumnInfoAvailable == (m_ItemState & ItemState.ColumnInfoAvailable)); }
            internal set
            {
                if (value) {
                    m_ItemState |= ItemState.ColumnInfoAvailable;
                } else {
                    m_ItemState &= ~ItemState.ColumnInfoAvailable;
                }
            }
        }
        /// <summary>
        /// the variant column texts from the shell extractor
        /// </summary>
        protected internal object[] VariantColumnTexts
        {
            get
            {
               // A null array is replaced by an empty one so callers can read Length without a
               // null check; ResetDetailState relies on this by setting the field to null.
               if (m_VariantColumnTexts == null)
                   m_VariantColumnTexts = new object[0];

                return m_VariantColumnTexts;
            }
            protected set
            {
                m_VariantColumnTexts = value;
            }
        }
        /// <summary>
        /// Gets or sets a value indicating whether the cut-state for this item is set.
        /// </summary>
        public bool Cut
        {
            get { return (ItemState.Cut == (m_ItemState & ItemState.Cut)); }
            set
            {
                // An unchanged value returns early, so no native message is sent.
                if (this.Cut == value) return;

                if (value)
                    m_ItemState |= ItemState.Cut;
                else 
                    m_ItemState &= ~ItemState.Cut;

                RefreshGhostedState();
            }
        }

        /// <summary>
        /// DropTarget Visual feedback
        /// </summary>
        bool ICysarenDropTargetNotifications.IsDropTarget
        {
            set
            {
                if (base.ListView == null) return;
                // only set imagestate in case handle is created
                // items are added since we are using owner draw items?!
                if (!this.ListView.IsHandleCreated) return;
                // The DropTarget mask limits the change to that one state bit, so passing 0 clears
                // only the drop highlight.
                NativeListViewMethods.SetItemState(this.ListView.Handle, base.Index, ListViewItemState.DropTarget, (value == true) ? ListViewItemState.DropTarget : 0);
            }
        }

        /// <summary>
        /// to mark an item as (don't) showing the overlay icon
        /// </summary>
        public int OverlayImage
        {
            get { return this.m_OverlayImage; }
            set
            {
                this.m_OverlayImage = value;
                this.RefreshOverlayImageIndex();
            }
        }

        /// <summary>
        /// gets or the path part of this item, relative to the desktop folder
        /// </summary>
        public ItemIdList RelativeItemIdList
        {
            get
            {
                // An invalid relative id list is treated like a missing one and makes GetItemPidls
                // run.
                if (m_RelativeItemIdList == null || m_RelativeItemIdList.IsInvalid)
                    GetItemPidls();
                
                return m_RelativeItemIdList;
            }
        }

        #endregion // Properties

        #region Methods

        /// <summary>
        /// causes the associated ShellBrowser item
        /// to refresh details
        /// </summary>
        /// <param name="pItemIdList"></param>
        public virtual void Reload(ItemIdList pItemIdList)
        {
            if (pItemIdList != null)
            {
                if (pItemIdList.Reload()) {
                    // A list that reloads but comes back invalid is not stored, so the previous
                    // absolute id list is kept.
                    if (!pItemIdList.IsInvalid) // otherwise absolutepidl will be resetted
                        this.AbsoluteItemIdList = pItemIdList;
                }
            }

            // lost all state
            ResetDetailState();
            // Detail state is reset even when pItemIdList is null or did not reload;
            // CompleteDetails throws InvalidOperationException if the item is not in a
            // CysarenBaseShellListView.
            CompleteDetails();
        }

        /// <summary>
        /// Resets the loaded detail state.
        /// </summary>
        internal void ResetDetailState()
        {
            this.ColumnInfoAvailable = false;
            this.DetailsCompleted = false;
            this.m_VariantColumnTexts = null;
        }

        /// <summary>
        /// Prepares this listviewitem for future use
        /// </summary>
        /// <param name="shellListView">the CysarenBaseShellListView owning this item</param>
        internal virtual void PrepareSubitems(CysarenBaseShellListView shellListView)
        {
            // A null argument falls back to the owning view; an item that is in no shell list view
            // is left unchanged.
            if (shellListView == null)
            {
                shellListView = ListView as CysarenBaseShellListView;
                if (shellListView == null)
                    return;
            }

            if (shellListView.NumShellColumns == 0)
                return; // no need to bother with subitems

            // Subitems are only added here, never removed, while the value array is replaced by an
            // empty one, losing all values, whenever its length differs from the column count.
            int numSubitems = shellListView.NumShellColumns;
            // make sure this item has the correct number of subitems
            while (SubItems.Count < numSubitems)
                this.SubItems.Add(string.Empty); // can never be null

            // make sure the column values have been properly initialized
            if (VariantColumnTexts.Length != numSubitems)
                VariantColumnTexts = new object[numSubitems];
        }

        /// <summary>
        /// adds as subitem at the specified position if the position is in range of the
        /// subitem collection
        /// </summary>
        internal void InsertColumnText(int pPosition, string pText, object pValue)
        {
            // Negative positions are ignored; neither the subitems nor the values change.
            if (pPosition < 0) return;
            // resize array
            object[] lvalues = VariantColumnTexts;
            // The value array grows by one before the position is tested, so both branches write
            // into a slot that exists.
            Array.Resize(ref lvalues, lvalues.Length + 1);
            // if the position is greater then the collection we just add it
            if (pPosition >= base.SubItems.Count) {
                this.SubItems.Add(pText);
                lvalues[lvalues.Length - 1] = pValue;
            } else {
                // insert
                base.SubItems.Insert(pPosition, new ListViewSubItem(this, pText));
                // shift the values up in the array
                for (int i = lvalues.Length - 2; i >= pPosition; i--) {
                    lvalues[i + 1] = lvalues[i];
                }
                lvalues[pPosition] = pValue;
            }
            this.VariantColumnTexts = lvalues;
        }

        /// <summary>
        /// adds as subitem at the specified position if the position is in range of the
        /// subitem collection
        /// </summary>
        internal void InsertSubItemText(int pPosition, string pText)
        {
            if (pPosition < 0) return;
            // if the position is greater then the collection we just add it
            if (pPosition >= base.SubItems.Count) {
                this.SubItems.Add(pText);
            } else {
                // insert
                base.SubItems.Insert(pPosition, new ListViewSubItem(this, pText));
            }
        }

        /// <summary>
        /// Gets the variant value of the specified column ID.
        /// This method switches to an alternative method when forcing a property load.
        /// </summary>
        /// <param name="pColumnId"></param>
        /// <param name="pForceLoading"></param>
        public virtual object GetVariantValue(SHCOLUMNID pColumnId, bool pForceLoading)
        {
            // Before Vista the result is always null, even for the name column.
            if (!ShellBrowserBase.IsVistaOrLater) return null;
            if (pColumnId == SHCOLUMNID.ShellColumnName)
                return this.Text;
            // Without forced loading, only the name column returns a value.
            if (pForceLoading && AbsoluteItemIdList != null && !AbsoluteItemIdList.IsInvalid)
                return AbsoluteItemIdList.GetPropertyVariantValue(pColumnId);
            else
                return null;
        }

        /// <summary>
        /// removes the subitem at the specified position
        /// </summary>
        /// <param name="pPosition"></param>
        protected internal virtual void RemoveSubItem(int pPosition)
        {
            // Out-of-range positions are ignored instead of throwing.
            if (pPosition < 0 || pPosition > (base.SubItems.Count - 1))
                return;
            base.SubItems.RemoveAt(pPosition);
        }

        /// <summary>
        /// Renames this ListViewItem. Returns whether the operation succeeded.
        /// </summary>
        /// <param name="p_NewName"></param>
        /// <returns></returns>
        public virtual bool Rename(string p_NewName)
        {
            if (this.AbsoluteItemIdList.IsInvalid)
                return false;

            string lnewpath = null;
            // The old path is read before renaming because AfterRename needs it to move this
            // item's entry in both selection lists.
            string loldpath = this.AbsoluteItemIdList.Path;
            // If the list view handles the Rename command itself, true is returned at once; no
            // shell rename runs here and AfterRename is not called.
            if (((CysarenBaseShellListView)this.ListView).InvokeCommand(new InvokeCommandEventArgs(ShellCommand.Rename)))
                return true;

            // The ShellBrowser is disposed only after AfterRename has copied its id lists into
            // this item.
            using (ShellBrowser sb = new ShellBrowser(AbsoluteItemIdList))
            {
                bool succeeded;
                // Failures are reported to the user by the ShellBrowser; this method only returns
                // false.
                sb.ShowErrorMessages = true;
                lnewpath = sb.Rename(p_NewName, out succeeded);
                if (succeeded)
                {
                    this.AfterRename(sb, lnewpath, loldpath);
                }
                return succeeded;
            }
        }

        /// <summary>
        /// updates this ListViewItem after a (successful) rename
        /// </summary>
        /// <param name="sb"></param>
        /// <param name="newName"></param>
        /// <param name="oldPath"></param>
        protected void AfterRename(ShellBrowser sb, string newName, string oldPath)
        {
            // update the controls state
            this.Text = newName;
            // The fields are set directly, bypassing the AbsoluteItemIdList setter, so the
            // relative id list comes from the ShellBrowser and not from LastPart.
            this.m_AbsoluteItemIdList = sb.AbsoluteItemIdList;
            this.m_RelativeItemIdList = sb.ItemIdList;

            // we just reset load data, and request full data
            // all other columns will be updated upon next request
            this.ResetDetailState();
            // Details are reset before CompleteDetails so that column values of the old name are
            // not kept for the new one.
            this.CompleteDetails();

            // update selection
            if (!string.IsNullOrEmpty(oldPath))
            {
                CysarenBaseShellListView lListView = this.ListView as CysarenBaseShellListView;
                if (lListView != null && lListView.IsHandleCreated)
                {
                    // workaround
                    lListView.SelectedFiles.Change -= new EventHandler(lListView.SelectedFilesListChanged);
                    // The Change handler is detached around the updates so that renaming the entry
                    // in SelectedFiles does not fire SelectedFilesListChanged; the finally
                    // reattaches it even if an update throws.
                    try
                    {
                        // SelectedFiles receives normalized paths, while the shared selection list
                        // below receives the paths as they are.
                        lListView.SelectedFiles.PathWasRenamed(ShellPathHelper.NormalizePath(oldPath), ShellPathHelper.NormalizePath(this.FullPath));
                        if (lListView.ShellControlConnector != null)
                        {
                            lListView.ShellControlConnector.SelectionList.PathWasRenamed(oldPath, this.FullPath);
                            lListView.ItemSelectionChange(this, null);
                        }
                    }
                    finally
                    {
                        lListView.SelectedFiles.Change += new EventHandler(lListView.SelectedFilesListChanged);
                    }
                }
            }
        }

        /// <summary>
        /// (un)sets the ghosted state of this item
        /// </summary>
        protected internal void RefreshGhostedState()
        {
            ListView lvHandle = this.ListView;
            // Without a handle there is no native item to update; the flag stays in m_ItemState
            // only.
            if (lvHandle == null || !lvHandle.IsHandleCreated)
                return;

            // Send a message to the listview
            NativeListViewMethods.SetItemState(lvHandle.Handle, base.Index, ListViewItemState.Cut, (this.Cut) ? ListViewItemState.Cut : 0);
        }

        /// <summary>
        /// refresh the imageindex with the overlay image
        /// </summary>
        protected internal void RefreshOverlayImageIndex()
        {
            ShellListView lLV = this.ListView as ShellListView;
            if (lLV != null && lLV.IsHandleCreated && lLV.ShowOverlayIcons)
            {
                // The overlay index is sent one-based: image 0 becomes overlay 1, and -1 becomes
                // 0, which shows no overlay. Views that are not ShellListView, or that hide
                // overlays, only keep the field.
                NativeListViewMethods.SetItemState(lLV.Handle, base.Index, ListViewItemState.OverlayMask, (ListViewItemState)NativeMethods.IndexToOverlayMask(m_OverlayImage + 1));
            }
        }

        /// <summary>
        /// Inverts the checked state of this item
        /// </summary>
        public void InvertCheckState()
        {
            CysarenBaseShellListView lShellListView = this.ListView as CysarenBaseShellListView;
            if (lShellListView == null || !lShellListView.IsHandleCreated || !lShellListView.CheckBoxes || lShellListView.ShellControlConnector == null)
                return;

            CheckState oldCheckedState = this.CheckState;
            // ToggleInternalCheckStateSync(true) brackets the change; the finally turns it off
            // even if setting CheckState throws.
            lShellListView.ToggleInternalCheckStateSync(true);
            try
            {
                // Checked becomes UnChecked; UnChecked and None become Checked; Grayed and
                // Disabled stay as they are.
                switch (this.CheckState)
                {
                    case CheckState.Checked:
                        this.CheckState = CheckState.UnChecked;
                        break;
                    case CheckState.UnChecked:
                    case CheckState.None:
                        this.CheckState = CheckState.Checked;
                        break;
                    default: break;
                }
            }
            finally
            {
                lShellListView.ToggleInternalCheckStateSync(false);
            }
            // The change event is raised once, after the sync flag is cleared, and only if the
            // state really changed.
            if (oldCheckedState != this.CheckState)
                lShellListView.OnCheckStateChanged(this, oldCheckedState);
        }

        /// <summary>
        /// Refreshes the check state from the sharedcontrolstate.
        /// </summary>
        public void RefreshCheckState()
        {
            CysarenBaseShellListView lShellListView = this.ListView as CysarenBaseShellListView;
            if (lShellListView == null || !lShellListView.IsHandleCreated || !lShellListView.CheckBoxes || lShellListView.ShellControlConnector == null)
                return;

            // The lambda looks up the owning view again on the worker thread, because the item may
            // have been removed or the view disposed between queuing and running.
            System.Threading.WaitCallback lWorkItem = (object state) =>
            {
                CysarenBaseShellListView lShellListView1 = this.ListView as CysarenBaseShellListView;
                if (lShellListView1 == null || !lShellListView1.IsHandleCreated || lShellListView1.Disposing || lShellListView1.ShellControlConnector == null || lShellListView1.ShellControlConnector.SelectionList == null)
                    return;
                // If the id lists were not loaded yet, reading AbsoluteItemIdList calls
                // GetItemPidls here on the worker thread.
                CheckState lCheckedState = lShellListView1.ShellControlConnector.SelectionList.IsPathChecked(this.AbsoluteItemIdList);
                SetCheckedStateThreadSafe(lCheckedState);
            };

            // Paths shorter than three characters get no checkbox state and no background lookup;
            // for example "C:" has length 2 and becomes None, while "C:\" has length 3 and is
            // queried.
            if (this.FullPath.Length < 3)
            {
                this.CheckState = CheckState.None;
                return;
            }

            // Grayed marks the item as pending until the worker reports the real state through
            // SetCheckedStateThreadSafe.
            this.CheckState = CheckState.Grayed;
            // The work item is tagged with the current listing id so the pool can tell it apart
            // from work queued for a later listing.
            WorkerThreadPool.Instance.QueueUserWorkItem(lWorkItem, null, lShellListView.GetListingId());
        }

        /// <summary>
        /// thread safe method to set the checked state
        /// </summary>
        /// <param name="state"></param>
        private void SetCheckedStateThreadSafe(CheckState state)
        {
          	// prepare inline call
            CheckState lCheckedState = state;
            ShellListBaseItem lListViewItem = this;
            // InvalidAsynchronousStateException and InvalidOperationException are swallowed, since
            // BeginInvoke and control access can throw them while the view is going away.
            try
            {
                ListView lListView = this.ListView;
                // if the thing is not available there is no point in continuing
                if (lListView == null || lListView.IsDisposed || lListView.Disposing)
                    return;

                // Off the GUI thread the method posts itself back with BeginInvoke and returns
                // without waiting; the copied locals carry the state and the item into the queued
                // call.
                if (lListView.InvokeRequired)
                {
                    // Invoke / recursive call
                    lListView.BeginInvoke(new MethodInvoker(delegate { lListViewItem.SetCheckedStateThreadSafe(lCheckedState); }));
                    return;
                }

                // StateImageIndex is written directly instead of through CheckState, so nothing is
                // added to or removed from the shared selection list the state was read from.
                if (this.StateImageIndex != (int)state)
                {
                    CheckState oldCheckState = (CheckState)this.StateImageIndex;
                    this.StateImageIndex = (int)state;
                    // No change event is raised when the previous state was Disabled.
                    if (oldCheckState != CheckState.Disabled)
                        ((CysarenBaseShellListView)this.ListView).OnCheckStateChanged(this, oldCheckState);
                }
            }
            catch (InvalidAsynchronousStateException) { }
            catch (InvalidOperationException) { }
        }

        /// <summary>
        /// Sets the thumbnail image via the GUI thread which is the only one
        /// allowed to do this.
        /// </summary>
        /// <param name="imageList"></param>
        /// <param name="bitmap"></param>
        /// <param name="shellBrowser"></param>
        protected void InvokeSetThumbnailImage(ImageList imageList, Bitmap bitmap, ShellBrowser shellBrowser)
        {
            if (base.ListView == null || !base.ListView.IsHandleCreated || base.ListView.Disposing)
                return;
            // since we are invoking the thing it would stop the thread
            // until the thing has finished.
            if (base.ListView.InvokeRequired)
            {
                try {
                    // Invoke blocks the worker until SetThumbnailBitmap has run on the GUI thread.
                    base.ListView.Invoke(new SetThumbnailBitmapDelegate(this.SetThumbnailBitmap), new object[] { imageList, bitmap, shellBrowser });
                } catch (NullReferenceException) {
                    // When the call fails, the bitmap never reached the image list, so it is
                    // disposed here.
                    if (bitmap != null) bitmap.Dispose(); // this can happen when existing on a wmp listing
                } catch (InvalidOperationException) {
                    // After InvalidOperationException the bitmap is disposed only when the view is
                    // gone.
                    if (base.ListView == null || base.ListView.Disposing || !base.ListView.IsHandleCreated) {
                        if (bitmap != null) bitmap.Dispose(); // dispose the unused bitmap which will not be stored in the pool
                    }
                }
                return;
            } else {
                SetThumbnailBitmap(imageList, bitmap, shellBrowser);
            }
        }

        /// <summary>
        /// Sets the thumbnail image via the GUI thread which is the only one
        /// allowed to do this.
        /// </summary>
        /// <param name="imageList"></param>
        /// <param name="bitmap"></param>
        /// <param name="shellBrowser"></param>
        protected void SetThumbnailBitmap(ImageList imageList, Bitmap bitmap, ShellBrowser shellBrowser)
        {
            if (imageList == null || imageList.Images == null)
                return;
            // update the control state
            bool suspendLargeImageList = false;
            int ItemIndex = 0;
            // suspend visual updates to image list
            if (this.ShellListView != null)
            {
                // If the target list is the view's LargeImageList, it is detached while the image
                // is added and reattached in the finally, even if Add throws.
                if (this.ShellListView.LargeImageList == imageList) {
                    suspendLargeImageList = true;
                    this.ShellListView.LargeImageList = null;
                }
            }
            try
            {
                // The bitmap gets a new slot and the item points at it before the real thumbnail
                // is requested.
                ItemIndex = imageList.Images.Add(bitmap, Color.Transparent);
                SetImageIndex(ItemIndex);
            }
            finally
            {
                // restore visual updates to image list
                if (suspendLargeImageList == true) 
                    this.ShellListView.LargeImageList = imageList;
            }

            if (shellBrowser == null || this.ListView == null || !(this.ListView is CysarenBaseShellListView))
                return;

            // The request carries the current listing id so it is tied to this listing.
            int listingId = ((CysarenBaseShellListView)base.ListView).GetListingId();
            shellBrowser.GetThumbnailBitmap(imageList.ImageSize, new GetThumbnailCallback(this.GetThumbnailCallback), imageList, listingId);
        }

        /// <summary>
        /// callback for the thumbnail retrieval
        /// </summary>
        /// <param name="pThumbnail"></param>
        /// <param name="pBitmapSource"></param>
        /// <param name="pState"></param>
        protected void GetThumbnailCallback(Image pThumbnail, Bitmap pBitmapSource, object pState)
        {
            if (pThumbnail == null || this.ListView == null || !this.ListView.IsHandleCreated || this.ListView.Disposing || this.ListView.IsDisposed)
                return;

            // update the image
            ImageList imageList = (ImageList)pState;
            MethodInvoker lWorkItem = delegate {
                SystemImageListHelper.ReplaceIconByThumbnail(imageList, this.ImageIndex, pThumbnail, pBitmapSource);
                this.RestoreImageIndex();
            };

            // If marshalling is needed, the delegate runs on the GUI thread; MethodCalled means
            // the caller is already on that thread, so the same work runs here.
            ThumbnailResult lResult = ShellControlHelper.InvokeIfRequired(this.ListView, lWorkItem, new object[0]);
            // Neither image will be used when the control is unavailable, so both are disposed.
            if (lResult == ThumbnailResult.ControlUnavailable)
            {
                // the images will not be used anymore
                if (pThumbnail != null) pThumbnail.Dispose();
                if (pBitmapSource != null) pBitmapSource.Dispose();
                return;
            }

            if (lResult == ThumbnailResult.MethodCalled)
            {
                SystemImageListHelper.ReplaceIconByThumbnail(imageList, this.ImageIndex, pThumbnail, pBitmapSource);
                this.RestoreImageIndex();
            }
        }

        /// <summary>
        /// set the imageindex back to the "large/standard" icon it normally has within the shent
        /// </summary>
        internal void RestoreImageIndex()
        {
           int i = this.ImageIndex;
           // Assigning -1 first makes the second assignment a real change even though it restores
           // the same index.
           this.SetImageIndex(-1);
           this.SetImageIndex(i);
        }

        /// <summary>
        /// Sets the image index of this item
        /// </summary>
        /// <param name="imageIndex"></param>
        protected void SetImageIndex(int imageIndex)
        {
           this.ImageIndex = imageIndex;
        }

        /// <summary>
        /// internal delegate, must be outside of the function SetOverlay etc.
        /// </summary>
        /// <param name="imageIndex"></param>
        private void SetOverlay(int imageIndex)
        {
            // Any negative index becomes -1, which RefreshOverlayImageIndex turns into overlay 0.
            if (imageIndex > -1)
                this.OverlayImage = imageIndex;
            else // reset to item standard image, or unshared image
                this.OverlayImage = -1;
        }

        /// <summary>
        /// internal delegate, must be outside of the function SetOverlay etc.
        /// </summary>
        private void SetCut(bool cut)
        {
            this.Cut = cut;
        }

        /// <summary>
        /// Sets the image index of this item via the GUI thread, which is the only
        /// one allowed to do this.
        /// </summary>
        /// <param name="imageIndex"></param>
        protected void InvokeSetImageIndex(int imageIndex)
        {
            if (base.ListView == null || !base.ListView.IsHandleCreated || base.ListView.Disposing)
                return;
            // since we are invoking the thing it would stop the thread
            // until the thing has finished.
            if (base.ListView.InvokeRequired)
                base.ListView.BeginInvoke(new DelegateMiscParameter(this.SetImageIndex), imageIndex);
            else
                SetImageIndex(imageIndex);
        }

        /// <summary>
        /// Sets the overlay index of this item via the GUI thread, which is the only
        /// one allowed to do this.
        /// </summary>
        /// <param name="imageIndex"></param>
        protected void InvokeSetOverlayIndex(int imageIndex)
        {
            if (ShellControlHelper.InvokeIfRequired(base.ListView, new DelegateMiscParameter(this.SetOverlay), imageIndex) == ThumbnailResult.MethodCalled)
                this.SetOverlay(imageIndex);
        }

        /// <summary>
        /// Sets the cut state of this item via the GUI thread, which is the only
        /// one allowed to do this.
        /// </summary>
        /// <param name="cut"></param>
        protected void InvokeSetCut(bool cut)
        {
            // MethodCalled means no marshalling took place, so SetCut is called directly on the
            // current thread.
            if (ShellControlHelper.InvokeIfRequired(base.ListView, new DelegateMiscBoolReturn(this.SetCut), cut) == ThumbnailResult.MethodCalled)
                this.SetCut(cut);
        }

        /// <summary>
        /// Completes the details for this ListViewItem upon the associated ShellBrowser
        /// </summary>
        /// <returns></returns>
        public void CompleteDetails()
        {
            CysarenBaseShellListView shellListView = base.ListView as CysarenBaseShellListView;
            if (shellListView != null) {
                CompleteDetails(shellListView);
            } else {
                // Items that are not in a CysarenBaseShellListView cannot complete details this way.
                throw new InvalidOperationException("Cannot complete the details for a ListViewItem that has not been added to the ListView yet. Consider using the method CompleteDetails(ListView) instead.");
            }
        }

        internal void ApplyDetailsOnListView(ListView listView, SetImageIndexParameters parameters)
        {
            if (listView == null)
                throw new ArgumentNullException("listView");
            // return when disposing ListView
            if (listView.Disposing || listView.IsDisposed)
                return;

            if (listView.InvokeRequired)
            {
                // The handle is checked again because BeginInvoke needs one; otherwise these
                // details are dropped.
                if (listView.IsHandleCreated && !listView.Disposing && !listView.IsDisposed)
                        listView.BeginInvoke(new DelegateCompleteDetails(this.ApplyDetails), new object[] { listView, parameters });
                return;
            }

            ApplyDetails(listView, parameters);
        }

        private void ApplyDetails(ListView listView, SetImageIndexParameters parameters)
        {
            // The cut state is always applied; image and overlay are applied only when they are 0
            // or more, and -1 keeps the current value.
            this.Cut = parameters.cut;

            // add the new, completed image    
            // parameter.imageIndex if includes -1, in this case we don't need to refresh it                
            if (parameters.imageIndex >= 0)
                this.SetImageIndex(parameters.imageIndex);

            if (parameters.overlayIndex >= 0)
                this.SetOverlay(parameters.overlayIndex);
        }

        #endregion // Methods
    }
}
