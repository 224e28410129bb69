/*
 * Finds the tree node for an absolute item id list and then selects, edits, refreshes, deletes,
 * adds or checks it. FindNode searches the subtree under the selected node's parent first, then
 * each root sibling. It descends only into nodes whose list is a parent of the target and reports
 * the deepest such ancestor it passed. When no exact node exists, GotoFolderIdList builds the
 * missing levels under that ancestor, using one temporary ShellBrowser per level. The context-menu
 * and rename paths raise OnBeforeInvokeCommand, which may cancel a command before the external
 * handler sees it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing.Design;
using System.Drawing;
using RenneBex;
using System.ComponentModel.Design;
namespace RenneBex {
  public partial class ShellTreeView : TreeView, IShellControl, IShellControlConnectorTarget, global::System.ComponentModel.ISupportInitialize, ISupportInitializeNotification, IComparer, IShellCommandInvokable {

    #region Functions

    /// <summary>
    /// Returns the node matching pItemIdList, or null. When the result is null, pNearestParent may
    /// hold the deepest loaded ancestor found, which GotoFolderIdList uses to build missing levels.
    /// </summary>
    protected internal ShellTreeNode FindNode(ItemIdList pItemIdList, bool pForceExpand, ref ShellTreeNode pNearestParent) {
      ShellTreeNode e = null;
      ShellTreeNode p = null;
      ShellTreeNode x = RootNode;
      // Searching the selected node's parent first finds targets near the current selection
      // without scanning from the roots.
      ShellTreeNode y = SelectedNode == null ? null : SelectedNode.Parent;
      if(y != null) {
        p = FindNode(y, pItemIdList, pForceExpand, ref e);
        if(p != null) {
          return p;
        }
        if(e != null) {
          pNearestParent = e;
        }
      }
      while(x != null) {
        // Skips the subtree already searched above; this only applies when the selected node's
        // parent is itself a root sibling.
        if(x == y) {
          x = (ShellTreeNode)x.NextNode;
          continue;
        }
        p = FindNode(x, pItemIdList, pForceExpand, ref e);
        if(p != null) {
          return p;
        }
        if(e != null) {
          // Keeps the deeper ancestor by comparing id counts: an ancestor with 3 ids replaces one
          // with 2, but not the reverse.
          if(pNearestParent == null || pNearestParent.AbsoluteItemIdList.Count < e.AbsoluteItemIdList.Count) {
            pNearestParent = e;
          }
        }
        x = (ShellTreeNode)x.NextNode;
      }
      return null;
    }
    /// <summary>
    /// Recursive search below pStartNode. A null target throws, an invalid target or a start node
    /// without a valid list gives null, and an exact match returns the start node itself.
    /// </summary>
    protected internal ShellTreeNode FindNode(ShellTreeNode pStartNode, ItemIdList pItemIdList, bool pForceExpand, ref ShellTreeNode pNearestParent) {
      if(pItemIdList == null) {
        throw new ArgumentNullException("pItemIdList");
      }
      if(pItemIdList.IsInvalid) {
        return null;
      }
      if(pStartNode == null || !((global::RenneBex.ItemIdListBase2)pStartNode.AbsoluteItemIdList != null) || ((global::RenneBex.ItemIdListBase2)pStartNode.AbsoluteItemIdList).IsInvalid) {
        return null;
      }
      if(pStartNode.MatchesItemIdList(pItemIdList)) {
        return pStartNode;
      }
      // The search descends only into ancestors of the target, with one extra case: a Desktop
      // target under a MyComputer node. Each ancestor is recorded before recursing, so deeper
      // calls overwrite it with closer ones.
      if(!!pStartNode.AbsoluteItemIdList.IsParentOf(pItemIdList) || pItemIdList.SpecialFolder == ShellFolder.Desktop && pStartNode.SpecialFolder == ShellFolder.MyComputer) {
        pNearestParent = pStartNode;
        // True when real children are already loaded, that is, the first child is not a
        // DummyHasChildrenTreeNode placeholder.
        bool e = pStartNode.HasChildren && !(pStartNode.Nodes[0] is DummyHasChildrenTreeNode);
        // A collapsed node with no loaded children is not expanded unless it is already populated
        // or pForceExpand is set. This keeps plain lookups from loading folders.
        if(!pStartNode.IsExpanded && !e && !(pStartNode.GetIsPopulated() || pForceExpand)) {
          return null;
        }
        // Loads real children by expanding. HasChildren is set first, presumably so the expansion
        // actually happens.
        if(!e && (!pStartNode.IsExpanded || pStartNode.GetIsPopulated())) {
          pStartNode.HasChildren = true;
          pStartNode.Expand();
        }
        foreach(TreeNode m in pStartNode.Nodes) {
          // A placeholder means no real children follow, so the loop stops there.
          if(m is DummyHasChildrenTreeNode) {
            break;
          }
          ShellTreeNode p = this.FindNode((ShellTreeNode)m, pItemIdList, pForceExpand, ref pNearestParent);
          if(p != null) {
            return p;
          }
        }
        return null;
      }else {
        return null;
      }
    }
    protected bool GotoFolderIdList(ItemIdList p_ItemIdList) { 
      return GotoFolderIdList(p_ItemIdList, GotoFolderIdListAction.Select);
    }
    /// <summary>
    /// Returns false for invalid or search-folder lists, an empty tree, or a target that cannot be
    /// reached. Returns true once the action has been applied to a node.
    /// </summary>
    public bool GotoFolderIdList(global::RenneBex.ItemIdList p_ItemIdList, GotoFolderIdListAction p_Action) {
      if(p_ItemIdList == null) {
        throw new ArgumentNullException("p_ItemIdList");
      }
      if(p_ItemIdList.IsInvalid) {
        return false;
      }
      if(p_ItemIdList.IsSearchFolder) {
        return false;
      }
      if(RootNode == null) {
        return false;
      }
      // Selecting what is already selected succeeds at once, without a wait cursor or any search.
      if(p_Action == GotoFolderIdListAction.Select && SelectedNode != null && SelectedNode.AbsoluteItemIdList != null && SelectedNode.MatchesItemIdList(p_ItemIdList)) {
        return true;
      }
      var cu = new SetCursor((p_Action == GotoFolderIdListAction.Select) ? Cursors.WaitCursor : Cursor.Current);
      try {
        if(RootNode == null) {
          return false;
        }
        ShellTreeNode tNearestParent = null;
        // Only Select and Edit may force collapsed nodes open during the search. Other actions
        // look only at nodes that are already loaded.
        bool iCheck = (p_Action == GotoFolderIdListAction.Select) || (p_Action == GotoFolderIdListAction.Edit);
        ShellTreeNode tSTN = FindNode(p_ItemIdList, iCheck, ref tNearestParent);
        if(tSTN == null) {
          if(tNearestParent == null) {
            return false;
          }
        }
        ShellTreeNode tRecentParent = null;
        if(tSTN == null) {
          if(p_Action == GotoFolderIdListAction.Edit) {
            return false;
          }
          // For Delete or Check, a collapsed direct parent of the target is reset instead: its
          // children are cleared and HasChildren is set, so the next expansion reloads them.
          if((p_Action == GotoFolderIdListAction.Delete) || (p_Action == GotoFolderIdListAction.Check)) {
            if(tNearestParent.AbsoluteItemIdList.Equals(p_ItemIdList.Parent)) {
              if(!(tNearestParent.IsExpanded)) {
                tNearestParent.Nodes.Clear();
                tNearestParent.HasChildren = true;
                return true;
              }
            }
          }
          // Without an exact node, Delete ends here with false.
          if((p_Action == GotoFolderIdListAction.Edit) || (p_Action == GotoFolderIdListAction.Delete)) {
            return false;
          }
          // RefreshParent becomes a Refresh of the nearest ancestor. That action is not in the
          // building condition below, so tSTN keeps this node.
          if(p_Action == GotoFolderIdListAction.RefreshParent) {
            p_Action = GotoFolderIdListAction.Refresh;
            tSTN = tNearestParent;
          }
          // Missing levels are built for Select; for Add only when the ancestor's children are
          // loaded; and for Check only when the ancestor is the target's direct parent.
          if((p_Action == GotoFolderIdListAction.Select)
            || ((p_Action == GotoFolderIdListAction.Add) && (tNearestParent.GetFlag(NodeFlags.ChildrenLoaded)))
            || ((p_Action == GotoFolderIdListAction.Check) && (tNearestParent.AbsoluteItemIdList.Equals(p_ItemIdList.Parent)))
        ) {
            tRecentParent = tNearestParent;
            // Example: the target has 5 ids and the ancestor has 3. The loop builds the node for
            // GetPart(0, 4), then the node for GetPart(0, 5), each under the one before it.
            while(tRecentParent.AbsoluteItemIdList.Count < p_ItemIdList.Count) {
              ItemIdList tPartialPath = p_ItemIdList.GetPart(0, tRecentParent.AbsoluteItemIdList.Count + 1);
              ShellTreeNode tNewChild = null;
              var ts = new ShellBrowser(browser);
              try {
                ts.AbsoluteItemIdList = tPartialPath;
                // Select reuses a child that is already loaded before adding a new one. Other
                // actions always add.
                if(p_Action == GotoFolderIdListAction.Select) {            
                  ShellTreeNode tFoundTemp = null;
                  tNewChild = FindNode(tRecentParent, tPartialPath, false, ref tFoundTemp);
                  if(tNewChild == null) {
                    tNewChild = AddShellItem(tRecentParent, ts);
                  }
                } else {
                  tNewChild = AddShellItem(tRecentParent, ts);              
                }
              } finally {
                if(ts != null) {
                  ts.Dispose();
                }
              }
              // For Check, a level that cannot be added still counts as success.
              if((tNewChild == null) && (p_Action == GotoFolderIdListAction.Check)) {
                return true;
              }
              tRecentParent = tNewChild;
              // For other actions, a failed add stops the walk. tSTN stays null, so the method
              // returns false.
              if(tRecentParent == null) {
                break;
              }
              // Intermediate levels are marked loading and expanded, so the path appears open down
              // to the target.
              if((p_Action == GotoFolderIdListAction.Select) && (tRecentParent.AbsoluteItemIdList.Count < p_ItemIdList.Count)) {
                tRecentParent.SetIsLoading(true);
                tRecentParent.HasChildren = true;
                tRecentParent.Expand();
              }
            }
          }
        }
        // The deepest node built becomes the node the action applies to.
        if(tRecentParent != null) {
          tSTN = tRecentParent;
        }
        if(tSTN != null) {
          switch(p_Action) {

            case GotoFolderIdListAction.Refresh:
              TryRefreshNode(tSTN, !string.IsNullOrEmpty(RootedAtFileSystemFolder));
              break;

            case GotoFolderIdListAction.RefreshParent:
              if(tSTN.Parent != null) {
                TryRefreshNode(tSTN.Parent, false);
              } else {
                tSTN.LoadDetails();
              }
              break;

            case GotoFolderIdListAction.Select:
              SetTimerInterval(0);
              SelectedNode = tSTN;
              if(IsInitialized && Visible && SelectedNode != null) {
                SelectedNode.EnsureVisible();
              }
              break;
            case GotoFolderIdListAction.Delete:
              // Deleting the selected node moves the selection to its parent. Begin and end
              // updates pair up: with 2 siblings, BeginUpdate runs because the count is 2 > 1, and
              // EndUpdate runs because the count is 1 > 0 after removal. With 1 sibling, neither
              // runs.
              if(tSTN.IsSelected) {
                SetTimerInterval(0);
                ShellTreeNode tParent = tSTN.Parent;
                if(controlConnector != null) {
                  if(tParent != null) {
                    if(tParent.Nodes.Count > 1) {
                      controlConnector.BeginUpdate();
                    }
                  }
                }
                try {
                  tSTN.Remove();
                } finally {
                  if(controlConnector != null) {
                    if(tParent != null) {
                      if(tParent.Nodes.Count > 0) {
                        controlConnector.EndUpdate();
                      }
                    }
                  }
                }
                SelectedNode = tParent;
              } else {
                // Removing an unselected node leaves the selection unchanged.
                tSTN.Remove();
              }
              break;

            case GotoFolderIdListAction.Edit:

              SetTimerInterval(0);

              // Edit selects the node before starting label editing on it.
              SelectedNode = tSTN;
              SelectedNode.BeginEdit();
              break;
          }
          return true;
        }
      } finally {
        if(cu != null) {
          cu.Dispose();
        }
      }
      return false;
    }
    /// <summary>
    /// Calls the worker once on each root sibling, without descending into children.
    /// </summary>
    private void InvokeForRootSiblings(CheckboxRefreshWorker p_Method, object p_Sender) {
      ShellTreeNode tFirst = RootNode;
      while(tFirst != null) {
        p_Method.Invoke(tFirst, p_Sender);
        tFirst = (ShellTreeNode)tFirst.NextNode;
      }
    }
    private void InvokeRecursive(TreeNode p_Parent, CheckboxRefreshWorker p_Method, object p_Sender) {
      // Non-shell nodes and dirty nodes are skipped together with their whole subtree.
      if(p_Parent == null || !(p_Parent is ShellTreeNode) || ((ShellTreeNode)p_Parent).GetIsDirty()) {
        return;
      }
      p_Method.Invoke((ShellTreeNode)p_Parent, p_Sender);
      foreach(TreeNode tNode in p_Parent.Nodes) {
        InvokeRecursive(tNode, p_Method, p_Sender);
      }
    }
    /// <summary>
    /// Walks every root sibling and recurses through each one's subtree with the same worker.
    /// </summary>
    private void InvokeRecursiveForRoots(CheckboxRefreshWorker p_Method, object p_Sender) {
      TreeNode tFirst = RootNode;
      while(tFirst != null) {
        InvokeRecursive(tFirst,p_Method, p_Sender);
        tFirst = tFirst.NextNode;
      }
    }
    /// <summary>
    /// Rename from a context menu edits the node the menu was opened for, falling back to the
    /// selected node. beginEditPending is set before each BeginEdit call.
    /// </summary>
    internal void OnRenameItemSelected(object sender, EventArgs e) {
      ShellTreeNode tSTN = this.editingNode;
      if(tSTN != null) {
        beginEditPending = true;
        tSTN.BeginEdit();
        return;
      }
      if(SelectedNode != null) {
        beginEditPending = true;
        SelectedNode.BeginEdit();
      }
    }
    /// <summary>
    /// Raises a Rename before-command for the selected node, which must be non-null. Returns false
    /// if any handler cancels it.
    /// </summary>
    private bool ConfirmRename() {
      CysarenItemIdListCollection iIdLs = new CysarenItemIdListCollection();
      iIdLs.Add(SelectedNode.AbsoluteItemIdList);
      BeforeShellCommandEventArgs eBSC = new BeforeShellCommandEventArgs(ShellCommand.Rename, iIdLs);
      OnBeforeInvokeCommand(eBSC);
      return !eBSC.Cancel;
    }
    #endregion
    public string DisplayContextMenu(System.Drawing.Point p) {
      return this.ShowContextMenuForNode(this.SelectedNode, p);
    }
    /// <summary>
    /// Shows the shell context menu for the node and returns the string from ShowContextMenuCore.
    /// Returns an empty string for dirty nodes or when ShowContextMenu is off.
    /// </summary>
    public string ShowContextMenuForNode(ShellTreeNode p_ShellTreeNode, Point p) {

      if(p_ShellTreeNode == null) {
        throw new ArgumentNullException("p_ShellTreeNode");
      }
      if(p_ShellTreeNode.GetIsDirty()) {
        return string.Empty;
      }
      if(!ShowContextMenu) {
        return string.Empty;
      }
      ShellBrowser tShellBrowser = new ShellBrowser(browser);

      try {
        // editingNode holds the target while the menu is open, so OnRenameItemSelected renames
        // this node and not the selection.
        editingNode = p_ShellTreeNode;
        if(LabelEdit) {
          tShellBrowser.RenameItemSelected += this.OnRenameItemSelected;
        }
        tShellBrowser.AbsoluteItemIdList = p_ShellTreeNode.AbsoluteItemIdList;
        string tResult = tShellBrowser.ShowContextMenuCore(this.PointToScreen(p), this.ContextMenuStrip, this);
        editingNode = null;
        tShellBrowser.RenameItemSelected -= this.OnRenameItemSelected;
        return tResult;
      }finally {
        if(tShellBrowser != null) {
          tShellBrowser.Dispose();
        }
      }
    }
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void OnBeforeInvokeCommand(BeforeShellCommandEventArgs e) {
      // Pin to home on a FolderView item, while the selected node is not FolderView, pins the
      // selected node through a separate browser and cancels the original command.
      if(ShellCommand.IsPinToHome(e.Verb)) {
        ShellFolder tSpecialFolder = e.Items[0].SpecialFolder;
        if(tSpecialFolder == ShellFolder.FolderView && SelectedNode != null) {
          if(!SelectedNode.AbsoluteItemIdList.IsSpecialFolder(ShellFolder.FolderView)) {
            using(ShellBrowser tSB = new ShellBrowser()) {
              tSB.AbsoluteItemIdList = SelectedNode.AbsoluteItemIdList;
              tSB.InvokeCommandOnSelected(ShellCommand.PinToHome);
            }
            e.Cancel = true;
          }
        }
      }
      // Paste with an operation handler first copies the clipboard's file-drop list into
      // clipboardPaths.
      if(this.operationHandler != null && e.Verb == ShellCommand.Paste) {
        clipboardPaths = new PathCollection();
        clipboardPaths.Add(System.Windows.Forms.Clipboard.GetFileDropList());
      }
      // The external handler runs last and may receive an argument that is already cancelled.
      if(beforeShellCommandHandler != null) {
        beforeShellCommandHandler(this, e);
      }
    }
  }
}
