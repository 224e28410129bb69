using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace RenneBex
{
	/// <summary>This ToolBar mimics the one used in the Windows Explorer. It allows to modify the current selected Folder without showing a specific ShellDialog.</summary>
	[ToolboxItem(true), Description("ToolBar known from the Windows Explorer to control history of visited folders.")]
	[ToolboxBitmap(typeof(ModuleRoot), "RenneBex.Resources.ShellHistoryToolStrip.png")]
	public class ShellHistoryToolBar : CustomToolBar, IShellControl, IShellControlConnectorTarget, ISupportInitialize, ISupportInitializeNotification
	{
		#region Used Enumerations

		internal enum ArrowDirection { Left = 1, Right = 2, Down = 3 }
		/// <summary>
		/// The enum values are passed to TextBackgroundPainter as theme part and state numbers.
		/// </summary>
		internal enum ColorVariant { Standard = 1, Sky = 2, Blue = 3, Inactive = 4 }

		#endregion

		// constants
		const string SHELLTOOLBAR = "NAVIGATION";  // identifier for themes, do not localize!
		const string FONTSYMBOL = "Segoe UI Symbol";
		const string FONTARIAL = "Arial";
		// fields
		private readonly TextBackgroundPainter _capVisualStyleBackNormal = new TextBackgroundPainter(SHELLTOOLBAR, (int)ArrowDirection.Left, (int)ColorVariant.Standard, GetBackArrowSymbol(), SystemColors.MenuText);
		private readonly TextBackgroundPainter _capVisualStyleBackHot = new TextBackgroundPainter(SHELLTOOLBAR, (int)ArrowDirection.Left, (int)ColorVariant.Sky, GetBackArrowSymbol(), Color.DeepSkyBlue);
		private readonly TextBackgroundPainter _capVisualStyleBackPressed = new TextBackgroundPainter(SHELLTOOLBAR, (int)ArrowDirection.Left, (int)ColorVariant.Blue, GetBackArrowSymbol(), Color.Blue);
		private readonly TextBackgroundPainter _capVisualStyleBackDisabled = new TextBackgroundPainter(SHELLTOOLBAR, (int)ArrowDirection.Left, (int)ColorVariant.Inactive, GetBackArrowSymbol(), SystemColors.InactiveCaption);
		private readonly TextBackgroundPainter _capVisualStyleForwardNormal = new TextBackgroundPainter(SHELLTOOLBAR, (int)ArrowDirection.Right, (int)ColorVariant.Standard, GetForwardArrowSymbol(), SystemColors.MenuText);
		private readonly TextBackgroundPainter _capVisualStyleForwardHot = new TextBackgroundPainter(SHELLTOOLBAR, (int)ArrowDirection.Right, (int)ColorVariant.Sky, GetForwardArrowSymbol(), Color.DeepSkyBlue);
		private readonly TextBackgroundPainter _capVisualStyleForwardPressed = new TextBackgroundPainter(SHELLTOOLBAR, (int)ArrowDirection.Right, (int)ColorVariant.Blue, GetForwardArrowSymbol(), Color.Blue);
		private readonly TextBackgroundPainter _capVisualStyleForwardDisabled = new TextBackgroundPainter(SHELLTOOLBAR, (int)ArrowDirection.Right, (int)ColorVariant.Inactive, GetForwardArrowSymbol(), SystemColors.InactiveCaption);
		private readonly TextBackgroundPainter _capVisualStyleOpenNormal = new TextBackgroundPainter(SHELLTOOLBAR, (int)ArrowDirection.Down, (int)ColorVariant.Standard, GetDropDownArrowSymbol(), SystemColors.MenuText);
		private readonly TextBackgroundPainter _capVisualStyleOpenHot = new TextBackgroundPainter(SHELLTOOLBAR, (int)ArrowDirection.Down, (int)ColorVariant.Sky, GetDropDownArrowSymbol(), Color.DeepSkyBlue);
		private readonly TextBackgroundPainter _capVisualStyleOpenPressed = new TextBackgroundPainter(SHELLTOOLBAR, (int)ArrowDirection.Down, (int)ColorVariant.Blue, GetDropDownArrowSymbol(), Color.Blue);
		private readonly TextBackgroundPainter _capVisualStyleOpenDisabled = new TextBackgroundPainter(SHELLTOOLBAR, (int)ArrowDirection.Down, (int)ColorVariant.Inactive, GetDropDownArrowSymbol(), SystemColors.InactiveCaption);
		private readonly string _capResBack = NativeResources.GetResourceString(49856, "shell32.dll", "");
		private readonly string _capResForward = NativeResources.GetResourceString(49857, "shell32.dll", "");
		private readonly string _capResUp = NativeResources.GetResourceString(14342, "ExplorerFrame.dll", "");
		private ShellControlConnector _shellControlConnector;
		private bool _isInitialized;
		private readonly ContextMenuStrip _shellContextMenu;
		private Font _arrowFont;
		private bool _canLoadLazy;

		#region Arrow Symbols

		/// <summary>Symbol of the backward arrow, depending on the availability of visual styles</summary>
		private static string GetBackArrowSymbol()
		{
			// The visual-style glyphs need the symbol font chosen in CreateArrowFounts; without
			// visual styles, plain triangles drawn in Arial are used.
			return ThemeRenderer.AreVisualStylesSupported() ? "\xE27F" : "◄";
		}

		/// <summary>Symbol of the forward arrow, depending on the availability of visual styles</summary>
		private static string GetForwardArrowSymbol()
		{
			return ThemeRenderer.AreVisualStylesSupported() ? "\xE27E" : "►";
		}

		/// <summary>Symbol of the dropdown arrow, depending on the availability of visual styles</summary>
		private static string GetDropDownArrowSymbol()
		{
			return ThemeRenderer.AreVisualStylesSupported() ? "\xE0E5" : "▼";
		}

		/// <summary>Symbol of the up arrow, depending on the availability of visual styles</summary>
		private static string GetUpArrowSymbol()
		{
			return ThemeRenderer.AreVisualStylesSupported() ? "\xE084" : "▲";
		}

		#endregion

		#region Construction

		/// <summary>CTOR</summary>
		/// <param name="canLoadLazy">if true the default size is scaled to the current dpi setting</param>
		internal ShellHistoryToolBar(bool canLoadLazy)
		{
			// set styles
			SetStyle(ControlStyles.FixedHeight, true);
			Appearance  = ToolBarAppearance.Flat;
			Divider = false;  // no divider below buttons
			DoubleBuffered = true;
			Wrappable = false;

			// creates contextmenu for History-dropdown 
			_shellContextMenu = new ContextMenuStrip();

			_canLoadLazy = canLoadLazy;

			// The arrow font has to exist before the handle is created, because OnHandleCreated
			// assigns it to Font.
			CreateArrowFounts();

			// add the working buttons
			AddWorkingButtons();

			// ButtonHeight is set after the buttons are added, then the width is set from the
			// button count so no button is cut off: four buttons gives four times the button
			// width.
			ButtonHeight = 28;
			Padding = new Size(0,0);
			Margin = new Padding(0);
			Width = Buttons.Count * ButtonSize.Width; // be sure that buttons are not cutted
		}

		/// <summary>CTOR for designer</summary>
		public ShellHistoryToolBar() : this(false) { }

		/// <summary>Dispose everything</summary>
		/// <param name="disposing">True if we are in the process of disposing managed objects</param>
		protected override void Dispose(bool disposing)
		{
			// The arrow font and context menu belong to this control, so they are disposed here on
			// every call, not only when disposing is true.
			if (_arrowFont != null)
				_arrowFont.Dispose();
			if (_shellContextMenu != null)
				_shellContextMenu.Dispose();

			base.Dispose(disposing);
		}

		/// <summary>Recalculate font-size to support high-dpi resolutions</summary>
		protected override void ScaleControl(SizeF factor, BoundsSpecified specified)
		{
			base.ScaleControl(factor, specified);
			// A factor of exactly 1 means no rescaling is needed, so the font and height stay as
			// they are.
			if (factor.Width == 1)
				return;

			// The arrow font is recreated at the scaled size because the font object is used as is
			// and is not changed in place.
			Font oldFont = _arrowFont;
			_arrowFont = new Font(oldFont.FontFamily, oldFont.Size * factor.Width, oldFont.Style, oldFont.Unit, oldFont.GdiCharSet, oldFont.GdiVerticalFont);
			
			// ButtonHeight is scaled with the vertical factor: 28 at a factor of 1.5 gives 42.
			ButtonHeight = (int)(ButtonHeight * factor.Height);
		}

		/// <summary>Allocate Font for drawing the ArrowButtons</summary>
		private void CreateArrowFounts()
		{
			// The font is created in the constructor and again in OnCreateControl; this guard
			// makes sure only one instance is ever allocated.
			if (_arrowFont != null)
				return;  // already done

			// create font for arrows
			string fontName = ThemeRenderer.AreVisualStylesSupported() ? FONTSYMBOL : FONTARIAL;
			// 16 pixels is the unscaled glyph size; ScaleControl later multiplies it by the dpi
			// factor.
			_arrowFont = new Font(fontName, 16, GraphicsUnit.Pixel);
		}
		
		/// <summary>Create ArrowFonts</summary>
		protected override void OnCreateControl()
		{
			base.OnCreateControl();

			CreateArrowFounts();
		}

		/// <summary>Add the basic ToolBarButtons. Backward-, Forward-, DropDown- and (from Windows 8 on) BrowseUpButton</summary>
		private void AddWorkingButtons()
		{
			ToolBarButtonItem navigateBackwardBtn = new ToolBarButtonItem(this)
			{
				Enabled = false
			};
			Buttons.Add(navigateBackwardBtn);

			ToolBarButtonItem navigateForwardBtn = new ToolBarButtonItem(this)
			{
				Enabled = false
			};
			Buttons.Add(navigateForwardBtn);

			ToolBarButtonItem historyButton = new ToolBarButtonItem(this)
			{
				ToolTipText = NativeResources.GetResourceString(14337, "ExplorerFrame.dll", ""),
				Enabled = false
			};
			Buttons.Add(historyButton);

			if (ShellBrowserBase.IsWindows8OrLater)
			{ // the browse up button is only shown from Windows 8 on
				ToolBarButtonItem specialBtn = new ToolBarButtonItem(this)
				{
					Enabled = false
				};
				Buttons.Add(specialBtn);
			}
		}

		/// <summary>Set font in ToolBarArrowButtons to new created arrowFont</summary>
		protected override void OnHandleCreated(EventArgs e)
		{
			base.OnHandleCreated(e);
			// The toolbar font is set to the arrow font so the glyphs measure and lay out at the
			// arrow size; the font has to exist before the handle is created.
			Font = _arrowFont; // font above needed to be allocated!
		}
		#endregion

		#region ToolBar looks + behaviour

		// Customdraw
		protected override void OnCustomDrawButton(DrawToolBarButtonEventArgs e)
		{
			base.OnCustomDrawButton(e);

			if (e.Stage == CustomDrawStage.ItemPrePaint)
			{
				// If the framework has already cleared DrawDefault, another handler has taken over
				// painting this button, so nothing is drawn here.
				if (!e.DrawDefault)
					return; // Only draw, if it is not changed by the Framework

				e.DrawDefault = false; // We want to do it ourselfs

				// A button with Enabled false is painted disabled even when the draw state reports
				// something else.
				if (e.State == CustomDrawState.Disabled || !e.Button.Enabled)
				{
					// Buttons are identified by position: 0 back, 1 forward, 2 history drop-down,
					// 3 browse up. AddWorkingButtons adds them in this order, and OnButtonClick
					// and FolderChanged depend on it as well.
					switch (Buttons.IndexOf(e.Button))
					{
						case 0:
							_capVisualStyleBackDisabled.DrawThemed(e.Graphics, e.Rectangle, Handle);
							break;
						case 1:
							_capVisualStyleForwardDisabled.DrawThemed(e.Graphics, e.Rectangle, Handle);
							break;
						case 2:
							_capVisualStyleOpenDisabled.DrawThemed(e.Graphics, e.Rectangle, Handle);
							break;
						case 3:
							// The up button has no themed painter; its glyph is drawn as text
							// shifted up 2 pixels, and DrawDefault is set back to true so the
							// toolbar still paints its default frame around it.
							TextRenderer.DrawText(e.Graphics, GetUpArrowSymbol(), _arrowFont,
								new Rectangle(new Point(e.Rectangle.X, e.Rectangle.Y - 2), e.Rectangle.Size), Color.LightGray);
							e.DrawDefault = true;
							break;
					}
				}
				else
				{
					// The pressed state is checked before the hot state so a pressed button under
					// the mouse shows the pressed colour.
					if ((e.Button as ToolBarButtonItem).IsPressed())
					{   // button is pressed
						switch (Buttons.IndexOf(e.Button))
						{
							case 0:
								_capVisualStyleBackPressed.DrawThemed(e.Graphics, e.Rectangle, Handle);
								break;
							case 1:
								_capVisualStyleForwardPressed.DrawThemed(e.Graphics, e.Rectangle, Handle);
								break;
							case 2:
								_capVisualStyleOpenPressed.DrawThemed(e.Graphics, e.Rectangle, Handle);
								break;
							case 3:
								TextRenderer.DrawText(e.Graphics, GetUpArrowSymbol(), _arrowFont,
									new Rectangle(new Point(e.Rectangle.X, e.Rectangle.Y - 2), e.Rectangle.Size), Color.Gray);
								e.DrawDefault = true;
								break;
						}
					}
					else if (e.State == CustomDrawState.Selected || e.State == CustomDrawState.Focus || e.State == CustomDrawState.Hot)
					{   // mouse is over a button OR button has focus eg. we are in the dropdown menu
						switch (Buttons.IndexOf(e.Button))
						{
							case 0:
								_capVisualStyleBackHot.DrawThemed(e.Graphics, e.Rectangle, Handle);
								break;
							case 1:
								_capVisualStyleForwardHot.DrawThemed(e.Graphics, e.Rectangle, Handle);
								break;
							case 2:
								_capVisualStyleOpenHot.DrawThemed(e.Graphics, e.Rectangle, Handle);
								break;
							case 3:
								TextRenderer.DrawText(e.Graphics, GetUpArrowSymbol(), _arrowFont,
									new Rectangle(new Point(e.Rectangle.X, e.Rectangle.Y - 2), e.Rectangle.Size), Color.Gray);
								e.DrawDefault = true;
								break;
						}
					}
					else
					{   // default styled button
						switch (Buttons.IndexOf(e.Button))
						{
							case 0:
								_capVisualStyleBackNormal.DrawThemed(e.Graphics, e.Rectangle, Handle);
								break;
							case 1:
								_capVisualStyleForwardNormal.DrawThemed(e.Graphics, e.Rectangle, Handle);
								break;
							case 2:
								_capVisualStyleOpenNormal.DrawThemed(e.Graphics, e.Rectangle, Handle);
								break;
							case 3:
								TextRenderer.DrawText(e.Graphics, GetUpArrowSymbol(), _arrowFont,
									new Rectangle(new Point(e.Rectangle.X, e.Rectangle.Y - 2), e.Rectangle.Size), Color.Gray);
								e.DrawDefault = true;
								break;
						}
					}
				}
			}
		}

		protected override void OnButtonClick(ToolBarButtonClickEventArgs e)
		{
			base.OnButtonClick(e);

			switch (Buttons.IndexOf(e.Button))
			{
				case 0:
					MoveBackward();
					break;
				case 1:
					MoveForward();
					break;
				case 2:
					ShowDropDown();
					break;
				case 3:
					MoveUpward();
					break;
			}
		}
		#endregion

		#region IShellControl-Members

		public void Refresh(RefreshLevel pLevel)
		{
			; // do nothing
		}

		public void Refresh(RefreshLevel pLevel, ItemIdList pItemIdList)
		{
			; // do nothing
		}

		public void FullRefresh()
		{
			; // do nothing
		}

		public void SmartRefresh()
		{
			; // do nothing
		}

		public bool GoUp()
		{
			return false;
		}

		/// <summary>Update ToolBar on change of selected folder</summary>
		/// <param name="p_ItemIdList"></param>
		public void FolderChanged(ItemIdList p_ItemIdList)
		{
			// update Enabled states of navigate buttons
			Buttons[0].Enabled = ShellControlConnector.IsMovePossible(-1);
			Buttons[1].Enabled = ShellControlConnector.IsMovePossible(+1);
			// The drop-down only makes sense with at least two history entries to choose between.
			Buttons[2].Enabled = (ShellControlConnector.HistoryCount > 1);  // button list dropdown
			// Button 3 exists only from Windows 8 on, so every access to it must check the button
			// count first.
			if (Buttons.Count > 3)
				Buttons[3].Enabled = (p_ItemIdList.Count > 0);  // button browse up (we are not on a desktop)

			// Update Tooltips from buttons
			Buttons[0].ToolTipText = (Buttons[0].Enabled)
				? _capResBack.Replace("%s", ShellControlConnector.GetCaptionForHistoryElement(ShellControlConnector.HistoryCursor - 1))
				: string.Empty;
			// The tooltip shows the caption of the folder one step away, put in place of the "%s"
			// placeholder of the native resource string.
			Buttons[1].ToolTipText = (Buttons[1].Enabled)
				? _capResForward.Replace("%s", ShellControlConnector.GetCaptionForHistoryElement(ShellControlConnector.HistoryCursor + 1))
				: string.Empty;
			if (Buttons.Count > 3)
				Buttons[3].ToolTipText = (Buttons[3].Enabled)
					? _capResUp.Replace("%s", p_ItemIdList.Parent.Caption)
					: string.Empty;
		}

		/// <summary>not concerned</summary>
		/// <param name="p_ItemIdList"></param>
		public void SelectedFileChange(ItemIdList p_ItemIdList)
		{
			; // do nothing
		}

		/// <summary>
		/// IShellControl-Initializer
		/// </summary>
		public void BeginInit()
		{
			_isInitialized = false;
		}

		/// <summary>
		/// IShellControl-Initializer
		/// </summary>
		public void EndInit()
		{
			_isInitialized = true;
			// A control that finishes initialization after a sibling has already picked a folder
			// brings its buttons up to date straight away.
			if (ShellControlConnector != null && ShellControlConnector.GetCurrentFolderIdList() != null)
			{
				// Welcome sibling control -> update yourself to be in sync!
				FolderChanged(ShellControlConnector.GetCurrentFolderIdList());
			}
			if (Initialized != null)
				Initialized(this, new EventArgs());
		}
		#endregion

		#region public Methods
		/// <summary>Go back in History for one step</summary>
		public void MoveBackward()
		{

			if (ShellControlConnector == null)
				return;

			ShellControlConnector.MoveInHistory(-1);
		}

		/// <summary>Go forward in History for one step</summary>
		public void MoveForward()
		{

			if (ShellControlConnector == null)
				return;

			ShellControlConnector.MoveInHistory(+1);
		}

		/// <summary>Show History as Dropdown</summary>
		public void ShowDropDown()
		{

			if (ShellControlConnector == null)
				return;

			// Remove old dynamically added menu items
			_shellContextMenu.Items.Clear();

			// add new menu items from the last history element down to ZERO
			for (int historyCounter = ShellControlConnector.HistoryCount - 1; historyCounter >= 0; historyCounter--)
			{   // add a contextmenuitem with Index as the identifier in it's tag property, DisplayText is Item's DisplayName

				ToolStripMenuItem dropMenuItem = new ToolStripMenuItem(ShellControlConnector.GetCaptionForHistoryElement(historyCounter))
				{
					Tag = historyCounter  // tag is used to jump into history
				};
				// Only the entry at the current cursor gets the checkmark, so the open folder is
				// marked among the visited ones.
				if (ShellControlConnector.HistoryCursor == historyCounter)
				{   // check menuitem=currentFolder show checkmark and selection bar
					dropMenuItem.Select();
					dropMenuItem.Checked = true;
				}
				dropMenuItem.Click += (sender, e) =>
				{
					// The captured menu item's Tag is read at click time, so each item jumps to
					// the history index it was built for, not the loop's final value.
					int index = (int)dropMenuItem.Tag;
					if (ShellControlConnector.HistoryCursor > index)
					{
						// The step passed to MoveInHistory is a signed offset from the cursor:
						// with HistoryCount 5, cursor 3 and item 1 clicked, the step is 1 - 3 =
						// -2.
						ShellControlConnector.MoveInHistory(index - ShellControlConnector.HistoryCursor);
					}
					else
					{
						ShellControlConnector.MoveInHistory(index - ShellControlConnector.HistoryCursor);
					}
				};
				_shellContextMenu.Items.Add(dropMenuItem);
			}
			// The menu opens at the control's bottom-left corner, just below the buttons.
			_shellContextMenu.Show(this, new Point(0, Height));
		}

		/// <summary>Climb on directory tree up</summary>
		public void MoveUpward()
		{
			if (ShellControlConnector == null)
				return;

			// Going up starts from the parent of the folder at the history cursor; a null parent
			// means the desktop root, where there is nowhere to climb.
			ItemIdList parent = ShellControlConnector.GetHistoryElement(ShellControlConnector.HistoryCursor).PIDL.Parent;
			if (parent == null)
				return;

			// Passing null as the source tells the connector the change does not come from any
			// particular sibling, so every registered control is notified.
			ShellControlConnector.PathChanged(null, parent);
		}
		#endregion

		#region Visual Styles and Overrides

		/// <summary>Occurs when the value of the Font property changes.</summary>
		[EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
		public new event EventHandler FontChanged
		{
			add { base.FontChanged += value; }
			remove { base.FontChanged -= value; }
		}

		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public override Font Font { get { return base.Font; } }

		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public new ToolBarButtonCollection Buttons { get { return base.Buttons; } }

		/// <summary>Gets or sets a value that specifies the appearance of the Win32ToolBar control.</summary>
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public new ToolBarAppearance Appearance { get { return base.Appearance; } private set { base.Appearance = value; } }


		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public new bool DropDownArrows { get { return base.DropDownArrows; } }

		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public new Size ButtonSize
		{
			get { return base.ButtonSize; }
			set { base.ButtonSize = value;}
		}

		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public new ToolBarTextAlign TextAlign
		{
			get { return base.TextAlign; }
			set { base.TextAlign = value; }
		}

		/// <summary>If true, the text displayed on the button is not truncated if it exceeds the width of the button. 
		/// When true, the toolbar becomes multiline and displays each button on as many lines as the text requires.
		/// Note that to have multiline buttons, each button must have a value specified in the ToolBarButton.Width property.
		/// The multiline feature is most useful for toolbars contained in flat toolbar button.</summary>
		[DefaultValue(false)]
		public new bool Wrappable
		{
			get { return base.Wrappable; }
			set { base.Wrappable = value; }
		}

		/// <summary>Gets or sets a value indicating whether a dividing line appears above the control's buttons.</summary>
		[DefaultValue(false)]
		public new bool Divider
		{
			get { return base.Divider; }
			set { base.Divider = value; }
		}

		/// <summary>Gets or sets a value indicating whether tooltips are shown for the buttons.</summary>
		[DefaultValue(true)]
		public new bool ShowToolTips
		{
			get { return base.ShowToolTips; }
			set { base.ShowToolTips = value; }
		}
		/// <summary>Gets the default size of the control.</summary>
		protected override Size DefaultSize
		{
			// With lazy loading the default size is scaled to the current dpi; the designer
			// constructor uses the plain 120 x 30.
			get { return (_canLoadLazy) ? new Size(CommonHelpFunctions.ScaledPixels(120), CommonHelpFunctions.ScaledPixels(30)) : new Size(120, 30); }
		}
		#endregion

		#region Properties and Events

		/// <summary>Fired after the initialization of the component.</summary>
		[Category("ShellBrowser"), Description("This event is fired after the initialization of the component.")]
		public event EventHandler Initialized;

		/// <summary>Connects an CShellControl interface to this instance </summary>
		[Description("Connects this control to a ShellControlConnector component, which allows to synchronize several shell controls."), Category("ShellBrowser"), DefaultValue(null)]
		public ShellControlConnector ShellControlConnector
		{
			get { return _shellControlConnector; }
			set
			{
				// The control is removed from the old connector before the new one is assigned, so
				// it is never registered with two connectors at once.
				if (_shellControlConnector != null)  // deregister this guy as ShellControl from old connector
					_shellControlConnector.DeregisterShellControl(this);

				_shellControlConnector = value;

				if (_shellControlConnector != null)  // register this guy as ShellControl to new connector
					_shellControlConnector.RegisterShellControl(this);
			}
		}

		/// <summary>True when this control has finished its initialization</summary>
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool IsInitialized { get { return _isInitialized; } }
		#endregion
	}
}
