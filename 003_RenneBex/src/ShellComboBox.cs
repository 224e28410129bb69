/*
 * Shows shell folders and drives in an owner-drawn combo box. Each entry is a ShellComboItem with
 * an indent level. RefreshPersistent rebuilds a fixed base list: Desktop, the sorted special
 * folders, the contents of Drives and the plain Desktop folders. Around that base,
 * AddIdListToCombo inserts the ancestor chain of the current folder, and RemoveNonPersistentItems
 * takes it out again. Shell change notifications only set m_NeedUpdate; the rebuild happens the
 * next time the list drops down. m_ShellExecute guards against re-entry, so selection changes made
 * by the code itself are not handled as user navigation.
 */
namespace RenneBex
{
		using System;
		using System.Windows.Forms;
		using System.Drawing;
		using System.ComponentModel;
		using System.Collections.Generic;
		using System.Reflection;

	/// <summary>
	/// Provides a shell combo box and its associated functionality.
	/// </summary>
    [ToolboxBitmap( typeof( ModuleRoot ), "RenneBex.Resources.ShellComboBox.png" )]
    [Description( "The ShellComboBox is a simple component that allows to display folders and drives in a combo box with its associated icons. It is perfectly analogous to the windows explorer file selection dropdown list and provides an editable field as well." )]
	[Browsable( false )]
	[EditorBrowsable( EditorBrowsableState.Never )]
	public class ShellComboBox: CustomFolderComboBox, IShellControl, IShellControlConnectorTarget
	{
		#region Fields
        /// <summary>
        /// Filter bits for AddShellFolder. AllItems (7) is the union of the three single bits, so
        /// it admits files, plain folders and special objects.
        /// </summary>
        [Flags()]
		protected enum ListKind { FolderItems = 1, SpecialItems = 2, FileItems = 4, AllItems = 7 }

        /// <summary>
        /// Set by NotifierChangePidl. Read and cleared when the list drops down and FullRefresh
        /// runs, so shell events never rebuild the list directly.
        /// </summary>
        bool m_NeedUpdate = false;
        /// <summary>
        /// Re-entrancy guard. While true, CustomFolderComboSelectedIndexChanged returns at once, so
        /// index changes made by the code are not treated as the user's choice.
        /// </summary>
        bool m_ShellExecute = false;
		#endregion

		#region Properties
		/// <summary>
		/// Reports the version of the assembly that contains this control, read at each call.
		/// </summary>
		[System.ComponentModel.Category("ShellBrowser")]
        [System.ComponentModel.Description("The current version of the ShellBrowser.")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Always)]
		public string Version { get { return Assembly.GetExecutingAssembly().GetName().Version.ToString(); } }

        /// <summary>
        /// When true, OnDropDown widens DropDownWidth to fit the widest indented caption. It never
        /// narrows it.
        /// </summary>
        bool m_DropDownWidthAutoAdjust = true;
        [DefaultValue( true )]
        protected bool DropDownWidthAutoAdjust
        {
            get { return m_DropDownWidthAutoAdjust; }
            set { m_DropDownWidthAutoAdjust = value; }
        }

		/// <summary>
		/// Hidden from designer serialization because the entries are rebuilt at run time by
		/// FullRefresh and the refresh methods.
		/// </summary>
		[DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
		public new ComboBox.ObjectCollection Items
		{
			get { return base.Items; }
		}
        /// <summary>
        /// Null until a folder is set. FullRefresh and SmartRefresh re-insert this folder's chain
        /// after rebuilding.
        /// </summary>
        ItemIdList m_CurrentFolderIdList = null;

        [Description( "Get or set the ItemIdList of the currently selected folder, returns null if nothing is selected, may not be explicitly set to null." )]
        [DefaultValue( null )]
        [Browsable( false )]
        [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
        public ItemIdList CurrentFolderIdList
        {
            get { return m_CurrentFolderIdList; }
            set
            {
                // Non-persistent items are cleared first, even when the value is then rejected or
                // cannot be opened.
                RemoveNonPersistentItems();
                if( value != null )
                {
                    // Invalid lists, and folders for which the shell browser throws
                    // DirectoryNotFoundException, leave the current folder unchanged.
                    if( value.IsInvalid )
                    {
                        return;
                    }
                    try
                    {
                        m_ShellBrowser.FolderIdList = value;
                    }
                    catch( System.IO.DirectoryNotFoundException )
                    {
                        return;
                    }
                    // AddIdListToCombo inserts any missing ancestors below the deepest entry
                    // already listed and returns the index of the last one. It returns 0, the
                    // Desktop root, when no prefix matches.
                    m_CurrentFolderIdList = value;
                    int selected = AddIdListToCombo( m_CurrentFolderIdList );
                    // AddIdListToCombo moves m_ShellBrowser through other items, so the browser is
                    // pointed back at the new folder here.
                    m_ShellBrowser.FolderIdList = value;
                    // Can raise SelectedIndexChanged. The handler sees m_ShellExecute when called
                    // from there, and otherwise feeds the item back through this setter.
                    SelectedIndex = selected;
                    UpdateOverlayTextBox();
                }
                else
                    throw new ArgumentNullException( "value" );
            }
        }

        ShellControlConnector m_ShellControlConnector;
        [System.ComponentModel.Description( "Connects this control to a ShellControlConnector component, which allows to synchronize several shell controls." )]
        [DefaultValue( null )]
        [System.ComponentModel.Category( "ShellBrowser" )]
        public ShellControlConnector ShellControlConnector
        {
            get { return m_ShellControlConnector; }
            set
            {
                // Registration only changes when CheckDesignTimeUsage returns false. The old
                // connector is deregistered before the new one is registered, so this control is
                // registered with at most one connector.
                if( !m_ShellBrowser.CheckDesignTimeUsage( DesignMode ) )
                {
                    if( m_ShellControlConnector != null )
                        m_ShellControlConnector.DeregisterShellControl( this );
                    m_ShellControlConnector = value;
                    if( m_ShellControlConnector != null )
                        m_ShellControlConnector.RegisterShellControl( this );
                }
            }
        }

        bool m_ShowDrives = true;
        [System.ComponentModel.Description( "If set to true, the ShellComboBox includes the Drives installed in the System." )]
        [System.ComponentModel.Category( "ShellBrowser" )]
        [DefaultValue( true )]
        public bool ShowDrives
        {
            get { return m_ShowDrives; }
            set
            {
                if( value != m_ShowDrives )
                {
                    m_ShowDrives = value;
                    // Like the other Show* setters, this acts only on a real change. It reports
                    // through OnShowOptionChanged; the constructor subscribes
                    // ShellComboBoxShowOptionChanged, which rebuilds the list when a full refresh
                    // is requested.
                    OnShowOptionChanged( this, true );
                }
            }
        }

        bool m_ShowDesktopContent = true;
        [System.ComponentModel.Description( "If set to true, the ShellComboBox includes the first level of content of the Desktop folder." )]
        [System.ComponentModel.Category( "ShellBrowser" )]
        [DefaultValue( true )]
        public bool ShowDesktopContent
        {
            get { return m_ShowDesktopContent; }
            set
            {
                if( value != m_ShowDesktopContent )
                {
                    m_ShowDesktopContent = value;
                    OnShowOptionChanged( this, true );
                }
            }
        }

		bool m_ShowMyDocuments = true;
		[System.ComponentModel.Description( "If set to true, the ShellComboBox includes the files in the first level of the \"My Documents\" folder." )]
		[System.ComponentModel.Category("ShellBrowser")]
		[DefaultValue( true )]
		public bool ShowMyDocuments
		{
			set
			{
				if( m_ShowMyDocuments != value )
				{
					m_ShowMyDocuments = value;
					OnShowOptionChanged( this, true );
				}
			}
			get
			{
				return m_ShowMyDocuments;
			}
		}

        bool m_ShowNethood = false;
        [System.ComponentModel.Description( "If set to true, the Nethood is shown in the ShellCombo." )]
        [System.ComponentModel.Category( "ShellBrowser" )]
        [DefaultValue( false )]
        public bool ShowNethood
		{
            get { return m_ShowNethood; }
            set
            {
                if( value != m_ShowNethood )
                {
                    m_ShowNethood = value;
                    OnShowOptionChanged( this, true );
                }
            }
		}

        bool m_ShowNetwork = true;
        [System.ComponentModel.Description( "If set to true, the Network Neighbourhood is shown in the ShellCombo." )]
        [System.ComponentModel.Category( "ShellBrowser" )]
        [DefaultValue( true )]
        public bool ShowNetwork
        {
            get { return m_ShowNetwork; }
            set
            {
                if( value != m_ShowNetwork )
                {
                    m_ShowNetwork = value;
                    OnShowOptionChanged( this, true );
                }
            }
        }

        bool m_ShowRecycleBin = true;
        [System.ComponentModel.Description( "If set to true, the ShellCombo will show the Recycle Bin icon." )]
        [System.ComponentModel.Category( "ShellBrowser" )]
        [DefaultValue( true )]
        public bool ShowRecycleBin
        {
            get { return m_ShowRecycleBin; }
            set
            {
                if( value != m_ShowRecycleBin )
                {
                    m_ShowRecycleBin = value;
                    OnShowOptionChanged( this, true );
                }
            }
        }

        bool m_FileSystemOnly = false;
        [System.ComponentModel.Description( "If this option is set to true, the ShellCombo will only show items of the filesystem and exclude virtual file items" )]
        [System.ComponentModel.Category( "ShellBrowser" )]
        [DefaultValue( false )]
        public bool FileSystemOnly
        {
            get { return m_FileSystemOnly; }
            set
            {
                if( value != m_FileSystemOnly )
                {
                    // The filter goes both to the shared browser and to the field.
                    // RefreshPersistent and AddDesktopContent copy the field into their own
                    // temporary browsers.
                    m_ShellBrowser.FileSystemOnly = m_FileSystemOnly = value;
                    FullRefresh();
                }
            }
        }

        /// <summary>
        /// Checked only by RefreshPersistent, and only before initialization ends. Until then the
        /// list holds just the Desktop root.
        /// </summary>
        bool m_NoFillOnStartup = false;
        [System.ComponentModel.Description( "If set to true the ShellCombo will not scan the filesystem and fill on startup, this is useful if the path to show is known only on runtime." )]
        [System.ComponentModel.Category( "ShellBrowser" )]
        [DefaultValue( false )]
        public bool NoFillOnStartup
        {
            get { return m_NoFillOnStartup; }
            set { m_NoFillOnStartup = value; }
        }

        /// <summary>
        /// Shared browser used for navigation, captions in AddIdListToCombo, opening files and
        /// GoUp. Its current folder moves as a side effect of those calls.
        /// </summary>
        ShellBrowser m_ShellBrowser = new ShellBrowser();
        protected internal ShellBrowser ShellBrowser
        {
            get { return m_ShellBrowser; }
        }

        [Description( "The value of DrawMode must always be OwnerDrawFixed for the ShellCombo to work." )]
        [Browsable( false )]
        [EditorBrowsable( EditorBrowsableState.Never )]
        [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
        public new DrawMode DrawMode
        {
            // Read-only here. The constructor fixes the base value to OwnerDrawFixed.
            get { return base.DrawMode; }
        }
        /// <summary>
        /// The style exposed to users. The real base style is fixed to DropDownList in the
        /// constructor, and this value only selects the autocompletion mode.
        /// </summary>
        private ComboBoxStyle comboBoxStyle;
        [Description( "If DropDownStyle is DropDown, the shell autocompletion mode is enabled. If it is DropDownList, the shell autocompletion is disabled, ie. no edit field is provided. The default value is ComboBoxStyle.Dropdown; ComboBoxStyle.Simple is not supported and ignored." )]
        [DefaultValue( ComboBoxStyle.DropDown )]
        public new ComboBoxStyle DropDownStyle
        {
            get { return comboBoxStyle; }
            set
            {
                if( comboBoxStyle != value )
                {
                    switch( value )
                    {
                        case ComboBoxStyle.DropDownList:
                            {
                                comboBoxStyle = ComboBoxStyle.DropDownList;
                                ShellAutoCompletionMode = ShellAutoComplete.None;
                                break;
                            }
                        // Any value other than DropDownList, including Simple, is stored as
                        // DropDown with shell autocompletion turned on.
                        default:
                            {
                                comboBoxStyle = ComboBoxStyle.DropDown;
                                ShellAutoCompletionMode = ShellAutoComplete.NativeForListOutput | ShellAutoComplete.SearchCommandHistory | ShellAutoComplete.AppendCompletionToListOutput;
                                break;
                            }
                    }
                }
            }
        }

        /// <summary>
        /// Watches the Desktop recursively for the events set in the constructor. Its enabled state
        /// follows AutomaticRefresh.
        /// </summary>
        ShellChangeNotifier m_Notifier = new ShellChangeNotifier();

        bool m_AutomaticRefresh;
        [Description( "Enables the automatic refreshes of the control, e.g. when a file is added or deleted in the current directory." )]
        [Category( "ShellBrowser" )]
        [DefaultValue( true )]
        public bool AutomaticRefresh
        {
            get { return m_AutomaticRefresh; }
            set
            {
                // The notifier is enabled directly here. EndInit applies the same value again
                // after designer initialization.
                m_AutomaticRefresh = value;
                m_Notifier.Enabled = value;
            }
        }

        /// <summary>
        /// Use this property to get or set the currently selected path the ShellCombo is displaying.
        /// The path may be empty if the user selected an object that does not belong to the
        /// filesystem (i.e. Network). If you'd like to also handle these virtual file items,
        /// consider using the CurrentFolderIdList property instead.
        /// </summary>
        [Description( "Use this property to get or set the currently selected path the ShellCombo is displaying. The path may be empty if the user selected an object that does not belong to the filesystem (i.e. Network). If you'd like to also handle these virtual file items, consider using the CurrentFolderIdList property instead." )]
        [DefaultValue( null )]
        [Category( "ShellBrowser" )]
        public string SelectedPath
        {
            // Items outside the file system can have an empty Path, so the result may be empty
            // even when a folder is selected.
            get { return ( CurrentFolderIdList != null ) ? CurrentFolderIdList.Path : string.Empty; }
            set
            {
                // The string goes through the ItemIdList constructor. Invalid results are then
                // ignored by the CurrentFolderIdList setter.
                ItemIdList list = new ItemIdList( value );
                CurrentFolderIdList = list;
            }
        }

		#endregion

		#region Constructors & Startup

        public ShellComboBox()
		{
            m_ShellBrowser.FileSystemOnly = m_FileSystemOnly;
            // Owner drawing is required for icons and indents. The new DrawMode property offers no
            // setter to change it back.
            base.DrawMode = DrawMode.OwnerDrawFixed;
            m_AutomaticRefresh = true;
            // Drive and media events plus directory create, remove and update events.
            // NotifierChangePidl sorts out which of them actually affect the list.
            m_Notifier.EventFilter = NotificationEvents.SHCNE_MKDIR |
                NotificationEvents.SHCNE_RMDIR | NotificationEvents.SHCNE_MEDIAINSERTED |
                NotificationEvents.SHCNE_MEDIAREMOVED | NotificationEvents.SHCNE_DRIVEREMOVED |
                NotificationEvents.SHCNE_DRIVEADD | NotificationEvents.SHCNE_UPDATEDIR |
                NotificationEvents.SHCNE_DRIVEADDGUI;
            m_Notifier.ChangePIDL += new EventHandler<ChangeNotificationPidlEventArgs>( NotifierChangePidl );
            // Recursive watching of the Desktop root lets changes in the desktop directory and on
            // drives reach the handler.
            m_Notifier.Recursive = true;
            m_Notifier.SetPIDL( ItemIdList.GetForSpecialFolder( ShellFolder.Desktop ) );
            comboBoxStyle = ComboBoxStyle.DropDown;
            // The base combo always stays a drop-down list. Editing goes through OverlayTextBox,
            // while comboBoxStyle only records the requested style.
            base.DropDownStyle = ComboBoxStyle.DropDownList;
            m_ShellBrowser.SpecialFolder = ShellFolder.Desktop;
            // Handlers are attached before FullRefresh, so the initial selection already passes
            // through CustomFolderComboSelectedIndexChanged.
            SelectedIndexChanged += new EventHandler( CustomFolderComboSelectedIndexChanged );
            ShowOptionChangedEvent += new EventHandler<ShowOptionEventArgs>( ShellComboBoxShowOptionChanged );
            OverlayTextBox.Click += new EventHandler( OverlayTextBoxClicked );
            OverlayTextBox.Enter += new EventHandler( OverlayTextBoxEntered );
            OverlayTextBox.LostFocus += new EventHandler( OverlayTextBoxLostFocus );
            OverlayTextBox.GotFocus += new EventHandler( OverlayTextBoxGotFocus );
            // Fills the list at construction. With NoFillOnStartup set and initialization not yet
            // finished, only the Desktop root is added.
            FullRefresh();
		}

        public override void BeginInit()
        {
            base.BeginInit();
            m_Notifier.BeginInit();
        }

        public override void EndInit()
        {
            // The notifier is enabled before its EndInit, so the AutomaticRefresh value set by the
            // designer takes effect when initialization completes.
            m_Notifier.Enabled = m_AutomaticRefresh;
            m_Notifier.EndInit();
            base.EndInit();
        }
        #endregion

        #region Events

        private void OverlayTextBoxGotFocus( object sender, System.EventArgs e )
        {
            UpdateOverlayTextBox();
        }

        private void OverlayTextBoxLostFocus( object sender, System.EventArgs e )
        {
            UpdateOverlayTextBox();
        }

        /// <summary>
        /// Runs on shell notifications and only marks the list as stale. OnDropDown does the
        /// rebuild later.
        /// </summary>
        private void NotifierChangePidl( object sender, ChangeNotificationPidlEventArgs e )
        {
            NotificationEvents Event = e.Event;

            switch( Event )
            {
                // Any drive or media change can change the Drives children or the special folders,
                // so these always flag an update.
                case NotificationEvents.SHCNE_MEDIAINSERTED:
                case NotificationEvents.SHCNE_MEDIAREMOVED:
                case NotificationEvents.SHCNE_DRIVEREMOVED:
                case NotificationEvents.SHCNE_DRIVEADD:
                case NotificationEvents.SHCNE_DRIVEADDGUI:
                {
                    m_NeedUpdate = true;
                    break;
                }

                // Created or removed folders matter only when Desktop content is listed and the
                // folder's parent is the Desktop or the desktop directory.
                case NotificationEvents.SHCNE_MKDIR:
                case NotificationEvents.SHCNE_RMDIR:
                {
                    if( !ShowDesktopContent )
                    {
                        break;
                    }
                    if( e.Pidl1.Parent.IsSpecialFolder( ShellFolder.Desktop ) ||
                        e.Pidl1.Parent.IsSpecialFolder( ShellFolder.DesktopDirectory ) )
                    {
                        m_NeedUpdate = true;
                    }
                    break;
                }

                // For updates, it is the updated folder itself that must be the Desktop or the
                // desktop directory, not its parent.
                case NotificationEvents.SHCNE_UPDATEDIR:
                {
                    if( !ShowDesktopContent )
                    {
                        break;
                    }
                    if( e.Pidl1.IsSpecialFolder( ShellFolder.Desktop ) ||
                        e.Pidl1.IsSpecialFolder( ShellFolder.DesktopDirectory ) )
                    {
                        m_NeedUpdate = true;
                    }
                    break;
                }
                default:
                {
                    break;
                }
            }
        }
		#endregion
		#region Methods & Functions
        /// <devdoc>
        ///     This method takes the text and finds an item that matches
        ///     this string.  If one is found, the selected index is updated
        ///     and the drop-down is updated to show the current item.
        /// </devdoc>
        /// <internalonly/>
        internal override void ActivateSelectedItem( string currentText )
        {
            // Environment variables are expanded before parsing, so typed text such as
            // %USERPROFILE% resolves to a path.
            currentText = System.Environment.ExpandEnvironmentVariables( currentText );
            // first we try to parse it and see if this PIDL corresponds to a file system based item

            ItemIdList il = ItemIdList.Parse( currentText );
            // Text that does not parse to a valid list changes no folder. The overlay text is
            // still reset and focus still moves on.
            if( il != null && !il.IsInvalid )
            {
                if( il.IsFolder )
                {
                    m_ShellBrowser.FolderIdList = il;
                }
                else
                {
                    // For a file, the shell browser is pointed at the file so its default command
                    // can run. The file's containing folder becomes the folder to select.
                    m_ShellBrowser.AbsoluteItemIdList = il;
                    il = m_ShellBrowser.FolderIdList;
                    // this will show up any needed dialogs for opening the file with the correct application
                    m_ShellBrowser.InvokeContextMenuCommand( ShellCommand.Default );
                }
                
                // Goes through CurrentFolderIdList, which rebuilds the ancestor chain and selects
                // it.
                FolderChanged( il );
            }
            
            UpdateOverlayTextBox();
			// Focus moves away from the edit box, or from the combo itself, to the next control in
			// tab order.
			Parent.SelectNextControl(OverlayTextBox.Focused?(Control)OverlayTextBox:this,true,true,true,true);
        }

		#region Item Handling
        /// <summary>
        /// removes all entries from the ComboBox it holds that are not persistent
        /// </summary>
        protected void RemoveNonPersistentItems()
        {
            ShellComboItem sci;
            int i = 0;
            // Removing an entry may change the selected index: that is no choice of the user.
            bool shellExecute = m_ShellExecute;
            m_ShellExecute = true;
            // The index advances only past kept entries. After RemoveAt, the next entry slides
            // into slot i and is checked without incrementing.
            while( i < Items.Count )
            {
                sci = Items[i] as ShellComboItem;
                // Entries that are not ShellComboItem are kept as well as persistent ones.
                if( sci == null || sci.IsPersistent )
                {
                    i++;
                    continue;
				}
                Items.RemoveAt( i );
            }
            m_ShellExecute = shellExecute;
        }

		/// <summary>
		/// re-initializes the entries that belongs to the ShellCombo's inherent behavior
		/// </summary>
		protected virtual void RefreshPersistent()
		{
            List<ItemIdList> persistentItems;
            List<ShellComboItem> scItems;
            int iitem;

            // Clearing removes the current folder's chain too. FullRefresh re-adds it afterwards.
            Items.Clear();
            AddPersistentRootItemDesktop();
            // Only the Desktop root is shown before initialization when NoFillOnStartup is set.
            if( !IsInitialized && m_NoFillOnStartup )
            {
                return;
            }

            // A separate browser keeps m_ShellBrowser's position untouched while items are
            // enumerated. It is disposed in the finally block.
            ShellBrowser sb = new ShellBrowser();
            sb.FileSystemOnly = m_FileSystemOnly;
            try
            {
                // add personal & drives folders
                persistentItems = new List<ItemIdList>();
                GetPersistentItems( persistentItems );
                // The special folders are sorted with ItemIdList's own ordering before captions
                // are read.
                persistentItems.Sort();
                scItems = new List<ShellComboItem>();
                
                for( iitem = 0; iitem < persistentItems.Count; iitem++ )
                {
                    sb.AbsoluteItemIdList = persistentItems[iitem];
                    string caption = null;
                    // When the shell name cannot be read, the list's own Caption is used, and only
                    // for valid lists.
                    try
                    {
                        caption = sb.GetShellObjectName();
                    }
                    catch( InvalidOperationException )
                    {
                        if( !persistentItems[iitem].IsInvalid )
                            caption = persistentItems[iitem].Caption;
                    }
                    // Items with a null or empty caption are dropped from the combo.
                    if( !String.IsNullOrEmpty( caption ) )
                        scItems.Add( new ShellComboItem( persistentItems[iitem], caption, 1, true ) );
                }
                Items.AddRange( scItems.ToArray() );
                // The contents of Drives are inserted as persistent children right below the
                // Drives entry that was just added.
                if( ShowDrives )
                    AddShellFolder( sb, ShellFolder.Drives, ListKind.FolderItems | ListKind.SpecialItems, true );
                
                // Plain Desktop folders go at the end of the list.
                AddDesktopContent();
            }
            finally
            {
			if( sb != null )
                     sb.Dispose();
            }                                                            
        }

        protected virtual void GetPersistentItems( List<ItemIdList> p_PIDLList )
        {
            if( ShowMyDocuments )
            {
			// On Windows 10 or later, the Personal folder is listed only when drives are hidden.
			// Before that version, ShowMyDocuments alone decides.
			if( !OSVersion.IsWindows10OrLater || !ShowDrives )
			{                
                ItemIdList personalFolder = new ItemIdList( ShellFolder.Personal );
                if( !personalFolder.IsInvalid )
					{	
						p_PIDLList.Add( personalFolder );
					}
				}
            }
            if( ShowDrives )
            {
                ItemIdList persistent = new ItemIdList( ShellFolder.Drives );
                if( !persistent.IsInvalid )
                {
                    p_PIDLList.Add( persistent );
                }
            }
            if( ShowNethood )
            {
                ItemIdList persistent = new ItemIdList( ShellFolder.NetHood );
                if( !persistent.IsInvalid )
                {
                    p_PIDLList.Add( persistent );
                }
            }
            if( ShowNetwork )
            {
                ItemIdList persistent = new ItemIdList( ShellFolder.NetworkExplorerFolder );
                if( !persistent.IsInvalid )
                {
                    p_PIDLList.Add( persistent );
                }
            }
            if( ShowRecycleBin )
            {
                ItemIdList persistent = new ItemIdList( ShellFolder.BitBucket );
                if( !persistent.IsInvalid )
                {
                    p_PIDLList.Add( persistent );
                }
            }
        }
        /// <summary>
        /// Adds the Desktop root at indent 0 as a persistent entry. When its list is invalid, the
        /// combo gets no root entry.
        /// </summary>
        public void AddPersistentRootItemDesktop()
		{

            ShellComboItem obj;
			ItemIdList desktopFolder = new ItemIdList( ShellFolder.Desktop );
            // desktop folder
			if ( desktopFolder.IsInvalid )
			{
                return;			
			}
            obj = new ShellComboItem( desktopFolder, desktopFolder.Caption, 0, true );
            Items.Add( obj );
		}
        /// <summary>
        /// Lists a special folder's children through the given browser, filtered by p_Filter. Each
        /// child is inserted through AddIdListToCombo below the listed entry for its parent.
        /// </summary>
        protected void AddShellFolder( ShellBrowser p_ShellBrowser, ShellFolder p_ShellFolder, ListKind p_Filter, bool p_Persistent )
        {
            try
            {
                // A folder that cannot be opened throws ArgumentException and adds nothing.
                p_ShellBrowser.SpecialFolder = p_ShellFolder;
            }
            catch( ArgumentException )
            {
                return;
            }
            List<ItemIdList> entryList = new List<ItemIdList>();
            int i;
            try
            {
                // The order of the tests decides the category. A file matches only the FileItems
                // bit. A plain folder matches FolderItems. A special object is added only under
                // SpecialItems.
                while( p_ShellBrowser.Next() )
                {
                    if( ( p_Filter & ListKind.FileItems ) != 0 && !p_ShellBrowser.IsFolder )
                    {
                        entryList.Add( p_ShellBrowser.AbsoluteItemIdList );
                        continue;
                    }

                    if( ( p_Filter & ListKind.FolderItems ) != 0 && p_ShellBrowser.IsFolder &&
                        p_ShellBrowser.SpecialObject == ShellSpecialObject.None )
                    {
                        entryList.Add( p_ShellBrowser.AbsoluteItemIdList );
                        continue;
                    }

                    // Special objects of kind None, UNDEF or MON are never added through this
                    // branch.
                    if( ( p_Filter & ListKind.SpecialItems ) == 0 ||
                        p_ShellBrowser.SpecialObject == ShellSpecialObject.None ||
                        p_ShellBrowser.SpecialObject == ShellSpecialObject.UNDEF ||
                        p_ShellBrowser.SpecialObject == ShellSpecialObject.MON )
                    {
                        continue;
                    }

                    entryList.Add( p_ShellBrowser.AbsoluteItemIdList );
                }
            }
            catch( SystemException Ex )
            {
                ExceptionHandler.HandleException( Ex, ExceptionHandlingType.LogNotify, "" );
            }
            entryList.Sort();
            // Each entry is inserted right after its parent entry. Walking the sorted list
            // backwards therefore leaves the entries in ascending order: for A, B, C, inserting C,
            // then B, then A gives A, B, C.
            for( i = entryList.Count - 1; i >= 0; i-- )
            {
                // My Documents is skipped among the children when ShowMyDocuments is false.
                if( ShowMyDocuments || !entryList[i].IsSpecialFolder( ShellFolder.MyDocuments ) )
                {
                    AddIdListToCombo( entryList[i], p_Persistent );
                }
            }
        }
        #endregion
        /// <summary>
        /// A full refresh rebuilds the list. Otherwise only a repaint is requested.
        /// </summary>
        private void ShellComboBoxShowOptionChanged( object sender, ShowOptionEventArgs e )
        {
            if( e.NeedFullRefresh )
            {
                FullRefresh();
            }
            else
            {
                Invalidate();
            }
        }
        protected override void OnDropDown( System.EventArgs e )
        {
            // A pending shell change forces a full rebuild. Otherwise only the current folder's
            // chain is re-inserted.
            if( m_NeedUpdate )
            {
                FullRefresh();
            }
            else
                SmartRefresh();
            if( DropDownWidthAutoAdjust )
            {
                int resizeWidth = DropDownWidth;
                Font font = Font;
                // Room for the scroll bar is reserved only when there are more items than
                // MaxDropDownItems.
                int vertScrollBarWidth =
                    ( Items.Count > MaxDropDownItems )
                        ? SystemInformation.VerticalScrollBarWidth : 0;
                int itemsWidth = 0;

                Graphics g = CreateGraphics();
                try
                {
                    foreach( object entry in Items )
                    {
                        ShellComboItem item = entry as ShellComboItem;
                        if( item == null )
                        {
                            continue;
                        }
                        string displayText = item.Caption;
                        SizeF size = g.MeasureString( displayText, font );
                        // Width = text width + scroll bar + (Indent + 1) × icon width. For
                        // example, 120 px text, a 17 px bar, indent 2 and 16 px icons give 120 +
                        // 17 + 32 + 16 = 185.
                        itemsWidth = (int)size.Width + vertScrollBarWidth;
                        itemsWidth += item.Indent * item.SystemImage.Width;
                        itemsWidth += item.SystemImage.Width;
                        // Starts from the current DropDownWidth, so the result only ever grows to
                        // the widest item.
                        if( resizeWidth >= itemsWidth )
                        {
                            continue;
                        }
                        resizeWidth = itemsWidth;
                    }
                }
                finally
                {
                    if( g != null )
                        g.Dispose();
                }

                DropDownWidth = resizeWidth;
            }

            base.OnDropDown( e );
        }
		#region Public interface
        /// <summary>
        /// use this method to refresh the control, choosing SmartRefresh () over FullRefresh ()
        /// to reduce overhead
        /// </summary>
        public void Refresh( RefreshLevel pLevel )
        {
            Refresh( pLevel, null );
        }

        /// <summary>
        /// use this method to refresh the control, choosing SmartRefresh () over FullRefresh ()
        /// to reduce overhead
		/// </summary>
		public void Refresh( RefreshLevel pLevel, ItemIdList pItemIdList )
		{
			// Only Full and Smart trigger work. Any other level does nothing.
			switch( pLevel )
			{
				case RefreshLevel.Full:
				{
                    FullRefresh();
					break;
				}
				case RefreshLevel.Smart:
				{
                    SmartRefresh();
					break;
				}

			}
		}

		/// <summary>
		/// Performs a full refresh by rebuilding the persistent items and selecting the current folder,
        /// or the top level item if there is no valid current folder.
		/// </summary>
        public virtual void FullRefresh()
		{
            // BeginUpdate and EndUpdate suppress repainting while the whole list is rebuilt.
            BeginUpdate();
            RefreshPersistent();
            if( m_CurrentFolderIdList != null && !m_CurrentFolderIdList.IsInvalid )
            {
                // Re-inserts the current folder's chain and selects it. This may raise
                // SelectedIndexChanged, whose handler routes the item back through
                // CurrentFolderIdList and the connector.
                SelectedIndex = AddIdListToCombo( m_CurrentFolderIdList );
            }
            else if( Items.Count > 0 )
            {
			    SelectedIndex = 0;
		    }
            EndUpdate();
            // Clears the stale flag set by NotifierChangePidl, since the list now reflects the
            // shell.
            m_NeedUpdate = false;
		}

		/// <summary>
		/// Performs a smart refresh of the tree by clearing all the non-persistent items from the combo box,
        /// reinserting the current folder into the combo box and computing its tree.
		/// </summary>
        public virtual void SmartRefresh()
		{
			BeginUpdate();

            // The index from before the refresh is restored only when it still fits the shortened
            // list.
            int selectedIndex = SelectedIndex;
            RemoveNonPersistentItems();
			if( !ItemIdList.IsNullOrInvalid( CurrentFolderIdList ) )
			{
                AddIdListToCombo( CurrentFolderIdList );
			}
            // Guards the handler so restoring the index is not taken as navigation. The guard is
            // then set to false rather than to its earlier value.
            m_ShellExecute = true;
            if( selectedIndex >= 0 && selectedIndex < Items.Count )
            {
                SelectedIndex = selectedIndex;
            }
            m_ShellExecute = false;
            EndUpdate();
		}

		/// <summary>
        /// Adds the desktop folder's plain sub folders in a non-recursive way, excluding files and special objects, just for ShellCombo.
		/// </summary>
		public virtual void AddDesktopContent()
		{
			ShellComboItem comboItem;
            // Items are added at indent 1 as persistent entries, sorted with ShellComboItem's own
            // ordering, and appended after all existing entries.
            if( ShowDesktopContent )
            {
                ShellBrowser sb = new ShellBrowser();
                try
                {
                    sb.FileSystemOnly = m_FileSystemOnly;
                    sb.SpecialFolder = ShellFolder.Desktop;
                    // add the plain folders from the desktop folder
                    List<ShellComboItem> files = new List<ShellComboItem>();
                    try
                    {
                        while( sb.Next() )
                        {
                            if( !sb.IsFolder )
                                continue;
                            if( sb.SpecialObject != ShellSpecialObject.None )
                                continue;
                            // Files and special objects were skipped above, so only plain Desktop
                            // folders reach this point.
                            comboItem = new ShellComboItem( sb.AbsoluteItemIdList, sb.GetShellObjectName(), 1, true );

                            files.Add( comboItem );
                        }
                        files.Sort();
                        Items.AddRange( files.ToArray() );
                    }
                    catch( SystemException Ex )
                    {
                        ExceptionHandler.HandleException( Ex, ExceptionHandlingType.LogNotify, "" );
                    }
                }
                finally
                {
                    if( sb != null )
                        sb.Dispose();
                }
            }
		}
        /// <summary>
        /// Call this method when the folder has changed in other controls to synchronize
        /// the ShellCombo's state. It will update the currently selected item.
        /// </summary>
		/// <param name="p_ItemIdList">the new ItemIdList of the folder to set</param>
		public void FolderChanged( ItemIdList p_ItemIdList )
		{
			if( p_ItemIdList == null )
				throw new ArgumentNullException( "p_ItemIdList" );

            // Null is rejected here before the setter runs. Other invalid lists are silently
            // ignored by the setter.
            CurrentFolderIdList = p_ItemIdList;
		}

		protected int AddIdListToCombo( ItemIdList p_ItemIdList )
		{
			return AddIdListToCombo( p_ItemIdList, false );
		}

        /// <summary>
        /// Returns the index of the deepest entry for p_ItemIdList, inserting missing ancestors as
        /// needed.
        /// </summary>
        protected int AddIdListToCombo( ItemIdList p_ItemIdList, bool p_Persistent )
		{
			if( p_ItemIdList == null )
			{
				throw new ArgumentNullException( "p_ItemIdList" );
			}
            int n;
            int index = 0;
            ItemIdList part;
            ShellComboItem foundComboItem = null;
            ShellComboItem newComboItem;
            int indent;
            int i, ii = 0, fi;

            n = p_ItemIdList.Count;

            // Tries every prefix length from 0 to Count. A later, longer match overwrites an
            // earlier one, so the deepest listed ancestor wins. ii is the first prefix length
            // still missing.
            for( fi = 0; fi <= n; fi++ )
            {
                part = p_ItemIdList.GetPart( 0, fi );
                i = 0;
                foreach( ShellComboItem comboItem in Items )
                {
                    if( part.Equals( comboItem.PIDL ) )
                    {
                        foundComboItem = comboItem;
                        index = i;
                        ii = fi + 1;
                        break;
                    }
                    i++;
                }
            }
            // With no ancestor listed, nothing is inserted and 0 is returned.
            if( foundComboItem == null )
            {
                return index;
            }
            // m_ShellBrowser is moved here, which callers such as the CurrentFolderIdList setter
            // undo afterwards.
            m_ShellBrowser.FolderIdList = foundComboItem.PIDL;
            indent = foundComboItem.Indent;
            // Example: if the deepest match is at index 4 with indent 1, at prefix length 2 of a
            // 3-part list, one item is inserted at index 5 with indent 2, and 5 is returned.
            for( ; ii <= n; ii++ )
            {
                part = p_ItemIdList.GetPart( 0, ii );
                m_ShellBrowser.AbsoluteItemIdList = part;
                indent++;
                // Captions come from the shared browser, pointed at each prefix in turn.
                newComboItem = new ShellComboItem( part, m_ShellBrowser.GetShellObjectName(), indent, p_Persistent );
                index++;
                Items.Insert( index, newComboItem );
            }
            return index;
		}

		/// <summary>
		/// Call this method when the selected file has changed in other controls to synchronize
		/// the ShellCombo's state.
		/// </summary>
		/// <param name="p_ItemIdList">the new ItemIdList of the file to set in SelectedItem</param>
        public void SelectedFileChange( ItemIdList p_ItemIdList )
        {
        }

		/// <summary>
        /// sets the current folder to the parent folder if the current folder
		/// is a file system folder, otherwise does nothing
		/// </summary>
		public bool GoUp()
		{
			// Only file system folders can go up. Virtual folders return false and leave the
			// selection unchanged.
			if( m_ShellBrowser.IsFileSystemFolder() )
			{
				// The parent is found from the folder's path string, then turned back into an
				// ItemIdList.
				CurrentFolderIdList = new ItemIdList( PathCollection.GetParentPathFromPath( m_ShellBrowser.Folder ) );
				return true;
			}
            return false;
		}
	    
        /// <summary>
        /// Set when OverlayTextBox is entered. It makes the next click select all the text, and the
        /// click then clears it.
        /// </summary>
        bool m_IsOverlayTextBoxWhateverClicked = false;

        protected void OverlayTextBoxClicked( object sender, EventArgs e )
        {
            if( m_IsOverlayTextBoxWhateverClicked )
            {
                OverlayTextBox.SelectAll();
                m_IsOverlayTextBoxWhateverClicked = !m_IsOverlayTextBoxWhateverClicked;
            }
        }

        /// <summary>
        /// Entering arms select-all for the first click and refreshes the shown text.
        /// </summary>
        protected void OverlayTextBoxEntered( object sender, EventArgs e )
        {
            m_IsOverlayTextBoxWhateverClicked = true;
            UpdateOverlayTextBox();
        }

        /// <summary>
        /// Handles user selection. It moves to the chosen folder and informs the connector, if one
        /// is set.
        /// </summary>
        protected void CustomFolderComboSelectedIndexChanged( object sender, EventArgs eventArgs )
        {
            // Also blocks nested calls caused by the CurrentFolderIdList setter changing
            // SelectedIndex while this handler runs.
            if( m_ShellExecute )
                return;
            this.m_ShellExecute = true;
            ShellComboItem item = SelectedItem as ShellComboItem;
            if( item != null )
            {
                CurrentFolderIdList = item.PIDL;
            }
            // A null selection is reported to the connector as a file change with null.
            if( ShellControlConnector != null )
            {
                if( item != null )
                    ShellControlConnector.PathChanged( this, item.PIDL );
                else
                    ShellControlConnector.SelectedFileChanged( this, null );
            }
            m_ShellExecute = false;
        }

		#endregion
		#endregion
	}
}
