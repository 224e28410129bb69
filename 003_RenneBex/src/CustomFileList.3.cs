/*
 * A list-view control that holds a set of file and folder paths handed to it through Add,
 * AddStrings or a drop. CreateListItem turns each path into a T. AddItem subscribers may veto it,
 * and only then is it put into Items. While AllowDuplicates is false, ItemsDictionary mirrors
 * Items keyed by path, and every add, veto, remove and clear updates both; otherwise lookups scan
 * Items with PathCollection.SamePath. Item details are filled lazily when a row is drawn. Key,
 * double-click and drag handlers turn the selection into shell commands or shell data objects
 * through a ShellBrowser.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace RenneBex
{
  /// <summary>
  /// T needs a parameterless constructor because CreateListItem builds every new row with new T().
  /// </summary>
  public abstract class CustomFileList<T>:CysarenBaseShellListView where  T:CustomFileListItem,new()
  {
    /// <summary>
    /// The as-cast gives the typed collection named by GetSelectedItemCollectionType; if the base
    /// collection were of another type this property would return null.
    /// </summary>
    [Browsable(false)]
    public new ShellListViewSelectedItemCollection <T> SelectedItems {get{return base.SelectedItems as ShellListViewSelectedItemCollection <T>;}}
    [Browsable(false)]
    public new ShellListViewItemCollection <T> Items {get{return base.Items as ShellListViewItemCollection <T>;}}

    /// <summary>
    /// Defaults to true. ItemsDictionary is only kept in step with Items while this is false.
    /// </summary>
    private bool allowDuplicates = true;
    [Description("Whether to allow duplicates in the Filelist or not, the default is to allow them."+"If AllowDuplicates is set to false, insertion to the FileList may get significantly slowerfor large sets of files.")]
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
        // An unchanged value returns early, so the dictionary is not rebuilt needlessly.
        if (allowDuplicates==value)	
				{
					return;
				}
				{
					allowDuplicates = value;
				};
				// With duplicates allowed the dictionary is no longer maintained, so it is emptied
				// and all lookups fall back to scanning Items.
				if (value ==true)
				{
					ItemsDictionary.Clear();
					return;
				}
				// Switching to no-duplicates rebuilds the dictionary from Items and drops later
				// copies, keeping the first one. After RemoveAt, the decrement and the following
				// increment leave index on the slot the next item moved into. For example, in [a,
				// b, a, c] the second a is removed at index 2, and c, now at index 2, is checked
				// next.
				int index = 0;
				foreach (object item in Items)
				{
					T myItem = item as T;
					if (myItem != null)
					{
						if (!ItemsDictionary.ContainsKey(myItem.Path))
						{
							ItemsDictionary.Add(myItem.Path, myItem);
						}
						else
						{
							Items.RemoveAt(index);
							index --;
						}
					}
					index ++;
				}
      }
    }

    /// <summary>
    /// Created in the constructor. Keys are the Path strings exactly as stored, compared by the
    /// default string comparer rather than by PathCollection.SamePath.
    /// </summary>
    private SortedDictionary <string,T> itemsByPath;
    protected SortedDictionary <string,T> ItemsDictionary
    {
      get
      {
        return itemsByPath;
      }
    }

		private System.ComponentModel.BackgroundWorker worker;

		/// <summary>
		/// Created on first access with progress reporting and cancellation enabled; later calls
		/// return the same instance.
		/// </summary>
		protected internal System.ComponentModel.BackgroundWorker BackgroundWorker
		{
			get
			{
				if (worker == null)
				{
					worker = new System.ComponentModel.BackgroundWorker();
					worker.WorkerReportsProgress = true;
					worker.WorkerSupportsCancellation = true;
				}
				return worker;
			}
		}

    /// <summary>
    /// Read by OnDrawItem to choose between queuing image work on the thread pool and completing
    /// item details during the draw.
    /// </summary>
    private bool useThreadPool = true;
    [Description("Whether to use the system threadpool to obtain information on listview items. "+ "If this property is false, the complete file detail information is retrieved as soon as the item "+ "is displayed the first time within the listview. Sometimes it is useful to have all file information "+ "fetched as soon as possible without loosing userinterface responsiveness. If set to true,"+ " the item information for all files in the listview is additionally fetched from the background "+ "this further enhances performance on multicore systems.")]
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

    /// <summary>
    /// The field starts false, but the constructor sets the property to true, matching the
    /// DefaultValue attribute.
    /// </summary>
    private bool allowDropToTheBackground;
    [Category("ShellBrowser")]
    [Description("If this property is set to true, the user is allowed to drop items onto the background"+" in order to add them to the displayed list of files.")]
    [DefaultValue(true)]
    public bool AllowDropToTheBackground
    {
      get
      {
        return allowDropToTheBackground;
      }
      set
      {
        allowDropToTheBackground = value;
      }
    }

    /// <summary>
    /// The default offers copy, move and scroll for dropped files.
    /// </summary>
    private DragDropEffects copyMode = DragDropEffects.Copy|DragDropEffects.Move|DragDropEffects.Scroll;
    [Description("Copy mode allows you to control the behaviour when files or folders get dropped.")]
    [Category ("ShellBrowser")]
    [DefaultValue (DragDropEffects.Copy|DragDropEffects.Move|DragDropEffects.Scroll)]
    public DragDropEffects CopyMode
    {
      get
      {
        return copyMode;
      }
      set
      {
        copyMode = value;
      }
    }

    /// <summary>
    /// Delay in milliseconds; the default is 150.
    /// </summary>
    private int autoScrollDelay = 150;
    [Description("The delay in milliseconds after that the control scrolls"+" automatically during a drag and drop operation.")]
    [Category("ShellBrowser")]
    [DefaultValue(150)]
    public int AutoScrollDelay
    {
      get
      {
        return autoScrollDelay;
      }
      set
      {
        autoScrollDelay = value;
      }
    }

    [Description("The value of the OwnerDraw property must always be true.")]
    [Browsable (false)]
    [EditorBrowsable (EditorBrowsableState.Never)]
    [DesignerSerializationVisibility (DesignerSerializationVisibility.Hidden)]
    public new bool OwnerDraw
    {
      get
      {
        // Every read of this property also reactivates visual styles on the ShellBrowser, so the
        // getter has a side effect.
        base.ShellBrowser.ReactivateVisualStyles(base.DesignMode);
        return base.OwnerDraw;
      }
      set
      {
        // A false request is never honoured. Outside design mode it shows a message, and OwnerDraw
        // stays true either way. OnDrawItem depends on owner drawing to fill item details lazily.
        if (!value && !base.DesignMode)
        {
          MessageBox.Show(RenneBex.Resources.GetOwnerDrawFalse());
        }
        base.OwnerDraw = true;
      }
    }

    [Description("Use this property to turn on or off the checkboxes for file and folder selection. The checkboxes will only work, if a ShellControlConnector has been assigned to the ShellControlConnector property of this component. It will automatically synchronize the selection state of the items in multiple shell controls linked together with this ShellControlConnector.")]
    [Category("ShellBrowser")]
    public override bool CheckBoxes
    {
      get
      {
        return base.CheckBoxes;
      }
      set
      {
        if (base.CheckBoxes == value)
        {	
          return;
        }
        base.CheckBoxes = value;
        // Only turning checkboxes on rebuilds the columns; turning them off leaves the columns as
        // they are.
        if (base.CheckBoxes)
        {
          ResetColumns();
        }
      }
    }
    
    [Browsable(false)]
    public override bool NoFillOnStartup
    {
      get
      {
        return false;
      }
    }

    /// <summary>
    /// Color.Empty means compressed items get no special color.
    /// </summary>
    private Color showColorCompressed=Color.Empty;
    [Description("If set, compressed files and folders will be shown in that particular color, show normally otherwise (if null).")]
    [DefaultValue(null)]
    [Category ("Appearance")]
    public Color ShowColorCompressed
    {
      get
      {
        return showColorCompressed;
      }
      set
      {
			// Setting the same color returns early; any real change triggers a full refresh so
			// that existing rows are redrawn with the new color, and then the option-changed
			// notification.
			bool sameValue = showColorCompressed.Equals ( value );
			if ( sameValue == true ) { return; }
			{
				showColorCompressed = value;
			};
			FullRefresh ( );
			OnShowOptionChanged ( );
      }
    }

    private Color showColorEncrypted=Color.Empty;
    [Description("If set, encrypted files and folders will be shown in that particular color, show normally otherwise (if null).")]
    [DefaultValue(null)]
    [Category ("Appearance")]
    public Color ShowColorEncrypted
    {
      get
      {
        return showColorEncrypted;
      }
      set
      {
			// Same pattern as ShowColorCompressed: no work on an equal value, otherwise
			// FullRefresh followed by OnShowOptionChanged.
			bool sameValue = showColorEncrypted.Equals ( value );
			if ( sameValue == true ) { return; }
			{
				showColorEncrypted = value;
			};
			FullRefresh ( );
			OnShowOptionChanged ( );
      }
    }

    private bool showOverlayIcons = false;
    [Description("If set to 'false', no overlay icons will be shown, which improves the "+"performance of the control")]
    [DefaultValue(false)]
    [Category ("Appearance")]
    public bool ShowOverlayIcons
    {
      get
      {
        return showOverlayIcons;
      }
      set
      {
        // Only a real change forces the full refresh, because the refresh rebuilds every row's
        // display.
        if (showOverlayIcons==value)	
				{
					return;
				}
				{
					showOverlayIcons = value;
				};
				FullRefresh();
				OnShowOptionChanged();
      }
    }

    /// <summary>
    /// Consulted in three places in this class. Add queues a background existence check, while
    /// GetUIObject and OnItemDrag skip selected paths that no longer exist.
    /// </summary>
    private bool checkIfExists;
    [Category("ShellBrowser")]
    [DefaultValue(false)]
    [Description("If set to true, it is checked whether the files that are added to the list do exist on the filesystem.")]
    public bool CheckIfExists
    {
      get
      {
        return checkIfExists;
      }
      set
      {
        checkIfExists = value;
      }
    }

    /// <summary>
    /// In this class it is only consulted by the Delete key in OnKeyDown.
    /// </summary>
    private bool readOnlyEnabled;
    [Category("ShellBrowser")]
    [DefaultValue(false)]
    [Description("Prevents operations that change the file system from being executed.")]
    public bool ReadOnly
    {
      get
      {
        return readOnlyEnabled;
      }
      set
      {
        readOnlyEnabled = value;
      }
    }

    protected override Type GetSelectedItemCollectionType()
    {
      return typeof(ShellListViewSelectedItemCollection <T>);
    }
    protected override Type GetItemCollectionType()
    {
      return typeof(ShellListViewItemCollection <T>);
    }
    /// <summary>
    /// The control itself acts as the item comparer. AddStrings and AddItemIdLists detach it around
    /// bulk inserts so rows are not sorted one at a time.
    /// </summary>
    protected override System.Collections.IComparer GetListViewItemSorter()
    {
      return this;
    }

    protected void ResetItemDetails()
    {
      // Only rows that are FileListItem instances have their detail state reset; other rows are
      // skipped.
      foreach (object item in Items)
      {
        var filelistItem = item as FileListItem;
        if (filelistItem != null)
        {
          filelistItem.ResetDetailState();
        }
      }
    }

    protected override object GetUIObject(Guid riid)
    {
      // Builds a temporary ShellBrowser from m_ShellBrowser, loads it with the selected full
      // paths, and asks it for the COM interface riid. Any failure in that request yields null.
      // The temporary browser is disposed in finally whether or not the request succeeds.
      object retVal1 = null;
      var shellBrowser = new ShellBrowser(m_ShellBrowser);
      try
      {
        foreach (ShellListBaseItem item in SelectedItems)
        {
          // With CheckIfExists on, paths that are missing on disk are left out of the shell
          // object.
          if (CheckIfExists)
          {
            if (!RenneBex.IO.FileOperations.FileExists(item.FullPath))
            {
              continue;
            }
          }
          shellBrowser.MultiObjects.Add(item.FullPath);
        }
        try
        {
          retVal1 = shellBrowser.GetUIObject(riid);
        }
        catch (Exception)
        {
        }
      }
      finally
      {
        if (shellBrowser != null)
        {
          ((IDisposable) shellBrowser).Dispose();
        }
      }
      return retVal1;
    }

    protected void CheckBoxHit(string path)
    {
    }

    protected virtual bool Reset()
    {
      return true;
    }

    protected override void OnDrawItem(DrawListViewItemEventArgs e)
    {
      // Runs before the base draw, so a row is completed the first time it becomes visible rather
      // than when it is added.
      var item = e.Item as T;
      if (item != null)
      {
        var listView = item.ListView as CustomFileList<T>;
        if (listView!=null)
        {
          // Subitems are filled once, guarded by ColumnInfoAvailable, and only when the row
          // belongs to a list of this kind.
          if (!item.ColumnInfoAvailable)
          {
            item.FillSubitems();
          }
        }
        // This branch runs on every draw of the row. It either queues image-index work on the
        // thread pool or finishes all details synchronously on the UI thread.
        if (UseThreadPool)
        {
          item.AcquireImageIndecesViaThreadPool();
        }
        else
        {
          item.CompleteDetails();
        }
      }
      base.OnDrawItem(e);
    }

    protected override void OnDrawColumnHeader(DrawListViewColumnHeaderEventArgs e)
    {
      // Column headers use default rendering even though rows are owner-drawn.
      e.DrawDefault = true;
      base.OnDrawColumnHeader(e);
    }

    #region Operations on FileList

    #region IsItemInList, ReturnItemInList

		public bool IsItemInList ( string p_FileName )
		{
			// Without duplicates this is a dictionary lookup on the exact path string. Otherwise
			// it is a linear scan via ReturnItemInList.
			if ( AllowDuplicates == false ) { return ( ItemsDictionary.ContainsKey ( p_FileName ) ); }
			return ( ReturnItemInList ( p_FileName ) != null );
		}

		/// <summary>
		/// Returns the first matching row, or null. The dictionary route needs an exact key match,
		/// while the scan route uses PathCollection.SamePath on each T row in Items.
		/// </summary>
		public T ReturnItemInList ( string p_FileName )
		{
			if ( p_FileName == null ) { throw new ArgumentNullException ( "p_FileName" ); }
			if ( AllowDuplicates == false )
			{
				T item;
				if ( ItemsDictionary.TryGetValue ( p_FileName, out item ) == true )
				{
					return ( item );
				}
			}
			else
			{
				foreach ( object item in Items )
				{
					T myItem = item as T;
					if ( myItem != null )
					{
						if ( PathCollection.SamePath ( p_FileName, myItem.Path ) == true )
						{
							return ( myItem );
						}
					}
				}
			}
			return ( null );
		}

		#endregion

		#region AddStrings

		/// <summary>
		/// Passes false for the duplicate check, so Items is not searched first. With
		/// AllowDuplicates false the dictionary in CreateListItem still rejects repeats.
		/// </summary>
		public List <T> AddStrings ( string[] p_Paths )
		{
			return ( this.AddStrings ( p_Paths, false, false ) );
		}

		public List <T> AddStrings ( string[] p_Paths, bool p_Checked )
		{
			return ( this.AddStrings ( p_Paths, p_Checked, false ) );
		}

      /// <summary>
      /// Collects the new row into itemsToBeAdded instead of Items, so callers can insert a batch
      /// at once. It returns the item even when it was vetoed or already existed, so the return
      /// value does not mean the item was added. With the duplicate check on and AllowDuplicates
      /// true, ReturnItemInList scans Items, which does not yet contain earlier paths of the same
      /// batch.
      /// </summary>
      protected T AddPathToTempList(string p_Path,ItemIdList p_ItemIdList, bool p_Checked,bool p_ContainsDuplicates, List <T> itemsToBeAdded)
      {
			bool pathAlreadyExisted;
			T item = CreateListItem ( p_Path, p_Checked, p_ContainsDuplicates, p_ItemIdList, out pathAlreadyExisted );
			if ( item != null && pathAlreadyExisted == false )
			{
				EventHandler <AddFileItemEventArgs> eh = addItemHandler;
				// Subitems are prepared before the event only when someone listens, so handlers
				// can read column data when deciding CanAdd.
				if ( eh != null )
				{
					item.PrepareSubitems ( this );
				}
				AddFileItemEventArgs eventArgs = new AddFileItemEventArgs ( item );
				OnAddItem ( eventArgs );
				if ( eventArgs.CanAdd == true )
				{
					itemsToBeAdded.Add ( item );
					// When a ShellControlConnector is present, checked state is left to
					// CheckBoxHit and the method returns early. Otherwise StateImageIndex is set
					// directly, and inside this branch p_Checked is true, so it is always 1.
					if ( CheckBoxes & p_Checked )
					{
						if ( this.ShellControlConnector != null )
						{
							CheckBoxHit ( p_Path );
							return ( item );
						}
						( (ListViewItem) ( item ) ).StateImageIndex = p_Checked == true ? 1 : 0;
					}
				}
				else if ( AllowDuplicates == false )
				{
					// CreateListItem already put the vetoed item into the dictionary, so the entry
					// is removed here to keep the dictionary equal to Items.
					ItemsDictionary.Remove ( item.Path );
				}
			}
			return ( item );
      }
    
      public List <T> AddStrings(IEnumerable<string>  p_Paths, bool p_Checked, bool p_ContainsDuplicates)
      {
			List <T> list = new List <T> ( );
			foreach ( string item in p_Paths )
			{
				AddPathToTempList ( item, null, p_Checked, p_ContainsDuplicates, list );
			}

			// The sorter is detached during AddRange and restored in finally, even if AddRange
			// throws. ItemListChanged is raised even when no path was accepted. Unlike Add, no
			// existence check is queued and subitems are not filled here; OnDrawItem fills them
			// later.
			var lvSorter = base.ListViewItemSorter;
			try
			{
				base.ListViewItemSorter = null;
				Items.AddRange ( list.ToArray ( ) );
			}
			finally
			{
				base.ListViewItemSorter = lvSorter;
			}
			OnItemListChanged ( );
			return ( list );
      }

	  /// <summary>
	  /// Same batch flow as AddStrings, but each row gets the given ItemIdList, and the list's Path
	  /// is used as the row's path and dictionary key.
	  /// </summary>
	  internal List<T> AddItemIdLists(ItemIdList[] p_Paths, bool p_Checked, bool p_ContainsDuplicates)
	  {
		  var itemsToBeAdded = new List<T>();
		  foreach (var item in p_Paths)
		  {
				AddPathToTempList(item.Path, item, p_Checked, p_ContainsDuplicates, itemsToBeAdded);
		  }

		  var lvSorter = base.ListViewItemSorter;
		  try
		  {
				base.ListViewItemSorter = null;
				Items.AddRange(itemsToBeAdded.ToArray());
		  }
		  finally
		  {
				base.ListViewItemSorter = lvSorter;
		  }
		  OnItemListChanged();
		  return (itemsToBeAdded);
	  }
    
    #endregion
    
    #region Add

      public virtual T Add(string p_Path)
      {
			return ( this.Add ( p_Path, false, false ) );
      }
    
		protected T CreateListItem ( string p_Path, bool p_Checked, bool p_CheckDuplicates, ItemIdList absoluteItemIdList, out bool p_PathAlreadyExisted )
		{
			// When asked to check, an existing row is returned with the flag set, and no new T is
			// created.
			if ( p_CheckDuplicates == true )
			{
				T item = ReturnItemInList ( p_Path );
				if ( item != null )
				{
					p_PathAlreadyExisted = true;
					return ( item );
				}
			}
			T newItem = new T ( );
			// An ImageIndex of -1 means no icon yet; icons are filled in by the draw-time detail
			// work.
			newItem.ImageIndex = -1;
			newItem.Path = p_Path;
			newItem.Checked = p_Checked;
			if ( absoluteItemIdList != null )
			{
				newItem.SetAbsoluteItemIdList ( absoluteItemIdList );
			}
			p_PathAlreadyExisted = false;
			// Adding the key is what detects a duplicate. A second Add of the same path throws,
			// the catch sets the flag, and newItem is replaced by the stored row, so the caller
			// receives the existing item. A newly created entry stays in the dictionary until a
			// caller removes it on a veto.
			if ( AllowDuplicates == false )
			{
				try
				{
					ItemsDictionary.Add ( newItem.Path, newItem );
				}
				catch ( ArgumentException )
				{
					p_PathAlreadyExisted = true;
				}
				if ( p_PathAlreadyExisted == true )
				{
					ItemsDictionary.TryGetValue ( newItem.Path, out newItem );
				}
			}
			return ( newItem );
		}

		/// <summary>
		/// Unlike AddPathToTempList, AddItem is raised here even when the path already existed.
		/// Only a new, accepted item is inserted, gets its subitems filled at once, and triggers
		/// ItemListChanged.
		/// </summary>
		public T Add ( string p_Path, bool p_Checked, bool p_CheckDuplicates )
		{
			bool pathAlreadyExisted;
			T item = CreateListItem ( p_Path, p_Checked, p_CheckDuplicates, null, out pathAlreadyExisted );
			EventHandler <AddFileItemEventArgs> eh = addItemHandler;
			if ( eh != null )
			{
				item.PrepareSubitems ( this );
			}
			AddFileItemEventArgs eventArgs = new AddFileItemEventArgs ( item );
			OnAddItem ( eventArgs );
			if ( eventArgs.CanAdd == true && pathAlreadyExisted == false )
			{
				Items.Add ( item );
				item.FillSubitems ( );
				OnItemListChanged ( );
			}
			else if ( pathAlreadyExisted == false && AllowDuplicates == false )
			{
				ItemsDictionary.Remove ( item.Path );
			}
			// The background existence check is queued for every returned item, including vetoed
			// or existing ones. It is tagged with InstanceToken so that Clear can cancel it.
			// Exists is set to true in advance and left to the work item to update.
			if ( CheckIfExists == true )
			{
				item.Exists = true;
				PathWorkItem workItem = new PathWorkItem ( item, this, InstanceToken );
				WorkerThreadPool.Instance.AddWorkItem ( workItem );
			}
			return ( item );
		}

    #endregion

      public void Clear()
      {
			// Order matters: subscribers see the list before it is emptied, the dictionary and
			// Items are cleared together, and queued work items tagged for this instance are
			// terminated before ClearItems and ItemListChanged fire.
			OnBeforeClear ( );
			SelectedItems.Clear ( );
			ItemsDictionary.Clear ( );
			Items.Clear ( );
			WorkerThreadPool.Instance.TerminateWorkItemsForTag ( InstanceToken );
			OnClear ( );
			OnItemListChanged ( );
      }
    
    #region CheckAll, UnCheckAll

    public void CheckAll()
		{
      SetAllChecked(true);
    }

    public void UnCheckAll()
    {
      SetAllChecked(false);
    }

    internal void SetAllChecked(bool p_Checked)
    {
      // Only rows of type T are changed; other rows in Items are skipped.
      foreach (object item in Items)
      {
        var clvi = item as T;
        if (clvi != null)
        {
          clvi.Checked = p_Checked;
        }
      }
    }
    
    #endregion
    
    #region public and internal methods to remove, return, search for entries in List
    
    public string GetFullPath(T p_FileListItem)
    {
      if (p_FileListItem == null)
      {
        throw new ArgumentNullException("p_FileListItem");
      }
      return p_FileListItem.Path;
    }
    /// <summary>
    /// Uses the Items indexer, so an index out of range throws there before GetFullPath is reached.
    /// </summary>
    public string GetFullPath(int p_Index)
    {
      return GetFullPath(Items[p_Index]);
    }

    #endregion

    #endregion
    
    #region Methods for making operations on the FileList

    protected override void OnDoubleClick(EventArgs e)
    { 
      // The base handler runs first so DoubleClick subscribers are raised before the default verb
      // runs on the selection.
      base.OnDoubleClick (e);
      InvokeCommandOnSelected(ShellCommand.Default);
    }
    
    [Description("Invokes the given shell command on the selected file(s).")]
    [Obsolete ("Use InvokeCommandOnSelected instead")]
    public bool InvokeContextMenuCommand(string command)
    {
      // Relies on the explicit string-to-ShellCommand conversion.
      return InvokeCommandOnSelected((ShellCommand)command);
    }

    protected bool PrepareMultiObjects(ShellBrowser pShellBrowser)
    {
      // Clears first, so the browser holds only the current selection. Selected rows with an
      // invalid ItemIdList are skipped, and the result is false when none remain.
      pShellBrowser.MultiObjects.Clear();
      foreach (T item in SelectedItems)
      {
        if (!item.AbsoluteItemIdList.IsInvalid )
        {
          pShellBrowser.MultiObjects.Add(GetFullPath(item));
        }
      }
      return (pShellBrowser.MultiObjects.Count > 0);
    }

    #endregion
    
    #region Removing entries from Filelist
    
    public T Remove(string p_Filename)
    {
      // The dictionary route needs an exact key. If it misses, ReturnItemInList repeats the same
      // lookup, returns null, and Remove(null) returns null.
      if (!AllowDuplicates)
      {
        T item;
        if (ItemsDictionary.TryGetValue(p_Filename, out item))
        {
          return Remove(item);
        }
      }
      return Remove(ReturnItemInList(p_Filename));
    }

    protected T Remove(T p_Item)
		{
			if ( p_Item == null ) { return ( null ); }
			bool found = false;
			T removedElement = null;
			// With duplicates allowed, presence is tested via FullPath through a linear scan.
			// Otherwise the dictionary Remove both tests for the key and drops it. The event and
			// ItemListChanged fire only when the item was found, and null is returned otherwise.
			if ( AllowDuplicates == true )
			{
				found = IsItemInList ( p_Item.FullPath );
			}
			else
			{
				found = ItemsDictionary.Remove ( p_Item.Path );
			}
			if ( found == true )
			{
				removedElement = p_Item;
				Items.Remove ( p_Item );
				RemoveFileItemEventArgs eventArgs = new RemoveFileItemEventArgs ( removedElement );
				OnRemoveItem ( eventArgs );
				OnItemListChanged ( );
			}
			return ( removedElement );
		}

    #endregion
    
    internal protected override void RemoveItemFromList(ShellListBaseItem item)
    {
      // Rows of any other type are ignored.
      if (item is T)
      {
        Remove((T)item);
      }
    }
    #region EventsHandling
    
    protected CustomFileList():base()
    {
      #region internal, instantiations
      
      // The dictionary must exist before any property setter below can touch ItemsDictionary.
      itemsByPath  = new SortedDictionary <string,T> ( );
      
      #endregion
      
      #region Set Basic values
      
      // The OwnerDraw setter forces true anyway; it is set here so owner drawing is on from
      // construction.
      OwnerDraw = true;
      ShowContextMenu = true;
      ShellContextMenu = true;
      AllowDrop = true;
      AllowDropToTheBackground = true;
      UseSystemStyles = true;
      ViewState = RenneBex.ViewState.Details;
      m_CollectSelectedPaths = true;
      
      #endregion
    }

    protected override void Dispose(bool disposing)
    {
      // The change notifier is disposed and the connector detached only on explicit disposal,
      // before the base control is torn down.
      if (disposing)
      {
        ShellChangeNotifier.Dispose();
        ShellControlConnector = null;
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// These fields back the four events below and are raised by the On methods further down.
    /// </summary>
    private EventHandler <AddFileItemEventArgs> addItemHandler;
    private EventHandler <RemoveFileItemEventArgs> removeItemHandler;
    private EventHandler <EventArgs> clearItemsHandler;
    private EventHandler <EventArgs> itemListChangedHandler;

    /// <summary>
    /// This event is fired if a file is to be added to the listview. It is possible to prevent adding the file by setting the CanAdd flag in the AddItemEventArgs to false.
    /// </summary>
    [Description("This event is fired if a file is to be added to the listview. It is possible to prevent adding the file by setting the CanAdd flag in the AddItemEventArgs to false.")]
		[Category ("ShellBrowser")]
		public event EventHandler <AddFileItemEventArgs> AddItem
		{
			add
			{
				EventHandler <AddFileItemEventArgs> oldHandler;
				EventHandler <AddFileItemEventArgs> newHandler;
				// Lock-free subscribe: the combined delegate is stored only if the field still
				// holds the value read. Otherwise the loop retries, so concurrent subscriptions
				// are not lost.
				do 
				{
					oldHandler = addItemHandler;
					newHandler = (EventHandler <AddFileItemEventArgs>)System.Delegate.Combine ( oldHandler, value );
				}
				while (System.Threading.Interlocked.CompareExchange(ref addItemHandler, newHandler, oldHandler) != oldHandler);
			}
			remove
			{
				EventHandler <AddFileItemEventArgs> oldHandler;
				EventHandler <AddFileItemEventArgs> newHandler;
				// Same compare-and-swap retry as add, using Delegate.Remove.
				do 
				{
					oldHandler = addItemHandler;
					newHandler = (EventHandler <AddFileItemEventArgs>)System.Delegate.Remove ( oldHandler, value );
				}
				while (System.Threading.Interlocked.CompareExchange(ref addItemHandler, newHandler, oldHandler) != oldHandler);
			}
		}

    /// <summary>
    /// This event is issued if a file is removed from the listview.
    /// </summary>
    [Description("This event is issued if a file is removed from the listview.")]
    [Category ("ShellBrowser")]
		public event EventHandler <RemoveFileItemEventArgs> RemoveItem
		{
			add
			{
				EventHandler <RemoveFileItemEventArgs> oldHandler;
				EventHandler <RemoveFileItemEventArgs> newHandler;
				// Same compare-and-swap pattern as AddItem.
				do
				{
					oldHandler = removeItemHandler;
					newHandler = (EventHandler <RemoveFileItemEventArgs>)System.Delegate.Combine ( oldHandler, value );
				}
				while (System.Threading.Interlocked.CompareExchange(ref removeItemHandler, newHandler, oldHandler) != oldHandler);
			}
			remove
			{
				EventHandler <RemoveFileItemEventArgs> oldHandler;
				EventHandler <RemoveFileItemEventArgs> newHandler;
				do
				{
					oldHandler = removeItemHandler;
					newHandler = (EventHandler <RemoveFileItemEventArgs>)System.Delegate.Remove ( oldHandler, value );
				}
				while (System.Threading.Interlocked.CompareExchange(ref removeItemHandler, newHandler, oldHandler) != oldHandler);
			}
		}

    /// <summary>
    /// This event occurs if the FileList is cleared by calling the clear() method.
    /// </summary>
    [Description("This event occurs if the FileList is cleared by calling the clear() method.")]
    [Category ("ShellBrowser")]
		public event EventHandler <EventArgs> ClearItems
		{
			add
			{
				EventHandler <EventArgs> oldHandler;
				EventHandler <EventArgs> newHandler;
				// Same compare-and-swap pattern as AddItem.
				do 
				{
					oldHandler = clearItemsHandler;
					newHandler = (EventHandler <EventArgs>)System.Delegate.Combine ( oldHandler, value );
				}
				while (System.Threading.Interlocked.CompareExchange(ref clearItemsHandler, newHandler, oldHandler) != oldHandler);
			}
			remove
			{
				EventHandler <EventArgs> oldHandler;
				EventHandler <EventArgs> newHandler;
				do 
				{
					oldHandler = clearItemsHandler;
					newHandler = (EventHandler <EventArgs>)System.Delegate.Remove ( oldHandler, value );
				}
				while (System.Threading.Interlocked.CompareExchange(ref clearItemsHandler, newHandler, oldHandler) != oldHandler);
			}
		}

    /// <summary>
    /// This event occurs if the FileList changed, ie. an item was removed, added or the list is cleared.
    /// </summary>
    [Description("This event occurs if the FileList changed, ie. an item was removed, added or the list is cleared.")]
    [Category ("ShellBrowser")]
		public event EventHandler <EventArgs> ItemListChanged
		{
			add
			{
				EventHandler <EventArgs> oldHandler;
				EventHandler <EventArgs> newHandler;
				// Same compare-and-swap pattern as AddItem.
				do 
				{
					oldHandler = itemListChangedHandler;
					newHandler = (EventHandler <EventArgs>)System.Delegate.Combine ( oldHandler, value );
				}
				while (System.Threading.Interlocked.CompareExchange(ref itemListChangedHandler, newHandler, oldHandler) != oldHandler);
			}
			remove
			{
				EventHandler <EventArgs> oldHandler;
				EventHandler <EventArgs> newHandler;
				do 
				{
					oldHandler = itemListChangedHandler;
					newHandler = (EventHandler <EventArgs>)System.Delegate.Remove ( oldHandler, value );
				}
				while (System.Threading.Interlocked.CompareExchange(ref itemListChangedHandler, newHandler, oldHandler) != oldHandler);
			}
		}

    /// <summary>
    /// Raised after Add, AddStrings, AddItemIdLists, a successful Remove and Clear. It is not
    /// raised by the read-only Delete path in OnKeyDown.
    /// </summary>
    protected void OnItemListChanged()
    {
      if (itemListChangedHandler != null)
      {
        itemListChangedHandler(this, new EventArgs());
      }
    }
    private void OnClear()
    {
      if (clearItemsHandler != null)
      {
        clearItemsHandler(this, new EventArgs());
      }
    }
    /// <summary>
    /// Virtual so subclasses can decide CanAdd themselves. The add paths read CanAdd back from the
    /// same args object after this returns.
    /// </summary>
    protected virtual void OnAddItem(AddFileItemEventArgs p_EventArgs)
    {
      if (addItemHandler != null)
      {
        addItemHandler(this, p_EventArgs);
      }
    }
    private void OnRemoveItem(RemoveFileItemEventArgs e)
    {
      if (removeItemHandler != null)
      {
        removeItemHandler(this, e);
      }
    }
    
    protected override void OnMouseEnter(EventArgs e)
    {
      base.OnMouseEnter(e);
    }
    protected override void OnMouseLeave(EventArgs e)
    {
      base.OnMouseLeave(e);
    }

    #region KeyDown
    protected override void OnKeyDown(KeyEventArgs e)
    {
      var keys = e.KeyCode;
      // Handled starts true. Cases that end in return never reach base.OnKeyDown, and only cases
      // that reset Handled and break fall through to it.
      e.Handled = true;
      switch (keys)
      {
        case Keys.Delete:
          // In read-only mode, Delete only takes the items out of the view. Nothing on disk is
          // deleted, and the RemoveItem event is bypassed.
          if (ReadOnly)
          {
            foreach (T file in SelectedItems)
            {
              if (!AllowDuplicates)
              {
                ItemsDictionary.Remove(file.Path);
              }
              Items.Remove(file);
            }
          }
          else
          {
            InvokeCommandOnSelected(ShellCommand.Delete);
          }
          return;
        case Keys.Return:
          // Alt+Enter opens Properties; plain Enter runs the default verb.
          if (e.Alt == true)
          {
            InvokeCommandOnSelected(ShellCommand.Properties);
          }
          else
          {
            InvokeCommandOnSelected(ShellCommand.Default);
          }
          return;
        case Keys.A:
          // Without Ctrl the key is still marked handled and returns, so plain A, C and V never
          // reach the base handler.
          if (e.Control==false)
          {
            return;
          }
          SelectAll();
          return;
        case Keys.C:
          if (e.Control==false)
          {
            return;
          }
          InvokeCommandOnSelected(ShellCommand.Copy);
          return;
        case Keys.V:
          if (e.Control==false)
          {
            return;
          }
          InvokeCommandOnSelected(ShellCommand.Paste);
          return;
        case Keys.X:
          // Unlike A, C and V, a plain X is passed on to the base handler.
          if (e.Control)
          {
            InvokeCommandOnSelected(ShellCommand.Cut);
          }
          else
          {
            e.Handled = false;
          }
          return;
        case Keys.F2:
          // Rename is offered only when label editing is enabled.
          if (LabelEdit == false)
          {
            return;
          }
          InvokeCommandOnSelected(ShellCommand.Rename);
          return;
        case Keys.F5:
          // The local refresh needs the control to be enabled, but linked controls are refreshed
          // through the connector regardless.
          if (Enabled == true)
          {
            FullRefresh();
          }
          if (ShellControlConnector != null)
          {
            ShellControlConnector.FullRefreshControls(this);
          }
          return;
        case Keys.Apps:
        case Keys.F10:
          if (ShowContextMenu == false)
          {
            e.Handled = false;
            break;
          }
          // F10 opens the menu only with Shift; plain F10 falls through to the base handler, while
          // the Apps key always opens it.
          if (e.KeyCode!=Keys.Apps)
          {
            if (e.Shift == false)
            {
              e.Handled = false;
              break;
            }
          }
          // The shell context menu wins. Otherwise a ContextMenuStrip, if set, is shown at the
          // current mouse position.
          if (ShellContextMenu == true)
          {
            DisplayContextMenu();
          }
          else if (ContextMenuStrip != null)
          {
            ContextMenuStrip.Show(MousePosition);
          }
          return;
        default:
          e.Handled = false;
          break;
      }
      base.OnKeyDown(e);
    }
    #endregion
    [Description("Selects all items in a RenneBexList.")]
    public new bool SelectAll()
    {
      try
      {
        // Repainting and layout are suspended while every row is selected, and are resumed in
        // finally. The foreach casts each item to FileListItem, so any other row type throws. The
        // method always returns true.
        BeginUpdate();
        SuspendLayout();
        foreach (FileListItem item in Items)
        {
          const bool check = true;
          item.Selected = check;
        }
      }
      finally
      {
        ResumeLayout();
        EndUpdate();
      }
      return true;
    }
    #region D'n'D Section (Drag)
      
    protected override void OnItemDrag(ItemDragEventArgs e)
    {
      
      if (!ShellDragDrop)
      {
        base.OnItemDrag(e);
        return;
      }
      if (!AllowDrag)
      {
        return;
      }
      if (SelectedItems.Count == 0)
      {
        return;
      }
      // Starts with every effect and intersects it with each selected item's allowed effects, so
      // the drag offers only what all items allow. For example, Scroll|Copy|Move|Link, then an
      // item allowing Copy|Move|Link, then one allowing Copy, leaves Copy. Any failure while
      // querying an item cancels the drag.
      var effects = (DragDropEffects.Scroll | DragDropEffects.Copy | DragDropEffects.Move | DragDropEffects.Link);
      m_ShellBrowser.MultiObjects.Clear();
      foreach (ShellListBaseItem item in SelectedItems)
      {
        // Missing paths are skipped only when CheckIfExists is on, so they neither restrict nor
        // block the effects.
        if ((CheckIfExists==false) || (PathCollection.FileOrFolderExists(item.FullPath)==true))
        {
          try
          {
            m_ShellBrowser.ObjectName = item.FullPath;
            effects = effects & m_ShellBrowser.GetDragEffects();
          }
          catch (Exception)
          {
            return;
          }
        }
      }
      int result = 0;
      try
      {
        // The data object is built from the current selection via GetUIObject. If none is produced
        // the drag is abandoned, and the finally block still clears state because result stays 0.
        m_DraggedDataObject = GetUIObject(NativeMethods.IID_IDataObject) as System.Runtime.InteropServices.ComTypes.IDataObject;
        if (m_DraggedDataObject == null)
        {
          return;
        }
        base.OnItemDrag(e);
        if (ShellBrowserBase.IsVistaOrLater)
        {
          bo.OleDragHelper.SHDoDragDrop(Handle, this.m_DraggedDataObject, null, (int) effects,out result);
        }
        else
        {   
          result = (int)DoDragDrop(m_DraggedDataObject,effects);
        }
      }
      finally
      {
        // Runs even on an early return or an exception, with result 0 meaning no operation. A
        // completed drag reports Drag plus Copy, and Move with Remove, according to the returned
        // effect, together with the dragged file list.
        var dragres = (DragDropEffects)result;
        if ( dragres != DragDropEffects.None )
        {
          ShellOperation after = ShellOperation.Drag;
          if ((dragres & DragDropEffects.Copy) != DragDropEffects.None)
          {
            after |= ShellOperation.Copy;
          }
          if ((dragres & DragDropEffects.Move) != DragDropEffects.None)
          {
            after |= (ShellOperation.Move | ShellOperation.Remove);
          }
          OnOperation(after, new DataObject(m_DraggedDataObject).GetFileDropList(), null);
        }
        m_ShellBrowser.MultiObjects.Clear();
        m_DraggedDataObject = null;
      }
    }
    #endregion
    #region D'n'D Section (Drop)
    protected override void OnDragEnter(DragEventArgs drgevent)
    {
      
      // In design mode the event is swallowed entirely and the base handler is not called.
      if (DesignMode==true)
      {
        return;
      }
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
      // Link is offered because a drop only adds the paths to this list and copies no files.
      drgevent.Effect = DragDropEffects.Link;
      base.OnDragEnter(drgevent);
    }
    
    protected override void OnDragOver(DragEventArgs drgevent)
    {
      if (DesignMode == true)
      {
        return;
      }
      if (!ShellDragDrop)
      {
        base.OnDragOver(drgevent);
        return;
      }
      // When background drops are disallowed, the effect is reset to None on every move; otherwise
      // the effect set on entry is kept.
      if (!AllowDropToTheBackground)
        drgevent.Effect = DragDropEffects.None;
      base.OnDragOver(drgevent);
    }
    
    protected override void OnDragDrop(DragEventArgs drgevent)
    {
      if (DesignMode == true)
      {
        return;
      }
      if (!ShellDragDrop)
      {
        base.OnDragDrop(drgevent);
        return;
      }
      m_DroppedDataObject = drgevent.Data as System.Runtime.InteropServices.ComTypes.IDataObject;

      PathCollection par_paths;
      BeforeShellDropEventArgs eventArgs;
      // AllowDuplicates on the collection keeps repeated dropped paths. Duplicate handling is then
      // left to this list's own AllowDuplicates setting inside AddStrings.
      par_paths = new PathCollection();
      par_paths.AllowDuplicates = true;
      par_paths.Add( drgevent.Data.GetData(DataFormats.FileDrop) as string[]);
      eventArgs = new BeforeShellDropEventArgs(null, par_paths, drgevent.Data);
      OnBeforeShellDrop(eventArgs);

      // BeforeShellDrop handlers can cancel the drop, in which case DragDrop subscribers are not
      // raised, or change par_paths, whose final contents are what gets added.
      if (eventArgs.ExecuteShellDrop == false)
      {
        return;
      }
      string[] par_droppedPaths = new string[par_paths.Count];
      par_paths.CopyTo(par_droppedPaths, 0);
      AddStrings(par_droppedPaths);

      // The base DragDrop event fires only after the paths have been added to the list.
      base.OnDragDrop(drgevent);
    }
    
    protected override void OnDragLeave(EventArgs e)
    {
      if (DesignMode==true)
      {
        return;
      }
      if (!ShellDragDrop)
      {
        base.OnDragLeave(e);
        return;
      }
      // Clears the drop-target highlight left on the last hovered row.
      if (DropItem != null)
      {
        DropItem.IsDropTarget = false;
      }
      DropItem = null;
      base.OnDragLeave(e);
    }
    
    #endregion
    
    #endregion

    #region FolderView Specific methods

    public override void SmartRefresh()
    {
      // Only repaints and re-syncs each row's check state; rows are not re-added.
      Invalidate();
      foreach (ShellListBaseItem item in Items)
      {
        item.RefreshCheckState();
      }
    }
    #endregion
  }
}
