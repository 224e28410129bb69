/*
 * Turns a text box into a shell search box. Typed text becomes a query, either after a restartable
 * delay or on Enter, and the query builds a search folder over the current folder. That folder is
 * reported to the connector as the new path. The connector reports folder changes back through
 * FolderChanged, which tracks the scope of the search, restores or empties the box text and
 * refreshes the cue banner. A docked image button shows a search glyph while the box is empty and
 * a reveal glyph once text exists; clicking it or pressing Escape clears the text and may step the
 * connector's history back one entry.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Timers;
using System.Windows.Forms;

namespace RenneBex {
	/// <summary>
	/// A <c>SearchEdit</c> is a search box similar to the Windows Search in the upper right corner of the
	/// Windows Explorer and provides a search for files and folders.
	/// </summary>
	[ToolboxBitmap(typeof(ModuleRoot), "RenneBex.Resources.ShellSearchEdit.png")]
	[ToolboxItem(true)]
	[Description("A <c>SearchEdit</c> is a search box similar to the Windows Search in the upper right corner of the Windows Explorer and provides a search for files and folders.")]
	public class ShellSearchEdit : TextBox, IShellControl, IShellControlConnectorTarget, ISupportInitialize, ISupportInitializeNotification {
		/// <summary>
		/// Docked on the right inside the edit; its images come from the buttons list built in
		/// SetEditMargin.
		/// </summary>
		private ImageButton buttonPanel;
		/// <summary>
		/// Debounce timer for quick search: OnTextChanged restarts it on each edit, and the Elapsed
		/// handler stops it before searching.
		/// </summary>
		private System.Timers.Timer delayTimer;
		private ShellControlConnector shellControlConnector;
		/// <summary>
		/// Backs QuickSearch: when true, typing searches after the delay; when false, only Enter
		/// starts a search.
		/// </summary>
		private bool isDelayAllowed;
		private string format;
		private ImageList buttons;
		/// <summary>
		/// Folder last reported by the connector; it is the scope for a new search and the source
		/// of the cue banner caption.
		/// </summary>
		private ItemIdList recentFolder;
		/// <summary>
		/// Scope actually passed to the search; it stays unchanged while recentFolder is itself the
		/// last search result, so a refined query searches the original folder rather than the
		/// results.
		/// </summary>
		private ItemIdList searchFolder;
		/// <summary>
		/// Most recent search folder created; while non-null, clearing the box raises
		/// SearchFolderDestroyed and may move back in history.
		/// </summary>
		private ItemIdList lastSearchFolder;
		private bool isInitializing;
		/// <summary>
		/// Set while the code itself changes the text, so OnTextChanged starts no timer and no
		/// history move, and FolderChanged ignores calls arriving meanwhile.
		/// </summary>
		private bool isChangingText;
		/// <summary>
		/// True between the SearchFolderCreated and SearchFolderDestroyed notifications.
		/// </summary>
		private bool isSearchActive;
		private readonly ShellChangeNotifier shellChangeNotifier;
		private static readonly int EM_SETCUEBANNER = 0x1501;
		private static readonly int EM_SETMARGINS = 0xD3;
		private static readonly int EC_RIGHTMARGIN = 2;
		private static readonly string SymbolFontNameWin8 = "Segoe UI Symbol";

		/// <summary>
		/// Initializes a new instance of the <see cref="ShellSearchEdit"/> class.
		/// </summary>
		public ShellSearchEdit() {
			this.buttonPanel = new ImageButton();
			this.buttonPanel.Width = Height;
			this.buttonPanel.Height = Height;
			this.buttonPanel.Dock = DockStyle.Right;
			this.buttonPanel.Cursor = Cursors.Default;
			this.buttonPanel.TabStop = false;
			if (!DesignMode)
				this.buttonPanel.Click += this.buttonPanel_Click;
			Controls.Add(this.buttonPanel);
			// SynchronizingObject makes Elapsed run on the control's UI thread, so Search may
			// touch the control from the handler.
			this.delayTimer = new System.Timers.Timer(750);
			this.delayTimer.SynchronizingObject = this;
			this.delayTimer.Elapsed += this.delayTimer_Elapsed;
			this.isDelayAllowed = true;
			// The shell32 search string uses a C-style %s; turning it into {0} lets SetCaption
			// fill it with String.Format.
			this.format = NativeResources.GetShell32ResourceString(NativeResources.RES_ID_SHELL32.IDS_SEARCH).Replace("%s", "{0}");
			this.buttons = new ImageList();
			this.buttons.ColorDepth = ColorDepth.Depth32Bit;
			this.Font = SystemFonts.IconTitleFont;
			// Watches from the desktop root for folder renames, so the remembered folder follows a
			// rename of itself.
			this.shellChangeNotifier = new ShellChangeNotifier();
			this.shellChangeNotifier.SetPIDL(ItemIdList.DESKTOP_ITEMIDLIST);
			this.shellChangeNotifier.ChangePIDL += this.shellChangeNotifier_ChangePIDL;
			this.shellChangeNotifier.EventFilter = NotificationEvents.RenameFolder;
			this.shellChangeNotifier.Enabled = true;
		}

		/// <summary>
		/// Only a rename whose old ID list equals recentFolder and whose new one is valid is
		/// followed; recentFolder then takes the new ID list and the cue banner shows the new
		/// caption.
		/// </summary>
		private void shellChangeNotifier_ChangePIDL(object sender, ChangeNotificationPidlEventArgs e) {
			if (e.Event != NotificationEvents.RenameFolder)
				return;
			if (this.recentFolder == null)
				return;
			if (!this.recentFolder.Equals(e.Pidl1))
				return;
			if (ItemIdList.IsNullOrInvalid(e.Pidl2))
				return;
			this.recentFolder = e.Pidl2;
			this.SetCaption(this.recentFolder.Caption);
		}

		private void delayTimer_Elapsed(object sender, EventArgs e) {
			// Stopping first makes the timer fire once per pause in typing.
			this.delayTimer.Enabled = false;
			Search(Text);
		}

		private void buttonPanel_Click(object sender, EventArgs e) {
			// Returning on empty text keeps Escape on an empty box from leaving the search or
			// moving the history.
			if (String.IsNullOrEmpty(Text))
				return;
			// With the flag set, the empty-text branch of OnTextChanged skips SearchFolderClear,
			// so the call inside Clear runs it exactly once.
			this.BeginTextChange();
			Clear();
			this.EndTextChange();
		}

		private void SearchFolderClear() {
			if (this.lastSearchFolder == null)
				return;
			this.OnSearchFolderDestroyed();
			if (this.shellControlConnector == null)
				return;
			// Stepping one entry back in the connector's history leaves the search results.
			if (this.shellControlConnector.IsMovePossible(-1))
				this.shellControlConnector.MoveInHistory(-1);
		}

		private void BeginTextChange() {
			this.isChangingText = true;
		}

		private void EndTextChange() {
			this.isChangingText = false;
		}

		private void SetEditMargin() {
			// Squares the button to the current height before the margin and the images are sized
			// from it.
			this.buttonPanel.Width = this.buttonPanel.Height;
			// EM_SETMARGINS with EC_RIGHTMARGIN reads the right margin from the high word of
			// lParam, so text stops short of the button; a 20-pixel button gives 22 << 16, a
			// 22-pixel margin.
			WindowNative.NativeMethods.SendMessage(this.Handle, EM_SETMARGINS, (IntPtr)EC_RIGHTMARGIN, (IntPtr)((this.buttonPanel.Width + 2) << 16));
			this.buttons.Images.Clear();
			this.buttons.ImageSize = new Size(this.buttonPanel.Width, this.buttonPanel.Height);
			// On Windows 8 and later the four images are drawn from font glyphs: index 0 is the
			// search symbol in gray, and indexes 1 to 3 are the reveal symbol in gray, DeepSkyBlue
			// and Blue, used for idle, hover and pressed; one bitmap is refilled with the
			// background colour before each glyph.
			if (ShellBrowserBase.IsWindows8OrLater) {
				var defaultFont = new Font(SymbolFontNameWin8, this.Font.Size);
				var bitmap = new Bitmap(this.buttons.ImageSize.Width, this.buttons.ImageSize.Height);
				var graphics = Graphics.FromImage(bitmap);
				Brush brush = new SolidBrush(BackColor);
				Brush brush2 = new SolidBrush(Color.Gray);
				Brush brush3 = new SolidBrush(Color.DeepSkyBlue);
				Brush brush4 = new SolidBrush(Color.Blue);
				graphics.FillRectangle(brush, this.ClientRectangle);
				graphics.DrawString(new string(this.GetMagnifyingGlassSymbol(), 1), defaultFont, brush2, 1, 1);
				this.buttons.Images.Add(bitmap);
				this.buttons.Draw(graphics, 0, 0, 0);
				graphics.FillRectangle(brush, this.ClientRectangle);
				graphics.DrawString(new string(this.GetRevealSymbol(), 1), defaultFont, brush2, 1, 1);
				this.buttons.Images.Add(bitmap);
				this.buttons.Draw(graphics, 0, 0, 1);
				graphics.FillRectangle(brush, this.ClientRectangle);
				graphics.DrawString(new string(this.GetRevealSymbol(), 1), defaultFont, brush3, 1, 1);
				this.buttons.Images.Add(bitmap);
				this.buttons.Draw(graphics, 0, 0, 2);
				graphics.FillRectangle(brush, this.ClientRectangle);
				graphics.DrawString(new string(this.GetRevealSymbol(), 1), defaultFont, brush4, 1, 1);
				this.buttons.Images.Add(bitmap);
				this.buttons.Draw(graphics, 0, 0, 3);
				graphics.FillRectangle(brush, this.ClientRectangle);
				brush.Dispose();
				brush2.Dispose();
				brush3.Dispose();
				brush4.Dispose();
				defaultFont.Dispose();
			} else if (ShellBrowserBase.IsWindows7OrLater) {
				Bitmap bitmap;
				NativeResources.GetResourceBitmap(out bitmap, "explorerframe.dll", 34561);
				this.buttons.Images.Add(bitmap);
				NativeResources.GetResourceBitmap(out bitmap, "explorerframe.dll", 34570);
				this.buttons.Images.Add(bitmap);
				NativeResources.GetResourceBitmap(out bitmap, "explorerframe.dll", 34576);
				this.buttons.Images.Add(bitmap);
			}
			// Every state starts on image 0, the search symbol; OnTextChanged switches to the
			// reveal images once text exists.
			this.buttonPanel.SetImages(this.buttons);
			this.buttonPanel.SetIdleImageIndex(0);
			this.buttonPanel.SetHoverImageIndex(0);
			this.buttonPanel.SetPressedImageIndex(0);
			this.buttonPanel.SetDisabledImageIndex(0);
		}

		private void SetCueBanner(string pText) {
			// EM_SETCUEBANNER needs a window, so OnHandleCreated sets the caption again once the
			// handle exists; the zero wParam hides the cue text while the box has focus.
			if (!this.IsHandleCreated)
				return;
			WindowNative.NativeMethods.SendMessage(Handle, EM_SETCUEBANNER, IntPtr.Zero, pText);
		}

		private void SetCaption(string pCaption) {
			// The caption is passed with a leading space and quotes; for a folder named Docs the
			// argument is a space followed by "Docs" in quotes, placed where %s stood.
			this.SetCueBanner(String.Format(CultureInfo.InvariantCulture, this.format, " \"" + pCaption + "\""));
		}

		/// <summary>
		/// The flag is set before the event is raised, and OnSearchFolderDestroyed clears it only
		/// after raising, so handlers of both events see isSearchActive as true.
		/// </summary>
		private void OnSearchFolderCreated() {
			this.isSearchActive = true;

			if (this.SearchFolderCreated != null)
				this.SearchFolderCreated(this, null);
		}

		private void OnSearchFolderDestroyed() {
			if (this.SearchFolderDestroyed != null)
				this.SearchFolderDestroyed(this, null);

			this.isSearchActive = false;
		}

		protected override void OnKeyUp(KeyEventArgs e) {
			base.OnKeyUp(e);
			var keyCode = e.KeyCode;
			switch (keyCode) {
			case Keys.Return:
				// Enter searches at once only when quick search is off, since otherwise the timer
				// starts the search.
				if (!this.isDelayAllowed)
					Search(Text);
				break;

			case Keys.Escape:
				// Escape behaves as a click on the clear button.
				this.buttonPanel_Click(this, null);
				break;

			default:
				break;
			}
		}

		protected override void OnTextChanged(EventArgs e) {
			base.OnTextChanged(e);
			if (this.DesignMode)
				return;
			var isNullOrEmpty = String.IsNullOrEmpty(Text);
			if (!isNullOrEmpty) {
				// Checking for index 1 switches the images only when the text changes from empty
				// to non-empty.
				if (this.buttonPanel.GetIdleImageIndex() != 1) {
					this.buttonPanel.SetIdleImageIndex(1);
					this.buttonPanel.SetHoverImageIndex(2);
					if (ShellBrowserBase.IsWindows8OrLater)
						this.buttonPanel.SetPressedImageIndex(3);
					else
						this.buttonPanel.SetPressedImageIndex(2);
					this.buttonPanel.SetDisabledImageIndex(1);
				}
				// Disabling then enabling restarts the interval, so each keystroke pushes the
				// search back by the full delay; text set by the code does not start it.
				if (this.isDelayAllowed && !this.isChangingText) {
					this.delayTimer.Enabled = false;
					this.delayTimer.Enabled = true;
				}
			} else {
				// Text emptied by the user, for example with Backspace, leaves the search; text
				// emptied by the code does not.
				if (!this.isChangingText)
					SearchFolderClear();
				this.buttonPanel.SetIdleImageIndex(0);
				this.buttonPanel.SetHoverImageIndex(0);
				this.buttonPanel.SetPressedImageIndex(0);
				this.buttonPanel.SetDisabledImageIndex(0);
			}
		}

		protected override void OnHandleCreated(EventArgs e) {
			base.OnHandleCreated(e);
			// The cue text can only be sent now that the handle exists.
			SetCaption(String.Empty);
			this.SetEditMargin();
		}

		protected override void OnFontChanged(EventArgs e) {
			base.OnFontChanged(e);
			// A new font changes the height, so the cue banner and the button images are rebuilt.
			if (this.recentFolder != null)
				this.SetCaption(this.recentFolder.Caption);
			else
				this.SetCaption(String.Empty);
			this.SetEditMargin();
		}

		/// <summary>
		/// Overridable glyph for image 0, drawn with Segoe UI Symbol on Windows 8 and later.
		/// </summary>
		protected virtual char GetMagnifyingGlassSymbol() {
			return '\xe11a';
		}

		protected virtual char GetRevealSymbol() {
			return '\xe221';
		}

		/// <summary>
		/// Hides TextBox.Clear so clearing through this type also leaves the search; calls made
		/// through a TextBox reference reach only the base method.
		/// </summary>
		public new void Clear() {
			base.Clear();
			this.SearchFolderClear();
		}

		public void Search(string pQuery) {
			// Nothing happens without a valid current folder, a non-empty query and Windows 7 or
			// later.
			if (this.recentFolder == null || ((ItemIdListBase2)this.recentFolder).IsInvalid || String.IsNullOrEmpty(pQuery) || !ShellBrowserBase.IsWindows7OrLater)
				return;
			// When the current folder is the last search result, searchFolder keeps the earlier
			// scope, so a changed query searches the original folder again.
			if (this.lastSearchFolder == null || !this.recentFolder.Equals(this.lastSearchFolder))
				this.searchFolder = this.recentFolder;
			// SearchFolderCreated is raised before construction; if building the folder throws a
			// COMException, SearchFolderDestroyed follows and no path change is sent.
			this.OnSearchFolderCreated();
			try {
				this.lastSearchFolder = new SearchFolder(pQuery, this.searchFolder);
			}
			catch (COMException) {
				this.OnSearchFolderDestroyed();
				return;
			}
			if (this.shellControlConnector != null)
				this.shellControlConnector.PathChanged(this, this.lastSearchFolder);
		}

		public void Refresh(RefreshLevel pLevel) {
		}

		public void Refresh(RefreshLevel pLevel, ItemIdList pItemIdList) {
		}

		public void FullRefresh() {
		}

		public void SmartRefresh() {
		}

		public void FolderChanged(ItemIdList p_ItemIdList) {
			// Ignores notifications while the code is changing the text itself.
			if (this.isChangingText)
				return;
			// During initialization only the folder is stored; EndInit later replays the
			// connector's current folder.
			if (!IsInitialized) {
				this.recentFolder = p_ItemIdList;
				return;
			}
			if (p_ItemIdList == null)
				throw new ArgumentNullException("p_ItemIdList");
			if (((ItemIdListBase2)p_ItemIdList).IsInvalid)
				return;
			this.BeginTextChange();
			this.recentFolder = p_ItemIdList;
			// A folder other than the last search result means navigation left the results:
			// SearchFolderDestroyed is raised if text was present, and the text is emptied without
			// a history move.
			if (p_ItemIdList != null && !p_ItemIdList.Equals(this.lastSearchFolder, ItemIdListComparison.Default)) {
				if (this.lastSearchFolder != null) {
					if (!String.IsNullOrEmpty(this.Text))
						this.OnSearchFolderDestroyed();
				}
				Text = String.Empty;
			} else if (!this.isSearchActive) {
				Text = p_ItemIdList.Caption;
				this.SelectionStart = Text.Length;
				this.OnSearchFolderCreated();
			}
			this.SetCaption(p_ItemIdList.Caption);
			this.EndTextChange();
		}

		public void SelectedFileChange(ItemIdList p_ItemIdList) {
		}

		public bool GoUp() {
			// Nulling the search folder first makes SearchFolderClear return early, so going up
			// raises no event and moves no history.
			this.lastSearchFolder = null;
			Clear();
			return false;
		}

		/// <summary>
		/// Signals the component to begin its initialization.
		/// </summary>
		public void BeginInit() {
			this.isInitializing = true;
		}

		/// <summary>
		/// Signals the component that initialization is complete.
		/// </summary>
		public void EndInit() {
			this.isInitializing = false;
			// Folder changes received during initialization were only stored, so the connector's
			// current folder is applied now.
			if (this.shellControlConnector != null) {
				if (this.shellControlConnector.GetCurrentFolderIdList() != null)
					FolderChanged(this.shellControlConnector.GetCurrentFolderIdList());
			}

			if (this.Initialized != null)
				this.Initialized(this, new EventArgs());
		}

		/// <summary>
		/// Occurs when the initialization of the component is completed.
		/// </summary>
		[Category("ShellBrowser")]
		[Description("This Event occurs when initialization of the component is completed.")]
		public event EventHandler Initialized;

		/// <summary>
		/// Determines if the component has been initialized by its container.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool IsInitialized {
			get {
				return !this.isInitializing;
			}
		}

		/// <summary>
		/// Gets the folder that has been used to create the current search folder.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public ItemIdList CurrentFolder {
			get {
				return this.recentFolder;
			}
		}

		/// <summary>
		/// Gets the current searchfolder or <c>null</c> if no such folder exists.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public ItemIdList SearchFolder {
			get {
				return this.lastSearchFolder;
			}
		}

		/// <summary>
		/// Occurs when the search folder has been created.
		/// </summary>
		[Category("ShellBrowser")]
		[Description("Occurs when the search folder has been created.")]
		public event EventHandler SearchFolderCreated;

		/// <summary>
		/// Occurs after the search folder has been destroyed.
		/// </summary>
		[Category("ShellBrowser")]
		[Description("Occurs after the search folder has been destroyed.")]
		public event EventHandler SearchFolderDestroyed;

		/// <summary>
		/// Connects this control to a <see cref="ShellControlConnector"/> 
		/// object, which allows to synchronize several shell controls.
		/// </summary>
		[Category("ShellBrowser")]
		[DefaultValue(null)]
		[Description("Connects this control to a ShellControlConnector component, which allows to synchronize several shell controls.")]
		public ShellControlConnector ShellControlConnector {
			get {
				return this.shellControlConnector;
			}
			set {
				// Deregistering from the old connector before registering with the new one keeps
				// the control in one connector at a time.
				if (this.shellControlConnector != null)
					this.shellControlConnector.DeregisterShellControl(this);
				this.shellControlConnector = value;
				if (this.shellControlConnector != null)
					this.shellControlConnector.RegisterShellControl(this);
			}
		}

		/// <summary>
		/// Gets or sets the usage of the quick search mode.
		/// </summary>
		[Category("ShellBrowser")]
		[DefaultValue(true)]
		[Description("Gets or sets the usage of the quick search mode.")]
		public bool QuickSearch {
			get {
				return this.isDelayAllowed;
			}
			set {
				this.isDelayAllowed = value;
			}
		}

		/// <summary>
		/// Gets or sets the quick search delay time.
		/// </summary>
		[Category("ShellBrowser")]
		[DefaultValue(750d)]
		[Description("Amount of time in milliseconds to delay the search in the quick search mode. After this delay has expired the search is started.")]
		public double QuickSearchDelay {
			get {
				return this.delayTimer.Interval;
			}
			set {
				// System.Timers.Timer throws ArgumentException for an interval of zero or less.
				this.delayTimer.Interval = value;
			}
		}

		/// <summary>
		/// Gets the current version of the ShellBrowser components.
		/// </summary>
		[Category("ShellBrowser")]
		[Description("The current version of the ShellBrowser components.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public string Version {
			get {
				return ShellBrowserBase.GetVersion();
			}
		}
	}
}
