namespace RenneBex
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Drawing.Design;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;
    using System.Linq;
    using RenneBex.IO;

    /// <summary>
    /// The Filelist control can be used to search for a set of files based on several search and filter criteria. The search runs in a background thread.
    /// You can also use the control for adding a specific set of files to the control and use it as a visually enhanced explorer style file listing.
    /// 
    /// To find files matching several search criteria you assign a new SearchOptions object to the FileList.SearchOptions.
    /// The SearchOptions are used to specify the interval for file properties like CreationTime, LastAccessTime, LastWriteTime. You can also
    /// enable a recursive search.
    /// 
    /// The FileList provides the following events:
    /// 
    /// SearchProgressChanged - gets fired each time new FileListItems are added to the FileList.
    /// SearchCompleted - gets fired if the current search has terminated either in a regular way if all selected search paths are exhaustively checked, if the search's being cancelled or if an exception occurs
    /// SearchFileMatches - occurs every time the FileList rates a file against the current SearchOptions.
    /// SearchExceptionOccurred - occurs each time an exception is thrown in processing of a specific file.
    /// 
    /// The FileList registers the searched paths at its ShellChangeNotifier and updates itself when files are renamed or deleted.
    /// </summary>
    [ToolboxBitmap(typeof(ResourceFinder), "RenneBex.Resources.FileList.png")]
    [ToolboxItem(true)]
    [Description("Use the Filelist if you want to search for files or folders within a specific path. You can also display several files residing in different folders, and allow the user to use drag&drop operations to manage the files.")]
    public partial class FileList : CustomFileList<FileListItem>, IFileMatcher
    {
        #region Public properties

        /// <summary>
        /// Gets or sets how items are displayed in the ShellListView control.
        /// </summary>
        /// <value>
        /// ViewMode
        /// </value>
        [Category("ShellBrowser")]
        [Description("Gets or sets how items are displayed in the ShellListView control.")]
        [DefaultValue(ViewState.Details)]
        [BrowsableAttribute(true)]
        public new ViewState ViewState
        {
            get
            {
                return base.ViewState;
            }

            set
            {
                ViewState previousViewState = base.ViewState;
                // Item details are reset only when the view actually changes, so setting the same
                // value does no work.
                if (previousViewState != value)
                {
                    base.ViewState = value;
                    this.ResetItemDetails();
                }
            }
        }

        /// <summary>
        /// Gets or sets the search options. 
        /// </summary>
        /// <remarks>
        /// SearchOptions are the primary way you specify how a search should behave.
        /// </remarks>
        /// <value>
        /// p_SearchOptions The SearchOptions with which you are going to perform a search in the FileList.
        /// </value>
        [Description("The SearchOptions are used to set different options before calling the Search method.")]
        [Category("ShellBrowser")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public SearchOptions SearchOptions
        {
            get
            {
                return this.m_SearchOptions;
            }

            set
            {
                // Null is rejected so the search and FileMatches code can use m_SearchOptions
                // without checking it.
                if (value == null)
                {
                    throw new ArgumentNullException("value", "SearchOptions cannot be null");
                }

                this.m_SearchOptions = value;
            }
        }

        /// <summary>
        /// Returns the number of items of the current FileList.
        /// </summary>
        /// <returns>int</returns>
        /// <value>
        /// p_TotalInt TotalFileCount() int.
        /// </value>
        [Category("ShellBrowser")]
        [Description("This property returns the number of files in the FileList. If the FileList contains folders the files in those particular folders are also counted.")]
        public int TotalFileCount
        {
            get
            {
                return this.Items.Count;
            }
        }

        /// <summary>
        /// Returns the size of all files which are part of the current FileList.
        /// </summary>
        /// <returns>long</returns>
        /// <value>
        /// p_TotalLong TotalFileSize long.
        /// </value>
        [Category("ShellBrowser")]
        [Description("This property returns the size of all files in the FileList. If the FileList contains folders, the foldersize is determined recursively.")]
        public long TotalFileSize
        {
            get
            {
                long totalFileSize = 0;

                // This sums the FileSize of each item. Entries from a search take their size from
                // the search entry.
                foreach (FileListItem fileListItem in this.Items)
                {
                    totalFileSize += fileListItem.FileSize;
                }

                return totalFileSize;
            }
        }

        /// <summary>
        /// Gets the index of the 'In Folder' column in the context menu.
        /// <seealso cref="ShellListView"/>
        /// </summary>
        /// <remarks>The index is provided solely for information.</remarks>
        /// <value>
        /// InFolderColumnIndex long.
        /// </value>
        [Browsable(false)]
        public long InFolderColumnIndex
        {
            get { return this.m_InFolderColumnIndex; }
        }

        #endregion

        /// <summary>
        /// Creates FileListItems for the given search entries and adds them to the list.
        /// </summary>
        /// <param name="pFileListItems">The search entries.</param>
        /// <returns>p_ReturnList</returns>
        internal List<FileListItem> CreateFileListItemsFromShellFileListItems(IEnumerable<SearchWorker.SearchEntry> pFileListItems)
        {
            // Items are collected first and then added with one AddRange call, followed by one
            // list-changed notification, instead of one per entry.
            var l_ReturnList = new List<FileListItem>();

            foreach (SearchWorker.SearchEntry l_Current in pFileListItems)
            {
                // Folder flag and size come from the search entry, so they are set on the new item
                // without asking the file system again.
                var l_FlItem = this.AddPathToTempList(l_Current.Filename, null, false, false, l_ReturnList);
                l_FlItem.SetIsFolder(l_Current.Isfolder);
                l_FlItem.FileSize = l_Current.Filesize;
            }

            this.Items.AddRange(l_ReturnList.ToArray());
            OnItemListChanged();

            return l_ReturnList;
        }

        /// <summary>
        /// Gets the type of the collection holding the selected items.
        /// </summary>
        /// <returns>The collection type.</returns>
        protected override Type GetSelectedItemCollectionType()
        {
            return typeof(CysarenBaseShellListView.ShellListViewSelectedItemCollection<FileListItem>);
        }

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="FileList"/> class.
        /// </summary>
        public FileList()
            : base()
        {
            // Index 1 places the In Folder entry second in the header context menu. It also
            // matches the column position set in ShowColumn.
            this.m_InFolderColumnIndex = 1;
            this.m_DataObjectId = DataObjectIds.CreateId();
            this.SearchOptions = new SearchOptions();
            this.ShellChangeNotifier.EventFilter =
                NotificationEvents.ItemRenamed |
                NotificationEvents.ItemCreated |
                NotificationEvents.ItemDeleted |
                NotificationEvents.FolderCreated |
                NotificationEvents.FolderDeleted |
                NotificationEvents.DriveRemoved |
                NotificationEvents.DriveAdd |
                NotificationEvents.ItemResync |
                NotificationEvents.ItemUpdated |
                NotificationEvents.DriveAddedGui |
                NotificationEvents.FolderRenamed;

            // Handlers are attached after the notifier filter is set. m_Initialized is set only
            // after the selection handler is attached.
            base.ItemSelectionChanged += this.ItemSelectionChange;
            this.m_Initialized = true;
            this.HeaderRightClick += this.DisplayHeaderContextMenu;
            this.ShellChangeNotifier.Change += this.OnShellChangeNotification;
            this.m_AutomaticRefresh = true;
        }

        #endregion

        #region Override Events handling methods

        internal override void ItemSelectionChange(object sender, ListViewItemSelectionChangedEventArgs e)
        {
            base.ItemSelectionChange(sender, e);

            if (this.ShellControlConnector != null)
            {
                // The connector gets null when nothing is selected and the item's ID list when
                // exactly one item is selected. With several items selected, or an invalid ID
                // list, it is not notified.
                if (this.SelectedItems.Count == 0)
                    this.ShellControlConnector.SelectedFileChanged(this, null);
                else if (this.SelectedItems.Count == 1)
                {
                    ShellListBaseItem file = this.SelectedItems[0];
                    if (!file.AbsoluteItemIdList.IsInvalid)
                        this.ShellControlConnector.SelectedFileChanged(this, file.AbsoluteItemIdList);
                }
            }
        }
        #endregion

        /// <summary>
        /// Releases the unmanaged resources used by the FileList and optionally releases the managed resources.
        /// </summary>
        /// <param name="disposing">True to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            // A running search is cancelled before the base dispose, so its completion and
            // progress callbacks do not run against the disposed control.
            if (this.m_ShellListViewFileFolderSearcher != null)
            {
                this.m_ShellListViewFileFolderSearcher.Cancel();
            }

            base.Dispose(disposing);
        }

        #region Overrides of BasicListView

        /// <summary>
        /// Compare two LIST_ITEM objects with their ItemIdList with each other
        /// User added columns will be compared by the Text property of the ShellListItems
        /// </summary>
        /// <param name="x">X object.</param>
        /// <param name="y">Y object.</param>
        /// <returns>int</returns>
        [Description("Compare two LIST_ITEM objects with their ItemIdList with each other. User added columns will be compared by the Text property of the ShellListItems.")]
        public override int Compare(object x, object y)
        {
            int i = 0;
            int l_SortColumn = this.SortColumn;
            // An out-of-range sort column, for example -1 when nothing is sorted, makes every pair
            // compare equal.
            if (l_SortColumn < 0 || l_SortColumn > this.Columns.Count - 1)
            {
                return 0;
            }

            FileListItem l_ItemXListItem = x as FileListItem;
            FileListItem l_ItemYListItem = y as FileListItem;

            if (l_ItemXListItem == null || l_ItemYListItem == null)
            {
                return 0;
            }
            else
            {
                // Ascending gives a factor of 1 and anything else gives -1. Multiplying a
                // comparison result by it flips the order.
                var l_DescendingFactor = this.Sorting == SortOrder.Ascending ? 1 : -1;

                // Parent folder sort: first by parent path, then folders before files, then by
                // full path. The folder-first rule is not multiplied by the factor, so it stays
                // the same in both directions.
                if (this.SortColumnShellID == SHCOLUMNID.ShellColumnParentFolder)
                {
                    i = l_DescendingFactor * string.Compare(l_ItemXListItem.GetParentPath(), l_ItemYListItem.GetParentPath(), StringComparison.OrdinalIgnoreCase);

                    if (i == 0)
                    {
                        if (l_ItemXListItem.IsFolder() != l_ItemYListItem.IsFolder())
                            i = l_ItemXListItem.IsFolder() ? -1 : 1;

                        if (i == 0)
                            i = l_DescendingFactor * string.Compare(l_ItemXListItem.Path, l_ItemYListItem.Path, StringComparison.OrdinalIgnoreCase);
                    }

                    return i;
                }
                else if (this.SortColumnShellID == SHCOLUMNID.ShellColumnName)
                {
                    // Folders are always sorted before files
                    if (l_ItemXListItem.IsFolder() != l_ItemYListItem.IsFolder())
                    {
                        if (l_ItemXListItem.IsFolder())
                            return -1;
                        else
                            return 1;
                    }
                  
                        return l_DescendingFactor * string.Compare(PathHelpers.GetFileName(l_ItemXListItem.Path), PathHelpers.GetFileName(l_ItemYListItem.Path), StringComparison.OrdinalIgnoreCase);
                }
                else if (this.SortColumnShellID == SHCOLUMNID.ShellColumnSize &&
                         l_ItemXListItem.m_FileSize >= 0 &&
                         l_ItemYListItem.m_FileSize >= 0)
                {
                    i = l_ItemXListItem.m_FileSize.CompareTo(l_ItemYListItem.m_FileSize);

                    if (i == 0)
                    {
                        if (l_ItemXListItem.IsFolder() != l_ItemYListItem.IsFolder())
                        {
                            if (l_ItemXListItem.IsFolder())
                                i = -1;
                            else
                                i = 1;
                        }
                        if (i == 0)
                            i = string.Compare(l_ItemXListItem.Path, l_ItemYListItem.Path, StringComparison.OrdinalIgnoreCase);
                    }
                    // Here the factor applies to the whole chain, including folder-first, so a
                    // descending size sort puts files before folders on equal sizes.
                    return l_DescendingFactor * i;
                }
 
                    // Type columns compare the system's file type names, using the
                    // culture-sensitive string.Compare overload.
                    if (this.SortColumnShellID == SHCOLUMNID.ShellColumnElementType || this.SortColumnShellID == SHCOLUMNID.ShellColumnType)
                {
                    return (l_DescendingFactor * string.Compare(SystemImageListHelper.GetFileType(PathHelpers.GetExtension(l_ItemXListItem.Path), l_ItemXListItem.IsFolder()), SystemImageListHelper.GetFileType(PathHelpers.GetExtension(l_ItemYListItem.Path), l_ItemYListItem.IsFolder())));
                }
                else if (ShellBrowserBase.IsVistaOrLater)
                {
                    // On Vista or later, shell property columns are compared as variants. Custom
                    // columns fall through to CustomCompare.
                    if (!this.IsCustomColumn(l_SortColumn))
                    {
                        // Property System Columns are handled via OLE Automation properties in order to simplify comparation
                        // Variant cannot be compared via .ToString cause null values are returned
                        object l_FirstFileItem = l_ItemXListItem.GetVariantValue(this.SortColumnShellID, true);
                        object l_SecondFileItem = l_ItemYListItem.GetVariantValue(this.SortColumnShellID, true);

                        return l_DescendingFactor * DataObjectIds.SizeFormatter.CompareVariants(ref l_FirstFileItem, ref l_SecondFileItem);
                    }
                }

                    // The sub items of both items are filled before they are compared by the remaining columns.
                    if (!l_ItemXListItem.AbsoluteItemIdList.IsInvalid && !l_ItemYListItem.AbsoluteItemIdList.IsInvalid)
                    {
                        l_ItemXListItem.FillSubitemsIfNeeded();
                        l_ItemYListItem.FillSubitemsIfNeeded();
                    }

                    return this.CustomCompare(l_ItemXListItem, l_ItemYListItem, l_DescendingFactor);

            }
        }
        /// <summary>
        /// Add an item to the shell list control
        /// </summary>
        /// <param name="pPath">full filesystem path of item</param>
        /// <param name="pChecked">is the item checked?</param>
        /// <returns>ShellListItem</returns>
        public FileListItem Add(string pPath, bool pChecked)
        {
            // The checkbox state is forwarded to the connector only when a connector is attached
            // and checkboxes are shown.
            FileListItem l_AddedItem = base.Add(pPath, pChecked, false);
            if (this.ShellControlConnector != null)
            {
                if (this.CheckBoxes)
                {
                    this.CheckBoxHit(l_AddedItem.Path);
                }
            }

            return l_AddedItem;
        }

        /// <summary>
        /// Raises the <see cref="ListView.DrawItem"/> event.
        /// </summary>
        /// <param name="e">The <see cref="System.Windows.Forms.DrawListViewItemEventArgs"/> instance containing the event data.</param>
        protected override void OnDrawItem(DrawListViewItemEventArgs e)
        {
            // Items are always drawn by the system, whatever owner-draw setting the base uses.
            e.DrawDefault = true;
            base.OnDrawItem(e);
        }
        #endregion

        #region Search methods

        /// <summary>
        /// Perform search in another thread. You
        /// can set the initial search options first (write access to SearchOptions),
        /// specifying the path where the search should
        /// take place or using other search criteria like time intervals.
        /// Events are fired for reporting the progress and the search status.
        /// </summary>
        /// <param name="pPath">Search path. This path toplevel directory will define a limit of the search.</param>
        public void Search(string pPath)
        {
            this.Search(pPath, false);
        }

        /// <summary>
        /// You can set the initial search options first (write access to SearchOptions),
        /// specifying the path where the search should
        /// take place or using other search criteria like time intervals.
        /// Events are fired for reporting the progress and the search status.
        /// </summary>
        /// <param name="pPath">Search path. This path toplevel directory will define a limit of the search.</param>
        /// <param name="pEstimate">The estimation factor. Handled asynchronously, and needed if a huge amounts of directories need to be searched. </param>
        public void Search(string pPath, bool pEstimate)
        {
            // Only the single-path overloads throw on a missing directory. The array overloads
            // skip such paths by default.
            if (!DirectoryHelper.Exists(pPath))
            {
                throw new ArgumentException("No valid, existing directory passed as p_Path parameter");
            }

            this.Search(new string[] { pPath }, pEstimate);
        }

        /// <summary>
        /// Search
        /// </summary>
        /// <param name="pPaths">Search paths.</param>
        public void Search(string[] pPaths)
        {
            this.Search(pPaths, false);
        }

        /// <summary>
        /// You can set the initial search options first (write access to SearchOptions),
        /// specifying the path where the search should
        /// take place or using other search criteria like time intervals.
        /// Events are fired for reporting the progress and the search status.
        /// </summary>
        /// <param name="pPaths">string[]</param>
        /// <param name="pEstimate">The estimation factor. Handled asynchronously, and needed if a huge amounts of directories need to be searched. </param>
        public void Search(string[] pPaths, bool pEstimate)
        {
            this.Search(pPaths, pEstimate, false);
        }

        /// <summary>
        /// You can set the initial search options first (write access to SearchOptions),
        /// specifying the path where the search should
        /// take place or using other search criteria like time intervals.
        /// Events are fired for reporting the progress and the search status.
        /// </summary>
        /// <param name="pPaths">Search paths.</param>
        /// <param name="pEstimate">The estimation factor. Handled asynchronously, and needed if a huge amounts of directories need to be searched.</param>
        /// <param name="pThrowExceptionOnInvalidPath">Determines if ArgumentException on invalid path should be thrown. Default value is false (exceptions not being thrown).</param>                    
        public void Search(string[] pPaths, bool pEstimate, bool pThrowExceptionOnInvalidPath)
        {
            // Paths that do not exist are dropped without a word unless
            // pThrowExceptionOnInvalidPath is true. When every path is invalid, the search still
            // starts with an empty path array.
            List<string> l_Paths = new List<string>();

            foreach (string l_CurrentPath in pPaths)
            {
                if (DirectoryHelper.Exists(l_CurrentPath))
                {
                    l_Paths.Add(l_CurrentPath);
                }
                else
                {
                    if (pThrowExceptionOnInvalidPath)
                    {
                        throw new ArgumentException("No valid, existing directory passed as p_Paths parameter");
                    }
                }
            }

            pPaths = l_Paths.ToArray();

            // The watched directories are replaced and Recursive is set between BeginUpdate and
            // EndUpdate, so the notifier is reconfigured once to match the new search paths and
            // recursion.
            this.ShellChangeNotifier.BeginUpdate();
            this.ShellChangeNotifier.Directories.Clear();
            for (int i = 0; i < pPaths.Length; i++)
            {
                this.ShellChangeNotifier.Directories.Add(pPaths[i]);
            }

            this.ShellChangeNotifier.Recursive = this.SearchOptions.RecursiveSearch;
            this.ShellChangeNotifier.EndUpdate();
            // The constructor already subscribes this handler. It is detached before being attached
            // again, so each notification is handled once however often Search is called.
            this.ShellChangeNotifier.Change -= this.OnShellChangeNotification;
            this.ShellChangeNotifier.Change += this.OnShellChangeNotification;

            BackgroundWorker l_BackgroundWorker;

            // This byte goes to SearchWorker: 0 normally and 2 when pEstimate is set. Its meaning
            // is defined by SearchWorker.
            byte l_ContinueIfExceptionOccurred = 0;

            if (pEstimate)
            {
                l_ContinueIfExceptionOccurred = 2;
            }

            l_BackgroundWorker = new BackgroundWorker();
            l_BackgroundWorker.WorkerReportsProgress = true;
            l_BackgroundWorker.WorkerSupportsCancellation = true;

            l_BackgroundWorker.ProgressChanged += this.BackgroundWorkerProgressChange;
            l_BackgroundWorker.RunWorkerCompleted += this.BackgroundWorkerCompleted;

            // The most recent SearchWorker replaces any earlier one in this field, so SearchCancel
            // and Dispose reach only the latest search.
            this.m_ShellListViewFileFolderSearcher = new SearchWorker(this.m_SearchOptions, pPaths, l_BackgroundWorker, this, l_ContinueIfExceptionOccurred);
            this.m_ShellListViewFileFolderSearcher.SetSearchExceptionHandler(new EventHandler<SearchExceptionEventArgs>(this.ProcessSearchException));

            this.m_ShellListViewFileFolderSearcher.Run();
        }

        private void ProcessSearchException(object p_Sender, SearchExceptionEventArgs p_Args)
        {
            if (this.SearchExceptionOccurred != null)
            {
                this.SearchExceptionOccurred(p_Sender, p_Args);
            }
        }

        internal void OnShellChangeNotification(object sender, ChangeNotificationEventArgs e)
        {
            var l_AutomaticRefresh = AutomaticRefresh;
            // Shell notifications are ignored when AutomaticRefresh is off or the list holds 5000
            // items or more. This keeps large result sets from being rescanned on every file
            // system change.
            if (l_AutomaticRefresh == false || this.Items.Count >= 5000)
            {
                return;
            }

            var l_FileList = this;
            IFileMatcher l_Filematcher = l_FileList;

            // With FilesOnly set, folder create, delete and rename events are dropped, since
            // folders never belong in the result list.
            if (((NotificationEvents.FolderCreated | NotificationEvents.FolderDeleted | NotificationEvents.FolderRenamed) & e.Event) != 0 && this.m_SearchOptions.FilesOnly)
                return;

            switch (e.Event)
            {
                // Item has been renamed, pPath1 contains the old path and pPath2 the new path of the item.
                case NotificationEvents.ItemRenamed:
                case NotificationEvents.FolderRenamed:
                    // A renamed item is added again only if its old path was in the list and the
                    // new path still passes FileMatches. Renaming a file that was never listed
                    // adds nothing.
                    if (this.Remove(e.Path1) != null && l_Filematcher.FileMatches(this.m_SearchOptions, e.Path2))
                    {
                        this.Add(e.Path2);
                    }

                    break;

                // Item has been deleted, pPath1 contains the path of the deleted item.
                case NotificationEvents.ItemDeleted:
                    this.Remove(e.Path1);
                    break;

                // Folder has been deleted, pPath1 contains the path of the deleted folder.
                case NotificationEvents.FolderDeleted:
                    this.Remove(e.Path1);
                    break;

                // An event has occured on a directory item which needs to be resynched.
                // p_Path1 contains the path of the directory affected.
                case NotificationEvents.ItemResync:
                    {
                        // A resync marks each unexpanded item under the affected path as expanded
                        // and queues a details refresh for it. The enumerator is disposed in
                        // finally because Items.GetEnumerator returns a non-generic IEnumerator
                        // that may still hold resources.
                        var enumerator = this.Items.GetEnumerator();
                        try
                        {
                            while (enumerator.MoveNext())
                            {
                                var fileItem = (FileListItem)enumerator.Current;
                                if (fileItem.IsExpanded() == false)
                                {
                                    if (PathCollection.IsSubPathOf(e.Path1, fileItem.FullPath))
                                    {
                                        fileItem.SetExpanded(true);
                                        WorkerThreadPool.Instance.AddWorkItem(new DetailsWorkItem(fileItem, this, this.GetWorkItemGeneration()));
                                    }
                                }
                            }
                        }
                        finally
                        {
                            var end = enumerator as IDisposable;
                            if (end != null)
                                end.Dispose();
                        }
                    }

                break;

                default:
                    break;
            }
        }
        /// <summary>
        /// Cancels a previously started search, might take a while until the search task finishes.
        /// </summary>
        public void SearchCancel()
        {
            if (this.m_ShellListViewFileFolderSearcher != null)
            {
                this.m_ShellListViewFileFolderSearcher.Cancel();
            }
        }

        /// <summary>
        /// Raises SizeOrCountRefreshed event.
        /// </summary>
        internal void RaiseSizeOrCountRefreshed()
        {
            // The event is raised only when a handler is attached, and it always carries empty
            // EventArgs.
            if (this.SizeOrCountRefreshed != null)
            {
                this.SizeOrCountRefreshed(this, new EventArgs());
            }
        }

        internal void BackgroundWorkerProgressChange(object sender, ProgressChangedEventArgs e)
        {
            var l_SearchProgressChangedEventArgs = e.UserState as SearchProgressChangedEventArgs;

            // UserState is cast with "as" and used unchecked, so every progress report must carry
            // a SearchProgressChangedEventArgs. Items are only pulled from the searcher when the
            // report has at least one match, and BeginUpdate/EndUpdate keep the list from
            // redrawing once per added item.
            if (l_SearchProgressChangedEventArgs.MatchCount > 0)
            {
                this.BeginUpdate();
                this.m_ShellListViewFileFolderSearcher.RunInitialSearch(this);
                this.EndUpdate();
            }

            this.OnSearchProgressChanged(l_SearchProgressChangedEventArgs);
        }

        internal void BackgroundWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            SearchCompletedEventArgs l_SearchCompletedEventArgs = null;

            if (e.Error != null)
            {
                l_SearchCompletedEventArgs = new SearchCompletedEventArgs(e.Error);
            }
            else if (e.Cancelled)
            {
                l_SearchCompletedEventArgs = new SearchCompletedEventArgs(e.Cancelled);
                // A cancelled search stops any item transfer still running and adds nothing more
                // to the list.
                this.m_ShellListViewFileFolderSearcher.CancelInitialSearchIfStillRunning();
            }
            else
            {
                // A search that ends normally pulls the last batch of found entries before
                // SearchCompleted is raised, so completion handlers see the full result list.
                this.m_ShellListViewFileFolderSearcher.RunInitialSearch(this);
                l_SearchCompletedEventArgs = new SearchCompletedEventArgs();
            }

            OnSearchCompleted(l_SearchCompletedEventArgs);
        }

        /// <summary>
        /// File matcher (checks whether a file matches the search criteria)
        /// </summary>
        /// <param name="p_SearchOptions">SearchOptions</param>
        /// <param name="filename">filepath</param>
        /// <returns>Returns true if file matches search pattern</returns>
        public virtual bool FileMatches(
            SearchOptions p_SearchOptions,
            string filename)
        {
            if (p_SearchOptions == null)
            {
                throw new ArgumentNullException("p_SearchOptions");
            }

            // The match defaults to true, so a file with no attribute data and no time intervals
            // set counts as a match.
            bool l_FileCriterionMatchesSearch = true;

            try
            {
                // Attribute data comes from the options, not from filename. The FilesOnly and
                // hidden checks apply only when this data exists. Otherwise only the time
                // intervals are tested, read from the file on disk.
                var l_FileAttributeData = p_SearchOptions.GetFileAttributedata();
                if (l_FileAttributeData != null)
                {
                    var l_Attributes = ((FileSnapshot)l_FileAttributeData).dwFileAttributes;
                    // A value with the Directory bit cleared is a file. Hidden is tested the same
                    // way, bit by bit.
                    var l_IsFile = (l_Attributes & FileAttributes.Directory) <= 0;
                    var l_HiddenFileAttributePresent = (l_Attributes & FileAttributes.Hidden) > 0;
                    if (p_SearchOptions.FilesOnly && !l_IsFile)
                    {
                        l_FileCriterionMatchesSearch = false;
                    }
                    else
                    {
                        // If you are not searching for hidden files and the file has set the
                        // hidden FileAttribute to hidden, the filecriterion will evaluate to false
                        l_FileCriterionMatchesSearch = p_SearchOptions.IncludeHidden || !l_HiddenFileAttributePresent;
                    }

                    // The intervals are tested through p_SearchOptions, the same options whose
                    // null checks guard each call.
                    if (l_FileCriterionMatchesSearch && (p_SearchOptions.CreationInterval != null))
                    {
                        DateTime l_CreationTime = DataObjectIds.FileTimeToDateTime(((FileSnapshot)l_FileAttributeData).ftCreationTime);

                        l_FileCriterionMatchesSearch = p_SearchOptions.CreationInterval.IsInInterval(l_CreationTime);
                    }

                    if (l_FileCriterionMatchesSearch && (p_SearchOptions.AccessInterval != null))
                    {
                        DateTime l_LastAccessTime = DataObjectIds.FileTimeToDateTime(((FileSnapshot)l_FileAttributeData).ftLastAccessTime);

                        l_FileCriterionMatchesSearch = p_SearchOptions.AccessInterval.IsInInterval(l_LastAccessTime);
                    }

                    if (l_FileCriterionMatchesSearch && (p_SearchOptions.LastWriteInterval != null))
                    {
                        DateTime l_LastWriteTime = DataObjectIds.FileTimeToDateTime(((FileSnapshot)l_FileAttributeData).ftLastWriteTime);
                        l_FileCriterionMatchesSearch = p_SearchOptions.LastWriteInterval.IsInInterval(l_LastWriteTime);
                    }
                }
                else
                {
                    // Without attribute data the file times are read from the file system
                    if (p_SearchOptions.CreationInterval != null)
                    {
                        l_FileCriterionMatchesSearch = l_FileCriterionMatchesSearch && p_SearchOptions.CreationInterval.IsInInterval(FileInfoHelper.GetCreationTime(filename));
                    }

                    if (p_SearchOptions.AccessInterval != null)
                    {
                        l_FileCriterionMatchesSearch = l_FileCriterionMatchesSearch && p_SearchOptions.AccessInterval.IsInInterval(FileInfoHelper.GetLastAccessTime(filename));
                    }

                    if (p_SearchOptions.LastWriteInterval != null)
                    {
                        l_FileCriterionMatchesSearch = l_FileCriterionMatchesSearch && p_SearchOptions.LastWriteInterval.IsInInterval(FileInfoHelper.GetLastWriteTime(filename));
                    }
                }
            }
            catch (ArgumentNullException)
            {
                l_FileCriterionMatchesSearch = false;
            }
            catch (UnauthorizedAccessException)
            {
                l_FileCriterionMatchesSearch = false;
            }
            catch (NotSupportedException)
            {
                l_FileCriterionMatchesSearch = false;
            }
            catch (FileNotFoundException)
            {
                l_FileCriterionMatchesSearch = false;
            }

            // SearchFileMatches handlers may override the computed result, and the value they
            // leave in the args is what gets returned.
            FileMatchEventArgs l_FileMatchEventArgs = new FileMatchEventArgs(filename);

            l_FileMatchEventArgs.FileMatchesSearchCriterion = l_FileCriterionMatchesSearch;
            this.OnFileMatches(l_FileMatchEventArgs);

            return (l_FileMatchEventArgs.FileMatchesSearchCriterion);
        }

        #region Overrides of ShellListView<FileListItem>

        protected override bool Reset()
        {
            // Resetting tries the Personal special folder first and then its file system path. It
            // returns false only if neither is valid.
            this.ShellBrowser.SpecialFolder = ShellFolder.Personal;
            if (this.ShellBrowser.CheckIfValid(false, true) == false)
            {
                this.ShellBrowser.Folder = PathHelpers.GetPersonalFolderPath();
                if (this.ShellBrowser.CheckIfValid(false, true) == false) return false;
            }

            return true;
        }

        #endregion

        /// <summary>
        /// Shows the colum based on the shell's column id.
        /// </summary>
        /// <param name="pShellColumnId">p_ShellColumnId.</param>
        /// <returns>Item index where to insert the item</returns>
        protected override int ShowColumn(SHCOLUMNID pShellColumnId)
        {
            int l_IndexToInsert = -1;
            // The parent folder column is inserted at position 1, next to the name column. All
            // other columns use -1, whose placement is decided by Columns.Insert.
            if (pShellColumnId == SHCOLUMNID.ShellColumnParentFolder)
            {
                l_IndexToInsert = 1;
            }

            int l_Return = this.Columns.Insert(l_IndexToInsert, pShellColumnId).Index;

            UpdatePropertyAutomationCollectionViewFields();
            return l_Return;
        }

        /// <summary>
        /// Updates the subitems after column gets visible.
        /// </summary>
        /// <param name="p_ColID">The COL ID.</param>
        /// <param name="p_LocalIndex">Index of the local.</param>
        protected internal override void UpdateSubitemsAfterColumnGetsVisible(SHCOLUMNID p_ColID, int p_LocalIndex)
        {
            string l_ColumnValue;
            using (ShellBrowser l_ParentFolderListView = new ShellBrowser())
            {
                bool l_HasCustomColumns = this.InternalColumns.HasCustomColumns();

                for (int i = 0; i < this.Items.Count; i++)
                {
                    // Items without an image index are skipped unless custom columns exist. When
                    // custom columns exist, those items get empty text so that column cells stay
                    // aligned.
                    if ((this.Items[i].ImageIndex < 0) && !l_HasCustomColumns)
                    {
                        continue;
                    }

                    ShellListBaseItem l_ListItem = this.Items[i];
                    if (l_ListItem == null)
                    {
                        continue;
                    }

                    // One ShellBrowser is reused for every row by pointing it at each item's ID
                    // list, and it is disposed when the loop ends.
                    l_ParentFolderListView.AbsoluteItemIdList = l_ListItem.AbsoluteItemIdList;
                    if (this.Items[i].ImageIndex < 0)
                    {
                        l_ColumnValue = string.Empty;
                    }
                    else
                    {
                        l_ColumnValue = l_ParentFolderListView.GetColumnText(p_ColID, false);
                    }

                    l_ListItem.SetColumnText(p_LocalIndex, l_ColumnValue);
                }
            }
        }

        /// <summary>
        /// Clears the columns.
        /// </summary>
        public override void ClearColumns()
        {
            // Clearing the flag makes the next header right-click insert the In Folder menu item
            // again.
            this.m_In_Folder_Column_Added_To_Header = false;
            base.ClearColumns();
        }

        /// <summary>
        /// Completes the item details by filling the sub-items.
        /// </summary>
        /// <param name="aItem">A item.</param>
        protected override void CompleteDetails(FileListItem aItem)
        {
            if (aItem == null)
            {
                throw new ArgumentNullException("aItem");
            }

            // Sub items are filled here only for items hosted in a FileList. Details are completed
            // for every item.
            if (aItem.ListView is FileList)
            {
                // The base completion then runs with this control.
                aItem.FillSubitems();
            }

            aItem.CompleteDetails(this);
        }

        #endregion

        #region Overrides of BasicListView

        /// <summary>
        /// Displays the header context menu.
        /// </summary>
        /// <param name="sender">The sender.</param>
        protected override void DisplayHeaderContextMenu(object sender)
        {
            if (this.HeaderMenuStrip == null)
                return;
            // The In Folder menu entry is added only once per column set. The finally block
            // disposes it only if the insert failed before ownership passed to the menu strip.
            if (!this.m_In_Folder_Column_Added_To_Header && this.m_InFolderColumnIndex >= 0)
            {
                ColumnMenuItem l_MenuItem = null;
                try
                {
                    l_MenuItem = new ColumnMenuItem(this.m_ShellBrowser.GetColumnText(SHCOLUMNID.ShellColumnParentFolder, true))
                    {
                        CheckOnClick = true,
                    };

                    l_MenuItem.Checked = this.IsColumnVisible(SHCOLUMNID.ShellColumnParentFolder);
                    l_MenuItem.Click += this.OnHeaderContextMenuClick;
                    l_MenuItem.SetShellIndex(SHCOLUMNID.ShellColumnParentFolder);
                    this.HeaderMenuStrip.Items.Insert(this.m_InFolderColumnIndex, l_MenuItem);
                    l_MenuItem = null;
                    this.m_In_Folder_Column_Added_To_Header = true;
                }
                finally
                {
                    if (l_MenuItem != null)
                        l_MenuItem.Dispose();
                }
            }

            base.DisplayHeaderContextMenu(sender);
        }

        /// <summary>
        /// This event occurs if the FileList.TotalFileCount or FileList.TotalFileSize were refreshed.
        /// </summary>
        [Category("ShellBrowser")]
        [Description("This event occurs if the FileList.TotalFileCount or FileList.TotalFileSize were refreshed.")]
        public event EventHandler<EventArgs> SizeOrCountRefreshed;

        /// <summary>
        /// Register to this event if you want to further investigate the files the component examines.In the 'FileMatchEventArgs'
        /// you have access to the Filename and can explicitly specify whether the file matches,
        /// e.g. after you performed a pattern match within the data of the file.
        /// </summary>
        [Category("ShellBrowser")]
        [Description("Register to this event if you want to further investigate the files the component examines." +
            "In the 'FileMatchEventArgs' you have access to the Filename and can explicitly specify whether the file matches, " +
            "e.g. after you performed a pattern match within the data of the file.")]
        public event EventHandler<FileMatchEventArgs> SearchFileMatches;

        /// <summary>
        /// Raises SearchFileMatches event.
        /// </summary>
        /// <param name="p_EventArgs">FillListItem sender which raised the event.</param>
        protected void OnFileMatches(FileMatchEventArgs p_EventArgs)
        {
            if (this.SearchFileMatches != null)
            {
                this.SearchFileMatches(this, p_EventArgs);
            }
        }

        /// <summary>
        /// This event is fired when a search operation is complete, has been cancelled, or
        /// an error has been thrown.
        /// </summary>
        [Category ("ShellBrowser")]
        [Description("This event is fired when a search operation is complete, has been cancelled, or an error has been thrown.")]
        public event EventHandler<SearchCompletedEventArgs> SearchCompleted;

        /// <summary>
        /// This event handler can be overriden in order to implement specific other behaviour if the search is finished, completed or
        /// aborts because of some exception.
        /// </summary>
        /// <param name="p_EventArgs">The EventArgs which contains data about the state of the search.</param>
        protected void OnSearchCompleted(SearchCompletedEventArgs p_EventArgs)
        {
            if (this.SearchCompleted != null)
            {
                this.SearchCompleted(this, p_EventArgs);
            }
        }

        /// <summary>
        /// This event is fired everytime the progress of the searcher changes, that is, when new items are filled to the
        /// FileList.
        /// </summary>
        [Category("ShellBrowser")]
        [Description("This event is fired everytime the progress of the searcher changes, that is, when new items are filled to the FileList.")]
        public event EventHandler<SearchProgressChangedEventArgs> SearchProgressChanged;

        /// <summary>
        /// Raises the search progress changed.
        /// </summary>
        /// <param name="p_EventArgs">
        /// The event args.
        /// </param>
        protected void OnSearchProgressChanged(SearchProgressChangedEventArgs p_EventArgs)
        {
            // Nothing is raised when neither a SearchCompleted nor a SearchProgressChanged
            // handler is attached.
            var l_SearchCompletedEventHandler = this.SearchCompleted;

            if (l_SearchCompletedEventHandler == null && this.SearchProgressChanged == null)
            {
                return;
            }

            if (this.SearchProgressChanged != null)
            {
                this.SearchProgressChanged(this, p_EventArgs);
            }
        }

        /// <summary>
        /// This event is fired everytime an exception occurs when a single item is processed during the search process.
        /// It is possible to handle or ignore the exception and mark this in the SearchExceptionEventArgs
        /// If e.g. the exception is permanent and is left unhandled the search will cancel, a FileList.SearchCompleted
        /// event will immediately follow which passes the Exception in the event args again, so it can be finally handled.
        /// </summary>
        [Category("ShellBrowser")]
        [Description("This event is fired everytime an exception occurs when a single item is processed during the search process. " +
            "It is possible to handle or ignore the exception and mark this in the SearchExceptionEventArgs " +
            "If e.g. the exception is permanent and is left unhandled the search will cancel, a FileList.SearchCompleted " +
            "event will immediately follow which passes the Exception in the event args again, so it can be finally handled.")]
        public event EventHandler<SearchExceptionEventArgs> SearchExceptionOccurred;

        #endregion
    }
}
