/*
 * Public designer properties and events of the shell tree view. SelectedPath and SpecialFolder
 * each turn their value into an ItemIdList and pass it to NavigateOrDefer. While IsInitializing is
 * true and pendingFolderIdList is set, both getters read that pending list rather than the
 * selected node. MultipleRoots resets the root settings, calls ReloadRoots once initDone is set,
 * and picks a default selection through the SpecialFolder setter. The three events keep their
 * handlers in private fields that are updated with a lock-free compare-exchange loop.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace RenneBex
{
	public partial class ShellTreeView : TreeView, IShellControl, IShellControlConnectorTarget, ISupportInitialize, ISupportInitializeNotification, IComparer, IShellCommandInvokable
	{
		#region Public Properties

		/// <summary>
		/// Gets or sets the selected path.
		/// </summary>
		[Category( "ShellBrowser" ),
		Description( "Gets or sets the selected path." )]
		public string SelectedPath
		{
			get
			{
				// During initialization the pending list takes priority, so a path assigned before
				// the tree is loaded reads back unchanged.
				if( IsInitializing && pendingFolderIdList != null )
				{
					return pendingFolderIdList.Path;
				}
				if( SelectedNode == null )
				{
					return string.Empty;
				}
				// In the designer, a level-0 node of a tree rooted at Desktop reports an empty
				// path instead of its FullPath.
				if( SelectedNode.Level == 0 && DesignMode && RootedAt == ShellFolder.Desktop )
				{
					return string.Empty;
				}
				return SelectedNode.FullPath;
			}
			set
			{
				// Null or empty input is ignored. The comparison goes through the getter, so
				// during initialization it compares against the pending path.
				if (string.IsNullOrEmpty( value ) ||
				    SelectedPath == value)
				{
					return;
				}


				ItemIdList selectedItem = null;

				// If the path cannot be parsed, the exception is rethrown only when
				// ShowErrorMessages is set. Otherwise selectedItem stays null and null is passed
				// on to NavigateOrDefer.
				try
				{
					selectedItem = new ItemIdList( value );
				}
				catch
				{
					if( ShowErrorMessages )
					{
						throw;
					}
				}
				NavigateOrDefer( selectedItem );
			}
		}

		/// <summary>
		/// Gets or sets the selected folder type.
		/// </summary>
		[Category( "ShellBrowser" ),
		Description( "Gets or sets the selected folder type." )]
		public ShellFolder SpecialFolder
		{
			get
			{
				// Custom is the fallback when there is neither a pending list nor a selected node
				// with an item list. Unknown is also mapped to Custom, so this getter never
				// returns Unknown.
				var returnValue = ShellFolder.Custom;
				if( IsInitializing && pendingFolderIdList != null )
				{
					returnValue = pendingFolderIdList.SpecialFolder;
				}
				else if( SelectedNode != null && SelectedNode.AbsoluteItemIdList != null )
				{
					returnValue = SelectedNode.AbsoluteItemIdList.SpecialFolder;
				}
				if( returnValue == ShellFolder.Unknown )
				{
					returnValue = ShellFolder.Custom;
				}
				return returnValue;
			}
			set
			{
				// These three values name no concrete folder to navigate to, so assigning them
				// does nothing.
				if( value == ShellFolder.Custom ||
				    value == ShellFolder.Invalid ||
				    value == ShellFolder.Unknown )
				{
					return;
				}
				// For example, assigning Desktop while the Desktop node is already selected
				// returns here without navigating.
				if( SpecialFolder == value )
				{
					return;
				}
				ItemIdList selectedItem = null;

				// Same error rule as SelectedPath: rethrow only when ShowErrorMessages is set,
				// otherwise pass null on.
				try
				{
					selectedItem = new ItemIdList( value );
				}
				catch
				{
					if( ShowErrorMessages )
					{
						throw;
					}
				}
				NavigateOrDefer( selectedItem );
			}
		}

		/// <summary>
		/// Enables the automatic refreshes of the control, e.g. when a file is added or deleted in the current directory.
		/// </summary>
		[Description( "Enables the automatic refreshes of the control, e.g. when a file is added or deleted in the current directory." ),
		Category( "ShellBrowser" ),
		DefaultValue( true )]
		public bool AutomaticRefresh
		{
			get
			{
				// The setting is not stored in this class; it lives entirely in changeNotifier's
				// Enabled flag.
				return changeNotifier.Enabled;
			}
			set
			{
				changeNotifier.Enabled = value;
			}
		}

		/// <summary>
		/// The delay in milliseconds after that a folder is expanded automatically during a drag and drop operation.
		/// </summary>
		[
			Description(
				"The delay in milliseconds after that a folder is expanded automatically during a drag and drop operation." ),
		Category( "ShellBrowser" ),
		DefaultValue( 1600 )]
		public int AutoExpandDelay
		{
			get
			{
				return autoExpandDelayMs;
			}
			set
			{
				// The value is stored without range checking.
				autoExpandDelayMs = value;
			}
		}

		/// <summary>
		/// The delay in milliseconds after that the control scrolls automatically during a drag and drop operation.
		/// </summary>
		[
			Description(
				"The delay in milliseconds after that the control scrolls automatically during a drag and drop operation." ),
		Category( "ShellBrowser" ),
		DefaultValue( 150 )]
		public int AutoScrollDelay
		{
			get
			{
				return autoScrollDelayMs;
			}
			set
			{
				// The value is stored without range checking.
				autoScrollDelayMs = value;
			}
		}

		/// <summary>
		/// The value of the DrawMode property must always be TreeViewDrawMode.OwnerDrawAll.
		/// </summary>
		[Browsable( false ),
		EditorBrowsable( EditorBrowsableState.Never ),
		DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden ),
		Description( "The value of the DrawMode property must always be TreeViewDrawMode.OwnerDrawAll." )]
		new public TreeViewDrawMode DrawMode
		{
			get
			{
				return base.DrawMode;
			}
			set
			{
				// At run time, any mode other than OwnerDrawAll shows a message. In every case
				// OwnerDrawAll is what gets assigned to the base property.
				if( value != TreeViewDrawMode.OwnerDrawAll && !DesignMode )
				{
					MessageBox.Show( Resources.GetTreeViewDrawMode() );
				}
				base.DrawMode = TreeViewDrawMode.OwnerDrawAll;
			}
		}

		#endregion

		#region Properties settings

		/// <summary>
		/// Copy mode allows you to control the behaviour when files or folders get dropped.
		/// </summary>
		[Description( "Copy mode allows you to control the behaviour when files or folders get dropped." ),
		Category( "ShellBrowser" ),
		DefaultValue( DragDropEffects.All )]
		public DragDropEffects CopyMode
		{
			get
			{
				// The value is kept in allowedDropEffects.
				return allowedDropEffects;
			}
			set
			{
				allowedDropEffects = value;
			}
		}

		/// <summary>
		/// The strip is kept only in the contextMenu field; this accessor never reads or writes
		/// base.ContextMenuStrip.
		/// </summary>
		[Category( "Behavior" ),
		Description( "Gets or sets the System.Windows.Forms.ContextMenuStrip associated with this control" ),
		DefaultValue( null )]
		public ContextMenuStrip ContextMenuStrip
		{
			get
			{
				return contextMenu;
			}
			set
			{
				contextMenu = value;
			}
		}

		/// <summary>
		/// Indicates whether the Windows ShellContextMenu should be shown or not.
		/// </summary>
		[Description( "Indicates whether the Windows ShellContextMenu should be shown or not." ),
		Category( "ShellBrowser" ),
		DefaultValue( true )]
		public bool ShellContextMenu
		{
			get
			{
				return isDragging;
			}
			set
			{
				isDragging = value;
			}
		}

		/// <summary>
		/// The current version of the ShellBrowser.
		/// </summary>
		[Category( "ShellBrowser" ),
		Description( "The current version of the ShellBrowser." ),
		Browsable( true ),
		EditorBrowsable( EditorBrowsableState.Always )]
		public string Version
		{
			get
			{
				return Assembly.GetExecutingAssembly().GetName().Version.ToString();
			}
		}

		/// <summary>
		/// Configuration of the roots that are displayed.
		/// </summary>
		[Category( "ShellBrowser" ),
		Description( "Configuration of the roots that are displayed." ),
		DefaultValue( MultipleRoots.MultipleRoots )]
		public MultipleRoots MultipleRoots
		{
			get
			{
				return multipleRoots;
			}
			set
			{
				// The early return needs both an unchanged value and a populated tree. On an empty
				// tree, assigning the same value again still runs the full setup.
				if( multipleRoots == value && Nodes.Count > 0 )
				{
					return;
				}

				multipleRoots = value;

				// MultipleRoots mode clears the single-root folder and path and shows root lines.
				// Any other mode roots the tree at Desktop without root lines.
				if( multipleRoots == MultipleRoots.MultipleRoots )
				{
					rootFolder = ShellFolder.Custom;
					rootPath = string.Empty;
					ShowRootLines = true;
				}
				else
				{
					RootedAt = ShellFolder.Desktop;
					ShowRootLines = false;
				}

				// Roots are reloaded only after initDone is set; before that only the settings
				// change.
				if( initDone )
				{
					ReloadRoots();
				}

				// With nothing selected, a default is chosen: MyComputer unless the mode is None,
				// then Desktop. The SpecialFolder setter carries that choice on to
				// NavigateOrDefer.
				if( SelectedNode == null )
				{
					SpecialFolder = multipleRoots != MultipleRoots.None
						                ? ShellFolder.MyComputer
						                : ShellFolder.Desktop;
				}
			}
		}

		[Browsable( true ),
		Description( "Specifies, whether filename are presented with file extensions or not. By default, this depends on the respective setting in Windows Explorer." ),
		Category( "ShellBrowser" ),
		DefaultValue( FileNameFormat.Auto )]
		public FileNameFormat FileNameFormat
		{
			get
			{
				// The format is held by the object GetShellBrowser returns, not by this control.
				return GetShellBrowser().FileNameFormat;
			}
			set
			{
				GetShellBrowser().FileNameFormat = value;
			}
		}

		#endregion

		#region Events

		[Category( "ShellBrowser" ),
		Description( "This Event is triggered every time a ShellTreeNode is added to the ShellTreeView,that is, it's structure changed." )]
		public event EventHandler<AddTreeNodeEventArgs> AddTreeNode
		{
			add
			{
				// Lock-free add. Read the current list, combine it with the new handler, and
				// publish only if the field still holds what was read. CompareExchange returns the
				// field's actual value; if another thread changed it in between, that value
				// differs from handler and the loop retries on it.
				EventHandler<AddTreeNodeEventArgs> handler;
				EventHandler<AddTreeNodeEventArgs> eventHandler = this.addTreeNodeHandler;
				do
				{
					handler = eventHandler;
					EventHandler<AddTreeNodeEventArgs> value2 =
						(EventHandler<AddTreeNodeEventArgs>)Delegate.Combine( handler, value );
					eventHandler = Interlocked.CompareExchange( ref this.addTreeNodeHandler, value2, handler );
				} while( eventHandler != handler );
			}
			remove
			{
				// Removal uses the same retry loop with Delegate.Remove. Removing a handler that
				// was never added leaves the list as it was.
				EventHandler<AddTreeNodeEventArgs> handler;
				EventHandler<AddTreeNodeEventArgs> eventHandler = this.addTreeNodeHandler;
				do
				{
					handler = eventHandler;
					EventHandler<AddTreeNodeEventArgs> value2 =
						(EventHandler<AddTreeNodeEventArgs>)Delegate.Remove( handler, value );
					eventHandler = Interlocked.CompareExchange( ref this.addTreeNodeHandler, value2, handler );
				} while( eventHandler != handler );
			}
		}

		[Category( "ShellBrowser" ),
		Description( "This Event is triggered every time the details of a Node are updated" )]
		public event EventHandler<UpdateFolderEventArgs> FolderUpdated
		{
			add
			{
				// Same compare-exchange retry as AddTreeNode, applied to folderUpdatedHandler.
				EventHandler<UpdateFolderEventArgs> handler;
				EventHandler<UpdateFolderEventArgs> eventHandler = this.folderUpdatedHandler;
				do
				{
					handler = eventHandler;
					EventHandler<UpdateFolderEventArgs> value2 =
						(EventHandler<UpdateFolderEventArgs>)Delegate.Combine( handler, value );
					eventHandler = Interlocked.CompareExchange( ref this.folderUpdatedHandler, value2, handler );
				} while( eventHandler != handler );
			}
			remove
			{
				// Same retry loop with Delegate.Remove on folderUpdatedHandler.
				EventHandler<UpdateFolderEventArgs> handler;
				EventHandler<UpdateFolderEventArgs> eventHandler = this.folderUpdatedHandler;
				do
				{
					handler = eventHandler;
					EventHandler<UpdateFolderEventArgs> value2 =
						(EventHandler<UpdateFolderEventArgs>)Delegate.Remove( handler, value );
					eventHandler = Interlocked.CompareExchange( ref this.folderUpdatedHandler, value2, handler );
				} while( eventHandler != handler );
			}
		}

		[Category( "ShellBrowser" ),
		Description( "This event is fired after a ShellTreeView executed a shell operation like pasting." )]
		public event EventHandler<OperationEventArgs> OperationPerformed
		{
			add
			{
				// Same compare-exchange retry as AddTreeNode, applied to operationHandler.
				EventHandler<OperationEventArgs> handler;
				EventHandler<OperationEventArgs> eventHandler = this.operationHandler;
				do
				{
					handler = eventHandler;
					EventHandler<OperationEventArgs> value2 =
						(EventHandler<OperationEventArgs>)Delegate.Combine( handler, value );
					eventHandler = Interlocked.CompareExchange( ref this.operationHandler, value2, handler );
				} while( eventHandler != handler );
			}
			remove
			{
				// Same retry loop with Delegate.Remove on operationHandler.
				EventHandler<OperationEventArgs> handler;
				EventHandler<OperationEventArgs> eventHandler = this.operationHandler;
				do
				{
					handler = eventHandler;
					EventHandler<OperationEventArgs> value2 =
						(EventHandler<OperationEventArgs>)Delegate.Remove( handler, value );
					eventHandler = Interlocked.CompareExchange( ref this.operationHandler, value2, handler );
				} while( eventHandler != handler );
			}
		}

		#endregion
	}
}
