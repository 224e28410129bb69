/*
 * Runs shell commands on the selected node, reports selection changes to a connected control, and
 * acts as both source and target for shell drag-and-drop. InvokeCommandOnSelected runs a command
 * through a temporary ShellBrowser set to the selected node. OnAfterInvokeCommand then maps the
 * verb to operation notifications and refreshes or cut-marks nodes. OnAfterSelect may redirect the
 * selection to a link target before calling InformPathChanged, which either defers through
 * changeTimer or sends the folder and file to the connector at once. The drag overrides share
 * anchorNode, dragDataObject, dragOverNode, dropTarget and dragDropHelper: OnItemDrag starts an
 * outgoing drag, and OnDragEnter, OnDragOver and OnDragLeave create, forward to and clear the
 * per-node shell drop target and the drag image helper.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Runtime.InteropServices.ComTypes;
using RenneBex.Com;
using RenneBex;

namespace RenneBex
{
    public partial class ShellTreeView : TreeView, 
        IShellControl,
        IShellControlConnectorTarget, 
        ISupportInitialize,
        ISupportInitializeNotification, 
        IComparer,
        IShellCommandInvokable
    {
        #region IShellCommandInvokable Members and Overrides

        /// <summary>
        /// Operation notifications are raised only when an operation handler is set. The undelete
        /// refresh, the paste refresh and the cut marking below happen either way.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void OnAfterInvokeCommand(ShellCommandEventArgs e)
        {
            // The context carries this control and the event args, so the copy notification can be
            // raised later through BeginInvoke.
            ShellTreeView.CommandContext context = new ShellTreeView.CommandContext();
            context.Owner = this;
            context.Args = e;
            if (this.operationHandler != null)
            {
                if (ShellCommand.IsDelete(e.Verb))
                {
                    // A delete is reported as both a deletion and a removal of every path in
                    // e.Paths.
                    this.OnOperation(ShellOperation.Delete | ShellOperation.Remove, e.Paths, null, e.Error);
                }
                else if (ShellCommand.IsPaste(e.Verb))
                {
                    // For a paste, the items reported are the paths recorded in clipboardPaths,
                    // and the first event path is passed as the target.
                    this.OnOperation(ShellOperation.Paste | ShellOperation.Add, this.clipboardPaths, e.Paths[0], e.Error);
                }
                else if (ShellCommand.IsCut(e.Verb))
                {
                    // Only the first event path is reported as cut.
                    this.RaiseOperationForPath(ShellOperation.Cut, e.Paths[0], null, e.Error);
                }
                else if (ShellCommand.IsCopy(e.Verb))
                {
                    // Copy is not raised inline: it is queued with BeginInvoke and runs later on
                    // the control's thread.
                    base.BeginInvoke(new MethodInvoker(context.RaiseCopyOperation));
                }
            }
            // An undelete reloads the whole tree instead of a single node.
            if (ShellCommand.IsUndelete(e.Verb))
            {
                this.FullRefresh();
                return;
            }
            // A paste into a selected folder reloads only that node's children. SelectedNode is
            // dereferenced here, so it must not be null for a paste.
            if (ShellCommand.IsPaste(e.Verb) && this.SelectedNode.IsFolder)
            {
                this.SelectedNode.Refresh(false);
                return;
            }
            // At most one node carries the cut mark: the previous cut node is cleared before the
            // selected node is marked.
            if (ShellCommand.IsCut(e.Verb))
            {
                if (this.cutNode != null)
                {
                    this.cutNode.Cut = false;
                }
                this.cutNode = this.SelectedNode;
                this.SelectedNode.Cut = true;
            }
        }
        #endregion

        #region IShellCommandInvokable Members

        /// <summary>
        /// Returns false when nothing is selected. Returns true without calling the shell when a
        /// BeforeInvokeCommandOnSelected handler sets InvocationProcessed. Otherwise returns the
        /// result of ShellBrowser.InvokeCommand.
        /// </summary>
        public bool InvokeCommandOnSelected(ShellCommand pCommand)
        {
            if (pCommand == null)
            {
                throw new ArgumentNullException("pCommand");
            }
            bool flag = false;
            if (this.SelectedNode == null)
            {
                return flag;
            }
            InvokeCommandEventArgs invokeCommandEventArgs = new InvokeCommandEventArgs(pCommand);
            this.OnBeforeInvokeCommandOnSelected(invokeCommandEventArgs);
            if (invokeCommandEventArgs.InvocationProcessed)
            {
                return true;
            }
            // The command runs through a new ShellBrowser built from this.browser and set to the
            // selected node's absolute ID list. It is disposed in the finally block even if
            // invocation throws.
            ShellBrowser shellBrowser = new ShellBrowser(this.browser);
            try
            {
                shellBrowser.AbsoluteItemIdList = this.SelectedNode.AbsoluteItemIdList;
                flag = shellBrowser.InvokeCommand(pCommand, this, null);
                // After a rename command, label editing starts on the node whatever InvokeCommand
                // returned.
                if (ShellCommand.IsRename(pCommand))
                {
                    this.SelectedNode.BeginEdit();
                }
            }
            finally
            {
                if (shellBrowser != null)
                {
                    shellBrowser.Dispose();
                }
            }
            return flag;
        }
        #endregion        

        /// <summary>
        /// Searches only the direct children of folder, comparing absolute ID lists with Equals.
        /// Returns null when no child matches, including when a child's ID list is null.
        /// </summary>
        private ShellTreeNode FindNodeByIdList(ShellTreeNode folder, ItemIdList pidl, ShellBrowser shl)
        {
            foreach (TreeNode treeNode in folder.Nodes)
            {
                ShellTreeNode node = treeNode as ShellTreeNode;
                if (node != null && node.AbsoluteItemIdList != null && node.AbsoluteItemIdList.Equals(pidl))
                {
                    return node;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns without effect when there is no connector or no node. Before initialization,
        /// only the parent-folder flag below is updated.
        /// </summary>
        protected internal void InformPathChanged(ShellTreeNode p_NewNode)
        {
            if (this.controlConnector == null)
            {
                return;
            }
            if (p_NewNode == null)
            {
                return;
            }
            // Level 0 is a root node, so the parent-folder item is shown only for nodes below the
            // root.
            this.controlConnector.ShowParentfolderItem = (p_NewNode.Level > 0);
            if (!this.IsInitialized)
            {
                return;
            }
            // When ChangeDelay has left the interval above 1 ms, the notification is deferred by
            // starting changeTimer and returning. Only the immediate path below resets the
            // interval.
            if (this.changeTimer.Interval > 1)
            {
                this.changeTimer.Start();
                return;
            }
            try
            {
                ItemIdList itemIdList = p_NewNode.AbsoluteItemIdList;
                if (p_NewNode.IsFolder && p_NewNode.IsEnumerable)
                {
                    // On Windows 10 or later, a two-level ID list under the Desktop is replaced by
                    // the list parsed from its display path before it is sent as the folder.
                    if (ShellBrowserBase.IsWindows10OrLater && itemIdList.Count == 2 && itemIdList.IsInSpecialFolder(ShellFolder.Desktop))
                    {
                        itemIdList = ItemIdList.Parse(itemIdList.DisplayPath);
                    }
                    this.controlConnector.PathChanged(this, itemIdList);
                    return;
                }
                // For an item that is not an enumerable folder, a shortcut is first replaced by
                // its target. A folder target is sent as the path; otherwise the target's parent
                // is sent as the path and the target itself as the selected file.
                if (itemIdList.HasAttributes(SFGAOF.Link))
                {
                    itemIdList = p_NewNode.AbsoluteItemIdList.LinkTarget;
                }
                if (itemIdList.IsFolder)
                {
                    this.controlConnector.PathChanged(this, itemIdList);
                    return;
                }
                this.controlConnector.PathChanged(this, itemIdList.Parent);
                this.controlConnector.SelectedFileChanged(this, itemIdList);
            }
            finally
            {
                // Runs after every immediate notification, even one that throws, and restores the
                // timer interval from ChangeDelay.
                this.SetTimerInterval(this.ChangeDelay);
            }
        }

        protected override void OnAfterSelect(TreeViewEventArgs e)
        {
            ShellTreeNode shellTreeNode = e.Node as ShellTreeNode;
            if (shellTreeNode != null)
            {
                ShellTreeNode shellTreeNode2 = (ShellTreeNode)e.Node;
                bool expandToCurrentFolder = ExplorerSettings.ShellExpandToCurrentFolder();
                // When Explorer's expand-to-current-folder setting is on and the parent is the
                // Desktop, Documents or user folder, the selection may jump to the node's link
                // target. If GotoFolderIdList succeeds, the method returns before informing the
                // connector and before base.OnAfterSelect runs.
                if (expandToCurrentFolder && shellTreeNode2.Parent != null && shellTreeNode2.Parent.AbsoluteItemIdList.IsSpecialFolder(ShellFolder.Desktop, ShellFolder.Documents, ShellFolder.User))
                {
                    ItemIdList itemIdList = shellTreeNode2.AbsoluteItemIdList.LinkTarget;
                    if (ShellBrowserBase.IsWindows10OrLater && itemIdList.Count == 2 && itemIdList.IsInSpecialFolder(ShellFolder.Desktop))
                    {
                        itemIdList = ItemIdList.Parse(itemIdList.GetDisplayName(ItemIdList.DisplayNameFormat.ForParsing));
                    }
                    // The jump is taken only for a valid target that is not the node's own ID
                    // list, and for a file only when ShowFiles is on.
                    if (itemIdList != null && !itemIdList.IsInvalid && itemIdList != shellTreeNode2.AbsoluteItemIdList)
                    {
                        if (this.ShowFiles || itemIdList.IsFolder)
                        {
                            if (this.GotoFolderIdList(itemIdList, ShellTreeView.GotoFolderIdListAction.Select))
                            {
                                return;
                            }
                        }
                    }
                }
                // The connector is informed first. The shared browser then follows the node,
                // unless it is a root node or its ID list is missing or invalid.
                this.InformPathChanged((ShellTreeNode)e.Node);
                if (e.Node.Parent != null && shellTreeNode2.AbsoluteItemIdList != null && !shellTreeNode2.AbsoluteItemIdList.IsInvalid)
                {
                    this.browser.AbsoluteItemIdList = shellTreeNode2.AbsoluteItemIdList;
                }
                // The node's selected icon is refreshed from the system image list index for its
                // ID list.
                if (!ItemIdList.IsNullOrInvalid(shellTreeNode2.AbsoluteItemIdList))
                {
                    ((ShellTreeNode)e.Node).ApplySelectedImageIndex(SystemImageList.GetIndexFromItemIdList(shellTreeNode2.AbsoluteItemIdList, true));
                }
            }
            base.OnAfterSelect(e);
        }

        private void ShowErrorMessage(string desc)
        {
            this.ShowErrorMessageWithException(desc, null);
        }

        /// <summary>
        /// Does nothing when ShowErrorMessages is off. The caption is the first open form's title,
        /// or empty when no form is open. An exception's message is appended on a new line.
        /// </summary>
        private void ShowErrorMessageWithException(string desc, Exception ex)
        {
            if (!this.ShowErrorMessages)
            {
                return;
            }
            string text;
            if (Application.OpenForms.Count <= 0)
            {
                text = string.Empty;
            }
            else
            {
                text = Application.OpenForms[0].Text;
            }
            if (ex == null)
            {
                MessageBox.Show(desc, text, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
            }
            MessageBox.Show(desc + "\r\n" + ex.Message, text, MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }

        /// <summary>
        /// AllowDrag and design mode are checked before base.OnItemDrag, but ShellDragDrop is
        /// checked after it. ItemDrag subscribers therefore see the event even when shell dragging
        /// is off.
        /// </summary>
        protected override void OnItemDrag(ItemDragEventArgs e)
        {
            if (!this.AllowDrag)
            {
                return;
            }
            if (this.DesignMode)
            {
                return;
            }
            ItemDragEventArgs itemDragEventArgs = e;
            base.OnItemDrag(itemDragEventArgs);
            if (!this.ShellDragDrop)
            {
                return;
            }
            // anchorNode records the drag source, so OnDragOver refuses it as a drop target.
            this.anchorNode = (ShellTreeNode)e.Item;
            this.dragDataObject = this.anchorNode.GetDataObject();
            if (this.dragDataObject == null)
            {
                return;
            }
            // The drag image helper is attached to the data object before the drag starts.
            ShellControlHelper.CreateDragHelper(this.dragDataObject);
            DragDropEffects allowedEffects;
            // The allowed effects come from a temporary browser set to the dragged node and
            // disposed right after.
            using (ShellBrowser shellBrowser = new ShellBrowser(this.browser))
            {
                shellBrowser.AbsoluteItemIdList = this.anchorNode.AbsoluteItemIdList;
                allowedEffects = shellBrowser.GetDragEffects();
            }
            int num2;
            // On Vista or later, the native DoDragDrop is called with the window handle, and a
            // failed HRESULT is shown as a message. Older systems use the WinForms DoDragDrop.
            // Either way, num2 receives the final effect.
            if (ShellBrowserBase.IsVistaOrLater)
            {
                ExceptionHandler.HandleHResult(ShellHelpers.DragDropNative.DoDragDrop(this.Handle, this.dragDataObject, null, (int)allowedEffects, out num2), ExceptionHandlingType.Message);
            }
            else
            {
                num2 = (int)base.DoDragDrop(this.dragDataObject, allowedEffects);
            }
            // The source's parent reloads its children after every drag, whatever the result.
            if (this.anchorNode != null && this.anchorNode.Parent != null)
            {
                this.anchorNode.Parent.Refresh(false);
            }
            Application.DoEvents();
            // An effect of 0 means nothing was dropped, so no operation is raised. Bit 1 is copy
            // and bit 2 is move: an effect of 3 gives Drag | Copy | Move | Remove, and 2 alone
            // gives Drag | Move | Remove.
            if (num2 == 0)
            {
                return;
            }
            ShellOperation shellOperation = ShellOperation.Drag;
            if ((num2 & 1) != 0)
            {
                shellOperation |= ShellOperation.Copy;
            }
            if ((num2 & 2) != 0)
            {
                shellOperation |= (ShellOperation.Move | ShellOperation.Remove);
            }
            // The reported paths are read back from the drag data object as its file drop list.
            DataObject dataObject = new DataObject(this.dragDataObject);
            this.RaiseOperationForPaths(shellOperation, dataObject.GetFileDropList(), null, null);
        }

        /// <summary>
        /// The effect starts as None, and the data object is stored for OnDragOver. The drag image
        /// helper is created through COM only on Windows and is kept for later calls. If its
        /// DragEnter fails or throws ArgumentException, it is dropped until the next DragEnter
        /// creates a new one.
        /// </summary>
        protected override void OnDragEnter(DragEventArgs drgevent)
        {
            if (this.DesignMode)
            {
                return;
            }
            if (!this.ShellDragDrop)
            {
                base.OnDragEnter(drgevent);
                return;
            }
            drgevent.Effect = DragDropEffects.None;
            this.dragDataObject = drgevent.Data as System.Runtime.InteropServices.ComTypes.IDataObject;
            if (this.dragDropHelper == null)
            {
                object obj = OSVersion.IsWindows ? Activator.CreateInstance(Type.GetTypeFromCLSID(ShellApi.CLSID_DragDropHelper, true)) : null;
                if (obj != null)
                {
                    this.dragDropHelper = (obj as IDragDropHelper);
                }
            }
            // The helper receives the event's screen coordinates unchanged.
            Point pt = new Point(drgevent.X, drgevent.Y);
            if (this.dragDropHelper != null)
            {
                try
                {
                    if (ShellApi.Failed(this.dragDropHelper.DragEnter(this.Handle, this.dragDataObject, ref pt, drgevent.AllowedEffect)))
                    {
                        this.dragDropHelper = null;
                    }
                }
                catch (ArgumentException)
                {
                    this.dragDropHelper = null;
                }
            }
            base.OnDragEnter(drgevent);
        }

        /// <summary>
        /// The effect starts as AllowedEffect, intersected with CopyMode unless CopyMode is All.
        /// For example, AllowedEffect Copy | Move with CopyMode Copy gives Copy.
        /// </summary>
        protected override void OnDragOver(DragEventArgs drgevent)
        {
            DragDropEffects dragDropEffects = default(DragDropEffects);
            if (this.DesignMode)
            {
                return;
            }
            if (!this.ShellDragDrop)
            {
                base.OnDragOver(drgevent);
                return;
            }
            // GetNodeAt needs client coordinates, while the event gives screen coordinates.
            Point point = base.PointToClient(new Point(drgevent.X, drgevent.Y));
            drgevent.Effect = DragDropEffects.None;
            try
            {
                ShellTreeNode shellTreeNode = (ShellTreeNode)base.GetNodeAt(point);
                this.dropKeyState = drgevent.KeyState;
                dragDropEffects = drgevent.AllowedEffect;
                if (this.CopyMode != DragDropEffects.All)
                {
                    dragDropEffects &= this.CopyMode;
                }
                // When the cursor reaches a different node, the old node is unhighlighted and its
                // shell drop target gets DragLeave before a new target is sought. Empty space or
                // the anchor node gives no target and ends the pass with effect None.
                if (shellTreeNode != this.dragOverNode)
                {
                    if (this.dragOverNode != null)
                    {
                        this.dragOverNode.UpdateSelectionState(false);
                    }
                    if (this.dropTarget != null)
                    {
                        ExceptionHandler.HandleHResult(this.dropTarget.DragLeave(), ExceptionHandlingType.Silent);
                        this.dropTarget = null;
                    }
                    this.dropTarget = null;
                    this.dragOverNode = shellTreeNode;
                    if (this.dragOverNode != null && this.dragOverNode != this.anchorNode)
                    {
                        this.dropTarget = this.dragOverNode.GetShellItem();
                        // The shell target gets DragEnter with a zero point. If there is no shell
                        // item or DragEnter fails, the node is marked as not a drop target and the
                        // pass ends with effect None.
                        if (this.dropTarget == null || !ShellApi.Succeeded(this.dropTarget.DragEnter(this.dragDataObject, drgevent.KeyState, default(POINTL), ref dragDropEffects)))
                        {
                            dragDropEffects = DragDropEffects.None;
                            this.dropTarget = null;
                            if (this.dragOverNode != null)
                            {
                                IDropTarget target = this.dragOverNode as IDropTarget;
                                if (target != null)
                                {
                                    target.IsDropTarget = false;
                                }
                            }
                            return;
                        }
                        this.dragOverNode.UpdateSelectionState(true);
                        // Entering a new valid target restarts the auto-expand countdown.
                        this.lastAutoExpandTick = Environment.TickCount;
                    }
                    else
                    {
                        this.dropTarget = null;
                        dragDropEffects = DragDropEffects.None;
                        return;
                    }
                }
                if (this.AutoScrollDelay > 0)
                {
                    ShellHelpers.ScrollWhenDragging(this, point, this.AutoScrollDelay);
                }
                // The hovered node expands once the cursor has stayed on it longer than
                // AutoExpandDelay milliseconds. With a delay of 1000 and entry at tick 5000, it
                // expands on the first pass after tick 6000.
                if (this.AutoExpandDelay > 0 && Environment.TickCount > this.lastAutoExpandTick + this.AutoExpandDelay)
                {
                    if (this.dragOverNode != null)
                    {
                        this.dragOverNode.Expand();
                    }
                }
                // The shell target gets the screen point and may narrow the effect through the ref
                // argument. The result becomes the event's effect.
                if (this.dropTarget != null)
                {
                    this.dropTarget.DragOver(drgevent.KeyState, new POINTL(drgevent.X, drgevent.Y), ref dragDropEffects);
                }
                else
                {
                    dragDropEffects = DragDropEffects.None;
                }
                drgevent.Effect = dragDropEffects;
            }
            finally
            {
                // The drag image helper gets DragOver even after an early return, with the effect
                // still None in that case, and the screen coordinates, like DragEnter.
                if (this.dragDropHelper != null)
                {
                    Point screenPoint = new Point(drgevent.X, drgevent.Y);
                    this.dragDropHelper.DragOver(ref screenPoint, drgevent.Effect);
                }
            }
        }

        /// <summary>
        /// Clears all drag-over state: it unhighlights the root and the hovered node, and sends
        /// DragLeave to the image helper and the shell drop target before releasing both. The
        /// helper is created again on the next DragEnter.
        /// </summary>
        protected override void OnDragLeave(EventArgs e)
        {
            if (this.DesignMode)
            {
                return;
            }
            if (!this.ShellDragDrop)
            {
                base.OnDragLeave(e);
                return;
            }
            ShellTreeNode rootNode = this.RootNode;
            if (rootNode != null)
            {
                this.RootNode.UpdateSelectionState(false);
            }
            if (this.dragOverNode != null)
            {
                this.dragOverNode.UpdateSelectionState(false);
            }
            if (this.dragDropHelper != null)
            {
                this.dragDropHelper.DragLeave();
                this.dragDropHelper = null;
            }
            if (this.dropTarget != null)
            {
                this.dropTarget.DragLeave();
                this.dropTarget = null;
            }
            this.dropKeyState = 0;
            this.dragOverNode = null;
        }
    }
}
