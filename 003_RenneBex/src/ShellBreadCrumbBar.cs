/*
 * Builds a Windows Forms address bar that shows a shell location as breadcrumbs and switches to a
 * text editor for typing a path. A progress bar fills the control and holds an overlay panel. That
 * panel carries the breadcrumb strip and a drop-down button on the right, while an editable combo
 * box sits beside them, hidden until edit mode. Clicking the breadcrumb background, its icon or
 * the button calls SetEditMode(true), which hides the progress panel and shows the editor; losing
 * focus or pressing Escape leads back through SetEditMode(false). Most properties forward to the
 * breadcrumb strip, the editor or the progress bar. Location changes go to a connector and an
 * optional parent address bar.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace RenneBex
{
    /// <summary>
    /// The child chain is progress bar, then overlay, then breadcrumbs and button, with the editor
    /// a direct child of this control so it stays visible while the progress bar is hidden.
    /// </summary>
    [ToolboxItem(false)]
    public class ShellBreadCrumbBar : Control, IShellControl, IShellControlConnectorTarget, ISupportInitialize, ISupportInitializeNotification
    {
        #region Fields
        /// <summary>
        /// Docked to fill the control and parent of the overlay, so hiding it in edit mode also
        /// hides the breadcrumbs and the button.
        /// </summary>
        private readonly InvalidatingProgressBar panel;
        /// <summary>
        /// Overlay built over the progress bar; it hosts the breadcrumbs (fill) and the button
        /// (right).
        /// </summary>
        private readonly ProgressBarOverlay panel2;
        /// <summary>
        /// Holds the shown location, the root and most display settings that the public properties
        /// forward to.
        /// </summary>
        private readonly AddressBar breadCrumbs;
        /// <summary>
        /// A click on it enters edit mode and opens the editor's drop-down list.
        /// </summary>
        private readonly AddressToolBar button;
        /// <summary>
        /// Direct child placed after a left offset and hidden except in edit mode; once its handle
        /// exists, its height sets the height of the whole control.
        /// </summary>
        private readonly AddressComboBox editor;
        /// <summary>
        /// Set through ShellControlConnector; while null, NotifyPathSelected passes nothing on.
        /// </summary>
        private ShellControlConnector connector;
        /// <summary>
        /// Null when built with the parameterless constructor, and then path-selected and
        /// before-change notifications reach no one.
        /// </summary>
        private ShellAddressBar parent;
        /// <summary>
        /// Set by EndInit; NotifyPathSelected does nothing while it is false.
        /// </summary>
        private bool isInitialized;
        /// <summary>
        /// True while in edit mode; SetEditMode writes it and uses it to ignore a leave request
        /// when not editing.
        /// </summary>
        private bool isUpdating;
        #endregion

        #region Constructors
        /// <summary>
        /// Builds a bar with no parent address bar.
        /// </summary>
        public ShellBreadCrumbBar()
            : this(null)
        {
            return;
        }

        /// <summary>
        /// Builds the child controls and wires their events; pParent may be null.
        /// </summary>
        public ShellBreadCrumbBar(ShellAddressBar pParent)
        {
            parent = pParent;

            #region Set properties
            // Accessibility uses the control's Text, which the Text override takes from the
            // breadcrumbs.
            SetStyle(ControlStyles.UseTextForAccessibility, true);
            SetStyle(ControlStyles.UserPaint, false);
            Dock = DockStyle.Top;
            DoubleBuffered = true;
            #endregion

            #region Creating Sub Controls
            // Set before any child exists, so the OnFontChanged this raises finds breadCrumbs
            // still null; the null checks there cover that.
            Font = SystemFonts.IconTitleFont;

            // Creating progress panel.
            panel = new InvalidatingProgressBar();
            // Fill docking makes the progress bar, and through it the overlay and breadcrumbs,
            // cover the whole control.
            panel.Dock = DockStyle.Fill;
            Controls.Add(panel);

            // Creating layout panel.
            panel2 = new ProgressBarOverlay(panel);
            panel2.Dock = DockStyle.Fill;
            panel.Controls.Add(panel2);

            // Creating breadcrumbs.
            breadCrumbs = new AddressBar(this);
            breadCrumbs.Dock = DockStyle.Fill;
            // Clicking empty space or the location icon of the breadcrumbs both enter edit mode.
            breadCrumbs.AddBackgroundClickHandler(new EventHandler(BreadCrumbsBackgroundClicked));
            breadCrumbs.AddIconClickHandler(new EventHandler(BreadCrumbsIconClicked));
            breadCrumbs.AutoSize = false;
            panel2.Controls.Add(breadCrumbs);

            // Creating button.
            button = new AddressToolBar();
            button.Dock = DockStyle.Right;
            button.AutoSize = false;
            button.TabStop = false;
            button.AddButtonClickHandler(new EventHandler(ButtonClicked));
            // Added after the breadcrumbs, so it lies further back in z-order and is docked first,
            // taking the right edge before the fill-docked breadcrumbs take the rest.
            panel2.Controls.Add(button);

            // Creating editor.
            editor = new AddressComboBox(this);
            // Leaves a 20-pixel gap, scaled by DPIHelper, to the left of the editor; ScaleControl
            // recomputes it for the handle's DPI.
            editor.Left = DPIHelper.ScaledPixels(20);
            editor.Top = 0;
            // Stretches the editor to the right edge; with Width 200 and an offset of 20 the
            // editor is 180 wide. SetBoundsCore repeats this on every resize once the editor has a
            // handle.
            editor.Width = Width - editor.Left;
            editor.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            // Hidden until SetEditMode(true).
            editor.Visible = false;
            // Losing focus leaves edit mode; Escape is handled in EditorKeyDown.
            editor.LostFocus += new EventHandler(EditorLostFocus);
            editor.KeyDown += new KeyEventHandler(EditorKeyDown);
            Controls.Add(editor);
            #endregion

            // Goes through this class's TabStop, not the base one: the container itself leaves the
            // tab order and the breadcrumbs and editor become tab stops.
            TabStop = true;
        }
        #endregion

        #region Public Properties
        
        /// <summary>
        /// Gets or sets the displayed path.
        /// </summary>
        [CategoryAttribute("ShellBrowser"), DefaultValueAttribute(""), DescriptionAttribute("Gets or sets the displayed path.")]
        public string Path
        {
            // Reads the path of the shown item; the setter parses the string into a new ItemIdList
            // for the breadcrumbs.
            get { return breadCrumbs.RootedAtItem.Path; }
            set { breadCrumbs.RootedAtItem = new ItemIdList(value); }
        }
        
        /// <summary>
        /// Gets or sets the root breadcrumb.
        /// </summary>
        [CategoryAttribute("ShellBrowser"), DefaultValueAttribute(ShellFolder.Desktop), DescriptionAttribute("Gets or sets the root breadcrumb.")]
        public ItemIdList RootedAt
        {
            // The root limits where the breadcrumb chain starts, while AbsoluteItemIdList is the
            // location shown under it.
            get { return breadCrumbs.RootedAtLocation; }
            set { breadCrumbs.RootedAtLocation = value; }
        }
        
        /// <summary>
        /// Gets or sets the displayed location.
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ItemIdList AbsoluteItemIdList
        {
            get { return breadCrumbs.RootedAtItem; }
            set { breadCrumbs.RootedAtItem = value; }
        }
        
        /// <summary>
        /// Gets or sets the special folder.
        /// </summary>
        [CategoryAttribute("ShellBrowser"), DefaultValueAttribute(ShellFolder.Drives), DescriptionAttribute("Gets or sets the special folder.")]
        public ShellFolder SpecialFolder
        {
            get { return breadCrumbs.RootedAtItem.SpecialFolder; }
            // The setter replaces the shown location with the id list of the given special folder;
            // the getter reports the special folder of the shown item.
            set { breadCrumbs.RootedAtItem = ItemIdList.GetForSpecialFolder(value); }
        }
        
        /// <summary>
        /// Determines if hidden items should be shown in drop-down menus.
        /// </summary>
        [CategoryAttribute("ShellBrowser"), DefaultValueAttribute(true), DescriptionAttribute("Determines if hidden items should be shown in drop-down menus.")]
        public bool ShowHidden
        {
            get { return breadCrumbs.ShowHiddenItems; }
            set { breadCrumbs.ShowHiddenItems = value; }
        }
        
        /// <summary>
        /// Gets or sets if breadcrumbs should be refreshed according to filesystem changes.
        /// </summary>
        [CategoryAttribute("ShellBrowser"), DefaultValueAttribute(true), DescriptionAttribute("Gets or sets if breadcrumbs should be refreshed according to filesystem changes.")]
        public bool AutomaticRefresh
        {
            get { return breadCrumbs.AutoRefresh; }
            set { breadCrumbs.AutoRefresh = value; }
        }

        /// <summary>
        /// Gets or sets if error messages should be shown.
        /// </summary>
        [CategoryAttribute("ShellBrowser"), DefaultValueAttribute(false), DescriptionAttribute("Gets or sets if error messages should be shown.")]
        public bool ShowErrorMessages
        {
            get { return editor.GetSuppressSelection(); }
            set
            {
                editor.SetSuppressSelection(value);
                breadCrumbs.ShowErrorMessages = value;
            }
        }

        /// <summary>
        /// Gets or sets the number of items that should be displayed inside drop-down menu without vertical scrollbar.
        /// </summary>
        [CategoryAttribute("ShellBrowser"), DefaultValueAttribute(18), DescriptionAttribute("Gets or sets the number of items that should be displayed inside drop-down menu without vertical scrollbar.")]
        public int MaxDropDownCount
        {
            get { return breadCrumbs.MaxDropDownCount; }
            set { breadCrumbs.MaxDropDownCount = value; }
        }

        /// <summary>
        /// Determines if control supports overflow.
        /// </summary>
        [CategoryAttribute("ShellBrowser"), DefaultValueAttribute(true), DescriptionAttribute("Determines if control supports overflow.")]
        public bool CanOverflow
        {
            get { return breadCrumbs.CanOverflow; }
            set { breadCrumbs.CanOverflow = value; }
        }
        
        /// <summary>
        /// Gets or sets the minimum button width if control is in overflow mode.
        /// </summary>
        [CategoryAttribute("ShellBrowser"), DefaultValueAttribute(70), DescriptionAttribute("Gets or sets the minimum button width if control is in overflow mode.")]
        public int MinOverflowButtonWidth
        {
            get { return breadCrumbs.MinOverflowButtonWidth; }
            set { breadCrumbs.MinOverflowButtonWidth = value; }
        }

        /// <summary>
        /// Gets or sets the minimum number of buttons that should be shown when control is in overflow mode.
        /// </summary>
        [CategoryAttribute("ShellBrowser"), DefaultValueAttribute(2), DescriptionAttribute("Gets or sets the minimum number of buttons that should be shown when control is in overflow mode.")]
        public int MinOverflowButtonCount
        {
            get { return breadCrumbs.MinOverflowButtonCount; }
            set { breadCrumbs.MinOverflowButtonCount = value; }
        }

        /// <summary>
        /// Gets or sets the minimum space between right side and last breadcrumb before overflow is started.
        /// </summary>
        [CategoryAttribute("ShellBrowser"), DefaultValueAttribute(30), DescriptionAttribute("Gets or sets the minimum space between right side and last breadcrumb before overflow is started.")]
        public int OverflowThreshold
        {
            get { return breadCrumbs.OverflowThreshold; }
            set { breadCrumbs.OverflowThreshold = value; }
        }

        /// <summary>
        /// Determines if initialization of the control is completed.
        /// </summary>
        /// <value>
        /// Determines if initialization of the control is completed.
        /// </value>
        [BrowsableAttribute(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool IsInitialized
        {
            get { return isInitialized; }
        }
        
        /// <summary>
        /// Gets or sets the current progress value.
        /// </summary>
        [CategoryAttribute("ShellBrowser"), DefaultValueAttribute(0), DescriptionAttribute("Gets or sets the current progress value.")]
        public int Progress
        {
            // Progress, ProgressMin and ProgressMax go straight to the progress bar behind the
            // breadcrumbs.
            get { return panel.Value; }
            set { panel.Value = value; }
        }

        /// <summary>
        /// Gets or sets the minimum value of the progress bar.
        /// </summary>
        [CategoryAttribute("ShellBrowser"), DefaultValueAttribute(0), DescriptionAttribute("Gets or sets the minimum value of the progress bar.")]
        public int ProgressMin
        {
            get { return panel.Minimum; }
            set { panel.Minimum = value; }
        }

        /// <summary>
        /// Gets or sets the maximum value of the progress bar.
        /// </summary>
        [CategoryAttribute("ShellBrowser"), DefaultValueAttribute(100), DescriptionAttribute("Gets or sets the maximum value of the progress bar.")]
        public int ProgressMax
        {
            get { return panel.Maximum; }
            set { panel.Maximum = value; }
        }

        /// <summary>
        /// Gets the tab index.
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public int TabIndex
        {
            // Read-only here; changes go through the base property.
            get { return base.TabIndex; }
        }

        /// <summary>
        /// Gets or sets if the control should be accessible via pressing tab key.
        /// </summary>
        public bool TabStop
        {
            get { return breadCrumbs.TabStop; }
            set
            {
                // The container never takes focus by Tab; the value goes to both children, and the
                // getter reports the breadcrumbs' setting.
                base.TabStop = false;
                breadCrumbs.TabStop = value;
                editor.TabStop = value;
            }
        }

        /// <summary>
        /// Connects this control to a ShellControlConnector component, which allows to synchronize several shell controls.
        /// </summary>
        [CategoryAttribute("ShellBrowser"), BrowsableAttribute(false), DefaultValueAttribute(null), Description("Connects this control to a ShellControlConnector component, which allows to synchronize several shell controls.")]
        public ShellControlConnector ShellControlConnector
        {
            get { return connector; }
            set
            {
                // Detaches from the old connector before attaching to the new one, so this control
                // is registered with at most one connector. Assigning the same connector again
                // deregisters and re-registers it, and null only detaches.
                if ((connector != null))
                {
                    connector.DeregisterShellControl(this);
                }

                connector = value;

                if (connector != null)
                {
                    connector.RegisterShellControl(this);
                }
            }
        }
        #endregion

        #region Properties that shouldn't be editable.
        /// <summary>
        /// ForeColor, BackgroundImage and BackgroundImageLayout are hidden from the designer and
        /// its serialization; their setters stay the base ones.
        /// </summary>
        [BrowsableAttribute(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override Color ForeColor
        {
            get { return base.ForeColor; }
        }

        [BrowsableAttribute(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override Image BackgroundImage
        {
            get { return base.BackgroundImage; }
        }

        [BrowsableAttribute(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override ImageLayout BackgroundImageLayout
        {
            get { return base.BackgroundImageLayout; }
        }

        /// <summary>
        /// IME mode belongs to the editor, the only text input here.
        /// </summary>
        public System.Windows.Forms.ImeMode ImeMode
        {
            get { return editor.ImeMode; }
            set { editor.ImeMode = value; }
        }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override System.Windows.Forms.RightToLeft RightToLeft
        {
            get { return base.RightToLeft; }
            set { base.RightToLeft = value; }
        }

        [BrowsableAttribute(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override string Text
        {
            // Text comes from the breadcrumbs, and values assigned to it have no effect.
            get { return breadCrumbs.Text; }
            set
            {
                return;
            }
        }

        public override Color BackColor
        {
            get { return base.BackColor; }
            set
            {
                // Keeps the editor's background equal to the control's.
                base.BackColor = value;
                editor.BackColor = value;
            }
        }
        #endregion

        #region Controls
        /// <summary>
        /// Gets the combo box used to edit the path.
        /// </summary>
        public CustomFolderComboBox Editor
        {
            // Exposed as the base combo-box type.
            get { return editor; }
        }
        #endregion

        #region Control methods
        protected override Size DefaultSize
        {
            // 200 wide and 24 pixels high after scaling; once the editor has a handle,
            // SetBoundsCore replaces the height with the editor's.
            get { return new Size(200, CommonHelpFunctions.ScaledPixels(24)); }
        }
        #endregion

        #region Control Overrides
        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);

            // The button width is the system vertical scroll bar width unscaled for this handle's
            // DPI, and its height is the breadcrumb button height scaled; reading the DPI needs
            // the handle, which exists only from here.
            button.ButtonSize = new Size(DPIHelper.UnscaledPixels(SystemInformation.VerticalScrollBarWidth, DPIHelper.GetCurrentDPI(Handle)), CommonHelpFunctions.ScaledPixels(breadCrumbs.ButtonSize.Height));
            button.Width = button.ButtonSize.Width;
        }

        protected override void SetBoundsCore(int x, int y, int width, int height, BoundsSpecified specified)
        {
            // With an editor handle, the control is as tall as the editor whatever height was
            // asked for.
            if (editor != null && editor.IsHandleCreated)
            {
                height = editor.Height;
            }
            
            base.SetBoundsCore(x, y, width, height, specified);

            if (editor != null && editor.IsHandleCreated)
            {
                // Align the combobox.
                editor.Top = 0;
                // Keeps the editor running from its left offset to the right edge at the new
                // width.
                editor.Width = Width - editor.Left;
            }
        }

        protected override void ScaleControl(SizeF factor, BoundsSpecified specified)
        {
            // A factor of 1 in both directions changes nothing, so base scaling and the editor and
            // button adjustments are skipped.
            if (factor.Width == 1 && factor.Height == 1)
            {
                // Scaling is not needed.
                return;
            }

            base.ScaleControl(factor, specified);

            // Recomputes the left offset for the DPI of this control's handle instead of scaling
            // the old value.
            editor.Left = DPIHelper.ScaledPixels(20, Handle);

            if (button != null)
            {
                // Scales the button with the same factor and keeps ButtonHeight equal to the new
                // size's height.
                button.ButtonSize = button.ButtonSize.Scale(factor);
                button.ButtonHeight = button.ButtonSize.Height;
            }
        }

        protected override void OnCreateControl()
        {
            // Controls created without BeginInit and EndInit are marked initialized here, so
            // NotifyPathSelected can reach the connector.
            if (!IsInitialized)
            {
                EndInit();
            }

            base.OnCreateControl();

            // Ensure that editor is initialized.
            editor.HandleNeeded();
            editor.Font = Font;
            
            // Runs after the editor has its font, so it copies the height the editor has with that
            // font.
            SyncLayout();
        }

        protected override void OnFontChanged(EventArgs e)
        {
            base.OnFontChanged(e);

            // breadCrumbs is still null during the constructor's Font assignment.
            if (breadCrumbs != null)
            {
                breadCrumbs.Font = Font;
            }

            // The editor gets the font only once its handle exists; before that, OnCreateControl
            // sets it.
            if (editor != null && editor.IsHandleCreated)
            {
                editor.Font = Font;
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Makes the control, the button and the button size as tall as the editor, then queues a
        /// layout pass; it needs this control's handle because BeginInvoke does.
        /// </summary>
        internal void SyncLayout()
        {
            if (IsHandleCreated && editor != null)
            {
                Height = editor.Height;
                button.Height = editor.Height;
                button.ButtonSize = new Size(button.ButtonSize.Width, button.Height);
                button.Width = button.ButtonSize.Width;

                // Layout runs later on the UI thread, after the current message is handled, not
                // inside the size change.
                BeginInvoke(new Action(PerformLayoutDeferred));
            }
        }

        private void PerformLayoutDeferred()
        {
            PerformLayout();
        }

        /// <summary>
        /// Give focus to editor window ready for user edit.
        /// </summary>
        private void ShowEditor()
        {
            // Focuses the editor, loads it with the shown item's display path and selects all of
            // it, so typing replaces the path.
            editor.Focus();
            editor.Select();
            editor.Text = breadCrumbs.RootedAtItem.DisplayPath;
            editor.SelectAll();
        }

        /// <summary>
        /// Passes the current location to the connected controls and notifies the parent.
        /// </summary>
        internal void NotifyPathSelected()
        {
            // Does nothing before EndInit has run or without a connector.
            if (IsInitialized && connector != null)
            {
                // Passes the location on only if the connector has no folder or its folder differs
                // by description; repeating the same location reaches neither the connector nor
                // the parent.
                if (connector.GetCurrentFolderIdList() == null || !connector.GetCurrentFolderIdList().Equals(AbsoluteItemIdList, ItemIdListComparison.Description))
                {
                    connector.PathChanged(this, AbsoluteItemIdList);

                    if (parent != null)
                    {
                        // The parent hears of the selection only after the connector has the new
                        // path.
                        parent.OnPathSelected();
                    }
                }
            }
        }
        #endregion

        #region Button events
        void BreadCrumbsBackgroundClicked(object sender, EventArgs e)
        {
            SetEditMode(true);
        }

        void BreadCrumbsIconClicked(object sender, EventArgs e)
        {
            SetEditMode(true);
        }

        void ButtonClicked(object sender, EventArgs e)
        {
            // Opens the editor's list right after edit mode is entered.
            SetEditMode(true);
            editor.DroppedDown = true;
        }

        private void EditorLostFocus(object sender, EventArgs e)
        {
            SetEditMode(false);
        }

        private void EditorKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                case Keys.Escape:
                    // The first Escape after typing puts the shown path back into the editor; a
                    // second Escape, with the text now equal, leaves edit mode.
                    if (editor.Text == breadCrumbs.RootedAtItem.DisplayPath)
                    {
                        SetEditMode(false);
                    }
                    else
                    {
                        ShowEditor();
                    }
                    break;
            }
        }
        #endregion

        #region Edit mode
        internal bool IsUpdating()
        {
            return isUpdating;
        }

        /// <summary>
        /// Only writes the flag; showing and hiding the editor is done by SetEditMode.
        /// </summary>
        internal void SetUpdating(bool updating)
        {
            isUpdating = updating;
        }

        internal void SetEditMode(bool editing)
        {
            // Read before the editor is hidden, which takes its focus away.
            bool wasFocused = editor.Focused;

            // Leaving when not in edit mode does nothing and raises no event; entering always
            // runs, even if already editing, and raises EditModeEnter again.
            if (!IsUpdating() && !editing)
            {
                return;
            }

            SetUpdating(editing);

            // Repaints the breadcrumbs at once, before the panels swap.
            breadCrumbs.Invalidate(); // Ensure that breadcrumbs look ok.
            breadCrumbs.Update();
            // Afterwards exactly one of editor and progress panel is visible.
            editor.Visible = editing;
            panel.Visible = !editing;

            if (editing)
            {
                ShowEditor();

                if (EditModeEnter != null)
                {
                    EditModeEnter(this, new EventArgs());
                }
            }
            else
            {
                // Focus returns to the breadcrumbs only if the editor had it, so a control that
                // took focus by a click keeps it.
                if (wasFocused)
                {
                    breadCrumbs.Select(); // Go back to breadcrumbs.
                }

                if (EditModeLeave != null)
                {
                    EditModeLeave(this, new EventArgs());
                }
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Refreshes the breadcrumbs according to the given refresh level.
        /// </summary>
        /// <param name="pLevel">The refresh level.</param>
        public void Refresh(RefreshLevel pLevel)
        {
            // Full and Smart both end in RefreshBreadCrumbs; any other level does nothing.
            switch (pLevel)
            {
                case RefreshLevel.Full:
                    FullRefresh();
                    break;

                case RefreshLevel.Smart:
                    SmartRefresh();
                    break;
            }
        }

        /// <summary>
        /// Does the same as <see cref="Refresh(RefreshLevel)"/>.
        /// </summary>
        /// <param name="pLevel">The refresh level.</param>
        /// <param name="pItemIdList">ItemIdList is ignored in this control.</param>
        public void Refresh(RefreshLevel pLevel, ItemIdList pItemIdList)
        {
            // The item list is not used.
            Refresh(pLevel);
        }

        /// <summary>
        /// Refreshes all files and folders that are currently displayed.
        /// </summary>
        public void FullRefresh()
        {
            breadCrumbs.RefreshBreadCrumbs();
        }

        /// <summary>
        /// Refreshes all files and folders that are currently displayed.
        /// </summary>
        public void SmartRefresh()
        {
            FullRefresh();
        }

        /// <summary>
        /// Navigates one level towards the root or parent of the current location.
        /// </summary>
        /// <returns>true if it is possible to go up in the current hierarchy, otherwise false.</returns>
        /// <remarks>Not supported by this control.</remarks>
        public bool GoUp()
        {
            // Always false; this control does not navigate upward.
            return false;
        }

        public void FolderChanged(ItemIdList p_ItemIdList)
        {
            // Closes any open editor before the breadcrumbs show the new location pushed in from
            // outside.
            SetEditMode(false);
            breadCrumbs.RootedAtItem = p_ItemIdList;
        }

        /// <summary>
        /// Notifies the breadcrumb bar about a selection change.
        /// </summary>
        /// <param name="p_ItemIdList">The current location.</param>
        public void SelectedFileChange(ItemIdList p_ItemIdList)
        {
            // Selection changes do not affect this control.
            return;
        }
        #endregion

        #region ISupportInitialize Members
        public void BeginInit()
        {
            // Nothing is deferred; EndInit does all the work.
            return;
        }

        public void EndInit()
        {
            // Each call sets the flag and raises Initialized again; OnCreateControl calls it only
            // while the flag is still false.
            isInitialized = true;

            if (Initialized != null)
            {
                Initialized(this, new EventArgs());
            }
        }
        #endregion

        #region Path change confirmation
        protected virtual void OnBeforePathChange(PathChangeCancelEventArgs e)
        {
            // Without a parent no handler sees the change, so it goes ahead.
            if (parent != null)
            {
                parent.OnBeforePathChange(e);
            }
        }

        internal bool ConfirmPathChange(ItemIdList itemIdList)
        {
            PathChangeCancelEventArgs args = new PathChangeCancelEventArgs(itemIdList);
            OnBeforePathChange(args);
            // True unless a handler set Cancel.
            return !args.Cancel;
        }
        #endregion

        #region Raised events
        /// <summary>
        /// Occurs when initialization of the component is completed.
        /// </summary>
        [Category("ShellBrowser"), Description("This Event occurs when initialization of the component is completed.")]
        public event EventHandler Initialized;

        /// <summary>
        /// Occurs if edit mode is entered.
        /// </summary>
        [Category("ShellBrowser"), Description("Occurs if edit mode is entered.")]
        public event EventHandler EditModeEnter;

        /// <summary>
        /// Occurs if edit mode is left.
        /// </summary>
        [Category("ShellBrowser"), Description("Occurs if edit mode is left.")]
        public event EventHandler EditModeLeave;
        #endregion

        #region Raised Events
        /// <summary>
        /// Occurs when the displayed location has changed.
        /// </summary>
        [Category("ShellBrowser"), DescriptionAttribute("Occurs if AbsoluteItemIdList has changed.")]
        public event EventHandler PathChanged
        {
            // Handlers are stored on the breadcrumb strip, which raises the event; this control
            // never raises it itself.
            add
            {
                breadCrumbs.PathChanged += value;
            }
            remove
            {
                breadCrumbs.PathChanged -= value;
            }
        }
        #endregion

        #region public events
        /// <summary>
        /// These events pass through to the base events and are kept out of the designer and editor
        /// member lists.
        /// </summary>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public new event EventHandler ForeColorChanged
        {
            add { base.ForeColorChanged += value; }
            remove { base.ForeColorChanged -= value; }
        }

        /// <summary>
        /// Taken from the editor, matching the ImeMode property.
        /// </summary>
        public new event EventHandler ImeModeChanged
        {
            add { editor.ImeModeChanged += value; }
            remove { editor.ImeModeChanged -= value; }
        }

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public new event EventHandler TextChanged
        {
            add { base.TextChanged += value; }
            remove { base.TextChanged -= value; }
        }

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public new event EventHandler BackgroundImageChanged
        {
            add { base.BackgroundImageChanged += value; }
            remove { base.BackgroundImageChanged -= value; }
        }

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public new event EventHandler BackgroundImageLayoutChanged
        {
            add { base.BackgroundImageLayoutChanged += value; }
            remove { base.BackgroundImageLayoutChanged -= value; }
        }

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public new event EventHandler TabIndexChanged
        {
            add { base.TabIndexChanged += value; }
            remove { base.TabIndexChanged -= value; }
        }
        
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public new event EventHandler RightToLeftChanged
        {
            add { base.RightToLeftChanged += value; }
            remove { base.RightToLeftChanged -= value; }
        }

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public new event PaintEventHandler Paint
        {
            add { base.Paint += value; }
            remove { base.Paint -= value; }
        }
        #endregion
    }
}
