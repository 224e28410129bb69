using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using System.Windows.Forms;
using System.Collections;
using System.ComponentModel;
using System.IO;

using RenneBex.IO;

namespace RenneBex
{
	/// <summary>
	/// Base class for custom file lists.
	/// </summary>
	public abstract class CustomFileList<T>
		: CysarenBaseShellListView
		where T : CustomFileListItem, new()
	{

		#region fields

		private bool _AllowDuplicates;
		private bool _UseThreadPool;
		private SortedDictionary<string, T> _ItemsDictionary;
		private int _AutoScrollDelay;
		private DragDropEffects _CopyMode;
		private System.ComponentModel.BackgroundWorker m_BackgroundWorker;
		private bool m_AllowDropToTheBackground;
		private Color _ShowColorCompressed;
		private Color _ShowColorEncrypted;
		private bool _ShowOverlayIcons;
		private bool m_CheckIfExists;
		private bool m_ReadOnly;

		#endregion // fields




		#region class specific properties

		/// <summary>
		/// Returns the selected items of the list.
		/// </summary>
		[BrowsableAttribute( false )]
		public new ShellListViewSelectedItemCollection<T> SelectedItems
		{
			get { return base.SelectedItems as ShellListViewSelectedItemCollection<T>; }
		}

		/// <summary>
		/// Returns all items of the list.
		/// </summary>
		[BrowsableAttribute( false )]
		public new ShellListViewItemCollection<T> Items
		{
			get { return base.Items as ShellListViewItemCollection<T>; }
		}

		/// <summary>
		/// Indicates whether duplicate paths can be added or not.
		/// </summary>
		[DescriptionAttribute( "Whether to allow duplicates in the Filelist or not, the default is to allow them." +
		                       "If AllowDuplicates is set to false, insertion to the FileList may get significantly slower" +
		                       "for large sets of files." )]
		[CategoryAttribute( "ShellBrowser" )]
		[DefaultValueAttribute( true )]
		public bool AllowDuplicates
		{
			get
			{
				return _AllowDuplicates;
			}
			set
			{
				// Both branches keep the dictionary in step with the items: switching on empties
				// it because lookups then scan Items, switching off rebuilds it and drops later
				// duplicates.
				if ( _AllowDuplicates == value )
					return;
				_AllowDuplicates = value;
				if ( _AllowDuplicates )
					_ItemsDictionary.Clear();
				else
				{
					// i tracks the index of the current item so RemoveAt can target it; after a
					// removal it is decremented so the ++i below leaves it on the item that moved
					// into that slot.
					int i = 0;
					foreach ( ListViewItem listViewItem in Items )
					{
						// cast from ListViewItem to FileListItem may fail if somebody added
						// other ListViewItems than FileListItems to the list directly
						T fileListItem = listViewItem as T;
						if ( fileListItem != null )
						{
							// The first occurrence of a path wins; any later item with an equal
							// key is removed from the list. With paths A, B, A only the second A
							// is removed.
							if ( _ItemsDictionary.ContainsKey( fileListItem.Path ) )
							{
								// Removing from Items while a foreach runs over the same
								// collection depends on that enumerator tolerating changes; the
								// index bookkeeping assumes it does.
								Items.RemoveAt( i );
								--i;
							}
							else
								_ItemsDictionary.Add( fileListItem.Path, fileListItem );
						}
						++i;
					}
				}
			}
		}


		/// <summary>
		/// Returns a reference to the dictionary where all items of the list view 
		/// are stored as fully qualified file names.
		/// </summary>
		protected SortedDictionary<string, T> ItemsDictionary
		{
			get { return _ItemsDictionary; }
		}

		/// <summary>
		/// Returns the background worker that performs background read of file detail information.
		/// </summary>
		protected internal System.ComponentModel.BackgroundWorker BackgroundWorker
		{
			get
			{
				if ( m_BackgroundWorker == null )
				{
					m_BackgroundWorker = new System.ComponentModel.BackgroundWorker();
					m_BackgroundWorker.WorkerSupportsCancellation = true;
					m_BackgroundWorker.WorkerReportsProgress = true;
				}
				return m_BackgroundWorker;
			}
		}

		/// <summary>
		/// Determines whether the system threadpool is used for reading of
		/// file details while scrolling down the listview contents. This increases
		/// performance and may be switched off if the userinterface freezes due
		/// to cpu overload caused by the listview control.
		/// </summary>
		[BrowsableAttribute( false )]
		[DescriptionAttribute( "Whether to use the system threadpool to obtain information on listview items. " +
		                       "If this property is false, the complete file detail information is retrieved as soon as the item is displayed " +
		                       "the first time within the listview. Sometimes it is useful to have all file information fetched as soon as possible without " +
		                       "loosing userinterface responsiveness. If set to true, the item information for all files in the listview is " +
		                       "additionally fetched from the background this further enhances performance on multicore " +
		                       "systems." )]
		[CategoryAttribute( "ShellBrowser" )]
		[DefaultValueAttribute( true )]
		public bool UseThreadPool
		{
			get{ return _UseThreadPool; }
			set{ _UseThreadPool = value; }
		}


		[CategoryAttribute( "ShellBrowser" )]
		[DescriptionAttribute( "If this property is set to true, the user is allowed to drop items onto " +
		                       "the background in order to add them to the displayed list of files." )]
		[DefaultValueAttribute( true )]
		public bool AllowDropToTheBackground
		{
			get{ return m_AllowDropToTheBackground; }
			set{ m_AllowDropToTheBackground = value; }
		}


		/// <summary>
		/// Determines the drag and drop effects that apply when files or folders get dropped.
		/// </summary>
		[DescriptionAttribute( "Copy mode allows you to control the behaviour when files or folders get dropped." )]
		[CategoryAttribute( "ShellBrowser" )]
		[DefaultValueAttribute( DragDropEffects.Scroll|DragDropEffects.Copy|DragDropEffects.Move )]
		public DragDropEffects CopyMode
		{
			get
			{
				return _CopyMode;
			}
			set
			{
				_CopyMode = value;
			}
		}


		/// <summary>
		/// Determines the time in milliseconds (ms) after which the listview control
		/// scrolls automatically if a drag and drop operation is within the automatic
		/// scroll rectangle.
		/// </summary>
		[DescriptionAttribute( "The delay in milliseconds after that the control scrolls automatically during a drag and drop operation." )]
		[CategoryAttribute( "ShellBrowser" )]
		[DefaultValueAttribute( 150 )]
		public int AutoScrollDelay
		{
			get
			{
				return _AutoScrollDelay;
			}
			set
			{
				_AutoScrollDelay = value;
			}
		}


		[DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
		[EditorBrowsable( EditorBrowsableState.Never )]
		[BrowsableAttribute( false )]
		[DescriptionAttribute( "The value of the OwnerDraw property must always be true." )]
		public new bool OwnerDraw
		{
			get
			{
				ShellBrowser.CheckLicence( DesignMode );
				return base.OwnerDraw;
			}
			set
			{
				// Setting false only shows a message at run time; the value is always forced back
				// to true.
				if ( value == false && !DesignMode )
					MessageBox.Show( Resources.OwnerDrawFromLibMustAlwaysBeOn );
				base.OwnerDraw = true;
			}
		}

		/// <summary>
		/// If set to true, the status of the file or folder check box is shown in the listview.
		/// Don't forget to assign a ShellControlConnector, too, if you want to synchronize the control
		/// with other controls like a RenneBexTree.
		/// </summary>
		[DescriptionAttribute( "Use this property to turn on or off the checkboxes for file and folder selection. " +
		                       "The checkboxes will only work, if a ShellControlConnector has been assigned to the ShellControlConnector property of this component. " +
		                       "It will automatically synchronize the selection state of the items in multiple shell controls linked together with this ShellControlConnector." )]
		[CategoryAttribute( "ShellBrowser" )]
		public override bool CheckBoxes
		{
			set
			{
				if ( base.CheckBoxes == value )
					return;
				base.CheckBoxes = value;
				// Columns are rebuilt when check boxes are turned on so the check state has room
				// to display.
				if ( value )
					ResetColumns();
			}
			get
			{
				return base.CheckBoxes;
			}
		}


		[BrowsableAttribute( false )]
		public override bool NoFillOnStartup
		{
			get
			{
				return false;
			}
		}


		[CategoryAttribute( "Appearance" )]
		[DefaultValueAttribute( null )]
		[DescriptionAttribute( "If set, compressed files and folders will be shown in that particular color, " +
		                       "show normally otherwise (if null)." )]
		public Color ShowColorCompressed
		{
			get
			{
				return _ShowColorCompressed;
			}
			set
			{
				if ( _ShowColorCompressed.Equals( value ) )
					return;
				_ShowColorCompressed = value;
				FullRefresh();
				OnShowOptionChanged();
			}
		}


		[CategoryAttribute( "Appearance" )]
		[DefaultValueAttribute( null )]
		[DescriptionAttribute( "If set, encrypted files and folders will be shown in that particular color, " +
		                       "show normally otherwise (if null)." )]
		public Color ShowColorEncrypted
		{
			get
			{
				return _ShowColorEncrypted;
			}
			set
			{
				if ( _ShowColorEncrypted.Equals( value ) )
					return;
				_ShowColorEncrypted = value;
				FullRefresh();
				OnShowOptionChanged();
			}
		}


		[CategoryAttribute( "Appearance" )]
		[DefaultValueAttribute( false )]
		[DescriptionAttribute( "If set to 'false', no overlay icons will be shown, which improves " +
		                       "the performance of the control" )]
		public bool ShowOverlayIcons
		{
			get
			{
				return _ShowOverlayIcons;
			}
			set
			{
				if ( _ShowOverlayIcons == value )
					return;
				_ShowOverlayIcons = value;
				FullRefresh();
				OnShowOptionChanged();
			}
		}


		/// <summary>
		/// If set to true(not default), only existing files can be added to the file list.
		/// </summary>
		[DescriptionAttribute( "If set to true, it is checked whether the files that are added " +
		                       "to the list do exist on the filesystem." )]
		[CategoryAttribute( "ShellBrowser" )]
		[DefaultValueAttribute( false )]
		public bool CheckIfExists
		{
			get{ return m_CheckIfExists; }
			set{ m_CheckIfExists = value; }
		}

		/// <summary>
		/// If set to true, you can't delete, rename, copy or drop files!
		/// </summary>
		[DescriptionAttribute( "Prevents operations that change the file system from being executed." )]
		[CategoryAttribute( "ShellBrowser" )]
		[DefaultValueAttribute( false )]
		public bool ReadOnly
		{
			get{ return m_ReadOnly; }
			set{ m_ReadOnly = value; }
		}
		#endregion // class specific properties




		#region overridden methods


		protected override Type GetSelectedItemCollectionType()
		{
			return typeof( ShellListViewSelectedItemCollection<T> );
		}

		protected override Type GetItemCollectionType()
		{
			return typeof( ShellListViewItemCollection<T> );
		}


		protected override System.Collections.IComparer GetListViewItemSorter()
		{
			return this;
		}


		/// <summary>
		/// Resets information that is needed to display different properties
		/// for different file systems objects. For example, if the user switches
		/// on or off to show encrypted in another color, we should redraw everything.
		/// </summary>
		protected void ResetItemDetails()
		{
			IEnumerator enumerator = Items.GetEnumerator();
			try
			{
				while ( enumerator.MoveNext() )
				{
					FileListItem fileListItem = enumerator.Current as FileListItem;
					if ( fileListItem == null )
						continue;
					fileListItem.ClearDetailState();
				}
			}
			finally { (enumerator as IDisposable)?.Dispose(); }
		}



		/// <summary>
		/// Returns a Com UI object if available, as requested by the extender site of the shell listview.
		/// </summary>
		/// <param name="riid">IUnknown riid of the requested interface.</param>
		/// <returns>An object implementing the requested interface.</returns>
		protected override object GetUIObject( Guid riid )
		{
			object uiObject = null;
			using ( ShellBrowser mShellBrowser =
				new ShellBrowser( this.m_ShellBrowser ) )
			{
				// get all selected items
				foreach ( ShellListBaseItem item in SelectedItems )
				{
					// With CheckIfExists, selected items that no longer exist on disk are left out
					// of the data object.
					if ( CheckIfExists && !Shell32.fileexists( item.FullPath ) )
						continue;
					mShellBrowser.MultiObjects.Add( item.FullPath );
				}
				// now get a data object from the shell
				try
				{
					// A shell failure is swallowed, so callers receive null and must handle it.
					uiObject = mShellBrowser.GetUIObject( riid );
				}
				catch ( Exception )
				{
				}
			}
			return uiObject;
		}


		/// <summary>
		/// Called from after catching a check box hit.
		/// Full file path is provided as string argument.
		/// </summary>
		protected void CheckBoxHit( string path )
		{
			// does nothing by default
		}



		/// <summary>
		/// Can be used by derived classes to clear the complete list.
		/// Must return true if clearing the lsit is successful, otherwise false.
		/// </summary>
		protected virtual bool Reset()
		{
			return true;
		}


		/// <summary>
		/// Called before the listview control draws an item and retrieves the item
		/// details asynchronously on the first display if UseThreadPool is false.
		/// Otherwise retrieves the details from page to page and caches the information
		/// thus increasing performance while reducing memory consumption.
		/// </summary>
		/// <param name="e">See .NET framework reference for details.</param>
		protected override void OnDrawItem( DrawListViewItemEventArgs e )
		{
			// Details are fetched on first paint, so only visible items pay for the shell calls.
			T fileListItem = e.Item as T;
			if ( fileListItem != null )
			{
				// fetch on demand
				CustomFileList<T> flist = fileListItem.ListView as CustomFileList<T>;
				if ( flist != null && !fileListItem.ColumnInfoAvailable )
					fileListItem.FillSubitems();
				// With the thread pool only icon indices are requested in the background;
				// otherwise the remaining details are completed right here during drawing.
				if ( UseThreadPool )
					fileListItem.AcquireImageIndecesViaThreadPool();
				else
					fileListItem.CompleteDetails();
			}
			base.OnDrawItem( e );
		}


		/// <summary>
		/// Overridden to turn the default drawing mode on
		/// </summary>
		protected override void OnDrawColumnHeader( DrawListViewColumnHeaderEventArgs e )
		{
			// Column headers use default drawing; only the items themselves are owner drawn.
			e.DrawDefault = true;
			base.OnDrawColumnHeader( e );
		}



		#endregion // overridden methods





		#region custom file list specific methods

		/// <summary>
		/// Checks whether either p_FileName or p_FileListItem are available as entry of the list.<br></br>
		/// <br></br>
		/// If p_FileName is not null, the function compares the arguments according to <br></br>
		/// the algorithm used, i.e. with the options StringComparison.CurrentCultureIgnoreCase <br></br>
		/// and StringComparison.Ordinal. Both inputs strings are NOT normalized before<br></br>
		/// comparison. The caller is responsible for appropriate handling of differences<br></br>
		/// like lower-case/upper-case inputs, Windows 8.3 paths vs. long paths, Unicode<br></br>
		/// representations etc.
		/// </summary>
		public bool IsItemInList( string p_FileName )
		{
			// shortcut if duplicates are allowed
			if ( AllowDuplicates )
			{
				// Duplicates allowed means the dictionary is kept empty, so only the scan can
				// answer.
				return ReturnItemInList( p_FileName ) != null;
			}
			// duplicates not allowed -> dictionary contains key
			return _ItemsDictionary.ContainsKey( p_FileName );
		}


		/// <summary>
		/// Checks whether either p_FileName or p_FileListItem are available as entry of the list.<br></br>
		/// <br></br>
		/// If p_FileName is not null, the function compares the arguments according to <br></br>
		/// the algorithm used, i.e. with the options StringComparison.CurrentCultureIgnoreCase <br></br>
		/// and StringComparison.Ordinal. Both inputs strings are NOT normalized before<br></br>
		/// comparison. The caller is responsible for appropriate handling of differences<br></br>
		/// like lower-case/upper-case inputs, Windows 8.3 paths vs. long paths, Unicode<br></br>
		/// representations etc. 
		/// </summary>
		/// <param name="p_FileName">File or folder name.</param>
		/// <returns>The list item, if the item is in the list, otherwise null.</returns>
		public T ReturnItemInList( string p_FileName )
		{
			if ( p_FileName == null )
				throw new ArgumentNullException( "p_FileName" );

			// we can quickly check with the help of the items dictionary
			// if duplicates are not allowed
			if ( !AllowDuplicates )
			{
				T returnItem;
				// The dictionary uses the default ordinal string comparer, so paths differing only
				// in case or form are treated as different keys here.
				if ( _ItemsDictionary.TryGetValue( p_FileName, out returnItem ) )
					return returnItem;
				return null;
			}


			// iterate over the shell items to check if it's in the list
			foreach ( ListViewItem listViewItem in this.Items )
			{
				T fileListItem = listViewItem as T;
				if ( fileListItem == null )
					continue;
				if ( PathCollection.SamePath( p_FileName, fileListItem.Path ) )
					return fileListItem;
			}
			return null;
		}


		/// <summary>
		/// Adds a set of strings to the list.
		/// </summary>
		/// <param name="p_Paths">An array of files and or directories which shall be displayed.</param>
		public List<T> AddStrings( string[] p_Paths )
		{
			return AddStrings( p_Paths, false, false );
		}


		/// <summary>
		/// Adds a set of strings to the list.
		/// </summary>
		/// <param name="p_Paths">An array of files and or directories which shall be displayed.</param>
		/// <param name="p_Checked">Whether to mark the items checked or not.</param>
		public List<T> AddStrings( string[] p_Paths, bool p_Checked )
		{
			return AddStrings( p_Paths, p_Checked, false );
		}



		/// <summary>
		/// Creates an item for a path and puts it into the list of items to be added.
		/// </summary>
		/// <param name="p_Path">The file or directory which shall be displayed.</param>
		/// <param name="p_ItemIdList">The item id list of the file or directory, may be null.</param>
		/// <param name="p_Checked">Whether to mark the item checked or not.</param>
		/// <param name="p_ContainsDuplicates">If true, an item already in the list is not added again.</param>
		/// <param name="itemsToBeAdded">The list that receives the new item.</param>
		protected T AddPathToTempList( string p_Path, ItemIdList p_ItemIdList, bool p_Checked, bool p_ContainsDuplicates,
		                                             List<T> itemsToBeAdded )
		{
			bool exists;
			// When the path is already present and duplicates were checked, the existing item
			// comes back with exists set and nothing more is done, so no AddItem event fires for
			// it.
			T item = CreateListItem( p_Path, p_Checked, p_ContainsDuplicates, p_ItemIdList, out exists );
			if ( item == null || exists )
				return item;
			// Subitems are prepared only when someone listens to AddItem, so handlers can read
			// item details before deciding CanAdd; without listeners this cost is skipped.
			EventHandler<AddFileItemEventArgs> handler = AddItem;
			if ( handler != null )
				((ShellListBaseItem)item).PrepareSubitems( this );
			AddFileItemEventArgs e = new AddFileItemEventArgs( item );
			OnAddItem( e );
			// A rejected item is still returned to the caller but is not put into itemsToBeAdded;
			// with duplicates disallowed it stays in the dictionary, since CreateListItem already
			// added it there.
			if ( !e.CanAdd )
				return item;
			itemsToBeAdded.Add( item );
			// With a connector the check state is routed through CheckBoxHit so linked controls
			// stay in step; otherwise the state image is set directly, 1 being checked.
			if ( CheckBoxes && p_Checked )
			{
				if ( this.ShellControlConnector != null )
					CheckBoxHit( p_Path );
				else
					((ListViewItem)item).StateImageIndex = p_Checked ? 1 : 0;
			}
			return item;
		}


		/// <summary>
		/// Adds a set of strings to the list.
		/// </summary>
		/// <param name="p_Paths">An array of files and or directories which shall be displayed.</param>
		/// <param name="p_Checked">Whether to mark the items checked or not.</param>
		/// <param name="p_ContainsDuplicates">If true, items already in the list are not added again.</param>
		public List<T> AddStrings( IEnumerable<string> p_Paths, bool p_Checked, bool p_ContainsDuplicates )
		{
			List<T> itemsToBeAdded = new List<T>();
			foreach ( string p_Path in p_Paths )
				AddPathToTempList( p_Path, null, p_Checked, p_ContainsDuplicates, itemsToBeAdded );

			// The sorter is detached during AddRange so the batch is inserted without sorting
			// after each item, and restored in finally even if AddRange throws.
			IComparer tmpComparer = base.ListViewItemSorter;
			try
			{
				base.ListViewItemSorter = null;
				this.Items.AddRange( itemsToBeAdded.ToArray() );
			}
			finally
			{
				base.ListViewItemSorter = tmpComparer;
			}
			// ItemListChanged fires once per batch, even when no item was actually added.
			OnItemListChanged();
			return itemsToBeAdded;
		}


		internal List<T> AddItemIdLists( ItemIdList[] list, bool p_Checked, bool p_ContainsDuplicates )
		{
			List<T> itemsToBeAdded = new List<T>();
			for ( int i = 0; i < list.Length; ++i )
			{
				ItemIdList subitem = list[i];
				AddPathToTempList( subitem.Path, subitem, p_Checked, p_ContainsDuplicates, itemsToBeAdded );
			}
			// Same sorter detach and restore as in AddStrings.
			IComparer tmpComparer = base.ListViewItemSorter;
			try
			{
				base.ListViewItemSorter = null;
				Items.AddRange( itemsToBeAdded.ToArray() );
			}
			finally
			{
				base.ListViewItemSorter = tmpComparer;
			}
			OnItemListChanged();
			return itemsToBeAdded;
		}


		/// <summary>
		/// Adds a file to the FileList view and the list items collection.
		/// </summary>
		/// <param name="p_Path">File name to be added.</param>
		/// <returns>The ListViewItem which was added to the collection, null if the
		/// item is already in the list.</returns>
		public virtual T Add( string p_Path )
		{
			return Add( p_Path, false, false );
		}


		/// <summary>
		/// Creates a list item without adding it to the list. If the item existed already,
		/// an existing item is returned.
		/// </summary>
		protected T CreateListItem( string p_Path, bool p_Checked, bool p_CheckDuplicates,
		                            ItemIdList absoluteItemIdList,
		                            out bool p_PathAlreadyExisted )
		{
			// A null or empty path is accepted only when a valid ItemIdList is given; its
			// DisplayPath then becomes the path.
			if ( string.IsNullOrEmpty( p_Path ) )
			{
				if ( ItemIdList.IsNullOrInvalid( absoluteItemIdList ) )
					throw new ArgumentNullException( "Either a path or an ItemIdList must be supplied" );
			}
			if ( string.IsNullOrEmpty( p_Path ) )
			{
				p_Path = absoluteItemIdList.DisplayPath;
			}
			// The caller-requested duplicate check works in both modes through ReturnItemInList
			// and short-circuits before a new item is built.
			if ( p_CheckDuplicates && !string.IsNullOrEmpty( p_Path ) )
			{
				T existingItem = ReturnItemInList( p_Path );
				if ( existingItem != null )
				{
					p_PathAlreadyExisted = true;
					return existingItem;
				}
			}
			T item = new T();
			item.ImageIndex = -1;
			item.Path = p_Path;
			item.Checked = p_Checked;
			if ( absoluteItemIdList != null )
				item.SetAbsoluteItemIdList( absoluteItemIdList );
			p_PathAlreadyExisted = false;
			// With duplicates disallowed the dictionary is the authority: a new item is registered
			// here, before it is in Items. If the key is taken, the item already stored under that
			// path replaces the new one and the flag reports it as existing.
			if ( !AllowDuplicates )
			{
				try
				{
					ItemsDictionary.Add( item.Path, item );
				}
				catch ( ArgumentException )
				{
					p_PathAlreadyExisted = true;
				}
				if ( p_PathAlreadyExisted )
				{
					// The freshly created item is discarded here; the caller receives the stored
					// instance.
					ItemsDictionary.TryGetValue( item.Path, out item );
				}
			}
			return item;
		}

		/// <summary>
		/// Adds a file or folder to the list of shell items, or refreshes it
		/// if it already exists within the list. Sometimes when you get notifications
		/// about file modifications from the shell change notifier, it fires notifications
		/// very quickly. At this time, the file may not be available yet, so that
		/// the Path property of the FileListItem is an empty string. In such cases, you
		/// may consider setting p_CheckDuplicates to false - then, the item is added at
		/// least to the list. If p_CheckDuplicates is true and the item is already in
		/// the list, the existing item will be updated after the file change has
		/// succeeded (if the method is called on behalf of the background thread).
		/// </summary>
		/// <param name="p_Path">The absolute path of the file or folder.</param>
		/// <param name="p_Checked">Indicates whether the new item shall be marked checked or not.</param>
		/// <returns>A new ListViewItem of type T</returns>
		public T Add( string p_Path, bool p_Checked, bool p_CheckDuplicates )
		{
			bool pathAlreadyExisted;
			// Unlike AddPathToTempList, the AddItem event fires even for an item that already
			// existed, and the item is returned even when CanAdd is false.
			T item = CreateListItem( p_Path, p_Checked, p_CheckDuplicates, null, out pathAlreadyExisted );
			EventHandler<AddFileItemEventArgs> handler = AddItem;
			if ( handler != null )
				((ShellListBaseItem)item).PrepareSubitems( this );
			AddFileItemEventArgs e = new AddFileItemEventArgs( item );
			this.OnAddItem( e );
			// Existing items are never added twice, and a rejected new item is not shown, though
			// with duplicates disallowed its key stays in the dictionary.
			if ( e.CanAdd && !pathAlreadyExisted )
			{
				Items.Add( item );
				item.FillSubitems();
				this.OnItemListChanged();
			}
			// With CheckIfExists a details work item is queued for the item whether or not it was
			// added, so its existence and details are refreshed in the background.
			if ( CheckIfExists )
			{
				item.SetExpanded( true );
				WorkerThreadPool.Instance.AddWorkItem(
					new DetailsWorkItem( item, this, GetWorkerThreadTag() ) );
			}
			return item;
		}

		/// <summary>
		/// Clears the complete file list and removes all existing items.
		/// </summary>
		public void Clear()
		{
			// Order matters: state and selection are reset before the items go, and pending worker
			// items for this control are cancelled so they cannot touch removed items; events fire
			// last, when the list is already empty.
			ResetState();
			SelectedItems.Clear();
			_ItemsDictionary.Clear();
			Items.Clear();
			WorkerThreadPool.Instance.TerminateWorkItemsForTag( GetWorkerThreadTag() );
			OnClearItems();
			OnItemListChanged();
		}



		/// <summary>
		/// Checks all items added to the list view.
		/// </summary>
		public void CheckAll()
		{
			SetAllChecked( true );
		}


		/// <summary>
		/// Unchecks all items added to the list view.
		/// </summary>
		public void UnCheckAll()
		{
			SetAllChecked( false );
		}


		internal void SetAllChecked( bool check )
		{
			foreach ( ListViewItem listViewItem in Items )
			{
				T item = listViewItem as T;
				if ( item == null )
					continue;
				item.Checked = check;
			}
		}


		/// <summary>
		/// Gets the full path of the file list item
		/// </summary>
		/// <returns>Full path of a file list item.</returns>
		public string GetFullPath( T p_FileListItem )
		{
			if ( p_FileListItem == null )
				throw new ArgumentNullException( "p_FileListItem" );
			return p_FileListItem.Path;
		}


		/// <summary>
		/// Returns the full path of the list item
		/// </summary>
		/// <returns>Full path of a file list item.</returns>
		public string GetFullPath( int p_Index )
		{
			return GetFullPath( Items[p_Index] );
		}


		/// <summary>
		/// Invokes the default shell command on the selected items.
		/// </summary>
		/// <param name="e">See .NET framework reference for more details.</param>
		protected override void OnDoubleClick( EventArgs e )
		{
			base.OnDoubleClick( e );
			InvokeCommandOnSelected( ShellCommand.Default );
		}


		/// <summary>
		/// Invokes a shell command on the selected files and/or folders in the view.
		/// </summary>
		/// <param name="command">Command to invoke as 'wide' string.</param>
		/// <returns>True if the command succeeded, false otherwise.</returns>
		[ObsoleteAttribute( "Use InvokeCommandOnSelected instead" )]
		[DescriptionAttribute(
			"Invokes the given shell command on the selected file(s)." )]
		public bool InvokeContextMenuCommand( string command )
		{
			return InvokeCommandOnSelected( (ShellCommand)command );
		}


		protected bool PrepareMultiObjects( ShellBrowser pShellBrowser )
		{
			pShellBrowser.MultiObjects.Clear();
			foreach ( T fListItem in SelectedItems )
			{
				// Items whose item id list is invalid are skipped; the result is false when
				// nothing usable is selected.
				if ( !fListItem.AbsoluteItemIdList.IsInvalid )
				{
					pShellBrowser.MultiObjects.Add( GetFullPath( fListItem ) );
				}
			}
			return pShellBrowser.MultiObjects.Count > 0;
		}

		#endregion // custom file list specific methods







		#region Implementation of IListViewSecretary


		/// <summary>
		/// Removes an item from the list by its file name.
		/// </summary>
		/// <param name="p_Filename">Fully qualified file name of the item to be removed.</param>
		/// <returns>The removed item, or null if the item is not in the list.</returns>
		public T Remove( string p_Filename )
		{
			// Fast path through the dictionary; if the name is not found there it falls through to
			// ReturnItemInList, which in this mode also consults only the dictionary and so
			// returns null.
			if ( !_AllowDuplicates )
			{
				T item;
				if ( _ItemsDictionary.TryGetValue( p_Filename, out item ) )
					return Remove( item );
			}
			return Remove( ReturnItemInList( p_Filename ) );
		}


		/// <summary>
		/// Removes an item from the list by its reference.
		/// </summary>
		/// <param name="p_Item">The item which shall be removed.</param>
		/// <returns>The removed item, or null if the file was not in the list.</returns>
		protected T Remove( T p_Item )
		{
			if ( p_Item == null )
				return null;
			bool somethingChanged = false;
			// In duplicates mode the item counts as present if any item with the same path is in
			// the list; Items.Remove then takes out this particular instance.
			if ( AllowDuplicates )
			{
				if ( IsItemInList( p_Item.FullPath ) )
					somethingChanged = true;
			}
			else if ( _ItemsDictionary.Remove( p_Item.Path ) )
				somethingChanged = true;
			T returnItem = null;
			if ( somethingChanged )
			{
				returnItem = p_Item;
				Items.Remove( p_Item );
			}
			if ( somethingChanged )
			{
				// fire the event only after the removal
				// - the 'remove' event needs to know
				// the remaining items in the list - it may
				// depend on them.
				RemoveFileItemEventArgs ea = new RemoveFileItemEventArgs( returnItem );
				OnRemoveItem( ea );
				OnItemListChanged();
			}
			return returnItem;
		}


		/// <summary>
		/// Removes an item from the list by its reference.
		/// </summary>
		/// <param name="item">The item which shall be removed.</param>
		protected internal override void RemoveItemFromList( ShellListBaseItem item )
		{
			if ( item is T )
				Remove( (T)item );
		}

		#endregion // class specific methods









		#region constructor/destructor

		/// <summary>
		/// Sets the most important properties of the listview control according
		/// to the properties of the shell of the operating system.
		/// </summary>
		protected CustomFileList() : base()
		{
			// Duplicates are allowed by default, so the dictionary starts empty and stays empty
			// until AllowDuplicates is set to false.
			_AllowDuplicates = true;
			_UseThreadPool = true;
			_ItemsDictionary = new SortedDictionary<string, T>();
			_AutoScrollDelay = 150;
			_CopyMode = DragDropEffects.Scroll | DragDropEffects.Copy | DragDropEffects.Move;
			// OwnerDraw must be on because OnDrawItem fetches item details lazily the first time
			// an item is drawn.
			this.OwnerDraw = true;
			this.ShowContextMenu = true;
			this.ShellContextMenu = true;
			this.AllowDrop = true;
			this.AllowDropToTheBackground = true;
			this.UseSystemStyles = true;
			this.ViewState = ViewState.Details;
			this.m_CollectSelectedPaths = true;
		}

		/// <summary>
		/// Frees unmanaged resources.
		/// </summary>
		/// <param name="disposing">If false: disposes unmanaged resources only, 
		/// otherwise managed resources too (e.g. the FileList itself).</param>
		protected override void Dispose( bool disposing )
		{
			if ( disposing )
			{
				ShellChangeNotifier.Dispose();
				this.ShellControlConnector = null;
			}
			base.Dispose( disposing );
		}

		#endregion // constructor / destructor








		#region events


		/// <summary>
		/// This event is fired if a file is to be added to the listview. It is possible to prevent adding the file by setting the
		/// CanAdd flag in the AddItemEventArgs to false.
		/// </summary>
		[DescriptionAttribute( "This event is fired if a file is to be added to the " +
		                       "listview. It is possible to prevent adding the file by " +
		                       "setting the CanAdd flag in the AddItemEventArgs to false." )]
		[CategoryAttribute( "ShellBrowser" )]
		public event EventHandler<AddFileItemEventArgs> AddItem;

		/// <summary>
		/// This event is called if the file is removed from the listview.
		/// </summary>
		[DescriptionAttribute( "This event is issued if a file is removed from the listview." )]
		[CategoryAttribute( "ShellBrowser" )]
		public event EventHandler<RemoveFileItemEventArgs> RemoveItem;

		/// <summary>
		/// This event is fired if the FileList is cleared via "Clear" method.
		/// </summary>
		[DescriptionAttribute( "This event occurs if the FileList is cleared by calling the clear() method." )]
		[CategoryAttribute( "ShellBrowser" )]
		public event EventHandler<System.EventArgs> ClearItems;


		/// <summary>
		/// This event is fired when the FileList is modified, ie. a file
		/// is removed, added or the list is cleared.
		/// </summary>
		[DescriptionAttribute( "This event occurs if the FileList changed, ie. an item was removed, added or the list is cleared." )]
		[CategoryAttribute( "ShellBrowser" )]
		public event EventHandler<System.EventArgs> ItemListChanged;


		/// <summary>
		/// Occurs if the FileList changes, ie. an item was added, removed or the list is cleared.
		/// </summary>
		protected void OnItemListChanged()
		{
			EventHandler<EventArgs> handler = ItemListChanged;
			if ( handler != null )
				handler( this, new System.EventArgs() );
		}


		/// <summary>
		/// if the file list is cleared, call this event
		/// </summary>
		private void OnClearItems()
		{
			EventHandler<EventArgs> handler = ClearItems;
			if ( handler != null )
				handler( this, new System.EventArgs() );
		}


		/// <summary>
		/// Standard event firing method for the AddItem event.
		/// </summary>
		protected virtual void OnAddItem( AddFileItemEventArgs p_EventArgs )
		{
			EventHandler<AddFileItemEventArgs> handler = AddItem;
			if ( handler != null )
				handler( this, p_EventArgs );
		}

		/// <summary>
		/// Standard event firing method for the RemoveItem event.
		/// </summary>
		private void OnRemoveItem( RemoveFileItemEventArgs e )
		{
			EventHandler<RemoveFileItemEventArgs> handler = RemoveItem;
			if ( handler != null )
				handler( this, e );
		}




		/// <summary>
		/// OnMouseEnter called after the mouse has entered the control.
		/// </summary>
		/// <param name="e">See .NET framework reference for more details.</param>
		protected override void OnMouseEnter( EventArgs e )
		{
			base.OnMouseEnter( e );
			// does nothing at the moment.
		}

		/// <summary>
		/// OnMouseLeave called after the mouse has left the control.
		/// </summary>
		/// <param name="e">See .NET framework reference for more details.</param>
		protected override void OnMouseLeave( EventArgs e )
		{
			base.OnMouseLeave( e );
			// does nothing at the moment.
		}

		#endregion // events








		#region eventhandling



		/// <summary>
		/// Hooks on key-down events to provide additional functionality to the key-up/key-down events of the ListView control. <br></br>
		/// Allows to delete, select, refresh, copy or paste items in- and outside of the application.
		/// </summary>
		/// <param name="e">The keyboard event args.</param>
		protected override void OnKeyDown( KeyEventArgs e )
		{
			// Handled defaults to true; every case that returns keeps it, and only the paths that
			// break out reach the reset and the base handler.
			e.Handled = true;
			switch ( e.KeyCode )
			{
				case Keys.Delete:
					// In read-only mode Delete only takes the selected items out of the view;
					// nothing is deleted on disk. The dictionary is updated and remove events fire.
					if ( ReadOnly )
					{
						foreach ( T fileListItem in SelectedItems )
							Remove( fileListItem );
						return;
					}
					// display shell delete user interface
					InvokeCommandOnSelected( ShellCommand.Delete );
					return;
				case Keys.Enter:
					if ( e.Alt )
						InvokeCommandOnSelected( ShellCommand.Properties );
					else
						InvokeCommandOnSelected( ShellCommand.Default );
					return;
				case Keys.A:
					if ( !e.Control )
						return;
					SelectAll();
					return;
				case Keys.C:
					if ( !e.Control )
						return;
					InvokeCommandOnSelected( ShellCommand.Copy );
					return;
				case Keys.V:
					if ( !e.Control )
						return;
					InvokeCommandOnSelected( ShellCommand.Paste );
					return;
				case Keys.X:
					if ( e.Control )
					{
						InvokeCommandOnSelected( ShellCommand.Cut );
						return;
					}
					// Plain X is handed back as unhandled; the other letter cases return with
					// Handled still true even without Ctrl.
					e.Handled = false;
					return;
				case Keys.F2:
					if ( LabelEdit )
						InvokeCommandOnSelected( ShellCommand.Rename );
					return;
				case Keys.F5:
					if ( Enabled )
						FullRefresh();
					if ( ShellControlConnector != null )
						ShellControlConnector.FullRefreshControls( this );
					return;
				case Keys.F10:
				case Keys.Apps:
				{
					// F10 opens the menu only with Shift, the Apps key always; otherwise it falls
					// through to the base handler.
					if ( !ShowContextMenu ||
					     ( e.KeyCode != Keys.Apps && !e.Shift ) )
					{
						break;
					}
					if ( ShellContextMenu )
					{
						DisplayContextMenu();
						return;
					}
					if ( ContextMenuStrip != null )
						ContextMenuStrip.Show( Control.MousePosition );
					return;
				}
			}
			e.Handled = false;
			base.OnKeyDown( e );
		}

		/// <summary>
		/// Selects all items in a list.
		/// </summary>
		[DescriptionAttribute( "Selects all items in a RenneBexList." )]
		public bool SelectAll()
		{
			this.BeginUpdate();
			this.SuspendLayout();
			try
			{
				// The foreach casts every item to FileListItem, so a plain ListViewItem in the
				// list throws here.
				foreach ( FileListItem fileListItem in this.Items )
				{
					fileListItem.Selected = true;
				}
			}
			finally
			{
				this.ResumeLayout();
				this.EndUpdate();
			}
			return true;
		}


		/// <summary>
		/// Called by the framework for drag and drop initiated by the control.
		/// </summary>
		/// <param name="e">The event args passed by the OS - saying which items.</param>
		protected override void OnItemDrag( ItemDragEventArgs e )
		{
			// without shell drag and drop, just do the base-class action
			if ( !this.ShellDragDrop )
			{
				base.OnItemDrag( e );
				return;
			}

			// use Windows shell if flag set

			// fix the allowed drop effects
			// the shell browser will ask the items
			// whether the drag effect is allowed
			// for them.
			if ( !AllowDrag )
				return;
			if ( SelectedItems.Count == 0 )
				return;

			// Starts with every supported effect and intersects it with what the shell allows for
			// each selected item, so the result is what all of them permit.
			DragDropEffects allowedEffect = DragDropEffects.Scroll | DragDropEffects.Copy | DragDropEffects.Link | DragDropEffects.Move;
			m_ShellBrowser.MultiObjects.Clear();
			foreach ( ShellListBaseItem selectedItem in SelectedItems )
			{
				if ( CheckIfExists && !PathCollection.FileOrFolderExists( selectedItem.FullPath ) )
					continue;
				try
				{
					m_ShellBrowser.ObjectName = selectedItem.FullPath;
					allowedEffect = allowedEffect & m_ShellBrowser.GetDragEffects();
				}
				catch ( Exception )
				{
					// Any failure asking the shell for effects cancels the whole drag.
					return;
				}
			}
			DragDropEffects effect = DragDropEffects.None;

			try
			{
				m_DraggedDataObject = this.GetUIObject( DataObjectIds.IDataObjectGuid )
				                      as System.Runtime.InteropServices.ComTypes.IDataObject;
				if ( m_DraggedDataObject == null )
					return;
				// base.OnItemDrag has to be called before DoDragDrop
				// so that SelectedItems is still valid.
				base.OnItemDrag( e );

				// On Vista and later the native OLE DoDragDrop is called with the COM data object
				// directly; older systems go through the Windows Forms wrapper.
				if ( ShellBrowserBase.IsVistaOrLater )
				{
					int nativeEffect;
					Ole.NativeDragDrop.DoDragDrop( this.Handle, m_DraggedDataObject, null,
					                               (int)allowedEffect, out nativeEffect );
					effect = (DragDropEffects)nativeEffect;
				}
				else
					effect = base.DoDragDrop( m_DraggedDataObject, allowedEffect );
			}
			finally
			{
				// Cleanup runs even if the drag throws; the operation event fires only when the
				// target accepted a drop.
				if ( effect != DragDropEffects.None )
				{
					// fire the dropped event to notify all derived classes
					// the format of the event is: Items drag and dropped
					// to the shell by effect "copy" or "move" - since
					// we don't know what the user did with the items
					// in the shell (they were dropped on the desktop
					// for example) we assume that they were removed by
					// default.
					ShellOperation operation = ShellOperation.Drag;
					if ( ( effect & DragDropEffects.Copy ) != 0 )
						operation |= ShellOperation.Copy;
					// A move is reported as a removal as well, because the control cannot learn
					// what the target did with the files.
					if ( ( effect & DragDropEffects.Move ) != 0 )
						operation |= ShellOperation.Move | ShellOperation.Remove;

					DataObject dataObject =
						new DataObject( m_DraggedDataObject );
					StringCollection strArr = dataObject.GetFileDropList();
					base.OnOperation( operation, strArr, null );
				}
				m_ShellBrowser.MultiObjects.Clear();
				m_DraggedDataObject = null;
			}
		}



		/// <summary>
		/// Handles the visualization of the mouse cursor during drag and drop operations
		/// and decides whether you can drag and drop into or not.
		/// </summary>
		/// <param name="drgevent">The drag and drop event arguments.</param>
		protected override void OnDragEnter( DragEventArgs drgevent )
		{
			if ( base.DesignMode )
				return;
			if ( !this.ShellDragDrop )
			{
				base.OnDragEnter( drgevent );
				return;
			}
			if ( AllowDropToTheBackground )
				drgevent.Effect = DragDropEffects.Copy;
			else
				drgevent.Effect = DragDropEffects.None;
			base.OnDragEnter( drgevent );
		}

		/// <summary>
		/// Set the drag and drop target effect. This method prevents <br></br>
		/// dropping if AllowDropToTheBackground<br></br>
		/// is false.
		/// </summary>
		/// <param name="drgevent">The drag drop event args.</param>
		protected override void OnDragOver( DragEventArgs drgevent )
		{
			if ( base.DesignMode )
				return;
			if ( !this.ShellDragDrop )
			{
				base.OnDragOver( drgevent );
				return;
			}
			if ( !AllowDropToTheBackground )
				drgevent.Effect = DragDropEffects.None;
			base.OnDragOver( drgevent );
		}


		/// <summary>
		/// Handles files that the user has dropped onto the control.
		/// </summary>
		/// <param name="drgevent">Drag n Drop event params.</param>
		protected override void OnDragDrop( DragEventArgs drgevent )
		{
			if ( base.DesignMode )
				return;
			if ( !this.ShellDragDrop )
			{
				base.OnDragDrop( drgevent );
				return;
			}
			// filter the files/folders to add
			// based on the allowed add/remove state of the fle list
			m_DroppedDataObject = drgevent.Data as System.Runtime.InteropServices.ComTypes.IDataObject;
			PathCollection pc = new PathCollection();
			pc.AllowDuplicates = true;
			// AllowDuplicates is set on the collection so the dropped list reaches BeforeShellDrop
			// unfiltered; duplicate handling is left to AddStrings and this control's own setting.
			pc.Add( drgevent.Data.GetData( DataFormats.FileDrop ) as string[] );
			BeforeShellDropEventArgs e = new BeforeShellDropEventArgs( null, pc, drgevent.Data );
			OnBeforeShellDrop( e );
			// A BeforeShellDrop handler can cancel the drop or edit the path collection before the
			// items are added.
			if ( !e.ExecuteShellDrop )
				return;
			string[] paths = new string[pc.Count];
			pc.CopyTo( paths, 0 );
			// The drop only adds entries to the list; no files are copied or moved.
			AddStrings( paths );
			base.OnDragDrop( drgevent );
		}

		#endregion



		/// <summary>
		/// Refreshes the control based on updated internal information, changed
		/// shell items and new details of the shell items.
		/// </summary>
		public override void SmartRefresh()
		{
			Invalidate();
			// Invalidate only schedules a repaint; check states are pulled synchronously for every
			// item.
			foreach ( ShellListBaseItem item in Items )
			{
				item.RefreshCheckState();
			}
		}
	}
}
