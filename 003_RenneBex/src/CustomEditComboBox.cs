using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;

namespace RenneBex
{
  /// <summary>
  /// This abstract combobox implements a tiny standard textbox into the default combobox that overlays the
  /// combo box area and provides autocompletion functionality.
  /// </summary>
  public abstract class CustomEditComboBox : ComboBox, ISupportInitialize, ISupportInitializeNotification
  {

    #region private members

    /// <summary>
    /// Holds the UseSystemStyles value; setting it to true also forces UseSystemFont on, but
    /// setting it to false leaves the font flag as it is.
    /// </summary>
    private bool mUseSystemStyles;
    private bool mUseSystemFont;
    private TextBox mOverlayTextBox;
    /// <summary>
    /// FileSystem is the default so that a new combo box shows the overlay text box and
    /// autocompletes paths without further setup.
    /// </summary>
    private ShellAutoComplete mAutoComplete = ShellAutoComplete.FileSystem;
    private bool mIsInitializing;
    /// <summary>
    /// Backing delegate for Initialized, updated lock-free by the add and remove accessors.
    /// </summary>
    private EventHandler InitializedHandler;

    #endregion

    #region constructor and destructor
    /// <summary>
    /// Standard constructor for the standard item
    /// </summary>
    protected CustomEditComboBox()
    {
      //Set default properties to allow for design functionality w/o preparing the original item
      UseSystemStyles = true;
      UseSystemFont = true;
    }
    #endregion

    #region overrides
    protected override void OnCreateControl()
    {
      base.OnCreateControl();
    }

    #endregion

    #region protected properties

    /// <summary>
    /// Created lazily on first access and added to Controls only then, so every access after that
    /// returns the same instance.
    /// </summary>
    protected TextBox OverlayTextBox
    {
      get
      {
        if (mOverlayTextBox == null)
        {
          PrepareOverlayTextBox();
          // Runs after PrepareOverlayTextBox, which has already called EnableTextEditing and set
          // visibility through this property; the field is not null by then, so that access does
          // not build a second box.
          Controls.Add(mOverlayTextBox);
        }
        return mOverlayTextBox;
      }

    }

    #endregion

    #region public and private functionality
    /// <summary>
    /// Sets up the internal overlay textbox shown above the combobox. This overloayed combobox
    /// allows for autocompletion of the underlaying data, that is used to fill the entry into the
    /// overlayed textbox.
    /// </summary>
    private void PrepareOverlayTextBox()
    {
      //adjust the textbox that overlays the combobox when being created

      mOverlayTextBox = new TextBox();
      mOverlayTextBox.BorderStyle = BorderStyle.None;
      mOverlayTextBox.Resize += new EventHandler(OnOverlayResize);
      mOverlayTextBox.Parent = this;
      mOverlayTextBox.KeyUp += new KeyEventHandler(OverlayTextBoxKeyUp);

      // Above 96 DPI the box is made multiline, which lets it grow to the full height set in
      // AdjustTextBoxSize; Enter can then insert a line break, which the key-up handler strips
      // out.
      if (ShellControlHelper.GetCurrentDPI() > 96)
      {
        mOverlayTextBox.Multiline = true;
      }
      mOverlayTextBox.WordWrap = false;

      // Applies the current mode right away, so the box is hidden when the mode is None.
      EnableTextEditing();
    }
    /// <summary>
    /// If the internal overlay control is resized, the overlay textbox should fit itself to the new size.
    /// </summary>
    protected void OnOverlayResize(object sender, EventArgs e)
    {
      AdjustTextBoxSize();
    }
    /// <summary>
    /// If the combobox is resized, the overlay textbox should fit itself to the new size.
    /// </summary>
    protected override void OnSizeChanged(EventArgs e)
    {
      base.OnSizeChanged(e);
      AdjustTextBoxSize();
    }
    /// <summary>
    /// If the combobox is created, it have to be themed according to the UseSystemStyle propertie.
    /// This is done here.
    /// </summary>
    protected override void OnHandleCreated(EventArgs e)
    {
      base.OnHandleCreated(e);
      // Styles and font are applied only on the first handle creation; a recreated handle keeps
      // what is already set.
      if (!RecreatingHandle)
      {
        if (this.UseSystemStyles)
        {
          this.EnableSystemStyles();
        }
        if (UseSystemFont)
        {
          this.Font = SystemFonts.IconTitleFont;            
        }

      }
      //Activate the ShellAutoCompleteMode
      EnableTextEditing();
    }


    /// <summary>
    /// This helper adjusts the TextBoxes size as a thin overlay above the combobox. It depends on the
    /// ComboBox being already created.
    /// </summary>
    protected void AdjustTextBoxSize()
    {
      // Nothing to size until the overlay has been created.
      if (mOverlayTextBox == null) { return; }
      //Get the PixelSize
      int pixels = DPIHelper.ScaledPixels(SystemImageListSize.SmallIcon.DefaultPixels(), this.Handle);

      //Reset the location, then caluclate the new size and reset it
      mOverlayTextBox.Left = pixels + 2 * SystemInformation.Border3DSize.Width;
      // The left edge leaves room for a small icon plus two 3D borders, scaled to the current DPI,
      // so item icons stay visible.
      mOverlayTextBox.Top = SystemInformation.Border3DSize.Height + 1;
      // The width stops short of the drop-down button, which takes the width of a vertical scroll
      // bar, so the arrow can still be clicked.
      int width = this.Width - mOverlayTextBox.Left - SystemInformation.Border3DSize.Width - 1 - SystemInformation.VerticalScrollBarWidth;
      int height = this.Height - mOverlayTextBox.Top - SystemInformation.Border3DSize.Height + 1;
      mOverlayTextBox.Bounds = new Rectangle(mOverlayTextBox.Left, mOverlayTextBox.Top, width, height);
    }
    /// <summary>
    /// Key up handler to abvoid autosizing of the combobox while the entered string is parsed. On return
    /// we fire autocompletion.
    /// </summary>
    private void OverlayTextBoxKeyUp(object e, KeyEventArgs m)
    {
      //Catch up the return key to allow for textinput
      Keys keyPressed = m.KeyCode;

      //Revert the Return Key up event and prepare for use.
      if (keyPressed == Keys.Return)
      {
        if (mOverlayTextBox != null)
        {
          if ((mOverlayTextBox.Text != null))
          {
            // Removes any line break that a multiline overlay may have taken in before the path is
            // passed on.
            ActivateSelectedItem(mOverlayTextBox.Text.Replace("\r\n", string.Empty));
          }
        }
        // Enter is fully handled here; no further key processing happens for it.
        return;
      }
      // Alt+Down opens the list by hand, because focus sits in the overlay rather than in the
      // combo box itself.
      if ((keyPressed == Keys.Down) && (m.Modifiers == Keys.Alt))
      {
        this.Focus();
        this.DroppedDown = true;
      }


    }

    /// <summary>
    /// This method is used if the item should be activated.
    /// </summary>
    internal abstract void ActivateSelectedItem(string p_SelItem);


    #endregion

    #region public interfaces

    /// <summary>
    /// Use this property to turn on or off the usage of the system specific design, i.e. enable Vista
    /// visual styles of the explorer components.
    /// </summary>
    [Category("ShellBrowser")]
    [Description("Use this property to turn on or off the usage of the system specific design, i.e. enable Vista visual styles of the explorer components.")]
    [DefaultValue(true)]
    public bool UseSystemStyles
    {
      get { return mUseSystemStyles; }
      set
      {
        mUseSystemStyles = value;
        if (mUseSystemStyles)
        {
          // Styles imply the system font; the reverse does not hold.
          UseSystemFont = true;
        }

      }
    }

    /// <summary>
    /// Set this property to true if you want the component to utilize the default system font. It is also
    /// set to true if the UseSystemStyles property is set.
    /// </summary>
    [Category("ShellBrowser")]
    [Description("Set this property to true if you want the component to utilize the default system font. It is also set to true if the UseSystemStyles property is set.")]
    [DefaultValue(true)]
    public bool UseSystemFont
    {
      get { return mUseSystemFont; }
      set
      {
        mUseSystemFont = value;
        // Setting it to false keeps the current font and does not restore any earlier one.
        if (value)
        {
          SetFont(SystemFonts.IconTitleFont);
        }
      }
    }

    protected void SetFont(Font p_Font)
    {
      // Calls base.Font directly, bypassing the Font override, so UseSystemFont is not cleared in
      // design mode.
      base.Font = p_Font;
    }

    /// <summary>
    /// This property controls the availability of the shells autocompletion mode, if set to FileSystem, Url or both,
    /// the ComboBox provides a TextField the user can type to. If disabled the default combobox behavior without editing
    /// functionality is used.
    /// Both, FileSystem and Url can be specified at once.
    /// ShellAutoComplete.Url includes the URLs in the users History and Recently Used lists and needs to be used to also 
    /// provide autocompletion for UNC-Paths.
    /// </summary>
    [Category("ShellBrowser")]
    [Description("This property controls the availability of the shells autocompletion mode, if set to FileSystem, Url or both, the ComboBox provides a TextField the user can type to. If disabled the default combobox behavior without editing functionality is used. Both, FileSystem and Url can be specified at once. ShellAutoComplete.Url includes the URLs in the users History and Recently Used lists and needs to be used to also provide autocompletion for UNC-Paths.")]
    [DefaultValue(ShellAutoComplete.FileSystem)]
    public ShellAutoComplete ShellAutoCompletionMode
    {
      get
      {
        return mAutoComplete;
      }
      set
      {
        if (mAutoComplete == value)
        {
          return;
        }
        mAutoComplete = value;
        EnableTextEditing();
      }
    }
    /// <summary>
    /// Enables text editing with autocompletion based on the current ShellAutoCompletionMode. If
    /// it is set to (None) then autocompletion is disabled.
    /// </summary>
    /// <returns>                              	
    /// true if text editing was enabled successfully otherwise false
    /// </returns>
    private bool EnableTextEditing()
    {
      OverlayTextBox.Visible = (mAutoComplete != ShellAutoComplete.None);
      // The combo box takes focus only when there is no overlay to type into.
      this.SetStyle(ControlStyles.Selectable, mAutoComplete == ShellAutoComplete.None);

      // Mode flags are tested bitwise, so FileSystem and Url can be combined.
      return ShellHelpers.EnableAutoComplete(OverlayTextBox, (mAutoComplete & ShellAutoComplete.FileSystem) != 0, (mAutoComplete & ShellAutoComplete.Url) != 0);
    }
    /// <summary>
    /// This method enables the usage of the visual styles of the OS also to the combobox itselfes. Usually
    /// it has to be called once on setup of the combo box.
    /// </summary>
    public void EnableSystemStyles()
    {
      //Set the window theme when desired

      WindowsThemes.NativeMethods.SetWindowThemeChecked(this.Handle, "explorer", null);
      UseSystemFont = true;
    }


    #endregion

    #region Events

    /// <summary>
    /// This Event occurs when initialization of the component is completed.
    /// </summary>
    [Category("ShellBrowser")]
    [Description("This Event occurs when initialization of the component is completed.")]
    public event EventHandler Initialized
    {
      add
      {
        EventHandler InitializedHandler_ = this.InitializedHandler, InitializedHandler;
        do
        {
          InitializedHandler = InitializedHandler_;
          // Compare-and-swap loop: it retries until no other thread has changed the delegate
          // between the read and the write, so concurrent subscriptions are not lost.
          InitializedHandler_ = System.Threading.Interlocked.CompareExchange(ref this.InitializedHandler, (EventHandler)System.Delegate.Combine(InitializedHandler, value), InitializedHandler);
        }
        while (InitializedHandler_ != InitializedHandler);
      }
      remove
      {
        EventHandler InitializedHandler_ = this.InitializedHandler, InitializedHandler;
        do
        {
          InitializedHandler = InitializedHandler_;
          InitializedHandler_ = System.Threading.Interlocked.CompareExchange(ref this.InitializedHandler, (EventHandler)System.Delegate.Remove(InitializedHandler, value), InitializedHandler);
        }
        while (InitializedHandler_ != InitializedHandler);
      }
    }
    /// <summary>
    /// This property is true if the component is completely initialized.
    /// </summary>
    [Category("ShellBrowser")]
    [Description("This property is true if the component is completely initialized.")]
    public bool IsInitialized
    {
      get
      {
        return !mIsInitializing;
      }
    }
    /// <summary>
    /// This method marks the beginning of the initialization process.
    /// </summary>

    public virtual void BeginInit()
    {
      mIsInitializing = true;
    }
    /// <summary>
    /// This method signals the finalization of the initialization process and causes
    /// IsInitialized to be true and Initialized to be raised.
    /// </summary>

    public virtual void EndInit()
    {
      mIsInitializing = false;
      // The system font is reapplied after loading, because designer-set properties may have
      // replaced it.
      if (UseSystemFont)
      {
        SetFont(SystemFonts.IconTitleFont);
      }

      if (InitializedHandler != null)
      {
        // Raised on every EndInit call, including repeated ones.
        InitializedHandler.Invoke(this, new EventArgs());
      }
    }
    
    #endregion

    public override Font Font
    {
      get
      {
        return base.Font;
      }
      set
      {
        base.Font = value;
        // In the designer, choosing an explicit font outside initialization turns the system font
        // off, so the choice is kept.
        if ((!mIsInitializing) && (this.DesignMode))
        {
          UseSystemFont = false;
        }
      }
    }

  }
}
