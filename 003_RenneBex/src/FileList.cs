using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Windows.Forms;
using System.Security;
using System.Security.Permissions;
using System.Collections.Generic;
using PropertySystem;
using RenneBex.IO;
using System.Collections;

namespace RenneBex
{
    /// <summary>
    /// The FileList class represents a list view control that displays files and folders which may reside in different locations.
    /// Items can be added directly or collected by a background search that uses the <see cref="FileList.SearchOptions"/>.
    /// While a search path is monitored, shell change notifications keep the list up to date.
    /// </summary>
    [ToolboxBitmap(typeof(ModuleRoot), "RenneBex.Resources.FileList.png"),
    ToolboxItem(true),
    Description("Use the Filelist if you want to search for files or folders within a specific path. You can also display several files residing in different folders, and allow the user to use drag&drop operations to manage the files.")]
    public partial class FileList : CustomFileList<FileListItem>, IFileMatcher
    {
        #region Private/Static constants, Member-Variables
        //Up to this number of items, shell change notifications still add or remove items of the list:
        private const int MAX_ADD_ON_SEARCH_COMPLETED = 5000;

        //The options that can be used to specify the search criteria: search pattern, recursive search, file or folder search, etc
        private SearchOptions m_SearchOptions;
        //the searcher. This searcher searches for files and folders, then calls an IFileMatcher handler to decide if result is a match. Finally it raises its own results.
        private SearchWorker m_Searcher;
        //The BackgroundWorker of the current search; reports of earlier workers are ignored.
        private BackgroundWorker m_SearcherWorker;
        //Flag that tells whether the "In Folder" item has already been added to the header context menu:
        private bool m_ColumnsCleared = false;

        //Handlers of the public events
        private System.EventHandler<EventArgs> m_SizeOrCountRefreshed;
        private System.EventHandler<FileMatchEventArgs> m_FileMatches;
        private System.EventHandler<SearchCompletedEventArgs> m_SearchCompleted;
        private System.EventHandler<SearchProgressChangedEventArgs> m_SearchProgress;
        private System.EventHandler<SearchExceptionEventArgs> m_SearchExceptionOccurred;

        //Position in the header context menu for the item that represents the SHCOLUMNID.PARENTFOLDER.
        private int m_Column_IN_FOLDER = 1;
        //Set while InitColumns builds the columns:
        private bool m_Updating;
        //The cache flag of the list's folder (its columns are built), and the column order and widths kept per folder:
        private bool m_ColumnsInitialized
        {
            get { return IsCacheFlagSet(); }
            set { SetCacheFlag(value); }
        }
        private ColumnPropertiesCache HardCodedFolderSpecialConfigs
        {
            get { return GetColumnPropertiesCache(); }
        }

        #endregion
        #region Destructor
        /// <summary>
        /// Releases any unmanaged resources and perform other cleanup operations before the <see cref="FileList"/>
        /// instance is reclaimed by garbage collection.
        /// </summary>
        /// <param name="disposing">If true, resources will be released.</param>
        protected override void Dispose(bool disposing)
        {
            //Stop a running search
            if (m_Searcher != null)
            {
                // A running search is cancelled before the control is disposed, so the worker does
                // not keep reporting into a disposed list.
                m_Searcher.Cancel();
            }

            base.Dispose(disposing);
        }

        #endregion

        #region ctor
        /// <summary>
        /// Default constructor: Initializes a new instance of the <see cref="FileList"/>component.
        /// </summary>
        public FileList()
            : base()
        {
            this.SearchOptions = new SearchOptions();
            this.HeaderRightClick += new System.EventHandler(this.DisplayHeaderContextMenu);
            this.ShellChangeNotifier.Change += new EventHandler<ChangeNotificationEventArgs>(OnShellChangeNotified);
            // Only these shell events are delivered; OnShellChangeNotified acts on renames,
            // deletions, folder removal and directory updates among them.
            this.ShellChangeNotifier.EventFilter = NotificationEvents.SHCNE_RENAMEITEM | NotificationEvents.SHCNE_CREATE | NotificationEvents.SHCNE_DELETE | NotificationEvents.SHCNE_MKDIR | NotificationEvents.SHCNE_RMDIR | NotificationEvents.SHCNE_DRIVEREMOVED | NotificationEvents.SHCNE_DRIVEADD | NotificationEvents.SHCNE_UPDATEDIR | NotificationEvents.SHCNE_UPDATEITEM | NotificationEvents.SHCNE_DRIVEADDGUI | NotificationEvents.SHCNE_RENAMEFOLDER;
            
            base.AutomaticRefresh_Internal = true;

            base.ItemSelectionChanged += new ListViewItemSelectionChangedEventHandler(ItemSelectionChange);
            base.Initialized_Internal = true;
        }

        #endregion

        #region ItemSelectionChange

        /// <summary>
        /// Overridden. <see cref="System.Windows.Forms.ListView.ItemSelectionChanged"/>.
        /// </summary>
        internal override void ItemSelectionChange(object sender, System.Windows.Forms.ListViewItemSelectionChangedEventArgs e)
        {
            base.ItemSelectionChange(sender, e);

            if (ShellControlConnector != null)
            {
                // With no selection the connector is told about an empty selection; with several
                // selected items it is not notified at all.
                if(SelectedItems.Count == 0)
                {
                    ShellControlConnector.SelectedFileChanged(this, null);
                    return;
                }
                if (SelectedItems.Count == 1)
                {
                    ShellListBaseItem itm = SelectedItems[0];
                    // A single selected item with an invalid id list is not passed on to the
                    // connector.
                    if (!itm.AbsoluteItemIdList.IsInvalid)
                    {
                        ShellControlConnector.SelectedFileChanged(this, itm.AbsoluteItemIdList);
                    }
                }
            }
        }
        #endregion
        #region Sorting

        #region Compare
        /// <summary>
        /// Compares two ItemIdList objects. The columns are displayed at the header row in the order of the ShellColumn
        /// </summary>
        /// <param name="x">first item or first ItemIdList</param>
        /// <param name="y">second item or second ItemIdList</param>
        /// <returns>-1 if first item is smaller than the second item, 0 if the items are equal or 1 if the first item is
        /// larger than the second item</returns>
        [Description("Compare two LIST_ITEM objects with their ItemIdList with each other. User added columns will be compared by the Text property of the ShellListItems.")]
        public override int Compare(object x, object y)
        {
            if (SortColumn < 0)
            {
                return 0;
            }

            FileListItem item1 = x as FileListItem;
            FileListItem item2 = y as FileListItem;
            if (item1 == null || item2 == null)
            {
                return 0;
            }
            int column = SortColumn;
            if (column > Columns.Count - 1)
            {
                return 0;
            }

            SHCOLUMNID sortCol = Columns[column].ShellColumnId;
            // Multiplying a comparison by -1 flips it for descending order, e.g. a result of 1
            // becomes -1.
            int sortReverse = Sorting == SortOrder.Ascending ? 1 : -1;
            int result;

            // The column id read from Columns[column] is replaced by SortColumnShellID here, so
            // every branch below is chosen by SortColumnShellID; the bounds check above only
            // guards the IsCustomColumn lookup and the early return.
            sortCol = SortColumnShellID;
            if (sortCol.Equals(SHCOLUMNID.ShellColumnParentFolder))
            {
                //Items of the same folder are sorted folders first, then by path
                result = sortReverse * string.Compare(item1.GetParentPath(), item2.GetParentPath(), StringComparison.OrdinalIgnoreCase);
                // Within one parent folder, folders come before files regardless of sort
                // direction, because this tie-break is not multiplied by sortReverse.
                if (result == 0)
                {
                    if (item1.IsFolder != item2.IsFolder)
                    {
                        result = item1.IsFolder ? -1 : 1;
                    }
                    if (result == 0)
                    {
                        result = sortReverse * string.Compare(item1.Path, item2.Path, StringComparison.OrdinalIgnoreCase);
                    }
                }
                return result;
            }

            sortCol = SortColumnShellID;
            if (sortCol.Equals(SHCOLUMNID.ShellColumnName))
            {
                // Folders always sort before files by name, in both directions; only the file
                // names themselves are compared in reverse when sorting descending.
                if (item1.IsFolder != item2.IsFolder)
                {
                    if (!item1.IsFolder)
                    {
                        return 1;
                    }
                    return -1;
                }

            return sortReverse * string.Compare(RenneBex.IO.Path.GetFileName(item1.Path), RenneBex.IO.Path.GetFileName(item2.Path), StringComparison.OrdinalIgnoreCase);
            }

            sortCol = SortColumnShellID;
            // A negative stored size excludes an item from size sorting, so such pairs fall
            // through to the later comparisons instead.
            if (sortCol.Equals(SHCOLUMNID.ShellColumnSize) && item1.GetStoredFileSize() >= 0 && item2.GetStoredFileSize() >= 0)
            {
                result = item1.GetStoredFileSize().CompareTo(item2.GetStoredFileSize());
                if (result == 0)
                {
                    if (item1.IsFolder != item2.IsFolder)
                    {
                        result = (item1.IsFolder ? -1 : 1);
                    }
                    if (result == 0)
                    {
                        result = string.Compare(item1.Path, item2.Path, StringComparison.OrdinalIgnoreCase);
                    }
                }

                // Here the whole result, including the folder-before-file tie-break, is reversed,
                // so in descending order files of equal size come before folders; this differs
                // from the parent folder branch.
                return sortReverse * result;
            }

            sortCol = SortColumnShellID;
            if (sortCol.Equals(SHCOLUMNID.ShellColumnElementType) || sortCol.Equals(SHCOLUMNID.ShellColumnType))
            {
                // Type sorting compares the type names derived from extension and folder state, so
                // no shell lookup of the items is needed.
                return sortReverse * string.Compare(PropertySystemHelper.GetFileType(RenneBex.IO.Path.GetExtension(item1.Path), item1.IsFolder),
                                                    PropertySystemHelper.GetFileType(RenneBex.IO.Path.GetExtension(item2.Path), item2.IsFolder),
                                                    StringComparison.OrdinalIgnoreCase);
            }

            //On Vista or later, columns that are not custom columns are compared by their property values
            if (ShellBrowserBase.IsVistaOrLater && !IsCustomColumn(column))
            {
                //Default column sorting will be done using Vista native funcionality
                object v1 = item1.GetVariantValue(SortColumnShellID, true);
                object v2 = item2.GetVariantValue(SortColumnShellID, true);
                // Both values are fetched for SortColumnShellID, which is the same property for
                // both items, so VariantCompare compares like with like.
                return sortReverse * PropertySystem.NativeMethods.VariantCompare(ref v1, ref v2);
            }

            // Subitems are filled only when both items have a valid id list; CustomCompare then
            // works on whatever text the items already hold.
            if (!item1.AbsoluteItemIdList.IsInvalid && !item2.AbsoluteItemIdList.IsInvalid)
            {
                item1.EnsureSubitemsFilled();
                item2.EnsureSubitemsFilled();
            }

            return CustomCompare(item1, item2, sortReverse);
        }
        #endregion
        #endregion

        #region Adding Files

        #region Add File

        /// <summary>
        /// Adds a file or folder to the FileList.
        /// </summary>
        public FileListItem Add(string pPath, bool pChecked)
        {
            FileListItem item = Add(pPath, pChecked, false);
            // With checkboxes shown, the added item is run through CheckBoxHit by its path.
            if (CheckBoxes)
                CheckBoxHit(item.Path);
            return item;
        }
        #endregion
        #endregion

        #region OnDrawItem

        /// <summary>
        /// Overridden. <see cref="System.Windows.Forms.ListView.OnDrawItem"/>.
        /// </summary>
        /// <paramref name="e"/>
        protected override void OnDrawItem(DrawListViewItemEventArgs e)
        {
            e.DrawDefault = true;
            base.OnDrawItem(e);
        }
        #endregion

        #region SEARCHING

        #region Search(string p_StartingDirectory)
        /// <summary>
        /// Starts a background thread to search the contents of the specified path 
        /// for files and folders with the specified <see cref="RenneBex.SearchOptions"/>.
        /// </summary>
        /// <param name="pPath">The search path: Must a valid path to an existing directory</param>
        /// <exception cref="ArgumentException">The specified path does not exist</exception>
        public void Search(string pPath)
        {
            Search(pPath, false);
        }

        /// <summary>
        /// Starts a background thread to search the contents of the specified path 
        /// for files and folders with the specified <see cref="RenneBex.SearchOptions"/>.
        /// </summary>
        /// <param name="pPath">The search path: Must a valid path to an existing directory</param>
        /// <param name="pEstimate">true if the search should only be executed for a statistical estimation.</param>
        public void Search(string pPath, bool pEstimate)
        {
            if (!Directory.Exists(pPath))
            {
                throw new ArgumentException("No valid, existing directory passed as p_Path parameter");
            }
            Search(new string[] { pPath }, pEstimate);
        }

        /// <summary>
        /// Starts a background thread to search the contents of the specified paths 
        /// for files and folders with the specified <see cref="RenneBex.SearchOptions"/>.
        /// </summary>
        /// <param name="pPaths">An array of search path strings (must be valid paths of existing directories)</param>
        public void Search(string[] pPaths)
        {
            Search(pPaths, false);
        }

        /// <summary>
        /// Starts a background thread to search the contents of the specified paths 
        /// for files and folders with the specified <see cref="RenneBex.SearchOptions"/>.
        /// </summary>
        /// <param name="pPaths">An array of search path strings (must be valid paths of existing directories)</param>
        /// <param name="pEstimate">true if the search should only be executed for a statistical estimation.</param>
        public void Search(string[] pPaths, bool pEstimate)
        {
            Search(pPaths, pEstimate, false);
        }

        /// <summary>
        /// Starts a background thread to search the contents of the specified paths 
        /// for files and folders with the specified <see cref="RenneBex.SearchOptions"/>.
        /// </summary>
        /// <param name="pEstimate">true if the search should only be executed for a statistical estimation.</param>
        /// <param name="pPaths">An array of search path strings (must be valid paths of existing directories)</param>
        /// <param name="pThrowExceptionOnInvalidPath">Specifies whether the search should be canceled if an invalid directory is specified</param>
        public void Search(string[] pPaths, bool pEstimate, bool pThrowExceptionOnInvalidPath)
        {
            //Create the list with the valid paths
            List<string> paths = new List<string>();
            // Paths that do not exist are silently dropped unless pThrowExceptionOnInvalidPath is
            // set, so the search may run on an empty set of paths.
            foreach (string s in pPaths)
            {
                if (Directory.Exists(s))
                {
                    paths.Add(s);
                }
                else
                {
                    if (pThrowExceptionOnInvalidPath)
                    {
                        throw new ArgumentException("No valid, existing directory passed as p_Paths parameter");
                    }
                }
            }
            pPaths = paths.ToArray();

            //register the search paths at the change notifier
            this.ShellChangeNotifier.BeginUpdate();
            // Clearing first means only the paths of the latest search are watched.
            this.ShellChangeNotifier.Directories.Clear();
            foreach (string dir in pPaths)
            {
                this.ShellChangeNotifier.Directories.Add(dir);
            }
            this.ShellChangeNotifier.Recursive = this.SearchOptions.RecursiveSearch;
            // The constructor already subscribes this handler. It is detached before being attached
            // again, so each notification is handled once however often Search is called.
            this.ShellChangeNotifier.Change -= new EventHandler<ChangeNotificationEventArgs>(OnShellChangeNotified);
            this.ShellChangeNotifier.Change += new EventHandler<ChangeNotificationEventArgs>(OnShellChangeNotified);
            this.ShellChangeNotifier.EndUpdate();

            BackgroundWorker bgw = new BackgroundWorker();
            bgw.WorkerReportsProgress = true;
            bgw.WorkerSupportsCancellation = true;
            bgw.ProgressChanged += new ProgressChangedEventHandler(OnWorkerProgressChanged);
            bgw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(OnWorkerCompleted);

            //Create a new seacher and execute the search in a separate thread
            byte sectionsToExtract = 0;
            // An estimating search passes 2 as the sections value to the searcher, a normal search
            // passes 0.
            if (pEstimate)
            {
                sectionsToExtract = 2;
            }
            // The previous searcher is cancelled before its reference is replaced.
            if (m_Searcher != null)
            {
                m_Searcher.Cancel();
            }
            m_SearcherWorker = bgw;
            m_Searcher = new SearchWorker(m_SearchOptions, pPaths, bgw, this, sectionsToExtract);
            m_Searcher.AddExceptionHandler(new EventHandler<SearchExceptionEventArgs>(OnSearcherExceptionOccurred));
            m_Searcher.Start();
        }

        private void OnSearcherExceptionOccurred(Object o, SearchExceptionEventArgs e)
        {
            if (m_SearchExceptionOccurred != null)
            {
                m_SearchExceptionOccurred(o, e);
            }
        }

        internal void OnShellChangeNotified(object sender, ChangeNotificationEventArgs e)
        {
            // At or above 5000 items, change notifications no longer add or remove items, so a
            // large result list is not kept current.
            if (ShouldIgnoreChanges() || Items.Count >= MAX_ADD_ON_SEARCH_COMPLETED)
            {
                return;
            }

            IFileMatcher s = this;
            // In a files-only search, folder rename, creation and removal events are dropped
            // before the switch, so a renamed folder stays in the list under its old path.
            if ((e.Event & (NotificationEvents.SHCNE_RENAMEFOLDER | NotificationEvents.SHCNE_RMDIR | NotificationEvents.SHCNE_MKDIR)) != 0 &&
                this.m_SearchOptions.FilesOnly)
            {
                //we cannot add a folder to a file search.
                return;
            }

            switch (e.Event)
            {
                case NotificationEvents.SHCNE_RENAMEITEM:
                case NotificationEvents.SHCNE_RENAMEFOLDER:
                    // A renamed item is only added under its new path if the old path was in the
                    // list and the new path still matches the search options (its name and its own find data).
                    if (Remove(e.Path1) != null)
                    {
                        WIN32_FIND_DATA fd;
                        ShellApi.NativeMethods.FindClose(PathCollection.FindFirstFile(e.Path2, out fd));
                        m_SearchOptions.CurrentlySearchedItem = fd;
                        if (!m_SearchOptions.FilterMatches(RenneBex.IO.Path.GetFileName(e.Path2)) || !s.FileMatches(m_SearchOptions, e.Path2))
                        {
                            break;
                        }
                        Add(e.Path2);
                    }
                    break;

                case NotificationEvents.SHCNE_DELETE:
                    Remove(e.Path1);
                    break;

                case NotificationEvents.SHCNE_RMDIR:
                    Remove(e.Path1);
                    break;

                case NotificationEvents.SHCNE_UPDATEDIR:
                    //the content of a directory has changed: check the folder items that contain it again
                    foreach (FileListItem itm in Items)
                    {
                        if (!itm.GetIsPathBeingChecked() && PathCollection.IsSubPathOf(e.Path1, itm.FullPath))
                        {
                            itm.SetIsPathBeingChecked(true);
                            WorkerThreadPool.Instance.AddWorkItem(new FolderSizeWorkItem(itm, this, EnsureWorkItemTag()));
                        }
                    }
                    break;
            }
        }

        #endregion

        #region SearchCancel
        /// <summary>
        /// Cancels the search process, in case a search is currently running, otherwise does nothing.
        /// </summary>
        public void SearchCancel()
        {
            if (m_Searcher != null)
            {
                m_Searcher.Cancel();
            }
        }

        #endregion

        #region SearchEvents

        #region SizeOrCountRefreshed

        /// <summary>
        /// Raises the <see cref="SizeOrCountRefreshed"/> event.
        /// </summary>
        internal void RaiseSizeOrCountRefreshed()
        {
            System.EventHandler<EventArgs> eh = m_SizeOrCountRefreshed;
            if (eh != null)
            {
                eh(this, new EventArgs());
            }
        }
        #endregion

        #region SearchProgressChanged/ReportProgress/BackgroundWorker stuff

        /// <summary>
        /// This method handles the progress reports of the BackgroundWorker and adds the found items to the list.
        /// </summary>
        internal void OnWorkerProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e)
        {
            if (sender != m_SearcherWorker)
            {
                return;
            }
            SearchProgressChangedEventArgs args = e.UserState as SearchProgressChangedEventArgs;
            // Results are moved into the list only when the report has matches; BeginUpdate and
            // EndUpdate keep the list from redrawing for each added item.
            if (args.MatchCount > 0)
            {
                BeginUpdate();
                m_Searcher.DrainResults(this);
                EndUpdate();
            }
            OnSearchProgressChanged(args);
        }

        /// <summary>
        /// This method is invoked when the BackgroundWorker of the search has finished.
        /// </summary>
        internal void OnWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (sender != m_SearcherWorker)
            {
                return;
            }
            SearchCompletedEventArgs args = null;
            if (e.Error != null)
            {
                args = new SearchCompletedEventArgs(e.Error);
            }
            else if (e.Cancelled)
            {
                // A cancelled search discards the queued results instead of adding them.
                args = new SearchCompletedEventArgs(e.Cancelled);
                m_Searcher.ClearQueue();
            }
            else
            {
                // A completed search drains results that arrived after the last progress report,
                // so none are lost.
                m_Searcher.DrainResults(this);
                args = new SearchCompletedEventArgs();
            }
            OnSearchCompleted(args);
        }
        #endregion

        #region FileMatches
        /// <summary>
        /// Checks if the given file matches the defined search criteria in <see cref="RenneBex.SearchOptions"/>
        /// </summary>
        /// <param name="p_SearchOptions">The search options to use</param>
        /// <param name="filename">The absolute filename</param>
        /// <returns>True if the file is a match</returns>
        public virtual bool FileMatches(SearchOptions p_SearchOptions, string filename)
        {
            if (p_SearchOptions == null)
                throw new ArgumentNullException("p_SearchOptions");

            bool fileMatches = true;
            try
            {
                // When the search options provide find data, attributes and times are taken from
                // it; otherwise only the time intervals are checked by reading the file times from
                // disk, and the hidden and files-only rules are not applied.
                WIN32_FIND_DATA? findData = p_SearchOptions.GetFindInfo();
                if (findData.HasValue)
                {
                    findData = p_SearchOptions.GetFindInfo();
                    WIN32_FIND_DATA fd = findData.Value;

                    bool isDirectory = ((int)fd.dwFileAttributes & (int)System.IO.FileAttributes.Directory) > 0;
                    bool isHidden = ((int)fd.dwFileAttributes & (int)System.IO.FileAttributes.Hidden) > 0;

                    //A folder never matches a files-only search, a hidden item only if hidden items are included
                    if (p_SearchOptions.FilesOnly && isDirectory)
                    {
                        fileMatches = false;
                    }
                    else
                    {
                        // A non-folder item, or any item when not files-only, matches only if
                        // hidden items are included or the item is not hidden.
                        fileMatches = p_SearchOptions.IncludeHidden || !isHidden;
                    }

                    //A file matches only within the size range of the options
                    if (fileMatches && !isDirectory)
                    {
                        long size = ((long)fd.nFileSizeHigh << 32) | fd.nFileSizeLow;
                        fileMatches = size >= p_SearchOptions.MinFileSize && size <= p_SearchOptions.MaxFileSize;
                    }

                    //Check if the fd.ft* times match with the given criteria
                    if (fileMatches && p_SearchOptions.CreationInterval != null)
                    {
                        DateTime ofCreation = ShellApi.FiletimeToDateTime(fd.ftCreationTime);
                        fileMatches = p_SearchOptions.CreationInterval.IsInInterval(ofCreation);
                    }
                    if (fileMatches && p_SearchOptions.AccessInterval != null)
                    {
                        DateTime ofAccess = ShellApi.FiletimeToDateTime(fd.ftLastAccessTime);
                        fileMatches = p_SearchOptions.AccessInterval.IsInInterval(ofAccess);
                    }
                    if (fileMatches && p_SearchOptions.LastWriteInterval != null)
                    {
                        DateTime ofLastWrite = ShellApi.FiletimeToDateTime(fd.ftLastWriteTime);
                        fileMatches = p_SearchOptions.LastWriteInterval.IsInInterval(ofLastWrite);
                    }
                }
                else
                {
                    if (p_SearchOptions.CreationInterval != null)
                    {
                        fileMatches &= p_SearchOptions.CreationInterval.IsInInterval(RenneBex.IO.File.GetCreationTime(filename));
                    }
                    if (p_SearchOptions.AccessInterval != null)
                    {
                        fileMatches &= p_SearchOptions.AccessInterval.IsInInterval(RenneBex.IO.File.GetLastAccessTime(filename));
                    }
                    if (p_SearchOptions.LastWriteInterval != null)
                    {
                        fileMatches &= p_SearchOptions.LastWriteInterval.IsInInterval(RenneBex.IO.File.GetLastWriteTime(filename));
                    }
                }
                #region Handle all errors so that this actually works as a bool method
            }
            catch (ArgumentNullException)
            {
                fileMatches = false;
            }
            catch (System.UnauthorizedAccessException)
            {
                fileMatches = false;
            }
            catch (System.NotSupportedException)
            {
                fileMatches = false;
            }
            catch (System.IO.FileNotFoundException)
            {
                fileMatches = false;
            }
            #endregion
            // Handlers of SearchFileMatches see the computed result and may override it; their
            // value is what is returned.
            FileMatchEventArgs e = new FileMatchEventArgs(filename);
            e.FileMatchesSearchCriterion = fileMatches;
            OnFileMatches(e);
            return e.FileMatchesSearchCriterion;
        }

        #endregion

        #endregion

        #endregion

        /// <summary>
        /// Selects the personal folder as location of the connected ShellBrowser, or the temp folder if that is not valid.
        /// </summary>
        /// <returns>true if a valid location could be set</returns>
        protected override bool Reset()
        {
            this.ShellBrowser.SpecialFolder = ShellFolder.MyDocuments;
            // The personal folder is tried first, then the temp folder; false means neither is a
            // valid location.
            if (!this.ShellBrowser.CheckIfValid(false, true))
            {
                this.ShellBrowser.Folder = RenneBex.IO.Path.GetTempPath();
                if (!this.ShellBrowser.CheckIfValid(false, true))
                {
                    return false;
                }
            }
            return true;
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            // The columns are built once the list has its handle.
            InitColumns();
        }

		#region InitColumns
		/// <summary>
		/// Creates the colums for the in the upper part of the listview in relation to the viewmode.
		/// </summary>
		protected override void InitColumns()
		{
			// Columns are built only once, in Details or Tile view, outside the designer, and only
			// when the browser can be placed on a valid folder.
			if( this.IsInitializing || this.DesignMode )
				return;

			if( this.ViewState != ViewState.Details && this.ViewState != ViewState.Tile )
				return;

			if( Columns.Count > 0 )
				return;

			if( !this.Reset() )
				return;

			this.BeginUpdate();

			this.m_Updating = true;

			try
			{
				if( !this.m_ColumnsInitialized )
				{
				    // Every shell column index below 290 is probed and those visible by default
				    // are added with their default width.
				    for( int _colIndex = 0; _colIndex < 290; _colIndex++ )
				    {
						int width;

						if( IsColumnVisibleByDefault( _colIndex, out width ) )
							InternalColumns.AddHeader( _colIndex ).Width = width;
				    }

					// The parent folder column is pinned at index 1 and the cached index is then
					// updated to match.
					InternalColumns.AddHeader( 1, SHCOLUMNID.ShellColumnParentFolder ).FixedPosition = true;

					UpdateInFolderColumnIndex(); 
				}
				else
				{
					this.ClearColumns();

					SHCOLUMNID[] _visibleColumns = HardCodedFolderSpecialConfigs[ this.ShellBrowser.FolderIdList ].VisibleColumns;

					for( int _index = 0; _index < _visibleColumns.Length; _index++ )
					{
						SHCOLUMNID _columnId = _visibleColumns[ _index ];

						if( _columnId.IsCustomId() ) // not supported
							continue;

						RenneBexColumnHeader _currentColumn = InternalColumns.AddHeader( _columnId ) as RenneBexColumnHeader;
						_currentColumn.Width = HardCodedFolderSpecialConfigs[ this.ShellBrowser.FolderIdList ].ColumnWidths[ _currentColumn.ShellIndex ];

						if( _currentColumn.ShellColumnId == SHCOLUMNID.ShellColumnParentFolder )
						{
							_currentColumn.FixedPosition = true;
						}
					}
				}
			}
			finally
			{
				// Runs even if building fails, so the initialized flag reflects what was really
				// added and updating always ends.
				this.m_ColumnsInitialized = this.Columns.Count > 0;
				this.DoAutoSizeColumn();
				this.EndUpdate();
				this.m_Updating = false;
			}

			OnCreateColumns();
		}

		#endregion

        protected override int ShowColumn(SHCOLUMNID pShellColumnId)
        {
            const int lastKnownColumnsCount = -1;

            int index = lastKnownColumnsCount;
            // The parent folder column is always inserted at position 1, any other column at index
            // -1.
            if (pShellColumnId == SHCOLUMNID.ShellColumnParentFolder)
            {
                index = 1;
            }
            int newIndex = this.Columns.Insert(index, pShellColumnId).Index;
            SaveColumnSettings();
            return newIndex;
        }

        protected internal override void UpdateSubitemsAfterColumnGetsVisible(SHCOLUMNID p_ColID, int p_LocalIndex)
        {
            // One ShellBrowser is reused for every item by switching its id list, and it is
            // disposed after the loop.
            using (ShellBrowser item = new ShellBrowser())
            {
                bool hasCustomColumns = this.InternalColumns.HasCustomColumns();
                for (int i = 0; i < Items.Count; i++)
                {
                    // Items without a loaded icon are skipped unless custom columns exist, and
                    // then they get an empty subitem so subitem positions stay aligned with the
                    // columns.
                    if (Items[i].ImageIndex >= 0 || hasCustomColumns)
                    {
                        //Items without a loaded icon index only get an empty subitem for the new column.
                        FileListItem fItem2 = Items[i];
                        if (fItem2 != null)
                        {
                            item.AbsoluteItemIdList =
                                fItem2.AbsoluteItemIdList;
                            string text;
                            if (Items[i].ImageIndex < 0)
                            {
                                text = string.Empty;
                            }
                            else
                            {
                                text =
                                    item.GetColumnText(
                                        p_ColID, false);
                            }
                            fItem2.InsertSubItem(
                                p_LocalIndex, text);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clears the columns. The header context menu gets its "In Folder" entry again when it is displayed the next time.
        /// </summary>
        public override void ClearColumns()
        {
            // Resetting the flag lets the next header menu display insert the "In Folder" entry
            // again.
            m_ColumnsCleared = false;
            base.ClearColumns();
        }

        /// <summary>
        /// Completes the details of the passed item.
        /// </summary>
        /// <param name="aItem">The item to be completed</param>
        protected override void CompleteDetails(FileListItem aItem)
        {
            if (aItem == null) { throw new ArgumentNullException("aItem"); }
            if (aItem.ListView is FileList)
            {
                aItem.FillSubitems();
            }
            aItem.CompleteDetails(this);
            
        }
        protected override void DisplayHeaderContextMenu(object sender, EventArgs e)
        {
            if (HeaderMenuStrip == null)
            {
                return;
            }
            // The "In Folder" entry is inserted only once per column reset, at position
            // m_Column_IN_FOLDER.
            if (!m_ColumnsCleared && m_Column_IN_FOLDER >= 0)
            {
                ColumnMenuItem mi = null;
                try
                {
                    mi = new ColumnMenuItem(this.ShellBrowser.GetColumnText(SHCOLUMNID.ShellColumnParentFolder, true));
                    mi.CheckOnClick = true;
                    mi.Checked = this.IsColumnVisible(SHCOLUMNID.ShellColumnParentFolder);
                    mi.Click += new System.EventHandler(this.OnHeaderContextMenuClick);
                    mi.SetColumn(SHCOLUMNID.ShellColumnParentFolder);
                    HeaderMenuStrip.Items.Insert(m_Column_IN_FOLDER, mi);
                    // Setting mi to null after it is handed to the menu keeps the finally block
                    // from disposing an item the menu now holds; it is only disposed if creating
                    // or inserting it failed.
                    mi = null;
                }
                finally
                {
                    if (mi != null)
                    {
                        mi.Dispose();
                    }
                }
                m_ColumnsCleared = true;
            }
            base.DisplayHeaderContextMenu(sender, e);
        }


        #region public Events

        #region SizeOrCountRefreshed

        /// <summary>
        /// This event occurs if the FileList.TotalFileCount or FileList.TotalFileSize were refreshed.
        /// </summary>
        [Category("ShellBrowser"),
        Description("This event occurs if the FileList.TotalFileCount or FileList.TotalFileSize were refreshed.")]
        public event System.EventHandler<EventArgs> SizeOrCountRefreshed
        {
            add
            {
                // Handlers are combined and swapped with CompareExchange, retrying while another
                // thread changed the field meanwhile, so concurrent subscribers do not overwrite
                // each other.
                System.EventHandler<EventArgs> oldHandler, newHandler, result;
                result = m_SizeOrCountRefreshed;
                do
                {
                    oldHandler = result;
                    newHandler = (System.EventHandler<EventArgs>)System.Delegate.Combine(oldHandler, value);
                    result = System.Threading.Interlocked.CompareExchange(ref m_SizeOrCountRefreshed, newHandler, oldHandler);
                }
                while (result != oldHandler);
            }
            remove
            {
                System.EventHandler<EventArgs> oldHandler, newHandler, result;
                result = m_SizeOrCountRefreshed;
                do
                {
                    oldHandler = result;
                    newHandler = (System.EventHandler<EventArgs>)System.Delegate.Remove(oldHandler, value);
                    result = System.Threading.Interlocked.CompareExchange(ref m_SizeOrCountRefreshed, newHandler, oldHandler);
                }
                while (result != oldHandler);
            }
        }
        #endregion

        #region FileMatches
        /// <summary>
        /// Register to this event if you want to further investigate the files the component examines.In the 
        /// 'FileMatchEventArgs' you have access to the Filename and can explicitly specify whether the file matches,
        /// e.g. after you performed a pattern match within the data of the file.
        /// </summary>
        [Category("ShellBrowser"),
        Description("Register to this event if you want to further investigate the files the component examines." +
                    "In the 'FileMatchEventArgs' you have access to the Filename and can explicitly specify whether the file matches, "+
                    "e.g. after you performed a pattern match within the data of the file.")]
        public event System.EventHandler<FileMatchEventArgs> SearchFileMatches
        {
            add
            {
                System.EventHandler<FileMatchEventArgs> oldHandler, newHandler, result;
                result = m_FileMatches;
                do
                {
                    oldHandler = result;
                    newHandler = (System.EventHandler<FileMatchEventArgs>)System.Delegate.Combine(oldHandler, value);
                    result = System.Threading.Interlocked.CompareExchange(ref m_FileMatches, newHandler, oldHandler);
                }
                while (result != oldHandler);
            }
            remove
            {
                System.EventHandler<FileMatchEventArgs> oldHandler, newHandler, result;
                result = m_FileMatches;
                do
                {
                    oldHandler = result;
                    newHandler = (System.EventHandler<FileMatchEventArgs>)System.Delegate.Remove(oldHandler, value);
                    result = System.Threading.Interlocked.CompareExchange(ref m_FileMatches, newHandler, oldHandler);
                }
                while (result != oldHandler);
            }
        }

        protected void OnFileMatches(FileMatchEventArgs p_EventArgs)
        {
            if (m_FileMatches != null)
            {
                m_FileMatches(this, p_EventArgs);
            }
        }
        #endregion


        #region SearchCompleted
        /// <summary>
        /// This event is fired when a search operation is complete, has been cancelled, or an error has been thrown.
        /// </summary>
        [Category("ShellBrowser"),
        Description("This event is fired when a search operation is complete, has been cancelled, or an error has been thrown.")]
        public event System.EventHandler<SearchCompletedEventArgs> SearchCompleted
        {
            add
            {
                System.EventHandler<SearchCompletedEventArgs> oldHandler, newHandler, result;
                result = m_SearchCompleted;
                do
                {
                    oldHandler = result;
                    newHandler = (System.EventHandler<SearchCompletedEventArgs>)System.Delegate.Combine(oldHandler, value);
                    result = System.Threading.Interlocked.CompareExchange(ref m_SearchCompleted, newHandler, oldHandler);
                }
                while (result != oldHandler);
            }
            remove
            {
                System.EventHandler<SearchCompletedEventArgs> oldHandler, newHandler, result;
                result = m_SearchCompleted;
                do
                {
                    oldHandler = result;
                    newHandler = (System.EventHandler<SearchCompletedEventArgs>)System.Delegate.Remove(oldHandler, value);
                    result = System.Threading.Interlocked.CompareExchange(ref m_SearchCompleted, newHandler, oldHandler);
                }
                while (result != oldHandler);
            }
        }

        protected void OnSearchCompleted(SearchCompletedEventArgs p_EventArgs)
        {
            if (m_SearchCompleted != null)
            {
                m_SearchCompleted(this, p_EventArgs);
            }
        }
        #endregion

        #region SearchProgressChanged
        /// <summary>
        /// This event is fired everytime the progress of the searcher changes, that is, when new items are filled to the
        /// FileList.
        /// </summary>
        [Category("ShellBrowser"),
        Description("This event is fired everytime the progress of the searcher changes, that is, when new items are filled to the FileList.")]
        public event System.EventHandler<SearchProgressChangedEventArgs> SearchProgressChanged
        {
            add
            {
                System.EventHandler<SearchProgressChangedEventArgs> oldHandler, newHandler, result;
                result = m_SearchProgress;
                do
                {
                    oldHandler = result;
                    newHandler = (System.EventHandler<SearchProgressChangedEventArgs>)System.Delegate.Combine(oldHandler, value);
                    result = System.Threading.Interlocked.CompareExchange(ref m_SearchProgress, newHandler, oldHandler);
                }
                while (result != oldHandler);
            }
            remove
            {
                System.EventHandler<SearchProgressChangedEventArgs> oldHandler, newHandler, result;
                result = m_SearchProgress;
                do
                {
                    oldHandler = result;
                    newHandler = (System.EventHandler<SearchProgressChangedEventArgs>)System.Delegate.Remove(oldHandler, value);
                    result = System.Threading.Interlocked.CompareExchange(ref m_SearchProgress, newHandler, oldHandler);
                }
                while (result != oldHandler);
            }
        }

        protected void OnSearchProgressChanged(SearchProgressChangedEventArgs p_EventArgs)
        {
            if (m_SearchProgress != null)
                m_SearchProgress(this, p_EventArgs);
        }
        #endregion

        #region SearchExceptionOccurred
        /// <summary>
        /// This event is fired everytime an exception occurs when a single item is processed during the search process.
        /// It is possible to handle or ignore the exception and mark this in the SearchExceptionEventArgs
        /// If e.g. the exception is permanent and is left unhandled the search will cancel, a FileList.SearchCompleted event
        /// will immediately follow which passes the Exception in the event args again, so it can be finally handled.
        /// </summary>
        [Category("ShellBrowser"),
        Description("This event is fired everytime an exception occurs when a single item is processed during the search process. " +
                    "It is possible to handle or ignore the exception and mark this in the SearchExceptionEventArgs "+
                    "If e.g. the exception is permanent and is left unhandled the search will cancel, a FileList.SearchCompleted event "+
                    "will immediately follow which passes the Exception in the event args again, so it can be finally handled.")]
        public event System.EventHandler<SearchExceptionEventArgs> SearchExceptionOccurred
        {
            add
            {
                System.EventHandler<SearchExceptionEventArgs> oldHandler, newHandler, result;
                result = m_SearchExceptionOccurred;
                do
                {
                    oldHandler = result;
                    newHandler = (System.EventHandler<SearchExceptionEventArgs>)System.Delegate.Combine(oldHandler, value);
                    result = System.Threading.Interlocked.CompareExchange(ref m_SearchExceptionOccurred, newHandler, oldHandler);
                }
                while (result != oldHandler);
            }
            remove
            {
                System.EventHandler<SearchExceptionEventArgs> oldHandler, newHandler, result;
                result = m_SearchExceptionOccurred;
                do
                {
                    oldHandler = result;
                    newHandler = (System.EventHandler<SearchExceptionEventArgs>)System.Delegate.Remove(oldHandler, value);
                    result = System.Threading.Interlocked.CompareExchange(ref m_SearchExceptionOccurred, newHandler, oldHandler);
                }
                while (result != oldHandler);
            }
        }
        #endregion
        #endregion

        #region public Properties


        /// <summary>
        /// This property returns the view style, the filelist displays its items as whether details, tiles or thumbnails
        /// </summary>
        [Category("ShellBrowser"),
        Description("Gets or sets how items are displayed in the ShellListView control."),
        DefaultValue(ViewState.Details),
        Browsable(true)]
        public new ViewState ViewState
        {
            get { return base.ViewState; }
            set
            {
                ViewState oldViewState = base.ViewState;
                if (oldViewState != value)
                {

                    base.ViewState = value;

                    // Item details are reset only when the view state actually changes.
                    ResetItemDetails();

                }
            }
        }

        /// <summary>
        /// The SearchOptions are used to set different options before calling the Search method.
        /// </summary>
        [Category("ShellBrowser"),
        Description("The SearchOptions are used to set different options before calling the Search method."),
        DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Content)]
        public SearchOptions SearchOptions
        {
            get { return m_SearchOptions; }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value", "SearchOptions cannot be null");
                }
                m_SearchOptions = value;
            }
        }

        /// <summary>
        /// This property returns the number of files in the FileList. If the FileList contains folders the files in those particular folders are also counted.
        /// </summary>
        [Category("ShellBrowser"),
        Description("This property returns the number of files in the FileList. If the FileList contains folders the files in those particular folders are also counted.")]
        public int TotalFileCount
        {
            get
            {
                // This counts list items, so a folder counts as one, not as the files it holds.
                return Items.Count;
            }
        }

        /// <summary>
        /// This property returns the size of all files in the FileList. If the FileList contains folders, the foldersize is determined recursively.
        /// </summary>
        [Category("ShellBrowser"),
        Description("This property returns the size of all files in the FileList. If the FileList contains folders, the foldersize is determined recursively.")]
        public long TotalFileSize
        {
            get
            {
                long totalFileSize = 0;

                foreach (FileListItem itm in Items)
                {
                    // Sizes are summed as long; the total covers whatever FileSize each item holds
                    // at that moment.
                    totalFileSize += itm.FileSize;
                }

                return totalFileSize;
            }
        }

        [Browsable(false)]
        public long InFolderColumnIndex
        {
            get { return m_Column_IN_FOLDER; }
        }

        //The "In Folder" entry of the header context menu goes where the parent folder column stands.
        private void UpdateInFolderColumnIndex()
        {
            m_Column_IN_FOLDER = GetIndexOfShColumnId(SHCOLUMNID.ShellColumnParentFolder);
        }
        #endregion
        #region private Methods
        /// <summary>
        /// This method is used from the searcher to pass new lists of files.
        /// </summary>
        /// <param name="list"></param>
        internal List<FileListItem> AddSearchResults(IEnumerable<SearchWorker.FoundItem> list)
        {
            System.Collections.Generic.List<FileListItem> newItems = new List<FileListItem>();
            foreach (SearchWorker.FoundItem itm in list)
            {
                // Items are collected first and added in one AddRange call, then the list change
                // is raised once for the whole batch.
                FileListItem temp = AddPathToTempList(itm.Path, null, false, false, newItems);
                temp.IsFolder = itm.IsDirectory;
                temp.FileSize = itm.Size;
            }
            this.Items.AddRange(newItems.ToArray());
            OnItemListChanged();
            return newItems;
        }
        #endregion

        protected override Type GetSelectedItemCollectionType()
        {
            return typeof(CysarenBaseShellListView.ShellListViewSelectedItemCollection<FileListItem>);
        }
    }
}
