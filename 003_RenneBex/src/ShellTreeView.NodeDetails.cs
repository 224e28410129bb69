/*
 * Keeps shell-backed tree nodes in step with the shell. It fills in each node's text, icon,
 * colour, check state and cut state. It reconciles an expanded node's children with a fresh
 * enumeration, and it rebuilds the image list when the icon size changes. RefreshNode drives the
 * work: it checks the node through its own ShellBrowser, calls CompleteDetails, then either
 * repopulates through FillFolder or enumerates and updates the children in place. Icon loading and
 * child probing run off the UI thread, and their results are applied through node.SetIcon and
 * SetNodeHasChildren.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

using RenneBex.IO;

namespace RenneBex
{
    public partial class ShellTreeView : TreeView, 
        IShellControl, IShellControlConnectorTarget, ISupportInitialize, ISupportInitializeNotification, IComparer, IShellCommandInvokable
    {
		#region Protected Properties

        /// <summary>
        /// Gets a value that determines whether the edit mode of the node is active.
        /// </summary>
        protected bool IsEditing
        {
            get
            {
                // Only the selected node is checked; RefreshNode uses this to hold back inserting
                // new children while a label edit is active.
                return SelectedNode != null && SelectedNode.IsEditing;
            }
        }
		
		#endregion Protected Properties
		
		#region Protected Methods

		/// <summary>
		/// Adds shell item to the TreeView.
		/// </summary>
		protected ShellTreeNode AddShellItem(ShellTreeNode pParent, ShellBrowser pShellBrowser)
		{
            // CreateShellTreeNode may return null; then nothing is inserted and null goes back to
            // the caller.
            ShellTreeNode node = CreateShellTreeNode(pParent, pShellBrowser);

            if (node != null)
            {
                // A DummyHasChildrenTreeNode at index 0 is the placeholder that gives the parent
                // an expand button, so it is dropped once a real child arrives.
                if (pParent.Nodes.Count > 0)
                    if (pParent.Nodes[0] is DummyHasChildrenTreeNode)
                        pParent.Nodes.RemoveAt(0);

                if (TopNode == null) { }
                // The node is placed at its sorted position rather than appended.
                pParent.InsertSorted(node);

                // The parent is expanded only if it already reports itself as populated.
                if (pParent.GetIsPopulated())
                {
                    pParent.Expand();
                }

                if (SelectedNode != null)
                {
                    // Insertions shift rows, so the view scrolls back to the selection.
                    SelectedNode.EnsureVisible();
                }
            }
            return node;
		}
		
		/// <summary>
		/// Completes the details of a node: text, icons, colors and check state.
		/// </summary>
        protected internal void CompleteDetails(ShellTreeNode p_Node, bool p_FullRefresh, ShellBrowser p_ShellBrowser)
		{
			// Without a browser argument, the name and attributes below are read from the
			// control's own browser field.
			if (p_ShellBrowser == null)
			{
				p_ShellBrowser = browser;
			}
			if (p_Node == null) { throw new ArgumentNullException("p_Node"); }
			
			string name = p_ShellBrowser.GetShellObjectName();
			// Text is assigned only when the ordinal comparison differs, so an unchanged node is
			// not touched.
			if (p_Node.Text.Equals(name, StringComparison.Ordinal) == false)
			{
				// update name if only changed
				p_Node.Text = name;
			}
			
			#region Update Images

			// An ImageIndex of -1 means no icon yet. A generic folder icon, or an extension-based
			// icon for files, is shown at once, and the item's own icon is then requested
			// asynchronously and applied through SetIcon.
			if(p_Node.ImageIndex == -1)
			{
				int index = -1;
				if(p_Node.IsFolder)
				{
					index = SystemImageList.GetFolderIconNumber(false, SystemImageListSize.Small);
				}
				else
				{
					index = SystemImageList.GetIndexFromExtension(Path.GetExtension(p_Node.FullPath));
				}
				p_Node.ApplyImageIndex(index);

				//asynchronous load custom icon, call node.SetIcon()
                SystemImageListHelper.FetchIconAsync(p_Node.AbsoluteItemIdList, p_Node.IsSelected, false, SystemImageListSize.Small, p_Node.SetIcon, GetInstanceHash());
            }
            else if (GetIconCache().IsIndexInRange(p_Node.ImageIndex) == false)
            {
                // An index that the current icon cache no longer covers counts as stale and is
                // fetched again, just like a missing one.
                p_Node.SelectedImageIndex = -1; //set to load an icon for the selected image too
                SystemImageListHelper.FetchIconAsync(p_Node.AbsoluteItemIdList, p_Node.IsSelected, false, SystemImageListSize.Small, p_Node.SetIcon, GetInstanceHash());
			}

			if (ShowFiles == false)
			{
                // When files are hidden, whether this node has children is probed on a worker
                // thread by EnumerateNodeItems, so the UI thread does not wait on the shell.
                WorkerThreadPool.Instance.QueueUserWorkItem(new WaitCallback(EnumerateNodeItems), p_Node, GetInstanceHash());
            }
		
			if (ShowOverlayIcons)
			{
				// Color.Empty turns a colour off. Encrypted is checked after compressed, so an
				// item that is both ends up in the encrypted colour.
				if (this.ShowColorCompressed != Color.Empty)
				{
					if (p_ShellBrowser.IsCompressed())
					{
						p_Node.ForeColor = ShowColorCompressed;
					}
				}
				if (this.ShowColorEncrypted != Color.Empty)
				{
					if (p_ShellBrowser.IsEncrypted())
					{
						p_Node.ForeColor = ShowColorEncrypted;
					}
				}
			}
			#endregion Update Images

            if (this.CheckBoxMode != CheckBoxMode.None)
            {
                // Check state is recomputed only when checkboxes are in use.
                p_Node.RefreshCheckState();
            }

			// Ghosted or hidden items are drawn dimmed through the Cut flag.
			if (p_ShellBrowser.HasAttributes(SFGAOF.GHOSTED | SFGAOF.HIDDEN))
			{
				p_Node.Cut = true;
			}
			
			if (p_FullRefresh && ShowOverlayIcons)
			{
                // The error mode change lasts only for the using block that starts the overlay
                // fetch.
                using (new ChangeErrorMode(ErrorModes.FailCriticalErrors))
                {
                    SystemImageListHelper.FetchIconAsync(p_Node.AbsoluteItemIdList, false, true, SystemImageListSize.Small, p_Node.SetIcon, GetInstanceHash());
				}
			}
			else
			{
				// Without a full refresh with overlays, any overlay image is cleared.
				p_Node.OverlayImage = -1;
			}

			// Raised last, once every detail of the node has been applied.
			OnFolderUpdated(new UpdateFolderEventArgs(this, p_Node));
		}

        internal void TryRefreshNode(ShellTreeNode node, bool recursive)
        {
            try
            {
                // Always a full refresh, including overlays. Any exception is swallowed, so the
                // caller gets no sign of failure.
                RefreshNode(node, recursive, true);
            }
            catch (Exception)
            {
            }
        }

        internal void NotifyNodeChanged(DummyHasChildrenTreeNode node, bool value)
        {
        }

        /// <summary>
        /// Refresh specific node.
        /// The node must be valid otherwise it gets removed.
        /// </summary>
        /// <param name="p_Node">The shell node</param>
        /// <param name="p_Recursive">Refresh recursively child nodes</param>
        /// <param name="p_FullRefresh">Full refresh, including the overlay icons</param>
        protected internal void RefreshNode(ShellTreeNode p_Node, bool p_Recursive, bool p_FullRefresh = false)
        {
            if (p_Node == null)
            {
                throw new ArgumentNullException("p_Node");
            }

            bool bNewItems = false;
            // A separate browser is built from the control's browser and disposed at the end, so
            // this enumeration works on its own instance.
            using (ShellBrowser p_ShellBrowser = new ShellBrowser(browser))
            {
                p_ShellBrowser.AbsoluteItemIdList = p_Node.AbsoluteItemIdList;

                // The Desktop node skips validation, CompleteDetails and the collapsed and
                // large-folder shortcuts, and goes straight to reconciling its children.
                if (!p_Node.AbsoluteItemIdList.IsSpecialFolder(ShellFolder.Desktop))
                {
                    if (!p_ShellBrowser.CheckIfValid(false))
                    {
                        // An item that no longer resolves in the shell is removed along with its
                        // subtree.
                        p_Node.Remove();
                        return;
                    }

                    CompleteDetails(p_Node, p_FullRefresh, p_ShellBrowser);
                    // For a collapsed node, loaded children are discarded and HasChildren is set
                    // again. This keeps the expand button and lets the next expand load fresh
                    // items.
                    if (!p_Node.IsExpanded)
                    {
                        if (p_Node.HasChildren)
                        {
                            p_Node.Nodes.Clear();
                            p_Node.HasChildren = true;
                        }
                        return;
                    }

                    // Nodes with more than 500 children, or nodes that are not special folders,
                    // are repopulated wholesale by FillFolder. So the in-place update below only
                    // runs for Desktop and for expanded special folders with at most 500 children.
                    if (p_Node.Nodes.Count > 500 || p_Node.SpecialFolder == ShellFolder.None)
                    {
                        FillFolder(p_Node);
                        return;
                    }

                    p_ShellBrowser.BrowseObject();
                }

                // Mark and sweep: every child is marked as not visible, items found in the
                // enumeration are marked again, and the cleanup loop removes the rest.
                foreach (TreeNode pCheckNode in p_Node.Nodes)
                {
                    ShellTreeNode pCheckTNode = pCheckNode as ShellTreeNode;
                    if (pCheckTNode != null)
                    {
                        pCheckTNode.SetIsVisibleInTree(false);
                    }
                }

                try
                {
                    while (p_ShellBrowser.Next())
                    {
                        if (ShowOptionsShouldShow(p_ShellBrowser))
                        {
                            // Existing children are matched by absolute item ID list, not by
                            // display name.
                            ShellTreeNode existingnode = FindNodeByIdList(p_Node, p_ShellBrowser.AbsoluteItemIdList, p_ShellBrowser);
                            if (existingnode != null)
                            {
                                if (p_ShellBrowser.FolderIdList.IsSpecialFolder(ShellFolder.MyComputer))
                                {
                                    var fstext = p_ShellBrowser.GetShellObjectName();
                                    if (fstext.Equals(existingnode.Text, StringComparison.OrdinalIgnoreCase) == false)
                                    {
                                        // update name if only changed
                                        existingnode.Text = fstext;
                                    }
                                }

                                // OnAddTreeNode can veto. A vetoed node stays unmarked and is
                                // removed in the cleanup unless it is still loading.
                                if (OnAddTreeNode(existingnode, existingnode.Parent))
                                {
                                    existingnode.SetIsVisibleInTree(true);
                                    existingnode.SetIsLoading(false);
                                    // A node gets an expand button if it is a folder while files
                                    // are shown, or if the shell reports subfolders.
                                    existingnode.HasChildren = (ShowFiles && p_ShellBrowser.IsFolder)
                                        || p_ShellBrowser.HasSubFolders;

                                    string text = p_ShellBrowser.GetShellObjectName();
                                    if (text.Equals(existingnode.Text, StringComparison.OrdinalIgnoreCase) == false)
                                    {
                                        // update name if only changed
                                        existingnode.Text = text;
                                    }
                                }
                            }
                            else if (!IsEditing)
                            {
                                // Added only while no label is being edited; the flag triggers a
                                // Sort at the end.
                                AddShellItem(p_Node, p_ShellBrowser);
                                bNewItems = true;
                            }
                        }
                    }
                }
                catch (SystemException innerException)
                {
                    // Shell errors during enumeration go to the handler. The cleanup below then
                    // works with whatever marks were set before the failure.
                    ExceptionHandler.HandleException(innerException, ExceptionHandlingType.ShellException, "");
                }

                if (SelectedNode != null)
                {
                    // If the selected node was not found again and is not loading, the selection
                    // moves to its parent, which is then expanded.
                    if (!SelectedNode.GetIsVisibleInTree())
                    {
                        if (!SelectedNode.GetIsLoading())
                        {
                            if (SelectedNode.Parent != null)
                            {
                                SelectedNode = SelectedNode.Parent;
                                SelectedNode.Expand();
                            }
                        }
                    }
                }

                Int32 i = 0;
                // The index advances only when a node is kept. After RemoveAt, the next node
                // slides into position i. For example, with [A, B, C] and B unmarked, i=1 removes
                // B and then checks C at index 1.
                while (i < p_Node.Nodes.Count)
                {
                    // Placeholder dummy nodes are never removed by this cleanup.
                    if (p_Node.Nodes[i] == null || p_Node.Nodes[i] is DummyHasChildrenTreeNode)
                    {
                        i++;
                        continue;
                    }

                    ShellTreeNode tn = p_Node.Nodes[i] as ShellTreeNode;
                    //Clean up nodes
                    if (!tn.GetIsVisibleInTree() && !tn.GetIsLoading())
                    {
                        p_Node.Nodes.RemoveAt(i);
                        // Removals also set the flag, so the list is re-sorted after any change.
                        bNewItems = true;
                        continue;
                    }

                    // recursive refresh
                    if (p_Recursive == true)
                    {
                        // The recursion also reaches collapsed children, where it stops right
                        // after their details are refreshed.
                        RefreshNode(tn, p_Recursive, p_FullRefresh);
                    }

                    i++;
                }
            }

            if (bNewItems)
            {
                //sorts the list
                p_Node.Sort();
            }
        }
        #endregion Protected Methods

        #region Private Methods

        private void EnumerateNodeItems(object state)
        {
            // Runs on a worker thread, and state must be a ShellTreeNode.
            ShellTreeNode node = state as ShellTreeNode;
            if (node == null)
            {
                throw new ArgumentNullException("state");
            }

            // A node already detached from its tree needs no update.
            TreeView treeView = node.TreeView;
            if (treeView == null)
            {
                return;
            }

            using (ShellBrowser itemBrowser = new ShellBrowser())
            {
                // Without a handle, or while disposing, there is nothing left to post the result
                // to.
                if (!treeView.IsHandleCreated || treeView.Disposing)
                {
                    return;
                }

                try
                {
                    itemBrowser.AbsoluteItemIdList = node.AbsoluteItemIdList;
                    bool hasSubFolders = itemBrowser.HasSubFolders;
                    bool isEnumerable = itemBrowser.IsEnumerable;
                    // Children are shown only if the item both has subfolders and can be
                    // enumerated.
                    SetNodeHasChildren(node, hasSubFolders & isEnumerable);
                }
                catch (InvalidOperationException)
                {
                }
            }
        }

        private void SetNodeHasChildren(ShellTreeNode node, bool hasChildren)
        {
            try
            {
                // The HasChildren change is moved to the UI thread. Exceptions thrown while the
                // control is closing are ignored.
                if (this.InvokeRequired)
                {
                    this.BeginInvoke(new MethodInvoker(delegate { node.HasChildren = hasChildren; }));
                }
                else
                {
                    node.HasChildren = hasChildren;
                }
            }
            catch (InvalidAsynchronousStateException)
            {
            }
            catch (InvalidOperationException)
            {
            }
        }
		
		/// <summary>
		/// Starts the refresh timer.
		/// </summary>
		private void StartRefreshTimer()
		{
			// The timer is created once with a 3000 ms interval; later calls only restart it.
			if (expandTimer == null)
			{
				expandTimer = new System.Windows.Forms.Timer();
				expandTimer.Interval = 3000;
				expandTimer.Tick += OnRefreshTimerTick;
			}
			
			expandTimer.Start();
		}
		
		/// <summary>
		/// Refreshes the network node on timer ticks.
		/// </summary>
		private void OnRefreshTimerTick(object sender, System.EventArgs e)
		{
			// nodeSpacing counts ticks. Ticks 1 to 3 just count, and on tick 4 the timer stops and
			// the count resets. The refresh still runs on that tick, giving four refreshes about
			// three seconds apart.
			nodeSpacing = nodeSpacing + 1;
			
			if (nodeSpacing > 3)
			{
				expandTimer.Stop();
				nodeSpacing = 0;
			}
			
			ShellTreeNode ret1 = null;
			// The Network node is looked up without forcing expansion, and the extra ref result is
			// not used.
			ShellTreeNode ret = FindNode(new ItemIdList(ShellFolder.Network), false, ref ret1);
			
			if (!(ret == null))
			{
				if (this.IsDisposed == false && this.Disposing == false)
				{
					try
					{
						// A shallow refresh without overlay icons.
						RefreshNode(ret, false, false);
						if (!(SelectedNode == null))
						{
							SelectedNode.EnsureVisible();
						}
					}
					catch (ObjectDisposedException)
					{
						// just ignore
					}
				}
			}
		}
		
		/// <summary>
		/// ImageList changed (DPI change, Icon sizes)
		/// </summary>
		/// <param name="largeIcons">Selects wich size to retrieve</param>
		private void ApplyIconSize(bool largeIcons)
		{
		    // BeginUpdate and EndUpdate wrap the swap, so the tree redraws once.
		    this.BeginUpdate();

		    var tmpImageList = iconCache;
		    if (tmpImageList != null)
		    {
		        // The old cache is disposed before its replacement is created below.
		        tmpImageList.Dispose();
		    }

			// Retrieve the ImageList for the specified size
			SystemImageListSize lessValue = largeIcons ? SystemImageListSize.Large : SystemImageListSize.Small;
			// The indent is 35 or 19 pixels, scaled for the current DPI.
			int indent = CommonHelpFunctions.ScaledPixels(largeIcons ? 35 : 19);

		    iconCache = ShellImageListHelper.CreateForDpi(lessValue, DPIHelper.GetCurrentDPI(this.Handle), baseImageList);
		    this.Indent = indent;
		    this.ImageList = iconCache.GetOrCreateImageList();
		    Size imageSize = iconCache.GetOrCreateImageList().ImageSize;
		    // Row height is the image height plus a scaled margin; for example, an image 16 high
		    // plus a scaled value of 10 gives 26.
		    this.ItemHeight = imageSize.Height + CommonHelpFunctions.ScaledPixels(10);

		    // Runs the shared worker over every root node after the image list has changed.
		    EnsureSharedWorker();
		    this.EndUpdate();
		}
		
		private void EnsureSharedWorker()
		{
			// The worker is created once, stored on CheckboxRefreshState, and reused by later
			// calls.
			CheckboxRefreshWorker worker = CheckboxRefreshState.ResetImageIndexesHandler;
			if (worker == null)
			{
				worker = new CheckboxRefreshWorker(CheckboxRefreshState.Instance.ResetImageIndexes);
				CheckboxRefreshState.ResetImageIndexesHandler = worker;
			}
				
			InvokeRecursiveForRoots(worker, null);
		}
		#endregion Private Methods
		
		#region Public Methods
		
		/// <summary>
		/// Applies the Explorer theme on Windows Vista or later.
		/// </summary>
		public void EnableSystemStyles()
		{
			// On older systems the call changes nothing.
			if (ShellBrowserBase.IsVistaOrLater)
			{
				// The base property is set directly, so the overriding ShowLines setter below does
				// not block it.
				base.ShowLines = false;
				WindowsThemes.NativeMethods.SetWindowThemeChecked(this.Handle, "explorer", null);
			}
		}

        #endregion Public Methods

        #region Public Properties

        /// <summary>
        /// Set the icon size. True for LargeIcons, false for SmallIcons.
        /// </summary>
        [Category("ShellBrowser")]
        [Browsable(true)]
        [DefaultValue(false)]
        [Description("Set the icon size. True for LargeIcons, false for SmallIcons.")]
        public bool LargeIcons
        {
            get
            {
                // The icon size is kept in pendingRootRebuild.
                return pendingRootRebuild;
            }
            set
            {
                if (pendingRootRebuild == value)
                    return;

                pendingRootRebuild = value;
                // During initialization the value is only stored, and the image list is not
                // switched here.
                if (IsInitializing == false)
                {
                    ApplyIconSize(value); // switch ImageList
                }
            }
        }

        /// <summary>
        /// Determines whether the tree view control displays lines to show the hierarchy of nodes.
        /// </summary>
        [DefaultValue(false)]
        [Browsable(false)]
        public new bool ShowLines
        {
            get
            {
                return base.ShowLines;
            }
            set
            {
                // With system styles on Vista or later, the value is ignored. In the designer,
                // trying to turn lines on shows a warning.
                if (this.UseSystemStyles)
                {
                    if (ShellBrowserBase.IsVistaOrLater)
                    {
                        if (value)
                        {
                            if (this.DesignMode)
                            {
                                if (base.ShowLines != value)
                                {
                                    MessageBox.Show(Resources.GetTreeViewShowLinesWarning());
                                }
                            }
                        }
                        return;
                    }
                }

                base.ShowLines = value;
            }
        }

        /// <summary>
        /// Find the exact node in the shell - or close enough to it
        /// </summary>
        /// <param name="pItemIdList"></param>
        /// <param name="pForceExpand">Expand parenthood as part of the recursive search</param>
        protected internal ShellTreeNode FindNode(ItemIdList pItemIdList, bool pForceExpand)
        {
            ShellTreeNode n = null;
            // The extra result from the ref overload is discarded.
            return FindNode(pItemIdList, pForceExpand, ref n);
        }

        #endregion Public Properties
    }
}
