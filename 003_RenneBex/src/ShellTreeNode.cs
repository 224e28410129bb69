/*
 * Wraps one shell namespace item as a WinForms tree node in a ShellTreeView, keeping its absolute
 * item ID list, a set of bit flags and an optional ShellBrowser. Shell work such as renaming,
 * creating folders, data objects and drop targets goes through short-lived or tree-shared
 * ShellBrowser instances. Icons, overlays, cut state and drop highlighting are written either
 * through TreeNode properties or straight to the native control with TVM messages. Check boxes are
 * stored as the StateImageIndex, so a CheckState value is also an image index. In hierarchy mode,
 * states are read from and written to the connector's selection list and then spread up and down
 * the tree.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows.Forms;
using RenneBex.IO;
using WindowNative;

namespace RenneBex {
	[System.Diagnostics.DebuggerDisplay("FullPath={FullPath} IsFolder={IsFolder}")]
	public partial class ShellTreeNode : TreeNode, IShellItem, IRenneBexItemVisuals, IRenneBexItemOperations, ICheckableItem {

		/// <summary>
		/// Chooses where RefreshCheckState(RefreshDirection) recurses: up through parents, down
		/// through children, or both.
		/// </summary>
		public enum RefreshDirection {ASCEND, DESCEND, BOTH}

		#region Private varriables
		/// <summary>
		/// Overlay index last passed to the OverlayImage setter; zero means no overlay.
		/// </summary>
		private int m_OverlayImage;
		/// <summary>
		/// Full ID list from the namespace root; its setter also caches the last part in the next
		/// field.
		/// </summary>
		private ItemIdList m_AbsoluteItemIdList;
		private ItemIdList m_ItemIdListLastChild;

		/// <summary>
		/// Saved ImageIndex for working if we should change again or not
		/// </summary>
		private int m_SavedImageIndex = -1;
		/// <summary>
		/// Set from outside through SetIsPopulated; nothing in this class reads it except the
		/// getter.
		/// </summary>
		private bool m_IsPopulated;
		private bool m_ShowHighlite = true;
		/// <summary>
		/// Bit set read and written only through GetFlag and SetFlag; the folder, enumerable, cut,
		/// loading and dirty properties all live here.
		/// </summary>
		private NodeFlags m_Flags;
		private ShellBrowser m_FsoOperationHandler;

		/// <summary>
		/// True if any bit of p_Flag is set, so a mask of several flags needs only one of them.
		/// </summary>
		internal bool GetFlag(NodeFlags p_Flag) { return ((m_Flags & p_Flag) > 0); }
		internal void SetFlag(NodeFlags p_Flag, bool p_Set) { if(p_Set) m_Flags |= p_Flag; else m_Flags = m_Flags & ~p_Flag; }

		#endregion

		#region Constructors

		/// <summary>
		/// Adding to the parent's Nodes happens last, so the item ID list and flags are already set
		/// when the node joins the tree.
		/// </summary>
		public ShellTreeNode(ItemIdList p_AbsoluteItemIdList, string p_Text, ShellTreeNode p_Parent, bool p_IsFolder, bool p_IsEnumerable)
			: base(p_Text) {
			AbsoluteItemIdList = p_AbsoluteItemIdList;
			IsFolder = p_IsFolder;
			IsEnumerable = p_IsEnumerable;
			if(p_Parent != null) p_Parent.Nodes.Add(this);
		}
		public ShellTreeNode(ItemIdList p_AbsoluteItemIdList, string p_Text, ShellTreeNode p_Parent, bool p_IsFolder)
			: this(p_AbsoluteItemIdList, p_Text, p_Parent, p_IsFolder, true) {
		}

		#endregion

		/// <summary>
		/// Also matches when the given list is one of the listed special folders at the same depth
		/// as this node, or a control panel subfolder tested against the ControlPanel node. Nodes
		/// inside the special folder mask only match exactly.
		/// </summary>
		internal bool MatchesItemIdList(ItemIdList p_ItemIdList) {
			if(AbsoluteItemIdList.Equals(p_ItemIdList, ItemIdListComparison.ItemIdListSensitive)) return true;
			if(AbsoluteItemIdList.IsInSpecialFolder(ShellFolder.SpecialFoldersMask)) return false;
			ShellFolder[] mals = {ShellFolder.MyComputer, ShellFolder.Printers, ShellFolder.NetworkConnections, ShellFolder.Bitbucket, ShellFolder.ControlPanelFolders, ShellFolder.ControlPanelSubFolder};
			if(!p_ItemIdList.IsSpecialFolder(mals)) return false;
			if(AbsoluteItemIdList.Count == p_ItemIdList.Count && AbsoluteItemIdList.IsSpecialFolder(p_ItemIdList.SpecialFolder)) return true;
			if(p_ItemIdList.SpecialFolder == ShellFolder.ControlPanelSubFolder) return SpecialFolder == ShellFolder.ControlPanel;
			return false;
		}

		/// <summary>
		/// Puts the child nodes in the order of the tree's comparer.
		/// </summary>
		internal void Sort() {
			// With fewer than two children the order cannot change, and with no tree there is no
			// comparer.
			if(TreeView == null || Nodes.Count < 2) return;
			TreeNode[] children = new TreeNode[Nodes.Count];
			Nodes.CopyTo(children, 0);
			// The ShellTreeView itself is the comparer, so sorting here agrees with InsertSorted.
			Array.Sort(children, TreeView);
			// Removing the selected node selects another one: the selection is set back.
			ShellTreeNode selected = TreeView.SelectedNode;
			// BeginUpdate holds off redraws while the whole child list is cleared and added back.
			TreeView.BeginUpdate();
			try {
				Nodes.Clear();
				Nodes.AddRange(children);
				TreeView.SelectedNode = selected;
			} finally {
				TreeView.EndUpdate();
			}
		}

		public void Refresh(bool p_Recursive) {
			TreeView.RefreshNode(this, p_Recursive);
		}

		/// <summary>
		/// Binary search for the first child that sorts after p_node, so equal nodes go after
		/// existing ones. With three children where the second ties, l=0,r=3,m=1 gives l=2; then
		/// m=2 compares greater, so r=2 and the insert index is 2.
		/// </summary>
		internal int InsertSorted(TreeNode p_node) {
			ShellTreeView thisTreeView = TreeView;
			int l = 0, r = Nodes.Count;
			while(l < r) {
				int m = (l + r) >> 1;
				if(thisTreeView.Compare(Nodes[m], p_node) <= 0) l = m + 1; else r = m;
			}
			int newIndex = l;
			Nodes.Insert(newIndex, p_node);
			return newIndex;
		}

		internal void LoadDetails() {
			if(AbsoluteItemIdList == null) return;
			// Wraps the tree's shared temporary browser in a new ShellBrowser, which is disposed
			// here after CompleteDetails fills in this node.
			ShellBrowser shB = new ShellBrowser(TreeView.GetTempBrowser());
			try {
				shB.AbsoluteItemIdList = AbsoluteItemIdList;
				TreeView.CompleteDetails(this, false, shB);
			}finally {
				shB.Dispose();
			}
		}

		/// <summary>
		/// The ID list changes at once, while collapsing, refreshing and re-sorting are queued to
		/// the UI thread by BeginInvoke.
		/// </summary>
		internal void SetItemIdListAndRefresh(ItemIdList p_Newid) {
			AbsoluteItemIdList = p_Newid;
			TreeView.BeginInvoke(new MethodInvoker(ApplyNewIdListShifted));
		}

		private void ApplyNewIdListShifted() {
			if(TreeView != null) {
				Collapse();
				Refresh(true);
			}
			// A new ID list usually means a new name, so the siblings are re-sorted.
			if(Parent != null) Parent.Sort();
		}

		#region IShellItem Members

		public bool Rename(string p_NewName) {
			return Rename(p_NewName, false);
		}
		/// <summary>
		/// Error messages are turned on for the tree and the browser while renaming, and the tree's
		/// earlier setting is put back in the finally block.
		/// </summary>
		protected internal bool Rename(string p_NewName, bool p_invokeLater) {
			if(AbsoluteItemIdList.IsInvalid) return false;
			ShellBrowser shB = new ShellBrowser(AbsoluteItemIdList);
			try {
				bool ok;
				bool old = TreeView.GetShowErrorMessages();
				TreeView.SetShowErrorMessages(true);
				try {
					shB.ShowErrorMessages = true;
					// Text takes the name returned even if the rename fails; the ID list is
					// replaced only on success.
					Text = shB.RenameObjectCore(p_NewName, out ok);
					if(!ok) return ok;
					SetItemIdListAndRefresh(shB.AbsoluteItemIdList);
				}finally {
					TreeView.SetShowErrorMessages(old);
				}
				return ok;
			}finally {
				shB.Dispose();
			}
		}

		public bool CreateFolder(string p_FolderName) {
			// Requires a file system path and a folder node; the new directory sits under
			// FullPath.
			if(string.IsNullOrEmpty(FullPath)) return false;
			if(!IsFolder) return false;
			if(!ShellHelpers.DragDropNative.CreateDirectoryOrWarn(Path.Combine(FullPath, p_FolderName), TreeView.ShowErrorMessages)) return false;
			// A placeholder child makes the node show as expandable; existing children are left
			// alone.
			if(Nodes.Count == 0) Nodes.Add(new DummyHasChildrenTreeNode());
			return true;
		}


		#endregion

		#region ICheckable members

		/// <summary>
		/// Only acts when check boxes are on; hierarchy mode also needs a ShellControlConnector.
		/// Checked becomes UnChecked and UnChecked or Grayed becomes Checked. OnItemChecked fires
		/// only if the state really changed.
		/// </summary>
		public void InvertCheckState() {
			if(TreeView == null) return;
			CheckBoxMode mode = TreeView.CheckBoxMode;
			if(mode == CheckBoxMode.None) return;
			if(TreeView.CheckBoxMode == CheckBoxMode.Hierarchy && TreeView.ShellControlConnector == null) return;
			CheckState old = CheckState;
			CheckState current = CheckState;
			if(current == CheckState.Checked) {
				CheckState = CheckState.UnChecked;
			}
			else if(current == CheckState.UnChecked || current == CheckState.Grayed) {
				CheckState = CheckState.Checked;
			}
			if(old == CheckState) return;
			TreeView.OnItemChecked(this);
		}

		public void RefreshCheckState() {
			if(TreeView.CheckBoxMode == CheckBoxMode.None) return;
			// Dirty nodes and nodes with no valid ID list get their images reset in place of a
			// check state.
			if(GetIsDirty() || AbsoluteItemIdList == null || AbsoluteItemIdList.IsInvalid) {
				UpdateImageIndices();
				return;
			}
			if(TreeView.CheckBoxMode == CheckBoxMode.Hierarchy && TreeView.ShellControlConnector != null) {
				// Hierarchy mode asks the selection list for the state on a worker thread; the
				// answer comes back through SetCheckStateOnCallBack.
				if(ImageIndex <= -1) return;
				WaitCallback wc = new WaitCallback(SetCheckStateOnCallBack);
				WorkerThreadPool.Instance.QueueUserWorkItem(wc, null, TreeView.CreateSelectionHandler());
				return;
			}
			// Standard mode only gives a node with no state image the UnChecked box.
			if(TreeView.CheckBoxMode == CheckBoxMode.Standard && StateImageIndex == -1) StateImageIndex = (int)CheckState.UnChecked;
		}

		/// <summary>
		/// Refreshes this node and then recurses. BOTH goes up from the parent and down from each
		/// child, so each node is refreshed once and siblings are skipped.
		/// </summary>
		public void RefreshCheckState(RefreshDirection refreshDirection) {
			if(TreeView == null) return;
			RefreshCheckState();
			switch(refreshDirection) {
				case RefreshDirection.ASCEND:
					if(Parent != null) Parent.RefreshCheckState(refreshDirection);
					return;
				case RefreshDirection.DESCEND:
					foreach(TreeNode node in Nodes) {
						ShellTreeNode stn = node as ShellTreeNode;
						if(stn == null) continue;
						stn.RefreshCheckState(refreshDirection);
					}
					break;
				case RefreshDirection.BOTH:
					if(Parent != null) Parent.RefreshCheckState(RefreshDirection.ASCEND);
					foreach(TreeNode node in Nodes) {
						ShellTreeNode stn = node as ShellTreeNode;
						if(stn == null) continue;
						stn.RefreshCheckState(RefreshDirection.DESCEND);
					}
					break;
			}
		}

		#endregion

		public System.Runtime.InteropServices.ComTypes.IDataObject GetDataObject() {
			// The namespace root has no data object, so null is returned.
			if(AbsoluteItemIdList.IsRootOfNamespace) return null;
			ShellBrowser shB = new ShellBrowser(AbsoluteItemIdList);
			try {
				return shB.GetUIObject(ShellApi.IID_IDataObject) as System.Runtime.InteropServices.ComTypes.IDataObject;
			}finally {
				shB.Dispose();
			}
		}

		/// <summary>
		/// Points the tree's one temporary browser at this node, so the next user of that browser
		/// must set its own ID list.
		/// </summary>
		internal IDragDropTarget GetShellItem() {
			if(GetIsDirty() || AbsoluteItemIdList == null || AbsoluteItemIdList.IsInvalid) return null;
			TreeView.GetTempBrowser().AbsoluteItemIdList = AbsoluteItemIdList;
			return TreeView.GetTempBrowser().GetDropTarget();
		}

		/// <summary>
		/// Gets a child node by its name
		/// </summary>
		/// <param name="p_ChildNodeCaption">Name of child node</param>
		/// <returns>Child node</returns>
		public ShellTreeNode GetChildNode(string p_ChildNodeCaption) {
			foreach(var node in Nodes) {
				// A child that is not a ShellTreeNode, such as a placeholder, is skipped.
				var stn = node as ShellTreeNode;
				if(stn == null) continue;
				if(string.Equals(stn.Text, p_ChildNodeCaption, StringComparison.OrdinalIgnoreCase)) return stn;
			}
			return null;
		}

		/// <summary>
		/// Calls from other threads post this same call back to the UI thread. Errors from a
		/// control that is closing or gone are swallowed.
		/// </summary>
		public void SetIcon(int pSysImageIndex, bool pIsOverlay, int pOverlayIndex = -1) {
			try {
				if(TreeView == null || !TreeView.IsHandleCreated || TreeView.Disposing || TreeView.IsDisposed) return;
				var treeView = TreeView;
				Action a = () => SetIcon(pSysImageIndex, pIsOverlay, pOverlayIndex);
				if(treeView.InvokeRequired) treeView.BeginInvoke(a);
				else {
					if(pIsOverlay) {
						ApplyOverlayImage(pSysImageIndex, pOverlayIndex);
					}
					else {
						ApplyImageIndex(pSysImageIndex);
						if(IsSelected) ApplySelectedImageIndex(pSysImageIndex);
					}
				}
			}catch(InvalidAsynchronousStateException) {
			}catch(InvalidOperationException) {
			}catch(NullReferenceException) {
			}
		}

		internal void ApplyImageIndex(int pSysImageIndex) {
			// m_SavedImageIndex caches the system index, so mapping is skipped when it repeats and
			// the node already has a valid image.
			if(m_SavedImageIndex == pSysImageIndex && ImageIndex >= 0) return;
			m_SavedImageIndex = pSysImageIndex; // save it
			int imageIndex = TreeView.GetTreeViewImageList().MapImageIndex(pSysImageIndex, false, null);
			if(imageIndex == ImageIndex) return;
			ImageIndex = imageIndex;
		}

		internal void ApplySelectedImageIndex(int pSysImageIndex) {
			// Only a node that has no selected image yet gets one; later calls leave it as it is.
			if(SelectedImageIndex >= 0) return;
			int setIconIndex = TreeView.GetTreeViewImageList().MapImageIndex(pSysImageIndex, false, null);
			if(setIconIndex == SelectedImageIndex) return;
			SelectedImageIndex = setIconIndex;
		}

		internal void ApplyOverlayImage(int pSysImageIndex, int pOverlayIndex) {
			// Overlay indexes at or below zero and negative system indexes are ignored.
			if(pOverlayIndex <= 0) return;
			if(pSysImageIndex < 0) return;
			// Registers the overlay for the system image in the tree's image list before the node
			// is told to show it.
			TreeView.GetTreeViewImageList().SetOverlayIndex(pSysImageIndex, pOverlayIndex);
			if(OverlayImage == pOverlayIndex) return;
			OverlayImage = pOverlayIndex;
		}

		public int OverlayImage {
			get { return m_OverlayImage; }
			// The field is updated even when the node has no handle, and then no message is sent.
			set {
				m_OverlayImage = value;
				TVITEM tvItem = new TVITEM();
				try {
					tvItem.hItem = Handle;
				}catch(NullReferenceException) {
					return;
				}
				tvItem.mask = TVIF.STATE;
				// INDEXTOOVERLAYMASK puts the overlay index into the item's overlay state bits;
				// stateMask limits the change to those bits.
				tvItem.state = NativeImageList.INDEXTOOVERLAYMASK(m_OverlayImage);
				tvItem.stateMask = TVIS.OVERLAYMASK;
				NativeMethods.SendMessage(TreeView.Handle, TVM.SETITEM, (IntPtr)Index, ref tvItem);
			}
		}

		/// <summary>
		/// Writes only the state bits named in p_State, to the value p_Value.
		/// </summary>
		void SetState(TVIS p_State, int p_Value) {
			TVITEM itm = new TVITEM();
			itm.mask = TVIF.STATE;
			itm.hItem = Handle;
			itm.state = p_Value;
			itm.stateMask = p_State;
			NativeMethods.SendMessage(TreeView.Handle, TVM.SETITEM, (IntPtr)Index, ref itm);
		}

		internal void UpdateImageIndices() {
			bool isVista = OSVersion.IsVistaOrLater;
			// On Vista or later with visual styles, an extended state is set by TVM_SETITEM before
			// the images are reset.
			if(isVista) {
				if(Application.RenderWithVisualStyles) {
					TVITEMEX itm = new TVITEMEX();
					itm.mask = TVIF.STATEEX;
					itm.uStateEx = 2;
					itm.hItem = Handle;
					NativeMethods.SendMessage(TreeView.Handle, TVM.SETITEM, (IntPtr)Index, ref itm);
				}
			}
			ImageIndex = TreeView.GetTreeViewImageList().GetDefaultImageIndex();
			SelectedImageIndex = ImageIndex;
			// A StateImageIndex of -1 removes the check box image.
			StateImageIndex = -1;
		}

		internal bool GetIsPopulated() { return m_IsPopulated; }
		internal void SetIsPopulated(bool p_value) { m_IsPopulated = p_value; }

		/// <summary>
		/// The loading state is kept in the FullPathInfoSet bit and the dirty state in the
		/// IconOverlayInfoSet bit.
		/// </summary>
		internal bool GetIsLoading() { return GetFlag(NodeFlags.FullPathInfoSet); }
		internal void SetIsLoading(bool p_value) { SetFlag(NodeFlags.FullPathInfoSet, p_value); }
		internal bool GetIsDirty() { return GetFlag(NodeFlags.IconOverlayInfoSet); }
		internal void SetIsDirty(bool p_value) { SetFlag(NodeFlags.IconOverlayInfoSet, p_value); }
		internal ShellBrowser GetBrowser() { return m_FsoOperationHandler; }
		internal void SetBrowser(ShellBrowser p_Value) { m_FsoOperationHandler = p_Value; }

		internal bool GetIsVisibleInTree() { return m_ShowHighlite; }
		internal void SetIsVisibleInTree(bool p_value) { m_ShowHighlite = p_value; }

		/// <summary>
		/// Clears the BrowserAssigned flag and disposes the node's own browser, if any, before
		/// dropping it.
		/// </summary>
		internal void ReleaseBrowser() {
			SetFlag(NodeFlags.BrowserAssigned, false);
			if(m_FsoOperationHandler != null) m_FsoOperationHandler.Dispose();
			m_FsoOperationHandler = null;
		}

		#region Properties
		#region Readonly properties

		public string FullPath { get { return AbsoluteItemIdList.Path; } }
		/// <summary>
		/// Casts the base parent, so every parent must be a ShellTreeNode.
		/// </summary>
		public new ShellTreeNode Parent { get { return (ShellTreeNode)base.Parent; } }
		public bool IsFolder { get { return GetFlag(NodeFlags.IsFolder); } internal set { SetFlag(NodeFlags.IsFolder, value); } }
		public bool IsEnumerable { get { return GetFlag(NodeFlags.IsEnumerable); } internal set { SetFlag(NodeFlags.IsEnumerable, value); } }
		public bool HasChildren {
			get {
				return Nodes.Count > 0;
			}
			// True adds a placeholder child only when there are none and collapses an expanded
			// node. False clears all children; if that moves the tree's selection, the new path is
			// reported with InformPathChanged.
			set {
				if(value) {
					if(Nodes.Count != 0) return;
					Nodes.Add(new DummyHasChildrenTreeNode());
					if(!IsExpanded) return;
					Collapse();
					return;
				}
				ShellTreeNode inuse = TreeView == null ? null : TreeView.SelectedNode;
				Nodes.Clear();
				if(TreeView != null && TreeView.SelectedNode != null && (TreeView.SelectedNode != inuse)) TreeView.InformPathChanged(TreeView.SelectedNode);
			}
		}
		#endregion

		public ItemIdList AbsoluteItemIdList {
			get { return m_AbsoluteItemIdList; }
			private set { m_AbsoluteItemIdList = value; if(m_AbsoluteItemIdList != null) m_ItemIdListLastChild = m_AbsoluteItemIdList.LastPart(); }
		}
		internal ItemIdList GetLastPart() { return m_ItemIdListLastChild; }
		public ShellFolder SpecialFolder { get { return AbsoluteItemIdList.SpecialFolder; } }
		public new ShellTreeView TreeView { get { return (ShellTreeView)base.TreeView; } }

		public bool Cut {
			get {
				return GetFlag(NodeFlags.Cut);
			}
			set {
				// No change, or a node not yet in a tree, leaves both the flag and the native
				// state untouched.
				if(value == Cut) return;
				if(TreeView == null) return;
				SetFlag(NodeFlags.Cut, value); 
				SetState(TVIS.CUT, value ? (int)TVIS.CUT : 0);
			}
		}

		#endregion

		/// <summary>
		/// Writing to StateImageIndex is how the check box is drawn. OnCheckStateChanged gets the
		/// old state and is raised only when one existed (index at least 0) and differs. Posts
		/// itself to the UI thread if needed and skips nodes with no image.
		/// </summary>
		private void SetCheckState(CheckState p_checkstate) {
			try {
			ShellTreeView sTV = TreeView;
			if(sTV == null || sTV.IsDisposed || sTV.Disposing) return;
			if(sTV.InvokeRequired) {
				sTV.BeginInvoke(new MethodInvoker(() => SetCheckState(p_checkstate)));
				return;
			}
			if(ImageIndex == -1) return;
			int currentCheckState = StateImageIndex;
			StateImageIndex = (int)p_checkstate;
			if(currentCheckState < 0) return;
			if(currentCheckState == (int)p_checkstate) return;
			sTV.OnCheckStateChanged(this, (CheckState)currentCheckState);
			}catch(InvalidAsynchronousStateException) {
			}catch(InvalidOperationException) {
			}catch(NullReferenceException) {
			}
		}

		/// <summary>
		/// Runs on a worker thread; it checks the tree, the connector and the selection list before
		/// asking for this node's state.
		/// </summary>
		void SetCheckStateOnCallBack(object p_ItemIdList) {
			if(TreeView == null) return;
			if(!TreeView.IsHandleCreated || TreeView.Disposing) return;
			if(TreeView.ShellControlConnector == null) return;
			if(TreeView.ShellControlConnector.SelectionList == null) return;
			CheckState chkStete = TreeView.ShellControlConnector.SelectionList.CheckState(AbsoluteItemIdList);
			SetCheckState(chkStete);
		}

		#region ICheckable Members

		public bool Checked {
			get { return CheckState == CheckState.Checked; }
			set {
				bool old = Checked;
				if(TreeView != null && old != value) TreeView.OnItemChecked(this);
				CheckState = value ? CheckState.Checked : CheckState.UnChecked;
			}
		}

		public CheckState CheckState {
			get {
				// A node with no state image first gets CheckState.None, if SetCheckState can
				// apply it, and then the cast gives the stored index.
				if(StateImageIndex == -1) SetCheckState(CheckState.None);
				return (CheckState)StateImageIndex;
			}
			// Returns at once when the box already shows the value. In hierarchy mode with a
			// connector, Checked adds FullPath to the selection and UnChecked removes it; other
			// states leave the selection as it is. Relatives are then refreshed both ways.
			set {
				if(StateImageIndex == (int)value) return;
				CheckState old = value;
				SetCheckState(old);
				if(TreeView == null || TreeView.CheckBoxMode != CheckBoxMode.Hierarchy) return;
				if(TreeView.ShellControlConnector != null) {
					switch(value) {
						case CheckState.Checked:
							TreeView.ShellControlConnector.SelectionList.AddPathToSelection(FullPath);
							break;
						case CheckState.UnChecked:
							TreeView.ShellControlConnector.SelectionList.RemovePathFromSelection(FullPath);
							break;
					}
				}
				RefreshCheckState(RefreshDirection.BOTH);
			}
		}

		#endregion

		/// <summary>
		/// Enabling stores the current selection once, moves the drop highlight to this node and
		/// clears it first. Disabling clears the highlight and restores and forgets the stored
		/// selection.
		/// </summary>
		internal void UpdateSelectionState(bool p_Enabling) {
			bool enab = p_Enabling;
			if(enab) {
				if(TreeView.GetNodeSelectedBeforeDrop() == null) {
					ShellTreeView treeView = TreeView;
					ShellTreeNode knownnode = TreeView.SelectedNode;
					treeView.SetNodeSelectedBeforeDrop(knownnode);
					NativeMethods.SendMessage(TreeView.Handle, TVM.SELECTITEM, TVGN.DROPHILITE, IntPtr.Zero);
				}
				NativeMethods.SendMessage(TreeView.Handle, TVM.SELECTITEM, TVGN.DROPHILITE, Handle);
			} else {
				NativeMethods.SendMessage(TreeView.Handle, TVM.SELECTITEM, TVGN.DROPHILITE, IntPtr.Zero);
				if(TreeView.GetNodeSelectedBeforeDrop() != null) {
					TreeView.SelectedNode = TreeView.GetNodeSelectedBeforeDrop();
					TreeView.SetNodeSelectedBeforeDrop(null);
				}
			}
		}
	}
}
