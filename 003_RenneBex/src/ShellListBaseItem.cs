using System;
using System.Windows.Forms;
using System.Linq;
using System.Runtime.InteropServices;

using System.ComponentModel;
using Microsoft.Win32;
using System.Drawing;
using System.Threading;

namespace RenneBex
{
	/// <summary>
	/// Base item derived from a ListViewItem class that implements the IShellItem interface.
	/// </summary>
	[Serializable]
	public abstract class ShellListBaseItem: ListViewItem, IDropTarget, IShellItem, IRenneBexItemVisuals, IRenneBexItemOperations, ICheckableItem
	{
		#region Public Members

		/// <summary>
		/// Represents a structure that holds the details of a ShellListBaseItem. 
		/// </summary>
		protected internal struct Details
		{
			private int					m_ImageIndex;
			private int					m_OverlayIndex;
			private int					m_OverlayImageIndex;
			
			private Boolean				m_Ghosted;
			private Bitmap				m_ThumbnailSurrogate;


			/// <summary>
			/// Gets or sets the index in the ImageList corresponding to the image of the element
			/// to draw.
			/// </summary>
			public int ImageIndex
			{
				get { return m_ImageIndex; }
				set { m_ImageIndex = value; }
			}
			
			/// <summary>
			/// Gets or sets the index in the ImageList corresponding to the overlay image of the element
			/// to draw.
			/// </summary>
			public int OverlayIndex
			{
				get { return m_OverlayIndex; }
				set { m_OverlayIndex = value; }
			}

			/// <summary>
			/// http://msdn.microsoft.com/en-us/library/bb760829(v=VS.85).aspx
			/// Gets or sets the index of the item that is acting as the overlay.
			/// </summary>
			public int OverlayImageIndex
			{
				get { return m_OverlayImageIndex; }
				set { m_OverlayImageIndex = value; }
			}

			/// <summary>
			/// Gets or sets a Boolean value indicating if the item is to be drawn 
			/// in a ghosted state.
			/// </summary>
			public Boolean Ghosted
			{
				get { return m_Ghosted; }
				set { m_Ghosted = value; }
			}

			/// <summary>
			/// Gets or sets a Bitmap object that represents a thumbnail of a
			/// folder's content.
			/// </summary>
			public Bitmap ThumbnailSurrogate
			{
				get { return m_ThumbnailSurrogate; }
				set { m_ThumbnailSurrogate = value; }
			}	
		}

		/// <summary>
		/// Item state is kept as bit flags in m_ItemState.
		/// </summary>
		[Flags]
		protected enum ItemState
		{
			DetailsCompleted			= 0x00000001,
			ColumnInfoAvailable			= 0x00000002,
			Cut							= 0x00000004
		}

		#endregion


		#region Private Members

		private CysarenBaseShellListView	m_ShellListView;

		/// This pidl is always relative
		private ItemIdList			m_RelativeItemIdList;

		private ItemIdList			m_AbsoluteItemIdList;
		
		/// Work item used in BackgroundWorker to perform expensive ItemIdList 
		/// operations (i.e. building correct PIDLs). This is necessary for performance,
		/// otherwise the UI would be frozen while the PIDLs are pending. 
		/// Note: Each object can have a unique instance of this delegate which has been casted from another method, so that 
		/// we can successfully add/remove that exact same delegate to the Work release queue.
		private System.Threading.WaitCallback	m_QueuedCompleteDetailsWorkItem;
		
		private IWorkItem			m_TooltipWorkItem;
		private ItemState			m_ItemState;
		/// <summary>
		/// -1 means that no system icon has been applied yet.
		/// </summary>
		private int m_SysImageIndex = -1;

		private int m_OverlayImage;

		protected internal object[]		m_VariantColumnTexts;
		int				m_ImageListUpdateCounter;

		#endregion


		#region Abstract Members

		/// <summary>
		/// Gets a Boolean value indicating if this item is a folder.
		/// </summary>
		public abstract Boolean IsFolder
		{
			get;
			internal set;
		}

		/// <summary>
		/// Resolves the relative and absolute pidls of this item.
		/// </summary>
		internal abstract void GetItemPidls();

		/// <summary>
		/// Fills the sub items of this item.
		/// </summary>
		internal abstract void FillSubitems();

		/// <summary>
		/// Fills the sub item at the given column of this item.
		/// </summary>
		internal abstract void FillSubitems(int columnIndex);

		#endregion


		#region Constructor

		protected ShellListBaseItem(String p_Text) : base(p_Text)
		{
		}

		#endregion


		#region Public Properties

		protected internal ItemIdList RelativeItemIdList_Internal
		{
			get { return m_RelativeItemIdList; }
			set { m_RelativeItemIdList = value; }
		}

		protected internal ItemIdList AbsoluteItemIdList_Internal
		{
			get { return m_AbsoluteItemIdList; }
			set { m_AbsoluteItemIdList = value; }
		}
		
		private bool HasCustomImage()
		{
			// A non-negative ImageIndex while m_SysImageIndex is still -1 means the index was set
			// from outside ApplySystemImage. Such a custom image is kept and gets no thumbnail.
			return this.ImageIndex >= 0 && m_SysImageIndex == -1;
		}

		protected IWorkItem ItemIdListWorkItem { get; set; }

		public CysarenBaseShellListView ShellListView
		{
			get 
			{
				if(m_ShellListView == null)
				{
					m_ShellListView = ListView as CysarenBaseShellListView;
				}

				return m_ShellListView; 
			}
		}

		/// <summary>
		/// Gets a Boolean value indicating if the details of this item have been resolved.
		/// In the shell, every item has two simple attributes: text and image index. 
		/// In addition, an item can have details such as file size, attributes
		/// and so on that need to be resolved by the ShellListViewItem if needed.
		/// </summary>
		public Boolean DetailsCompleted 
		{
			get 
			{
				return (m_ItemState & ItemState.DetailsCompleted) == ItemState.DetailsCompleted;
			}
			protected set 
			{ 
				if(value == true)
					m_ItemState |= ItemState.DetailsCompleted;
				else
					m_ItemState &= ~ItemState.DetailsCompleted;
			}
		}

		protected internal System.Threading.WaitCallback QueuedCompleteDetailsWorkItem
		{
			get 
			{ 
				return m_QueuedCompleteDetailsWorkItem; 
			}
			set 
			{ 
				m_QueuedCompleteDetailsWorkItem = value; 
			}
		}

		protected internal IWorkItem TooltipWorkItem
		{
			get 
			{ 
				return m_TooltipWorkItem; 
			}
			set 
			{ 
				m_TooltipWorkItem = value; 
			}
		}

		/// <summary>
		/// Gets the full path of this item in the Shell.
		/// </summary>
		public String FullPath
		{
			get
			{
				// The pidls are resolved lazily on first use by the derived class.
				if(m_AbsoluteItemIdList == null)
				{
					GetItemPidls();
				}

				return m_AbsoluteItemIdList.Path;
			}
		}

		/// <summary>
		/// Gets the absolute pidl of this item, which is relative to the desktop.
		/// </summary>
		public ItemIdList AbsoluteItemIdList
		{
			get
			{
				if(m_AbsoluteItemIdList == null)
				{
					GetItemPidls();
				}

				return m_AbsoluteItemIdList;
			}
			internal set
			{
				m_AbsoluteItemIdList = value;

				// The relative pidl is taken from the last part of the absolute one. An invalid or
				// null value leaves the old relative pidl in place.
				if(m_AbsoluteItemIdList != null && m_AbsoluteItemIdList.IsInvalid == false)
				{
					m_RelativeItemIdList = m_AbsoluteItemIdList.LastPart();
				}
			}
		}

		/// <summary>
		/// Gets or sets a Boolean that indicates if an item (checkbox mode only) is checked.
		/// </summary>
		public Boolean Checked
		{
			get
			{
				return (CheckState == RenneBex.CheckState.Checked);
			}
			set
			{
				// The list is notified before CheckState changes, and only when the value really
				// differs, so a handler that reads Checked still sees the old state.
				if(Checked != value)
				{
					if(ShellListView != null)
					{
						ShellListView.OnItemChecked(this);
					}
				}

				CheckState = value ? CheckState.Checked : CheckState.UnChecked;
			}
		}

		/// <summary>
		/// Gets or sets an item's check box state. This property can be used in check boxes mode only.
		/// </summary>
		public CheckState CheckState
		{
			get
			{
				// The check state is stored in StateImageIndex, so the CheckState values must
				// match the state image slots.
				return (CheckState)this.StateImageIndex;
			}
			set
			{
				// Assigning the current value returns at once. That way there is no selection-list
				// update and no echo back into this setter.
				if((int)value == this.StateImageIndex) return;

				StateImageIndex = (int)value;
				(this.ListView as CysarenBaseShellListView)?.RepaintStateImages();
				
				if(this.ShellListView == null || this.ShellListView.CheckBoxMode != CheckBoxMode.Select)
				{
					return;
				}

				CysarenBaseShellListView listView = this.ListView as CysarenBaseShellListView;
				
				if(listView == null || listView.ShellControlConnector == null)
				{
					return;
				}

				switch(value)
				{
					case CheckState.Checked:
						// Change notifications are suppressed while the shared selection is
						// edited, so the change made here does not come back to the list view as
						// an outside change. Grayed, None and Disabled change only the image and
						// not the selection.
						listView.SetIgnoreChanges(true);
						listView.ShellControlConnector.SelectionList.AddPathToSelection(FullPath);
						listView.SetIgnoreChanges(false);
						break;

					case CheckState.UnChecked:
						listView.SetIgnoreChanges(true);
						listView.ShellControlConnector.SelectionList.RemovePathFromSelection(FullPath);
						listView.SetIgnoreChanges(false);
						break;

					case CheckState.None:
					case CheckState.Grayed:
					case CheckState.Disabled:
					default:
						return;
				}
			}
		}
		
		/// <summary>
		/// Gets a Boolean value indicating if the columns info of this item are available.
		/// </summary>
		public virtual Boolean ColumnInfoAvailable
		{	
			// Like details, the columns info have to be resolved by the item itself.
			get
			{
				return (m_ItemState & ItemState.ColumnInfoAvailable) == ItemState.ColumnInfoAvailable;
			}
			internal set 
			{ 
				if(value == true)
					m_ItemState |= ItemState.ColumnInfoAvailable;
				else
					m_ItemState &= ~ItemState.ColumnInfoAvailable;
			}
		}

		protected internal Object[] VariantColumnTexts
		{
			get 
			{
				if(m_VariantColumnTexts == null)
				{
					// A missing array reads as empty, never as null. The backing field itself can
					// still be null after ResetColumnState.
					m_VariantColumnTexts = new Object[0];
				}

				return m_VariantColumnTexts; 
			}
			protected set
			{
				m_VariantColumnTexts = value; 
			}
		}

		/// <summary>
		/// Gets or sets a Boolean indicating if this item is in a cut state,
		/// and if it has to be redrawn Ghosted.
		/// </summary>
		public Boolean Cut
		{
			get 
			{
				return (m_ItemState & ItemState.Cut) == ItemState.Cut;
			}
			set 
			{
				if(Cut == value)
				{
					return;
				}

				if(value)
				{
					m_ItemState |= ItemState.Cut;
				}
				else
				{
					m_ItemState &= ~ItemState.Cut;
				}

				RefreshGhostedState();
			}
		}

		#endregion


		#region IDropTarget Members

		Boolean IDropTarget.IsDropTarget
		{
			set
			{
				if(ListView == null || !ListView.IsHandleCreated)
				{
					return;
				}

				// Add or remove the drop highlight state
				ListViewHelpers.SetItemState(this.ListView.Handle, this.Index, LVIS.DROPHILITED, value ? LVIS.DROPHILITED : 0);
			}
		}

		#endregion


		#region Public Methods

		public int OverlayImage
		{
			get { return m_OverlayImage; }
			set
			{
				m_OverlayImage = value;
				RefreshOverlayImageIndex();
			}
		}

		/// <summary>
		/// Gets the relative pidl of this item, which is relative to the parent shell folder.
		/// </summary>
		public ItemIdList RelativeItemIdList 
		{
			get
			{
				if(m_RelativeItemIdList == null || m_RelativeItemIdList.IsInvalid == true)
				{
					GetItemPidls();
				}

				return m_RelativeItemIdList;
			}
		}

		/// <summary>
		/// Reloads the item member with a new Object and resets all
		/// details.
		/// </summary>
		/// <param name="pItemIdList">The new item you want to assign to this instance.</param>
		public virtual void Reload(ItemIdList pItemIdList)
		{
			if(pItemIdList != null)
			{
				if(pItemIdList.Reload())
				{
					if(pItemIdList.IsInvalid == false)
					{
						AbsoluteItemIdList = pItemIdList;
					}
				}
			}

			ResetColumnState();
			
			CompleteDetails();
		}

		#endregion


		#region Protected Methods

		internal void ResetColumnState()
		{
			this.ColumnInfoAvailable = false;
			m_VariantColumnTexts = null;
			this.DetailsCompleted = false;
		}

		internal virtual void PrepareSubitems(CysarenBaseShellListView listView)
		{
			if(listView == null)
			{
				listView = this.ListView as CysarenBaseShellListView;

				if(listView == null)
				{
					return;
				}
			}

			if(listView.NumShellColumns == 0)
			{
				return;
			}

			int numShellColumns = listView.NumShellColumns;

			// SubItems is only padded and never trimmed, so it can hold more entries than there
			// are shell columns.
			while(this.SubItems.Count < numShellColumns)
			{
				this.SubItems.Add(String.Empty);
			}

			// The array is recreated empty when its length is wrong, so values already loaded are
			// dropped and must be filled again.
			if(this.VariantColumnTexts.Length != numShellColumns)
			{
				this.m_VariantColumnTexts = new Object[numShellColumns];
			}
		}

		internal void SetSubItemValue(int position, String text, Object variant)
		{
			if(position < 0) return;

			Object[] variantColumns = VariantColumnTexts;

			// The array grows by one slot, or to position + 1 when it is shorter than position.
			// Entries from position onward move up one place, keeping
			// it aligned with SubItems. For example, with length 3 and position 1, it becomes
			// length 4 with old [1] and [2] moved to [2] and [3].
			Array.Resize<Object>(ref variantColumns, Math.Max(variantColumns.Length, position) + 1);

			if(position >= this.SubItems.Count)
			{
				this.SubItems.Add(text);

				variantColumns[variantColumns.Length - 1] = variant;
			}
			else
			{
				this.SubItems.Insert(position, new ListViewItem.ListViewSubItem(this, text));

				for(int i = variantColumns.Length - 2; i >= position; i--)
				{
					variantColumns[i + 1] = variantColumns[i];
				}

				variantColumns[position] = variant;
			}

             VariantColumnTexts = variantColumns;
		}

		internal void InsertSubItem(int position, String text)
		{
			if(position < 0) return;

			if(position >= this.SubItems.Count)
			{
				this.SubItems.Add(text);
			}
			else
			{
				this.SubItems.Insert(position, new ListViewItem.ListViewSubItem(this, text));
			}
		}

		public virtual Object GetVariantValue(SHCOLUMNID pColumnId, Boolean pForceLoading)
		{
			// Variant column values are available only on Vista or later, and earlier systems
			// always get null.
			if(ShellBrowserBase.IsVistaOrLater == false)
			{
				return null;
			}


			if(pColumnId == SHCOLUMNID.ShellColumnName)
			{
				return this.Text;
			}

			// Without pForceLoading only the name column is answered. Every other column returns
			// null.
			if(pForceLoading && AbsoluteItemIdList != null && AbsoluteItemIdList.IsInvalid == false)
			{
				return AbsoluteItemIdList.GetPropertyVariantValue(pColumnId);
			}

			return null;
		}

		protected internal virtual void RemoveSubItem(int pPosition)
		{
			// Positions out of range are ignored and do not throw.
			if(pPosition < 0 || pPosition > SubItems.Count - 1)
			{
				return;
			}

			SubItems.RemoveAt(pPosition);
		}

		/// <summary>
		/// Renames this item and updates related members.
		/// </summary>
		public virtual Boolean Rename(String p_NewName)
		{
			Boolean hr;
			String newName;

			// AbsoluteItemIdList can trigger GetItemPidls, and an invalid pidl cannot be renamed.
			if(AbsoluteItemIdList.IsInvalid)
			{
				return false;
			}


			String sOldPath = AbsoluteItemIdList.Path;
			CysarenBaseShellListView lv = ListView as CysarenBaseShellListView;

			// Give the source list view the chance to cancel the operation
			if(lv.RaiseBeforeInvokeCommand(new InvokeCommandEventArgs(ShellCommand.Rename)))
			{
				return true;
			}


			using(ShellBrowser sb = new ShellBrowser(this.ShellListView.ShellBrowser))
			{
				sb.AbsoluteItemIdList = AbsoluteItemIdList;
				sb.ShowErrorMessages = true;

				newName = sb.RenameObjectCore(p_NewName, out hr);

				if(hr)
				{
					AfterRename(sb, newName, sOldPath);
				}
			}

			return hr;
		}

		protected void AfterRename(ShellBrowser sb, String newName, String oldPath)
		{
			this.Text = newName;

			// The pidls come from the browser after the rename, because the old ones name a path
			// that no longer exists. The column state is then reset so the details reload.
			m_RelativeItemIdList = sb.ItemIdList;
			m_AbsoluteItemIdList = sb.AbsoluteItemIdList;

			ResetColumnState();
			this.CompleteDetails();

			CysarenBaseShellListView listView = this.ListView as CysarenBaseShellListView;

			if(String.IsNullOrEmpty(oldPath))
			{
				return;
			}

			if(listView != null && listView.IsHandleCreated)
			{
				// The list's own change handler is detached while the selection lists take over
				// the new name, so the rename does not count as a selection change. The finally
				// block reattaches it even if an update throws.
				listView.SelectedFiles.Change -= listView.SelectedFilesChangedHandler;

				try
				{
					// SelectedFiles is keyed by file name alone, while the connector's selection
					// list uses full paths.
					listView.SelectedFiles.PathWasRenamed(RenneBex.IO.Path.GetFileName(oldPath), RenneBex.IO.Path.GetFileName(FullPath));

					if(listView.ShellControlConnector != null)
					{
						listView.ShellControlConnector.SelectionList.PathWasRenamed(oldPath, FullPath);

						listView.ItemSelectionChange(this, null);
					}
				}
				finally
				{
					listView.SelectedFiles.Change += listView.SelectedFilesChangedHandler;
				}
			}
		}

		/// <summary>
		/// Refreshes the item's cut state in the list view according to the item's Cut property.
		/// </summary>
		protected internal void RefreshGhostedState() 
		{
			System.Windows.Forms.ListView listView = this.ListView;

			if (listView == null || !listView.IsHandleCreated) 
			{
				return;
			}

			ListViewHelpers.SetItemState(listView.Handle, this.Index, LVIS.CUT, Cut ? LVIS.CUT : 0);
		}

		/// <summary>
		/// Refreshes the item's OverlayImage property.
		/// </summary>
		protected internal void RefreshOverlayImageIndex() 
		{
			ShellListView listView = ListView as ShellListView;

			if (listView == null || !listView.IsHandleCreated || !listView.ShowOverlayIcons) 
			{
				return;
			}

			// The overlay number is moved into the overlay bits of the item state. Nothing is
			// drawn when overlays are turned off.
			ListViewHelpers.SetItemState(listView.Handle, this.Index, LVIS.OVERLAYMASK, (LVIS)NativeImageList.INDEXTOOVERLAYMASK(m_OverlayImage));
		}

		public void InvertCheckState()
		{
			CysarenBaseShellListView listView = ListView as CysarenBaseShellListView;

			if(listView == null || listView.IsHandleCreated == false || listView.CheckBoxes == false
			   || (listView.CheckBoxMode == CheckBoxMode.Select && listView.ShellControlConnector == null))
			{
				return;
			}


			CheckState checkState = this.CheckState;

			listView.SetRefreshing(true);

			try
			{
				// Grayed counts as unchecked, so it flips to Checked. Other states are left alone,
				// and the finally block still ends refreshing mode.
				switch(this.CheckState)
				{
					case CheckState.Checked:
						this.CheckState = CheckState.UnChecked;
						break;

					case CheckState.UnChecked:
					case CheckState.Grayed:
						this.CheckState = CheckState.Checked;
						break;

					default:
						return;
				}
			}
			finally
			{
				listView.SetRefreshing(false);
			}

			// The check-state event is raised only after refreshing ends and only if the state
			// really changed. The old state is passed on.
			if (checkState != this.CheckState)
			{
				listView.OnCheckStateChanged(this, checkState);

				listView.OnItemChecked(this);
			}
		}

		public void RefreshCheckState()
		{
			CysarenBaseShellListView listView = ListView as CysarenBaseShellListView;

			if(listView == null || listView.IsHandleCreated == false || listView.IsDisposed)
			{
				return;
			}
            else if(listView.CheckBoxMode == CheckBoxMode.Select && listView.ShellControlConnector != null)
			{				
				// Paths shorter than three characters get no check box and no background lookup.
				// The lookup itself is queued because it can be slow.
				if(FullPath.Length >= 3)
				{
					WaitCallback queueItem = new WaitCallback(HandleItemCheck);
					WorkerThreadPool.Instance.QueueUserWorkItem(queueItem, null, listView.EnsureWorkItemTag());
				}
				else
				{
					this.CheckState = CheckState.None;
				}

				return;
			}
			else if (listView.CheckBoxMode == CheckBoxMode.Toggle && StateImageIndex == -1) {
				StateImageIndex = 3;
			}			
		}
		
		void SetCheckState(CheckState p_CheckState)
		{
			try
			{
				if(this.ListView == null || this.ListView.IsDisposed || this.ListView.Disposing)
				{
					return;
				}

				// StateImageIndex may only be set on the UI thread, so calls from HandleItemCheck
				// on a worker are re-posted with BeginInvoke.
				if(this.ListView.InvokeRequired == false)
				{
					if(StateImageIndex != (int)p_CheckState)
					{
						CheckState cs = (CheckState)StateImageIndex;

						StateImageIndex = (int)p_CheckState;
						((CysarenBaseShellListView)this.ListView).RepaintStateImages();

						// The change event is not raised when the previous state was Disabled.
						if(cs != CheckState.Disabled)
						{
							((CysarenBaseShellListView)this.ListView).OnCheckStateChanged(this, cs);
						}
					}
				}
				else
				{
					this.ListView.BeginInvoke(new MethodInvoker(() => this.SetCheckState(p_CheckState)));
				}
			}
			catch(InvalidAsynchronousStateException)	// control is being destroyed while invoking
			{

			}
			catch(InvalidOperationException)
			{
				// control is being destroyed while invoking (control's message queue is being destroyed)
			}
		}

		/// <summary>
		/// Sets a thumbnail image for this item, taking it's NativeImageListIndex
		/// and the ImageList, which contains the cached image into consideration,
		/// and requests the actual thumbnail asynchronously.
		/// </summary>
		/// <param name="imageList">The image list that will contain this bitmap.</param>
		/// <param name="bitmap">The thumbnail bitmap to be set for this item.</param>
		/// Apparently Windows Vista decides on its own if our large image list is still the one used
		/// by the control, so it will call SetImageIndex to add the thumbnail into our image list,
		/// which it thinks is the large image list used by the control
		/// (http://www.dreamincode.net/forums/showtopic1157-40.htm).
		/// As a result, it calls the ItemsChange-Callback itching for a forced immediate repaint
		/// and effectively throwing us into an infinite loop.
		/// Resetting the LargeImageList-Property before adding a thumbnail to the image list
		/// prevents this behavior.
		protected void SetThumbnailBitmap(ImageList imageList, Bitmap bitmap, ShellBrowser shellBrowser)
		{
			if(imageList == null || imageList.Images == null)
			{
				return;
			}


			Boolean imageListSet = false;

			if(this.ShellListView != null)
			{
				if(this.ShellListView.LargeImageList == imageList)
				{
					// Detaching the large image list while the bitmap is added stops the control
					// from reacting to the add with a forced repaint that loops. The finally block
					// attaches it again even if Add throws.
					this.ShellListView.LargeImageList = null;

					imageListSet = true;
				}
			}

			try
			{
				int nImageIndex = imageList.Images.Add(bitmap, Color.Transparent);

				SetImageIndex(nImageIndex);
			}
			finally
			{
				// Set it back
				if(imageListSet)
				{
					this.ShellListView.LargeImageList = imageList;
				}
			}

			// The list view may have been removed or replaced while the image was being added. In
			// that case no thumbnail request is queued.
			if(ListView == null || ListView is CysarenBaseShellListView == false)
			{
				return; // ListView has been destroyed in the meantime
			}

			int workItemTag = ((CysarenBaseShellListView)ListView).EnsureWorkItemTag();

			ShellThumbnailExtractor.Instance.GetThumbnailAsync(	SynchronizationContext.Current, 
																AbsoluteItemIdList, 
																new GetThumbnailArgs(imageList.ImageSize, true, null, !this.ShellListView.FastFolderThumbnails && AbsoluteItemIdList.IsFolder, false),
																this.OnThumbnailLoaded, 
																workItemTag);
		}

		/// <summary>
		/// Occurs when the retrieving the thumbnail is completed in a separate thread.
		/// Sets the thumbnail to the correct list view item's image index.
		/// </summary>
		private void OnThumbnailLoaded(Image thumb)
		{
			CysarenBaseShellListView listView = this.ShellListView;

			// A null thumbnail means extraction produced nothing, and the current icon is kept.
			if(thumb == null)
				return;

			if(listView == null || listView.IsHandleCreated == false || listView.Disposing || listView.IsDisposed)
				return;

			else if(listView.Items.IndexOf(this) == -1)
				return; // listview item has been removed until thumbnail retrieved

			listView.TryUpdateThumbnail(this, ref thumb);

			listView.GetThumbnailHelper().ReplaceImage(this.ImageIndex, thumb);

			UpdateImageIndex();
		}

		/// <summary>
		/// Forces the list view to redraw the item's image by resetting its image index.
		/// </summary>
		internal void UpdateImageIndex()
		{
			// Setting -1 and then the old index forces the control to redraw the image, even
			// though the index value itself has not changed.
			int imageIndex = this.ImageIndex;

			SetImageIndex(-1);
			SetImageIndex(imageIndex);
		}

		/// <summary>
		/// Detaches the large image list from the list view before the item's image is updated,
		/// if the system image index or the overlay image of the item changes.
		/// </summary>
		/// <param name="pImageIndex">The new system image index of this item.</param>
		/// <param name="pOverlayIndex">The new overlay index of this item.</param>
		/// <remarks>
		/// Every call has to be followed by a call to SetImageIndexWhilePaintingFinally,
		/// which attaches the large image list again.
		/// </remarks>
		private void SetImageIndexWhilePainting(int pImageIndex, int pOverlayIndex)
		{
			// Nothing happens unless the control is currently using the thumbnail helper's list.
			// In that case the counter is not incremented, so the matching Finally call does not
			// reattach the list either.
			if(this.ShellListView.LargeImageList != this.ShellListView.GetThumbnailHelper().GetOrCreateImageList())
			{
				return;
			}

			// The counter lets calls nest. Only the outermost call (counter 1) may detach the
			// list, and only the matching outermost Finally call (back to 0) attaches it again.
			m_ImageListUpdateCounter++;

			if(m_ImageListUpdateCounter != 1)
			{
				return;
			}

			if(this.ShellListView.LargeImageList == this.ShellListView.GetThumbnailHelper().GetOrCreateImageList())
			{
				// The list is detached only when the icon or a non-negative overlay really
				// changes. An unchanged item causes no repaint.
				if(m_SysImageIndex != pImageIndex || (pOverlayIndex >= 0 && this.OverlayImage != pOverlayIndex))
				{
					this.ShellListView.LargeImageList = null;
				}
			}
		}

		private void SetImageIndexWhilePaintingFinally()
		{
			if(m_ImageListUpdateCounter > 0)
			{
				m_ImageListUpdateCounter--;

				if(m_ImageListUpdateCounter == 0)
				{
					this.ShellListView.LargeImageList = this.ShellListView.GetThumbnailHelper().GetOrCreateImageList();
				}
			}
		}

		/// <summary>
		/// Sets the image index of this item.
		/// </summary>
		/// <param name="imageIndex">The index of the image used for display.</param>
		protected void SetImageIndex(int imageIndex)
		{
			{
				this.ImageIndex = imageIndex;
			}
		}

		/// <summary>
		/// Sets the icon index for the item.
		/// </summary>
		/// <param name="nPidlIndex">The index of the icon in the system image list.</param>
		/// <param name="bForceLoading">True, if the icon should be loaded using the item's pidl, false otherwise.</param>
		internal void ApplySystemImage(Int32 nPidlIndex, Boolean bForceLoading = false)
		{
			// An item that already has an image keeps it when the system index is unchanged or is
			// -1. The -1 case is a custom image that the system icon must not overwrite.
			if(ImageIndex >= 0)
			{
				if(m_SysImageIndex == nPidlIndex || m_SysImageIndex == -1)
				{
					return;
				}
			}

			m_SysImageIndex = nPidlIndex;

			// When bForceLoading is true, the helper also gets the pidl so it can load the icon
			// itself. Otherwise only the system index is used.
			Int32 imageIndex = this.ShellListView.GetThumbnailHelper().GetIconIndex(nPidlIndex, false, bForceLoading ? AbsoluteItemIdList : null);

			if(ImageIndex != imageIndex)
			{
				this.ImageIndex = imageIndex;
			}
		}
		
		/// <summary>
		/// Sets the overlay index for the item.
		/// </summary>
		/// <param name="nPidlIndex">The index of the icon in the system image list.</param>
		/// <param name="nOverlayIndex">The index of the overlay.</param>
		internal void ApplyOverlayImage(Int32 nPidlIndex, Int32 nOverlayIndex)
		{
			// Overlay index 0 or less means no overlay, and a negative icon index cannot be
			// combined with an overlay, so both cases are ignored.
			if(nOverlayIndex <= 0)
			{
				return;
			}

			if(nPidlIndex < 0)
			{
				return;
			}

			this.ShellListView.GetThumbnailHelper().SetOverlayIndex(nPidlIndex, nOverlayIndex);

			if(OverlayImage != nOverlayIndex)
			{
				OverlayImage = nOverlayIndex;
			}
		}

		private void SetOverlayImageIndex(Int32 nIndex)
		{
			if(nIndex <= -1)
			{
				OverlayImage = -1;
			}
			else
			{
				OverlayImage = nIndex;
			}
		}

		/// <summary>
		/// Used by derived classes to return details (icon, attributes, overlay, etc.) of the item.
		/// This method will be called in a separate thread.
		/// </summary>
		/// <returns>A <see cref="ShellListBaseItem.Details"/> structure which holds
		/// the item's details such as icon, overlay, and attributes.</returns>
		protected virtual ShellListBaseItem.Details GetDetails(CysarenBaseShellListView pListView)
		{
			if (pListView == null)
				throw new ArgumentNullException("pListView");

			ItemIdList itemIdList = this.AbsoluteItemIdList;
			Details details = new Details();

			// With a custom image, -1 tells SetDetails not to apply a system icon.
			if (HasCustomImage())
			{
				details.ImageIndex = -1;
			}
			else
			{
				details.ImageIndex = SystemImageList.GetIndexFromItemIdList(itemIdList, false);
			}

			// Ghosted is true when the item has either the ghosted or the hidden attribute, and
			// SetDetails shows it through the Cut state.
			details.Ghosted = itemIdList.HasAttributes(SFGAOF.GHOSTED | SFGAOF.HIDDEN);

			return details;
		}

		#endregion
		
		
		#region Public Methods

		/// <summary>
		/// Completes the item's details. If the item has an associated image or overlay,
		/// this image or overlay is resolved in this method.
		/// After the details have been resolved, the properties became available.
		/// </summary>
		/// <remarks>
		/// This method can only be called if the item is already added to the list view.
		/// Use CompleteDetails(ListView) if you want to force a complete the details and
		/// the item hasn't been added to the item already.
		/// </remarks>
		public void CompleteDetails()
		{
			CysarenBaseShellListView lv = ListView as CysarenBaseShellListView;

			if(lv != null)
			{
				CompleteDetails(lv);
			}
			else
			{
				throw new InvalidOperationException("Cannot complete the details for a ListViewItem that has not been added to the ListView yet. Consider using the method CompleteDetails(ListView) instead.");
			}
		}

		/// <summary>
		/// Completes the item's details. If the item has an associated image or overlay,
		/// this image or overlay is resolved in this method.
		/// After the details have been resolved, the properties became available.
		/// </summary>
		/// <remarks>
		/// This method can be completed no matter if the item has been added to the 
		/// list view or not.
		/// </remarks>
		public virtual void CompleteDetails(CysarenBaseShellListView pListView)
		{
			if(pListView == null)
				throw new ArgumentNullException("pListView");

			ItemIdList pidlAbsolute = AbsoluteItemIdList;

			if(pListView == null || pListView.IsHandleCreated == false || pListView.IsDisposed)
				return;
			else if(pidlAbsolute != null && pidlAbsolute.IsInvalid)
				return;
			else if(DetailsCompleted)
				return;

			Details details = GetDetails(pListView);

			// GetDetails runs on the calling thread, which can be a worker thread, but SetDetails
			// touches the control, so it is marshalled to the UI thread with BeginInvoke.
			// DetailsCompleted is set before that delegate runs, so a second call returns early
			// instead of queuing another SetDetails.
			pListView.BeginInvoke(	new MethodInvoker(
									delegate()
									{
										SetDetails(details);
									}));

			DetailsCompleted = true;
		}

		public void CompleteDetailsAsync(CysarenBaseShellListView pListView)
		{
			if(DetailsCompleted == false && QueuedCompleteDetailsWorkItem == null)
			{
				System.Threading.WaitCallback completeDetailsDelegate;

				if(this.ImageIndex == -1)
				{
					int systemImageIndex;

					if(IsFolder)
						systemImageIndex = SystemImageList.GetFolderIconNumber(false, SystemImageListSize.Large);
					else
						systemImageIndex = SystemImageList.GetIndexFromExtension(RenneBex.IO.Path.GetExtension(FullPath));

					// In extra-large-icon view the placeholder system icon is skipped, and the
					// item keeps ImageIndex -1 until the details arrive.
					if(pListView != null && pListView.ViewState != ViewState.ExtraLargeIcons)
					{
						// SetImageIndexWhilePainting and SetImageIndexWhilePaintingFinally must
						// stay paired. The counter they share decides when the large image list is
						// attached again, so a missing Finally call leaves it detached.
						SetImageIndexWhilePainting(systemImageIndex, -1);

						try
						{
							ApplySystemImage(systemImageIndex, false);
						}
						finally
						{
							SetImageIndexWhilePaintingFinally();
						}
					}
				}

                // The delegate is kept in QueuedCompleteDetailsWorkItem so that the check above
                // blocks a second queue while one is pending. The worker clears it in a finally
                // block, so a failed run can be queued again.
                completeDetailsDelegate = new WaitCallback(CompleteDetailsAsync);
                QueuedCompleteDetailsWorkItem = completeDetailsDelegate;
				
				// pListView is dereferenced here without a null check, although the branch above
				// tolerates null. A null list view throws at this point.
				WorkerThreadPool.Instance.QueueUserWorkItem(completeDetailsDelegate, pListView, pListView.EnsureWorkItemTag());
			}
		}

		protected internal virtual void SetDetails(ShellListBaseItem.Details pDetails)
		{
			CysarenBaseShellListView listView = this.ShellListView;

			if(listView == null || listView.Disposing || listView.IsDisposed)
				return;

			// Cut is applied first. The image changes follow inside the detach/attach bracket, so
			// the large list is reattached even if one of them throws.
			Cut = pDetails.Ghosted;
			SetImageIndexWhilePainting(pDetails.ImageIndex, pDetails.OverlayIndex);

			try
			{
				if(pDetails.ImageIndex >= 0)
				{	// don't reset the image index to the user default icon
					this.ApplySystemImage(pDetails.ImageIndex, true);
				}

				if(pDetails.OverlayIndex >= 0)
				{
					ApplyOverlayImage(pDetails.OverlayImageIndex, pDetails.OverlayIndex);
				}

				// Thumbnails are requested only in thumbnail view and not in the designer. The
				// request is tagged with the list's work item tag.
				if(ShellListView != null && listView.ViewState == RenneBex.ViewState.Thumbnails)
				{
					if(!listView.DesignMode)
					{
						int workItemTag = listView.EnsureWorkItemTag();

						if(HasCustomImage() == false)
						{	// do thumbnails
							ShellThumbnailExtractor.Instance.GetThumbnailAsync(	SynchronizationContext.Current, 
																				this.AbsoluteItemIdList, 
																				new GetThumbnailArgs(listView.GetThumbnailHelper().GetOrCreateImageList().ImageSize, true, null, !listView.FastFolderThumbnails && AbsoluteItemIdList.IsFolder, false), 
																				this.OnThumbnailLoaded, 
																				workItemTag);
						}
					}
				}
			}
			finally
			{
				SetImageIndexWhilePaintingFinally();
			}

			// The item pidl is resolved, because it needs its pidl data to check 
			// if the current item is in the checked-paths-list.
			if(this.ShellListView != null && this.ShellListView.CheckBoxes)
			{
				this.RefreshCheckState();
			}
		}

		private void HandleItemCheck(Object threadContext)
		{
			CysarenBaseShellListView listView = ListView as CysarenBaseShellListView;

			if(listView == null || listView.IsHandleCreated == false || listView.Disposing || listView.ShellControlConnector == null || listView.ShellControlConnector.SelectionList == null)
			{
				return;
			}


			// GetItemCheckState is called on a worker thread, and its result goes to the UI thread through
			// SetCheckState.
			CheckState cs = listView.ShellControlConnector.SelectionList.GetItemCheckState(AbsoluteItemIdList);

			SetCheckState(cs);
		}

		/// <summary>
		/// Completes the details of this item in a separate thread.
		/// As soon as the details are resolved, the image index of the ListViewItem is set
		/// to the details image index.
		/// </summary>
		private void CompleteDetailsAsync(Object threadContext)
		{
			CysarenBaseShellListView listView = (CysarenBaseShellListView)threadContext;

			try
			{
				CompleteDetails(listView);
			}
			finally
			{
				QueuedCompleteDetailsWorkItem = null;
			}
		}

		#endregion
	}
}
