/*
 * Adapts a system list view to show shell items: hover tooltips, label-edit renames, handle
 * lifecycle and drag and drop. A tooltip gets the item's display path at once, and a background
 * work item fetches richer text that may replace it. Renames pass through a command check, the
 * shell browser's CanRename and item.Rename, and are reported through OnOperation. When
 * ShellDragDrop is on, drag events are forwarded to a system drag-image helper, and OnDragDrop
 * itself ends in OnDragLeave cleanup.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using RenneBex.Com;


namespace RenneBex
{
	public partial class CysarenBaseShellListView : SystemListView, IShellControl, IShellControlConnectorTarget, 
		ISupportInitialize, ISupportInitializeNotification, IComparer, IShellCommandInvokable
	{
		// Events
		[Description("This event is fired when the state of a checkbox was changed by the user or internally.")]
		[Category("ShellBrowser")]
		public event EventHandler<CheckStateChangedEventArgs> CheckStateChanged
		{
			// Adds a handler without a lock: it combines with the value it read and swaps only if
			// the field still holds that value, retrying if another thread changed it first.
			add
			{
				EventHandler<CheckStateChangedEventArgs> current = checkStateChangedHandler;
				EventHandler<CheckStateChangedEventArgs> previous;
				do
				{
					previous = current;
					EventHandler<CheckStateChangedEventArgs> combined = (EventHandler<CheckStateChangedEventArgs>)Delegate.Combine(previous, value);
					current = Interlocked.CompareExchange(ref checkStateChangedHandler, combined, previous);
				} while (current != previous);
			}
			// Same retry loop as add; when the last handler is removed, Delegate.Remove yields
			// null and the field becomes null.
			remove
			{
				EventHandler<CheckStateChangedEventArgs> current = checkStateChangedHandler;
				EventHandler<CheckStateChangedEventArgs> previous;
				do
				{
					previous = current;
					EventHandler<CheckStateChangedEventArgs> reduced = (EventHandler<CheckStateChangedEventArgs>)Delegate.Remove(previous, value);
					current = Interlocked.CompareExchange(ref checkStateChangedHandler, reduced, previous);
				} while (current != previous);
			}
		}
		[Description("Occurs when the checked state of an item was changed by the user.")]
		public event EventHandler<ListItemCheckedEventArgs> ItemChecked
		{
			// Same compare-exchange pattern as CheckStateChanged, on itemCheckedHandler.
			add
			{
				EventHandler<ListItemCheckedEventArgs> current = itemCheckedHandler;
				EventHandler<ListItemCheckedEventArgs> previous;
				do
				{
					previous = current;
					EventHandler<ListItemCheckedEventArgs> combined = (EventHandler<ListItemCheckedEventArgs>)Delegate.Combine(previous, value);
					current = Interlocked.CompareExchange(ref itemCheckedHandler, combined, previous);
				} while (current != previous);
			}
			remove
			{
				EventHandler<ListItemCheckedEventArgs> current = itemCheckedHandler;
				EventHandler<ListItemCheckedEventArgs> previous;
				do
				{
					previous = current;
					EventHandler<ListItemCheckedEventArgs> reduced = (EventHandler<ListItemCheckedEventArgs>)Delegate.Remove(previous, value);
					current = Interlocked.CompareExchange(ref itemCheckedHandler, reduced, previous);
				} while (current != previous);
			}
		}

		// Methods
		protected override void OnItemShowToolTip(SystemListView.ShowToolTipEventArgs eventArgs)
		{
			ShellListBaseItem obj = eventArgs.Item as ShellListBaseItem;

            // Anything that is not a shell item with a valid absolute id list, or any hover while
            // info tips are off, gets plain base behaviour.
            if (obj == null || !this.ShowInfoToolTips || obj.AbsoluteItemIdList == null || obj.AbsoluteItemIdList.IsInvalid) {
                // let base do the treatment
                base.OnItemShowToolTip(eventArgs);
                return;
            }

            // if we don't have already the extended infos this is badly, so lets start an async operation to get the infos
            if (string.IsNullOrEmpty(obj.ToolTipText)) {
                
                // The display path is an immediate fallback; because the text is now non-empty,
                // later hovers skip this whole block.
                obj.ToolTipText = obj.AbsoluteItemIdList.DisplayPath;

                // Placeholders return without calling base, so no tip appears on this hover.
                if (obj is PlaceholderShellItem) {
                    return;
                }

                // A fetch is already pending, so the fallback text is shown and no second request
                // is queued.
                if (obj.TooltipWorkItem != null) {
                    base.OnItemShowToolTip(eventArgs);
                    return;
                }

                // Captured by both delegates and by this method; the worker writes it, then either
                // the wait below or the completion callback copies it to the item.
                string oldTip = string.Empty;

                var workItem = new GUIWaitCallbackWorkItem(
                    obj,
                    this.EnsureWorkItemTag(),
                    SynchronizationContext.Current,
                    delegate(object state) {
                        // Runs on a worker thread with obj as the state argument.
                        oldTip = new ShellFileInfoBase2(((ShellListBaseItem)state).AbsoluteItemIdList).DisplayText;
                    },
                    delegate(object sender, GUIWorkItemCompletedEventArgs e) {
                        // The completion callback uses the hovered item captured from the
                        // enclosing method. It clears TooltipWorkItem so that a later hover with an
                        // empty tip can queue a fresh request.
                        var localObj = obj;
                        localObj.TooltipWorkItem = null;

                        if (string.IsNullOrEmpty(oldTip)) {
                            return;
                        }

                        localObj.ToolTipText = oldTip;
                    }
                    );

                // Stored before queuing so that a hover arriving while the work is pending takes
                // the early return above.
                obj.TooltipWorkItem = workItem;

                WorkerThreadPool.Instance.AddWorkItem(workItem);

                // Blocks the UI thread for 200 ms so a fast fetch can be used on this hover; a
                // slower one reaches the item through the completion callback and shows on a later
                // hover.
                Thread.Sleep(200);

                if (!string.IsNullOrEmpty(oldTip)) {
                    obj.ToolTipText = oldTip;
                }

            }
            
            // let base do the treatment
            base.OnItemShowToolTip(eventArgs);
        }
        protected override void OnCreateControl()
        {
            base.OnCreateControl();

            // A control created while still initializing finishes initialization here before any
            // fill.
            if (this.IsInitializing) {
                EndInit();
            }

            if (GetSuppressSelectionSync()) {
                return;
            }

            // Fills only when visible and NoFillOnStartup is off; suppressed selection sync skips
            // the fill entirely.
            if (this.Visible && !NoFillOnStartup) {
                FullRefresh();
            }
        }
        protected override void OnHandleDestroyed(EventArgs e)
        {
            // Suppression starts before the base destroys the handle and is lifted in
            // OnHandleCreated, so it covers the time the control has no window.
            this.SetSuppressSelectionSync(true);
            base.OnHandleDestroyed(e);
        }
        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);

            this.SetSuppressSelectionSync(false);
            this.UpdateImageListForViewState(m_ViewState);

            // Registration with the connector waits until initialization is complete.
            if (IsInitialized && ShellControlConnector != null)
            {
                ShellControlConnector.RegisterShellControl(this);
            }

            // this will create all columns
            if (DesignMode || (NoFillOnStartup && RecreatingHandle))
            {
                // Covers design mode and a recreated handle under NoFillOnStartup, which the fill
                // in OnCreateControl does not handle.
                FullRefresh();
            }

        }
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            DoAutoSizeColumn();
            // The empty-list text is redrawn at the new size only when there is some.
            if (!string.IsNullOrEmpty(GetEmptyText()))
            {
                this.Invalidate();
            }
        }
        protected bool IsEditing
        {
            get
            {
                // Nonzero only while a label edit box exists.
                IntPtr hwndEdit = WindowNative.NativeMethods.SendMessage(new HandleRef(this, this.Handle), LVM.GETEDITCONTROL, IntPtr.Zero, IntPtr.Zero);
                return hwndEdit != IntPtr.Zero;
            }
        }
        protected override void OnBeforeLabelEdit(LabelEditEventArgs e)
        {
            ShellListBaseItem item = this.Items[e.Item] as ShellListBaseItem;
            // Items without a valid relative id list cannot be edited.
            if (item == null || ((ItemIdListBase2)item.RelativeItemIdList).IsInvalid)
            {
                e.CancelEdit = true;
                return;
            }

            // User edits must pass the Rename command check on the current selection; an internal
            // edit skips it once and clears the flag, so the next edit is checked again.
            if (!m_InternalEditing)
            {
                BeforeShellCommandEventArgs e2 = new BeforeShellCommandEventArgs(ShellCommand.Rename, GetSelectedItemIdLists());
                OnBeforeInvokeCommand(e2);
                if (!e2.ExecuteShellCommand)
                {
                    e.CancelEdit = true;
                    return;
                }
            }
            else
            {
                m_InternalEditing = false;
            }

            // Points the shared shell browser at this item so CanRename answers for it.
            m_ShellBrowser.ItemIdList = item.RelativeItemIdList;
            e.CancelEdit = !m_ShellBrowser.CanRename();
            base.OnBeforeLabelEdit(e);
            if (!e.CancelEdit)
            {
                IntPtr editTextbox = WindowNative.NativeMethods.SendMessage(new HandleRef(this, this.Handle), LVM.GETEDITCONTROL, IntPtr.Zero, IntPtr.Zero);
                string result = string.Empty;

                if (editTextbox != IntPtr.Zero)
                {
                    // The end argument is the index of the last dot, for example 6 for
                    // "report.txt", or -1 when the name has none.
                    ShellControlHelper.SetEditableCaption(editTextbox, item, item.Text, ref result);
                    // Select the base
                    WindowNative.NativeMethods.SendMessage(editTextbox, 177, IntPtr.Zero, (IntPtr)item.Text.LastIndexOf('.'));
                }
            }
        }
        protected override void OnAfterLabelEdit(LabelEditEventArgs e)
        {
            ShellListBaseItem item = (ShellListBaseItem)this.Items[e.Item];
            // A null label (edit abandoned) or an empty one is treated as a cancel.
            if (string.IsNullOrEmpty(e.Label))
            {
                e.CancelEdit = true;
            }

            base.OnAfterLabelEdit(e);
            if (e.CancelEdit)
            {
                return;
            }

            // On success the full path is wrapped in a collection and reported as a Rename
            // operation.
            if (item.Rename(e.Label))
            {
                PathCollection collection = new PathCollection();
                try
                {
                    collection.Add(item.FullPath);
                    if (ShellBrowserBase.IsVistaOrLater)
                    {
                        // On Vista or later the list is refreshed and the label edit cancelled, so
                        // the refreshed item text stands instead of the typed label.
                        this.SmartRefresh();
                        e.CancelEdit = true;
                    }
                    this.OnOperation(ShellOperation.Rename, collection, item.FullPath, null);
                }
                finally
                {
                    if (collection != null)
                    {
                        collection.Dispose();
                    }
                }
                return;
            }

            // A failed rename keeps the old text and reopens the editor so the user can retry.
            e.CancelEdit = true;
            item.BeginEdit();
        } 
        internal virtual void ItemSelectionChange(object sender, ListViewItemSelectionChangedEventArgs e)
        {
            // Every selection change calls ClearSelectedFiles.
            ClearSelectedFiles();
        }
        protected override void OnItemDrag(ItemDragEventArgs e)
        {
            base.OnItemDrag(e);
            if (ShellDragDrop)
            {
                // Runs after the base handler, using m_DraggedDataObject.
                ShellControlHelper.CreateDragHelper(m_DraggedDataObject);
            }
        }
        protected override void OnDragEnter(DragEventArgs e)
        {
            if (DesignMode == true)
                return;

            base.OnDragEnter(e);

            if (!ShellDragDrop) {
                return;
            }

            // Kept for the helper calls and released in OnDragLeave.
            m_DroppedDataObject = e.Data as System.Runtime.InteropServices.ComTypes.IDataObject;
            if (m_DropTargetHelper == null) {
                // The drag helper is created only once and reused. If it fails, the field is set
                // back to null and drops continue without drag images (as they do off Windows).
                object obj2 = OSVersion.IsWindows ? Activator.CreateInstance(Type.GetTypeFromCLSID(ShellApi.CLSID_DragDropHelper, true)) : null;

                if (obj2 != null) {
                    m_DropTargetHelper = obj2 as IDragDropHelper;
                }
            }
            
            var point = new Point(e.X, e.Y);

            if (m_DropTargetHelper != null) {
                try {
                    // A failed HRESULT or an ArgumentException drops the helper, and the rest of
                    // this drag runs without drag images.
                    if (ShellApi.Failed(m_DropTargetHelper.DragEnter(this.Handle, m_DroppedDataObject, ref point, e.AllowedEffect))) {
                        m_DropTargetHelper = null;
                    }
                } catch (ArgumentException) {
                    m_DropTargetHelper = null;
                }
            }
        }
        protected override void OnDragOver(DragEventArgs e)
        {
            if (DesignMode == true)
                return;

            base.OnDragOver(e);

            if (!ShellDragDrop) {
                return;
            }

            if (m_DropTargetHelper != null)
            {
                // DragOver passes screen coordinates as received, like DragEnter.
                var point = new Point(e.X, e.Y);
                // Helper errors are routed to message-box handling instead of being thrown.
                ExceptionHandler.HandleHResult(m_DropTargetHelper.DragOver(ref point, e.Effect), ExceptionHandlingType.FrameworkMessageBox);
            }
        }
        protected override void OnDragLeave(EventArgs e)
        {
            if (DesignMode == true)
                return;

            if (!ShellDragDrop)
            {
                base.OnDragLeave(e);
                return;
            }
            if (m_DropTargetHelper != null)
            {
                // The helper is released after each drag, so the next DragEnter creates a new one.
                ExceptionHandler.HandleHResult(m_DropTargetHelper.DragLeave(), ExceptionHandlingType.FrameworkMessageBox);
                m_DropTargetHelper = null;
            }
            this.DropItem = null;
            m_DroppedDataObject = null;
            base.OnDragLeave(e);
        }

        /// <summary>
        /// Lets derived classes reach the base drop handling that this class's override bypasses
        /// when ShellDragDrop is on.
        /// </summary>
        protected void BaseOnDragDrop(DragEventArgs drgevent)
        {
            base.OnDragDrop(drgevent);    
        }

        protected override void OnDragDrop(DragEventArgs drgevent)
        {
            if (DesignMode == true)
                return;

            if (!ShellDragDrop)
            {
                base.OnDragDrop(drgevent);
                return;
            }

            // With shell drag and drop on, this override drops nothing itself: it reports no
            // effect and runs the DragLeave cleanup, passing the drag args as plain event args.
            drgevent.Effect = DragDropEffects.None;
            this.OnDragLeave(drgevent);
        }

	}
}
