/*
 * Combines a history toolbar, a breadcrumb bar and a search edit into one bar that docks at the
 * top of its parent. The breadcrumb bar sits in the left panel of a split container and the search
 * edit in the right panel, while the history toolbar is docked to the left of both. Path, root,
 * refresh and most display properties, and the PathChanged and edit-mode events, are passed
 * straight to the breadcrumb bar. The connector, back colour and tab stops are pushed to all three
 * children. Setup ends in EndInit, which runs from OnCreateControl if no designer called it; it
 * ensures a connector exists, records the current location in history and raises Initialized. Once
 * the breadcrumb bar has a handle, the control's height is kept at the breadcrumb bar's height
 * plus 6.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Design;
using System.Threading;
using Cysaren.Design;

namespace RenneBex
{
  /// <summary>
  /// The addressbar found on top of Windows Explorer.
  /// </summary>
  [Description("The addressbar found on top of Windows Explorer.")]
  [ToolboxBitmap(typeof(ModuleRoot), "RenneBex.Resources.ShellAddressBar.png")]
  [ToolboxItem(true)]
  public class ShellAddressBar : ContainerControl, ISupportInitializeNotification, IShellControl, IShellControlConnectorTarget
  {
    /// <summary>
    /// The three child controls are created once by UpdateControls in the constructor. Many members
    /// below use them without null checks, so they rely on the constructor having run.
    /// </summary>
    private ShellHistoryToolBar m_HistoryToolBar = null;
    private ShellBreadCrumbBar m_BreadCrumbBar = null;
    private ShellSearchEdit m_SearchEdit = null;
    /// <summary>
    /// Flags for the panes to show. The default has both History and SearchEdit. UpdateVisiblePanes
    /// applies them only when the VisiblePanes setter receives a different value.
    /// </summary>
    private ShellAddressBarPane m_VisiblePanes = ShellAddressBarPane.History | ShellAddressBarPane.SearchEdit;
    /// <summary>
    /// Panel1 holds the breadcrumb bar and Panel2 holds the search edit.
    /// </summary>
    private PanelSplitContainer m_SplitContainer;
    /// <summary>
    /// Backing delegates for the BeforePathChange, Initialized and PathSelected events. Their
    /// accessors below update them with a compare-and-swap loop.
    /// </summary>
    private EventHandler<PathChangeCancelEventArgs> m_BeforePathChange;
    private EventHandler m_Initialized;
    /// <summary>
    /// False until EndInit runs; BeginInit sets it back to false. The Font setter, the
    /// ShellControlConnector setter and OnCreateControl all read it through IsInitialized.
    /// </summary>
    private bool m_IsInitialized = false;
    private EventHandler m_PathSelected;
    /// <summary>
    /// While true, EndInit and the UseSystemFont setter apply SystemFonts.IconTitleFont.
    /// </summary>
    private bool m_UseSystemFont = true;

    /// <summary>
    /// Creates a new ShellAddressBar instance.
    /// </summary>
    public ShellAddressBar()
      : base()
    {
      // Font is set before UpdateControls, while the children are still null, which is why
      // OnFontChanged checks for null. BackColor and TabStop are set after UpdateControls because
      // their setters use the children without checks.
      this.Dock = DockStyle.Top;
      this.Font = SystemFonts.IconTitleFont;
      UpdateControls();
      this.TabStop = true;
      this.BackColor = SystemColors.Window;
    }

    private enum PaneLayout { First, Second, Third, Fourth };

    /// <summary>
    /// Builds the child layout. It must run before any member that touches the child fields.
    /// </summary>
    private void UpdateControls()
    {
      m_SplitContainer = new PanelSplitContainer();
      // Only the splitter bar shows the resize cursor; both panels reset it to the default cursor.
      m_SplitContainer.Cursor = Cursors.SizeWE;
      m_SplitContainer.Width = 430;
      // Fixing Panel2 keeps the search edit at its width when the bar is resized, so width changes
      // go to the breadcrumb panel.
      m_SplitContainer.FixedPanel = FixedPanel.Panel2;
      m_SplitContainer.Panel1.Cursor = Cursors.Default;
      m_SplitContainer.Panel2.Cursor = Cursors.Default;
      m_SplitContainer.TabStop = false;

      m_BreadCrumbBar = new ShellBreadCrumbBar(this);
      // The breadcrumb bar never shrinks below 230 pixels wide, and the search edit below 200.
      m_BreadCrumbBar.MinimumSize = new Size(230, 0);
      m_BreadCrumbBar.Dock = DockStyle.Top;
      m_SplitContainer.AddToPanel1(m_BreadCrumbBar);

      m_SearchEdit = new ShellSearchEdit();
      m_SearchEdit.Width = 200;
      m_SearchEdit.MinimumSize = new Size(200, 0);
      m_SearchEdit.Dock = DockStyle.Top;
      m_SplitContainer.AddToPanel2(m_SearchEdit);
      // WinForms docks the controls added last first. The history toolbar, added after this
      // container, therefore takes the left strip, and this top-docked container fills the width
      // that is left.
      m_SplitContainer.Dock = DockStyle.Top;
      this.Controls.Add(m_SplitContainer);

      m_HistoryToolBar = new ShellHistoryToolBar();
      // The toolbar's auto-sized size is captured before AutoSize is turned off and docking is
      // applied, then restored after it is added. This keeps its natural size.
      Size lSize = m_HistoryToolBar.Size;
      m_HistoryToolBar.AutoSize = false;
      m_HistoryToolBar.Dock = DockStyle.Left;
      this.Controls.Add(m_HistoryToolBar);
      m_HistoryToolBar.Size = lSize;
      // The split container starts at the same height as the history toolbar, so the two line up.
      m_SplitContainer.Height = m_HistoryToolBar.Height;
    }

    protected override void OnHandleCreated(EventArgs e)
    {
      base.OnHandleCreated(e);
      // Asks the Windows theme API to draw this window with the "NavbarComposited" theme class. It
      // must run after base.OnHandleCreated so that Handle refers to a real window.
      WindowsThemes.NativeMethods.SetWindowThemeChecked(Handle, "NavbarComposited", null);
    }

    /// <summary>
    /// Writes base.Font directly and skips the Font override. This lets code apply the system font
    /// without clearing UseSystemFont.
    /// </summary>
    protected void SetFont(Font value)
    {
      base.Font = value;
    }

    public override Font Font
    {
      get
      {
        return base.Font;
      }
      set
      {
        base.Font = value;
        // Only a font chosen in the designer after initialization turns off UseSystemFont, so
        // EndInit will not replace it with IconTitleFont. Fonts set at run time leave the flag
        // unchanged.
        if (IsInitialized && this.DesignMode) UseSystemFont = false;
      }
    }

    protected override void OnCreateControl()
    {
      // Controls created in code without BeginInit/EndInit still get a connector, a history entry
      // and the Initialized event here. This happens before base.OnCreateControl.
      if (IsInitialized == false)
        EndInit();
      base.OnCreateControl();
    }

    /// <summary>
    /// Automatic child scaling is turned off because ScaleControl scales the history toolbar and
    /// the split container itself.
    /// </summary>
    protected override bool ScaleChildren
    {
      get
      {
        return false;
      }
    }

    protected override void ScaleControl(SizeF factor, BoundsSpecified specified)
    {
      // A factor of 1,1 does nothing. base.ScaleControl is never called, so the height is computed
      // again from DefaultSize for this window's DPI. OverflowThreshold is multiplied by the width
      // factor and truncated, for example 30 × 1.25 = 37.5, which becomes 37.
      if (factor.Width == 1 && factor.Height == 1) return;
      m_HistoryToolBar.Scale(factor);
      m_SplitContainer.Scale(factor);
      this.Height = DPIHelper.ScaledPixels(DefaultSize.Height, this.Handle);
      OverflowThreshold = (int)(OverflowThreshold * factor.Width);
    }

    protected override void SetBoundsCore(int x, int y, int width, int height, BoundsSpecified specified)
    {
      // Until the breadcrumb bar has a handle its height cannot be relied on, so the requested
      // bounds pass through unchanged.
      if (m_BreadCrumbBar == null || !m_BreadCrumbBar.IsHandleCreated)
      {
        base.SetBoundsCore(x, y, width, height, specified);
        return;
      }
      // Whatever height is requested, the bar becomes the breadcrumb height plus 6, for example 24
      // → 30. The split container and the toolbar button height are updated only when the height
      // actually differs.
      height = m_BreadCrumbBar.Height + 6;
      base.SetBoundsCore(x, y, width, height, specified);
      if (m_SplitContainer.Height != height)
      {
        m_SplitContainer.Height = height;
        m_HistoryToolBar.ButtonHeight = m_BreadCrumbBar.Height;
      }
    }

    protected override void OnFontChanged(EventArgs e)
    {
      base.OnFontChanged(e);
      // Each child that exists gets this control's font; during construction the children are
      // still null.
      if (m_BreadCrumbBar != null) m_BreadCrumbBar.Font = this.Font;
      if (m_SearchEdit != null) m_SearchEdit.Font = this.Font;
    }

    #region ISupportInitializeNotification
    /// <summary>
    /// Resets the initialized flag and forwards BeginInit to the toolbar and the search edit only;
    /// the breadcrumb bar has no such call.
    /// </summary>
    public void BeginInit()
    {
      m_IsInitialized = false;
      m_HistoryToolBar.BeginInit();
      m_SearchEdit.BeginInit();
    }

    public void EndInit()
    {
      m_IsInitialized = true;
      // The connector must exist before RecordHistory is called on it. After this step
      // ShellControlConnector is never left null.
      if (this.ShellControlConnector == null) 
        this.ShellControlConnector = new ShellControlConnector();
      // Uses SetFont so that applying the system font does not clear UseSystemFont.
      if (UseSystemFont) SetFont(SystemFonts.IconTitleFont);
      // Passes the breadcrumb bar's current AbsoluteItemIdList to the connector as the first
      // history entry. This happens before the children finish initializing.
      this.ShellControlConnector.RecordHistory(AbsoluteItemIdList);
      m_HistoryToolBar.EndInit();
      m_SearchEdit.EndInit();
      // Initialized is raised last, once the connector, the font and the children are ready.
      if (m_Initialized != null)
        m_Initialized(this, new EventArgs());
    }
    #endregion

    /// <summary>
    /// Refreshes the breadcrumb bar, the history toolbar and the search edit in that order with the
    /// same level.
    /// </summary>
    public void Refresh(RefreshLevel pLevel)
    {
      m_BreadCrumbBar.Refresh(pLevel);
      m_HistoryToolBar.Refresh(pLevel);
      m_SearchEdit.Refresh(pLevel);
    }

    /// <summary>
    /// The item id list is ignored; every child gets a full refresh at the given level.
    /// </summary>
    public void Refresh(RefreshLevel pLevel, ItemIdList pItemIdList)
    {
      Refresh(pLevel);
    }

    public void FullRefresh()
    {
      Refresh(RefreshLevel.Full);
    }

    public void SmartRefresh()
    {
      Refresh(RefreshLevel.Smart);
    }

    public bool GoUp()
    {
      // Going up is handled by the breadcrumb bar, and its result is returned unchanged.
      return m_BreadCrumbBar.GoUp();
    }

    /// <summary>
    /// Folder and selection changes are passed only to the breadcrumb bar.
    /// </summary>
    public void FolderChanged(ItemIdList p_ItemIdList)
    {
      m_BreadCrumbBar.FolderChanged(p_ItemIdList);
    }

    public void SelectedFileChange(ItemIdList p_ItemIdList)
    {
      m_BreadCrumbBar.SelectedFileChange(p_ItemIdList);
    }

    #region Events
    [Category("ShellBrowser")]
    [Description("Occurs if edit mode is entered.")]
    public event EventHandler EditModeEnter
    {
      add
      {
        // Handlers are stored on the breadcrumb bar's event, not on this control.
        m_BreadCrumbBar.EditModeEnter += value;
      }
      remove
      {
        m_BreadCrumbBar.EditModeEnter -= value;
      }
    }

    [Category("ShellBrowser")]
    [Description("Occurs if edit mode is left.")]
    public event EventHandler EditModeLeave
    {
      add
      {
        m_BreadCrumbBar.EditModeLeave += value;
      }
      remove
      {
        m_BreadCrumbBar.EditModeLeave -= value;
      }
    }

    /// <summary>
    /// Raises PathSelected with this control as sender. It is protected internal so other code in
    /// the assembly can raise it.
    /// </summary>
    protected internal void OnPathSelected()
    {
      if (m_PathSelected != null)
        m_PathSelected(this, new EventArgs());
    }

    /// <summary>
    /// Every handler receives the same args instance, so a cancel set by one handler can be seen by
    /// later handlers and by the caller after this returns.
    /// </summary>
    protected internal virtual void OnBeforePathChange(PathChangeCancelEventArgs e)
    {
      if (m_BeforePathChange != null)
        m_BeforePathChange(this, e);
    }

    /// <summary>
    /// This event is fired before a path is selected in the control. Setting the path can be canceled.
    /// </summary>
    [Category("ShellBrowser")]
    [Description("This event is fired before a path is selected in the control. Setting the path can be canceled.")]
    public event EventHandler<PathChangeCancelEventArgs> BeforePathChange
    {
      // Reads the current delegate, combines it with the new handler and swaps the result in only
      // if the field still holds the value that was read. If another thread changed the field in
      // between, the loop retries, so no subscription is lost.
      add
      {
        EventHandler<PathChangeCancelEventArgs> lInitialized;
        EventHandler<PathChangeCancelEventArgs> lOther;
        do
        {
          lInitialized = m_BeforePathChange;
          lOther = (EventHandler<PathChangeCancelEventArgs>)Delegate.Combine(lInitialized, value);
        } while (Interlocked.CompareExchange<EventHandler<PathChangeCancelEventArgs>>(ref m_BeforePathChange, lOther, lInitialized) != lInitialized);
      }
      // Removes the handler with the same compare-and-swap retry as add; removing a handler that
      // is not subscribed leaves the list unchanged.
      remove
      {
        EventHandler<PathChangeCancelEventArgs> lInitialized;
        EventHandler<PathChangeCancelEventArgs> lOther;
        do
        {
          lInitialized = m_BeforePathChange;
          lOther = (EventHandler<PathChangeCancelEventArgs>)Delegate.Remove(lInitialized, value);
        } while (Interlocked.CompareExchange<EventHandler<PathChangeCancelEventArgs>>(ref m_BeforePathChange, lOther, lInitialized) != lInitialized);
      }
    }

    /// <summary>
    /// Occurs if AbsoluteItemIdList has changed.
    /// </summary>
    [Category("ShellBrowser")]
    [Description("Occurs if AbsoluteItemIdList has changed.")]
    public event EventHandler PathChanged
    {
      add
      {
        // PathChanged handlers are attached to the breadcrumb bar, which holds the path.
        m_BreadCrumbBar.PathChanged += value;
      }
      remove
      {
        m_BreadCrumbBar.PathChanged -= value;
      }
    }

    /// <summary>
    /// This event and the following ones are declared with new only to hide the inherited events
    /// from the property grid and IntelliSense; subscriptions still reach the base events.
    /// </summary>
    [Browsable(false)]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public new event EventHandler ForeColorChanged
    {
      add
      {
        base.ForeColorChanged += value;
      }
      remove
      {
        base.ForeColorChanged -= value;
      }
    }

    [Browsable(false)]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public new event EventHandler TextChanged
    {
      add
      {
        base.TextChanged += value;
      }
      remove
      {
        base.TextChanged -= value;
      }
    }

    [Browsable(false)]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public new event EventHandler RightToLeftChanged
    {
      add
      {
        base.RightToLeftChanged += value;
      }
      remove
      {
        base.RightToLeftChanged -= value;
      }
    }

    [Browsable(false)]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public new event EventHandler ImeModeChanged
    {
      add
      {
        base.ImeModeChanged += value;
      }
      remove
      {
        base.ImeModeChanged -= value;
      }
    }

    [Browsable(false)]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public new event PaintEventHandler Paint
    {
      add
      {
        base.Paint += value;
      }
      remove
      {
        base.Paint -= value;
      }
    }

    /// <summary>
    /// Same compare-and-swap subscription pattern as BeforePathChange.
    /// </summary>
    [Category("ShellBrowser")]
    [Description("Occurs if a new path was set through the ShellAddressBar.")]
    public event EventHandler PathSelected
    {
      add
      {
        EventHandler lInitialized;
        EventHandler lOther;
        do
        {
          lInitialized = m_PathSelected;
          lOther = (EventHandler)Delegate.Combine(lInitialized, value);
        } while (Interlocked.CompareExchange<EventHandler>(ref m_PathSelected, lOther, lInitialized) != lInitialized);
      }
      remove
      {
        EventHandler lInitialized;
        EventHandler lOther;
        do
        {
          lInitialized = m_PathSelected;
          lOther = (EventHandler)Delegate.Remove(lInitialized, value);
        } while (Interlocked.CompareExchange<EventHandler>(ref m_PathSelected, lOther, lInitialized) != lInitialized);
      }
    }

    /// <summary>
    /// Raised at the end of EndInit, whether a designer or OnCreateControl called it.
    /// </summary>
    public event EventHandler Initialized
    {
      add
      {
        EventHandler lInitialized;
        EventHandler lOther;
        do
        {
          lInitialized = m_Initialized;
          lOther = (EventHandler)Delegate.Combine(lInitialized, value);
        } while (Interlocked.CompareExchange<EventHandler>(ref m_Initialized, lOther, lInitialized) != lInitialized);
      }
      remove
      {
        EventHandler lInitialized;
        EventHandler lOther;
        do
        {
          lInitialized = m_Initialized;
          lOther = (EventHandler)Delegate.Remove(lInitialized, value);
        } while (Interlocked.CompareExchange<EventHandler>(ref m_Initialized, lOther, lInitialized) != lInitialized);
      }
    }
    #endregion


    #region Properties hidden from Designer
    /// <summary>
    /// Only the getter is overridden, to hide the property; setting it still goes to
    /// Control.ForeColor.
    /// </summary>
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public override Color ForeColor
    {
      get
      {
        return base.ForeColor;
      }
    }

    [DefaultValue(typeof(System.Drawing.Color), "Window")]
    public override Color BackColor
    {
      get
      {
        return base.BackColor;
      }
      set
      {
        base.BackColor = value;
        // The new colour is copied to each child, which assumes UpdateControls has already created
        // them.
        m_HistoryToolBar.BackColor = value;
        m_BreadCrumbBar.BackColor = value;
        m_SearchEdit.BackColor = value;
      }
    }

    /// <summary>
    /// Text is hidden in the same way as ForeColor, by overriding only its getter.
    /// </summary>
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public override string Text
    {
      get
      {
        return base.Text;
      }
    }

    /// <summary>
    /// The default of Top matches the Dock value the constructor sets.
    /// </summary>
    [DefaultValue(DockStyle.Top)]
    public override DockStyle Dock
    {
      get
      {
        return base.Dock;
      }
      set
      {
        base.Dock = value;
      }
    }

    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public new ImeMode ImeMode
    {
      get
      {
        return base.ImeMode;
      }
      set
      {
        base.ImeMode = value;
      }
    }

    /// <summary>
    /// Input method editing is off unless ImeMode is set.
    /// </summary>
    protected override ImeMode DefaultImeMode
    {
      get
      {
        return ImeMode.Disable;
      }
    }

    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public override RightToLeft RightToLeft
    {
      get
      {
        return base.RightToLeft;
      }
      set
      {
        base.RightToLeft = value;
      }
    }

    protected override Size DefaultSize
    {
      get
      {
        // 400 × 30 on Windows 8 and later, otherwise 400 × 36. ScaleControl uses this height as
        // its base.
        return new Size(400, OSVersion.IsWindows8OrLater ? 30 : 36);
      }
    }

    /// <summary>
    /// The bar itself is never a tab stop; the value goes to the three children instead. The getter
    /// reports the breadcrumb bar's setting, so setting true gives one stop per visible child.
    /// </summary>
    public new bool TabStop
    {
      get
      {
        return m_BreadCrumbBar.TabStop;
      }
      set
      {
        base.TabStop = false;
        m_HistoryToolBar.TabStop = value;
        m_BreadCrumbBar.TabStop = value;
        m_SearchEdit.TabStop = value;
      }
    }
    #endregion

    #region ShellControlConnector
    /// <summary>
    /// Connects this control to a ShellControlConnector component, which allows to synchronize several shell controls.
    /// </summary>
    [Category("ShellBrowser")]
    [Description("Connects this control to a ShellControlConnector component, which allows to synchronize several shell controls.")]
    public ShellControlConnector ShellControlConnector
    {
      get
      {
        // Reads back the breadcrumb bar's connector; the setter gives the same instance to all
        // three children.
        return m_BreadCrumbBar.ShellControlConnector;
      }
      set
      {
        // Once initialized, null is replaced with a new connector so the children always share
        // one. Before initialization null is kept, and EndInit fills it in.
        if (IsInitialized && value == null) value = new ShellControlConnector();
        m_BreadCrumbBar.ShellControlConnector = value;
        m_HistoryToolBar.ShellControlConnector = value;
        m_SearchEdit.ShellControlConnector = value;
      }
    }
    #endregion

    /// <summary>
    /// Set this property to true if you want the component to utilize the default system font. It is also set to true if the UseSystemStyles property is set.
    /// </summary>
    [Description("Set this property to true if you want the component to utilize the default system font. It is also set to true if the UseSystemStyles property is set.")]
    [Category("ShellBrowser")]
    [DefaultValue(true)]
    public bool UseSystemFont
    {
      get
      {
        return m_UseSystemFont;
      }
      set
      {
        m_UseSystemFont = value;
        // Setting true applies IconTitleFont at once; setting false keeps the current font.
        if (value == true) SetFont(SystemFonts.IconTitleFont);
      }
    }

    private void UpdateVisiblePanes()
    {
      bool lHistory = m_VisiblePanes.HasFlag(ShellAddressBarPane.History);
      bool lSearchEdit = m_VisiblePanes.HasFlag(ShellAddressBarPane.SearchEdit);
      // The search edit is shown only on Windows 7 or later, even if its flag is set. Collapsing
      // Panel2 gives the breadcrumb bar the whole width of the split container.
      bool lShowSearchEdit = lSearchEdit && OSVersion.IsWindows7OrLater;
      m_HistoryToolBar.Visible = lHistory;
      m_SplitContainer.Panel2Collapsed = !lShowSearchEdit;
      m_SearchEdit.Visible = lShowSearchEdit;
    }

    /// <summary>
    /// Gets or sets the visible panes.
    /// </summary>
    [Category("ShellBrowser")]
    [Description("Gets or sets the visible panes.")]
    [DefaultValue(ShellAddressBarPane.History | ShellAddressBarPane.SearchEdit)]
    [Editor(typeof(Cysaren.Design.EnumFlagsEditor), typeof(UITypeEditor))]
    public ShellAddressBarPane VisiblePanes
    {
      get
      {
        return m_VisiblePanes;
      }
      set
      {
        // Setting the same value returns early, so the panes are not laid out again.
        if (m_VisiblePanes == value) return;
        m_VisiblePanes = value;
        UpdateVisiblePanes();
      }
    }

    #region Shell Interface
    /// <summary>
    /// Gets or sets the displayed path.
    /// </summary>
    [Description("Gets or sets the displayed path.")]
    [Category("ShellBrowser")]
    [DefaultValue("")]
    public string Path
    {
      get
      {
        // The path string is held by the breadcrumb bar.
        return m_BreadCrumbBar.Path;
      }
      set
      {
        m_BreadCrumbBar.Path = value;
      }
    }

    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public ItemIdList AbsoluteItemIdList
    {
      get
      {
        return m_BreadCrumbBar.AbsoluteItemIdList;
      }
      set
      {
        m_BreadCrumbBar.AbsoluteItemIdList = value;
      }
    }

    /// <summary>
    /// Gets or sets the special folder.
    /// </summary>
    [Description("Gets or sets the special folder.")]
    [Category("ShellBrowser")]
    [DefaultValue(ShellFolder.Desktop)]
    public ShellFolder SpecialFolder
    {
      get
      {
        return m_BreadCrumbBar.SpecialFolder;
      }
      set
      {
        m_BreadCrumbBar.SpecialFolder = value;
      }
    }

    /// <summary>
    /// Gets or sets if breadcrumbs should be refreshed according to filesystem changes.
    /// </summary>
    [Description("Gets or sets if breadcrumbs should be refreshed according to filesystem changes.")]
    [Category("ShellBrowser")]
    [DefaultValue(true)]
    public bool AutomaticRefresh
    {
      get
      {
        return m_BreadCrumbBar.AutomaticRefresh;
      }
      set
      {
        m_BreadCrumbBar.AutomaticRefresh = value;
      }
    }

    /// <summary>
    /// Gets or sets the root breadcrumb.
    /// </summary>
    [Description("Gets or sets the root breadcrumb.")]
    [Category("ShellBrowser")]
    [DefaultValue(ShellFolder.Empty)]
    public ShellFolder RootedAt
    {
      get
      {
        // Derived from RootedAtFolderIdList: no root gives NotSpecial. The setter wraps the
        // special folder in a new ItemIdList.
        return RootedAtFolderIdList != null ? RootedAtFolderIdList.SpecialFolder : ShellFolder.NotSpecial;
      }
      set
      {
        m_BreadCrumbBar.RootedAt = new ItemIdList(value);
      }
    }

    /// <summary>
    /// Gets or sets the root breadcrumb.
    /// </summary>
    [Description("Gets or sets the root breadcrumb.")]
    [Browsable(false)]
    [DefaultValue(ShellFolder.Empty)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public ItemIdList RootedAtFolderIdList
    {
      get
      {
        return m_BreadCrumbBar.RootedAt;
      }
      set
      {
        m_BreadCrumbBar.RootedAt = value;
      }
    }

    /// <summary>
    /// Gets or sets the root breadcrumb.
    /// </summary>
    [Description("Gets or sets the root breadcrumb.")]
    [Category("ShellBrowser")]
    public string RootedAtFileSystemFolder
    {
      get
      {
        // Reads the root's DisplayPath, or an empty string when there is no root. The setter
        // builds an ItemIdList from the string and goes through RootedAtFolderIdList.
        return RootedAtFolderIdList != null ? RootedAtFolderIdList.DisplayPath : string.Empty;
      }
      set
      {
        RootedAtFolderIdList = new ItemIdList(value);
      }
    }

    /// <summary>
    /// Gets or sets if error messages should be shown.
    /// </summary>
    [Description("Gets or sets if error messages should be shown.")]
    [Category("ShellBrowser")]
    [DefaultValue(false)]
    public bool ShowErrorMessages
    {
      get
      {
        return m_BreadCrumbBar.ShowErrorMessages;
      }
      set
      {
        m_BreadCrumbBar.ShowErrorMessages = value;
      }
    }

    /// <summary>
    /// Determines if hidden items should be shown inside drop-down menus.
    /// </summary>
    [Description("Determines if hidden items should be shown in drop-down menus.")]
    [Category("ShellBrowser")]
    [DefaultValue(true)]
    public bool ShowHidden
    {
      get
      {
        return m_BreadCrumbBar.ShowHidden;
      }
      set
      {
        m_BreadCrumbBar.ShowHidden = value;
      }
    }

    /// <summary>
    /// Determines if control supports overflow.
    /// </summary>
    [Description("Determines if control supports overflow.")]
    [Category("ShellBrowser")]
    [DefaultValue(true)]
    public bool CanOverflow
    {
      get
      {
        return m_BreadCrumbBar.CanOverflow;
      }
      set
      {
        m_BreadCrumbBar.CanOverflow = value;
      }
    }

    /// <summary>
    /// Gets or sets the minimum button width if control is in overflow mode.
    /// </summary>
    [Description("Gets or sets the minimum button width if control is in overflow mode.")]
    [Category("ShellBrowser")]
    [Browsable(false)]
    [DefaultValue(70)]
    public int MinOverflowButtonWidth
    {
      get
      {
        // This overflow setting and the ones below are plain pass-throughs to the breadcrumb bar.
        return m_BreadCrumbBar.MinOverflowButtonWidth;
      }
      set
      {
        m_BreadCrumbBar.MinOverflowButtonWidth = value;
      }
    }

    /// <summary>
    /// Gets or sets the minimum number of buttons that should be shown when control is in overflow mode.
    /// </summary>
    [Description("Gets or sets the minimum number of buttons that should be shown when control is in overflow mode.")]
    [Category("ShellBrowser")]
    [Browsable(false)]
    [DefaultValue(2)]
    public int MinOverflowButtonCount
    {
      get
      {
        return m_BreadCrumbBar.MinOverflowButtonCount;
      }
      set
      {
        m_BreadCrumbBar.MinOverflowButtonCount = value;
      }
    }

    /// <summary>
    /// Gets or sets the minimum space between right side and last breadcrumb before overflow is started.
    /// </summary>
    [Description("Gets or sets the minimum space between right side and last breadcrumb before overflow is started.")]
    [Category("ShellBrowser")]
    [Browsable(false)]
    [DefaultValue(30)]
    public int OverflowThreshold
    {
      get
      {
        // Besides direct setting, ScaleControl rescales this value by the horizontal DPI factor.
        return m_BreadCrumbBar.OverflowThreshold;
      }
      set
      {
        m_BreadCrumbBar.OverflowThreshold = value;
      }
    }

    /// <summary>
    /// Gets or sets the number of items that should be displayed inside drop-down menu without vertical scrollbar.
    /// </summary>
    [Description("Gets or sets the number of items that should be displayed inside drop-down menu without vertical scrollbar.")]
    [Category("ShellBrowser")]
    [DefaultValue(18)]
    public int MaxDropDownCount
    {
      get
      {
        return m_BreadCrumbBar.MaxDropDownCount;
      }
      set
      {
        m_BreadCrumbBar.MaxDropDownCount = value;
      }
    }

    /// <summary>
    /// Gets or sets the current progress value.
    /// </summary>
    [Description("Gets or sets the current progress value.")]
    [Category("ShellBrowser")]
    [Browsable(false)]
    [DefaultValue(0)]
    public int Progress
    {
      get
      {
        // Progress and its bounds are plain pass-throughs to the breadcrumb bar.
        return m_BreadCrumbBar.Progress;
      }
      set
      {
        m_BreadCrumbBar.Progress = value;
      }
    }

    /// <summary>
    /// Gets or sets the minimum value of the progress bar.
    /// </summary>
    [Description("Gets or sets the minimum value of the progress bar.")]
    [Category("ShellBrowser")]
    [Browsable(false)]
    [DefaultValue(0)]
    public int ProgressMin
    {
      get
      {
        return m_BreadCrumbBar.ProgressMin;
      }
      set
      {
        m_BreadCrumbBar.ProgressMin = value;
      }
    }

    /// <summary>
    /// Gets or sets the maximum value of the progress bar.
    /// </summary>
    [Description("Gets or sets the maximum value of the progress bar.")]
    [Category("ShellBrowser")]
    [Browsable(false)]
    [DefaultValue(100)]
    public int ProgressMax
    {
      get
      {
        return m_BreadCrumbBar.ProgressMax;
      }
      set
      {
        m_BreadCrumbBar.ProgressMax = value;
      }
    }
    #endregion

    #region Sub Controls
    /// <summary>
    /// The current version of the ShellBrowser components.
    /// </summary>
    [Description("The current version of the ShellBrowser components.")]
    [Category("ShellBrowser")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public string Version
    {
      get
      {
        // Reports the library version from ShellBrowserBase rather than anything stored on this
        // control.
        return ShellBrowserBase.GetVersion();
      }
    }

    /// <summary>
    /// Exposes the child instance itself. Changes made on it directly, such as BackColor, are not
    /// synchronized with the other children.
    /// </summary>
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public ShellHistoryToolBar HistoryToolBar
    {
      get
      {
        return m_HistoryToolBar;
      }
    }

    /// <summary>
    /// The ShellBreadCrumbBar in the middle.
    /// </summary>
    [Description("The ShellBreadCrumbBar in the middle.")]
    [Category("ShellBrowser")]
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public ShellBreadCrumbBar BreadCrumbBar
    {
      get
      {
        return m_BreadCrumbBar;
      }
    }

    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public ShellSearchEdit SearchEdit
    {
      get
      {
        return m_SearchEdit;
      }
    }

    [Description("This property is true if the component is completely initialized.")]
    [Category("ShellBrowser")]
    [Browsable(false)]
    public bool IsInitialized
    {
      get
      {
        // Stays true after EndInit until BeginInit is called again.
        return m_IsInitialized;
      }
    }
    #endregion
  }
}
