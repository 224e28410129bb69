using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Security.Permissions;
using System.Windows.Forms;
using IO = global::System.IO;
using ST = global::System.Threading;


namespace RenneBex
{
	public partial class ShellTreeView : TreeView,
	                                     IShellControl,
	                                     IShellControlConnectorTarget,
	                                     ISupportInitializeNotification,
	                                     IComparer,
	                                     IShellCommandInvokable
	{

		#region Events
		/// <summary>
		/// This event is fired when a shell command is to be executed,
		/// ie. via the context menu.<br />It is possible to permit the execution
		/// of the shell command by modifying the <see cref="BeforeShellCommandEventArgs"/>.
		/// </summary>
		[Category("ShellBrowser")]
		[Description("This event is fired when a shell command is to be executed, " +
			"ie. via the context menu" +
			"It is possible to permit the execution of the shell command by modifying " +
			"the BeforeShellCommandEventArgs")]
		public event EventHandler<BeforeShellCommandEventArgs> BeforeShellCommand
		{
			add { beforeShellCommandHandler += value; }
			remove { beforeShellCommandHandler -= value; }
		}


		/// <summary>
		/// Assign this event to be able to control the behaviour of the control
		/// when the user double-clicks on an item to start the default action.
		/// </summary>
		[Category("ShellBrowser")]
		[Description("Assign this event to be able to control the behaviour of the control " +
			"when the user double-clicks on an item to start the default action")]
		[System.Obsolete("Use BeforeShellCommand instead")]
		public event EventHandler<InvokeCommandEventArgs> BeforeInvokeCommandOnSelected
		{
			add { beforeInvokeCommandHandler += value; }
			remove { beforeInvokeCommandHandler -= value; }
		}


		/// <summary>
		/// This raises the obsolete double-click event, which is kept alongside BeforeShellCommand.
		/// </summary>
		internal void OnBeforeInvokeCommandOnSelected(InvokeCommandEventArgs e)
		{
			if (beforeInvokeCommandHandler != null)
				beforeInvokeCommandHandler(this, e);
		}


		/// <summary>
		/// This event is fired before a ShellTreeView executes a shell drop.
		/// </summary>
		[Category("ShellBrowser")]
		[Description("This event is fired before a ShellTreeView executes a shell drop.")]
		public event EventHandler<BeforeShellDropEventArgs> BeforeShellDrop
		{
			add { beforeShellDropHandler += value; }
			remove { beforeShellDropHandler -= value; }
		}


		/// <summary>
		/// Raises the BeforeShellDrop event.
		/// </summary>
		/// <param name="p_EventArgs">The arguments passed to the handlers.</param>
		protected void OnBeforeShellDrop(BeforeShellDropEventArgs p_EventArgs)
		{
			if (beforeShellDropHandler != null)
				beforeShellDropHandler(this, p_EventArgs);
		}


		/// <summary>
		/// This event is fired if a ShowOption was changed.
		/// </summary>
		[Category("ShellBrowser")]
		[Description("This event is fired if a ShowOption was changed.")]
		public event EventHandler ShowOptionChanged
		{
			add { changedHandler += value; }
			remove { changedHandler -= value; }
		}


		/// <summary>
		/// This event is fired when the state of a checkbox was changed
		/// by the user.
		/// </summary>
		[Category("ShellBrowser")]
		[Description("This event is fired when the state of a checkbox was changed " +
					"by the user.")]
		public event EventHandler<NodeCheckStateChangedEventArgs> CheckStateChanged
		{
			add { checkStateChangedHandler += value; }
			remove { checkStateChangedHandler -= value; }
		}


		protected internal void OnCheckStateChanged(ShellTreeNode node, CheckState oldCheckState)
		{
			// No event arguments are allocated when nobody is subscribed.
			if (checkStateChangedHandler == null)
				return;

			NodeCheckStateChangedEventArgs e = new NodeCheckStateChangedEventArgs(node, oldCheckState);

			checkStateChangedHandler(this, e);
		}


		/// <summary>
		/// Occurs when the checked state of an item was changed by the user.
		/// </summary>
		[Category("ShellBrowser")]
		[Description("Occurs when the checked state of an item was changed by the user.")]
		public event EventHandler<TreeNodeCheckedEventArgs> NodeChecked
		{
			add { nodeCheckedHandler += value; }
			remove { nodeCheckedHandler -= value; }
		}


		/// <summary>
		/// Raises the NodeChecked event.
		/// </summary>
		/// <param name="pNode">The node (item) that triggered the event.</param>
		protected internal virtual void OnItemChecked(ShellTreeNode pNode)
		{
			// Copying the handler first means an unsubscribe between the null check and the call
			// cannot leave a null delegate to invoke.
			EventHandler<TreeNodeCheckedEventArgs> handler = nodeCheckedHandler;

			if (handler != null)
				handler(this, new TreeNodeCheckedEventArgs(pNode));
		}
		#endregion


		#region Overrides
		/// <summary>
		/// Refreshes the control according to the specified level of refresh verbosity.
		/// </summary>
		/// <param name="pLevel">Specifies the verbosity of the refresh.</param>
		public virtual void Refresh(RefreshLevel pLevel)
		{
			// Null means no particular folder, so a checkbox refresh covers every root sibling.
			Refresh(pLevel, null);
		}


		/// <summary>
		/// Refreshes all or part of the control according to the specified level of
		/// refresh verbosity.
		/// </summary>
		/// <param name="pLevel">Specifies the verbosity of the refresh.</param>
		/// <param name="pItemIdList">The folder to refresh. This argument is ignored for Full Refresh</param>
		public void Refresh(RefreshLevel pLevel, ItemIdList pItemIdList)
		{
			// Levels not listed here do nothing.
			switch (pLevel)
			{
				case RefreshLevel.Full:
				{
					FullRefresh();
					break;
				}
				case RefreshLevel.Smart:
				{
					SmartRefresh();
					break;
				}
				case RefreshLevel.Checkboxes:
				{
					// With a folder given, only that folder is refreshed through navigation. With
					// null, the check states are pushed down from every root sibling.
					if (pItemIdList != null)
						GotoFolderIdList(pItemIdList, GotoFolderIdListAction.Refresh);
					else
						InvokeForRootSiblings(new CheckboxRefreshWorker(CheckboxRefreshState.Instance.DescendCheckState), null);
					break;
				}
			} // switch
		}
		#endregion

		#region Other Methods
		/// <summary>
        /// Rebuilds the tree.
        /// </summary>
        public void FullRefresh()
        {
            // A full rebuild is skipped silently while initializing, while disabled, or before the
            // window handle exists; nothing is queued to run it later.
            if (this.IsInitializing || !this.Enabled || !this.IsHandleCreated)
                return;

            // Pending background work items tagged with this control's hash are stopped before the
            // nodes change, so queued work for this instance does not run against the tree being
            // rebuilt.
            WorkerThreadPool.Instance.TerminateWorkItemsForTag(GetInstanceHash());

            using (new SetCursor())
            {
                try
                {
                    // An empty tree is built from scratch by resetting RootedAt to the root
                    // folder. A populated tree keeps its nodes and walks each root sibling to make
                    // sure its expanded nodes are filled.
                    this.BeginUpdate();
                    //This is a real refresh, so set rootedAt to 
                    //the root.
                    if (this.Nodes.Count == 0)
                        this.RootedAt = this.rootFolder;
                    else
                        InvokeForRootSiblings(new CheckboxRefreshWorker(EnsureNodeExpanded), null);
                }
                finally
                {
                    // This sits in finally so painting resumes even if the rebuild throws.
                    this.EndUpdate();
                }
            }
        }

		#endregion

	}
}
