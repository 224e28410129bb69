/*
 * Builds and maintains the shell tree's nodes: it adds root nodes, fills a folder's children on
 * demand, commits in-place renames and creates or selects subfolders. FillFolder gives each node
 * its own copy of the shared ShellBrowser and calls CreateShellTreeNode once per enumerated item.
 * AddRoot and CreateShellTreeNode both pass each new node through OnAddTreeNode, so an AddTreeNode
 * handler can veto it. The fields browser, changeNotifier, pendingNodes, changeTimer and editTimer
 * are shared state across these methods.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using RenneBex.IO;

namespace RenneBex
{
	public partial class ShellTreeView : TreeView, IShellControl, IShellControlConnectorTarget, ISupportInitialize, ISupportInitializeNotification, IComparer, IShellCommandInvokable
	{
		/// <summary>
		/// labelEditActive stays true for the whole commit and is cleared in finally, even on the
		/// early return. An empty label or one equal to editCaption cancels the edit. A handler of
		/// OnBeforeInvokeCommandOnSelected that marks the "rename" command as processed also
		/// cancels the tree's own rename.
		/// </summary>
		protected override void OnAfterLabelEdit(NodeLabelEditEventArgs e)
		{
			this.labelEditActive = true;
			try
			{
				if (string.IsNullOrEmpty(e.Label) || this.editCaption == e.Label)
				{
					e.CancelEdit = true;
				}
				if (e.CancelEdit)
				{
					return;
				}
				ShellTreeNode shellTreeNode = e.Node as ShellTreeNode;
				if (shellTreeNode == null)
				{
					e.CancelEdit = true;
				}
				InvokeCommandEventArgs invokeArgs = new InvokeCommandEventArgs("rename");
				OnBeforeInvokeCommandOnSelected(invokeArgs);
				if (invokeArgs.InvocationProcessed)
				{
					e.CancelEdit = true;
				}
				if (!e.CancelEdit)
				{
					using (PathCollection paths = new PathCollection())
					{
						if (!shellTreeNode.Rename(e.Label, true))
						{
							e.CancelEdit = true;
							// Reopening the editor after a failed rename lets the user correct the
							// name instead of losing it.
							shellTreeNode.BeginEdit();
						}
						else
						{
							paths.Add(shellTreeNode.FullPath);
							OnOperation(ShellOperation.Rename, paths, shellTreeNode.FullPath, null);
							// If the selected node is the folder the browser currently shows, the
							// path-changed notice goes to that node; otherwise it goes to the
							// renamed node.
							if (SelectedNode != null && SelectedNode.FullPath.Equals(this.browser.Folder, StringComparison.OrdinalIgnoreCase))
							{
								InformPathChanged(SelectedNode);
							}
							else
							{
								InformPathChanged(shellTreeNode);
							}
						}
					}
				}
				base.OnAfterLabelEdit(e);
			}
			finally
			{
				this.labelEditActive = false;
			}
		}

		/// <summary>
		/// Returns without changes for a null or dirty node, a node already carrying flag 32, or an
		/// invalid id list. Otherwise it clears the children and enumerates with Next while the
		/// result is 1. The collected nodes are sorted with this control's IComparer unless
		/// SpecialFolder is -1, then added in one AddRange.
		/// </summary>
		protected void FillFolder (ShellTreeNode p_Node)
		{
			if (p_Node == null || p_Node.GetIsDirty() || p_Node.GetFlag((NodeFlags)32))
			{
				return;
			}
			if (p_Node.AbsoluteItemIdList == null || p_Node.AbsoluteItemIdList.IsInvalid)
			{
				return;
			}
			// The change timer's state is saved here so the finally block can restore it exactly.
			bool enabled = this.changeTimer.Enabled;
			using (SetCursor setCursor = new SetCursor())
			{
				BeginUpdate();
				// pendingNodes is a shared field, so it is emptied first to keep items from an
				// earlier fill out of this one.
				this.pendingNodes.Clear();
				try
				{
					p_Node.Nodes.Clear();
					p_Node.SetBrowser(new ShellBrowser(this.browser));
					try
					{
						p_Node.GetBrowser().FolderIdList = p_Node.AbsoluteItemIdList;
					}
					catch (System.IO.DirectoryNotFoundException)
					{
						// Returning here still runs the outer finally, so EndUpdate and the timer
						// restore happen.
						return;
					}
					// An UnauthorizedAccessException during enumeration is swallowed. Nodes
					// collected before it are not added, so the node keeps the empty child list
					// left by Clear.
					try
					{
						ShellBrowserBase.AsyncResult result = p_Node.GetBrowser().Next(ShellChangeNotifier, this.syncContext);
						// If the first Next call returns 2, the node is marked populated and given
						// flag 32, and no children are added. Later FillFolder calls then return
						// at the guard.
						if (result == (ShellBrowserBase.AsyncResult)2)
						{
							p_Node.SetIsPopulated(true);
							p_Node.SetFlag((NodeFlags)32, true);
						}
						else
						{
							while (result == (ShellBrowserBase.AsyncResult)1)
							{
								ShellTreeNode shellTreeNode = CreateShellTreeNode(p_Node, p_Node.GetBrowser());
								if (shellTreeNode != null)
								{
									this.pendingNodes.Add(shellTreeNode);
								}
								result = p_Node.GetBrowser().Next(ShellChangeNotifier, this.syncContext);
							}
							p_Node.ReleaseBrowser();
							if (this.pendingNodes.Count > 0)
							{
								if ((int)p_Node.SpecialFolder != -1)
								{
									this.pendingNodes.Sort(this);
								}
								if (p_Node.Nodes.Count > 0 && p_Node.Nodes[0] is DummyHasChildrenTreeNode)
								{
									p_Node.Nodes.RemoveAt(0);
								}
								// ToArray with a type argument converts the ArrayList into the
								// ShellTreeNode[] that AddRange needs.
								p_Node.Nodes.AddRange((ShellTreeNode[]) this.pendingNodes.ToArray(typeof(ShellTreeNode)));
								if (p_Node.GetIsPopulated())
								{
									p_Node.Expand();
								}
							}
						}
					}
					catch (UnauthorizedAccessException)
					{
					}
					// Only non-root nodes are registered with the change notifier, and only if
					// they are UNC paths or have an id list shorter than 3 items.
					if (p_Node.Level > 0 && (PathCollection.IsUNCPath(p_Node.FullPath) || p_Node.AbsoluteItemIdList.Count < 3))
					{
						this.changeNotifier.AddItemIdList(p_Node.AbsoluteItemIdList);
					}
				}
				finally
				{
					EndUpdate();
					this.changeTimer.Enabled = enabled;
				}
			}
		}
		
		/// <summary>
		/// Returns null for a null or invalid list, or when a handler vetoes the node. On Vista or
		/// later with visual styles and system styles, if a root already exists, an empty dirty
		/// node is added first. Because it is dirty, FillFolder ignores it.
		/// </summary>
		public ShellTreeNode AddRoot (ItemIdList lRootItemIdList)
		{
			if (lRootItemIdList == null || lRootItemIdList.IsInvalid)
			{
				return null;
			}
			ShellTreeNode rootNode = RootNode;
			if (rootNode != null && ShellBrowserBase.IsVistaOrLater && Application.RenderWithVisualStyles && UseSystemStyles)
			{
				ShellTreeNode emptyNode = new ShellTreeNode(ItemIdList.EmptyIdList, null, null, true);
				emptyNode.SetIsDirty(true);
				Nodes.Add(emptyNode);
				emptyNode.UpdateImageIndices();
			}
			ShellTreeNode shellTreeNode = new ShellTreeNode(lRootItemIdList, null, null, true);
			if (lRootItemIdList.SpecialFolder != ShellFolder.Desktop)
			{
				shellTreeNode.Text = lRootItemIdList.Caption;
			}
			else
			{
				shellTreeNode.Text = ShellBrowserBase.GetDesktopName();
			}
			if (!OnAddTreeNode(shellTreeNode, null))
			{
				return null;
			}
			// The browser is pointed at the root only after the veto check, so HasSubFolders below
			// describes this root.
			this.browser.AbsoluteItemIdList = lRootItemIdList;
			Nodes.Add(shellTreeNode);
			// HasSubFolders is queried only for a non-desktop root with files and hidden items
			// off; otherwise the expand marker is always shown.
			if (lRootItemIdList.SpecialFolder != ShellFolder.Desktop && !ShowFiles && !ShowHidden)
			{
				shellTreeNode.HasChildren = this.browser.HasSubFolders;
			}
			else
			{
				shellTreeNode.HasChildren = true;
			}
			// System image indices are looked up only if the node did not already set them.
			if (shellTreeNode.ImageIndex == -1)
			{
				shellTreeNode.ApplyImageIndex(SystemImageList.GetIndexFromItemIdList(lRootItemIdList, false));
			}
			if (shellTreeNode.SelectedImageIndex == -1)
			{
				shellTreeNode.ApplySelectedImageIndex(SystemImageList.GetIndexFromItemIdList(lRootItemIdList, true));
			}
			this.changeNotifier.AddItemIdList(lRootItemIdList);
			return shellTreeNode;
		}
		
		public ShellTreeNode AddRoot(string pFolderPath)
		{
			ItemIdList lRootItemIdList = ItemIdList.Parse(pFolderPath);
			if (lRootItemIdList.IsInvalid)
			{
				return null;
			}
			return AddRoot(lRootItemIdList);
		}
		
		public ShellTreeNode AddRoot (ShellFolder pSpecialFolder)
		{
			if (pSpecialFolder == (ShellFolder)255 || pSpecialFolder == (ShellFolder)254)
			{
				return null;
			}
			ItemIdList lRootItemIdList = new ItemIdList(pSpecialFolder);
			if (lRootItemIdList.IsInvalid)
			{
				return null;
			}
			return AddRoot(lRootItemIdList);
		}
		
		/// <summary>
		/// The selection is cleared before the nodes are removed, and the change notifier drops its
		/// watches along with the nodes. Each Begin/Suspend call is paired with its End/Resume in
		/// finally.
		/// </summary>
		public void ClearRoots()
		{
			BeginUpdate();
			SuspendLayout();
			try
			{
				SelectedNode = null;
				Nodes.Clear();
				this.changeNotifier.Clear();
				this.changeNotifier.SetPIDL(null);
			}
			finally
			{
				EndUpdate();
				ResumeLayout();
			}
		}

		/// <summary>
		/// The node is expanded first so its children exist. Names are matched against display Text
		/// ignoring case, and the first match wins.
		/// </summary>
		public bool SelectSubFolder(string p_FolderName)
		{
			if (p_FolderName == null)
			{
				throw new ArgumentNullException("p_FolderName");
			}
			if (SelectedNode == null)
			{
				return false;
			}
			if (!SelectedNode.IsExpanded)
			{
				SelectedNode.Expand();
			}
			foreach (ShellTreeNode shellTreeNode in SelectedNode.Nodes)
			{
				if (shellTreeNode.Text.Equals(p_FolderName, StringComparison.OrdinalIgnoreCase))
				{
					SelectedNode = shellTreeNode;
					return true;
				}
			}
			return false;
		}

		[Description("Creates a new directory in the current folder.")]
		public void CreateDir(string p_Path, string p_FolderName, bool p_EditMode)
		{
			if (string.IsNullOrEmpty(p_FolderName))
			{
				p_FolderName = ShellStrings.GetVersionLabel();
			}
			string text = RenneBex.IO.Path.Combine(p_Path, p_FolderName);
			ShellHelpers.DragDropNative.CreateDirectoryOrWarn(text, ShowErrorMessages);
			ShellChangeNotifier.SendChangeNotify((NotificationEvents)8, text);
			if (p_EditMode)
			{
				FullRefresh();
				GotoFolderIdList(new ItemIdList(text), ShellTreeView.GotoFolderIdListAction.Edit);
			}
		}

		/// <summary>
		/// Returns true whenever SelectedNode.CreateFolder succeeds, even if the new node is not
		/// found afterward. A collapsed node is simply expanded, which fills it. An expanded node
		/// is SmartRefreshed first and re-expanded if the refresh collapsed it.
		/// </summary>
		public bool CreateDir(string p_FolderName, bool p_EditMode)
		{
			if (string.IsNullOrEmpty(p_FolderName))
			{
				p_FolderName = ShellStrings.GetVersionLabel();
			}
			bool result = false;
			if (SelectedNode != null && SelectedNode.CreateFolder(p_FolderName))
			{
				result = true;
				if (!SelectedNode.IsExpanded)
				{
					SelectedNode.Expand();
				}
				else
				{
					SmartRefresh();
					if (!SelectedNode.IsExpanded)
					{
						SelectedNode.Expand();
					}
				}
				foreach (object item in SelectedNode.Nodes)
				{
					ShellTreeNode shellTreeNode = item as ShellTreeNode;
					if (shellTreeNode != null && shellTreeNode.Text.Equals(p_FolderName, StringComparison.OrdinalIgnoreCase))
					{
						SelectedNode = shellTreeNode;
						if (p_EditMode)
						{
							// A 20 ms timer defers BeginEdit to a later message-loop tick instead
							// of calling it inside this method.
							editTimer = new Timer();
							editTimer.Interval = 20;
							editTimer.Tick += new EventHandler(OnEditTimerTick);
							editTimer.Start();
						}
						break;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Stopping the timer makes it fire only once. BeginEdit applies to whichever node is
		/// selected at tick time.
		/// </summary>
		private void OnEditTimerTick(object e, EventArgs m)
		{
			editTimer.Stop();
			SelectedNode.BeginEdit();
		}

		/// <summary>
		/// With no handler attached the node is always accepted; otherwise the handler's CanAdd
		/// decides.
		/// </summary>
		protected bool OnAddTreeNode(ShellTreeNode p_Node, ShellTreeNode p_Parent)
		{
			if (addTreeNodeHandler != null)
			{
				AddTreeNodeEventArgs addTreeNodeEventArgs = new AddTreeNodeEventArgs(p_Node, p_Parent);
				addTreeNodeHandler(this, addTreeNodeEventArgs);
				return addTreeNodeEventArgs.CanAdd;
			}
			return true;
		}

		protected ShellTreeNode CreateShellTreeNode (ShellTreeNode p_Parent, ShellBrowser pShellBrowser)
		{
			// On Windows 7 or later, with files shown under the desktop, a non-enumerable item
			// whose name matches ShellStrings.GetLabel is skipped.
			if (ShellBrowserBase.IsWindows7OrLater && ShowFiles && p_Parent.AbsoluteItemIdList.IsSpecialFolder(ShellFolder.Desktop))
			{
				if (pShellBrowser.GetShellObjectName().Equals(ShellStrings.GetLabel(), StringComparison.OrdinalIgnoreCase) && !pShellBrowser.IsEnumerable)
				{
					return null;
				}
			}
			if (!ShowOptionsShouldShow(pShellBrowser))
			{
				return null;
			}
			string name = pShellBrowser.GetShellObjectName();
			ShellTreeNode shellTreeNode = new ShellTreeNode(pShellBrowser.AbsoluteItemIdList, name, null, pShellBrowser.IsFolder, pShellBrowser.IsEnumerable || p_Parent.SpecialFolder == (ShellFolder)87);
			if (OnAddTreeNode(shellTreeNode, p_Parent))
			{
				// With files shown, only enumerable folders get an expand marker. Without files,
				// every node gets one and its real children are found on expansion.
				if (ShowFiles)
				{
					shellTreeNode.HasChildren = pShellBrowser.IsFolder && pShellBrowser.IsEnumerable;
				}
				else
				{
					shellTreeNode.HasChildren = true;
				}
				return shellTreeNode;
			}
			return null;
		}
	}
}
