/*
 * Supplies the per-item logic behind a shell list view: each ShellListItem loads its column texts,
 * icon, colours and overlay state through a ShellBrowser built from its item id list. Column texts
 * come from FillSubitems, either directly or from a work item queued by QueueDetailsLoad whose
 * completion handler fills them and clears the pending work item. LoadItemDetails computes the
 * image and state data under a lock on the item and sets DetailsCompleted, so it runs once per
 * item. When the first pass finds icon number 0, it hands a second pass to the list view's UI
 * thread. ParentFolderItem overrides several members so the synthetic parent entry skips column
 * loading.
 */
namespace RenneBex
{
    using System;
    using System.Drawing;
    using System.Threading;
    using System.Windows.Forms;
    using RenneBex.IO;

    /// <summary>
    /// Shell specific implementation of <c>ShellListBaseItem</c>.
    /// </summary>
    public partial class ShellListItem
        : ShellListBaseItem,
        IShellItem
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public ShellListItem( ItemIdList p_ItemIdList, string p_Text, bool p_IsFolder )
            : this( null, p_ItemIdList, p_Text, p_IsFolder )
        {}

        /// <summary>
        /// Gets the ListView property.
        /// </summary>
        public new ShellListView ListView
        {
            get
            {
                // A direct cast, so a base list view of another type throws InvalidCastException,
                // while null passes through unchanged.
                return ( ShellListView )base.ListView;
            }
        }

        public bool CreateFolder( string p_FolderName )
        {
            // The helper call is made only for folders that sit in a list view; the method returns
            // true once that call returns, whatever it did, and false otherwise.
            if ( IsFolder &&
                ( ListView != null ) )
            {
                OleDragHelper.ajv( ShellPathHelper.__nbd7333b06d436e7cae2560e0( this.FullPath, p_FolderName ), ListView.ShowErrorMessages );
                return true;
            }

            return false;
        }

        public DataObject GetDataObject()
        {
            ShellBrowser sb = new ShellBrowser( AbsoluteItemIdList );
            try
            {
                return sb.GetDataObject();
            }
            finally
            {
                // The browser is disposed after the data object is obtained, including when
                // GetDataObject throws.
                if ( sb != null )
                    sb.Dispose();
            }
        }

        internal void RefreshSubitems( bool pResetDetails )
        {
            if ( pResetDetails )
            {
                // Optionally clears detail state before refilling; FillSubitems returns at once
                // while ColumnInfoAvailable is set.
                ResetDetailState();
            }

            FillSubitems();
        }

        internal override void FillSubitems()
        {
            // -1 selects every column instead of a single index.
            FillSubitems( -1 );
        }

        internal void QueueDetailsLoad( bool pVisible )
        {
            if ( ColumnInfoAvailable )
            {
                return;
            }

            // With no owning view or no folder id list there is nothing to build a browser from,
            // so nothing is queued.
            if ( ShellListView == null )
                return;
            if ( ShellListView.FolderIdList == null )
                return;

            // Items not currently visible are filled synchronously rather than through the worker
            // pool.
            if ( pVisible == false )
            {
                FillSubitems();
                return;
            }

            // ItemIdListWorkItem guards against queueing a second work item for the same item;
            // FillSubitemsCompleted clears it.
            if ( ItemIdListWorkItem == null )
            {
                ItemIdList CopyAbsoluteItemIdList = AbsoluteItemIdList;

                // The view's ip() value is passed to the work item with the absolute id list.
                int UserDataNewThumbNailSize = ShellListView.ip();

                // SynchronizationContext.Current captures the calling thread's context;
                // LoadColumnDetails is the worker callback and FillSubitemsCompleted the
                // completion handler.
                DetailsWorkItem workItem = new DetailsWorkItem(
                    CopyAbsoluteItemIdList,
                    UserDataNewThumbNailSize,
                    SynchronizationContext.Current,
                    new WaitCallback( LoadColumnDetails ),
                    new EventHandler< GUIWorkItemCompletedEventArgs >( FillSubitemsCompleted ) );
                ItemIdListWorkItem = workItem;
                WorkerThreadPool.Instance.AddWorkItem( workItem );
            }
        }

        internal override void FillSubitems( int pIndex )
        {
            if ( ColumnInfoAvailable ) return;
            if ( ShellListView == null ) return;
            if ( ShellListView.FolderIdList == null ) return;

            // The browser is addressed by the view's folder id list concatenated with this item's
            // relative id list.
            using ( ShellBrowser sb = new ShellBrowser( ShellListView.FolderIdList.Concat( RelativeItemIdList ) ) )
            {
                if ( ShellListView.ViewState == ViewState.Details ||
                    ShellListView.ViewState == ViewState.Tile )
                {
                    PrepareSubitems( ShellListView );

                    // Column 0 is never filled here because the loop starts at 1. With pIndex 2 on
                    // a five-column view, only i = 2 passes the filter.
                    for ( int i = 1; i < ShellListView.Columns.Count; i++ )
                    {
                        if ( ( pIndex >= 0 ) && ( i != pIndex ) )
                            continue;
                        if ( ShellListView.IsCustomColumn( i ) )
                            continue;

                        // The column's Tag must hold a boxed int, otherwise the unboxing cast
                        // throws.
                        int columnnumber = ( int )ShellListView.Columns[ i ].Tag;
                        // On Vista or later, the column number is mapped to an SHCOLUMNID and the
                        // raw value is stored in VariantColumnTexts at the same column index,
                        // which GetVariantValue later reads.
                        if ( ShellBrowserBase.IsVistaOrLater )
                        {
                            SHCOLUMNID columnid = sb.GetShColumnIdFromColumnNumber( columnnumber );
                            SubItems[ i ].Text = sb.GetColumnText( columnid, false, out VariantColumnTexts[ i ] );
                        }
                        else
                        {
                            SubItems[ i ].Text = sb.GetColumnText( columnnumber, false );
                        }
                    }
                }
            }
            // Set even when the view is neither Details nor Tile, or when only one column was
            // requested, so later fills return early until ColumnInfoAvailable is cleared.
            ColumnInfoAvailable = true;
        }

        /// <summary>
        /// Overridden, removes a subitem.
        /// </summary>
        /// <param name="pPosition">Position to remove.</param>
        protected internal override void RemoveSubItem( int pPosition )
        {
            // Out-of-range positions are ignored silently.
            if ( ( pPosition < 0 ) || ( pPosition > SubItems.Count - 1 ) )
            {
                return;
            }

            SubItems.RemoveAt( pPosition );

            object[] tmp_VariantColumnTexts = VariantColumnTexts;
            // Shifts the variant values after pPosition one slot left, then shrinks the array by
            // one. For length 4 and position 1, entries 2 and 3 move to 1 and 2, and the array
            // becomes length 3.
            for ( int i = pPosition + 1; i < tmp_VariantColumnTexts.Length; i++ )
            {
                tmp_VariantColumnTexts[ i - 1 ] = tmp_VariantColumnTexts[ i ];
            }

            Array.Resize< object >( ref tmp_VariantColumnTexts, tmp_VariantColumnTexts.Length - 1 );
            VariantColumnTexts = tmp_VariantColumnTexts;
        }

        public override void CompleteDetails( CysarenBaseShellListView listView )
        {
            // Passing false lets LoadItemDetails defer a zero-icon item to a second pass.
            LoadItemDetails( listView, AbsoluteItemIdList, false );
        }

        private void CompleteDetails_FillSubitemsCompletedInvokeRequired( CysarenBaseShellListView lv, ItemIdList id_list )
        {
            // maybe called after destruction.
            if ( lv == null )
                return;
            // Skips views without a handle or being disposed, since BeginInvoke and the image
            // updates need a live window.
            if ( lv.IsHandleCreated == false )
                return;
            if ( lv.Disposing )
                return;
            if ( lv.InvokeRequired )
            {
                // BeginInvoke is asynchronous, so the second pass runs later on the UI thread.
                // Passing true stops it from deferring again.
                lv.BeginInvoke( new DetailsDelegate( LoadItemDetails ),
                    new object[] { lv, id_list, true } );
            }
            else
            {
                // Monitor is reentrant, so this direct call on the same thread can take the item
                // lock again.
                LoadItemDetails( lv, id_list, true );
            }
        }

        internal void LoadItemDetails( CysarenBaseShellListView listView,
            ItemIdList id_list,
            bool pFillSubItemsFirst )
        {
            if ( listView == null )
            {
                throw new ArgumentNullException( "listView" );
            }

            if ( id_list != null )
            {
                // A null id_list is allowed and means the browser is built from the view's folder
                // plus the relative id list.
                if ( id_list.IsInvalid )
                {
                    return;
                }
            }

            ShellListItem this_protected = this;
            bool locked = false;
            try
            {
                // The ref overload sets locked only once the lock is held, so the finally block
                // exits only a lock actually taken.
                Monitor.Enter( this_protected, ref locked );

                // Details are computed at most once per item, because DetailsCompleted is set only
                // after ApplyDetailsOnListView succeeds.
                if ( DetailsCompleted != false )
                {
                    return;
                }

                ShellListView theShellListView = listView as ShellListView;
                if ( theShellListView == null )
                {
                    return;
                }

                ShellListBaseItem.ac ImageData = default( ShellListBaseItem.ac );

                bool IsParentFolder = this is ParentFolderItem;

                using ( ShellBrowser sb = new ShellBrowser() )
                {
                    if ( id_list == null )
                    {
                        sb.FolderIdList = theShellListView.FolderIdList;
                        sb.ItemIdList = m_RelativeItemIdList;
                    }
                    else
                    {
                        sb.AbsoluteItemIdList = id_list;
                    }

                    int iIcon = sb.IconNumber;
                    // Icon number 0 on the first pass returns without setting DetailsCompleted, so
                    // the deferred pass will run. On the second pass, icon 0 is used as it stands.
                    if ( iIcon == 0 )
                    {
                        if ( pFillSubItemsFirst == false )
                        {
                            CompleteDetails_FillSubitemsCompletedInvokeRequired( listView, id_list );
                            return;
                        }
                    }

                    ImageList dstIml = theShellListView.io();
                    SystemImageListHelper src_iml = theShellListView.m_LargeImages;

                    // Thumbnail view renders the icon as a bitmap sized to the destination image
                    // list, with the view's border colour.
                    if ( ( theShellListView.ViewState == ViewState.Thumbnails ) &&
                        ( IsParentFolder == false ) )
                    {
                        using ( Bitmap icon2 = src_iml.GetIconAsBitmap(
                            iIcon,
                            dstIml.ImageSize,
                            theShellListView.ThumbnailBorderColor,
                            theShellListView.ViewState == ViewState.ExtraLargeIcons ) )
                        {
                            ImageData.lj = -1;
                            InvokeSetThumbnailImage( dstIml, icon2, sb );
                        }
                    }
                    else if ( IsParentFolder == false )
                    {
                        ImageData.lj = iIcon;
                    }

                    if ( IsParentFolder )
                    {
                        // Stays -1 when the parent's thumbnail is set through
                        // InvokeSetThumbnailImage.
                        int fallbackImageIndex = -1;

                        if ( theShellListView.ViewState == ViewState.Thumbnails )
                        {
                            using ( Bitmap icon2 = src_iml.GetIconAsBitmap(
                                SystemImageList.GetFolderIconNumber( false, SystemImageListSize.Large ),
                                dstIml.ImageSize,
                                theShellListView.ThumbnailBorderColor,
                                theShellListView.ViewState == ViewState.ExtraLargeIcons ) )
                            {
                                // If the browser can move to the parent, its thumbnail is set from
                                // the rendered bitmap; otherwise the bitmap is added to the image
                                // list and its new index is used.
                                if ( sb.SelectParent() )
                                    InvokeSetThumbnailImage( dstIml, icon2, sb );
                                else
                                    fallbackImageIndex = dstIml.Images.Add( icon2, Color.Transparent );
                            }
                        }
                        else
                            fallbackImageIndex = SystemImageList.GetFolderIconNumber( false, SystemImageListSize.Small );

                        // Only a positive index replaces lj, so both -1 and 0 leave lj at its
                        // earlier value.
                        if ( fallbackImageIndex > 0 )
                        {
                            ImageData.lj = fallbackImageIndex;
                        }
                    }
                    else
                    {
                        if ( theShellListView.CheckBoxes )
                        {
                            // Check state is refreshed on the UI thread, marshalled through
                            // BeginInvoke when called from another thread.
                            if ( theShellListView.InvokeRequired )
                            {
                                theShellListView.BeginInvoke(
                                    new MethodInvoker( RefreshCheckStateCallback ) );
                            }
                            else
                            {
                                RefreshCheckState();
                            }
                        }

                        if ( sb.IsCompressed() != false )
                        {
                            // Color.Empty disables the compressed colour. Because the encrypted
                            // check runs afterwards, an item that is both gets the encrypted
                            // colour.
                            if ( theShellListView.ShowColorCompressed != Color.Empty )
                            {
                                base.ForeColor = theShellListView.ShowColorCompressed;
                            }
                        }

                        if ( sb.IsEncrypted() != false )
                        {
                            if ( theShellListView.ShowColorEncrypted != Color.Empty )
                            {
                                base.ForeColor = theShellListView.ShowColorEncrypted;
                            }
                        }

                        // Either a ghosted or a hidden attribute sets ll.
                        if ( sb.HasAttributes( SFGAOF.GHOSTED | SFGAOF.HIDDEN ) != false )
                        {
                            ImageData.ll = true;
                        }

                        // lk stays -1 unless overlay icons are enabled on the view.
                        ImageData.lk = -1;
                        if ( this.ShellListView.ShowOverlayIcons )
                        {
                            ImageData.lk = sb.GetOverlayIndex();
                        }
                    }
                }

                ApplyDetailsOnListView( listView, ImageData );

                DetailsCompleted = true;
            }
            finally
            {
                if ( locked )
                {
                    Monitor.Exit( this_protected );
                }
            }
        }

        internal override void GetItemPidls()
        {
            // Builds the absolute id list lazily and only once; it stays null while the item has
            // no list view.
            if ( m_AbsoluteItemIdList == null )
            {
                if ( ListView != null )
                {
                    m_AbsoluteItemIdList = ListView.FolderIdList.Concat( m_RelativeItemIdList );
                }
            }
        }

        public bool IsParentFolderItem
        {
            get
            {
                return ( this is ParentFolderItem );
            }
        }

        /// <summary>
        /// Overridden. Gets the variant value.
        /// </summary>
        /// <param name="pColumnId">Column ID to retrieve information about.</param>
        /// <param name="pForceLoading">If <c>true</c>, force value to be retrieved.</param>
        /// <returns>the variant value, may also be <c>null</c>.</returns>
        public override object GetVariantValue( SHCOLUMNID pColumnId, bool pForceLoading )
        {
            // Before Vista no variant values are stored, so null is returned.
            if ( ShellBrowserBase.IsVistaOrLater == false )
            {
                return null;
            }

            // The name column is answered from the item text without needing loaded column data.
            if ( pColumnId == SHCOLUMNID.ShellColumnName )
            {
                return this.Text;
            }

            if ( ( ShellListView != null ) &&
                ( ShellListView.InternalColumns != null ) &&
                ( ColumnInfoAvailable ) &&
                ( m_VariantColumnTexts != null ) )
            {
                int index = -1;
                RenneBexColumnHeader theColumn = ShellListView.InternalColumns.GetColumnBySHColumnID( pColumnId );

                if ( theColumn != null )
                {
                    index = theColumn.Index;
                }

                // The column's view index is also its slot in m_VariantColumnTexts, as
                // FillSubitems stores them. A missing column gives index -1 and falls through to
                // the base implementation.
                if ( ( 0 <= index ) &&
                    ( index < m_VariantColumnTexts.Length ) )
                {
                    return m_VariantColumnTexts[ index ];
                }
            }

            return base.GetVariantValue( pColumnId, pForceLoading );
        }

        /// <summary>
        /// Gets the item's ListView.
        /// </summary>
        public ShellListView ShellListView
        {
            get
            {
                // Unlike ListView, this uses an as-cast, so it yields null instead of throwing
                // when the base view is another type.
                return base.ShellListView as ShellListView;
            }
        }

        /// <summary>
        /// Virtual so ParentFolderItem can always report true.
        /// </summary>
        internal virtual bool StillExists
        {
            get
            {
                return m_StillExists;
            }

            set
            {
                m_StillExists = value;
            }
        }

        /// <summary>
        /// True if this ShellListItem represents a folder
        /// </summary>
        public bool IsFolder
        {
            get
            {
                return m_IsFolder;
            }
        }

        private void FillSubitemsCompleted( object sender, GUIWorkItemCompletedEventArgs e )
        {
            // Subitems are filled only if the item still belongs to a ShellListView when the work
            // item completes.
            ShellListView shlvw = ListView as ShellListView;
            if ( shlvw != null )
            {
                FillSubitems();
            }

            // Cleared in every case, so QueueDetailsLoad can queue again if column info is still
            // unavailable.
            ItemIdListWorkItem = null;
        }

        private void RefreshCheckStateCallback()
        {
            RefreshCheckState();
        }

        private static void LoadColumnDetails( object state )
        {
            // Runs on a worker thread; any state that is not a valid ItemIdList is ignored.
            ItemIdList idList = state as ItemIdList;
            if ( ItemIdList.IsNullOrInvalid( idList ) )
            {
                return;
            }

            // The same member of the id list is called for the name, size and volume free size
            // columns, in that order.
            idList.__n258cf5fc0db750e348b7ab62( SHCOLUMNID.ShellColumnName );
            idList.__n258cf5fc0db750e348b7ab62( SHCOLUMNID.ShellColumnSize );
            idList.__n258cf5fc0db750e348b7ab62( SHCOLUMNID.ShellColumnVolumeFreeSize );
        }
    }

    public class AddItemEventArgs
        : AddItemEventArgsBase< ShellListItem >
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public AddItemEventArgs( ShellListItem aItem )
            : base( aItem )
        {}
    }

    internal class ParentFolderItem
    : ShellListItem
    {
        /// <summary>
        /// Built with the empty id list, text from Resources.arr() and the folder flag set.
        /// </summary>
        public ParentFolderItem() :
            base(
                ItemIdList.EmptyIdList,
                Resources.arr(),
                true )
        {}

        /// <summary>
        /// Overridden, to return true
        /// </summary>
        public override bool ColumnInfoAvailable
        {
            get
            {
                // Always true, so FillSubitems and QueueDetailsLoad return immediately for the
                // parent entry.
                return true;
            }
        }

        internal override bool StillExists { get { return true; } }

        /// <summary>
        /// Overriden. Gets always <c>null</c>.
        /// </summary>
        /// <param name="pColumnId">Identifies the column to retrieve</param>
        /// <param name="pForceLoading">ignored; not relevant.</param>
        /// <returns>Always <c>null</c>.</returns>
        public override object GetVariantValue( SHCOLUMNID pColumnId, bool pForceLoading )
        {
            // Returns null even for the name column, bypassing the base class lookup.
            return null;
        }
    }
}
