using System;
using System.Collections;
using System.Drawing;
using System.ComponentModel;
using System.Linq;
using RenneBex.IO;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Runtime.InteropServices.ComTypes;

namespace RenneBex
{
  /// <summary>
  /// Base class used for ordered, custom filelists, eg. CysarenImageList (image files)
  /// or CysarenMusicList (audio files) that derived from CysarenFileList
  /// </summary>
  /// <typeparam name="T"></typeparam>
  public abstract class CustomFileList<T> : CysarenBaseShellListView where T : CustomFileListItem, new()
  {
    #region Filelist Options

    /// <summary>
    /// Access to the currently selected items as type T.
    /// </summary>
    [Browsable(false)]
    public new ShellListViewSelectedItemCollection<T> SelectedItems
    {
      get
      {
        return base.SelectedItems as ShellListViewSelectedItemCollection<T>;
      }
    }

    /// <summary>
    /// Access to the items collection as type T.
    /// </summary>
    [Browsable(false)]
    public new ShellListViewItemCollection<T> Items
    {
      get
      {
        return base.Items as ShellListViewItemCollection<T>;
      }
    }

    private bool allowDuplicates = true;
    /// <summary>
    /// Whether to allow duplicates in the Filelist or not, the default is to allow them.
    /// If AllowDuplicates is set to false, insertion to the FileList may get 
    /// significantly slower for large sets of files.
    /// </summary>
    [Description("Whether to allow duplicates in the Filelist or not, the default is to allow them." +
    "If AllowDuplicates is set to false, insertion to the FileList may get significantly slower"+
    "for large sets of files.")]
    [DefaultValue(true)]
    [Category("ShellBrowser")]
    public bool AllowDuplicates
    {
      get
      {
        return allowDuplicates;
      }
      set
      {
        if (allowDuplicates == value)
          return;

        // The assignment runs before the switch, so the new value is already in effect when the
        // cases read AllowDuplicates.
        switch (allowDuplicates = value)
        {
          // Turning duplicates off rebuilds the path index from the current items: the first item
          // seen for a path is kept and every later item with the same path is removed from the
          // list.
          case false:
            // add remaining items to cache and check for
            // duplicates as well
            int index = 0;
            // Over a copy: Mono's item enumerator reads the live list, so a removal would skip the next item.
            foreach (T t in Items.Cast<T>().ToArray())
            {
              if (t == null)
                continue;

              if (ItemsDictionary.ContainsKey(t.Path))
                // if we find a duplicate in the Items collection,
                // we remove it from there
                Items.RemoveAt(index--);
              else
                ItemsDictionary.Add(t.Path, t);

              // increment index
              index++;
            }

            break;

          // With duplicates allowed the index is not kept up to date, so it is emptied rather than
          // left to go stale.
          default:
            ItemsDictionary.Clear();

            break;
        }

      }
    }

    private readonly SortedDictionary<string, T> itemsDictionary = new SortedDictionary<string, T>();
    /// <summary>
    /// This index is only filled while AllowDuplicates is false; in that mode lookups, duplicate
    /// checks and removals go through it instead of walking Items.
    /// </summary>
    protected SortedDictionary<string, T> ItemsDictionary
    {
      get { return itemsDictionary; }
    }

    private bool useThreadPool = true;
    /// <summary>
    /// Whether to use the system threadpool to obtain information on listview items.
    /// If this property is false, the complete file detail information is retrieved as 
    /// soon as the item is displayed the first time within the listview.
    /// Sometimes it is useful to have all file information fetched as soon as possible 
    /// without loosing userinterface responsiveness. If set to true, the item 
    /// information for all files in the listview is additionally fetched from the 
    /// background this further enhances performance on multicore systems.
    /// </summary>
    [Description("Whether to use the system threadpool to obtain information " +
    "on listview items. If this property is false, the complete file detail " +
    "information is retrieved as soon as the item is displayed the first time " +
    "within the listview. Sometimes it is useful to have all file information " +
    "fetched as soon as possible without loosing userinterface responsiveness. " +
    "If set to true, the item information for all files in the listview is additionally " +
    "fetched from the background this further enhances performance on multicore " +
    "systems.")]
    [Category("ShellBrowser")]
    [DefaultValue(true)]
    [Browsable(false)]
    public bool UseThreadPool
    {
      get
      {
        return useThreadPool;
      }
      set
      {
        useThreadPool = value;
      }
    }

    private bool allowDropToTheBackground = true;
    /// <summary>
    /// If this property is set to true, the user is allowed to drop items
    /// onto the background in order to add them to the displayed list of 
    /// files.
    /// </summary>
    [Category("ShellBrowser")]
    [Description("If this property is set to true, the user is allowed to drop items " +
      "onto the background in order to add them to the displayed list of files.")]
    [DefaultValue(true)]
    public bool AllowDropToTheBackground
    {
      get { return allowDropToTheBackground; }
      set { allowDropToTheBackground = value; }
    }

    private DragDropEffects copyMode = DragDropEffects.All;

    /// <summary>
    /// Copy mode allows you to control the behaviour when files
    /// or folders get dropped.
    /// </summary>
    [Description("Copy mode allows you to control the behaviour when files" +
    " or folders get dropped.")]
    [Category("ShellBrowser")]
    [DefaultValue(DragDropEffects.All)]
    public DragDropEffects CopyMode
    {
      get { return copyMode; }
      set { copyMode = value; }
    }
    
    private int autoScrollDelay = 150;
    /// <summary>
    /// The delay in milliseconds after that the control scrolls automatically
    /// during a drag and drop operation.
    /// </summary>
    [Description("The delay in milliseconds after that the control scrolls automatically during a " +
    "drag and drop operation.")]
    [Category("ShellBrowser")]
    [DefaultValue(150)]
    public int AutoScrollDelay
    {
      get { return autoScrollDelay; }
      set { autoScrollDelay = value; }
    }

    /// <summary>
    /// The value of the OwnerDraw property must always be true.
    /// </summary>
    [Description("The value of the OwnerDraw property must always be true.")]
    [Browsable(false)]
    [EditorBrowsable(EditorBrowsableState.Never)]
    [DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
    public new bool OwnerDraw
    {
      get 
      { 
        ShellBrowser.CheckDesignTimeUsage(DesignMode);

        return base.OwnerDraw; 
      }
      set
      {
        // OwnerDraw cannot be turned off at run time: a false value shows a message, and true is
        // stored anyway.
        if (!value && !DesignMode)
        {
          MessageBox.Show(Resources.GetListViewOwnerDraw());
        }
        
        // set owner draw anyway
        base.OwnerDraw = true;
      }
    }

    /// <summary>
    /// Use this property to turn on or off the checkboxes for file and folder selection.
    /// The checkboxes will only work, if a ShellControlConnector has been assigned to 
    /// the ShellControlConnector property of this component. It will automatically 
    /// synchronize the selection state of the items in multiple shell controls 
    /// linked together with this ShellControlConnector.
    /// </summary>
    [Description("Use this property to turn on or off the checkboxes for file and" +
    " folder selection. The checkboxes will only work, if a" +
    " ShellControlConnector has been assigned to the" +
    " ShellControlConnector property of this component. It will" +
    " automatically synchronize the selection state of the items" +
    " in multiple shell controls linked together with" +
    " this ShellControlConnector.")]
    [Category("ShellBrowser")]
    public override bool CheckBoxes
    {
      get
      {
        return base.CheckBoxes;
      }
      set
      {
        if (CheckBoxes == value)
          return;

        // The columns are reset only when checkboxes are turned on, not when they are turned off.
        if (base.CheckBoxes = value)
          ResetColumns();
      }
    }

    /// <summary>
    /// Overrides the base.NoFillOnStartup default property, which is false
    /// </summary>
    [Browsable(false)]
    public override bool NoFillOnStartup
    {
      get { return false; }
    }

    private Color showColorCompressed;
    /// <summary>
    /// If set, compressed files and folders will be shown in that particular 
    /// color, show normally otherwise (if null).
    /// </summary>
    [Description("If set, compressed files and folders will be shown in that particular " +
    "color, show normally otherwise (if null).")]
    [DefaultValue(null)]
    [Category("Appearance")]
    public Color ShowColorCompressed
    {
      get
      {
        return showColorCompressed;
      }
      set
      {
        if (showColorCompressed.Equals(value))
          return;
        
        showColorCompressed = value;
        FullRefresh();
        OnShowOptionChanged();
      }
    }

    private Color showColorEncrypted;
    /// <summary>
    /// If set, encrypted files and folders will be shown in that particular color, 
    /// show normally otherwise (if null).
    /// </summary>
    [Description("If set, encrypted files and folders will be shown in that particular " +
    "color, show normally otherwise (if null).")]
    [DefaultValue(null)]
    [Category("Appearance")]
    public Color ShowColorEncrypted
    {
      get
      {
        return showColorEncrypted;
      }
      set
      {
        if (showColorEncrypted.Equals(value))
          return;

        showColorEncrypted = value;
        FullRefresh();
        OnShowOptionChanged();
      }
    }

    private bool showOverlayIcons = false;
    /// <summary>
    /// If set to 'false', no overlay icons will be shown, which improves the
    /// performance of the control
    /// </summary>
    [Description("If set to 'false', no overlay icons will be shown, which improves the " +
    "performance of the control")]
    [DefaultValue(false)]
    [Category("Appearance")]
    public bool ShowOverlayIcons
    {
      get { return showOverlayIcons; }
      set
      {
        if (showOverlayIcons == value)
          return;

        showOverlayIcons = value;
        FullRefresh();
        OnShowOptionChanged();
      }
    }

    private bool checkIfExists = false;
    /// <summary>
    /// If set to true, it is checked whether the files that are added 
    /// to the list do exist on the filesystem. 
    /// </summary>
    [Category("ShellBrowser")]
    [DefaultValue(false)]
    [Description("If set to true, it is checked whether the files that are added " +
    "to the list do exist on the filesystem.")]
    public bool CheckIfExists
    {
      get { return checkIfExists; }
      set { checkIfExists = value; }
    }

    private bool readOnly;
    /// <summary>
    /// Prevents operations that change the file system from being executed.
    /// </summary>
    [Category("ShellBrowser")]
    [DefaultValue(false)]
    [Description("Prevents operations that change the file system from being " +
      "executed.")]
    public bool ReadOnly
    {
      get { return readOnly; }
      set { readOnly = value; }
    }

    #endregion

    #region Constructor / Destructor

    /// <summary>
    /// Standard Constructor
    /// </summary>
    protected CustomFileList()
    {

      // has to be called before accessing the listview, otherwise 
      // the windows listview will be created, bevore we get a chance to
      // tell it to be ownerdraw
      OwnerDraw = true;

      ShowContextMenu = true;
      ShellContextMenu = true;

      // allow drop into this control
      AllowDrop = true;

      // allow dropping onto the background of the listview to add files
      AllowDropToTheBackground = true;

      // have to do it explicitly here
      UseSystemStyles = true;

      ViewState = ViewState.Details;
      CollectSelectedPaths = true;
    }

    /// <summary>
    /// Performs resource cleanup.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        ShellChangeNotifier.Dispose();
        ShellControlConnector = null;
      }

      base.Dispose(disposing);
    }

    #endregion

    #region Events

    /// <summary>
    /// This event is fired if a file is to be added to the listview. It is possible
    /// to prevent adding the file by setting the CanAdd flag in the AddItemEventArgs
    /// to false.
    /// </summary>
    [Description("This event is fired if a file is to be added to the listview. It is possible" +
    " to prevent adding the file by setting the CanAdd flag in the AddItemEventArgs" +
    " to false.")]
    [Category("ShellBrowser")]
    public event EventHandler<AddFileItemEventArgs> AddItem;

    /// <summary>
    /// This event is issued if a file is removed from the listview.
    /// </summary>
    [Description("This event is issued if a file is removed from the listview.")]
    [Category("ShellBrowser")]
    public event EventHandler<RemoveFileItemEventArgs> RemoveItem;

    /// <summary>
    /// This event occurs if the FileList is cleared by calling the clear() 
    /// method.
    /// </summary>
    [Description("This event occurs if the FileList is cleared by calling the" +
    " clear() method.")]
    [Category("ShellBrowser")]
    public event EventHandler<EventArgs> ClearItems;

    /// <summary>
    /// This event occurs if the FileList changed, ie. an item was removed, added or the
    /// list is cleared.
    /// </summary>
    [Description("This event occurs if the FileList changed, ie. an item was removed, " +
    "added or the list is cleared.")]
    [Category("ShellBrowser")]
    public event EventHandler<EventArgs> ItemListChanged;

    /// <summary>
    /// Calls an event handler if registered
    /// </summary>
    protected void OnItemListChanged()
    {
      if (ItemListChanged != null)
        ItemListChanged(this, new EventArgs());
    }

    /// <summary>
    /// Call an event handler if registered
    /// </summary>
    private void OnClearItems()
    {
      if (ClearItems != null)
        ClearItems(this, new EventArgs());
    }

    /// <summary>
    /// Calls an event handler if registered
    /// </summary>
    /// <param name="p_EventArgs"></param>
    protected virtual void OnAddItem(AddFileItemEventArgs p_EventArgs)
    {
      if (AddItem != null)
        AddItem(this, p_EventArgs);
    }

    private void OnRemoveItem(RemoveFileItemEventArgs e)
    {
      if (RemoveItem != null)
        RemoveItem(this, e);
    }

    #endregion
    
    #region Base - Method Overrides

    /// <summary>
    ///  Returns the Type of the SelectedItemCollection.
    /// </summary>
    /// <returns>
    ///  Returns the .NET Frameworks Type for the SelectedItemCollection.
    /// </returns>
    protected override Type GetSelectedItemCollectionType()
    {
      return typeof(ShellListViewSelectedItemCollection<T>);
    }

    /// <summary>
    /// Returns the Type of the ItemCollection.
    /// </summary>
    /// <returns>
    /// Returns the .NET Frameworks Type for the ItemCollection.
    /// </returns>
    protected override Type GetItemCollectionType()
    {
      return typeof(ShellListViewItemCollection<T>);
    }

    /// <summary>
    /// Returns the comparer for the sorting of the listview items, which is
    /// this control itself.
    /// </summary>
    /// <returns>
    /// </returns>
    protected override System.Collections.IComparer GetListViewItemSorter()
    {
      return this;
    }

    /// <summary>
    /// Resetting the item details is done when the sorting is applied, when
    /// the view is changed or when the columns are changed. In some cases, we
    /// need the item details again (after a resort) as a reaction to the resorting
    /// we can do this in a derived class.
    /// </summary>
    protected void ResetItemDetails()
    {
      // reset column state for all items
      foreach (FileListItem t in Items)
      {
        if (t == null)
          continue;

        t.ResetColumnState();
      }
    }
    #endregion

    #region Context Menu

    /// <summary>
    /// Gets the UI object with the requested interface for the current selection.
    /// </summary>
    /// <param name="riid"></param>
    /// <returns></returns>
    protected override object GetUIObject(Guid riid)
    {
      object uiObject = null;

      using (ShellBrowser selectionBrowser = new ShellBrowser(ShellBrowser))
      {
        // Only selected items that pass the existence check become part of the shell selection
        // when CheckIfExists is set.
        foreach (T t in SelectedItems)
        {
          if (CheckIfExists && !global::RenneBex.IO.File.Exists(t.FullPath))
            continue;

          selectionBrowser.MultiObjects.Add(t.FullPath);
        }

        // If the shell fails to give the interface, null is returned and callers have to handle a
        // missing UI object.
        try
        {
          uiObject = selectionBrowser.GetUIObject(riid);
        }
        catch(Exception)
        {
        }
      }

      return uiObject;
    }

    #endregion

    #region Hit Testing

    /// <summary>
    ///  Called when someone hits on the checkbox of a ShellListViewItem.
    /// </summary>
    /// <param name="path"></param>
    protected void CheckBoxHit(string path)
    { }

    /// <summary>
    /// </summary>
    /// <returns></returns>
    protected virtual bool Reset()
    {
      return true;
    }

    /// <summary>
    /// This function is called when the FileList is displayed
    /// the first time. File details are retrieved from here.
    /// </summary>
    /// <param name="e"></param>
    protected override void OnDrawItem(DrawListViewItemEventArgs e)
    {
      // Details are filled lazily the first time an item is drawn, not when it is added.
      T fileItem = e.Item as T;
      if (fileItem != null)
      {
        CustomFileList<T> fileList = fileItem.ListView as CustomFileList<T>;
        if (fileList != null && !fileItem.ColumnInfoAvailable)
          fileItem.FillSubitems();

        // we handle the icon reading process in own threads
        // now
        if (UseThreadPool)
          fileItem.AcquireImageIndecesViaThreadPool();
        else
          fileItem.CompleteDetails();
      }

      // call base OnDraw
      base.OnDrawItem(e);
    }

    /// <summary>
    /// </summary>
    /// <param name="e"></param>
    protected override void OnDrawColumnHeader(DrawListViewColumnHeaderEventArgs e)
    {
      // Only the rows are custom-drawn; column headers use the default rendering.
      e.DrawDefault = true;
      base.OnDrawColumnHeader(e);
    }

    /// <summary>
    /// Get's a value indicating if the specific item is
    /// already in the list.
    /// </summary>
    /// <param name="p_FileName"></param>
    /// <returns></returns>
    public bool IsItemInList( string p_FileName )
    {
      // Without duplicates this is a dictionary lookup; otherwise the list is searched one item at
      // a time.
      if (!AllowDuplicates)
        return ItemsDictionary.ContainsKey(p_FileName);

      return ReturnItemInList(p_FileName) != null;
    }


    /// <summary>
    /// Returns the item with the specified full path name
    /// or null if the item is not found
    /// </summary>
    /// <param name="p_FileName"></param>
    /// <returns></returns>
    public T ReturnItemInList( string p_FileName )
    {
      if (p_FileName == null)
        throw new ArgumentNullException("p_FileName");

      if (!AllowDuplicates)
      {
        T fileItem;
        
        if (ItemsDictionary.TryGetValue(p_FileName, out fileItem))
          return fileItem;

        return null;
      }

      foreach (T t in Items)
      {
        if (t == null)
          continue;

        // Both paths are compared with PathCollection.SamePath rather than as plain strings.
        if (PathCollection.SamePath(p_FileName, t.Path))
          return t;
      }

      return null;
    }

    #endregion

    #region Adding files and folders to the list view

    /// <summary>
    /// Add strings to the filelist.
    /// </summary>
    public List<T> AddStrings(string[] p_Paths)
    {
      return AddStrings(p_Paths, false, false);
    }

    /// <summary>
    /// Add strings to the filelist, with option to add them as checked. The option only works, if checkboxes are
    /// enabled on the ShellListView.
    /// </summary>
    public List<T> AddStrings( string[] p_Paths, bool p_Checked )
    {
      return AddStrings(p_Paths, p_Checked, false);
    }

    /// <summary>
    /// Creates an item for the given path and adds it to a temporary
    /// list of items that are to be added to the listview.
    /// </summary>
    protected T AddPathToTempList(
      string       p_Path,
      ItemIdList   p_ItemIdList,
      bool         p_Checked,
      bool         p_ContainsDuplicates,
      List<T>      itemsToBeAdded
    )
    {
      bool pathAlreadyExisted;
      T item = CreateListItem(p_Path, p_Checked, p_ContainsDuplicates, p_ItemIdList, out pathAlreadyExisted);
      RestoreItemSelection(item);

      // was there a problem ??
      // if the item is null or the path already existed,
      // we exit then
      if (item == null || pathAlreadyExisted)
        return item;

      // if an AddItem handler is registered, the subitems are
      // prepared so that the handler can access them
      if (AddItem != null)
        item.PrepareSubitems(this);

      // add a new FileList item to the temporary list
      AddFileItemEventArgs e = new AddFileItemEventArgs(item);
      OnAddItem(e);

      // A handler that clears CanAdd keeps the item out of the list; with AllowDuplicates
      // false its path, put in the index by CreateListItem, is taken out again.
      if (!e.CanAdd)
      {
        if (!AllowDuplicates)
          ItemsDictionary.Remove(item.Path);
        return item;
      }

      itemsToBeAdded.Add(item);

      if (CheckBoxes && p_Checked)
      {
        // Without a connector, the check mark is shown by setting the state image directly.
        if (ShellControlConnector == null)
          // .. in this case we "invent" that item checks
          ((System.Windows.Forms.ListViewItem)item).StateImageIndex = (int)CheckState.Checked;
        else
          // ask teammate
          CheckBoxHit(p_Path);
      }

      return item;
    }
    
    /// <summary>
    /// Add a range of strings to the listview of files and optionally applies
    /// a check to the item in full syncronization with eventually other
    /// shelllistview controls.
    /// Doing the work this way is faster than adding items one by one,
    /// but it will result in a temporary collection of items, that could
    /// have been added to the listview in the time of the operation.
    /// In return the method returns the items that were added
    /// to the ListView.
    /// </summary>
    /// <param name="p_Paths">
    /// A string array containing the strings to be added.
    /// </param>
    /// <param name="p_Checked">
    /// If set to true and ShellListView has CheckBoxes on, items will be
    /// added as checked.
    /// </param>
    public List<T> AddStrings(IEnumerable<string> p_Paths, bool p_Checked, bool p_ContainsDuplicates)
    {
      List<T> itemsToBeAdded = new List<T>();
      
      foreach (string path in p_Paths)
        AddPathToTempList(path, null, p_Checked, p_ContainsDuplicates, itemsToBeAdded);

      // to improve performance, the ListViewItemSorter is disabled while
      // the items are added and restored afterwards
      IComparer comparer = ListViewItemSorter;
      
      // The finally block puts the sorter back even if AddRange throws, so the list never stays
      // unsorted.
      try
      {
        // disable the sorter
        ListViewItemSorter = null;

        // now add all items in one go
        Items.AddRange(itemsToBeAdded.ToArray());
      }
      finally
      {
        // restore sorter again
        ListViewItemSorter = comparer; 
      }

      OnItemListChanged();

      return itemsToBeAdded;
    }

    /// <summary>
    /// Add pidls to the filelist.
    /// </summary>
    internal List<T> AddItemIdLists( ItemIdList[] p_ItemIdLists, bool p_Checked, bool p_ContainsDuplicates)
    {
      List<T> itemsToBeAdded = new List<T>();

      int i = 0;
      while ( i < p_ItemIdLists.Length )
      {
        ItemIdList idl = p_ItemIdLists[i];
        AddPathToTempList(idl.Path, idl, p_Checked, p_ContainsDuplicates, itemsToBeAdded);

        i++;
      }

      // to improve performance, the ListViewItemSorter is disabled while
      // the items are added and restored afterwards
      IComparer comparer = ListViewItemSorter;

      try
      {
        // disable the sorter
        ListViewItemSorter = null;

        // now add all items in one go
        Items.AddRange(itemsToBeAdded.ToArray());
      }
      finally
      {
        // restore sorter again
        ListViewItemSorter = comparer;
      }

      OnItemListChanged();

      return itemsToBeAdded;
    }

    /// <summary>
    /// Add a string to the filelist.
    /// </summary>
    public virtual T Add( string p_Path )
    {
      return Add(p_Path, false, false);
    }

    /// <summary>
    /// Creates an item which is to be added to the list, depening on
    /// duplicate checks
    /// </summary>
    /// <param name="p_Path"></param>
    /// <param name="p_Checked"></param>
    /// <param name="p_CheckDuplicates"></param>
    /// <param name="absoluteItemIdList"></param>
    /// <param name="p_PathAlreadyExisted"></param>
    /// <returns></returns>
    protected T CreateListItem(
      string     p_Path,
      bool       p_Checked,
      bool       p_CheckDuplicates,
      ItemIdList absoluteItemIdList,
      out bool   p_PathAlreadyExisted
    )
    {
      // either a name or an ItemIdList must be supplied
      if (String.IsNullOrEmpty(p_Path))
      {
        // An empty path is allowed only when a valid ItemIdList can supply the display path
        // instead.
        if (ItemIdList.IsNullOrInvalid(absoluteItemIdList))
          throw new ArgumentException("Either a path or an ItemIdList must be supplied");
      }

      string path = String.IsNullOrEmpty(p_Path) ? absoluteItemIdList.DisplayPath : p_Path;

      // should we check for duplicates ?
      T item;
      // The path search only runs when asked for; with AllowDuplicates false the dictionary below
      // still rejects duplicates even when this check is skipped.
      if (p_CheckDuplicates && !String.IsNullOrEmpty(path))
      {
        if ((item = ReturnItemInList(path)) != null)
        {
          p_PathAlreadyExisted = true;        
          return item;
        }
      }

      // create item
      item = new T
      {
        ImageIndex = -1,
        Path = path,
        Checked = p_Checked
      };

      // if available, set the ItemIdList of the item
      if (absoluteItemIdList != null)
        item.SetItemIdList(absoluteItemIdList);

      // When duplicates are not allowed, the dictionary itself acts as the duplicate check: Add
      // throws ArgumentException for a path that is already a key.
      p_PathAlreadyExisted = false;
      if (!AllowDuplicates)
      {
        // try to add the item to the ItemsDictionary
        try
        {
          ItemsDictionary.Add(item.Path, item);
        }
        catch (ArgumentException)
        {
          p_PathAlreadyExisted = true;
        }
      }

      // On a clash the new item is dropped and the item already in the index is handed back, so
      // callers always get the instance that is in the list.
      if (p_PathAlreadyExisted)
        ItemsDictionary.TryGetValue(item.Path, out item);
      
      return item;
    }
    
    /// <summary>
    /// Add a new FileList item filled with the details specified.
    /// </summary>
    /// <param name="p_Path">
    /// Path, eg. "C:\Windows\Explorer.exe"
    /// </param>
    /// <param name="p_Checked">
    /// Should the item be checked at time of creation
    /// </param>
    /// <param name="p_CheckDuplicates">
    /// Check whether an item with exactly the same path already exists in the list.
    /// This however requires array-iterating all items and may become slow for
    /// longer lists.
    /// </param>
    public T Add
    ( 
      string     p_Path,
      bool       p_Checked,
      bool       p_CheckDuplicates
    )
    {
      bool pathAlreadyExisted;
      T item = CreateListItem(p_Path, p_Checked, p_CheckDuplicates, null, out pathAlreadyExisted);

      // if an AddItem handler is registered, the subitems are
      // prepared so that the handler can access them
      if (AddItem != null)
        item.PrepareSubitems(this);

      // add a new FileList item
      AddFileItemEventArgs e = new AddFileItemEventArgs(item);
      OnAddItem(e);

      // allowed to add ?
      if (e.CanAdd && !pathAlreadyExisted)
      {
        // to get the ability to use column by index,
        // fill details now
        Items.Add(item);
        // The subitems are filled once the item is in the list, so its columns can be reached by
        // index straight away.
        item.FillSubitems();

        // fire event that signals a change in
        // the item list
        OnItemListChanged();
      }
      // A refused path is taken out of the index again, as in AddPathToTempList.
      else if (!pathAlreadyExisted && !AllowDuplicates)
        ItemsDictionary.Remove(item.Path);

      // check the existence of the path within a worker thread
      if (CheckIfExists)
      {
        // The item is flagged as being checked before the work item is queued, so the flag is
        // already set when the worker thread picks it up.
        item.SetIsPathBeingChecked(true);
        WorkerThreadPool.Instance.AddWorkItem(new FolderSizeWorkItem(item, this, EnsureWorkItemTag()));
      }

      return item;
    }

    #endregion

    #region Manipulating the Filelist content (clear, remove)

    /// <summary>
    /// Clear all items in the list.
    /// </summary>
    public void Clear()
    {
      // The dictionary is cleared together with Items so the two stay in step when AllowDuplicates
      // is false.
      ClearSelectedFiles();
      SelectedItems.Clear();

      ItemsDictionary.Clear();
      Items.Clear();

      // clearing also stops the pending work items
      WorkerThreadPool.Instance.TerminateWorkItemsForTag(EnsureWorkItemTag());
      ShellThumbnailExtractor.TerminateWorkItemsForTag(EnsureWorkItemTag());

      OnClearItems();
      OnItemListChanged();
    }

    #endregion
    
    #region extra methods
    
    /// <summary>
    /// Check all items in the list.
    /// </summary>
    public void CheckAll()
    {
      SetAllChecked(true);
    }

    /// <summary>
    /// Uncheck all items in the list.
    /// </summary>
    public void UnCheckAll()
    {
      SetAllChecked(false);
    }

    internal void SetAllChecked(bool p_Checked)
    {
      foreach (T t in Items)
      {
        if (t == null)
          continue;

        t.Checked = p_Checked;
      }
    }

    #endregion
    
    #region Accessing the FileList collection

    /// <summary>
    /// Returns the full path for a specific item, T. 
    /// </summary>
    public string GetFullPath(T p_FileListItem)
    {
      if (p_FileListItem == null)
        throw new ArgumentNullException("p_FileListItem");

      return p_FileListItem.Path;
    }

    /// <summary>
    /// Returns the full path as a string for a specific item in the list.
    /// </summary>
    public string GetFullPath(int p_Index)
    {
      return GetFullPath(Items[p_Index]);
    }

    #endregion
    
    #region Events

    /// <summary>
    /// Invokes the default command on the selected items
    /// </summary>
    /// <param name="e"></param>
    protected override void OnDoubleClick(EventArgs e)
    {
      base.OnDoubleClick(e);
      InvokeCommandOnSelected(ShellCommand.Default);
    }

    /// <summary>
    /// Prepares the Multi Object in the ShellBrowser Object
    /// </summary>
    /// <param name="pShellBrowser"></param>
    /// <returns></returns>
    protected bool PrepareMultiObjects(ShellBrowser pShellBrowser)
    {
      pShellBrowser.MultiObjects.Clear();

      foreach (T item in SelectedItems)
      {
        // Items with an invalid item ID list are skipped; the result is true only if at least one
        // path was added.
        if (!item.AbsoluteItemIdList.IsInvalid)
          pShellBrowser.MultiObjects.Add(GetFullPath(item));
      }

      return pShellBrowser.MultiObjects.Count > 0;
    }

    #endregion

    #region Remove / GetMapObject

    /// <summary>
    /// Remove an item.
    /// </summary>
    public T Remove( string p_Filename )
    {
      // The dictionary lookup is only a fast path; if the name is not found, the linear search
      // below still runs.
      if (!AllowDuplicates)
      {
        T item;

        if (ItemsDictionary.TryGetValue(p_Filename, out item))
          return Remove(item);
      }

      return Remove(ReturnItemInList(p_Filename));
    }

    /// <summary>
    /// Remove an item.
    /// </summary>
    protected T Remove( T p_Item )
    {
      // A null item, for example when a lookup by name finds nothing, is ignored and returns null.
      if (p_Item == null)
        return default(T);

      T item = default(T);
      bool removed = false;

      // With duplicates allowed the only check is that a matching path is still listed;
      // Items.Remove then takes out this particular instance.
      if (AllowDuplicates)
      {
        if (IsItemInList(p_Item.FullPath))
          removed = true;
      }
      else if (ItemsDictionary.Remove(p_Item.Path))
        removed = true;

      if (removed)
      {
        item = p_Item;
        Items.Remove(p_Item);
      }

      if (removed)
      {
        RemoveFileItemEventArgs e = new RemoveFileItemEventArgs(item);
        OnRemoveItem(e);
        OnItemListChanged();
      }

      return item;
    }

    /// <summary>
    /// Overrides the base implementation, because the BaseFileList implements a IDictionary protocol
    /// </summary>
    /// <param name="item"></param>
    protected internal override void RemoveItemFromList(ShellListBaseItem item)
    {
      if (item is T)
        Remove((T)item);
    }
    #endregion
    
    #region Keyboard and Mouse Events

    /// <summary>
    /// Raises the MouseEnter event.
    /// </summary>
    /// <param name="e"></param>
    protected override void OnMouseEnter(EventArgs e)
    {
      base.OnMouseEnter(e);
    }

    /// <summary>
    /// Raises the MouseLeave event.
    /// </summary>
    /// <param name="e"></param>
    protected override void OnMouseLeave(EventArgs e)
    {
      base.OnMouseLeave(e);
    }


    /// <summary>
    /// Catch KeyDown event.
    /// </summary>
    protected override void OnKeyDown(KeyEventArgs e)
    {
      // Every key counts as handled unless a case below clears the flag; only unhandled keys go on
      // to the base handler.
      e.Handled = true;
      switch (e.KeyCode)
      {
        case Keys.Delete:
          // In ReadOnly mode Delete only takes the items out of the list; otherwise the shell
          // delete command runs on the files.
          if (ReadOnly)
          {
            // in read only mode, the items are only removed
            // from the list
            foreach (T item in SelectedItems)
              Remove(item);
          }
          else
            InvokeCommandOnSelected(ShellCommand.Delete);

          return;

        case Keys.Enter:
          if (e.Alt)
            InvokeCommandOnSelected(ShellCommand.Properties);
          else
            InvokeCommandOnSelected(ShellCommand.Default);

          return;

        case Keys.A:

          if (e.Control)
            SelectAll();

          return;

        case Keys.C:

          if (e.Control)
            InvokeCommandOnSelected(ShellCommand.Copy);

          return;

        case Keys.X:
          if (e.Control)
            InvokeCommandOnSelected(ShellCommand.Cut);
          else
            e.Handled = false;

          return;

        case Keys.V:

          if (e.Control)
            InvokeCommandOnSelected(ShellCommand.Paste);

          return;

        case Keys.F2:

          if (LabelEdit)
            InvokeCommandOnSelected(ShellCommand.Rename);

          return;

        case Keys.F5:

          if (Enabled)
            FullRefresh();

          if (ShellControlConnector != null)
            ShellControlConnector.FullRefreshControls(this);

          return;

        case Keys.Apps:
        case Keys.F10:

          // Apps always opens the menu, while F10 only does with Shift held; plain F10 goes on to
          // the base handler.
          if (ShowContextMenu && (e.KeyCode == Keys.Apps || e.Shift))
          {
            if (ShellContextMenu)
              DisplayContextMenu();
            else if (ContextMenuStrip != null)
              ContextMenuStrip.Show(Control.MousePosition);

            return;
          }

          e.Handled = false;
          break;

        default:

          e.Handled = false;
          break;
      }

      base.OnKeyDown(e);
    }

    /// <summary>
    /// </summary>
    /// <returns></returns>
    [Description("Selects all items in a RenneBexList.")]
    public bool SelectAll()
    {
      BeginUpdate();
      // Updates and layout are paused so selecting many items does not redraw after each one;
      // finally always resumes both.
      SuspendLayout();

      try
      {
        foreach (FileListItem ListViewItem in Items)
          ListViewItem.Selected = true;
      }
      finally
      {
        ResumeLayout();
        EndUpdate();
      }

      return true;
    }
    #endregion

    #region Drag and Drop

    /// <summary>
    /// 
    /// </summary>
    /// <param name="e"></param>
    protected override void OnItemDrag(ItemDragEventArgs e)
    {
      if (!ShellDragDrop)
      {
        base.OnItemDrag(e);
        return;
      }

      if (!AllowDrag)
        return;

      if (SelectedItems.Count == 0)
        return;

      // we determine the companion drag drop effect here,
      // based on the drag drop effect from the shell browser
      // this is in order to being able to drop for example
      // a directory onto paint.net
      DragDropEffects effect =
        DragDropEffects.Copy | DragDropEffects.Move |
        DragDropEffects.Link | DragDropEffects.Scroll;

      // clear MultiObjects since we are going to replace them
      ShellBrowser.MultiObjects.Clear();

      // add items
      foreach (ShellListBaseItem item in SelectedItems)
      {
        if (CheckIfExists && !PathCollection.FileOrFolderExists(item.FullPath))
          continue;

        try
        {
          ShellBrowser.ObjectName = item.FullPath;
          effect &= ShellBrowser.GetDragEffects();
        }
        catch (Exception)
        {
          // If the shell cannot give effects for one item, the whole drag is cancelled rather than
          // started with a partial set.
          return;
        }
      }

      int dwEffect = 0;

      try
      {
        DraggedDataObject = GetUIObject(ShellApi.IID_IDataObject) as System.Runtime.InteropServices.ComTypes.IDataObject;
        if (DraggedDataObject == null)
          return;

        base.OnItemDrag(e);

        // on Vista or later the drag and drop is done via the interop
        if (ShellBrowserBase.IsVistaOrLater)
          ExceptionHandler.HandleHResult(ShellHelpers.DragDropNative.DoDragDrop(Handle, DraggedDataObject, null, (int)effect, out dwEffect), ExceptionHandlingType.Comimport);
        else
          dwEffect = (int)DoDragDrop(DraggedDataObject, effect);
      }
      finally
      {
        // This runs even if the drag fails; dwEffect then stays 0 (None) and no operation is
        // reported.
        DragDropEffects resultEffect = (DragDropEffects)dwEffect;

        if (resultEffect != DragDropEffects.None)
        {
          // create a new file operation
          ShellOperation Operation = ShellOperation.Drag;

          if ((resultEffect & DragDropEffects.Copy) != 0)
            Operation |= ShellOperation.Copy;

          // A move is reported as both Move and Remove, since the source files leave their old
          // place.
          if ((resultEffect & DragDropEffects.Move) != 0)
            Operation |= ShellOperation.Move | ShellOperation.Remove;

          OnOperation(
            Operation,
            (new DataObject(DraggedDataObject).GetFileDropList()), null, null
            );
        }

        // clear MultiObjects to release memory
        ShellBrowser.MultiObjects.Clear();
        DraggedDataObject = null;
      }
    }

    /// <summary>
    /// </summary>
    /// <param name="drgevent"></param>
    protected override void OnDragEnter(DragEventArgs drgevent)
    {
      if (DesignMode)
        return;

      if (!ShellDragDrop)
      {
        base.OnDragEnter(drgevent);
        return;
      }

      if (!AllowDropToTheBackground)
      {
        drgevent.Effect = DragDropEffects.None;
        base.OnDragEnter(drgevent);
        return;
      }

      // Files dropped here are only added to the list by path and never copied or moved, so Link
      // is offered.
      drgevent.Effect = DragDropEffects.Link;
      base.OnDragEnter(drgevent);
    }

    /// <summary>
    /// </summary>
    /// <param name="drgevent"></param>
    protected override void OnDragOver(DragEventArgs drgevent)
    {
      if (DesignMode)
        return;

      if (!ShellDragDrop)
      {
        base.OnDragOver(drgevent);
        return;
      }
      
      if (!AllowDropToTheBackground)
        drgevent.Effect = DragDropEffects.None;

      base.OnDragOver(drgevent);
    }

    /// <summary>
    /// </summary>
    /// <param name="drgevent"></param>
    protected override void OnDragDrop(DragEventArgs drgevent)
    {
      if (DesignMode)
        return;

      if (!ShellDragDrop)
      {
        base.OnDragDrop(drgevent);
        return;
      }

      DroppedDataObject = drgevent.Data as System.Runtime.InteropServices.ComTypes.IDataObject;

      PathCollection pc = new PathCollection();
      pc.AllowDuplicates = true;

      // FileDrop gives null when no files are dragged; that null goes on to PathCollection.Add.
      pc.Add((IEnumerable)(drgevent.Data.GetData(DataFormats.FileDrop) as string[]));

      BeforeShellDropEventArgs bsd = new BeforeShellDropEventArgs(null, pc, drgevent.Data);
      OnBeforeShellDrop(bsd);

      // A BeforeShellDrop handler can change the path collection or cancel the drop before
      // anything is added.
      if (!bsd.ExecuteShellDrop)
        return;

      string[] paths = new string[pc.Count];
      pc.CopyTo(paths, 0);

      // The dropped paths go through the normal add path, so duplicate rules and AddItem handlers
      // apply.
      AddStrings(paths);
      base.OnDragDrop(drgevent);
    }

    /// <summary>
    /// </summary>
    /// <param name="e"></param>
    protected override void OnDragLeave(EventArgs e)
    {
      if (DesignMode)
        return;

      if (!ShellDragDrop)
      {
        base.OnDragLeave(e);
        return;
      }
      
      if (DropItem != null)
        ((IDropTarget)DropItem).IsDropTarget = false;

      DropItem = null;
      base.OnDragLeave(e);
    }

    #endregion

    #region Save / Restore State
    
    /// <summary>
    /// Saves the column settings.
    /// </summary>
    protected override void SaveColumnSettings()
    {
      base.SaveColumnSettings();
    }
    
    // used by save / restore state
    private string [] savedFilenames = null;
    
    /// <summary>
    /// Save the filelist content in terms of file paths and columns settings (if any)
    /// </summary>
    protected internal override void SaveState()
    {
      base.SaveState();

      // save all items we have ..
      if (Items.Count > 0)
        savedFilenames = Items.Cast<FileListItem>().Select(i => i.Path).ToArray();
    }
    
    /// <summary>
    /// restore the state of the control
    /// </summary>
    protected internal override void RestoreState()
    {
      // restores column layout if any
      base.RestoreState();

      // add filenames if any
      if (savedFilenames != null)
      {
        // The paths are added only once, and the saved list is cleared afterwards so a second
        // restore does not add them again.
        AddStrings(savedFilenames);
         savedFilenames = null;      
      }

      UpdateColumnBitmaps();
    }
    
    #endregion
    
    #region Smart refresh
    /// <summary>
    /// Perform a smart refresh, readd what we have
    /// </summary>
    public override void SmartRefresh()
    {
      this.Invalidate();      

      foreach (T sli in Items)
        sli.RefreshCheckState();
    }

    #endregion
    
    #region Glue methods for derived classes
    /// <summary>
    /// Forces derived classes to implement a method called CompleteDetails, 
    /// because ShellListView doesn't know about the file type we would like to
    /// see with the detail information we request from the shell. This is for example,
    /// size of an image, mp3 album information and so on. Making this work would
    /// imply dependancy of ShellBrowser on Thumbnail extraction, MP3 extraction and things
    /// that really do not belong here as the base dll should stand alone as much as
    /// possible.
    /// </summary>
    /// <param name="p_Item"></param>
    protected abstract void CompleteDetails( T p_Item );
    #endregion
  }
}
