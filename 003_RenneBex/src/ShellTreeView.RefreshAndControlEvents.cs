using System;
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using WindowNative;

namespace RenneBex
{
	/// <summary>
	/// Represents a shell aware <see cref="TreeView"/> control
	/// </summary>
	public partial class ShellTreeView : TreeView, IShellControl, IShellControlConnectorTarget, ISupportInitialize, System.ComponentModel.ISupportInitializeNotification, IComparer, IShellCommandInvokable
	{
		#region Public Methods

		/// <summary>
		/// Refreshes Icons and Thumbnails and populates the the check state of the tree,
		/// preserving the selected <see cref="ShellTreeNode.AbsolutePath"/>.
		/// </summary>
		public void SmartRefresh()
		{
			BeginUpdate();
			// The path is captured before RefreshNode, because refreshing can rebuild the nodes
			// and move the selection. The finally block restores it and always pairs EndUpdate
			// with BeginUpdate, even after the early return below.
			string oldAbsolutePath = SelectedPath;
			try
			{
				//Refresh the parent of the selected node, or the selected node itself if it has no parent.
				ShellTreeNode currentNode = SelectedNode;

				if (currentNode != null)
				{
					if (currentNode.Parent != null)
					{
						currentNode = currentNode.Parent;
					}
					RefreshNode(currentNode, true, false);
				}

				if (AutomaticRefresh && CheckBoxMode == CheckBoxMode.Off)
				{
					return;
				}

				// Only top-level nodes marked Cut are refreshed here, without recursion.
				foreach (ShellTreeNode node in Nodes)
				{
					if (node.Cut)
					{
						RefreshNode(node, false, false);
					}
				}

				if (currentNode != null && currentNode.Parent != null)
				{
					// Check states are recomputed upward, starting from the parent of the
					// refreshed node.
					currentNode.Parent.RefreshCheckState(ShellTreeNode.RefreshDirection.ASCEND);
				}
			}
			finally
			{
				if (!string.IsNullOrEmpty(oldAbsolutePath))
				{
					SelectedPath = oldAbsolutePath;
				}
				EndUpdate();
			}
		}

		/// <summary>
		/// Raises the <see cref="FolderUpdated"/> event.
		/// </summary>
		/// <param name="p_UpdateFolderEventArgs">The <see cref="UpdateFolderEventArgs"/> instance containing the event data.</param>
		public void OnFolderUpdated(UpdateFolderEventArgs p_UpdateFolderEventArgs)
		{
			if (folderUpdatedHandler != null)
			{
				folderUpdatedHandler(this, p_UpdateFolderEventArgs);
			}
		}

		#endregion

		#region Control specific methods

		/// <summary>
		/// Scrolls the control horizontally to its left edge.
		/// </summary>
		internal void ScrollHorizontalToLeft()
		{
			// WM_HSCROLL, SB_LEFT
			NativeMethods.SendMessage(this.Handle, 0x114, (IntPtr)6, IntPtr.Zero);

		}

		/// <summary>
		/// Calls <see cref="OnOperation"/> for a single path.
		/// </summary>
		/// <param name="p_Operation">The type of the event.</param>
		/// <param name="p_FullPath">Full path to the resource.</param>
		/// <param name="p_Destination">Destination path.</param>
		/// <param name="pException">In case the operation failed an appropriate exception.</param>
		private void RaiseOperationForPath(ShellOperation p_Operation, string p_FullPath, string p_Destination, Exception pException)
		{
			// The collection is disposed once OnOperation returns, so handlers should not keep it
			// beyond the call.
			using (PathCollection typePath = new PathCollection(p_FullPath))
			{
				OnOperation(p_Operation, typePath, p_Destination, pException);
			}
		}

		/// <summary>
		/// Calls <see cref="OnOperation"/> for several paths.
		/// </summary>
		/// <param name="p_Operation">The type of the event.</param>
		/// <param name="p_TypePaths">Full paths to the resources.</param>
		/// <param name="p_Destination">Destination path.</param>
		/// <param name="pException">In case the operation failed an appropriate exception.</param>
		private void RaiseOperationForPaths(ShellOperation p_Operation, StringCollection p_TypePaths, string p_Destination, Exception pException)
		{
			using (PathCollection typePath = new PathCollection(p_TypePaths))
			{
				OnOperation(p_Operation, typePath, p_Destination, pException);
			}
		}

		/// <summary>
		/// Informs the owner about a <see cref="ShellOperation"/> being made and,
		/// after a rename, updates the connected controls.
		/// </summary>
		/// <param name="p_Operation">The type of the event.</param>
		/// <param name="p_Paths">The paths involved in the operation.</param>
		/// <param name="p_Destination">Destination path.</param>
		/// <param name="pException">In case the operation failed an appropriate exception.</param>
		protected void OnOperation(ShellOperation p_Operation, PathCollection p_Paths, string p_Destination, Exception pException)
		{
			// A null or empty path collection raises nothing and skips the rename refresh.
			if (p_Paths == null)
			{
				return;
			}
			if (p_Paths.Count == 0)
			{
				return;
			}

			if (operationHandler != null)
			{
				operationHandler(this, new OperationEventArgs(this, p_Operation, p_Paths, p_Destination, pException));
			}

			// ShellOperation is tested as a bit set, so Rename matches even when it is combined
			// with other flags.
			if ((p_Operation & ShellOperation.Rename) > 0)
			{
				InformPathChanged(SelectedNode);

				if (ShellControlConnector != null)
				{
					ShellControlConnector.SmartRefreshControls(this);
				}
			}
		}

		/// <summary>
		/// Invokes the default command on the selected node if it is not enumerable.
		/// </summary>
		private void ActivateSelectedNode()
		{
			if (SelectedNode == null)
			{
				return;
			}
			if (!SelectedNode.IsEnumerable)
			{
				InvokeCommandOnSelected(ShellCommand.Default);
			}
		}

		#endregion

		#region Control Events

		/// <summary>
		/// Handles a double click on a <see cref="ShellTreeNode"/> by activating it.
		/// </summary>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		protected override void OnDoubleClick(EventArgs e)
		{
			// The node under the mouse is read before the base handler runs, because handlers may
			// change the selection. The node is activated only if the double click landed on the
			// node that is still selected.
			ShellTreeNode selected = GetNodeAt(PointToClient(Control.MousePosition)) as ShellTreeNode;

			base.OnDoubleClick(e);

			if (selected == null || (selected != SelectedNode))
			{
				return;
			}
			ActivateSelectedNode();

		}

		/// <summary>
		/// Handles the right click by showing the shell popup if applicable
		/// </summary>
		/// <param name="e">The <see cref="System.Windows.Forms.MouseEventArgs"/> instance containing the event data.</param>
		protected override void OnMouseUp(MouseEventArgs e)
		{

			if (e.Button == MouseButtons.Right)
			{
				if (!ShowContextMenu)
				{
					return;
				}

				ShellTreeNode selectedNode = GetNodeAt(e.X, e.Y) as ShellTreeNode;
				if (selectedNode != null)
				{
					if (ShellContextMenu)
					{
						ShowContextMenuForNode(selectedNode, e.Location);
					}
					else if (ContextMenuStrip != null)
					{
						SelectedNode = selectedNode;
						ContextMenuStrip.Show(PointToScreen(e.Location));
					}
				}
			}

			//Adds a Check on mouse up, the node is only clickable on the checkarea itself
			if (e.Button == MouseButtons.Left)
			{
				if (CheckBoxMode != CheckBoxMode.Off)
				{
					ShellTreeNode node = (ShellTreeNode)GetNodeAt(e.X, e.Y);
					if (node == null)
					{
						return;
					}

					Rectangle bounds = node.Bounds;
					// The checkbox lies left of the node text, past the node image and the state
					// image, with a 1 pixel gap after each. For example, text at X 60 with 16
					// pixel images gives 60 - 16 - 1 - 16 - 1 = 26, so clicks at X 26 to 41 toggle
					// the check.
					bounds.X = bounds.X - ImageList.ImageSize.Width - 1 - StateImageList.ImageSize.Width - 1;

					//Only if clicked on the checkbox, toggle the check.
					if (e.X >= bounds.X && e.X < bounds.X + StateImageList.ImageSize.Width)
					{
						node.InvertCheckState();
					}
				}
			}

			//Add support for the additional mouse buttons
			if (e.Button == MouseButtons.XButton1)
			{
				if (ShellControlConnector != null)
				{
					// XButton1 steps back in history and XButton2 steps forward.
					ShellControlConnector.MoveInHistory(-1);
				}
			}
			if (e.Button == MouseButtons.XButton2)
			{
				if (ShellControlConnector != null)
				{
					ShellControlConnector.MoveInHistory(+1);
				}
			}

			SetTimerInterval(0);

			base.OnMouseUp(e);
		}

		/// <summary>
		/// Raises the <see cref="E:System.Windows.Forms.Control.KeyUp"/> event.
		/// </summary>
		/// <param name="e">A <see cref="T:System.Windows.Forms.KeyEventArgs"/> that contains the event data.</param>
		protected override void OnKeyUp(KeyEventArgs e)
		{
			switch (e.KeyCode)
			{
				case Keys.F2:
					{
						if (LabelEdit && SelectedNode != null && ConfirmRename())
						{
							// The flag is set before BeginEdit, so label-edit handlers raised by
							// BeginEdit can see it.
							beginEditPending = true;
							SelectedNode.BeginEdit();
						}
						break;
					}
				case Keys.Apps:
					{
						if (SelectedNode != null && ShowContextMenu)
						{
							Point point = SelectedNode.Bounds.Location;
							// The menu is anchored at the bottom edge of the node.
							point.Y += SelectedNode.Bounds.Height;
							DisplayContextMenu(point);
							e.Handled = true;
						}
						break;
					}
			}
			base.OnKeyUp(e);
		}

		/// <summary>
		/// Raises the window procedure.
		/// </summary>
		/// <param name="m">The <see cref="Message"/>.</param>
		protected override void WndProc(ref Message m)
		{
			// WM_ERASEBKGND
			if (m.Msg == 0x14)
			{
				// The background erase is swallowed and never reaches the base window procedure,
				// so the background is not erased.
				m.Msg = 0;
				return;
			}

			// WM_DESTROY, WM_SETREDRAW
			if (m.Msg == 0x2 || m.Msg == 0xB)
			{
				// hasPendingInit stays true only while the base handles WM_DESTROY or
				// WM_SETREDRAW.
				hasPendingInit = true;
				base.WndProc(ref m);
				hasPendingInit = false;
				return;
			}

			base.WndProc(ref m);
		}

		/// <summary>
		/// Brings the control into the WM_KEYDOWN Event.
		/// </summary>
		/// <param name="e">The <see cref="System.Windows.Forms.KeyEventArgs" /> that contains the event data.</param>
		protected override void OnKeyDown(KeyEventArgs e)
		{
			// Every key starts out handled, and each branch that does not consume the key resets
			// it. SuppressKeyPress below copies the result, so a consumed key such as Ctrl+C
			// raises no KeyPress.
			e.Handled = true;


			Keys keyCode = e.KeyCode;

			switch (keyCode)
			{
				case Keys.Left:
					{
						if (e.Alt)
						{
							if (ShellControlConnector != null)
							{
								ShellControlConnector.MoveInHistory(-1);
								// Alt+Left is consumed only when a connector exists. Without one
								// it drops through and keeps the default tree navigation.
								break;
							}                            
						}
						e.Handled = false;
						break;
					}

				case Keys.Right:
					{
						if (e.Alt)
						{
							if (ShellControlConnector != null)
							{
								ShellControlConnector.MoveInHistory(1);
								break;
							}
						}
						e.Handled = false;
						break;
					}

				case Keys.Apps:
					{
						// The key counts as handled whenever context menus are enabled, even when
						// no node is selected.
						e.Handled = ShowContextMenu;

						if (!ShowContextMenu || SelectedNode == null)
						{
							break;
						}

						if (ShellContextMenu)
						{
							ShowContextMenuForNode(SelectedNode, new Point(SelectedNode.Bounds.X, SelectedNode.Bounds.Y));
						}
						else if (ContextMenuStrip != null)
						{
							ContextMenuStrip.Show(PointToScreen(new Point(SelectedNode.Bounds.X, SelectedNode.Bounds.Y)));
						}
						break;
					}
				case Keys.F5:
					{
						FullRefresh();
						break;
					}

				case Keys.Space:
					{
						if (CheckBoxMode == CheckBoxMode.Off)
						{
							break;
						}

						ShellTreeNode currentNode = SelectedNode;

						if (currentNode == null)
						{
							break;
						}
						currentNode.InvertCheckState();

						break;
					}

				case Keys.Delete:
					{
						InvokeCommandOnSelected(ShellCommand.Delete);
						break;
					}

				case Keys.Return:
					{
						ActivateSelectedNode();
						break;
					}
				case Keys.C:
					{
						if (e.Control)
						{
							InvokeCommandOnSelected(ShellCommand.Copy);
						}
						else
						{
							e.Handled = false;
						}
						break;
					}
				case Keys.V:
					{
						if (e.Control)
						{
							InvokeCommandOnSelected(ShellCommand.Paste);
						}
						else
						{
							e.Handled = false;
						}
						break;
					}
				case Keys.X:
					{
						if (e.Control)
						{
							InvokeCommandOnSelected(ShellCommand.Cut);
						}
						else
						{
							e.Handled = false;
						}
						break;
					}
				default:
					{
						e.Handled = false;
						break;
					}
			}

			e.SuppressKeyPress = e.Handled;

			base.OnKeyDown(e);
		}
		#endregion

		#region IShellControl Members

		/// <summary>
		/// Overrides the <see cref="IShellControl">interface method</see>.
		/// </summary>
		/// <param name="p_ItemIdList">The item id list.</param>
		/// <exception cref="System.ArgumentNullException"></exception>
		public void FolderChanged(ItemIdList p_ItemIdList)
		{
			// Navigation is ignored while a label is being edited, so the rename is not
			// interrupted. This check comes first, so a null list is not rejected during editing.
			if (labelEditActive)
			{
				return;
			}

			if (p_ItemIdList == null)
			{
				throw new ArgumentNullException("p_ItemIdList");
			}

			// The control navigates only when the selection does not already match, so the folder
			// it already shows is not loaded again.
			if ((SelectedNode == null) || !SelectedNode.MatchesItemIdList(p_ItemIdList))
			{
				GotoFolderIdList(p_ItemIdList);
			}
		}

		/// <summary>
		/// Overrides the <see cref="IShellControl">interface method</see>.
		/// </summary>
		/// <param name="p_ItemIdList">The item id list.</param>
		public void SelectedFileChange(ItemIdList p_ItemIdList)
		{
			if (labelEditActive)
			{
				return;
			}

			if (p_ItemIdList == null)
			{
				return;
			}

			if (ShowFiles)
			{
				// The last ID is dropped to reach the file's parent folder. For example, a list of
				// 3 IDs gives its first 2.
				GotoFolderIdList(p_ItemIdList.GetPart(0, p_ItemIdList.Count - 1));
			}
		}

		/// <summary>
		/// Navgiates to the parent directory.
		/// </summary>
		public bool GoUp()
		{
			if (SelectedNode != null && SelectedNode.Parent != null)
			{
				SelectedNode = SelectedNode.Parent;
				return true;
			}
			// Returns false when nothing is selected or the selection is a root.
			return false;
		}

		#endregion

		#region IShellControlConnectorTarget Members

		/// <summary>
		/// Gets or sets the ShellControlConnector attached to this control.
		/// </summary>
		/// <value>The shell control connector.</value>
		[DefaultValue(null)]
		[Category("ShellBrowser")]
		[Description("Connects this control to a ShellControlConnector component, which allows to synchronize several shell controls.")]
		public ShellControlConnector ShellControlConnector
		{
			get { return controlConnector; }
			set
			{
				// When CheckDesignTimeUsage returns true, the assigned value is discarded.
				if (GetShellBrowser().CheckDesignTimeUsage(DesignMode))
				{
					return;
				}

				// The old connector is deregistered before the new one is registered, so the
				// control is registered with at most one connector at a time.
				if (controlConnector != null)
				{
					controlConnector.DeregisterShellControl(this);
				}

				controlConnector = value;

				if (controlConnector != null)
				{
					controlConnector.RegisterShellControl(this);
				}

			}
		}

		#endregion

		#region IComparer Members

		/// <summary>
		/// Indicates how the treeview sorts its <see cref="ShellTreeNode"/>s.
		/// </summary>
		/// <param name="x">The ShellTreeNode x.</param>
		/// <param name="y">The ShellTreeNode y.</param>
		public int Compare(object x, object y)
		{
			ShellTreeNode nodeX = x as ShellTreeNode;
			ShellTreeNode nodeY = y as ShellTreeNode;

			// Nodes that are not ShellTreeNodes, or that lack an ID list, compare as equal.
			if ((nodeX == null) || (nodeY == null))
			{
				return 0;
			}
			
			if ((nodeX.AbsoluteItemIdList == null) || (nodeY.AbsoluteItemIdList == null))
			{
				return 0;
			}

			if (nodeX.Parent != null
				&& nodeY.Parent != null
				&& nodeX.Parent == nodeY.Parent)
			{
				// Siblings are ordered by their shell folder's CompareIDs on their last ID parts,
				// so they follow the shell's own order. Nodes that are not siblings fall back to
				// comparing absolute ID lists.
				return (short)(nodeX.Parent.AbsoluteItemIdList.NativeShellFolder.CompareIDs(0, nodeX.GetLastPart().Win32Ptr, nodeY.GetLastPart().Win32Ptr) & 0xFFFF);
			}

			return nodeX.AbsoluteItemIdList.CompareTo(nodeY.AbsoluteItemIdList);

		}

		#endregion

		#region ISupportInitializeNotification Members

		/// <summary>
		/// Begins the init phase.
		/// </summary>
		public void BeginInit()
		{
			initDone = false;
			changeNotifier.BeginInit();
		}

		/// <summary>
		/// Ends the init phase and performs final initialization actions.
		/// </summary>
		public void EndInit()
		{
			// A second EndInit without a new BeginInit does nothing.
			if (initDone)
			{
				return;
			}

			initDone = true;

			Sorted = false;

			// The handle must exist before system styles are applied and the roots are loaded.
			EnsureHandleCreated();

			if (UseSystemStyles)
			{
				EnableSystemStyles();
			}

			// Assigning the property to itself runs its setter again and reapplies the font.
			UseSystemFont = UseSystemFont;

			if (Nodes.Count == 0)
			{
				ReloadRoots();
			}/*Add the root node if not already added*/

			changeNotifier.EndInit();

			if (!NoFillOnStartup)
			{
				if (RootNode != null && !RootNode.IsExpanded)
				{
					RootNode.Expand();

				}
				// With no pending folder, the control starts at My Computer, so the check below
				// always holds.
				if (pendingFolderIdList == null)
				{
					pendingFolderIdList = new ItemIdList(ShellFolder.MyComputer);
				}

				if (pendingFolderIdList != null)
				{
					GotoFolderIdList(pendingFolderIdList, GotoFolderIdListAction.Select);
					pendingFolderIdList = null;
				}
			}

			// Navigation may have scrolled sideways, so the view is reset to the left edge.
			ScrollHorizontalToLeft();

			if (initializedHandler != null)
			{
				initializedHandler(this, new EventArgs());
			}
		}
		#endregion

	}
}
