using System;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using System.Collections;
using System.Drawing;
using System.Collections.Generic;
using RenneBex;
using RenneBex.IO;

namespace RenneBex
{
  [ToolboxBitmap(typeof(ToolboxResourceLocator), "RenneBex.Resources.FileList.png")]
  [ToolboxItem(true)]
  [Description("Use the Filelist if you want to search for files or folders within a specific path. You can also display "
        + "several files residing in different folders, and allow the user to use drag&drop operations to manage the files.")]
  public class FileList : CustomFileList<FileListItem>, IFileMatcher
  {
    private SearchOptions searchOptions;
    private BackgroundManager activeSearch;
    private BackgroundWorker activeWorker;
    private int inFolderColumnIndex;

    /// <summary>
    /// Gets or sets how items are displayed in the System.Windows.Forms.ListView control.
    /// </summary>
    [Category("ShellBrowser")]
    [Description("Gets or sets how items are displayed in the ShellListView control.")]
    [DefaultValue(ViewState.Details)]
    [Browsable(true)]
    public new ViewState ViewState
    {
      get { return base.ViewState; }
      set
      {
        // Item details are reset only when the view actually changes, so assigning the current
        // view costs nothing.
        if (base.ViewState != value)
        {
          base.ViewState = value;
          ResetItemDetails();
        }
      }
    }

    [Browsable(false)]
    public long InFolderColumnIndex { get { return inFolderColumnIndex; } }


    [Description("The SearchOptions are used to set different options before calling the Search method.")]
    [Category("ShellBrowser")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    public SearchOptions SearchOptions
    {
      get { return searchOptions; }
      set
      {
        // SearchOptions may never be null, because Search and OnShellChanged read it without
        // checking.
        if (value == null)
          throw new ArgumentNullException("value", "SearchOptions cannot be null");

        searchOptions = value;
      }
    }

    #region public properties

    /// <summary>
    /// This property returns the number of files in the FileList. If the FileList contains folders the files in those particular folders are also counted.
    /// </summary>
    [Category("ShellBrowser")]
    [Description("This property returns the number of files in the FileList. If the FileList contains folders the files in those particular folders are also counted.")]
    public int TotalFileCount { get { return Items.Count; } }

    /// <summary>
    /// This property returns the size of all files in the FileList. If the FileList contains folders, the foldersize is determined recursively.
    /// </summary>
    [Category("ShellBrowser")]
    [Description("This property returns the size of all files in the FileList. If the FileList contains folders, the foldersize is determined recursively.")]
    public long TotalFileSize
    {
      get
      {
        long lSize = 0;

        // Each item counts once by its FileSize; for example items of 100 and 250 bytes give 350.
        foreach (FileListItem item in Items)
          lSize += item.FileSize;

        return lSize;
      }
    }

    #endregion

    #region external preparation (advanced search only)
    /// <summary>
    /// Creates list items for the passed search results and adds them to the list.
    /// </summary>
    /// <param name="list">The search results to add.</param>
    /// <returns>The items that were created.</returns>
    internal List<FileListItem> AddItemsFromEntries(IEnumerable<BackgroundManager.ShellListViewItemSearchData> list)
    {
      // New items are collected in a temporary list and added with a single AddRange, then
      // OnItemListChanged is raised once for the whole batch.
      List<FileListItem> itemsCreated = new List<FileListItem>();

      foreach (BackgroundManager.ShellListViewItemSearchData data in list)
      {
        FileListItem item = AddPathToTempList(data.Path, null, false, false, itemsCreated);
        item.IsFolder = data.IsFolder;
        item.FileSize = data.FileSize;
      }

      // add the created items to our ItemsCollection
      Items.AddRange(itemsCreated.ToArray());

      OnItemListChanged();

      return itemsCreated;
    }
    #endregion

    protected override Type GetSelectedItemCollectionType()
    {
      return typeof(CysarenBaseShellListView.ShellListViewSelectedItemCollection<FileListItem>);
    }

    public FileList()
    {
      // The In Folder column and its header menu entry are placed at index 1, directly after the
      // name column.
      this.inFolderColumnIndex = 1;
      this.SearchOptions = new SearchOptions();
      this.ShellChangeNotifier.Change += new EventHandler<ChangeNotificationEventArgs>(OnShellChanged);
      this.HeaderRightClick += new EventHandler(DisplayHeaderContextMenu);
      // The notifier only reports folder content changes; OnShellChanged handles the delete,
      // rename and interruption cases among them.
      this.ShellChangeNotifier.EventFilter = NotificationEvents.FolderContentChanged;
 
      AutomaticRefresh_Internal = true;
      Initialized_Internal = true;

      this.ItemSelectionChanged += new ListViewItemSelectionChangedEventHandler(this.ItemSelectionChange);
    }

    internal override void ItemSelectionChange(object sender, ListViewItemSelectionChangedEventArgs e)
    {
      base.ItemSelectionChange(sender, e);

      if (this.ShellControlConnector != null)
      {
        // No selection reports null; a single selection is reported only when its ID list is
        // valid; multiple selections report nothing.
        if (this.SelectedItems.Count == 0)
          this.ShellControlConnector.SelectedFileChanged(this, null);
        else if (this.SelectedItems.Count == 1)
        {
          ShellListBaseItem item = this.SelectedItems[0];
          if (!item.AbsoluteItemIdList.IsInvalid)
          {
            this.ShellControlConnector.SelectedFileChanged(this, item.AbsoluteItemIdList);
          }
        }
      }
    }

    /// <summary>
    /// Clean up all running threads.
    /// </summary>
    /// <param name="disposing"></param>
    protected override void Dispose(bool disposing)
    {
      // The field is read into a local first, so the null check and the cancel act on the same
      // snapshot.
      BackgroundManager bm = activeSearch;

      if (bm != null)
        activeSearch.CancelWorker();

      base.Dispose(disposing);
    }


    /// <summary>
    /// Compare two LIST_ITEM objects with their ItemIdList with each other. 
    /// User added columns will be compared by the Text property of the ShellListItems.
    /// </summary>
    /// <param name="x">A ILIST_ITEM</param>
    /// <param name="y">A ILIST_ITEM</param>
    /// <returns></returns>
    [Description("Compare two LIST_ITEM objects with their ItemIdList with each other. "
        + "User added columns will be compared by the Text property of the ShellListItems.")]
    public override int Compare(object x, object y)
    {
      int columnIndex = SortColumn;

      // An out-of-range sort column, or items that are not FileListItem, compare as equal, leaving
      // their order unchanged.
      if (columnIndex < 0 || columnIndex > this.Columns.Count - 1)
        return 0;

      FileListItem item1 = x as FileListItem;
      FileListItem item2 = y as FileListItem;

      if (item1 == null || item2 == null)
        return 0;

      int sortOrder = this.Sorting == SortOrder.Ascending ? 1 : -1;
      int result = 0;

      SHCOLUMNID colID = SortColumnShellID;

      // The parent folder column sorts by DisplayName first; on ties folders come before files
      // regardless of sort direction, then the full path breaks the tie in the chosen direction.
      if (colID.Equals(SHCOLUMNID.ShellColumnParentFolder))
      {
        result = sortOrder * String.Compare(item1.DisplayName, item2.DisplayName, StringComparison.OrdinalIgnoreCase);

        if (result == 0)
        {
          if (item1.IsFolder != item2.IsFolder)
            result = item1.IsFolder ? -1 : 1;

          if (result == 0)
            result = sortOrder * String.Compare(item1.Path, item2.Path, StringComparison.OrdinalIgnoreCase);
        }

        return result;
      }

      colID = SortColumnShellID;

      // In the name column folders always come first, whether sorting ascending or descending;
      // only names of the same kind are ordered by sortOrder.
      if (colID.Equals(SHCOLUMNID.ShellColumnName))
      {
        if (item1.IsFolder != item2.IsFolder)
        {
          if (item1.IsFolder)
            return -1;
          return 1;
        }
        return sortOrder * String.Compare(RenneBex.IO.PathConverter.GetName(item1.Path), RenneBex.IO.PathConverter.GetName(item2.Path), StringComparison.OrdinalIgnoreCase);
      }

      colID = SortColumnShellID;
      // Size sorting is used only when both sizes are non-negative; otherwise the comparison falls
      // through to the later column handlers.
      if (colID.Equals(SHCOLUMNID.ShellColumnSize) && item1.Size >= 0 && item2.Size >= 0)
      {
        result = item1.Size.CompareTo(item2.Size);

        if (result == 0)
        {
          if (item1.IsFolder != item2.IsFolder)
            result = item1.IsFolder ? -1 : 1;

          if (result == 0)
            result = String.Compare(item1.Path, item2.Path, StringComparison.OrdinalIgnoreCase);
        }
        // Unlike the name column, the folder-before-file tiebreak here is multiplied by sortOrder
        // too, so descending order puts files ahead of folders of equal size.
        return sortOrder * result;
      }

      colID = SortColumnShellID;
      if (colID.Equals(SHCOLUMNID.ShellColumnElementType) || colID.Equals(SHCOLUMNID.ShellColumnType))
      {
        return sortOrder * string.Compare(PropertySystemHelper.GetFileType(RenneBex.IO.PathConverter.GetExtension(item1.Path), item1.IsFolder),
          PropertySystemHelper.GetFileType(RenneBex.IO.PathConverter.GetExtension(item2.Path), item2.IsFolder), StringComparison.OrdinalIgnoreCase);
      }

      // On Vista or later, shell columns are compared by their variant property values; custom
      // columns always go to CustomCompare.
      if (ShellBrowserBase.IsVistaOrLater && !IsCustomColumn(columnIndex))
      {
        object value1 = item1.GetVariantValue(SortColumnShellID, true);
        object value2 = item2.GetVariantValue(SortColumnShellID, true);
        return sortOrder * ComparisonHelper.VariantComparer.Compare(ref value1, ref value2);
      }

      // Property descriptors are only loaded for items whose ID lists are valid, before
      // CustomCompare uses them.
      if (!item1.AbsoluteItemIdList.IsInvalid && !item2.AbsoluteItemIdList.IsInvalid)
      {
        item1.LoadPropertyDescriptor();
        item2.LoadPropertyDescriptor();
      }

      return CustomCompare(item1, item2, sortOrder);
    }



    /// <summary>
    /// Add a new path to the FileList.
    /// </summary>
    /// <param name="pPath">The path to add to the list.</param>
    /// <param name="pChecked">Specify wether the item is to be checked (only used if <see cref="ShellListView.CheckBoxes"/> are enabled.</param>
    /// <returns>The <see cref="FileListItem"/> created for the path.</returns>
    public FileListItem Add(string pPath, bool pChecked)
    {
      FileListItem item = this.Add(pPath, pChecked, false);

      // With checkboxes enabled, the new item's check state is applied through CheckBoxHit on its
      // path.
      if (this.CheckBoxes == true)
        CheckBoxHit(item.Path);

      return item;
    }

    protected override void OnDrawItem(DrawListViewItemEventArgs e)
    {
      e.DrawDefault = true;
      base.OnDrawItem(e);
    }


    /// <summary>
    /// Starts a search in the supplied start path.
    /// </summary>
    /// <param name="pPath">Start path for the search.</param>
    public void Search(string pPath)
    {
      Search(pPath, false);
    }

    /// <summary>
    /// Starts a search in the supplied start path.
    /// </summary>
    /// <param name="pPath">Start path for the search.</param>
    /// <param name="pEstimate">If true, the file count is determined in advance.</param>
    public void Search(string pPath, bool pEstimate)
    {
      if (!DirectoryHelper.Exists(pPath))
        throw new ArgumentException("No valid, existing directory passed as p_Path parameter");

      Search(new string[] { pPath }, pEstimate);
    }

    /// <summary>
    /// Starts a search in the supplied start paths.
    /// </summary>
    /// <param name="pPaths">Start paths for the search.</param>
    public void Search(string[] pPaths)
    {
      Search(pPaths, false);
    }

    /// <summary>
    /// Starts a search in the supplied start paths.
    /// </summary>
    /// <param name="pPaths">Start paths for the search.</param>
    /// <param name="pEstimate">If true, the file count is determined in advance.</param>
    public void Search(string[] pPaths, bool pEstimate)
    {
      Search(pPaths, pEstimate, false);
    }

    /// <summary>
    /// Starts a search in the supplied start paths.
    /// </summary>
    /// <param name="pPaths">Start paths for the search.</param>
    /// <param name="pEstimate">If true, the file count is determined in advance.</param>
    /// <param name="pThrowExceptionOnInvalidPath">If true, an exception is thrown when an invalid path is passed.</param>
    public void Search(string[] pPaths, bool pEstimate, bool pThrowExceptionOnInvalidPath)
    {
      BackgroundWorker bw = null;
      List<string> validPaths = new List<string>();

      // checking if paths are valid here
      foreach (string path in pPaths)
      {
        if (DirectoryHelper.Exists(path))
        {
          validPaths.Add(path);
        }
        else if (pThrowExceptionOnInvalidPath)
        {
          throw new ArgumentException("No valid, existing directory passed as p_Paths parameter");
        }
      }

      pPaths = validPaths.ToArray();

      // The notifier's directory list, recursion flag and handler are changed between BeginUpdate
      // and EndUpdate so the watch is reconfigured in one step.
      this.ShellChangeNotifier.BeginUpdate();

      // for safety reasons we clear the directory list of the FSW previously
      this.ShellChangeNotifier.Directories.Clear();

      // refill it
      foreach (string path in pPaths)
      {
        this.ShellChangeNotifier.Directories.Add(path);
      }

      // Recursive watching follows RecursiveSearch, so changes in subfolders are reported only
      // when the search also descends into them.
      this.ShellChangeNotifier.Recursive = this.SearchOptions.RecursiveSearch;

      this.ShellChangeNotifier.Change -= new EventHandler<ChangeNotificationEventArgs>(OnShellChanged);
      this.ShellChangeNotifier.Change += new EventHandler<ChangeNotificationEventArgs>(OnShellChanged);

      this.ShellChangeNotifier.EndUpdate();

      bw = new BackgroundWorker();
      bw.WorkerReportsProgress = true;
      bw.WorkerSupportsCancellation = true;

      bw.ProgressChanged += new ProgressChangedEventHandler(HandleSearchProgress);
      bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(HandleSearchWorkerCompleted);

      // pEstimate selects RootPathEstimation, which counts files in advance, instead of
      // RootPathFill.
      if (activeSearch != null)
        activeSearch.CancelWorker();
      activeWorker = bw;
      activeSearch = new BackgroundManager(searchOptions, pPaths,
          bw, this,
          pEstimate == true ? WorkingMode.RootPathEstimation : WorkingMode.RootPathFill);

      // start it
      activeSearch.ExceptionOccurred += new EventHandler<SearchExceptionEventArgs>(OnSearchExceptionOccurred);
      activeSearch.Start();
    }


    private void OnSearchExceptionOccurred(object sender, SearchExceptionEventArgs e)
    {
      if (this.SearchExceptionOccurred != null)
        this.SearchExceptionOccurred(sender, e);
    }

    #region file search events

    internal void OnShellChanged(object sender, ChangeNotificationEventArgs e)
    {
      // Change notifications are ignored while the list is updating or once it holds 5000 or more
      // items, so large result sets are not kept in sync with the disk.
      if (IsUpdating == true || Items.Count >= 5000)
        return;

      // With FilesOnly set, folder create, delete and rename notifications are dropped, so no
      // folder entry can be added or removed by them.
      if ((e.Event & (NotificationEvents.FolderCreated | NotificationEvents.FolderDeleted | NotificationEvents.FolderRenamed)) != 0)
        if (searchOptions.FilesOnly == true)
          return;

      IFileMatcher matcher = this;

      switch (e.Event)
      {
        case NotificationEvents.FileDeleted:
        case NotificationEvents.FolderDeleted:
          {
            Remove(e.Path1);
            break;
          }

        case NotificationEvents.FileRenamed:
        case NotificationEvents.FolderRenamed:
          {
            // A renamed entry is only re-added under its new path if the old path was in the list
            // and the new path still passes the search filter; a rename of an unlisted file never
            // adds it.
            if (Remove(e.Path1) != null
                && matcher.FileMatches(this.SearchOptions, e.Path2))
            {
              Add(e.Path2);
              break;
            }

            break;
          }

        case NotificationEvents.FolderInterruption:
          {

            foreach (FileListItem item in Items)
            {
              // OperationPending keeps an item from being queued twice while an earlier
              // interruption work item for it is still outstanding.
              if (item.OperationPending == false && PathCollection.IsSubPathOf(e.Path1, item.FullPath))
              {
                item.OperationPending = true;
                WorkerThreadPool.Instance.AddWorkItem(new FileListItemInterruptedWorkItem(item, this, IsBackground));
              }
            }
            break;
          }
      }
    }

    /// <summary>
    /// Cancels the ongoing search. The search is cancelled internally even if no search is running, so if you want to know if a search is running
    /// determine that with the help of the IsSearching property.
    /// </summary>
    public void SearchCancel()
    {
      if (activeSearch != null)
        activeSearch.CancelWorker();
    }

    #endregion

    #region search events

    /// <summary>
    /// Register to this event to be informed if the FileList.TotalFileCount and FileList.TotalFileSize were refreshed.
    /// </summary>
    [Description("This event occurs if the FileList.TotalFileCount or FileList.TotalFileSize were refreshed.")]
    [Category("ShellBrowser")]
    public event EventHandler<EventArgs> SizeOrCountRefreshed;

    /// <summary>
    /// calls any attached event handler for sizeorcountrefreshed
    /// </summary>
    internal void OnSizeOrCountRefreshed()
    {
      if (SizeOrCountRefreshed != null)
        SizeOrCountRefreshed(this, new EventArgs());
    }

    internal void HandleSearchProgress(object sender, ProgressChangedEventArgs e)
    {
      if (sender != activeWorker)
        return;

      // MatchCount above zero means the worker has buffered new matches; they are moved into the
      // list inside BeginUpdate/EndUpdate so the control redraws once per batch.
      SearchProgressChangedEventArgs searchArgs = e.UserState as SearchProgressChangedEventArgs;

      if (searchArgs.MatchCount > 0)
      {
        BeginUpdate();
        activeSearch.StoreItems(this);
        EndUpdate();
      }

      OnSearchProgressChanged(searchArgs);
    }

    internal void HandleSearchWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
      if (sender != activeWorker)
        return;

      SearchCompletedEventArgs args = null;

      // An error takes precedence over cancellation. Cancelled searches discard buffered matches,
      // while successful ones store the remaining matches before SearchCompleted is raised.
      if (e.Error != null)
        args = new SearchCompletedEventArgs(e.Error);
      else if (e.Cancelled == true)
      {
        args = new SearchCompletedEventArgs(e.Cancelled);
        activeSearch.DiscardItems();
      }
      else
      {
        activeSearch.StoreItems(this);
        args = new SearchCompletedEventArgs();
      }

      OnSearchCompleted(args);
    }

    protected override bool Reset()
    {
      ShellBrowser.SpecialFolder = ShellFolder.Personal;

      // The Personal special folder is tried first, then the personal folder path; the result of
      // the second check is returned.
      if (ShellBrowser.CheckIfValid(false, true) == true)
        return true;

      ShellBrowser.Folder = RenneBex.IO.PathConverter.GetPersonalFolderPath();

      return ShellBrowser.CheckIfValid(false, true);
    }

    protected override int ShowColumn(SHCOLUMNID pShellColumnId)
    {
      int index = -1;

      // Only the parent folder column gets a fixed position, index 1; every other column is
      // inserted at -1.
      if (pShellColumnId == SHCOLUMNID.ShellColumnParentFolder)
        index = 1;
      int insertedIndex = Columns.Insert(index, pShellColumnId).Index;
      SaveColumnSettings();
      return insertedIndex;
    }


    protected internal override void UpdateSubitemsAfterColumnGetsVisible(SHCOLUMNID p_ColID, int p_LocalIndex)
    {
      string text = String.Empty;

      using (ShellBrowser shellBrowser = new ShellBrowser())
      {
        bool hasCustomColumns = InternalColumns.HasCustomColumns();

        for (int i = 0; i < Items.Count; i++)
        {
          // Items without an image index are skipped unless custom columns exist; those still get
          // an empty subitem so the column positions stay aligned.
          if (Items[i].ImageIndex < 0 && !hasCustomColumns)
            continue;

          ShellListBaseItem item = Items[i];
          if (item == null)
            continue;

          shellBrowser.AbsoluteItemIdList = item.AbsoluteItemIdList;

          text = String.Empty;

          if (Items[i].ImageIndex >= 0)
            text = shellBrowser.GetColumnText(p_ColID, false);

          item.InsertSubItemText(p_LocalIndex, text);
        }
      }
    }

    #region column header products

    private bool headerMenuBuilt = false;

    /// <summary>
    /// Verwirft alle Spaltenkopfinformationen des <see cref="ShellListView"/> und stellt den Status wieder her, den es bei Programmstart hatte.
    /// </summary>
    public override void ClearColumns()
    {
      headerMenuBuilt = false;
      base.ClearColumns();
    }

    protected override void CompleteDetails(FileListItem aItem)
    {
      if (aItem == null)
        throw new ArgumentNullException("aItem");

      // Subitems are filled only while the item belongs to a FileList; CompleteDetails is called
      // in every case.
      if (aItem.ListView is FileList)
        aItem.FillSubitems();


      aItem.CompleteDetails(this);
    }

    protected override void DisplayHeaderContextMenu(object sender, EventArgs e)
    {
      if (HeaderMenuStrip == null)
        return;

      // the headerMenuBuilt variable controls if the `In Folder` entry was added before, prevents from multiple invocations
      // as a file list can also display files in different folders, also the `In Folder` column can be inserted:
      if (headerMenuBuilt == false && inFolderColumnIndex >= 0)
      {
        ColumnMenuItem inFolderMenu = null;
        try
        {
          inFolderMenu = new ColumnMenuItem(ShellBrowser.GetColumnText(SHCOLUMNID.ShellColumnParentFolder, true));
          inFolderMenu.CheckOnClick = true;
          inFolderMenu.Checked = IsColumnVisible(SHCOLUMNID.ShellColumnParentFolder);

          inFolderMenu.Click += new EventHandler(OnHeaderContextMenuClick);
          inFolderMenu.ColumnId = SHCOLUMNID.ShellColumnParentFolder;

          // Insert directly after the first column, which by definition is the Filename
          HeaderMenuStrip.Items.Insert(inFolderColumnIndex, inFolderMenu);
          // Once the menu strip owns the item, the local is set to null so the finally block does
          // not dispose an item that is in use.
          inFolderMenu = null;
        }
        finally
        {
          if (inFolderMenu != null)
            inFolderMenu.Dispose();
        }

        // appear only once:
        headerMenuBuilt = true;
      }

      base.DisplayHeaderContextMenu(sender, e);
    }

    /// <summary>
    /// Occurs for every file examined during the search, so it can be decided whether the file matches.
    /// </summary>
    [Description("Register to this event if you want to further investigate the files the component examines."
        + "In the 'FileMatchEventArgs' you have access to the Filename and can explicitly "
        + "specify whether the file matches, e.g. after you performed a pattern match within the data of the file.")]
    [Category("ShellBrowser")]
    public event EventHandler<FileMatchEventArgs> SearchFileMatches;


    /// <summary>
    /// Raises the FileMatches.
    /// </summary>
    /// <param name="p_EventArgs"></param>
    protected void OnFileMatches(FileMatchEventArgs p_EventArgs)
    {
      if (SearchFileMatches != null)
        SearchFileMatches(this, p_EventArgs);
    }

    /// <summary>
    /// Occurs when the search has either finished or has been cancelled. The eventargs also passes an exception if any occurred.
    /// </summary>
    [Description("This event is fired when a search operation is complete, has been cancelled, or an error has been thrown.")]
    [Category("ShellBrowser")]
    public event EventHandler<SearchCompletedEventArgs> SearchCompleted;

    protected void OnSearchCompleted(SearchCompletedEventArgs p_EventArgs)
    {
      if (SearchCompleted != null)
        SearchCompleted(this, p_EventArgs);
    }

    /// <summary>
    /// Occurs when the search has made progress. Useful e.g. to invoke any actions after the total files to process 
    /// has been estimated. It is recommended to show still-running operations and the number of files found and processed to the user.
    /// </summary>
    [Description("This event is fired everytime the progress of the searcher changes, that is, when new items are filled to the FileList.")]
    [Category("ShellBrowser")]
    public event EventHandler<SearchProgressChangedEventArgs> SearchProgressChanged;

    protected void OnSearchProgressChanged(SearchProgressChangedEventArgs p_EventArgs)
    {
      if (SearchProgressChanged != null)
        SearchProgressChanged(this, p_EventArgs);
    }

    /// <summary>
    /// Event to be fired everytime a handleable error occurs during the search. Not all errors are handleable, and some are recoverable,
    /// such as if a file/folder is removed during the search process.
    /// </summary>
    [Description("This event is fired everytime an exception occurs when a single item is processed during the search process. It is possible to handle or ignore "
      + "the exception and mark this in the SearchExceptionEventArgs If e.g. the exception is permanent and is left unhandled the search will cancel, a FileList.SearchCompleted event will immediately follow "
      + "which passes the Exception in the event args again, so it can be finally handled.")]
    [Category("ShellBrowser")]
    public event EventHandler<SearchExceptionEventArgs> SearchExceptionOccurred;

    #endregion
    #endregion


  }
}

/// <summary>
/// Locates embedded toolbox bitmaps by their full resource name.
/// </summary>
internal class ToolboxResourceLocator
{
}
