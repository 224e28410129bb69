namespace RenneBex
{
	using System;
	using System.Drawing;
	using System.Reflection;
	using System.Windows.Forms;
	using System.ComponentModel;

	using RenneBex;

	/// <summary>
	/// A UserControl that displays the last used folders and makes file / folder - search easier.
	/// </summary>
	[Description( "The PathEdit is a simple component that allows the user to enter a path or to browse for it. " +
					"The user can open a browse dialog by pressing the button on the right. " +
					"Use the Path property to set a default path or the get the path that the user " +
					"has finally chosen. Use The FolderMode property to define if the user should enter / browse for a path to a file or a folder." )]
	[System.Drawing.ToolboxBitmap( typeof( ModuleRoot ), "RenneBex.Resources.PathEdit.png" )]
	[DefaultBindingProperty( "Path" )]
	[DefaultProperty( "Path" )]
	[DefaultEvent( "ButtonClick" )]
	public class PathEdit : UserControl, INotifyPropertyChanged, ISupportInitialize
	{
		#region Member

		private bool folderMode = false;
		private string dialogTitle = "";
		private string fileFilter = "";
		private string defaultExt = "";

		private TextBox editField;
		private Button browseButton;
		private ToolTip toolTip;

		private ShellAutoComplete autoCompleteMode = ShellAutoComplete.FileSystem;
		private const string PathPropertyName = "Path";

		private BrowseForFolder folderDialog;
		private OpenFileDialog fileDialog;
		string[] fileNames;

		private string buttonText = "";
		private bool isInitialized = false;

		#endregion

		#region constructors / destructor

		/// <summary>
		/// Public Constructor
		/// </summary>
		public PathEdit () : base()
		{
			// The width is set before the children exist. The resulting OnResize falls through,
			// because IsInitializing is true and SetLayout checks for null children.
			this.Width = 185;
			this.editField = new TextBox();
			this.browseButton = new Button();
			if( this.DesignMode || CommonHelpFunctions.IsDesignMode() )
			{
				this.browseButton.Text = Resources.GetElipsis();
			}
			this.browseButton.Parent = this;

			this.browseButton.Click += new System.EventHandler( this.OnButtonClick );
			// The handler is attached after the design-mode ellipsis is assigned, so that
			// assignment is never stored in buttonText.
			this.browseButton.TextChanged += new System.EventHandler( this.OnButtonTextChanged );
			this.browseButton.Anchor = AnchorStyles.Right | AnchorStyles.Top;

			this.editField.Parent = this;
			this.editField.TextChanged += new System.EventHandler( this.OnEditTextChanged );
			this.editField.HandleCreated += new System.EventHandler( this.OnTextBoxHandleCreated );
			this.editField.Anchor = AnchorStyles.Right | AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Bottom;
			this.toolTip = new ToolTip();
			this.Font = System.Drawing.SystemFonts.IconTitleFont;
			this.SetLayout( );
		}

		private void OnButtonTextChanged( object sender, EventArgs e )
		{
			// While initializing, the button text is only recorded so that EndInit can re-apply
			// it. Afterwards every text change re-runs SetLayout, because the button width depends
			// on its text.
			if ( this.IsInitializing )
				this.buttonText = this.browseButton.Text;
			else SetLayout();
		}

		#endregion

		#region Properties

		/// <summary>
		/// Get info about the current version of the ShellBrowser.
		/// </summary>
		[Description("The current version of the ShellBrowser.")]
		[Category( "ShellBrowser" )]
		[Browsable( true )]
		[EditorBrowsable( EditorBrowsableState.Always )]
		public string Version
		{
			get
			{
				// This reports the version of the assembly that contains this control, not that of
				// the host application.
				Assembly assembly = Assembly.GetExecutingAssembly( );
				AssemblyName assemblyName = assembly.GetName( );
				return assemblyName.Version.ToString();
			}
		}

		/// <summary>
		/// Set a new title text for the browsedialogs that will be
		/// opened if the user pressed the browse button on the right.
		/// </summary>
		[Description("Change the window title of the browse dialog, that will be opened if the "
			+ "user pressed the browse button on the right.")]
		[Category( "ShellBrowser" )]
		[DefaultValue( "" )]
		[Localizable( true )]
		public string DialogTitle
		{
			get
			{
				return this.dialogTitle;
			}
			set
			{
				this.dialogTitle = value;
			}
		}

		/// <summary>
		/// Sets a filter for the file open dialog.
		/// </summary>
		[Description("Edit your own filter options for the opendialog.")]
		[Category( "ShellBrowser" )]
		[DefaultValue( "" )]
		public string FileFilter
		{
			get
			{
				return this.fileFilter;
			}

			set
			{
				this.fileFilter = value;
			}
		}

		/// <summary>
		/// Switches between FolderMode and FileMode.
		/// </summary>
		[Description("Use this property to select if the dialog for browsing for a file, "
			+ "or for a folder should be displayed.")]
		[Category( "ShellBrowser" )]
		public bool FolderMode
		{
			get
			{
				return this.folderMode;
			}
			set
			{
				this.folderMode = value;
			}
		}

		/// <summary>
		/// Check if the choosen path is valid.
		/// </summary>
		[Description("Check if the selected file or folder is existing on your system at the moment.")]
		[Category( "ShellBrowser" )]
		public bool IsValidPath
		{
			get
			{
				if( this.FolderMode )
				{
					// Existence is checked against the current text on every call; nothing is
					// cached.
					return RenneBex.IO.Directory.Exists( this.editField.Text );
				}
				return RenneBex.IO.File.Exists( this.editField.Text );
			}
		}

		/// <summary>
		/// Get or set a text that should be displayed in the edit field.
		/// </summary>
		[Description("Use this property to get or set the path in the edit field.")]
		[Category( "ShellBrowser" )]
		[Bindable(true)]
		public string Path
		{
			get
			{
				return this.editField.Text;
			}
			set
			{
				// Setting the text raises TextChanged, which already reports Path. When the value
				// actually changes, listeners therefore receive PropertyChanged for Path twice;
				// setting the same text gives only the notification from the next line.
				this.editField.Text = value;
				this.OnPropertyChanged( PathPropertyName );
			}
		}

		/// <summary>
		/// Gets or sets the default file name extension.
		/// </summary>
		[Description("Gets or sets the default file name extension.")]
		[Category( "ShellBrowser" )]
		[DefaultValue( "" )]
		public string DefaultExt
		{
			get
			{
				return this.defaultExt;
			}
			set
			{
				this.defaultExt = value;
			}
		}

		/// <summary>
		/// Returns true if the embedded edit control has the cursor.
		/// </summary>
		[Description("Gets a value indicating whether the TextBox control has input focus.")]
		[Category("ShellBrowser")]
		public bool Focused
		{
			get
			{
				// This guards against calls made while editField is not yet assigned.
				if( this.editField == null )return false;
				return this.editField.Focused;
			}
		}

		/// <summary>
		/// Gives access to the embedded TextBox, usually retrieved via the PathEdit control.
		/// </summary>
		[Description("Gives access to the embedded TextBox.")]
		[Category("ShellBrowser")]
		[Browsable(false)]
		public TextBox TextBox
		{
			get
			{
				return this.editField;
			}
		}

		/// <summary>
		/// Sets the ToolTip text for the PathEdit control
		/// </summary>
		[Description("Sets the ToolTip text for the embedded TextBox")]
		[Browsable(true)]
		[Category("ShellBrowser")]
		[Localizable( true )]
		public string ToolTip
		{
			get
			{
				// The tooltip belongs to the embedded TextBox, not to the PathEdit control, so
				// hovering over the button shows nothing.
				return this.toolTip.GetToolTip( this.TextBox );
			}
			set
			{
				this.toolTip.SetToolTip( this.TextBox, value );
			}
		}

		/// <summary>
		/// Set the context menu strip of the embedded componentset
		/// </summary>
		[Description("Get or set the contextmenu strip of the control")]
		public override ContextMenuStrip ContextMenuStrip
		{
			set
			{
				// The menu is stored on the TextBox only, so right-clicking the button does not
				// show it.
				this.TextBox.ContextMenuStrip = value;
			}
			get
			{
				return this.TextBox.ContextMenuStrip;
			}
		}

		/// <summary>
		/// Get or set the text visible int the editfield of the PathEdit control.
		/// </summary>
		[DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
		[Description("Get or set the text visible in the editor.")]
		[Category("ShellBrowser")]
		[Browsable(true)]
		public override string Text
		{
			get
			{
				// Text and Path share the same storage. Text is hidden from designer
				// serialization, so the value is persisted only once.
				return this.Path;
			}
			set
			{
				this.Path = value;
			}
		}

		/// <summary>
		/// Get a reference to the browse button on the right that should be anchored to right and top.
		/// </summary>
		[Description("Gives access to the embedded Button.")]
		[Category("ShellBrowser")]
		[Browsable(true)]
		[DesignerSerializationVisibility( DesignerSerializationVisibility.Content )]
		public Button Button
		{
			get
			{
				return this.browseButton;
			}
		}

		/// <summary>
		/// Get a reference to the folder browse dialog.
		/// </summary>
		[Description("Returns a reference to a FolderBrowserDialog.")]
		[Category("ShellBrowser")]
		[DesignerSerializationVisibility( DesignerSerializationVisibility.Content )]

		public BrowseForFolder FolderBrowserDialog
		{
			get
			{
				// The dialog is created on first access and then reused, so settings and
				// selections persist between clicks.
				if( !( this.folderDialog != null ) )
				{
					this.folderDialog = new BrowseForFolder();
				}
				return this.folderDialog;
			}
		}

		/// <summary>
		/// Get a reference to the file browse dialog.
		/// </summary>
		[Description("Returns a reference to an OpenFileDialog")]
		[Category("ShellBrowser")]
		[DesignerSerializationVisibility( DesignerSerializationVisibility.Content )]

		public OpenFileDialog FileBrowserDialog
		{
			get
			{
				// This is created lazily and reused in the same way as the folder dialog.
				if ( !( this.fileDialog != null ) )
				{
					this.fileDialog = new OpenFileDialog();
				}
				return this.fileDialog;
			}
		}

		/// <summary>
		/// Returns the last openfiledialog selections.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
		public string[] FileNames
		{
			get
			{
				return this.fileNames;
			}
			set
			{
				this.fileNames = value;
			}
		}

		/// <summary>
		/// Sets or returns the ShellAutoCompleteMode.
		/// </summary>
		[Category("ShellBrowser")]
		[DefaultValue( ShellAutoComplete.FileSystem )]
		[Description("This property controls the availability of the shells autocompletion mode, "
			+ "if set to FileSystem, Url or both, the PathEdit control provides autocompletion mode "
			+ "with a via a drop down box. "
			+ "If disabled the default behavior is used. Both, FileSystem and Url can be specified at once. "
			+ "ShellAutoComplete.FileSystem is enabled by default. "
			+ "ShellAutoComplete.Url needs to be used to also provide autocompletion for UNC-Paths." 
			)]
		public ShellAutoComplete ShellAutoCompletionMode
		{
			get
			{
				return this.autoCompleteMode;
			}
			set
			{
				this.autoCompleteMode = value;
				// Each flag is tested separately. FileSystem | Url enables both sources, and a
				// value without either flag passes false for both.
				ShellHelpers.EnableAutoComplete( this.editField, ( ( this.autoCompleteMode & ShellAutoComplete.FileSystem ) != 0 ), ( ( this.autoCompleteMode & ShellAutoComplete.Url ) != 0 ) );
			}
		}

		#endregion

		#region event handlers

		private void OnTextBoxHandleCreated( object sender, EventArgs e )
		{
			// The stored mode is applied again each time the TextBox gets a new handle, so a mode
			// set earlier, or a recreated handle, still ends up with autocompletion.
			this.ShellAutoCompletionMode = this.autoCompleteMode;
		}

		#endregion

		#region support functions

		/// <summary>
		/// using the FolderBrowserDialog
		/// </summary>
		protected void BrowseForFolder()
		{
			BrowseForFolder folderBrowserDialog = this.FolderBrowserDialog;
			// The dialog instance is cached, so after the first browse its own last selection
			// takes precedence over the current text.
			if( string.IsNullOrEmpty( folderBrowserDialog.SelectedPath ) )
			{
				folderBrowserDialog.SelectedPath = this.editField.Text;
			}
			// The title is copied only while the dialog has no description, so a description set
			// directly on FolderBrowserDialog is kept.
			if(!string.IsNullOrEmpty( this.dialogTitle ) && string.IsNullOrEmpty( this.FolderBrowserDialog.Description ))
			{
				folderBrowserDialog.Description = this.dialogTitle;
			}

			if( folderBrowserDialog.ShowDialog() == DialogResult.OK )
			{
				this.editField.Text = folderBrowserDialog.SelectedPath;
			}
		}

		/// <summary>
		/// getting a new File
		/// </summary>
		protected void BrowseForFile()
		{
			string path = null;
			OpenFileDialog browserDialog = this.FileBrowserDialog;
			// The title, default extension and filter are pushed on every browse, so values set
			// directly on FileBrowserDialog are overwritten by this control's properties.
			browserDialog.Title = this.DialogTitle;
			path = this.editField.Text;

			if( !string.IsNullOrEmpty( path ) )
			{
				// If the text is not an existing folder, its parent becomes the starting folder.
				// For example, "C:\a\b.txt" starts in "C:\a".
				if( !RenneBex.IO.Directory.Exists( path ) )
				{
					path = RenneBex.IO.Path.GetDirectoryName( this.editField.Text );
				}
				browserDialog.InitialDirectory = path;
			}
			browserDialog.DefaultExt = this.defaultExt;
			browserDialog.Filter = this.fileFilter;

			if( browserDialog.ShowDialog() == DialogResult.OK )
			{
				// FileNames changes only when the user confirms. It keeps the previous selection
				// on cancel and is null until the first confirmed selection.
				this.FileNames = browserDialog.FileNames;
				this.editField.Text = browserDialog.FileName;
			}
		}

		/// <summary>
		/// Focus the PathEdit control.
		/// </summary>
		[Description("Sets input focus to the TextBox control.")]
		public bool Focus()
		{
			if( this.editField == null )return false;
			return this.editField.Focus();
		}

		#endregion
		#region events

		private void OnButtonClick( object sender, System.EventArgs e )
		{
			// The delegate is copied to a local so that a handler removed between the null check
			// and the call cannot cause a null invocation.
			System.ComponentModel.CancelEventHandler beforeShowDialog = this.BeforeShowDialog;
			if(beforeShowDialog != null)
			{
				System.ComponentModel.CancelEventArgs e2 = new System.ComponentModel.CancelEventArgs();
				beforeShowDialog( this, e2 );
				// When a listener cancels, no dialog is shown and the text stays as it is.
				if(e2.Cancel)
				{
					return;
				}
			}
			if(this.folderMode)
			{
				this.BrowseForFolder();
				return;
			}
			this.BrowseForFile();
		}

		private void OnEditTextChanged( object sender, System.EventArgs e )
		{
			// Typing, autocompletion and both browse dialogs all change the text through here, so
			// bindings and Change listeners see every change.
			this.OnPropertyChanged( "Path" ); // because path is a DataBindable Property
			this.OnChange();
		}

		#endregion

		#region layout creation method

		/// <summary>
		/// Organize the layout of this control.
		/// </summary>
		private void SetLayout()
		{
			// SetLayout can be reached from resize or font events before both children are
			// assigned in the constructor.
			if( this.editField == null || this.browseButton == null )
				return;

			// The control's height follows the TextBox, whose height depends on its font, so a
			// font change resizes the whole control.
			this.Height = this.editField.Height;
			if(!string.IsNullOrEmpty( this.browseButton.Text ))
			{
				// The width is the text width plus padding of twice the font size in points,
				// scaled. For an 8.25 pt font the cast truncates to 8, which gives 16 pixels
				// before scaling. With empty text the button keeps its current width.
				this.browseButton.Width = CommonHelpFunctions.GetTextWidth( this.browseButton.Text, this.browseButton.Font ) + CommonHelpFunctions.ScaledPixels( (int)this.browseButton.Font.SizeInPoints * 2 );
			}
			this.browseButton.Height = this.editField.Height;

			// The TextBox takes whatever width is left, and the button sits directly to its right.
			// For example, 185 minus a 25-pixel button gives a 160-pixel field with the button at
			// Left 160.
			this.editField.Width = this.Width - this.browseButton.Width;
			this.browseButton.Left = this.editField.Width;
		}

		#endregion

		#region UserControl inherited methods

		/// <summary>
		/// override, because location off the button has to created.
		/// </summary>
		protected override void OnCreateControl()
		{
			base.OnCreateControl();
			this.SetLayout();
		}

		/// <summary>
		/// override, because new sizes have to be consindered.
		/// </summary>
		/// <param name="e">some eventargs, which we are not using here at all</param>
		protected override void OnResize( System.EventArgs e )
		{
			// Layout is skipped until EndInit has been called. Until then IsInitializing stays
			// true, so resizes during construction and designer loading do not lay out the
			// children.
			if( !this.IsInitializing )
				this.SetLayout();

			base.OnResize( e );
		}

		/// <summary>
		/// override because, if the font changes, the sizes might have to change as well,
		/// and this would cause to loose sync between editfield and browsebutton.
		/// </summary>
		/// <param name="e">some eventargs, which we are not using here at all</param>
		protected override void OnFontChanged( System.EventArgs e )
		{
			base.OnFontChanged( e );
			this.SetLayout();
		}
		#endregion

		#region Events

		/// <summary>
		/// this event is firered an file or folder dialog is opened.
		/// </summary>
		[Description("Occurs before a dialog for file/folder selection is shown after the button of " +
			"the PathEdit control has been clicked.")]
		[Category( "ShellBrowser" )]
		public event CancelEventHandler BeforeShowDialog;

		/// <summary>
		/// this event is fired when the text in the TextBox changes.
		/// </summary>
		[Description("Occurs when the Text in the TextBox changes.")]
		[Category( "ShellBrowser" )]
		public event EventHandler Change;

		/// <summary>
		/// Forward the change event.
		/// </summary>
		[Description("Fires the Change event, when the text in the TextBox changes.")]
		[Category( "ShellBrowser" )]
		protected  void OnChange()
		{
			if(this.Change != null)
			{
				// Change is raised after PropertyChanged for the same edit.
				this.Change( this, new EventArgs() );
			}
		}

		/// <summary>
		/// Occurs when the browse button has been clicked.
		/// </summary>
		[Description("This event occurs if the button of the PathEdit control has been clicked.")]
		[Category( "ShellBrowser" )]
		public event System.EventHandler ButtonClick
		{
			add
			{
				// ButtonClick handlers are attached to the button itself. They run after
				// OnButtonClick, which the constructor attached first, so they fire only after the
				// dialog has closed, and they fire even when BeforeShowDialog cancels.
				this.browseButton.Click += value;
			}
			remove
			{
				this.browseButton.Click -= value;
			}
		}

		/// <summary>
		/// Occurs when the user clicks in the edit field (textbox)
		/// </summary>
		[Description("This event occurs if the user clicked on the editfield.")]
		[Category( "ShellBrowser" )]
		public event System.EventHandler EditFieldClick
		{
			add
			{
				this.editField.Click += value;
			}
			remove
			{
				this.editField.Click -= value;
			}
		}

		/// <summary>
		/// Occurs when a key is pressed on the editfield (textbox).
		/// </summary>
		public event KeyEventHandler EditFieldKeyDown
		{
			add
			{
				this.editField.KeyDown += value;
			}
			remove
			{
				this.editField.KeyDown -= value;
			}
		}

		/// <summary>
		/// Occurs when a key is hit that is releasing a key pressed on the editfield (textbox).
		/// </summary>
		public event KeyEventHandler EditFieldKeyUp
		{
			add
			{
				this.editField.KeyUp += value;
			}
			remove
			{
				this.editField.KeyUp -= value;
			}
		}

		/// <summary>
		/// Occurs when a key is hit that is pressing a key on the editfield (textbox).
		/// </summary>
		public event KeyPressEventHandler EditFieldKeyPress
		{
			add
			{
				this.editField.KeyPress += value;
			}
			remove
			{
				this.editField.KeyPress -= value;
			}
		}

		/// <summary>
		/// Occurs when the user enters the editfield (textbox).
		/// </summary>
		public event EventHandler EditFieldEnter
		{
			add
			{
				this.editField.Enter += value;
			}
			remove
			{
				this.editField.Enter -= value;
			}
		}

		/// <summary>
		/// Occurs when the user leaves the editfield (textbox).
		/// </summary>
		public event EventHandler EditFieldLeave
		{
			add
			{
				this.editField.Leave += value;
			}
			remove
			{
				this.editField.Leave -= value;
			}
		}

		/// <summary>
		/// used for the data binding interface.
		/// </summary>
		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Internal method that fires the "PropertyChanged" event, requested
		/// by the INotifyPropertyChanged interface.
		/// </summary>
		/// <param name="propertyName">Name of the property that has changed.</param>
		private void OnPropertyChanged( string propertyName )
		{
			if(this.PropertyChanged != null)
			{
				this.PropertyChanged( this, new System.ComponentModel.PropertyChangedEventArgs( propertyName ) );
			}
		}

		/// <summary>
		/// BeginInit method in order to support this compontent in the designer.
		/// </summary>
		public void BeginInit()
		{
			// This resets the flag, so IsInitializing becomes true again until the matching
			// EndInit call.
			this.isInitialized = false;
		}

		/// <summary>
		/// EndInit method in order to support this compontent in the designer.
		/// </summary>
		public void EndInit()
		{
			this.isInitialized = true;
			// Assigning the recorded text raises the button's TextChanged again. IsInitializing is
			// now false, so that event runs SetLayout with the final text.
			this.browseButton.Text = this.buttonText;
		}

		/// <summary>
		/// IsInitializing property in order to support this compontent in the designer.
		/// </summary>
		[Browsable(false)]
		public bool IsInitializing
		{
			get
			{
				return !this.isInitialized;
			}
		}

		#endregion
	}
}
