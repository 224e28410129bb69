/*
 * Keeps a shell list-view item's id lists, check state, cut state, overlay, column values and
 * thumbnail in step with the list view that owns it. The state bits (DetailsCompleted,
 * ColumnInfoAvailable, Cut) share m_ItemState, and the id lists are fetched lazily through
 * GetItemPidls. Check state is kept in StateImageIndex and copied into the control connector's
 * selection list. Work that can run on a worker thread (check lookup, thumbnails, image, overlay
 * and cut updates, visual state) is sent to the list view's thread before it touches the item.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Runtime;
using System.Threading;
using System.Windows.Forms;
using RenneBex.Controls;
using RenneBex.IO;

namespace RenneBex {
	[Serializable]
	public abstract partial class ShellListBaseItem : ListViewItem, IDropTargetItem, IShellItem, IRenneBexItemVisuals, IRenneBexItemOperations, ICheckableItem {
		/// <summary>
		/// Cached result of casting ListView to CysarenBaseShellListView, filled by the
		/// ShellListView getter.
		/// </summary>
		private CysarenBaseShellListView m_ShellListView;

		#region Constructor
		protected ShellListBaseItem(string p_Text) : base(p_Text) {
		}
		#endregion

		#region Public properties


		protected IWorkItem ItemIdListWorkItem { get; set; }

		public CysarenBaseShellListView ShellListView {
			get {
				// The cast is retried on each access while the result is null, so an item read
				// before it joins a list view can still pick up its owner later.
				if (m_ShellListView == null) m_ShellListView = this.ListView as CysarenBaseShellListView;

				return m_ShellListView;
			}
		}

		public bool DetailsCompleted {
			get {
				return (int)ItemState.DetailsCompleted == ((int)(m_ItemState & ItemState.DetailsCompleted));
			}
			protected set {
				if (value == false) m_ItemState &= (~ItemState.DetailsCompleted);
				else m_ItemState |= ItemState.DetailsCompleted;
			}
		}

		protected internal WaitCallback QueuedCompleteDetailsWorkItem { get; set; }

		protected internal IWorkItem TooltipWorkItem { get; set; }

		public string FullPath {
			get {
				// The absolute id list is loaded on first use, so reading FullPath can trigger
				// GetItemPidls.
				if (m_AbsoluteItemIdList == null) GetItemPidls();

				return m_AbsoluteItemIdList.Path;
			}
		}

		public ItemIdList AbsoluteItemIdList {
			get {
				if (m_AbsoluteItemIdList == null) GetItemPidls();

				return m_AbsoluteItemIdList;
			}
			internal set {
				m_AbsoluteItemIdList = value;

				// The relative id list is derived only from a valid absolute list; otherwise the
				// old one is kept, and the RelativeItemIdList getter reloads it when it is
				// invalid.
				if (m_AbsoluteItemIdList != null && m_AbsoluteItemIdList.IsInvalid == false) m_RelativeItemIdList = m_AbsoluteItemIdList.LastPart();
			}
		}

		public bool Checked {
			get { return this.CheckState == CheckState.Checked; }
			set {
				bool l_PreviousState = Checked;

				// The owner is notified before CheckState is assigned, so a handler that reads the
				// item during OnItemChecked still sees the previous state.
				if (l_PreviousState != value && this.ShellListView != null) this.ShellListView.OnItemChecked(this);

				this.CheckState = (value == false) ? CheckState.UnChecked : CheckState.Checked;
			}
		}

		public CheckState CheckState {
			get {
				// The check state is stored in StateImageIndex, so the enum's integer value
				// doubles as the state image index.
				return (CheckState)this.StateImageIndex;
			}
			set {
				// Returning early when nothing changes keeps repeated assignments from touching
				// the selection list.
				if (StateImageIndex == (int)value) return;

				StateImageIndex = (int)value;

				CysarenBaseShellListView l_ShellListView = this.ListView as CysarenBaseShellListView;
				if (l_ShellListView == null || l_ShellListView.ShellControlConnector == null) return;

				// Only Checked and UnChecked update the connector's selection list, between
				// SetSelectedFilesForControlConnector(true) and (false); any other state only
				// changes the image index.
				switch (value) {
					case CheckState.Checked:
						l_ShellListView.SetSelectedFilesForControlConnector(true);
						l_ShellListView.ShellControlConnector.SelectionList.AddPathToSelection(FullPath);
						break;
					case CheckState.UnChecked:
						l_ShellListView.SetSelectedFilesForControlConnector(true);
						l_ShellListView.ShellControlConnector.SelectionList.RemovePathFromSelection(FullPath);
						break;
					default:
						return;
				}

				l_ShellListView.SetSelectedFilesForControlConnector(false);
			}
		}

		public virtual bool ColumnInfoAvailable {
			get {
				return (int)ItemState.ColumnInfoAvailable == ((int)(m_ItemState & ItemState.ColumnInfoAvailable));
			}
			internal set {
				if (value == false) m_ItemState &= (~ItemState.ColumnInfoAvailable);
				else m_ItemState |= ItemState.ColumnInfoAvailable;
			}
		}

		protected internal object[] VariantColumnTexts {
			get {
				// An empty array is handed out instead of null, so callers can read Length without
				// a check.
				if (m_VariantColumnTexts == null) m_VariantColumnTexts = new Object[0];

				return m_VariantColumnTexts;
			}
			protected set { m_VariantColumnTexts = value; }
		}

		public bool Cut {
			get {
				return (int)ItemState.Cut == (int)(m_ItemState & ItemState.Cut);
			}
			set {
				if (Cut == value) return;

				if (value == false) m_ItemState &= ~(ItemState.Cut);
				else m_ItemState |= ItemState.Cut;

				// Pushes the new cut flag into the native list view so the item is drawn ghosted
				// or normal.
				RefreshGhostedState();
			}
		}

		bool IDropTargetItem.IsDropTarget {
			set {
				// Sets the native drop-highlight state; this does nothing until the list view has
				// a handle.
				if (base.ListView != null && base.ListView.IsHandleCreated)
					NativeListViewApi.SetItemState(base.ListView.Handle, base.Index, ListItemStateFlags.DropHilited, (value == false) ? ListItemStateFlags.None : ListItemStateFlags.DropHilited);
			}
		}

		public int OverlayImage {
			get { return m_OverlayImage; }
			set {
				m_OverlayImage = value;
				RefreshOverlayImageIndex();
			}
		}

		public ItemIdList RelativeItemIdList {
			get {
				if (m_RelativeItemIdList == null || m_RelativeItemIdList.IsInvalid) GetItemPidls();

				return m_RelativeItemIdList;
			}
		}
		#endregion
		#region Public methods
		/// <summary>
		/// A new id list is adopted only if it reloads and stays valid. Details are then always
		/// cleared and rebuilt, and CompleteDetails throws if the item is not in a
		/// CysarenBaseShellListView.
		/// </summary>
		public virtual void Reload(ItemIdList pItemIdList) {
			if (pItemIdList != null) {
				bool l_PidlChangeSuccessful = pItemIdList.Reload();
				if (l_PidlChangeSuccessful && !pItemIdList.IsInvalid) {
					AbsoluteItemIdList = pItemIdList;
				}
			}

			ClearDetailState();
			CompleteDetails();
		}

		internal void ClearDetailState() {
			ColumnInfoAvailable = false;
			DetailsCompleted = false;
			m_VariantColumnTexts = null;
		}

		/// <summary>
		/// Pads SubItems with empty strings up to NumShellColumns; for example, 4 columns and 1
		/// subitem adds 3. The value array is replaced by an empty one of that length whenever its
		/// length differs, which drops the old values.
		/// </summary>
		internal virtual void PrepareSubitems(CysarenBaseShellListView shellListView) {
			if (shellListView == null) {
				shellListView = ListView as CysarenBaseShellListView;
				if (shellListView == null) return;
			}

			if (shellListView.NumShellColumns == 0) return;

			int l_ColumnCount = shellListView.NumShellColumns;

			while (SubItems.Count < l_ColumnCount) SubItems.Add(string.Empty);

			if (VariantColumnTexts.Length != l_ColumnCount) m_VariantColumnTexts = new object[l_ColumnCount];
		}

		/// <summary>
		/// Grows the value array by one slot and inserts pValue at pPosition, matching the SubItems
		/// insert. For example, [a,b,c] at position 1 becomes [a,b,c,null], then [a,b,b,c], then
		/// [a,v,b,c]. A position at or past the subitem count appends to both instead.
		/// </summary>
		internal void SetColumnValue(int pPosition, string pText, object pValue) {
			if (pPosition < 0) return;

			object[] l_Values = VariantColumnTexts;
			Array.Resize(ref l_Values, l_Values.Length + 1);

			if (pPosition < SubItems.Count) {
				SubItems.Insert(pPosition, new ListViewSubItem(this, pText));

				for (int i = l_Values.Length - 2; i >= pPosition; i--) l_Values[i + 1] = l_Values[i];

				l_Values[pPosition] = pValue;
			} else {
				SubItems.Add(pText);
				l_Values[l_Values.Length - 1] = pValue;
			}

			VariantColumnTexts = l_Values;
		}

		/// <summary>
		/// Inserts or appends only the text; the value array is left as it is.
		/// </summary>
		internal void SetColumnText(int pPosition, string pText) {
			if (pPosition < 0) return;

			if (pPosition >= SubItems.Count) {
				SubItems.Add(pText);
				return;
			}

			SubItems.Insert(pPosition, new ListViewSubItem(this, pText));
		}

		public virtual object GetVariantValue(SHCOLUMNID pColumnId, bool pForceLoading) {
			// Before Vista no property values are available; the name column is answered from Text
			// without loading anything.
			if (ShellBrowserBase.IsVistaOrLater == false) return null;

			if (pColumnId == SHCOLUMNID.ShellColumnName) return Text;

			// Other columns are read from the shell only when loading is forced and the id list is
			// valid; otherwise the result is null.
			if (pForceLoading && AbsoluteItemIdList != null && AbsoluteItemIdList.IsInvalid == false) {
				return AbsoluteItemIdList.GetPropertyVariantValue(pColumnId);
			}

			return null;
		}

		protected internal virtual void RemoveSubItem(int pPosition) {
			// Positions outside the subitem range are ignored.
			if (pPosition < 0 || pPosition > SubItems.Count - 1) return;

			SubItems.RemoveAt(pPosition);
		}

		public virtual bool Rename(string p_NewName) {
			string l_NewFullPath;
			bool l_Success;

			if (this.AbsoluteItemIdList.IsInvalid) return false;
			string l_OldFullPath = this.AbsoluteItemIdList.Path;
			// Requires the item to be in a CysarenBaseShellListView. If the notification reports
			// the command as handled, the method returns true without renaming.
			if (((CysarenBaseShellListView)this.ListView).NotifySelectedFilesCommandExecuting(new InvokeCommandEventArgs(ShellCommand.Rename)))
				return true;

			// The ShellBrowser is disposed when the block exits, after AfterRename has copied its
			// id lists.
			using (ShellBrowser m_ShellBrowser = new ShellBrowser(this.AbsoluteItemIdList)) {
				m_ShellBrowser.ShowErrorMessages = true;
				l_NewFullPath = m_ShellBrowser.Rename(p_NewName, out l_Success);
				if (l_Success)
					AfterRename(m_ShellBrowser, l_NewFullPath, l_OldFullPath);
				return l_Success;
			}
		}

		/// <summary>
		/// Text takes the string returned by ShellBrowser.Rename, and both id lists are taken from
		/// the browser before the details are reloaded.
		/// </summary>
		protected void AfterRename(ShellBrowser sb, string newName, string oldPath) {
			base.Text = newName;
			m_AbsoluteItemIdList = sb.AbsoluteItemIdList;
			m_RelativeItemIdList = sb.ItemIdList;
			ClearDetailState();
			CompleteDetails();

			if (string.IsNullOrEmpty(oldPath) == false) {
				CysarenBaseShellListView shellListView = ListView as CysarenBaseShellListView;
				if (shellListView != null && shellListView.IsHandleCreated) {
					// The Change handler is detached while the rename is recorded, so
					// DependsOnSelectedFilesList does not react to the path update itself; the
					// finally block reattaches it even if the update throws.
					shellListView.SelectedFiles.Change -= shellListView.DependsOnSelectedFilesList;

					try {
						// SelectedFiles receives normalized paths, while the connector's selection
						// list below receives the paths as they are.
						shellListView.SelectedFiles.PathWasRenamed(PathHelpers.NormalizePath(oldPath), PathHelpers.NormalizePath(FullPath));

						if (shellListView.ShellControlConnector != null) {
							Debug.Assert(null != shellListView.ShellControlConnector.SelectionList);
							shellListView.ShellControlConnector.SelectionList.PathWasRenamed(oldPath, FullPath);
							shellListView.ItemSelectionChange(this, null);
						}
					} finally { shellListView.SelectedFiles.Change += shellListView.DependsOnSelectedFilesList; }
				}
			}
		}

		protected internal void RefreshGhostedState() {
			ListView listView = ListView;

			if (listView == null || listView.IsHandleCreated == false) return;

			// Uses the item's current Index; this does nothing while the list view has no handle.
			NativeListViewApi.SetItemState(listView.Handle, Index, ListItemStateFlags.Cut, (Cut == false) ? ListItemStateFlags.None : ListItemStateFlags.Cut);
		}

		protected internal void RefreshOverlayImageIndex() {
			ShellListView listView = ListView as ShellListView;

			// Passing m_OverlayImage + 1 to IndexToOverlayMask means the value -1 (no overlay)
			// becomes 0.
			if (listView != null && listView.IsHandleCreated &&
				listView.ShowOverlayIcons)
				NativeListViewApi.SetItemState(listView.Handle, Index, ListItemStateFlags.OverlayMask, (ListItemStateFlags)DataObjectIds.IndexToOverlayMask(m_OverlayImage + 1));
		}

		/// <summary>
		/// Checked becomes UnChecked, and UnChecked or Grayed becomes Checked; other states are
		/// left unchanged. The CheckState setter is used rather than Checked, so OnItemChecked is
		/// raised only once, after the inverting flag has been cleared.
		/// </summary>
		public void InvertCheckState() {
			CysarenBaseShellListView l_ShellListView = ListView as CysarenBaseShellListView;
			if (l_ShellListView == null || l_ShellListView.IsHandleCreated == false || l_ShellListView.CheckBoxes == false || l_ShellListView.ShellControlConnector == null) return;
			CheckState l_PreviousCheckState = CheckState;

			l_ShellListView.SetInvertingCheckState(true);
			try {
				switch (CheckState) {
					case CheckState.Checked:
						this.CheckState = CheckState.UnChecked;
						break;
					case CheckState.UnChecked:
					case CheckState.Grayed:
						this.CheckState = CheckState.Checked;
						break;
				}
			} finally { l_ShellListView.SetInvertingCheckState(false); }

			if (l_PreviousCheckState != CheckState) {
				l_ShellListView.OnCheckStateChanged(this, l_PreviousCheckState);
				l_ShellListView.OnItemChecked(this);
			}
		}

		/// <summary>
		/// Paths shorter than three characters get CheckState.None at once; any other path has its
		/// state looked up on the worker pool under the list view's category.
		/// </summary>
		public void RefreshCheckState() {
			CysarenBaseShellListView l_ShellListView = ListView as CysarenBaseShellListView;
			if (l_ShellListView == null || l_ShellListView.IsHandleCreated == false || l_ShellListView.IsDisposed || l_ShellListView.CheckBoxes == false || l_ShellListView.ShellControlConnector == null) return;

			if (FullPath.Length < 3)
				this.CheckState = CheckState.None;
			else {
				WaitCallback l_WaitCallback = IsCheckedThread;
				WorkerThreadPool.Instance.QueueUserWorkItem(l_WaitCallback, null, l_ShellListView.GetThreadPoolCategory());
			}
		}

		/// <summary>
		/// Runs on a pool thread and re-checks the owner, because it may have lost its handle or
		/// connector since the work was queued.
		/// </summary>
		private void IsCheckedThread(object ignored) {
			CysarenBaseShellListView l_ShellListView = this.ListView as CysarenBaseShellListView;

			if (l_ShellListView == null || !l_ShellListView.IsHandleCreated || l_ShellListView.Disposing ||
				l_ShellListView.ShellControlConnector == null || l_ShellListView.ShellControlConnector.SelectionList == null)
				return;

			Debug.Assert(null != AbsoluteItemIdList);
			CheckState l_CheckState = l_ShellListView.ShellControlConnector.SelectionList.GetCheckedState(AbsoluteItemIdList);

			SetCheckState(l_CheckState);
		}

		/// <summary>
		/// Called off the UI thread, it posts itself back with BeginInvoke. On the UI thread it
		/// writes StateImageIndex directly, bypassing the CheckState setter so the selection list
		/// is not rewritten. OnCheckStateChanged is skipped when the previous state was Disabled.
		/// </summary>
		private void SetCheckState(CheckState l_CheckState) {
			try {
				ListView l_ListView = base.ListView;

				if (l_ListView == null || l_ListView.IsDisposed || l_ListView.Disposing) return;

				if (l_ListView.InvokeRequired == false) {
					if (this.StateImageIndex != (int)l_CheckState) {
						CheckState l_PreviousCheckState = (CheckState)this.StateImageIndex;

						this.StateImageIndex = (int)l_CheckState;

						if (l_PreviousCheckState != CheckState.Disabled) {
							((CysarenBaseShellListView)base.ListView).OnCheckStateChanged(this, l_PreviousCheckState);
						}
					}
				} else {
					l_ListView.BeginInvoke(new MethodInvoker(() => SetCheckState(l_CheckState)));
				}
			} catch (InvalidAsynchronousStateException) {
			} catch (InvalidOperationException) { }
		}
		#endregion

		#region Thumbnails
		/// <summary>
		/// Marshals synchronously with Invoke. If that fails, the bitmap is disposed because it
		/// will not be added; on InvalidOperationException this happens only when the list view is
		/// gone.
		/// </summary>
		protected void InvokeSetThumbnailImage(ImageList imageList, Bitmap bitmap, ShellBrowser shellBrowser) {
			if (base.ListView == null || !base.ListView.IsHandleCreated || base.ListView.Disposing)
				return;

			if (base.ListView.InvokeRequired) {
				try {
					base.ListView.Invoke(new ThumbnailBitmapCallback(SetThumbnailBitmap), new object[] { imageList, bitmap, shellBrowser });
				}
				catch (NullReferenceException) {
					if (bitmap != null) bitmap.Dispose();
				}
				catch (InvalidOperationException) {
					if (base.ListView == null || base.ListView.Disposing || (base.ListView.IsHandleCreated == false)) {
						if (bitmap != null) bitmap.Dispose();
					}
				}
			} else
				SetThumbnailBitmap(imageList, bitmap, shellBrowser);
		}

		/// <summary>
		/// Adds the bitmap to the image list and points the item at it, then asks the ShellBrowser
		/// for the real thumbnail asynchronously, passing the image list as the state for
		/// GetThumbnailCallback.
		/// </summary>
		protected void SetThumbnailBitmap(ImageList imageList, Bitmap bitmap, ShellBrowser shellBrowser) {
			if (imageList == null || imageList.Images == null) return;

			int l_NewSmallImageIndex;
			bool l_LargeIconViewTransientlyChanged = false;

			if (this.ShellListView != null && ReferenceEquals(this.ShellListView.LargeImageList, imageList)) {
				// Detach the LargeImageList temporarily to avoid flickering
				// when adding images
				this.ShellListView.LargeImageList = null;
				l_LargeIconViewTransientlyChanged = true;
			}

			try {
				l_NewSmallImageIndex = imageList.Images.Add(bitmap, Color.Transparent);
				SetImageIndex(l_NewSmallImageIndex);
			}
			finally {
				// Reattached in finally so the large image list is restored even if Add throws.
				if (l_LargeIconViewTransientlyChanged) this.ShellListView.LargeImageList = imageList;
			}

			if (shellBrowser == null || base.ListView == null || !(base.ListView is CysarenBaseShellListView)) return;

			int l_ThreadPoolCategory = ((CysarenBaseShellListView)base.ListView).GetThreadPoolCategory();

			shellBrowser.GetThumbnailBitmap(imageList.ImageSize, GetThumbnailCallback, imageList, l_ThreadPoolCategory);
		}
		#endregion

		/// <summary>
		/// Replaces the image at the item's current ImageIndex with the thumbnail on the UI thread,
		/// then forces a redraw. If marshalling fails, both images are disposed; when no invoke is
		/// needed, the delegate runs directly.
		/// </summary>
		protected void GetThumbnailCallback(Image pThumbnail, System.Drawing.Bitmap pBitmapSource, Object pState) {
			if (pThumbnail == null || base.ListView == null || !base.ListView.IsHandleCreated || base.ListView.Disposing || base.ListView.IsDisposed) return;

			ImageList l_ImageList = (ImageList)pState;

			MethodInvoker l_MethodInvoker = () => {
				SystemImageListHelper.ReplaceIconByThumbnail(l_ImageList, ImageIndex, pThumbnail, pBitmapSource);
				RefreshImageIndex();
			};

			ControlInvokeResult l_Result = ControlInvokeHelper.InvokeOnMainThread(base.ListView, l_MethodInvoker, new object[0]);

			if (l_Result == ControlInvokeResult.Failed) {
				if (pThumbnail != null) pThumbnail.Dispose();
				if (pBitmapSource != null) pBitmapSource.Dispose();
			} else if (l_Result == ControlInvokeResult.InvokeNotRequired) {
				l_MethodInvoker();
			}
		}

		internal void RefreshImageIndex() {
			// Setting -1 and then the old index makes the list view see a change and redraw, even
			// though the final index is the same.
			int l_TmpImageIndex = base.ImageIndex;

			SetImageIndex(-1);
			SetImageIndex(l_TmpImageIndex);
		}

		protected void SetImageIndex(int imageIndex) {
			base.ImageIndex = imageIndex;
		}

		private void SetOverlayIndex(int imageIndex) {
			// Any negative index is stored as -1.
			if (imageIndex <= -1) OverlayImage = -1;
			else OverlayImage = imageIndex;
		}
		private void SetCut(bool cut) {
			this.Cut = cut;
		}

		/// <summary>
		/// Posts asynchronously; the update is dropped if the list view has no handle or is being
		/// disposed.
		/// </summary>
		protected void InvokeSetImageIndex(int imageIndex) {
			ListView listView = base.ListView;

			if (listView == null || !listView.IsHandleCreated || listView.Disposing)
				return;

			if (listView.InvokeRequired) {
				listView.BeginInvoke(new IntCallback(SetImageIndex), new object[] { imageIndex });
			}
			else
				SetImageIndex(imageIndex);
		}

		protected void InvokeSetOverlayIndex(int imageIndex) {
			ControlInvokeHelper.CallComOnMainThread(this.ListView, new IntCallback(SetOverlayIndex),
				new object[] { imageIndex });
		}

		/// <summary>
		/// Runs SetCut directly when the helper reports that no invoke is needed.
		/// </summary>
		protected void InvokeSetCut(bool cut) {
			if (ControlInvokeHelper.CallComOnMainThread(this.ListView, new BoolCallback(SetCut),
				new object[] { cut }) == ControlInvokeResult.InvokeNotRequired)
				SetCut(cut);
		}

		#region Detail loading
		/// <summary>
		/// Throws if the item has not been added to a CysarenBaseShellListView.
		/// </summary>
		public void CompleteDetails() {
			CysarenBaseShellListView owner = ListView as CysarenBaseShellListView;
			if (owner != null) this.CompleteDetails(owner);
			else throw new InvalidOperationException("Cannot complete the details for a ListViewItem that has not been added to the ListView yet. Consider using the method CompleteDetails(ListView) instead.");
		}

		/// <summary>
		/// Off the owner's thread, the update is posted with BeginInvoke only while a handle
		/// exists; otherwise it is dropped.
		/// </summary>
		internal void ApplyVisualStateToListView(ListView owner, ItemVisualState pParams) {
			if (owner == null) throw new ArgumentNullException("listView");
			if (owner.Disposing || owner.IsDisposed) return;
			if (owner.InvokeRequired) {
				if (owner.IsHandleCreated && owner.Disposing == false && owner.IsDisposed == false)
					owner.BeginInvoke(new VisualStateCallback(CompleteDetailsCoreHelper),
						new object[] { owner, pParams });
			} else
				CompleteDetailsCoreHelper(owner, pParams);
		}

		/// <summary>
		/// Cut is always assigned from the state, while image and overlay are applied only when
		/// they are non-negative, so -1 keeps the current value.
		/// </summary>
		private void CompleteDetailsCoreHelper(ListView owner, ItemVisualState detailsParams) {
			bool l_AssignedCutState = detailsParams.HasBeenCut;

			Cut = l_AssignedCutState;

			if (detailsParams.ImageIndex >= 0)
				SetImageIndex(detailsParams.ImageIndex);

			if (detailsParams.OverlayImageIndex >= 0) SetOverlayIndex(detailsParams.OverlayImageIndex);
		}
		#endregion
	}
}
