using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;

using RenneBex.IO;

namespace RenneBex
{
    [Serializable]
	public abstract partial class ShellListBaseItem : ListViewItem, IDropTargetItem, IShellItem, IRenneBexItemVisuals, IRenneBexItemOperations, ICheckableItem
	{
		#region Constructors

        protected ShellListBaseItem(string p_Text)
            : base(p_Text)
        {
			// -1 marks that no system icon index has been cached yet; HasCustomImageIndex and
			// ApplyIconIndex rely on this value.
			m_BaseImageIndex = -1;
		}

		#endregion

		#region Properties

        /// <summary>
        /// The relative itemIdList of this item. Internally used for performance.
        /// </summary>
        protected internal ItemIdList RelativeItemIdList_Internal
        {
            get { return m_RelativeItemIdList; }
            set { m_RelativeItemIdList = value; }
        }

        /// <summary>
        /// The absolute itemIdList of this item. Internally used for performance.
        /// </summary>
        protected internal ItemIdList AbsoluteItemIdList_Internal
        {
            get { return m_AbsoluteItemIdList; }
            set { m_AbsoluteItemIdList = value; }
        }

        /// <summary>
        /// Indicates whether an image index has been assigned without a cached system icon index.
        /// </summary>
        private bool HasCustomImageIndex()
        {
            // True when an image was assigned directly rather than through ApplyIconIndex;
            // GetDetails then skips the system icon lookup so the custom image is kept.
            return base.ImageIndex >= 0 && m_BaseImageIndex == -1;
        }

        protected IWorkItem ItemIdListWorkItem
        {
            get { return m_ItemIdListWorkItem; }
            set { m_ItemIdListWorkItem = value; }
        }

        /// <summary>
        /// Gets the shell listview that owns this item.
        /// </summary>
        public CysarenBaseShellListView ShellListView
        {
            get
            {
                if (m_ShellListView == null)
                    m_ShellListView = base.ListView as CysarenBaseShellListView;

                return m_ShellListView;
            }
        }

        /// <summary>
        /// Indicates whether the details of this item have been completed.
        /// </summary>
        public bool DetailsCompleted
        {
            get
            {
                return 0 != (m_State & ItemState.DetailsCompleted);
            }
            protected set
            {
                if (value)
                    m_State |= ItemState.DetailsCompleted;
                else
                    m_State &= ~ItemState.DetailsCompleted;
            }
        }

        protected internal WaitCallback QueuedCompleteDetailsWorkItem
        {
            get { return m_QueuedCompleteDetailsWorkItem; }
            set { m_QueuedCompleteDetailsWorkItem = value; }
        }

        protected internal IWorkItem TooltipWorkItem
        {
            get { return m_TooltipWorkItem; }
            set { m_TooltipWorkItem = value; }
        }

        /// <summary>
        /// Returns the absolute path of the item.
        /// </summary>
		public string FullPath
        {
			get
			{
                if (m_AbsoluteItemIdList == null)
					GetItemPidls();

				// Throws if GetItemPidls leaves the absolute list null.
				return m_AbsoluteItemIdList.Path;
			}
		}

        /// <summary>
        /// Gets the absolute pidl of the item.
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
                m_AbsoluteItemIdList = value;
                if (m_AbsoluteItemIdList != null)
                {
                    // The relative list is derived from the absolute one only when it is valid; an
                    // invalid list leaves the previous relative list in place.
                    if (!m_AbsoluteItemIdList.IsInvalid)
                        m_RelativeItemIdList = m_AbsoluteItemIdList.LastPart();
                }
            }
        }

		#endregion

		#region ICheckableItem Members

        /// <summary>
        /// Gets or sets a value indicating whether this item is checked.
        /// </summary>
		public bool Checked
		{
			get
			{
				return CheckState == CheckState.Checked;
			}
			set
			{
				// The owner is notified after CheckState changes, so OnItemChecked sees the
				// new state on this item.
				bool changed = Checked != value;

                CheckState = (CheckState)((value) ? (int)(CheckState.Checked) : (int)(CheckState.UnChecked));

				if (changed && ShellListView != null)
					ShellListView.OnItemChecked(this);
			}
		}

        /// <summary>
        /// Gets or sets the check state of this item.
        /// </summary>
		public CheckState CheckState
		{
			get
			{
				// The check state is stored directly as the state image index, so the CheckState
				// enum values must match the slots of the state image list.
				return (CheckState)this.StateImageIndex;
			}
			set
			{
                // Equal values return early, so setting the same state never touches the shared
                // selection list.
                if (StateImageIndex == (int)value )
                    return;

                StateImageIndex = (int)value;

                switch (value)
                {
                    case CheckState.Checked:
                        {
                            if (ShellListView != null)
                            {
                                if (ShellListView.CheckBoxMode == CheckBoxMode.ListViewSelectionSynced)
                                {
                                    CysarenBaseShellListView thisListView = this.ListView as CysarenBaseShellListView;
                                    if (thisListView != null && thisListView.ShellControlConnector != null)
                                    {
                                        // ChangeSelectedState(true/false) brackets the selection
                                        // list update; it is presumably meant to keep the change
                                        // the list raises from feeding back into this item's check
                                        // box. This should stay paired.
                                        thisListView.ChangeSelectedState(true);
                                        thisListView.ShellControlConnector.SelectionList.AddPathToSelection(FullPath);
                                        thisListView.ChangeSelectedState(false);
                                    }
                                }
                            }
                        }

                        break;
                    case CheckState.UnChecked:
                        {
                            if (ShellListView != null)
                            {
                                if (ShellListView.CheckBoxMode == CheckBoxMode.ListViewSelectionSynced)
                                {
                                    CysarenBaseShellListView thisListView = this.ListView as CysarenBaseShellListView;
                                    if (thisListView != null && thisListView.ShellControlConnector != null)
                                    {
                                        thisListView.ChangeSelectedState(true);
                                        thisListView.ShellControlConnector.SelectionList.RemovePathFromSelection(FullPath);
                                        thisListView.ChangeSelectedState(false);
                                    }
                                }
                            }
                            break;
                        }
                    case CheckState.None:
                        {
                            break;
                        }
                    case CheckState.Grayed:
                        {
                            break;
                        }
                }
			}
		}

		/// <summary>
		/// Persists the ColumnInfoAvailable value, which indicates that all column texts have been added and should not be re-added on a new GetDetails hit.
		/// </summary>
        public virtual bool ColumnInfoAvailable
		{
			get
			{
                return 0 != (m_State & ItemState.ColumnInfoAvailable);
			}
			internal set
			{
				if (value)
                    m_State |= ItemState.ColumnInfoAvailable;
				else
                    m_State &= ~ItemState.ColumnInfoAvailable;
			}
		}

		/// <summary>
		/// Persists additional column texts next to the texts already residing in the listview OwnerSubItems
		/// </summary>
		protected internal object[] VariantColumnTexts
		{
			get
			{
                if (m_VariantColumnTexts == null)
                    m_VariantColumnTexts = new object[] { };
				
				return m_VariantColumnTexts;
			}
			protected set
			{
				m_VariantColumnTexts = value;
			}
		}

		#endregion

		#region IShellItemOperations Members

		/// <summary>
		/// Gets or sets the cut state of this item.
		/// </summary>
		public bool Cut
		{
			get
			{
                return 0 != (m_State & ItemState.Cut);
			}
			set
			{
				if (Cut == value)
					return;

				if (value)
                    m_State |= ItemState.Cut;
				else
                    m_State &= ~ItemState.Cut;

				RefreshGhostedState();
			}
		}

		#endregion

        #region ICysarenVisuals Members

        bool IDropTargetItem.IsDropTarget
        {
            set
            {
                if (ListView != null)
                {
                    if (ListView.IsHandleCreated)
                    {
                        // The drop highlight is pushed directly into the native control; with no
                        // handle yet, the request is dropped rather than deferred.
                        NativeMethods.SetItemState(ListView.Handle, Index, LvisFlags.DropHilited, (value) ? LvisFlags.DropHilited : 0);
                    }
                }
            }
        }

        public int OverlayImage
        {
            get { return m_OverlayImageIndex; }
            set
            {
                m_OverlayImageIndex = value;
                RefreshOverlayImageIndex();
            }
        }

        #endregion

		#region Additional API

		#region Instance

        /// <summary>
        /// Gets the relative itemIdList of the item.
        /// </summary>
		public ItemIdList RelativeItemIdList
		{
			get
			{
				if (m_RelativeItemIdList == null || m_RelativeItemIdList.IsInvalid)
					GetItemPidls();

				return m_RelativeItemIdList;
			}
		}

        public virtual void Reload(ItemIdList pItemIdList)
        {
            // The new list is adopted only when it reloads and is still valid; the details are
            // reset and rebuilt in either case, so the columns refresh even when the identifier
            // list is unchanged.
            if (pItemIdList != null && pItemIdList.Reload())
            {
                if (!pItemIdList.IsInvalid)
                    AbsoluteItemIdList = pItemIdList;
            }

            //Get rid of the cached variant column texts and the cached subitem variant texts
            //and the details completed flag.
            ResetDetails();
            // CompleteDetails() throws InvalidOperationException when the item is not in a shell
            // listview, so Reload must only be called on an attached item.
            CompleteDetails();
        }

        internal void ResetDetails()
        {
            ColumnInfoAvailable = false;
            m_VariantColumnTexts = null;
            DetailsCompleted = false;
        }


		/// <summary>
		/// Make the ListViewItem prepare its space for a subsequent population of column texts.
		/// </summary>
        internal virtual void PrepareSubitems(CysarenBaseShellListView shellListView)
        {
			#region Parameter Validation

			if (shellListView == null)
                if (!(ListView is CysarenBaseShellListView))
					return;
				else
                    shellListView = ListView as CysarenBaseShellListView;

			#endregion

			if (shellListView.NumShellColumns == 0)
				return;

            int numColumns = shellListView.NumShellColumns;
            // Padding with empty subitems lets later code index any shell column position without
            // range checks. Existing extra subitems are never removed.
            while (SubItems.Count < numColumns)
            {
                SubItems.Add(string.Empty);
            }

            if (VariantColumnTexts.Length != numColumns)
            {
                // A size mismatch discards every cached value rather than resizing, so cached
                // column values are lost whenever the column count changes.
                VariantColumnTexts = new object[numColumns];
            }
		}

        /// <summary>
        /// Adds a shell column text to the listview item. The text is inserted at the specified position in the actual subitem array.
        /// The position is prior to all standard shell column texts!
        /// </summary>
        /// <param name="pText">The column text you want to assign to this item.</param>
        /// <param name="pPosition">The position where you want to insert the column text in the subitem list.</param>
        internal void InsertVariantColumnText(int pPosition, string pText, object value)
        {

			if (pPosition < 0)
				return;

            //VariantColumnTexts
            object[] variantColumnTexts = VariantColumnTexts;

            // The array grows by one slot per insert. Example: length 3, insert at 1, so slots 1
            // and 2 shift to 2 and 3 and the new value goes in slot 1. SubItems and this array
            // only stay aligned while they had matching counts before the call.
            System.Array.Resize<object>(ref variantColumnTexts, variantColumnTexts.Length + 1);

            //The correct position is not available yet, so we can simply add a new subitem and retrieve the value from there.
            if (pPosition >= SubItems.Count)
            {
                // Past the end, the text is appended and the value goes in the last slot, not at
                // pPosition.
                SubItems.Add(pText);
                variantColumnTexts[variantColumnTexts.Length - 1] = value;
            }
            else
            {
                SubItems.Insert(pPosition, new ListViewItem.ListViewSubItem(this, pText));

                //Move the contents of the array accordingly
                for (int i = variantColumnTexts.Length - 2; i >= pPosition; i--)
                {
                    variantColumnTexts[i + 1] = variantColumnTexts[i];
                }

                //Insert the new variant info
                variantColumnTexts[pPosition] = value;
            }

            VariantColumnTexts = variantColumnTexts;
        }

        internal void InsertSubItemText(int pPosition, string pText)
        {
            if (pPosition < 0)
				return;

            if (pPosition >= SubItems.Count)
            {
                SubItems.Add(pText);
                return;
            }
            
            SubItems.Insert(pPosition, new ListViewItem.ListViewSubItem(this, pText));
        }

        /// <summary>
        /// Gets the value of a specified ShellColumnID.
        /// </summary>
        /// <param name="pColumnId">A specified ShellColumnID.</param>
        /// <param name="pForceLoading">Whether to force the value to load.</param>
        /// <returns>The value of the specified column. This may be null.</returns>
        public virtual object GetVariantValue(SHCOLUMNID pColumnId, bool pForceLoading)
        {
            // Property values are only read on Vista or later; earlier systems always get null,
            // even for the name column.
            if (!ShellBrowserBase.IsVistaOrLater)
                return null;

            if (pColumnId == SHCOLUMNID.ShellColumnName)
            {
                return Text;
            }

            if (pForceLoading && (AbsoluteItemIdList != null && !AbsoluteItemIdList.IsInvalid))
            {
                return AbsoluteItemIdList.GetPropertyVariantValue(pColumnId);
            }

            return null;
        }

        /// <summary>
        /// Removes a subitem at the specified position. The subitem is counted where the first subitem is at position 0.
        /// The method simply hands over the parameter to ListViewItem.SubItems.RemoveAt(pPosition); if the position is valid.
        /// </summary>
        /// <param name="pPosition">The position where you want to remove the column text from the subitem list.</param>
        internal protected virtual void RemoveSubItem(int pPosition)
        {
            //Make sure the position to remove is within range
            if (pPosition < 0 || pPosition > SubItems.Count - 1)
                return;

            SubItems.RemoveAt(pPosition);
        }

		#endregion

        /// <summary>
        /// Renames the item and returns a value indicating whether it was successful.
        /// </summary>
        /// <param name="p_NewName">The new name for the file.</param>
        /// <returns>True, if the item was renamed. False otherwise.</returns>
        public virtual bool Rename(string p_NewName)
        {
            if (AbsoluteItemIdList.IsInvalid)
                return false;

            // Remember the path for change notification
            string path = AbsoluteItemIdList.Path;
            // Check if the listview handles this event
            if (((CysarenBaseShellListView)ListView).RaiseGlobalCommand(new InvokeCommandEventArgs(ShellCommand.Rename)))
                return true;

            using (ShellBrowser sb = new ShellBrowser(ShellListView.ShellBrowser))
            {
                bool success = false;
                string newName;
                sb.AbsoluteItemIdList = AbsoluteItemIdList;
                sb.ShowErrorMessages = true;
                newName = sb.Rename(p_NewName, out success);

                if (success)
                    AfterRename(sb, newName, path);

                return success;
            }
        }

        /// <summary>
        /// Performs the bookkeeping necessary after the item has been renamed.
        /// </summary>
        protected void AfterRename(ShellBrowser sb, string newName, string oldPath)
        {
            Text = newName;

            // Refresh fields
            m_AbsoluteItemIdList = sb.AbsoluteItemIdList;
            m_RelativeItemIdList = sb.ItemIdList;
            ResetDetails();
            CompleteDetails();

            CysarenBaseShellListView owner = ListView as CysarenBaseShellListView;

            if (!string.IsNullOrEmpty(oldPath))
            {
                // Notify shell change
                if (owner != null && owner.IsHandleCreated)
                {
                    // The handler is detached so PathWasRenamed does not raise the view's own
                    // selection change handler mid-update; finally reattaches it even if the
                    // rename bookkeeping throws.
                    owner.SelectedFiles.Change -= owner.SelectedFilesChanged_Delegate;
                    try
                    {
                        // SelectedFiles is keyed by short path form, while the connector's
                        // selection list uses full paths, so each receives the form it stores.
                        owner.SelectedFiles.PathWasRenamed(PathConverter.ToShortPath(oldPath), PathConverter.ToShortPath(FullPath));
                        if (owner.ShellControlConnector != null)
                        {
                            owner.ShellControlConnector.SelectionList.PathWasRenamed(oldPath, FullPath);
                            owner.ItemSelectionChange(this, null);
                        }
                    }
                    finally
                    {
                        owner.SelectedFiles.Change += owner.SelectedFilesChanged_Delegate;
                    }
                }
            }
        }

		#endregion

        #region Cut and Paste Effect

        protected internal void RefreshGhostedState()
        {
            ListView lv = ListView;
            if (lv != null && lv.IsHandleCreated)
            {
                NativeMethods.SetItemState(lv.Handle, Index, LvisFlags.Cut, (Cut) ? LvisFlags.Cut : 0);
            }
        }

        #endregion

		#region Check Box Logic

        /// <summary>
        /// Inverts the check state of the item.
        /// </summary>
        public void InvertCheckState()
        {
            //Get listview that owns this item
            CysarenBaseShellListView item = ListView as CysarenBaseShellListView;
            // Inversion needs a live handle with check boxes shown; in synced mode it also needs a
            // connector, because the new state is written into its selection list.
            if (item == null || !item.IsHandleCreated || item.CheckBoxes == false || (item.CheckBoxMode == CheckBoxMode.ListViewSelectionSynced && item.ShellControlConnector == null))
                return;

            CheckState oldCheckState = CheckState;

            // ChangeCheckState(true/false) brackets the programmatic change, and finally keeps it
            // balanced if a selection list update throws.
            item.ChangeCheckState(true);
            try
            {
                //Invert state of current item
                switch (CheckState)
                {
                    // Grayed counts as unchecked, so a partly selected folder becomes fully
                    // checked. None and Disabled fall through unchanged and raise no events.
                    case CheckState.UnChecked:
                    case CheckState.Grayed:
                        {
                            this.CheckState = CheckState.Checked;
                            break;
                        }
                    case CheckState.Checked:
                        {
                            this.CheckState = CheckState.UnChecked;
                            break;
                        }
                }
            }
            finally
            {
                item.ChangeCheckState(false);
            }

            // Events are raised only after the bracket closes and only on a real change.
            if (oldCheckState != this.CheckState)
            {
                item.OnCheckStateChanged(this, oldCheckState);
                item.OnItemChecked(this);
            }
        }

        /// <summary>
        /// Refreshes the CheckBox state in the ListView.
        /// </summary>
        public void RefreshCheckState()
        {
            CysarenBaseShellListView lv = ListView as CysarenBaseShellListView;
            if (lv != null && lv.IsHandleCreated && !lv.IsDisposed)
            {
                if (lv.CheckBoxMode == CheckBoxMode.ListViewSelectionSynced && lv.ShellControlConnector != null)
                {
                    // Paths shorter than three characters, such as bare drive specifiers, get no
                    // check box in synced mode.
                    if (FullPath.Length < 3)
                    {
                        this.CheckState = CheckState.None;
                        return;
                    }

                    //This operation is potentially very, very expensive because it involves
                    //a selection list. It needs to be offloaded into a background thread always.
                    WaitCallback workItem = new WaitCallback(o =>
                    {
                        // This runs on a pool thread, so the owner is read again here; the item
                        // may have been removed or the view disposed since the work was queued.
                        CysarenBaseShellListView item = ListView as CysarenBaseShellListView;

                        //Check the main thread isn't disposed, also the connector
                        if (item == null || item.IsHandleCreated == false || item.Disposing
                            || item.ShellControlConnector == null
                            || item.ShellControlConnector.SelectionList == null)
                            return;


                        // The selection list can report a partial state, for example Grayed, which
                        // is why the result is a CheckState rather than a bool.
                        CheckState newState = item.ShellControlConnector.SelectionList.Contains(AbsoluteItemIdList);

                        //Commit the change to the main thread.
                        SetStateImage(newState);
                    });

                    //queue the work item immediately
                    WorkerThreadPool.Instance.QueueUserWorkItem(workItem, (object)null, lv.GetWorkItemGroup());
                    return;
                }

                // In image-list mode an item that has no state image yet is shown as unchecked.
                if (lv.CheckBoxMode == CheckBoxMode.ListViewWithImageList && this.StateImageIndex == -1)
                {
                    this.StateImageIndex = (int)CheckState.UnChecked;
                }
            }
        }

        private void SetStateImage(CheckState checkState)
        {
            //Copy the variables in for the anon delegate.
            var currentState = checkState;
            var thisItem = this;

            try
            {
                //Get listview that owns this item
                ListView lv = ListView;

                //Check the main thread isn't disposed.
                if (lv == null || (lv.IsDisposed || lv.Disposing))
                {
                    return;
                }

                // Callers from pool threads are re-posted to the UI thread with the same state;
                // the captured locals carry the values into that delegate.
                if (lv.InvokeRequired)
                {
                    lv.BeginInvoke(new MethodInvoker(() =>
                    {
                        thisItem.SetStateImage(currentState);
                    }));

                    return;
                }

                if (((ListViewItem)this).StateImageIndex == (int)currentState)
                    return;

                CheckState oldState = (CheckState)((ListViewItem)this).StateImageIndex;

                ((ListViewItem)this).StateImageIndex = (int)currentState;

                // Leaving the Disabled state is applied silently, with no change event.
                if (oldState == CheckState.Disabled)
                    return;

                //Report the change to the view.
                ((CysarenBaseShellListView)lv).OnCheckStateChanged(this, oldState);
            }
            catch (InvalidAsynchronousStateException) { }
            catch (System.InvalidOperationException) { }
        }

        #endregion

        #region Overlay/Image handling

        private void RefreshOverlayImage(Image img)
        {
            CysarenBaseShellListView lv = ShellListView;

            // IndexOf guards against an item that has already been removed from the view; the
            // overlay calls below need a valid index in a live handle.
            if (img == null || lv == null || lv.IsHandleCreated == false || lv.Disposing || lv.IsDisposed || lv.Items.IndexOf(this) < 0)
                return;

            lv.SetItemOverlayImage(this, ref img);
            // This uses ImageIndex after SetItemOverlayImage, which takes img by ref and may
            // replace it, so the generator receives the updated image.
            ShellListView.GetThumbnailGenerator().SetOverlayImage(ImageIndex, img);
            RefreshImageIndex();
        }

        internal void RefreshImageIndex()
        {
            // Setting the index to -1 and back forces the control to redraw the item even when the
            // index itself is unchanged, for example after the image behind it was modified.
            int imageIndex = base.ImageIndex;
            SetImageIndex(-1);
            SetImageIndex(imageIndex);
        }

        private void SuspendLargeImageList(int imageIndex, int overlayImageIndex)
        {
            if (ShellListView.LargeImageList != ShellListView.GetThumbnailGenerator().GetImageList())
                return;

            // The counter nests suspensions. Only the first one (count becomes 1) may detach the
            // list, and only the matching last ResumeLargeImageList reattaches it.
            m_LargeImageListSuspendCount++;

            if (m_LargeImageListSuspendCount != 1)
                return;

            if (ShellListView.LargeImageList != ShellListView.GetThumbnailGenerator().GetImageList())
                return;

            // When the cached base icon already matches and no new overlay is asked for (a
            // negative index or the current one), the list is left attached, because nothing
            // visible changes.
            if (m_BaseImageIndex == imageIndex)
            {
                if (overlayImageIndex < 0 || OverlayImage == overlayImageIndex)
                    return;
            }

            ShellListView.LargeImageList = null;
        }

        private void ResumeLargeImageList()
        {
            // Resume without a matching suspend is ignored, so the count never goes negative. This
            // also covers the early returns in SuspendLargeImageList that did not increment it.
            if (m_LargeImageListSuspendCount <= 0)
                return;

            m_LargeImageListSuspendCount--;
            if (m_LargeImageListSuspendCount == 0)
                ShellListView.LargeImageList = ShellListView.GetThumbnailGenerator().GetImageList();
        }

        protected void SetImageIndex(int imageIndex)
        {
            base.ImageIndex = imageIndex;
        }

        internal void ApplyIconIndex(int imageIndex, bool noOperations = false)
        {
            // Once an image is shown, the index is only replaced when a cached system icon exists
            // and differs. When m_BaseImageIndex is -1 the image was set directly (see
            // HasCustomImageIndex) and is kept.
            if( base.ImageIndex >= 0 )
            {
                if (m_BaseImageIndex == imageIndex || m_BaseImageIndex == -1)
                    return;
            }
            
            m_BaseImageIndex = imageIndex;
            
            // The thumbnail generator maps the system icon index to its own image list index; the
            // two numbering schemes are not interchangeable, so base.ImageIndex must hold the
            // returned value.
            int thumbIndex = ShellListView.GetThumbnailGenerator().CacheThumbnail(imageIndex, false, (noOperations) ? AbsoluteItemIdList : null);
            if (base.ImageIndex != thumbIndex)
            {
                base.ImageIndex = thumbIndex;
            }
        }

        internal void ApplyOverlayImage(int imageIndex, int overlayImageIndex)
        {
            // Zero and negative overlay indexes are both treated as no overlay.
            if (overlayImageIndex <= 0)
                return;

            if (imageIndex >= 0)
            {
                ShellListView.GetThumbnailGenerator().PutOverlayImageIntoBackgroundImagePart(imageIndex, overlayImageIndex);
                
                if( OverlayImage != overlayImageIndex )
                    OverlayImage = overlayImageIndex;
            }
        }

        private void SetOverlayIndex(int overlayIndex)
        {
            if (overlayIndex <= -1)
            {
                OverlayImage = -1;
            }
            else
            {
                OverlayImage = overlayIndex;
            }
        }
        
        protected internal partial struct Details 
        {
            public int ImageIndex
            {
                get { return m_ImageIndex; }
                set { m_ImageIndex = value; }
            }

            public int OverlayIndex
            {
                get { return m_OverlayIndex; }
                set { m_OverlayIndex = value; }
            }

            public int OverlayImageIndex
            {
                get { return m_OverlayImageIndex; }
                set { m_OverlayImageIndex = value; }
            }

            public bool Ghosted
            {
                get { return m_Ghosted; }
                set { m_Ghosted = value; }
            }

            public System.Drawing.Bitmap ThumbnailSurrogate
            {
                get { return m_ThumbnailSurrogate; }
                set { m_ThumbnailSurrogate = value; }
            }
        }

        #endregion

        #region Details

        /// <summary>
        /// Gets the fresh Details data.
        /// </summary>
        /// <param name="pListView">pListView</param>
        /// <returns></returns>
        protected virtual ShellListBaseItem.Details GetDetails(CysarenBaseShellListView pListView)
        {
            if (pListView == null)
                throw new ArgumentNullException("pListView");

            ItemIdList recentIdList = AbsoluteItemIdList;

            Details details = new Details();

            //Get the shell image index
            if (HasCustomImageIndex())
            {
                details.ImageIndex = -1;
            }
            else
            {
                details.ImageIndex = SystemImageList.GetIndexFromItemIdList(recentIdList, false);
            }

            //Get the ghosted state
            details.Ghosted = recentIdList.HasAttributes(SFGAOF.SFGAO_GHOSTED | SFGAOF.SFGAO_HIDDEN);

            //Return the details
            return details;
        }

        /// <summary>
        /// Completes the actual details like the overlay image. Should be called after the item
        /// was added to its ListView.
        /// </summary>
        /// <exception cref="System.InvalidOperationException"></exception>
        public void CompleteDetails()
        {
            CysarenBaseShellListView lv = ListView as CysarenBaseShellListView;
            if( lv != null )
            {
                CompleteDetails(lv);
                return;
            }
            
            throw new InvalidOperationException("Cannot complete the details for a ListViewItem that has not been added to the ListView yet. Consider using the method CompleteDetails(ListView) instead.");
        }

        /// <summary>
        /// Completes the actual details like the overlay image.
        /// </summary>
        /// <param name="pListView">The listview the item should be treated from.</param>
        /// <exception cref="System.ArgumentNullException"></exception>
        public virtual void CompleteDetails(CysarenBaseShellListView pListView)
        {
            if (pListView == null)
                throw new ArgumentNullException("pListView");

            ItemIdList localIdList = AbsoluteItemIdList;

            // The && binds tighter than ||, so a disposed listview returns here as well as one
            // whose handle is not yet created; both checks must pass before any BeginInvoke is
            // attempted.
            if (pListView != null && pListView.IsHandleCreated == false || pListView.IsDisposed)
                return;

            if (localIdList != null && localIdList.IsInvalid)
                return;

            if (DetailsCompleted)
                return;

            Details details = GetDetails(pListView);

            // GetDetails runs on the calling thread, which may be a pool worker, and only the
            // result is marshalled to the UI thread. SetDetails therefore must not assume it runs
            // synchronously with this method.
            pListView.BeginInvoke(new Action(() =>
            {
                this.SetDetails(details);
            }));

            // The flag is set before the queued SetDetails has run, so a second call returns early
            // even though the visuals may not have been applied yet. ResetDetails clears it again.
            DetailsCompleted = true;
        }

        /// <summary>
        /// Async wrapper for CompleteDetails. Should be called after the item was added to the listview.
        /// </summary>
        /// <param name="pListView"></param>
        public void CompleteDetailsAsync(CysarenBaseShellListView pListView)
        {
            if (DetailsCompleted)
                return;

            WaitCallback item = QueuedCompleteDetailsWorkItem;
            if (item != null)
                return;

            // Until the background job finishes, the item shows a generic folder icon or the icon
            // for its extension, so it never appears without an image.
            if (base.ImageIndex == -1)
            {
                int iconNumber;
                if (IsFolder)
                    iconNumber = SystemImageList.GetFolderIconNumber(false, SystemImageListSize.LargeIcons);
                else
                    iconNumber = SystemImageList.GetIndexFromExtension(PathConverter.GetExtension(FullPath));

                if (pListView != null)
                {
                    // In extra large icon view the placeholder is skipped, leaving the image index
                    // at -1 until the details arrive.
                    if (pListView.ViewState != ViewState.ExtraLargeIcons)
                    {
                        // Suspend and resume must stay paired through try/finally; otherwise the
                        // suspend count never returns to zero and the large image list is never
                        // reattached.
                        SuspendLargeImageList(iconNumber, -1);
                        try
                        {
                            ApplyIconIndex(iconNumber, false);
                        }
                        finally
                        {
                            ResumeLargeImageList();
                        }
                    }
                }
            }

            // The delegate clears QueuedCompleteDetailsWorkItem only after CompleteDetails
            // returns, so the guard above keeps a second request from queueing another job while
            // one is still pending.
            WaitCallback callback = new WaitCallback(o =>
            {
                CysarenBaseShellListView listView = (CysarenBaseShellListView)o;
                CompleteDetails(listView);
                QueuedCompleteDetailsWorkItem = null;
            });

            // Assigned before queueing so that a call arriving while the pool picks the job up
            // already sees it pending.
            QueuedCompleteDetailsWorkItem = callback;
            // pListView is dereferenced here without a null test, unlike the placeholder icon
            // branch above; callers must pass the owning listview.
            WorkerThreadPool.Instance.QueueUserWorkItem(callback, pListView, pListView.GetWorkItemGroup());
        }

        #endregion
    }
}
