/*
 * Represents a drive in a list view, loading its capacity and free space on a worker thread and
 * showing them in subitems. CompleteDetails queues a work item that reloads the item id list and
 * reads the icon index, total capacity and free size. It removes the item from the list when the
 * reload fails (if the DriveList's CheckIfExists is set) or when total capacity is zero. Its
 * completion callback calls FillSubitems(-1) and RefreshCheckState. The ColumnInfoAvailable and
 * DetailsCompleted flags stop repeat loading, and ResetDetailState clears them to force a fresh
 * load.
 */
using System;
using System.Linq;
using System.IO;

using System.Globalization;

using System.Threading;




namespace RenneBex
{
    [Serializable]
    public class DriveListItem : CustomFileListItem
    {
        /// <summary>
        /// Generic folder icon index, shown until the worker replaces it with the drive's own icon.
        /// </summary>
        int m_PreloadedImageIndex = SystemImageList.GetFolderIconNumber( false, SystemImageListSize.SmallIcons );
        long m_BytesTotal;
        long m_BytesAvailable;
        public DriveListItem() { }
        public DriveListItem( string pPath ) : base( pPath ) { Path = pPath; }
        public override string Path
        {
            get { return base.Path; }
            set
            {
                base.Path = value;
                // Keeps the displayed caption equal to the path.
                Text = value;
            }
        }

        public long TotalBytes { get { return m_BytesTotal; } }
        public long AvailableBytes { get { return m_BytesAvailable; } }

        public double AvailablePercent
        {
            get
            {
                // Avoids dividing by zero, so an unloaded or zero-capacity drive shows 0%.
                if ( m_BytesTotal <= 0 )
                    return 0;
                // For example, 25 free of 100 total gives 25.0.
                return ( (double) m_BytesAvailable / (double) m_BytesTotal * 100 );
            }
        }


        /// <summary>
        /// Left empty because the image index is read by the worker in CompleteDetails instead.
        /// </summary>
        protected internal override void AcquireImageIndecesViaThreadPool() { }


        internal void ResetDetailState()
        {

            // Both flags must be cleared, or CompleteDetails returns at its first check.
            ColumnInfoAvailable = false;
            DetailsCompleted = false;
            CompleteDetails();

        }


        public override void CompleteDetails( CysarenBaseShellListView pListView )
        {

            if ( ColumnInfoAvailable || DetailsCompleted )
                return;

            if ( pListView == null )
                return;

            // Before any values arrive, fills the columns with zero sizes and the preloaded icon.
            if ( m_BytesTotal == 0 )
                FillSubitems( -1 );

            // A pending work item means a load is already queued, so none is added twice.
            if ( ItemIdListWorkItem == null )
            {

                GUIWaitCallbackWorkItem workItem =
                    new GUIWaitCallbackWorkItem( this, pListView.EnsureWorkItemTag(), SynchronizationContext.Current,
                    delegate
                    {

                        ItemIdList idl = AbsoluteItemIdList;

                        // This runs on a worker thread, so removal is marshalled to the list's
                        // thread with BeginInvoke, which needs a created handle.
                        if ( !idl.Reload() )
                        {

                            if ( ( pListView as DriveList ).CheckIfExists && pListView.IsHandleCreated )
                                pListView.BeginInvoke( (System.Windows.Forms.MethodInvoker) delegate
                                {

                                    pListView.RemoveItemFromList( this );

                                } );

                            return;

                        }

                        m_PreloadedImageIndex = SystemImageList.GetIndexFromItemIdList( idl, false );

                        idl.GetPropertyValue( SHCOLUMNID.ShellColumnName );

                        // A null value keeps the earlier total, while an unparsable one sets it to
                        // 0.
                        object szString = idl.GetPropertyVariantValue( SHCOLUMNID.ShellColumnVolumeFullCapacity );
                        if ( szString != null )

                            if ( !Int64.TryParse( szString.ToString(), out m_BytesTotal ) )
                                m_BytesTotal = 0;

                        // Zero capacity removes the item, yet the code below still reads the free
                        // size.
                        if ( m_BytesTotal == 0 )
                        {

                            if ( pListView.IsHandleCreated )
                                pListView.BeginInvoke( (System.Windows.Forms.MethodInvoker) delegate
                                {

                                    pListView.RemoveItemFromList( this );

                                } );

                        }

                        szString = idl.GetPropertyVariantValue( SHCOLUMNID.ShellColumnVolumeFreeSize );
                        if ( !( szString == null ) )
                            if ( !Int64.TryParse( szString.ToString(), out m_BytesAvailable ) )
                                m_BytesAvailable = 0;

                        // Only set on the success path, because a failed reload returns before
                        // this line.
                        DetailsCompleted = true;


                    },
                    delegate( object sender, GUIWorkItemCompletedEventArgs e )
                    {

                        System.Windows.Forms.ListView listView = this.ListView;
                        // The item may have left its list view while loading, so filling is then
                        // skipped.
                        if ( listView != null )
                        {

                            FillSubitems( -1 );
                            RefreshCheckState();

                        }

                        // Clearing this lets a later CompleteDetails queue a new load.
                        ItemIdListWorkItem = null;

                    } );

                ItemIdListWorkItem = workItem;

                WorkerThreadPool.Instance.AddWorkItem( workItem );

            }

        }


        internal override void PrepareSubitems( CysarenBaseShellListView pListView )
        {

            // Pads with empty strings up to the shell column count, so that indices 1 to 3 exist
            // before they are written.
            while ( SubItems.Count < pListView.NumShellColumns )
            {

                SubItems.Add( string.Empty );

            }

        }

        internal override void FillSubitems() { CompleteDetails(); }


        internal override void FillSubitems( int columnIndex )
        {

            DriveList driveList = ListView as DriveList;
            // Columns 1 to 3 are written below, so fewer than four columns means nothing is
            // filled.
            if ( driveList == null || driveList.NumShellColumns < 4 )
                return;

            PrepareSubitems( driveList );

            ApplySystemImage( m_PreloadedImageIndex, false );

            SubItems[1].Text = NativeMethods.FormatByteSize( TotalBytes, false );

            SubItems[2].Text = NativeMethods.FormatByteSize( AvailableBytes, false );

            // For example, 25 becomes "25.0%", using the current culture's decimal separator.
            SubItems[3].Text = String.Format( CultureInfo.CurrentCulture, "{0:0.0}%", AvailablePercent );

            // Once set, later CompleteDetails calls return early until ResetDetailState clears it.
            ColumnInfoAvailable = true;

        }


    }
}
