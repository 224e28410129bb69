namespace RenneBex
{
  using System;
  using System.Collections;
  using System.Collections.Generic;
  using System.ComponentModel;
  using System.Drawing;
  using System.IO;
  using System.Windows.Forms;

  using RenneBex.IO;

  /// <summary>ShellListView derived control that can display contents of files.</summary>
  [ToolboxBitmap(typeof(FileList),"RenneBex.Resources.FileList.png"),
   ToolboxItem(true),
   Description("Use the Filelist if you want to search for files or folders within a specific path. You can also display several files residing in different folders, and allow the user to use drag&drop operations to manage the files.")]
  public class FileList : RenneBex.CustomFileList<FileListItem>, IFileMatcher
  {
    private SearchOptions searchOptions;
    private RenneBex.FillFileTaskManager searchEngine;
    private int inFolderColumnIndex;
    private bool customColumnsAdded;

    /// <summary>
    /// Gets or sets the view state of the listview.
    /// </summary>
    /// <remarks>In opposite to the base class, we are reloading the list to display the correct item details.</remarks>
    [DefaultValue(ViewState.Details),
    Browsable(true),
    Category("ShellBrowser"),
    Description("Gets or sets how items are displayed in the ShellListView control.")]
    public new ViewState ViewState
    {
      get { return base.ViewState; }
      set
      {
        if (this.ViewState != value)
        {
          base.ViewState = value;
          // Details are reloaded after the view changes, so items show the detail columns that
          // match the new view.
          this.ResetItemDetails();
        }
      }
    }

    /// <summary>
    /// Gets or sets the options for the search process.
    /// </summary>
    [
    DesignerSerializationVisibility(DesignerSerializationVisibility.Content),
      Category("ShellBrowser"),
      Description("The SearchOptions are used to set different options before calling the Search method.")]
    public RenneBex.SearchOptions SearchOptions
    {
      get { return searchOptions; }
      set
      {
        if (value == null) { throw new ArgumentNullException("value", "SearchOptions cannot be null"); }
        searchOptions = value;
      }
    }

    /// <summary>Gets the total number of files in the Filelist.</summary>
    [Category("ShellBrowser"), Description("This property returns the number of files in the FileList. If the FileList contains folders the files in those particular folders are also counted.")]
    public int TotalFileCount { get { return this.Items.Count; } }

    /// <summary>Gets the total size of the search results.</summary>
    [Category("ShellBrowser"), Description("This property returns the size of all files in the FileList. If the FileList contains folders, the foldersize is determined recursively.")]
    public long TotalFileSize
    {
      get
      {
        long total = 0;
        foreach (FileListItem item in this.Items)
        {
          // File sizes are summed into a long, so folder sizes computed recursively can exceed the
          // range of an int.
          total += item.FileSize;
        }
        return total;
      }
    }

    /// <summary>
    /// Returns the index of the virtual 'Folder is located within'-column.
    /// </summary>
    [Browsable(false)]
    public long InFolderColumnIndex
    {
      get { return this.inFolderColumnIndex; }
    }

    #region Protected methods

    internal List<FileListItem> AddFoundItems(IEnumerable<RenneBex.FillFileTaskManager.FillTaskResultItem> p_ResultItems)
    {
      List<FileListItem> AddedItems = new List<FileListItem>();
      foreach (RenneBex.FillFileTaskManager.FillTaskResultItem Result in p_ResultItems)
      {
        // Items are collected in a temporary list and added in one AddRange call, followed by a
        // single change notification.
        var lvi = this.AddPathToTempList(Result.ChildPath, null, false, false, AddedItems);
        lvi.SetFilesystemInfo(Result.FileProperty);
        lvi.FileSize = Result.FileSize;
      }

      this.Items.AddRange(AddedItems.ToArray());
      this.OnItemListChanged();
      return AddedItems;
    }

    /// <summary>Gets the collection type for selection for this listview.</summary>
    /// <returns>The type.</returns>
    protected override Type GetSelectedItemCollectionType()
    {
      return typeof(RenneBex.CysarenBaseShellListView.ShellListViewSelectedItemCollection<FileListItem>);
    }
    #endregion

    /// <summary>Initializes a new instance.</summary>
    public FileList()
      : base()
    {
      this.inFolderColumnIndex = 1;
      this.SearchOptions = new SearchOptions();
      this.ShellChangeNotifier.EventFilter = NotificationEvents.ItemRenamed | NotificationEvents.ItemCreated | NotificationEvents.ItemDeleted | NotificationEvents.FolderCreated | NotificationEvents.FolderDeleted | NotificationEvents.DriveRemoved | NotificationEvents.DriveAdded | NotificationEvents.FolderUpdateNeeded | NotificationEvents.ItemModified | NotificationEvents.DriveAddedGui | NotificationEvents.FolderRenamed;
      this.m_AutomaticRefresh = true;
      base.HeaderRightClick += new RenneBex.SystemListView.HeaderRightClickHandler(this.DisplayHeaderContextMenu);
      this.ShellChangeNotifier.Change += new EventHandler<RenneBex.ChangeNotificationEventArgs>(this.OnShellChangeNotified);
      this.m_Initialized = true;
      this.ItemSelectionChanged += new ListViewItemSelectionChangedEventHandler(this.ItemSelectionChange);
    }

    internal
    override void ItemSelectionChange(object sender, ListViewItemSelectionChangedEventArgs e)
    {
      base.ItemSelectionChange(sender, e);

      RenneBex.ShellControlConnector cntct = this.ShellControlConnector;
      if (cntct != null)
      {
        // An empty selection tells the connector that no file is selected. A multiple selection
        // sends nothing.
        if (this.SelectedItems.Count == 0)
        {
          this.ShellControlConnector.SelectedFileChanged(this, null);
          return;
        }
        if (this.SelectedItems.Count == 1)
        {
          // The cast is unchecked for null, so the selected item must be a ShellListBaseItem.
          var shellItem = this.SelectedItems[0] as ShellListBaseItem;
          if (!shellItem.AbsoluteItemIdList.IsInvalid)
          {
            this.ShellControlConnector.SelectedFileChanged(this, shellItem.AbsoluteItemIdList);
          }
        }
      }
    }

    /// <summary>Stops a running search when the control is disposed.</summary>
    /// <param name="disposing">True if managed resources should be released.</param>
    protected override void Dispose(bool disposing)
    {
      // A running search is stopped before the base disposal, so no worker callbacks reach a
      // control that has been disposed.
      if (this.searchEngine != null) { this.searchEngine.StopFilling(); }
      base.Dispose(disposing);
    }

    /// <summary>Represents a method that compares the two passed sub items using a specific criterion.</summary>
    /// <param name="x">The first <c>LIST_ITEM</c> object.</param>
    /// <param name="y">The second <c>LIST_ITEM</c> object.</param>
    /// <returns>Standard compare result.</returns>
    [Description("Compare two LIST_ITEM objects with their ItemIdList with each other. User added columns will be compared by the Text property of the ShellListItems.")]
    public override int Compare(object x, object y)
    {
      // Anything that is not a FileListItem, or a sort column out of range, compares as equal and
      // keeps its current order.
      if (!(x is FileListItem) || !(y is FileListItem)) return 0;

      int columnIndex = this.SortColumn;
      if (columnIndex < 0 || columnIndex > (this.Columns.Count - 1))
      {
        return 0;
      }

      int result = 0;
      int sign = this.Sorting == SortOrder.Ascending ? 1 : -1;
      FileListItem item1 = x as FileListItem;
      FileListItem item2 = y as FileListItem;

      RenneBex.SHCOLUMNID shellcolumnsortid = this.SortColumnShellID;
      if (shellcolumnsortid.Equals(RenneBex.SHCOLUMNID.ShellColumnParentFolder))
      {
        // Items are sorted by containing folder first. Within one folder, folders come before
        // files whatever the sort direction, and only then is the full path compared in the chosen
        // direction.
        result = sign * string.Compare(item1.GetPath(), item2.GetPath(), StringComparison.OrdinalIgnoreCase);
        if (result == 0)
        {
          if (item1.IsFolder() ^ item2.IsFolder())
          {
            result = item1.IsFolder() ? -1 : 1;
          }
          if (result == 0)
          {
            result = sign * string.Compare(item1.Path, item2.Path, StringComparison.OrdinalIgnoreCase);
          }
        }
        return result;
      }

      shellcolumnsortid = this.SortColumnShellID;
      if (shellcolumnsortid.Equals(RenneBex.SHCOLUMNID.ShellColumnName))
      {
        // Folders always precede files, in both ascending and descending order, because the sign
        // is not applied to this branch.
        if (item1.IsFolder() ^ item2.IsFolder())
        {
          if (item1.IsFolder()) return -1;
          else return 1;
        }
        return sign * string.Compare(ShellPathHelper.GetFileName(item1.Path), ShellPathHelper.GetFileName(item2.Path), StringComparison.OrdinalIgnoreCase);
      }

      shellcolumnsortid = this.SortColumnShellID;
      // Size sorting is used only when both sizes are known, meaning not negative. Otherwise the
      // comparison falls through to the later branches.
      if (shellcolumnsortid.Equals(RenneBex.SHCOLUMNID.ShellColumnSize) && item1.m_FileSize >= 0 && item2.m_FileSize >= 0)
      {
        result = item1.m_FileSize.CompareTo(item2.m_FileSize);
        if (result == 0)
        {
          if (item1.IsFolder() ^ item2.IsFolder())
          {
            result = item1.IsFolder() ? -1 : 1;
          }
          if (result == 0)
          {
            result = string.Compare(item1.Path, item2.Path, StringComparison.OrdinalIgnoreCase);
          }
        }
        // Unlike the other branches, the sign here is applied after the tie-breaks, so in
        // descending order files come before folders.
        return sign * result;
      }

      shellcolumnsortid = this.SortColumnShellID;
      if (shellcolumnsortid.Equals(RenneBex.SHCOLUMNID.ShellColumnElementType) || shellcolumnsortid.Equals(RenneBex.SHCOLUMNID.ShellColumnType))
      {
        return sign * string.Compare(SystemImageListHelper.GetFileType(ShellPathHelper.GetExtension(item1.Path), item1.IsFolder()), SystemImageListHelper.GetFileType(ShellPathHelper.GetExtension(item2.Path), item2.IsFolder()));
      }

      // On Vista or later, shell columns are compared by their property values. Custom columns,
      // and older systems, go through CustomCompare after the sub-items are refreshed.
      if (ShellBrowserBase.IsVistaOrLater && !this.IsCustomColumn(columnIndex))
      {
        object o1 = item1.GetVariantValue(this.SortColumnShellID, true);
        object o2 = item2.GetVariantValue(this.SortColumnShellID, true);

        return sign * NativeMethods.ByteSizeFormat.ComparePropVariants(ref o1, ref o2);
      }

      // Sub-items are refreshed only when both items have valid ID lists, so items without one are
      // compared on whatever text they currently hold.
      if (!item1.AbsoluteItemIdList.IsInvalid && !item2.AbsoluteItemIdList.IsInvalid)
      {
        item1.RefreshSubitemsIfNeeded();
        item2.RefreshSubitemsIfNeeded();
      }

      return this.CustomCompare(item1, item2, sign);
    }

    /// <summary>Adds a path to the fileList.</summary>
    /// <param name="pPath">The path.</param>
    /// <param name="pChecked">Checked.</param>
    /// <returns>The added item.</returns>
    public FileListItem Add(string pPath, bool pChecked)
    {
      FileListItem lvi = this.Add(pPath, pChecked, false);
      if (this.ShellControlConnector != null && this.CheckBoxes) this.CheckBoxHit(lvi.Path);
      return lvi;
    }

    /// <summary>Overridden to draw the default rendering</summary>
    /// <param name="e">The drawing arguments.</param>
    protected override void OnDrawItem(DrawListViewItemEventArgs e)
    {
      e.DrawDefault = true;
      base.OnDrawItem(e);
    }

    /// <summary>
    /// Starts a new search at the specified search paths.
    /// </summary>
    /// <param name="pPath">Path to start the search from.</param>
    /// <remarks>
    ///   <para>
    ///   <b>Clarification:</b> This function will use the search paths in sequential order. If one item is passed more than
    ///   once (e.g. paths[] = {"C:\WINDOWS", "C:\WIND*"} -> C:\WINDOWS is added twice), you will not 
    ///   see these items more than once, since they will be ignored by the filesystemwatcher. This will regularly happen if you
    ///   use the Recursive property.
    ///   </para>
    /// </remarks>
    public void Search(string pPath)
    {
      this.Search(pPath, false);
    }

    /// <summary>
    /// Starts a new search at the specified search path.
    /// </summary>
    /// <param name="pPath">Path to start the search from.</param>
    /// <param name="pEstimate">Whether to estimate the progress of the search operation.</param>
    /// <remarks>
    ///   <para>
    ///   <b>Clarification:</b> This function will use the search paths in sequential order. If one item is passed more than
    ///   once (e.g. paths[] = {"C:\WINDOWS", "C:\WIND*"} -> C:\WINDOWS is added twice), you will not 
    ///   see these items more than once, since they will be ignored by the filesystemwatcher. This will regularly happen if you
    ///   use the Recursive property.
    ///   </para>
    /// </remarks>
    public void Search(string pPath, bool pEstimate)
    {
      if (!ShellFileHelper.DirectoryExists(pPath)) throw new ArgumentException("No valid, existing directory passed as p_Path parameter");
      this.Search(new string[] { pPath }, pEstimate);
    }

    /// <summary>
    /// Starts a new search on the specified search paths.
    /// </summary>
    /// <param name="pPaths">Array of folder paths to start the search from.</param>
    /// <remarks>
    /// <para>
    /// <b>Clarification:</b> This function will use the search paths in sequential order. If one item is passed more than
    /// once (e.g. paths[] = {"C:\WINDOWS", "C:\WIND*"} -> C:\WINDOWS is added twice), you will not 
    /// see these items more than once, since they will be ignored by the filesystemwatcher. This will regularly happen if you
    /// use the Recursive property.
    /// </para>
    /// </remarks>
    public void Search(string[] pPaths)
    {
      this.Search(pPaths, false);
    }

    /// <summary>
    /// Starts a new search on the specified search paths.
    /// </summary>
    /// <param name="pPaths">Array of folder paths to start the search from.</param>
    /// <param name="pEstimate">Whether to estimate the progress of the search operation.</param>
    /// <remarks>
    /// <para>
    /// <b>Clarification:</b> This function will use the search paths in sequential order. If one item is passed more than
    /// once (e.g. paths[] = {"C:\WINDOWS", "C:\WIND*"} -> C:\WINDOWS is added twice), you will not 
    /// see these items more than once, since they will be ignored by the filesystemwatcher. This will regularly happen if you
    /// use the Recursive property.
    /// </para>
    /// </remarks>
    public void Search(string[] pPaths, bool pEstimate)
    {
      this.Search(pPaths, pEstimate, false);
    }


    /// <summary>
    /// Starts a new search on the specified search paths.
    /// </summary>
    /// <param name="pPaths">Array of folder paths to start the search from.</param>
    /// <param name="pEstimate">Whether to estimate the progress of the search operation.</param>
    /// <param name="pThrowExceptionOnInvalidPath">Decides whether an exception should be thrown as soon as an invalid path was passed.</param>
    /// <remarks>
    /// <para>
    /// <b>Clarification:</b> This function will use the search paths in sequential order. If one item is passed more than
    /// once (e.g. paths[] = {"C:\WINDOWS", "C:\WIND*"} -> C:\WINDOWS is added twice), you will not 
    /// see these items more than once, since they will be ignored by the filesystemwatcher. This will regularly happen if you
    /// use the Recursive property.
    /// </para>
    /// </remarks>
    public void Search(string[] pPaths, bool pEstimate, bool pThrowExceptionOnInvalidPath)
    {
      List<string> PathsFiltered = new List<string>();
      foreach (string path in pPaths)
      {
        if (ShellFileHelper.DirectoryExists(path))
        {
          PathsFiltered.Add(path);
        }
        else
        {
          if (pThrowExceptionOnInvalidPath)
          {
            throw new ArgumentException("No valid, existing directory passed as p_Paths parameter");
          }
        }
      }
      // Paths that do not exist are silently dropped unless the caller asked for an exception. If
      // none survive, the notifier watches nothing and the search still starts with an empty path
      // array.
      pPaths = PathsFiltered.ToArray();
      // The directory list, recursion flag and handler are changed between BeginUpdate and
      // EndUpdate, so the notifier is reconfigured as a single step.
      this.ShellChangeNotifier.BeginUpdate();
      this.ShellChangeNotifier.Directories.Clear();
      if (pPaths.Length > 0)
      {
        foreach (string path in pPaths)
        {
          this.ShellChangeNotifier.Directories.Add(path);
        }
      }
      this.ShellChangeNotifier.Recursive = this.SearchOptions.RecursiveSearch;
      // This handler was already attached in the constructor. It is detached before being attached
      // again, so each change is handled once however often Search is called.
      this.ShellChangeNotifier.Change -= new EventHandler<ChangeNotificationEventArgs>(this.OnShellChangeNotified);
      this.ShellChangeNotifier.Change += new EventHandler<ChangeNotificationEventArgs>(this.OnShellChangeNotified);
      this.ShellChangeNotifier.EndUpdate();

      System.ComponentModel.BackgroundWorker bGW = new BackgroundWorker();
      bGW.WorkerReportsProgress = true;
      bGW.WorkerSupportsCancellation = true;
      bGW.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.OnWorkerProgressChanged);
      bGW.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.OnWorkerCompleted);

      // The estimate flag is passed on as 2 when progress estimation is wanted and 0 otherwise.
      // The worker reports progress, which arrives on the UI thread through
      // OnWorkerProgressChanged.
      this.searchEngine = new RenneBex.FillFileTaskManager(searchOptions, pPaths, bGW, this, (byte)(pEstimate ? 2 : 0));
      this.searchEngine.AddFillTaskExceptionHandler(new EventHandler<SearchExceptionEventArgs>(this.FillTaskException));
      this.searchEngine.StartFillTask();
    }

    /// <summary>Passes the exception for the search task further on.</summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The exception arguments.</param>
    private void FillTaskException(object sender, SearchExceptionEventArgs e)
    {
      if (this.SearchExceptionOccurred != null)
        this.SearchExceptionOccurred(sender, e);
    }

    /// <summary>Marks the start of a label edit.</summary>
    /// <param name="e">The label edit arguments.</param>
    protected override void OnBeforeLabelEdit(LabelEditEventArgs e)
    {
      this.SetLabelEditing(true);
      base.OnBeforeLabelEdit(e);
    }

    /// <summary>Marks the end of a label edit.</summary>
    /// <param name="e">The label edit arguments.</param>
    protected override void OnAfterLabelEdit(LabelEditEventArgs e)
    {
      this.SetLabelEditing(false);
      base.OnAfterLabelEdit(e);
    }

    internal void OnShellChangeNotified(object sender, RenneBex.ChangeNotificationEventArgs e)
    {
      // Change notifications are dropped while a label is being edited, so an in-progress rename
      // is not disturbed by items being removed or re-added underneath it. Once the list holds
      // 5000 items or more, every notification is ignored and the list is no longer kept current
      // with the disk.
      if (this.IsLabelEditing() || this.Items.Count >= 5000)
      {
        return;
      }
      RenneBex.FileList fileList = this;
      // With FilesOnly set, folder create, delete and rename events are ignored before the switch,
      // so a renamed folder stays listed under its old path. The check masks the event bits, so it
      // also catches a combined event value that contains one of these folder flags.
      if ((e.Event & (NotificationEvents.FolderCreated | NotificationEvents.FolderDeleted | NotificationEvents.FolderRenamed)) != 0 && searchOptions.FilesOnly)
      {
        return;
      }
      IFileMatcher IFileMatcher = fileList;
      NotificationEvents wEventId = e.Event;
      // Only renames, deletions and folder updates are handled below. Created, modified and drive
      // events pass the filter but fall through the switch without any effect.
      switch (wEventId)
      {
        case NotificationEvents.ItemRenamed:
        case NotificationEvents.FolderRenamed:
          {
            // A rename only adds the new path if the old path was actually in the list and the new
            // name still matches the search options. A file renamed into a matching name from
            // outside the list is therefore never added here.
            if (this.Remove(e.Path1) == null || !IFileMatcher.FileMatches(this.searchOptions, e.Path2))
            {
              return;
            }
            this.Add(e.Path2);
            return;
          }
        case NotificationEvents.ItemDeleted:
          {
            this.Remove(e.Path1);
            return;
          }
        case NotificationEvents.FolderDeleted:
          {
            this.Remove(e.Path1);
            return;
          }
        case NotificationEvents.FolderUpdateNeeded:
          {
            foreach (FileListItem current in this.Items)
            {
              // Items already flagged for reset are skipped, so repeated update notifications for
              // one folder queue at most one refresh per item. The reset flag has to be set before
              // the work item is queued so that a second notification arriving meanwhile sees it.
              if (!current.IsResetNeeded() && PathCollection.IsSubPathOf(e.Path1, current.FullPath))
              {
                current.SetResetNeeded(true);
                WorkerThreadPool.Instance.AddWorkItem(new PathWorkItem(current, this, this.ShouldLoadDetails()));
              }
            }
            return;
          }
      }

    }

    /// <summary>Cancels an existing search operation.</summary>
    public void SearchCancel()
    {
      if (this.searchEngine != null)
      {
        this.searchEngine.StopFilling();
      }
    }

    #region Events

    /// <summary>Occurs if the FileList.TotalFileCount or FileList.TotalFileSize were refreshed.</summary>
    [Category("ShellBrowser"), Description("This event occurs if the FileList.TotalFileCount or FileList.TotalFileSize were refreshed.")]
    public event EventHandler<EventArgs> SizeOrCountRefreshed;

    /// <summary>Occurs when a file is examined during the search.</summary>
    [Category("ShellBrowser"), Description("Register to this event if you want to further investigate the files the component examines.In the 'FileMatchEventArgs' you have access to the Filename and can explicitly specify whether the file matches, e.g. after you performed a pattern match within the data of the file.")]
    public event EventHandler<FileMatchEventArgs> SearchFileMatches;

    /// <summary>Occurs when a search operation is complete, cancelled or failed.</summary>
    [Category("ShellBrowser"), Description("This event is fired when a search operation is complete, has been cancelled, or an error has been thrown.")]
    public event EventHandler<SearchCompletedEventArgs> SearchCompleted;

    /// <summary>Occurs when the progress of the search changes.</summary>
    [Category("ShellBrowser"), Description("This event is fired everytime the progress of the searcher changes, that is, when new items are filled to the FileList.")]
    public event EventHandler<SearchProgressChangedEventArgs> SearchProgressChanged;

    /// <summary>Occurs when an exception is thrown while a single item is processed during the search.</summary>
    [Category("ShellBrowser"), Description("This event is fired everytime an exception occurs when a single item is processed during the search process. It is possible to handle or ignore the exception and mark this in the SearchExceptionEventArgs If e.g. the exception is permanent and is left unhandled the search will cancel, a FileList.SearchCompleted event will immediately follow which passes the Exception in the event args again, so it can be finally handled.")]
    public event EventHandler<SearchExceptionEventArgs> SearchExceptionOccurred;

    /// <summary>
    /// Fires the SizeOrCountRefreshed event.
    /// </summary>
    internal void OnSizeOrCountRefreshed()
    {
      if (this.SizeOrCountRefreshed != null)
      {
        this.SizeOrCountRefreshed(this, new EventArgs());
      }
    }

    /// <summary>
    /// Takes over the found items and fires the SearchProgressChanged event.
    /// </summary>
    /// <param name="sender">The background worker.</param>
    /// <param name="e">The progress arguments of the worker.</param>
    internal void OnWorkerProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e)
    {

      SearchProgressChangedEventArgs EventArgs = e.UserState as SearchProgressChangedEventArgs;
      // Found items are only taken over when the report carries matches. BeginUpdate and EndUpdate
      // bracket the insertion so the list redraws once per batch instead of once per item.
      if (EventArgs.MatchCount > 0)
      {
        this.BeginUpdate();
        this.searchEngine.ProcessMemoryManagement(this);
        this.EndUpdate();
      }
      this.OnSearchProgressChanged(EventArgs);
    }

    /// <summary>
    /// Fires the SearchCompleted event.
    /// </summary>
    /// <param name="sender">The background worker.</param>
    /// <param name="e">The completion arguments of the worker.</param>
    internal void OnWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
    {
      SearchCompletedEventArgs EventArgs = null;
      if (e.Error != null)
      {
        // When the worker failed, the error is passed on inside the completion arguments, and no
        // pending results are processed.
        EventArgs = new SearchCompletedEventArgs(e.Error);
      }
      else if (e.Cancelled)
      {
        EventArgs = new SearchCompletedEventArgs(e.Cancelled);
        // On cancellation the engine is removed from its pool instead of flushing pending results.
        // Only a normal completion runs a final memory-management pass to take over the remaining
        // found items.
        this.searchEngine.RemoveFromPool();
      }
      else
      {
        this.searchEngine.ProcessMemoryManagement(this);
        EventArgs = new SearchCompletedEventArgs();
      }
      this.OnSearchCompleted(EventArgs);
    }

    /// <summary>Decides whether the passed Filename is one of the configured extensions with valid properties.</summary>
    /// <param name="p_SearchOptions">The options to evaluate.</param>
    /// <param name="filename">Filename to check for the properties.</param>
    /// <returns>True if the passed filename matches all searchoptions else false.</returns>
    /// <exception cref="System.ArgumentNullException">if the argument p_SearchOptions is a nullreference</exception>
    public virtual bool FileMatches(SearchOptions p_SearchOptions, string filename)
    {
      if (p_SearchOptions == null)
      {
        throw new ArgumentNullException("p_SearchOptions");
      }
      bool match = true;
      try
      {
        if (p_SearchOptions.GetFileAttributeData().HasValue)
        {
          Win32FileAttributeData attributes = p_SearchOptions.GetFileAttributeData().Value;

          // 0x10 is the directory attribute and 0x2 is the hidden attribute of the Win32 file
          // attribute flags.
          bool isFolder = ((int)attributes.FileAttributes & 0x10) > 0;
          bool hidden = ((int)attributes.FileAttributes & 0x2) > 0;
          // An item passes this check only if it is not a folder when FilesOnly is set, and not
          // hidden unless IncludeHidden is set. For example, a hidden file with IncludeHidden off
          // fails here and no date interval is checked.
          match = ((!p_SearchOptions.FilesOnly || !isFolder) && (!hidden || p_SearchOptions.IncludeHidden));

          if (match && (p_SearchOptions.CreationInterval != null))
          {
            match = p_SearchOptions.CreationInterval.IsInInterval(NativeMethods.FileTimeToDateTime(attributes.CreationTime));
          }
          if (match && (p_SearchOptions.AccessInterval != null))
          {
            match = p_SearchOptions.AccessInterval.IsInInterval(NativeMethods.FileTimeToDateTime(attributes.LastAccessTime));
          }
          if (match && (p_SearchOptions.LastWriteInterval != null))
          {
            match = p_SearchOptions.LastWriteInterval.IsInInterval(NativeMethods.FileTimeToDateTime(attributes.LastWriteTime));
          }
        }
        else
        {
          // Without cached attribute data, only the date intervals are checked by reading the
          // times from disk. The FilesOnly and hidden rules are not applied in this branch.
          if (p_SearchOptions.CreationInterval != null)
          {
            match &= p_SearchOptions.CreationInterval.IsInInterval(FileOperations.GetCreationTime(filename));
          }
          if (p_SearchOptions.AccessInterval != null)
          {
            match &= p_SearchOptions.AccessInterval.IsInInterval(FileOperations.GetLastAccessTime(filename));
          }
          if (p_SearchOptions.LastWriteInterval != null)
          {
            match &= p_SearchOptions.LastWriteInterval.IsInInterval(FileOperations.GetLastWriteTime(filename));
          }
        }
      }
      catch (ArgumentNullException)
      {
        match = false;
      }
      catch (UnauthorizedAccessException)
      {
        match = false;
      }
      catch (NotSupportedException)
      {
        match = false;
      }
      catch (FileNotFoundException)
      {
        match = false;
      }
      // Subscribers see the computed result and may overwrite it in either direction, so the value
      // returned is whatever the last handler left.
      FileMatchEventArgs eventArgs = new FileMatchEventArgs(filename);
      eventArgs.FileMatchesSearchCriterion = match;
      OnFileMatches(eventArgs);
      return eventArgs.FileMatchesSearchCriterion;
    }

    /// <summary>Fires the SearchFileMatches event.</summary>
    /// <param name="p_EventArgs">Passed event arguments for the subscriber.</param>
    protected void OnFileMatches(FileMatchEventArgs p_EventArgs)
    {
      if (this.SearchFileMatches != null)
      {
        this.SearchFileMatches(this, p_EventArgs);
      }
    }

    /// <summary>Fires the SearchCompleted event.</summary>
    /// <param name="p_EventArgs">Passed event arguments for the subscriber.</param>
    protected void OnSearchCompleted(SearchCompletedEventArgs p_EventArgs)
    {
      if (this.SearchCompleted != null)
      {
        this.SearchCompleted(this, p_EventArgs);
      }
    }

    /// <summary>Fires the SearchProgressChanged event.</summary>
    /// <param name="p_EventArgs">Passed event arguments for the subscriber.</param>
    protected void OnSearchProgressChanged(SearchProgressChangedEventArgs p_EventArgs)
    {
      if (this.SearchProgressChanged != null)
      {
        this.SearchProgressChanged(this, p_EventArgs);
      }
    }

    /// <summary>Resets the listview to a default folder.</summary>
    protected override bool Reset()
    {
      this.ShellBrowser.SpecialFolder = ShellFolder.MyDocuments;
      // The list falls back to the desktop when My Documents is not valid. It returns false only
      // if neither folder can be used.
      if (this.ShellBrowser.CheckIfValid(false, true)) return true;
      this.ShellBrowser.Folder = ShellPathHelper.GetDesktopPath();
      return this.ShellBrowser.CheckIfValid(false, true);
    }

    /// <summary>Adds a column of the shell to the headertitel of the listview.</summary>
    /// <param name="pShellColumnId">Identifier of the column to add.</param>
    protected override int ShowColumn(SHCOLUMNID pShellColumnId)
    {
      int position = -1;
      // The parent-folder column is always inserted at position 1, which InFolderColumnIndex
      // reports. Any other column is inserted at position -1.
      if (pShellColumnId == RenneBex.SHCOLUMNID.ShellColumnParentFolder)
      {
        position = 1;
      }
      int result = this.Columns.Insert(position, pShellColumnId).Index;
      this.UpdateIndexesAfterColumnGetsVisible();
      return result;
    }

    /// <summary>Overriden method to place sub itemtexts to the FileList by the additional placed columns.</summary>
    /// <param name="p_ColID">Shell column identifier.</param>
    /// <param name="p_LocalIndex">Index of the column inside columns.</param>
    protected internal
    override void UpdateSubitemsAfterColumnGetsVisible(SHCOLUMNID p_ColID, int p_LocalIndex)
    {
      // Browser for the column provider of every item
      using (ShellBrowser ItemBrowser = new ShellBrowser())
      {
        // Check if there are custom columns, no need to browse the shell of every item for the column infos.
        bool HasCustomColumns = base.InternalColumns.HasCustomColumns();

        // Update all items in the list
        int Position = 0;
        while (Position < this.Items.Count)
        {
          // The non-short-circuit | evaluates both sides. Items without an image index still
          // receive an empty sub-item when custom columns exist, which keeps the sub-item
          // positions aligned with the columns.
          if (this.Items[Position].ImageIndex >= 0 | HasCustomColumns)
          {
            ShellListBaseItem Item = this.Items[Position];
            if (Item != null)
            {
              ItemBrowser.AbsoluteItemIdList = Item.AbsoluteItemIdList;
              string ColText = string.Empty;
              if (this.Items[Position].ImageIndex >= 0)
              {
                ColText = ItemBrowser.GetColumnText(p_ColID, false);
              }
              Item.InsertSubItemText(p_LocalIndex, ColText);
            }
          }
          Position++;
        }
      }
    }

    /// <summary>Clears all columns in the list and resets the column indexes.</summary>
    public override void ClearColumns()
    {
      this.customColumnsAdded = false;
      base.ClearColumns();
    }

    /// <summary>Overridden method to get the column informations for the file.</summary>
    /// <param name="aItem">The item to complete.</param>
    protected override void CompleteDetails(FileListItem aItem)
    {
      if (aItem == null) throw new ArgumentNullException("aItem");

      if (aItem.ListView is FileList)
      {
        aItem.FillSubitems();
      }

      aItem.CompleteDetails(this);
    }

    /// <summary>
    /// Overridden to also display the folder is located in -column
    /// </summary>
    /// <param name="sender">The caller.</param>
    protected override void DisplayHeaderContextMenu(object sender)
    {
      if (this.HeaderMenuStrip == null)
      {
        return;
      }
      bool HeaderInitialized = this.customColumnsAdded;
      // The parent-folder entry is inserted into the header menu only once. ClearColumns resets
      // the flag so that it is added again after the columns are rebuilt.
      if (!HeaderInitialized && this.inFolderColumnIndex >= 0)
      {
        HeaderColumnMenuItem tmpItem = null;
        try
        {
          tmpItem = new HeaderColumnMenuItem(this.m_ShellBrowser.GetColumnText(SHCOLUMNID.ShellColumnParentFolder, true));
          tmpItem.Checked = this.IsColumnVisible(SHCOLUMNID.ShellColumnParentFolder);
          tmpItem.Click += new EventHandler(this.OnHeaderContextMenuClick);
          tmpItem.CheckOnClick = true;
          tmpItem.SetShellColumnId(SHCOLUMNID.ShellColumnParentFolder);
          this.HeaderMenuStrip.Items.Insert(this.inFolderColumnIndex, tmpItem);
          // Once the menu owns the item, the local reference is cleared so the finally block
          // disposes it only if the insertion failed.
          tmpItem = null;
        }
        finally
        {
          if (tmpItem != null)
          {
            ((IDisposable)tmpItem).Dispose();
          }
        }
        this.customColumnsAdded = true;
      }
      base.DisplayHeaderContextMenu(sender);
    }

    #endregion
  }
}
