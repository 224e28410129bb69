/*
 * Shell list view item that fills its detail column texts and its icon, thumbnail, overlay, colour
 * and dimming state from a ShellBrowser built on its id list. Column texts are filled either at
 * once or through a WorkerThreadPool work item that preloads a few columns and then calls
 * FillSubitems from workItem_Completed. ColumnInfoAvailable, DetailsCompleted and
 * ItemIdListWorkItem act as guards, so repeat calls do nothing until those flags are reset.
 * RetrieveDetails may defer itself once through doFullThumbnailCallback, which re-enters it in
 * synchronous mode on the list view's UI thread.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using RenneBex;
using RenneBex.Controls;
using RenneBex.IO;

namespace RenneBex
{
	public partial class ShellListItem : ShellListBaseItem, IShellItem
	{
		#region Constructors (1) 

		public ShellListItem( ItemIdList p_ItemIdList, string p_Text, bool p_IsFolder )
			: this( null, p_ItemIdList, p_Text, p_IsFolder )
		{}

		#endregion Constructors 

		#region Properties (7) 

		public ShellListView ListView
		{
			get { return (ShellListView)base.ListView; }
		}


		#endregion Properties 

		#region Methods (19) 

		// Public Methods (5) 

		/// <summary>
		/// Creates a folder in this folder
		/// </summary>
		public bool CreateFolder( string p_FolderName )
		{
			// True only means the create request was issued; any error reporting depends on the
			// list view's ShowErrorMessages setting.
			if( !IsFolder || ListView == null )
				return false;

			Ole.NativeDragDrop.CreateFolder( PathHelpers.Combine( FullPath, p_FolderName ), ListView.ShowErrorMessages );

			return true;
		}


		public DataObject GetDataObject()
		{
			// The browser is disposed once the data object has been returned.
			using( ShellBrowser s_Browser = new ShellBrowser( AbsoluteItemIdList ) )
				return s_Browser.GetDataObject();
		}

		internal void IndependentFillSubitems( bool p_ResetDetails )
		{
			// Clearing the detail state first makes FillSubitems read the columns again rather
			// than return at once.
			if( p_ResetDetails )
				ClearDetailState();

			FillSubitems();
		}

		internal override void FillSubitems()
		{
			// Index -1 means every column is filled, not just one.
			FillSubitems( -1 );
		}


		internal void QueueFillSubitems( bool p_Asynchronously )
		{
			if( ColumnInfoAvailable || ShellListView == null || ShellListView.FolderIdList == null )
				return;

			if( !p_Asynchronously )
			{
				FillSubitems();
				return;
			}

			// At most one work item is pending per item; workItem_Completed clears this field, so
			// a later call can queue another.
			if( ItemIdListWorkItem == null )
			{
				// The worker preloads the name, size and volume free size columns for the absolute
				// id list; the completion handler then fills the subitems.
				GetDetailsItemWorkItem item = new GetDetailsItemWorkItem( this.AbsoluteItemIdList, this.ShellListView.GetNextThreadIndex(), SynchronizationContext.Current,
					(o) =>
					{
						ItemIdList s_ItemIdList = o as ItemIdList;
						if( !(ItemIdList.IsNullOrInvalid( s_ItemIdList )) )
						{
							s_ItemIdList.PreloadColumn( SHCOLUMNID.ShellColumnName );
							s_ItemIdList.PreloadColumn( SHCOLUMNID.ShellColumnSize );
							s_ItemIdList.PreloadColumn( SHCOLUMNID.ShellColumnVolumeFreeSize );
						}
					},
					new EventHandler<GUIWorkItemCompletedEventArgs>( workItem_Completed )
				);
				ItemIdListWorkItem = item;
				WorkerThreadPool.Instance.AddWorkItem( item );
			}
		}

		internal override void FillSubitems( int index )
		{
			if( ColumnInfoAvailable
				|| this.ShellListView == null
				|| this.ShellListView.FolderIdList == null
				)
				return;

			// The browser targets the list's folder id list joined with this item's relative id
			// list.
			using( ShellBrowser browser = new ShellBrowser( this.ShellListView.FolderIdList.Concat( RelativeItemIdList ) ) )
			{
				// Only Details and Tile views write subitem texts, but ColumnInfoAvailable is
				// still set at the end. In other views, later calls therefore return early until
				// the detail state is cleared.
				if( ( this.ShellListView.ViewState == ViewState.Details )
					|| ( this.ShellListView.ViewState == ViewState.Tile )
					)
				{
					PrepareSubitems( this.ShellListView );
					int s_ColumnIdx;
					SHCOLUMNID s_SHColumnId;
					// Column 0 is the item text itself. With index 3, only column 3 is refreshed.
					for( s_ColumnIdx = 1; s_ColumnIdx < this.ShellListView.Columns.Count; s_ColumnIdx++ )
					{
						if( ( index >= 0 ) && ( s_ColumnIdx != index ) )
							continue;

						if( this.ShellListView.IsCustomColumn( s_ColumnIdx ) )
							continue;

						// The column Tag holds the shell column number used by the browser.
						int s_Index = (int)this.ShellListView.Columns[s_ColumnIdx].Tag;
						if( ShellBrowserBase.IsVistaOrLater )
						{
							s_SHColumnId = browser.GetShColumnIdFromColumnNumber( s_Index );
							// The variant value is stored at the same position as the subitem,
							// which is where GetVariantValue reads it.
							SubItems[s_ColumnIdx].Text = browser.GetColumnText( s_SHColumnId, false, out VariantColumnTexts[s_ColumnIdx] );
						}
						else
						{
							SubItems[s_ColumnIdx].Text = browser.GetColumnText( s_Index, false );
						}

					}

				}
			}

			ColumnInfoAvailable = true;
		}

		protected internal override void RemoveSubItem( int pPosition )
		{
			// Positions outside the subitem range are ignored.
			if( ( pPosition >= SubItems.Count ) || ( pPosition < 0 ) )
				return;

			SubItems.RemoveAt( pPosition );

			// Shifts the variants after pPosition left by one and shrinks the array, keeping them
			// aligned with SubItems. For example, with length 5 and position 2, entries 3 and 4
			// move to 2 and 3, and the length becomes 4.
			object[] s_Variants = VariantColumnTexts;
			for( int s_Counter = pPosition + 1; s_Counter < s_Variants.Length; s_Counter++ )
			{
				s_Variants[s_Counter - 1] = s_Variants[s_Counter];
			}
			Array.Resize<object>( ref s_Variants, s_Variants.Length - 1 );
			VariantColumnTexts = s_Variants;
		}


		public override void CompleteDetails( CysarenBaseShellListView listView )
		{
			// Skips the work if the details are already done or already queued.
			if( DetailsCompleted || QueuedCompleteDetailsWorkItem != null )
				return;

			RetrieveDetails( listView, AbsoluteItemIdList, false );
		}

		private void doFullThumbnailCallback( CysarenBaseShellListView p_ListView, ItemIdList p_ItemIdList )
		{
			if( p_ListView == null || !p_ListView.IsHandleCreated || p_ListView.Disposing )
				return;

			// On the UI thread the retrieval runs directly; otherwise it is posted with
			// BeginInvoke. Both paths use synchronous mode, so the deferral cannot repeat.
			if( !p_ListView.InvokeRequired )
			{
				RetrieveDetails( p_ListView, p_ItemIdList, true );
				return;
			}
			p_ListView.BeginInvoke( new RetrieveDetailsDelegate( RetrieveDetails ), p_ListView, p_ItemIdList, true );
		}

		internal void RetrieveDetails( CysarenBaseShellListView listView, ItemIdList aItemIdList, bool aSynchronously )
		{
			if( listView == null )
				throw new ArgumentNullException( "listView" );
			if( !listView.IsHandleCreated || listView.IsDisposed )
				return;
			// A null id list means the browser uses the list's folder plus the relative id list.
			if( aItemIdList != null && aItemIdList.IsInvalid )
				return;
			if( DetailsCompleted )
				return;

			ShellListView lView = listView as ShellListView;
			if (lView == null) return;
			ItemVisualState s_Param = new ItemVisualState();

			bool s_IsParentFolderItem = ( this is ParentFolderItem );

			using( ShellBrowser browser = new ShellBrowser() )
			{
				if( aItemIdList == null )
				{
					browser.FolderIdList = lView.FolderIdList;
					browser.ItemIdList = m_RelativeItemIdList;
				}
				else
				{
					browser.AbsoluteItemIdList = aItemIdList;
				}
				// An icon number of 0 in asynchronous mode defers the whole retrieval through
				// doFullThumbnailCallback and returns before DetailsCompleted is set.
				int i = browser.IconNumber;
				if( i == 0 )
				{
					if( !aSynchronously )
					{
						this.doFullThumbnailCallback( listView, aItemIdList );
						return;
					}
				}

				ImageList s_ImageList = lView.EnsureSmallImageList();
				SystemImageListHelper s_Large = lView.m_LargeImages;
				if( lView.ViewState == ViewState.Thumbnails )
				{
					if( !s_IsParentFolderItem )
					{
						// The thumbnail is drawn from the large image list at the small image
						// list's size; ImageIndex -1 leaves the picture to
						// InvokeSetThumbnailImage.
						using( Bitmap s_Thumbnail = s_Large.GetIconAsBitmap( i, s_ImageList.ImageSize, lView.ThumbnailBorderColor, lView.ViewState == ViewState.ExtraLargeIcons ) )
						{
							s_Param.ImageIndex = -1;
							InvokeSetThumbnailImage( s_ImageList, s_Thumbnail, browser );
						}
					}
				}
				else if( !s_IsParentFolderItem )
				{
					s_Param.ImageIndex = i;
				}

				// The parent-folder entry shows a folder icon. In Thumbnails view it uses the
				// parent's thumbnail when SelectParent succeeds, and otherwise adds a bitmap to
				// the small image list. Only an index above 0 replaces the default.
				if( s_IsParentFolderItem )
				{
					int s_SmallIdx = -1;
					if( lView.ViewState == ViewState.Thumbnails )
					{
						using( Bitmap s_Thumbnail = s_Large.GetIconAsBitmap(
							SystemImageList.GetFolderIconNumber( false, SystemImageListSize.Small ), s_ImageList.ImageSize, lView.ThumbnailBorderColor, lView.ViewState == ViewState.ExtraLargeIcons ) )
						{
							if( browser.SelectParent() )
							{
								InvokeSetThumbnailImage( s_ImageList, s_Thumbnail, browser );
							}
							else
							{
								s_SmallIdx = s_ImageList.Images.Add( s_Thumbnail, Color.Transparent );
							}
						}
					}
					else
					{
						s_SmallIdx = SystemImageList.GetFolderIconNumber( false, SystemImageListSize.Large );
					}
					if( s_SmallIdx > 0 )
						s_Param.ImageIndex = s_SmallIdx;
				}
				else
				{
					// If InvokeIfRequired marshals the refresh to the UI thread, it is not
					// repeated here; it only runs here when no invoke was needed.
					if( lView.CheckBoxes && ControlInvokeHelper.InvokeIfRequired( lView, (MethodInvoker)delegate() { this.RefreshCheckState(); }, new object[0] ) == ControlInvokeResult.NotRequired )
						this.RefreshCheckState();

					if( browser.IsCompressed() && lView.ShowColorCompressed != System.Drawing.Color.Empty )
					{
						ForeColor = lView.ShowColorCompressed;
					}
					// Encrypted is checked after compressed, so its colour wins when both apply.
					if( browser.IsEncrypted() && lView.ShowColorEncrypted != System.Drawing.Color.Empty )
					{
						ForeColor = lView.ShowColorEncrypted;
					}

					if( browser.HasAttributes( SFGAOF.SFGAO_GHOSTED | SFGAOF.SFGAO_HIDDEN ) )
					{
						s_Param.IsDimmed = true;
					}

					// The overlay stays at -1 unless overlay icons are enabled.
					s_Param.OverlayIndex = -1;
					if( lView.ShowOverlayIcons )
					{
						s_Param.OverlayIndex = browser.GetOverlayIndex();
					}
				}
			}

			this.ApplyVisualStateToListView( listView, s_Param );

			// Set last, so every early return leaves the item eligible for a later retry.
			this.DetailsCompleted = true;
		}


		#endregion Methods 
		// Internal Methods (15) 

		internal override void GetItemPidls()
		{
			// The absolute id list is built lazily, once, from the list's folder id list.
			if( m_AbsoluteItemIdList == null && ListView != null )
				m_AbsoluteItemIdList = ListView.FolderIdList.Concat( m_RelativeItemIdList );
		}

		#region Properties (5) 

		public bool IsParentFolderItem
		{
			get { return this is ParentFolderItem; }
		}

		#endregion Properties 

		#region Methods (23) 

		#region Methods 
		// Public Methods (15) 

		public override object GetVariantValue( SHCOLUMNID pColumnId, bool pForceLoading )
		{
			if( !ShellBrowserBase.IsVistaOrLater )
				return null;

			int s_Idx = -1;

			// The name column is served from the item text, with no lookup.
			if( pColumnId == SHCOLUMNID.ShellColumnName )
				return Text;

			// The header's index is the same position at which FillSubitems stored the variant
			// value.
			if( ( ShellListView != null ) && ( ShellListView.InternalColumns != null ) && ColumnInfoAvailable && ( m_VariantColumnTexts != null ) )
			{
				RenneBexColumnHeader s_Header = ShellListView.InternalColumns.GetColumnBySHColumnID( pColumnId );
				if( s_Header != null )
					s_Idx = s_Header.Index;
			}

			if( s_Idx >= 0 && m_VariantColumnTexts.Length > s_Idx )
				return m_VariantColumnTexts[s_Idx];
			else
				return base.GetVariantValue( pColumnId, pForceLoading );
		}

		// Properties (6) 

		public ShellListView ShellListView
		{
			// The as cast gives null when the base list is not a ShellListView.
			get { return base.ShellListView as ShellListView; }
		
		}

		internal virtual bool StillExists
		{
			get { return m_StillExists; }
			set { m_StillExists = value; }
		}

		public bool IsFolder
		{
			get { return m_IsFolder; }
		}

		#endregion Properties 

		#region Methods (9) 

		// Private Methods (9) 

		private void workItem_Completed( object obj, GUIWorkItemCompletedEventArgs args )
		{
			// Fills the subitems only while the item is still in a list; clearing the work item
			// afterwards allows a new request to be queued.
			if( this.ListView != null )
				FillSubitems();

			ItemIdListWorkItem = null;
		}
		#endregion Methods 

		#endregion Methods 

	}
}
