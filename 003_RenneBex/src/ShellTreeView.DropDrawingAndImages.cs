using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Windows.Forms;


namespace RenneBex {
	/// <summary>
	/// Represents a Windows Explorer alike file tree.
	/// 
	/// ShellTreeView displays a hierarchically ordered list of all file system
	/// and virtual shell objects (such as desktop, file system objects, favorites,
	/// net neighborhood, printers, control panel, etc.) like the Windows Explorer
	/// component. All functionalities of the regular windows explorer like
	/// expanding nodes, drag and drop support, display icons and descriptions can
	/// be accessed. Also access to folder item properties and context menus is
	/// possible.
	/// </summary>
	public partial class ShellTreeView : TreeView, IShellControl, IShellControlConnectorTarget, ISupportInitialize, ISupportInitializeNotification, IComparer, IShellCommandInvokable {
		/// <summary>
		/// Performs the drop of the dragged shell items onto the node below the mouse cursor.
		/// </summary>
		/// <param name="drgevent">Describes the drag&drop data and parameters</param>
		protected override void OnDragDrop(DragEventArgs drgevent) {
			// EN: When ShellTreeView is in design mode do not handle the drop
			if (DesignMode) {
				return;
			}
			if (!ShellDragDrop) {
				base.OnDragDrop(drgevent);
				return;
			}
			// The finally always raises OnDragLeave, so the early returns below still clear the
			// drag state; the returns above the try skip it.
			try {
				// Create the PathCollection out of the ClipboardFormat
				PathCollection pc = new WinFormsPathCollection(drgevent.Data);
				// EN: Filter the proposed drag&drop effect by accepted/allowed effects
				DragDropEffects dde = drgevent.AllowedEffect;
				// CopyMode All leaves the allowed effects untouched; otherwise only effects in
				// both remain, e.g. AllowedEffect Copy|Move with CopyMode Copy leaves Copy.
				if (CopyMode != DragDropEffects.All) {
					dde &= CopyMode;
				}
				// EN: Fire the OnBeforeShellDrop event to allow further modifications
				bool shellDrop = false;

				// EN: Build EventArgs
				BeforeShellDropEventArgs e = new BeforeShellDropEventArgs(dragOverNode, pc, drgevent.Data);

				// Without a drop target shellDrop stays false and the method returns below without
				// any operation event. dde is passed by reference, so the native drop can narrow
				// it further.
				if (dropTarget != null) {
					OnBeforeShellDrop(e);
					if (!e.ExecuteShellDrop) {
						return;
					}

					// EN: OLE Drop method performs the file operation and depend on them, the
					//  effects will be returned by native OLE code
					shellDrop = ShellApi.Succeeded(dropTarget.Drop(drgevent.Data as System.Runtime.InteropServices.ComTypes.IDataObject,
	                    dropKeyState, new POINTL(drgevent.X, drgevent.Y), ref dde));
				}
				DragDropEffects performedEffect = DragDropEffects.None;
				// Only continue if the OLE Drop was successful and the user didn't cancel the shellDrop
				if (!shellDrop || !e.ExecuteShellDrop) {
					return;
				}
				ShellOperation so = ShellOperation.Drop;
				// We try to get the Data Format: 'Performed Drop Effect' and use, if it is given
				MemoryStream dataformat_performed_drop_effect = (MemoryStream) drgevent.Data.GetData("Performed DropEffect");
				if (dataformat_performed_drop_effect != null) {
					byte[] B_dataformat_performed_drop_effect = dataformat_performed_drop_effect.ToArray();
					try {
						// Reads the first four bytes; an array shorter than that throws an
						// ArgumentException, which is caught, leaving None.
						performedEffect = (DragDropEffects) BitConverter.ToUInt32(B_dataformat_performed_drop_effect, 0);
					} catch (ArgumentException) {
						// EN: The data is too short to hold a drop effect
					}
				}
				if (performedEffect != DragDropEffects.None) {
					// Only an exact Move or Copy adds a flag; a combined value such as Copy|Link
					// leaves the operation as a plain Drop.
					switch (performedEffect) {
						case DragDropEffects.Move:
						so |= ShellOperation.Move;
						break;

						case DragDropEffects.Copy:
						so |= ShellOperation.Copy;
						break;
					}
					OnOperation(so, pc, dragOverNode.FullPath, null);
				} else {
					// No performed effect was reported, so None is returned to the drag source;
					// the operation event is still raised when items were dropped.
					drgevent.Effect = DragDropEffects.None;
					if ((pc != null) && (pc.Count > 0)) {
						// Strip all prev. operations
						so &= ShellOperation.Move;
						OnOperation(so, pc, dragOverNode.FullPath, null);
					}
				}
				// EN: Refresh treenode
				if (dragOverNode != null) {
					dragOverNode.Refresh(false);
				}
			} finally {
				// EN: Fire the OnDragLeave event
				OnDragLeave(null);
			}
		}

		/// <summary>
		/// This fires when the parent node/window needs to draw the node.
		/// </summary>
		/// <param name="e">Describe this event and supply any needed GDI+ 
		/// info.</param>
		protected override void OnDrawNode(DrawTreeNodeEventArgs e) {
			// While initialization is pending nothing is drawn, and the DrawNode event of the base
			// class is not raised either.
			if (hasPendingInit) {
				return;
			}
			// EN: Normal drawing
			DrawTreeNodeEventArgs dt = e;
			// The system draws the node; this method only fills in missing details first.
			dt.DrawDefault = true;
			// Mono draws no selection for an owner-drawn node.
			if (!OSVersion.IsWindows && e.Node.IsSelected)
				e.Graphics.FillRectangle(Focused ? SystemBrushes.Highlight : SystemBrushes.Control, e.Bounds);
			DummyHasChildrenTreeNode dummyNode = e.Node as DummyHasChildrenTreeNode;
			if (dummyNode == null) {
				// Details are loaded lazily: only for nodes with a visible width whose ImageIndex
				// is still -1.
				Rectangle nodeBounds = e.Bounds;

				// EN: Obtain item details like image and label description
				// if the node hasn't already been filled
				if (nodeBounds.Width > 0 && e.Node.ImageIndex == -1) {
					// Every node that is not a DummyNode must be a ShellTreeNode, or this cast
					// throws.
					ShellTreeNode node = (ShellTreeNode) e.Node;
					// A dirty node returns before base.OnDrawNode, so no DrawNode event is raised
					// for it.
					if (node.GetIsDirty()) {
						return;
					}

					// We need to set the absolutePIDL to the ShellBrowser
					if (node.AbsoluteItemIdList != null) {
						if (!node.AbsoluteItemIdList.IsInvalid) {
							// The single browser instance is pointed at this node before
							// CompleteDetails reads from it.
							browser.AbsoluteItemIdList = node.AbsoluteItemIdList;

							CompleteDetails((ShellTreeNode) e.Node, true, browser);
						}
					}
				}
			}
			base.OnDrawNode(e);
		}
		#region Internal properties / Methods

		/// <summary>
		/// Returns the ShellBrowser instance which is used internally by ShellTreeView
		/// </summary>
		/// <returns>ShellBrowser instance used internally by ShellTreeView</returns>
		internal ShellBrowser GetShellBrowser() {
			return this.browser;
		}

		/// <summary>
		/// returns instance hash
		/// </summary>
		/// <returns>Hashcode integer value</returns>
		internal int GetInstanceHash() {
			// A negative value marks the hash as not yet cached; a negative GetHashCode result is
			// recomputed on each call but stays the same.
			if (instanceHash < 0) {
				instanceHash = this.GetHashCode();
			}
			return instanceHash;
		}

		#endregion

		/// <summary>
		/// Returns the ShellChangeNotifier that is associated with this instance.
		/// </summary>
		[Category("ShellBrowser"),Description("Returns the reference to the ShellChangeNotifier that is associated with this instance.")]
		protected internal ShellChangeNotifier ShellChangeNotifier {
			get {
				return changeNotifier;
			}
		}
		#region IShellControl implementation

		/// <summary>
		/// Returns the helper holding the icons of the control
		/// </summary>
		/// <returns>reference to the current icon helper</returns>
		internal ShellImageListHelper GetIconCache() {
			return iconCache;
		}

		/// <summary>
		/// Gets the index of the system image list icon representing an empty folder 
		/// </summary>
		public int EmptyIconIndex {
			get {
				return GetIconCache().GetEmptyIconIndex();
			}
		}
		#region ImageList Manipulation



		/// <summary>ImageList value to hold custom images for files and icons</summary>
		[Category("ShellBrowser"),Description("Contains an ImageList holding custom icons."),DefaultValue(null)]
		public ImageList CustomImages {
			get {
				return baseImageList;
			}
			set {
				baseImageList = value;
				iconCache.SetSourceImages(baseImageList);
			}
		}


		#endregion

		#region (Re)Hide base class properties for ImageList

		/// <summary>
		/// Re(hides) the property ImageList from the Visual Studio.NET Designer
		/// </summary>
		[Browsable(false)]
		public new ImageList ImageList {
			get {
				return base.ImageList;
			}
			set {
				base.ImageList = value;
			}
		}


		/// <summary>
		/// Re(hides) the property ImageIndex from the Visual Studio.NET Designer
		/// Use this property to specify the index value of the image that is displayed
		/// when a ShellTreeNode is in the unselected state.
		/// </summary>
		[Browsable(false), DefaultValue(0)]
		public new int ImageIndex {
			get {
				return base.ImageIndex;
			}
			set {
				base.ImageIndex = value;
			}
		}


		/// <summary>
		/// Re(hides) the property SelectedImageIndex from the Visual Studio.NET Designer
		/// </summary>
		[Browsable(false), DefaultValue(0)]
		public new int SelectedImageIndex {
			get {
				return base.SelectedImageIndex;
			}
			set {
				base.SelectedImageIndex = value;
			}
		}

		#endregion

		/// <summary>
		/// Gets or sets the height of each tree node in the tree view control.
		/// Odd values of three or more are reduced to the next even value.
		/// </summary>
		[Category("Appearance")]
		public new int ItemHeight {
			get {
				return base.ItemHeight;
			}
			set {
				// The comparison uses the unrounded value, e.g. setting 17 while the height is 16
				// still assigns 16.
				if (base.ItemHeight == value) {
					return;
				}
				// Examples: 17 becomes 16 and 3 becomes 2, while 1 stays 1.
				if (value >= 3 && value % 2 == 1) {
					value--;
				}
				base.ItemHeight = value;
			}
		}
		#endregion

		#region ShellTreeView properties

		/// <summary>Flag to enable internal drag and drop operation handling
		/// for the context menu operations performed from within this component.
		/// </summary>
		[Description("Activates/deactivates the internal drag drop handling of the component."), Category("ShellBrowser"),DefaultValue(true)]
		public bool ShellDragDrop {
			get {
				return isLoaded;
			}
			set {
				isLoaded = value;
			}
		}


		/// <summary>Use ShowShellContextMenuOnTop to specify, if the Windows Explorer
		/// context menu should be added to the top or bottom of the popup menu of the
		/// TreeView! The context menu will only be added, if the ContextMenuStrip property
		/// is already associated with a ToolStripItem instance. Default is false, i.e.
		/// add the explorer context menu after the popup menu items that has been
		/// defined by the user.</summary>
		[Category("ShellBrowser"),Description("If a popup menu is already assigned to the control and this property is true, the Windows Explorer context menu will be added on top, otherwise on bottom of the popup menu"),DefaultValue(false)]
		public bool ShowShellContextMenuOnTop {
			get {
				return GetShellBrowser().ShowShellContextMenuOnTop;
			}
			set {
				GetShellBrowser().ShowShellContextMenuOnTop = value;
			}
		}

		#region CheckBox manipulation

		/// <summary>
		/// Returns the currently marked tree node
		/// </summary>
		internal ShellTreeNode GetPendingNode() {
			return dropHighlightNode;
		}

		/// <summary>
		/// Sets the currently marked tree node
		/// </summary>
		internal void SetPendingNode(ShellTreeNode node) {
			dropHighlightNode = node;
		}


		/// <summary>Use this property to activate ShellTreeNode checkboxes for
		/// the control. Default is false. You may use the CheckBoxMode property
		/// to set the behaviour how checkstates will be propagated.</summary>
		[Category("ShellBrowser"), Description("Use this property to turn on or off the checkboxes for file and folder selection. The checkboxes will only work, if a ShellControlConnector instance has been assigned to the ShellControlConnector property of this component. It will automatically synchronize the selection state of the items in multiple shell controls linked together with this ShellControlConnector."), DefaultValue(false)]
		public new bool CheckBoxes {
			get {
				return checkBoxMode != CheckBoxMode.Off;
			}
			set {
				// true always selects Synchronized, never Simple; the getter also returns true for
				// Simple.
				this.CheckBoxMode = value ? CheckBoxMode.Synchronized : CheckBoxMode.Off;
			}
		}

		/// <summary>
		/// Use this property to define checkbox state handling of the control.
		/// Default is CheckBoxMode.Off. The CheckBoxMode.Synchronized
		/// can be used if a ShellControlConnector is attached, checkstates will be shared among
		/// shell controls using the ShellControlConnector. On the other hand, CheckBoxMode.Simple
		/// will also display checkboxes, but checkstates are handled locally here.
		/// </summary>
		[Category("ShellBrowser"), Description("Use this property to display checkboxes for the control. Default is CheckBoxMode.Off. CheckBoxMode.Synchronized can only be used if a ShellControlConnector is attached. In this case checkstates will be shared among connected components using the ShellControlConnector's SelectionList. CheckBoxMode.Simple will also display checkboxes, but checkstates are handled locally."), DefaultValue(CheckBoxMode.Off)]
		public CheckBoxMode CheckBoxMode {
			get {
				return checkBoxMode;
			}
			set {
				if (checkBoxMode == value) {
					return;
				}
				checkBoxMode = value;
				// EN: Enable or Disable CheckBox support
				if (checkBoxMode == CheckBoxMode.Synchronized || checkBoxMode == CheckBoxMode.Simple) {
					// EN: Error checking
					// ShellControlConnector instance must be assigned
					if (checkBoxMode == CheckBoxMode.Synchronized && ShellControlConnector == null
					    && DesignMode && !IsInitializing) {
						checkBoxMode = CheckBoxMode.Off;
						MessageBox.Show(Resources.GetCysarenComponentCheckboxWarning() + this.GetType().ToString());
						return;
					}
					SetCheckboxImageList(SystemImageListHelper.GetCheckboxImageList());
					Refresh(RefreshLevel.Checkboxes, (ItemIdList) null);
				} else {
					// Switching off removes the checkbox images and refreshes the overlay state of
					// all roots.
					SetCheckboxImageList(null);
					InvokeForRootSiblings(CheckboxRefreshState.Instance.EnsureOverlayLoadedCheck, null);
				}
			}
		}

		#endregion

		#region Additional properties

		/// <summary>Allow editing of the node labels in the ShellTreeView
		/// This is a .NET control property.
		/// </summary>
		[Description("Gets or sets a value indicating whether the label text of the tree nodes can be edited."), Category("Behavior"), DefaultValue(true)]
		public new bool LabelEdit {
			get {
				return base.LabelEdit;
			}
			set {
				base.LabelEdit = value;
			}
		}


		/// <summary>
		/// Returns a flag how to display the ShellTreeView tree control.
		/// Use FileSystemOnly to specify, if only file system objects should
		/// be displayed, which is basically everything below the desktop folder.
		/// </summary>
		[Description("Use FileSystemOnly to specify, if only file system objects should be displayed."), Category("ShellBrowser"), DefaultValue(false)]
		public bool FileSystemOnly {
			get {
				return GetShellBrowser().FileSystemOnly;
			}
			set {
				GetShellBrowser().FileSystemOnly = value;
				FullRefresh();
			}
		}

		/// <summary>Use AllowDrop to specify, if drag and drop is allowed in
		/// the ShellTreeView control. Drag and Drop from other applications will
		/// be supported, if set to true. This is a .NET property as well.</summary>
		[Description("Use this property to turn on or off drag and drop support with the Windows Explorer."), Category("ShellBrowser"), DefaultValue(true)]
		public override bool AllowDrop {
			get {
				return base.AllowDrop;
			}
			set {
				base.AllowDrop = value;
			}
		}

		/// <summary>Use AllowDrag to specify, if drag operations are allowed in
		/// the ShellTreeView control. Drag and Drop to other applications will
		/// be supported, if set to true.</summary>
		[Description("Use this property to turn on or off drag support with the Windows Explorer."), Category("ShellBrowser"), DefaultValue(true)]
		public bool AllowDrag {
			get {
				return allowDrag;
			}
			set {
				allowDrag = value;
			}
		}

		/// <summary>
		/// Use UseSystemStyles to specify, if the system specific design should be used
		/// i.e. enabling Vista visual styles for the explorer components.
		/// </summary>
		[Description("Use this property to turn on or off the usage of the system specific design, i.e. enable Vista visual styles of the explorer components."), Category("ShellBrowser"), DefaultValue(true)]
		public bool UseSystemStyles {
			get {
				return sortFolders;
			}
			set {
				sortFolders = value;
			}
		}


		/// <summary>
		/// Use UseSystemFont to specify, if system font should be used
		/// </summary>
		[Description("Set this property to true if you want the component to utilize the default system font. It is also set to true if the UseSystemStyles property is set."), Category("ShellBrowser"), DefaultValue(true)]
		public bool UseSystemFont {
			get {
				return suppressExpandEvents;
			}
			set {
				suppressExpandEvents = value;
				if (value) {
					SetFont(SystemFonts.IconTitleFont);
					if (ShellBrowserBase.IsWindows8OrLater) {
						// The height only grows, never shrinks. With Font.Height 15: Windows 8 or
						// later gives 22 (22.5 truncated), earlier gives 18 (18.75 truncated, then
						// made even).
						ItemHeight = System.Math.Max(ItemHeight, (int) System.Math.Truncate((Font.Height * 1.5)));
					} else {
						ItemHeight = System.Math.Max(ItemHeight, (int) System.Math.Truncate((Font.Height * 1.25)));
					}
				}
			}
		}

		/// <summary>
		/// Protected method which is the actual calling point for this.Font.set.
		/// This method is used in order to suppress the setting of UseSystemFont property by
		/// FontCoversionService at runtime for Visual Studio 2005.
		/// </summary>
		/// <remarks>
		/// FontCoversionService of Visual Studio 2005 sets values to all the properties that has
		/// its own data type in constructor of components and controls at runtime to apply default font
		/// of the control. Because this internal use of the property may cause the inconsistency between
		/// UseSystemFont and SystemFonts.MessageBoxFont, suppress the setting of UseSystemFont property
		/// by the FontConversionService.
		/// </remarks>
		/// <param name="value"></param>
		protected void SetFont(Font value) {
			base.Font = value;
		}

		/// <summary>
		/// New Font property to prevent UseSystemFont property setting
		/// by FontConversionService of Visual Studio 2005 at runtime.
		/// </summary>
		public override Font Font {
			get {
				return base.Font;
			}
			set {
				SetFont(value);
				// Only a font chosen in the designer outside initialization turns UseSystemFont
				// off; runtime and InitializeComponent assignments keep it.
				if (!IsInitializing && DesignMode) {
					UseSystemFont = false;
				}
			}
		}


		/// <summary>Defines the root folder shown after initialization.</summary>
		[Category("ShellBrowser"), Description("Defines the root folder the ShellTreeView will display.")]
		public ShellFolder RootedAt {
			get {
				GetShellBrowser().CheckDesignTimeUsage(DesignMode);
				return rootFolder;
			}
			set {
				// Assigning the same folder reloads only when the tree has no nodes.
				if (rootFolder == value) {
					if (Nodes.Count > 0) {
						return;
					}
				}
				rootFolder = value;
				// 255 is stored, but the tree is neither reloaded nor is SpecialFolder changed.
				if ((int) rootFolder == 255) {
					return;
				}
				// Any root other than SF_PATH forces a single root and discards the stored root
				// path.
				if (rootFolder != ShellFolder.SF_PATH) {
					multipleRoots = RenneBex.MultipleRoots.SingleRoot;
					rootPath = string.Empty;
				}
				ReloadRoots();
				// Leave SpecialFolder unchanged if we have a valid selection or one is pending.
				if (SelectedNode == null && pendingFolderIdList == null) {
					SpecialFolder = value;
				}
			}
		}


		/// <summary>
		/// Refreshes the ShellTreenView completely by destroying the treenodes and
		/// recreating the initial state
		/// </summary>
		private void ReloadRoots() {
			// EN: Only update the nodes when we are not initializing the component
			if (IsInitializing) {
				return;
			}
			SetCursor cursor = new SetCursor();
			try {
				BeginUpdate();
				this.SuspendLayout();
				try {
					// Update tree selection.
					ItemIdList selectedItemIdList = (SelectedNode == null) ? null
					                                                       : SelectedNode.AbsoluteItemIdList;
					SelectedNode = null;
					Nodes.Clear();
					if (MultipleRoots == RenneBex.MultipleRoots.SingleRoot) {
						ShellTreeNode rootNode = null;
						// For these three values a root is added only for SF_PATH with a non-empty
						// path; otherwise the desktop fallback below applies.
						if ((int) rootFolder != 255 && (int) rootFolder != 254 && (int) rootFolder != 252) {
							rootNode = AddRoot(rootFolder);
						} else {
							if (rootFolder == ShellFolder.SF_PATH) {
								if (!string.IsNullOrEmpty(rootPath)) {
									rootNode = AddRoot(rootPath);
								}
							}
						}
						if (rootNode != null) {
							if (NoFillOnStartup == false) {
								rootNode.Expand();
							}
						}
					} else {
						// Show multiple roots like the Windows Explorer navigation pane.
						if (ExplorerSettings.ShellShowFavorites()) {
							ShellFolder favoritesFolder = (ShellFolder) ((int) ShellFolder.SF_DESKTOP - 1);
							ShellTreeNode rootNode = AddRoot(favoritesFolder);
							if (rootNode != null) {
								if (NoFillOnStartup == false) {
									rootNode.Expand();
								}
							}
						}
						if (!ExplorerSettings.ShellShowAllFolders()) {
							if (ExplorerSettings.ShellShowOneDrive()) {
								AddRoot((ShellFolder) ((int) ShellFolder.SF_OneDrive));
							}
							ShellTreeNode rootNode = AddRoot(ShellFolder.SF_MYCOMPUTER);
							if (rootNode != null) {
								if (NoFillOnStartup == false) {
									rootNode.Expand();
								}
							}
							if (ExplorerSettings.ShellShowLibraries()) {
								AddRoot((ShellFolder) ((int) ShellFolder.SF_LIBRARIES));
							}
							AddRoot(ShellFolder.SF_NETWORK);
						} else {
							ShellTreeNode rootNode = AddRoot(ShellFolder.SF_DESKTOP);
							if (rootNode != null) {
								if (NoFillOnStartup == false) {
									rootNode.Expand();
								}
							}
						}
					}
					// Initialization already returned above, so an empty tree always gets a
					// desktop root added here.
					if (IsInitializing == false || NoFillOnStartup == false) {
						// EN: Add the desktop node if none are present yet
						if (Nodes.Count == 0) {
							AddRoot(ShellFolder.SF_DESKTOP);
						}
					}
					if (selectedItemIdList != null) {
						GotoFolderIdList(selectedItemIdList, ShellTreeView.GotoFolderIdListAction.Select);
					}
				} finally {
					EndUpdate();
					this.ResumeLayout();
				}
			} finally {
				// Disposing the SetCursor ends its cursor change, also when reloading fails.
				if (cursor != null) {
					((IDisposable) cursor).Dispose();
				}
			}
		}


		/// <summary>Defines the specific folder used as root for the
		/// ShellTreeView.</summary>
		[Category("ShellBrowser"), Description("You can use this property to set the specific folder, which should be used as root for the RenneBexTree.  When this property is assigned with a valid file system path, then 'RootedAt' will be set to SF_UNKNOWN.")]
		public string RootedAtFileSystemFolder {
			get {
				return rootPath;
			}
			set {
				// The change timer is stopped while the root changes and restored to its earlier
				// state in the finally, also after the early return for an invalid path.
				bool wasEnabled = changeTimer.Enabled;
				try {
					changeTimer.Enabled = false;
					// An empty value only clears the path; the current root and nodes stay as they
					// are.
					if (string.IsNullOrEmpty(value)) {
						rootPath = string.Empty;
					} else {
						// A path that does not exist shows an error and keeps the previous root.
						if (!RenneBex.IO.Directory.Exists(value)) {
							ShowErrorMessage(ShellApi.GetErrorMessageText(3) + " ("
							                                + value + ")");
							return;
						}
						rootPath = value;
						// A file system root is always shown as a single root.
						if (MultipleRoots == RenneBex.MultipleRoots.MultipleRoots) {
							multipleRoots = RenneBex.MultipleRoots.SingleRoot;
						}
						rootFolder = ShellFolder.SF_PATH;
						ReloadRoots();
						// Set most recent selected path.
						if (SelectedNode == null) {
							SelectedPath = value;
						}
					}
				} finally {
					changeTimer.Enabled = wasEnabled;
				}
			}
		}

		/// <summary>
		/// Returns the root element
		/// </summary>
		[Description("Returns the root element of this treeview"), Browsable(false), EditorBrowsable(EditorBrowsableState.Advanced)]
		public ShellTreeNode RootNode {
			get {
				// With multiple roots this is only the first one.
				if (Nodes.Count == 0) {
					return null;
				} else {
					return (ShellTreeNode) Nodes[0];
				}
			}
		}

		/// <summary>
		/// Specifies the delay (in ms) between selection of a node and processing the event.
		/// </summary>
		[
		Category("ShellBrowser"),
		Description("Specifies the delay (in ms) between selection of a node and processing the event."),
		DefaultValue(500)]
		public int ChangeDelay {
			get {
				return changeDelay;
			}
			set {
				changeDelay = value;
				SetTimerInterval(ChangeDelay);
			}
		}

		/// <summary>
		/// The Windows Forms Timer rejects intervals below 1, so a delay of 0 is stored as 1 and
		/// read back here as 0; a requested 1 also reads back as 0.
		/// </summary>
		private int GetTimerInterval() {
			return (changeTimer.Interval != 1) 
			       ? changeTimer.Interval : 0;
		}

		private void SetTimerInterval(int value) {
			// Negative values are not mapped and make the timer throw.
			changeTimer.Interval = (value == 0) ? 1 : value;
		}

		/// <summary>
		/// Changes access level of the base class Nodes property.
		/// </summary>
		[
		Browsable(false),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),
		Category("ShellBrowser"),
		Description("Returns a collection containing all child ShellTreeNodes of the ShellTreeNode.")]
		public new TreeNodeCollection Nodes {
			get {
				return base.Nodes;
			}
		}


		/// <summary>
		/// Hides the base class SelectedNode property.
		/// </summary>
		[
		DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),
		Browsable(false)]
		public new ShellTreeNode SelectedNode {
			get {
				// Returns null when the selected node is not a ShellTreeNode.
				return base.SelectedNode as ShellTreeNode;
			}
			set {
				base.SelectedNode = value;
			}
		}
		#endregion

		#endregion


		/// <summary>
		/// Returns the absolute ItemIdList of the selected folder. While initializing,
		/// the ItemIdList requested for later selection is returned, if any.
		/// </summary>
		/// <returns>selected Absolute ItemIdList</returns>
		internal ItemIdList GetSelectedIdList() {
			// While initializing, a deferred navigation request takes precedence over the current
			// selection.
			if (IsInitializing) {
				if (pendingFolderIdList != null) {
					return pendingFolderIdList;
				}
			}
			if (SelectedNode != null) {
				return SelectedNode.AbsoluteItemIdList;
			}
			// The result is never null; EmptyIdList stands for no selection.
			return ItemIdList.EmptyIdList;
		}

		/// <summary>
		/// Destination procedure to go to a certain path in the ShellTreeView
		/// depending on initializing state.  Handles the navigation and selection
		/// of a new folder.
		/// </summary>
		/// <param name="itemIdList">AbsoluteItemIdList pointing to a special folder</param>
		internal void NavigateOrDefer(ItemIdList itemIdList) {
			// Null or invalid id lists are ignored without changing a pending request.
			if (ItemIdList.IsNullOrInvalid(itemIdList)) {
				return;
			}
			// If the control is already initialized, just process the request
			if (IsInitialized) {
				GotoFolderIdList(itemIdList);
			} else {
				// Keep it until the initialization is finished
				pendingFolderIdList = itemIdList;
			}
		}
	}
}
