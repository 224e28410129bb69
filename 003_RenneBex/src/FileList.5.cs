using System;
using System.IO;
using System.Windows.Forms;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.CompilerServices;

namespace RenneBex
{
	#region Documentation
	/// <summary>
	/// The Filelist can be used to display results of a file search. 
	/// </summary>
	/// <example>
	/// The following example shows a simple application on how to search for files on the complete system if a component of the FileList type is available in a Windows Form.
	/// <code>
	/// using System;
	/// using System.Diagnostics;
	/// using System.Windows.Forms;
	/// using System.Drawing;
	/// 
	/// using RenneBex;
	/// 
	/// namespace ShellBrowserSample.Filelist
	/// {
	///     public class Form1 : System.Windows.Forms.Form
	///     {
	///			FileList fileList1;
	///				
	///         public Form1()
	///         {
	///             InitializeComponent();
	///
	///				 fileList1.Search("c:\\");
	/// 		}
	/// }
	/// </code>
	/// </example>
	#endregion
	[ToolboxBitmap(typeof(Resfinder), "RenneBex.Resources.RenneBexFileList16.gif"),
	Description("Use the Filelist if you want to search for files or folders within a specific path. You can also display several files residing in different folders, and allow the user to use drag&drop operations to manage the files.")]
	[System.ComponentModel.ToolboxItem(true)]
	public partial class FileList : CustomFileList<FileListItem>, IFileMatcher
	{
		#region ViewState

		/// <summary>
		/// Gets or sets how items are displayed in the ShellListView control.
		/// </summary>
		[Browsable(true), Description("Gets or sets how items are displayed in the ShellListView control."), Category("ShellBrowser")]
		[DefaultValue( ViewState.Details )]
		public new ViewState ViewState
		{
			get
			{
				return base.ViewState;
			}
			set
			{
				// Changing the view resets item details, so setting the same value returns early
				// to avoid that work.
				if( base.ViewState == value )
					return;
				
				base.ViewState = value;

				// Details loaded for the old view are dropped so they are loaded again for the new
				// view.
				ResetItemDetails();
			}
		}
	
		#endregion

		#region SearchOptions

		/// <summary>
		/// Gets or sets the search options.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content), Category("ShellBrowser")]
		[Description("The SearchOptions are used to set different options before calling the Search method.")]
		public SearchOptions SearchOptions
		{
			get
			{
				return this.m_State.Options;
			}
			set
			{
				if( value == null )
					throw new ArgumentNullException( "value", "SearchOptions cannot be null" );

				// Null is rejected above, so the options held in the state are never null.
				this.m_State.Options = value as SearchOptions;
			}
		}
	
		#endregion

		#region CountFolders

		/// <summary>
		/// Gets or sets whether folders are counted in the number of files.
		/// </summary>
		/// <remarks>
		/// This property is superfluous and provided for library compatibility only.
		/// </remarks>
		[Browsable(false), Description("Attribute is deprecated.")]
		[System.ComponentModel.DefaultValue( false )]
		[Obsolete( "Not supported anymore." )]
		public bool CountFolders 
		{
			get
			{
				return false;
			}
			set
			{
				// nothing to set
			}
		}
	
		#endregion

		#region FileCount

		/// <summary>
		/// Contains the current number of files.
		/// </summary>
		[Description("This property returns the number of files in the FileList. If the FileList contains folders the files in those particular folders are also counted.")]
		[Category("ShellBrowser")]
		public int TotalFileCount
		{
			get
			{
				return this.Items.Count;
			}
		}
	
		#endregion

		#region FileSize

		/// <summary>
		/// Contains the current filesize of contained files.
		/// </summary>
		[Description("This property returns the size of all files in the FileList. If the FileList contains folders, the foldersize is determined recursively.")]
		[Category("ShellBrowser")]
		public long TotalFileSize
		{
			get
			{
                long filesize = 0;
                foreach( FileListItem item in this.Items )
                {
                    filesize += (item as FileListItem).FileSize;
                }
                return filesize;
			}
		}
	
		#endregion

		#region InFolderColumnIndex

		/// <summary>
		/// Gets the zero-based index of the Column that is showing the parent folder.
		/// </summary>
		[Browsable(false)]
		public long InFolderColumnIndex 
		{
			get 
			{ 
				return this.m_State.InFolderColumnIndex;
			}
		}

		#endregion

		#region Public Methods

		#region AddRange( IEnumerable<FileSearcher.FoundItem> pColToAdd )

        /// <summary>
        /// Convenience method for initializng the ListView with a collection of found items.
        /// </summary>
        /// <param name="pColToAdd">The items found by the searcher.</param>
        internal List< FileListItem > AddRange( IEnumerable< FileSearcher.FoundItem > pColToAdd )
		{
            List< FileListItem > tempList = new List< FileListItem >();

			foreach( FileSearcher.FoundItem foundItem in pColToAdd )
			{
				// we don't call Add(...) because it would fire the EventCollectionChanged() which would make the filelist re-draw everytime 
				// the matchcount is increased by one, and that is not wanted :/ 
                CustomFileListItem _addedItem = this.AddPathToTempList( foundItem.Path, null, false, false, tempList );

                _addedItem.IsFolder = foundItem.IsFolder;
                
                ( _addedItem as FileListItem ).FileSize = foundItem.FileSize;
			}

            this.Items.AddRange( tempList.ToArray() );

            // Raised once after the whole batch is in the list.
            OnItemListChanged();
            return tempList;
		}

		#endregion

		#region GetSelectedItemCollectionType

		/// <summary>
		/// Gets the type of the collection holding the selected items.
		/// </summary>
		protected override Type GetSelectedItemCollectionType()
		{
			return typeof(CysarenBaseShellListView.ShellListViewSelectedItemCollection<FileListItem>);
		}

		#endregion

		#region FileList()

		/// <summary>
		/// Constructor of the FileList class.
		/// </summary>
		public FileList()
		{
			m_State = new ShowOptionEventArgs.FileListState();
			m_State.InFolderColumnIndex = 1;
			m_State.Folder = (IShellFolder)ShellApi.Desktop;

			this.SearchOptions = new SearchOptions();
			HeaderRightClick += new SystemListView.HeaderRightClickHandler(DisplayHeaderContextMenu);

			this.ShellChangeNotifier.Change += new EventHandler<ChangeNotificationEventArgs>( this.OnNotificationReceived );

			this.ShellChangeNotifier.EventFilter = NotificationEvents.FileChange | NotificationEvents.FileCreate | NotificationEvents.FileDelete | NotificationEvents.FileRename | NotificationEvents.DriveAdd | NotificationEvents.DriveRemove | NotificationEvents.ShellDriveAdd | NotificationEvents.FolderCreate | NotificationEvents.FolderDelete | NotificationEvents.FolderRename | NotificationEvents.FolderUpdate;

			AutomaticRefresh = true;

			this.ItemSelectionChanged += new ListViewItemSelectionChangedEventHandler( FileList_LVW_ItemSelectionChanged );

			this.m_Initialized = true;
		}

        #endregion

        #region LVW_Event_Handlers

		/// <summary>
		/// Reports the selected file to the connected controls.
		/// </summary>
		internal override void FileList_LVW_ItemSelectionChanged( object sender, ListViewItemSelectionChangedEventArgs e )
		{
			base.FileList_LVW_ItemSelectionChanged( sender, e );

			if( this.ShellControlConnector == null )
				return;

			if( this.SelectedItems.Count == 0 )
			{
				// An empty selection is reported as null so connected controls can clear what they
				// show.
				this.ShellControlConnector.SelectedFileChanged( this, null );
			}
			else // we exclude multi-select since we cannot handle that with Preview Handlers in Vista or beyond
			if( this.SelectedItems.Count == 1  )
			{
				ListViewItem _firstItem = this.SelectedItems[ 0 ];

				// Only a single selection is reported, and only with a valid ID list; with two or
				// more selected items the connector is not told anything.
				if( ! ((ShellListBaseItem)_firstItem).AbsoluteItemIdList.IsInvalid )
				{
					// if the item is invalid, we don't want to report it
					this.ShellControlConnector.SelectedFileChanged( this, ((ShellListBaseItem)_firstItem).AbsoluteItemIdList );
				}
			}
		}

        #endregion

        #region OnDispose( bool disposing )
                   
		protected override void Dispose( bool disposing )
		{
			// The running search is cancelled before disposal so the worker does not report into a
			// disposed control.
			if( this.m_State.Searcher != null )
				this.m_State.Searcher.Cancel();

			base.Dispose( disposing );
		}

		#endregion

		#region Compare

		/// <summary>
		/// Included for the IComparer interface.
		/// Compare two LIST_ITEM objects, and return the relationship between them.
		/// </summary>
		/// <param name="x">First LIST_ITEM object to compare.</param>
		/// <param name="y">Second LIST_ITEM object to compare.</param>
		/// <returns>-1 (x less than y), 0 (x equal to y), 1 (x greater than y) for ascending sort order; the opposite for descending sort order.</returns>
		[Description("Compare two LIST_ITEM objects with their ItemIdList with each other. User added columns will be compared by the Text property of the ShellListItems.")]
		public override int Compare( object x, object y )
		{
			int _sortColumn = SortColumn;

			// A negative column means no sorting; an index past the last column is treated the
			// same way so a stale SortColumn does not throw.
			if( _sortColumn < 0 ) // there is no automatatic sorting
				return 0;
			
			if( _sortColumn > Columns.Count - 1 ) // does our table know the column at the SortColumn-index?
				return 0;

			FileListItem left = x as FileListItem;
			FileListItem right = y as FileListItem;

			if( !( left is FileListItem ) )
				return 0;

			if( !( right is FileListItem ) )
				return 0;

			// determine the Sorting direction: ascending or descending
	
			int _sortDirection = ( Sorting == SortOrder.Ascending )?1:-1;

			int _compareResult = 0;

			// if we use the NAME or SIZE columns, we have to ensure to sort folders and files seperately

			if( this.SortColumnShellID.Equals( SHCOLUMNID.ShellColumnParentFolder ) )
			{
				// Compare the two items based on their parent folder path
				_compareResult = _sortDirection * string.Compare( left.ParentPath, right.ParentPath, StringComparison.OrdinalIgnoreCase );

				if( _compareResult != 0 )
					return _compareResult;

				// Within the same parent folder, folders come before files whatever the sort
				// direction, because this result is not multiplied by the direction.
				if( left.IsFolder ^ right.IsFolder )
				{
					if( left.IsFolder )  //but if they are different, the FOLDER always comes first			
						return -1;
					else
					   return 1;
				}

				// Items of the same kind in the same folder fall back to the full path.
				return _sortDirection * string.Compare( left.Path, right.Path, StringComparison.OrdinalIgnoreCase );
			}

			if( this.SortColumnShellID.Equals( SHCOLUMNID.ShellColumnName ) )
			{
				// if isFolder != isFolder2 -> compare these things..
				if( left.IsFolder ^ right.IsFolder )
				{
					if( left.IsFolder )  //but if they are different, the FOLDER always comes first			
						return -1;
					else
					   return 1;
				}

				return _sortDirection * string.Compare( RenneBex.IO.Path.GetFileName( left.Path ), RenneBex.IO.Path.GetFileName( right.Path ), StringComparison.OrdinalIgnoreCase );
			}

			// Size sorting is used only when both cached sizes are known (zero or more); otherwise
			// the comparison falls through to the later branches.
			if( this.SortColumnShellID.Equals( SHCOLUMNID.ShellColumnSize ) && left.CachedSize >= 0 && right.CachedSize >= 0 )
			{
				// both sizes have been retrieved, so we compare the file size
				_compareResult = left.CachedSize.CompareTo( right.CachedSize );

				// Equal sizes are ordered folders first, then by path, so the order is stable; the
				// whole result is then flipped for descending order, so here folders come last
				// when descending.
				if( _compareResult == 0 )
				{
					if( left.IsFolder ^ right.IsFolder )
					{
						//but if they are different, the FOLDER always comes first
						_compareResult = left.IsFolder ? -1 : 1;
					}
					else
						_compareResult = string.Compare( left.Path, right.Path, StringComparison.OrdinalIgnoreCase );
				}

				return _sortDirection * _compareResult;
			}

			if( this.SortColumnShellID.Equals( SHCOLUMNID.ShellColumnElementType ) || this.SortColumnShellID.Equals( SHCOLUMNID.ShellColumnType ) )
			{
				return _sortDirection * string.Compare( SystemImageListHelper.GetFileType( RenneBex.IO.Path.GetExtension( left.Path ), left.IsFolder ),
														SystemImageListHelper.GetFileType( RenneBex.IO.Path.GetExtension( right.Path ), right.IsFolder ) );
			}

			// On Vista or later, shell columns compare through their variant values; custom
			// columns go on to CustomCompare.
			if( RenneBex.ShellBrowser.IsVistaOrLater && !IsCustomColumn( _sortColumn ) )
			{
				var _var1 = left.GetVariantValue( SortColumnShellID, true );
				var _var2 = right.GetVariantValue( SortColumnShellID, true );

				return _sortDirection * ShellApi.NativeMethods.VariantCompare( ref _var1, ref _var2 );
			}

			// Details are loaded only for items with a valid ID list, because others cannot supply
			// shell data.
			if( !left.AbsoluteItemIdList.IsInvalid && !right.AbsoluteItemIdList.IsInvalid )
			{
				left.EnsureDetails();
				right.EnsureDetails();
			}

			return CustomCompare( left, right, _sortDirection );
		}
	
		#endregion

		#region Add( String pPath, bool pChecked )

		/// <summary>
		/// Adds a new file item to the list.
		/// </summary>
		/// <param name="pPath">The path to the file.</param>
		/// <param name="pChecked">Whether the item is checked or not.</param>
		/// <returns>The <see cref="FileListItem"/> added.</returns>
		public FileListItem Add( string pPath, bool pChecked )
		{
			CustomFileListItem _fileListItem = this.Add( pPath, pChecked, false );
			
			if( this.ShellControlConnector != null )
			{
				if( this.CheckBoxes )
				{
					// Only when a connector is attached and checkboxes are shown is the new item's
					// path passed to CheckBoxHit.
					this.CheckBoxHit( ( _fileListItem as FileListItem ).Path );
				}
			}

			return ( _fileListItem as FileListItem );
		}

		#endregion

		#region OnDrawItem

		/// <summary>
		/// Raises the DrawItem event.
		/// </summary>
		/// <param name="e">A DrawListViewItemEventArgs that contains the event data.</param>
		protected override void OnDrawItem(DrawListViewItemEventArgs e)
		{
			e.DrawDefault = true; // let the system draw the item
			base.OnDrawItem(e);
		}

		#endregion

		#region SearchCancel

		/// <summary>
		/// Cancels the current background operation.
		/// </summary>
		public void SearchCancel()
		{
			if( this.m_State.Searcher != null )
			{
				this.m_State.Searcher.Cancel();
			}
		}

		#endregion

		#region Search( String pPath )

		/// <exclude/>
		public void Search( string pPath )
		{
			Search( pPath, false );
		}

		#endregion

		#region Search( String pPath, bool pEstimate )

		/// <exclude/>
		public void Search( string pPath, bool pEstimate  )
		{
			// The single path overload throws for a missing folder, unlike the array overload,
			// which by default skips it.
			if( !RenneBex.IO.Directory.Exists( pPath ) )
				throw new ArgumentException( "No valid, existing directory passed as p_Path parameter" );

			this.Search( new string[] { pPath }, pEstimate );
		}

		#endregion

		#region Search( String[] pPaths )

		/// <summary>
		/// Take over the passed paths and start the search threads with those paths.
		/// </summary>
		/// <param name="pPaths">The paths that should be observed.</param>
		public void Search( string[] pPaths )
		{
			this.Search( pPaths, false );
		}

		#endregion

		#region Search( String[] pPaths, bool pEstimate )

		/// <summary>
		/// Take over the passed paths and start the search threads with those paths.
		/// </summary>
		/// <param name="pPaths">The paths that should be observed.</param>
		/// <param name="pEstimate">Whether to calculate folder size estimatedly.</param>
		public void Search( string[] pPaths, bool pEstimate )
		{
			this.Search( pPaths, pEstimate, false );
		}

		#endregion

		#region Search( String[] pPaths, bool pEstimate, bool pThrowExceptionOnInvalidPath)

		/// <summary>
		/// Take over the passed paths and start the search threads with those paths.
		/// </summary>
		/// <param name="pPaths">The paths that should be observed.</param>
		/// <param name="pEstimate">Whether to calculate folder size estimatedly.</param>
		/// <param name="pThrowExceptionOnInvalidPath">Whether to continue loading with a valid path or throw an exception.</param>
		/// <exception cref="ArgumentException">pPaths contains one or more paths, that are not valid</exception>
		public void Search( string[] pPaths, bool pEstimate, bool pThrowExceptionOnInvalidPath )
		{
			// validate all paths

			// filter out all paths that are not valid
			List<string> _validPaths = new List<string>();

			foreach( string _path in pPaths )
			{
				if( !RenneBex.IO.Directory.Exists( _path ) )
				{
					if( pThrowExceptionOnInvalidPath )
					{
						throw new ArgumentException( "No valid, existing directory passed as p_Paths parameter" );
					}

					// otherwise silently ignore this path
				}
				else
					_validPaths.Add( _path );
			}

			// Invalid paths are dropped before the notifier and the searcher see the list, so both
			// watch and search exactly the same folders; if every path is invalid, both get an
			// empty set.
			pPaths = _validPaths.ToArray();

            // The watched directories are replaced, not merged, so a new search stops change
            // tracking for the folders of the previous one.
            this.ShellChangeNotifier.Directories.Clear();

            foreach( string _path in pPaths )
            {
                this.ShellChangeNotifier.Directories.Add( _path );
            }

            // Recursion of the watcher follows the current search option, so it must be set before
            // the search starts to keep the list current below the searched folders.
            this.ShellChangeNotifier.Recursive = this.SearchOptions.RecursiveSearch;

			// The constructor already subscribed OnNotificationReceived. It is detached before being
			// attached again, so a change notification reaches the handler once however often Search runs.
			this.ShellChangeNotifier.Change -= new EventHandler<ChangeNotificationEventArgs>( this.OnNotificationReceived );
			this.ShellChangeNotifier.Change += new EventHandler<ChangeNotificationEventArgs>( this.OnNotificationReceived );

			BackgroundWorker _backgroundWorker = new BackgroundWorker();
				_backgroundWorker.WorkerReportsProgress = true;
				_backgroundWorker.WorkerSupportsCancellation = true;

			_backgroundWorker.ProgressChanged += new ProgressChangedEventHandler( this.OnWorkerProgressChanged );
			_backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler( this.OnWorkerCompleted );

			// The last argument is 2 when pEstimate is true and 0 otherwise; the searcher reports
			// back through this worker's ProgressChanged and RunWorkerCompleted events, which
			// arrive on the UI thread.
			this.m_State.Searcher = new FileSearcher( this.m_State.Options, pPaths, _backgroundWorker, this, ( byte )( pEstimate ? 2 : 0 ) );

			// handle exceptions that occurred during the search process Task
			this.m_State.Searcher.SearchExceptionOccurred += new EventHandler<SearchExceptionEventArgs>( this.OnSearchExceptionOccurred );

			this.m_State.Searcher.Start();
		}

        #endregion

		#region private void OnSearchExceptionOccurred( ... )
		/// <summary>
		/// Internal event reflector for the public SearchExceptionOccurred event. Occurs on invidual path examination exceptions.
		/// </summary>
		private void OnSearchExceptionOccurred( object pSender, SearchExceptionEventArgs e )
		{
			if( this.m_State.SearchExceptionHandler != null )
				this.m_State.SearchExceptionHandler.Invoke( pSender, e );
		}
		#endregion

		#region Overrides for LabelEdit

		/// <summary>
		/// Overrides <see cref="ListView.OnBeforeLabelEdit"/>
		/// </summary>
		/// <param name="e"></param>
		protected override void OnBeforeLabelEdit(LabelEditEventArgs e)
		{
			base.IsLabelEditing = true;
			base.OnBeforeLabelEdit(e);
		}

		/// <summary>
		/// Overrides <see cref="ListView.OnAfterLabelEdit"/>
		/// </summary>
		/// <param name="e"></param>
		protected override void OnAfterLabelEdit(LabelEditEventArgs e)
		{
			base.IsLabelEditing = false;
			base.OnAfterLabelEdit(e);
		}
	
		#endregion

		#region OnNotificationReceived
		/// <summary>
		/// Method called when one of the observed files changed on the file system.
		/// </summary>
		internal void OnNotificationReceived( object sender, ChangeNotificationEventArgs evt )
		{
			// No action on automatic refresh when
			// .. LabelEdit
			// .. the list holds too many items
			if( base.IsLabelEditing || this.Items.Count >= this.m_AutoRefreshItemLimit )
				return;

			FileList _fileList = this;

			// Create, delete and rename events for folders are ignored when only files are
			// searched; FolderUpdate is not in this mask and still goes through.
			if( ( ( NotificationEvents.FolderCreate | NotificationEvents.FolderDelete | NotificationEvents.FolderRename ) & evt.Event ) != 0 && this.m_State.Options.FilesOnly )
			{// a folder changed, but we are not interested in folders
				return;
			}

			switch( evt.Event )
			{
				case NotificationEvents.FileDelete:
				{
					Remove( evt.Path1 );
					break;
				}
				case NotificationEvents.FolderDelete:
				case NotificationEvents.FolderUpdate:
				{
					// we gotta verify all child items accordingly
					foreach( FileListItem _item in this.Items )
					{
						if( _item.IsVerificationPending )
							continue;

						// Every item below the changed folder is queued for an existence check;
						// items already pending are skipped above so one item is never queued
						// twice.
						if( PathCollection.IsSubPathOf(evt.Path1,_item.FullPath) )
						{
							// The flag is set before the work item is queued so a second
							// notification arriving meanwhile does not queue the same item again.
							_item.IsVerificationPending = true;
							
							WorkerThreadPool.Instance.AddWorkItem( new CysarenPathExistsWorkItem( _item, this, this.PathExistsCallback ) );
						}
					}
					break;
				}
				case NotificationEvents.FileRename:
				case NotificationEvents.FolderRename:
				{
					// A rename only matters when the old path was listed; if Remove finds nothing,
					// the new name is not added either.
					if( Remove( evt.Path1 ) == null )
						return;

					// We validate the path if it conforms to the search before adding it
					if( !_fileList.FileMatches( this.m_State.Options, evt.Path2 ) )
					{//Search fails
						return;
					}

					Add( evt.Path2 );

					break;
				}
				default:
					break;
			}
		}

		#endregion

		#region RaiseSizeOrCountRefreshed

		internal void RaiseSizeOrCountRefreshed()
		{
			if( this.m_State.SizeOrCountRefreshedHandler != null )
				this.m_State.SizeOrCountRefreshedHandler( this, new System.EventArgs() );
		}
		#endregion

		#region OnWorkerProgressChanged

		/// <summary>
		/// The background worker thread has reported items in its progress.
		/// This method to inserts retrieved items into the list view.
		/// </summary>
		internal void OnWorkerProgressChanged( object sender, ProgressChangedEventArgs e )
		{
			SearchProgressChangedEventArgs _eventArgs = e.UserState as SearchProgressChangedEventArgs;

			// Items are only taken from the searcher when the report says there are matches; the
			// progress event is raised in either case.
			if( _eventArgs.MatchCount > 0 )
			{
				// Begin/EndUpdate around the bulk dequeue keep the control from repainting once
				// per added item.
				this.BeginUpdate();

				this.m_State.Searcher.DequeueAllFilesAvailableTo( this );

				this.EndUpdate();
			}

			// whatever, always call the event.
			OnSearchProgressChanged( _eventArgs );
		}

		#endregion

		#region OnWorkerCompleted

		/// <summary>
		/// The background worker thread has finished.
		/// This method inserts the remaining items into the list view and raises the SearchCompleted event.
		/// </summary>
		internal void OnWorkerCompleted( object sender, RunWorkerCompletedEventArgs e )
		{
			object eventArgs = null;

			// An error takes precedence over cancellation; the completed event carries the
			// exception in that case.
			if( e.Error != null )
				eventArgs = new SearchCompletedEventArgs( e.Error );
			else if( e.Cancelled )
			{
				eventArgs = new SearchCompletedEventArgs( e.Cancelled );

				// On cancel, the queued results are discarded instead of shown, so a cancelled
				// search leaves only what was already dequeued.
				this.m_State.Searcher.ClearQueueOfFoundFiles();
			}
			else
			{
				// On success the remaining queued items are added before SearchCompleted is
				// raised, so handlers see the full result.
				this.m_State.Searcher.DequeueAllFilesAvailableTo( this );

				eventArgs = new SearchCompletedEventArgs();
			}

			OnSearchCompleted((SearchCompletedEventArgs)eventArgs);
		}

		#endregion
	
		#region FileMatches

		/// <summary>
		/// <see cref="IFileMatcher.FileMatches"/>
		/// </summary>
		public virtual bool FileMatches(	SearchOptions p_SearchOptions,
											string filename)
		{
			if( p_SearchOptions == null )
				throw new ArgumentNullException( "p_SearchOptions" );

			var eventArgs = new FileMatchEventArgs( filename );

			bool _success = true;
			try
			{
				WIN32_FIND_DATA? _findData = p_SearchOptions.FindData;

				if( _findData.HasValue )
				{
					// in order of probability and performance, check..

					WIN32_FIND_DATA findData = _findData.Value;

					// Attribute bits are tested on the find data already at hand, which avoids
					// another file system call per file.
					bool isFolder = ( (int)findData.dwFileAttributes & (int)FileAttributes.Directory ) > 0;
					bool isHidden = ( (int)findData.dwFileAttributes & (int)FileAttributes.Hidden ) > 0;

					if( p_SearchOptions.FilesOnly && isFolder )
					{
						_success = false;
					}
					else
					{
						// A folder excluded by FilesOnly fails here; otherwise hidden items pass
						// only when IncludeHidden is set.
						_success = p_SearchOptions.IncludeHidden || !isHidden;
					}

					// Date checks run only while the item still matches, from cheapest to most
					// expensive, and each null interval means no limit.
					if( _success && p_SearchOptions.CreationInterval != null )
					{
						DateTime timeCreated = ShellApi.FiletimeToDateTime( findData.ftCreationTime );
						
						_success = this.m_State.Options.CreationInterval.IsInInterval( timeCreated );
					}

					if( _success && p_SearchOptions.AccessInterval != null )
					{
						DateTime timeLastAccess = ShellApi.FiletimeToDateTime( findData.ftLastAccessTime );

						_success = this.m_State.Options.AccessInterval.IsInInterval( timeLastAccess );
					}

					if( _success && p_SearchOptions.LastWriteInterval != null )
					{
						DateTime timeLastWrite = ShellApi.FiletimeToDateTime( findData.ftLastWriteTime );

						_success = this.m_State.Options.LastWriteInterval.IsInInterval( timeLastWrite );
					}
				}
				else
				{
					// Without find data the times are read from the file system; any failure below
					// counts as no match instead of ending the search.
					if( p_SearchOptions.CreationInterval != null )
					{
						_success &= this.m_State.Options.CreationInterval.IsInInterval( RenneBex.IO.File.GetCreationTime( filename ) );
					}

					if( p_SearchOptions.AccessInterval != null )
					{
						_success &= this.m_State.Options.AccessInterval.IsInInterval( RenneBex.IO.File.GetLastAccessTime( filename ) );
					}

					if( p_SearchOptions.LastWriteInterval != null )
					{
						_success &= this.m_State.Options.LastWriteInterval.IsInInterval( RenneBex.IO.File.GetLastWriteTime( filename ) );
					}
				}
			}
			catch( ArgumentNullException )
			{
				_success = false;
			}
			catch( UnauthorizedAccessException )
			{
				_success = false;
			}
			catch( NotSupportedException )
			{
				_success = false;
			}
			catch( FileNotFoundException )
			{
				_success = false;
			}

			// The built-in result is set first and then offered to SearchFileMatches handlers,
			// which may override it either way.
			eventArgs.FileMatchesSearchCriterion = _success;

			// frabricate an event to check if the search item matches any user-defined search criteria
			this.OnFileMatches( eventArgs );

			return eventArgs.FileMatchesSearchCriterion;
		}

		#endregion

		#region Reset
		/// <summary>
		/// Restores the ShellBrowser to the personal folder, or the temp folder if that is not valid.
		/// </summary>
		protected override bool Reset()
		{
			this.ShellBrowser.SpecialFolder = ShellFolder.Personal;

			if (this.ShellBrowser.CheckIfValid(false, true))
		        return true;

			this.ShellBrowser.Folder = RenneBex.IO.Path.GetTempPath();

			if (this.ShellBrowser.CheckIfValid(false, true))
				return true;

		    return false;
		}
        #endregion

		#region ShowColumn/UpdateAfterVisible

		#region ShowColumn
		/// <summary>
		/// Adds a new column to the list.
		/// </summary>
		/// <param name="pShellColumnId"></param>
		/// <returns></returns>
		protected override int ShowColumn(SHCOLUMNID pShellColumnId)
		{
			int _index, _retVal;

			// The parent folder column always goes back to index 1, like in InitColumns; others go
			// to the end.
			if( pShellColumnId == SHCOLUMNID.ShellColumnParentFolder )
				_index = 1;
			else _index = -1; // it's added to the end of the columns

			_retVal = this.Columns.Insert( _index, pShellColumnId ).Index;

			UpdateInFolderColumnIndex();
			
			return _retVal;
		}

		#endregion

		#region protected override void UpdateSubitemsAfterColumnGetsVisible( ... )
		/// <summary>
		/// Updates all item and subitems with the column data after a column gets visible
		/// </summary>
		protected internal override void UpdateSubitemsAfterColumnGetsVisible( SHCOLUMNID p_ColID, int p_LocalIndex )
		{
			ShellBrowser _shellBrowser = new ShellBrowser();

			try
			{
				bool hasCustomColumns = this.InternalColumns.HasCustomColumns();

				for( int i = 0; i < Items.Count; i++ )
				{
					// Items without an image are skipped unless custom columns exist; then they
					// still get an empty text so the subitems stay aligned.
					if( this.Items[ i ].ImageIndex < 0 && !hasCustomColumns )
					{
						continue;
                    }

					ShellListBaseItem _item = Items[ i ] as ShellListBaseItem;

					if( _item == null )
						continue;

					_shellBrowser.AbsoluteItemIdList = _item.AbsoluteItemIdList;

					string _displayString = string.Empty;

					if( this.Items[ i ].ImageIndex >= 0 )
						_displayString = _shellBrowser.GetColumnText( p_ColID, false );

					_item.SetSubItemText( p_LocalIndex, _displayString );
				}
			}
			finally
			{
				if( _shellBrowser != null )
					_shellBrowser.Dispose();
			}
		}

		#endregion

		#endregion

		#region ClearColumns
        /// <summary>
        /// Deletes all columns.
        /// </summary>
		public override void ClearColumns()
		{
			// Clearing columns also forces the header menu to be rebuilt, so its parent folder
			// entry is inserted again.
			this.m_State.HeaderMenuInitialized = false;
			base.ClearColumns();
		}
		#endregion

		#endregion

		#region Private / Protected Methods

		#region CompleteDetails
		/// <summary>
		/// Eventually loads previously uninitialised properties
		/// </summary>
		/// <param name="aItem">The <see cref="FileListItem"/> to update info</param>
		protected override void CompleteDetails(FileListItem aItem)
		{
            if ( aItem == null )
				throw new ArgumentNullException(nameof( aItem ) );

		   var _fileList = aItem.ListView as FileList;

			if( _fileList is FileList )
			{
				aItem.UpdateExistence();
			}

			aItem.CompleteDetails( this );
		}
		#endregion

		#region DisplayHeaderContextMenu
		/// <summary>
		/// Displays the context menu for the header.
		/// </summary>
		/// <param name="sender"></param>
		protected override void DisplayHeaderContextMenu(object sender)
		{
            if ( this.HeaderMenuStrip == null )
                return;

			// The parent folder entry is inserted once per column set, at the same position as its
			// column.
			if( !this.m_State.HeaderMenuInitialized && this.m_State.InFolderColumnIndex >= 0 )
			{
				HeaderMenuItem _parentFolder = null;
				try
				{
					_parentFolder = new HeaderMenuItem(m_ShellBrowser.GetColumnText(SHCOLUMNID.ShellColumnParentFolder, true) );
					_parentFolder.CheckOnClick = true;
					_parentFolder.Checked = IsColumnVisible(SHCOLUMNID.ShellColumnParentFolder);
					_parentFolder.Click += this.OnHeaderContextMenuClick;
					_parentFolder.ShColumnID = SHCOLUMNID.ShellColumnParentFolder;
					this.HeaderMenuStrip.Items.Insert(this.m_State.InFolderColumnIndex,_parentFolder);
					// Set to null after the menu takes the item, so the finally block only
					// disposes it when insertion failed.
					_parentFolder = null;
				}
				finally
				{
					if( _parentFolder != null )
						_parentFolder.Dispose();
				}

				this.m_State.HeaderMenuInitialized = true;
			}
			
			base.DisplayHeaderContextMenu(sender);
		}
		#endregion

		#endregion

		#region Events

		#region BeforeShellCommand
		/// <summary>
		/// This event is fired when a shell command is to be executed, ie. via the context menu
		/// It is possible to permit the execution of the shell command by modifying the BeforeShellCommandEventArgs
		/// </summary>
		[Description("This event is fired when a shell command is to be executed, ie. via the context menuIt is possible to permit the execution of the shell command by modifying the BeforeShellCommandEventArgs")]
		[Category("ShellBrowser")]
		public event EventHandler<BeforeShellCommandEventArgs> BeforeShellCommand
		{
			add
			{
				this.ShellBrowser.BeforeShellCommand += value;
			}

			remove
			{
				this.ShellBrowser.BeforeShellCommand -= value;
			}
		}

		#endregion

		#region SizeOrCountRefreshed

		/// <summary>
		/// This event occurs if the FileList.TotalFileCount or FileList.TotalFileSize were refreshed.
		/// </summary>
		[Description("This event occurs if the FileList.TotalFileCount or FileList.TotalFileSize were refreshed."), Category("ShellBrowser")]
		public event EventHandler<System.EventArgs> SizeOrCountRefreshed
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add 
			{ 
				this.m_State.SizeOrCountRefreshedHandler = (EventHandler<System.EventArgs>)Delegate.Combine( this.m_State.SizeOrCountRefreshedHandler, value);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove 
			{ 
				this.m_State.SizeOrCountRefreshedHandler = (EventHandler<System.EventArgs>)Delegate.Remove( this.m_State.SizeOrCountRefreshedHandler, value); 
			}
		}
		
		#endregion

		#region SearchFileMatches

		/// <summary>
		/// Register to this event if you want to further investigate the files the component examines.
		/// In the 'FileMatchEventArgs' you have access to the Filename and can explicitly specify whether the file matches, e.g. after you performed a pattern match within the data of the file.
		/// </summary>
		[Category("ShellBrowser"), Description("Register to this event if you want to further investigate the files the component examines." +
			"In the 'FileMatchEventArgs' you have access to the Filename and can explicitly specify whether the file matches, " +
			"e.g. after you performed a pattern match within the data of the file.")]
		public event EventHandler<FileMatchEventArgs> SearchFileMatches 
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add 
			{ 
				m_FileMatchesHandler += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove 
			{ 
				m_FileMatchesHandler -= value;
			}
		}

		/// <summary>
		/// Raises the SearchFileMatches event.
		/// </summary>
		protected void OnFileMatches(FileMatchEventArgs p_EventArgs)
		{
			if( this.m_FileMatchesHandler != null )
				this.m_FileMatchesHandler( this, p_EventArgs );
		}
		#endregion

		#region SearchCompleted

		/// <summary>
		/// This event is fired when a search operation is complete, has been cancelled, or an error has been thrown.
		/// </summary>
		[Category("ShellBrowser"), Description("This event is fired when a search operation is complete, has been cancelled, or an error has been thrown.")]
		public event EventHandler<SearchCompletedEventArgs> SearchCompleted
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add 
			{ 
				this.m_State.SearchCompletedHandler = (EventHandler<SearchCompletedEventArgs>)Delegate.Combine(this.m_State.SearchCompletedHandler, value);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove 
			{ 
				this.m_State.SearchCompletedHandler = (EventHandler<SearchCompletedEventArgs>)Delegate.Remove(this.m_State.SearchCompletedHandler, value); 
			}
		}

		/// <summary>
		/// Raises the SearchCompleted event.
		/// </summary>
		protected void OnSearchCompleted(SearchCompletedEventArgs p_EventArgs)
		{
            var v = this.m_State.SearchCompletedHandler;
            if ( v != null)
				v( this, p_EventArgs );
		}

		#endregion

		#region SearchProgressChanged

		/// <summary>
		/// This event is fired everytime the progress of the searcher changes, that is, when new items are filled to the FileList.
		/// </summary>
		[Description("This event is fired everytime the progress of the searcher changes, that is, when new items are filled to the FileList."), Category("ShellBrowser")]
		public event EventHandler<SearchProgressChangedEventArgs> SearchProgressChanged
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add 
			{ 
				this.m_State.SearchProgressChangedHandler = (EventHandler<SearchProgressChangedEventArgs>)Delegate.Combine( this.m_State.SearchProgressChangedHandler, value);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove 
			{ 
				this.m_State.SearchProgressChangedHandler = (EventHandler<SearchProgressChangedEventArgs>)Delegate.Remove(this.m_State.SearchProgressChangedHandler, value); 
			}
		}

		/// <summary>
		/// Raises the SearchProgressChanged event.
		/// </summary>
		protected void OnSearchProgressChanged(SearchProgressChangedEventArgs p_EventArgs)
		{
            var v = this.m_State.SearchProgressChangedHandler;
            if ( v != null)
				v( this, p_EventArgs );
		}

		#endregion
		
		#region SearchExceptionOccurred

		/// <summary>
		/// This event is fired everytime an exception occurs when a single item is processed during the search process.
		/// It is possible to handle or ignore the exception and mark this in the SearchExceptionEventArgs
		/// If e.g. the exception is permanent and is left unhandled the search will cancel, a FileList.SearchCompleted event will immediately follow
		/// which passes the Exception in the event args again, so it can be finally handled.
		/// </summary>
		[Category( "ShellBrowser" ), Description("This event is fired everytime an exception occurs when a single item is processed during the search process. " +
				"It is possible to handle or ignore the exception and mark this in the SearchExceptionEventArgs " +
				"If e.g. the exception is permanent and is left unhandled the search will cancel, a FileList.SearchCompleted event will immediately follow " +
				"which passes the Exception in the event args again, so it can be finally handled.")]
		public event EventHandler<SearchExceptionEventArgs> SearchExceptionOccurred
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add 
			{ 
				this.m_State.SearchExceptionHandler = (EventHandler<SearchExceptionEventArgs>)Delegate.Combine(this.m_State.SearchExceptionHandler, value);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove 
			{ 
				this.m_State.SearchExceptionHandler = (EventHandler<SearchExceptionEventArgs>)Delegate.Remove(this.m_State.SearchExceptionHandler, value); 
			}
		}
		#endregion

		#endregion
	}
}
