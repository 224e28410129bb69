/*
 * Holds the ShellTreeView's option properties and small helpers. Most Appearance options compare
 * the new value, store it, rebuild the tree with FullRefresh and raise the changed event through
 * NotifyChanged. ShowContextMenu and ShowErrorMessages only notify, and NoFillOnStartup only
 * stores. ShowOptionsShouldShow applies those options to each ShellBrowser item to decide whether
 * it belongs in the tree. Nested context classes bind an owner and arguments so that one
 * parameterless method can later call back into the view.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Security.Permissions;
using System.Threading;
using System.Windows.Forms;

namespace RenneBex
{
	public partial class ShellTreeView : TreeView, IShellControl, IShellControlConnectorTarget, ISupportInitialize, ISupportInitializeNotification, IComparer, IShellCommandInvokable
	{
		/// <summary>
		/// Keeps static delegate fields next to one shared Instance, so workers can be bound to
		/// Instance's methods once and reused. Each method acts only on the node it is given.
		/// </summary>
		[Serializable]
		private sealed class CheckboxRefreshState
		{
			public static CheckboxRefreshWorker EnsureOverlayLoadedHandler;

			public static CheckboxRefreshWorker ResetImageIndexesHandler;

			public static CheckboxRefreshWorker EnsureOverlayLoadedCheckHandler;

			public static CheckboxRefreshWorker DescendCheckStateHandler;

			public static readonly ShellTreeView.CheckboxRefreshState Instance = new ShellTreeView.CheckboxRefreshState();

			public CheckboxRefreshState()
			{
			}

			/// <summary>
			/// Only a node whose ImageIndex is -2 gets its image indices recomputed; any other
			/// value is left untouched.
			/// </summary>
			internal void EnsureOverlayLoaded(ShellTreeNode node, object state)
			{
				if (node.ImageIndex == -2)
				{
					node.UpdateImageIndices();
				}
			}

			/// <summary>
			/// Sets both the normal and the selected index to -1 together, so neither keeps a stale
			/// value.
			/// </summary>
			internal void ResetImageIndexes(ShellTreeNode node, object state)
			{
				node.ImageIndex = -1;
				node.SelectedImageIndex = -1;
			}

			internal void EnsureOverlayLoadedCheck(ShellTreeNode node, object state)
			{
				if (node.ImageIndex == -2)
				{
					node.UpdateImageIndices();
				}
			}

			internal void DescendCheckState(ShellTreeNode node, object state)
			{
				node.RefreshCheckState(ShellTreeNode.RefreshDirection.DESCEND);
			}
		}

		/// <summary>
		/// Captures the owner, node and flag so that ExpandNode can run later as a parameterless
		/// callback passing them to SetNodeHasChildren. Owner must be set before it runs, or the
		/// call throws.
		/// </summary>
		private sealed class ExpandNodeContext
		{
			public ShellTreeView Owner;

			public ShellTreeNode Node;

			public bool Expand;

			public ExpandNodeContext()
			{
			}

			internal void ExpandNode()
			{
				this.Owner.SetNodeHasChildren(this.Node, this.Expand);
			}
		}

		/// <summary>
		/// Binds the view and the command arguments so RaiseCopyOperation can report a Copy
		/// operation with the arguments' paths and error, passing null as OnOperation's third
		/// argument.
		/// </summary>
		private sealed class CommandContext
		{
			public ShellTreeView Owner;

			public ShellCommandEventArgs Args;

			public CommandContext()
			{
			}

			internal void RaiseCopyOperation()
			{
				this.Owner.OnOperation(ShellOperation.Copy, this.Args.Paths, null, this.Args.Error);
			}
		}

		[Category("ShellBrowser"), Description("This Event occurs when initialization of the component is completed.")]
		public event EventHandler Initialized
		{
			// Adds the handler without a lock: it reads the delegate, combines it, and swaps it in
			// only if no other thread changed the field in the meantime. Otherwise it retries with
			// the newer value, so no concurrent subscription is lost.
			add
			{
				EventHandler previous;
				EventHandler current = this.initializedHandler;
				do
				{
					previous = current;
					EventHandler combined = (EventHandler)Delegate.Combine(previous, value);
					current = Interlocked.CompareExchange(ref this.initializedHandler, combined, previous);
				}
				while (current != previous);
			}
			// Mirrors add and retries on concurrent changes; Delegate.Remove leaves the list as it
			// is when the handler was never subscribed.
			remove
			{
				EventHandler previous;
				EventHandler current = this.initializedHandler;
				do
				{
					previous = current;
					EventHandler remaining = (EventHandler)Delegate.Remove(previous, value);
					current = Interlocked.CompareExchange(ref this.initializedHandler, remaining, previous);
				}
				while (current != previous);
			}
		}

		private delegate void NodeBoolAction(ShellTreeNode node, bool value);

		private delegate void CheckboxRefreshWorker(ShellTreeNode node, object state);

		public enum GotoFolderIdListAction
		{
			Select,
			Refresh,
			RefreshParent,
			Delete,
			Add,
			Check,
			Edit
		}

		[Browsable(false)]
		public bool IsInitialized
		{
			get
			{
				return this.initDone;
			}
		}

		[Browsable(false)]
		public bool IsInitializing
		{
			get
			{
				return !this.initDone;
			}
		}

		/// <summary>
		/// Returns false as soon as any option hides the item. With ShowFiles off, a non-folder is
		/// hidden unless its special folder is CSIDL_DESKTOPEXPANDED. rootFolder is set only when
		/// the absolute id list has exactly one entry. For deeper items it stays null, the nullable
		/// comparisons are false, and the network and recycle bin checks never hide them. Example:
		/// with ShowRecycleBin false, a one-entry folder resolving to CSIDL_BITBUCKET returns
		/// false.
		/// </summary>
		internal virtual bool ShowOptionsShouldShow(ShellBrowser e)
		{
			if (!this.ShowFiles && !e.IsFolder)
			{
				ShellFolder specialFolder = e.FolderIdList.SpecialFolder;
				if (specialFolder != ShellFolder.CSIDL_DESKTOPEXPANDED)
				{
					return false;
				}
			}
			if (!this.ShowHidden && e.IsHidden())
			{
				return false;
			}
			ShellFolder? rootFolder = null;
			if (e.AbsoluteItemIdList.Count == 1)
			{
				rootFolder = e.AbsoluteItemIdList.SpecialFolder;
			}
			if (!this.ShowNetHood && (rootFolder == ShellFolder.CSIDL_NETWORK || rootFolder == ShellFolder.CSIDL_NETHOOD))
			{
				return false;
			}
			if (!this.ShowRecycleBin && rootFolder == ShellFolder.CSIDL_BITBUCKET && e.IsFolder)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Raises the changed event with a fresh EventArgs and does nothing when no handler is
		/// attached.
		/// </summary>
		private void NotifyChanged()
		{
			if (this.changedHandler != null)
			{
				this.changedHandler(this, new EventArgs());
			}
		}

		[DefaultValue(false)]
		public bool HideSelection
		{
			get
			{
				return base.HideSelection;
			}
			set
			{
				base.HideSelection = value;
			}
		}

		[DefaultValue(true), Category("Appearance"), Description("Is set to 'true', hidden elements will be shown too")]
		public bool ShowHidden
		{
			get
			{
				// Backed by the showFileIcons field.
				return this.showFileIcons;
			}
			set
			{
				// Only a real change triggers the costly FullRefresh and the notification, so
				// assigning the same value again is cheap.
				if (this.showFileIcons != value)
				{
					this.showFileIcons = value;
					this.FullRefresh();
					this.NotifyChanged();
				}
			}
		}

		[DefaultValue(true), Category("Appearance"), Description("If set to 'false', the Network Neighbourhood will be hidden")]
		public bool ShowNetHood
		{
			get
			{
				// Backed by the showHiddenItems field.
				return this.showHiddenItems;
			}
			set
			{
				if (this.showHiddenItems != value)
				{
					this.showHiddenItems = value;
					this.FullRefresh();
					this.NotifyChanged();
				}
			}
		}

		[DefaultValue(false), Category("Appearance"), Description("If set to 'false', no overlay icons will be show, which improves the performance of the control")]
		public bool ShowOverlayIcons
		{
			get
			{
				// Backed by the isRecreatingHandle field.
				return this.isRecreatingHandle;
			}
			set
			{
				if (this.isRecreatingHandle != value)
				{
					this.isRecreatingHandle = value;
					this.FullRefresh();
					this.NotifyChanged();
				}
			}
		}

		[DefaultValue(true), Category("Appearance"), Description("If set to true, the Windows Explorer context menu will be shown, if the user right-clicks")]
		public bool ShowContextMenu
		{
			get
			{
				return this.showContextMenu;
			}
			set
			{
				// This option needs no tree rebuild, only a notification.
				if (this.showContextMenu != value)
				{
					this.showContextMenu = value;
					this.NotifyChanged();
				}
			}
		}

		[Category("ShellBrowser"), DefaultValue(false), Description("If set to true, the control will not fill automatically after it was created. The FullRefresh method must be called explicitly. Since filling shell control with the appropriate items is a costly operation, this property can be useful to prevent unneccessary refreshes of the control")]
		public bool NoFillOnStartup
		{
			get
			{
				// Backed by isHoverExpanding; setting it neither refreshes nor notifies.
				return this.isHoverExpanding;
			}
			set
			{
				this.isHoverExpanding = value;
			}
		}

		[DefaultValue(true), Category("Appearance"), Description("If set to true, the recycly bin will be visible, otherwise hidden")]
		public bool ShowRecycleBin
		{
			get
			{
				// Backed by the enableDragScroll field.
				return this.enableDragScroll;
			}
			set
			{
				if (this.enableDragScroll != value)
				{
					this.enableDragScroll = value;
					this.FullRefresh();
					this.NotifyChanged();
				}
			}
		}

		[DefaultValue(false), Category("Appearance"), Description("If set to true, messages boxes will be shown to the user for errors that occured.")]
		public bool ShowErrorMessages
		{
			get
			{
				// Stored on the browser object rather than on this control.
				return this.browser.ShowErrorMessages;
			}
			set
			{
				if (this.browser.ShowErrorMessages != value)
				{
					this.browser.ShowErrorMessages = value;
					this.NotifyChanged();
				}
			}
		}

		[Category("Appearance"), Description("If set to true, files will be shown in the control"), DefaultValue(false)]
		public bool ShowFiles
		{
			get
			{
				// Backed by the isScrolling field.
				return this.isScrolling;
			}
			set
			{
				if (this.isScrolling != value)
				{
					// The notifier's filter gains these event kinds while files are shown and
					// loses them when files are hidden. The field is updated before FullRefresh
					// rebuilds the tree.
					if (value)
					{
						this.changeNotifier.EventFilter |= (NotificationEvents.ShellFolderCallback | NotificationEvents.PairCallback | NotificationEvents.PairCreatedCallback);
					}
					else
					{
						this.changeNotifier.EventFilter &= ~(NotificationEvents.ShellFolderCallback | NotificationEvents.PairCallback | NotificationEvents.PairCreatedCallback);
					}
					this.isScrolling = value;
					this.NotifyChanged();
					this.FullRefresh();
				}
			}
		}

		public override Color BackColor
		{
			get
			{
				return base.BackColor;
			}
			set
			{
				base.BackColor = value;
			}
		}

		[DefaultValue((string)null), Category("Appearance"), Description("If set, compressed files an folders will be shown in that particular color, show normally otherwise (if null).")]
		public Color ShowColorCompressed
		{
			get
			{
				return this.colorCompressed;
			}
			set
			{
				if (!this.colorCompressed.Equals(value))
				{
					this.colorCompressed = value;
					this.FullRefresh();
					this.NotifyChanged();
				}
			}
		}

		[DefaultValue((string)null), Category("Appearance"), Description("If set, encrypted files an folders will be shown in that particular color, show normally otherwise (if null).")]
		public Color ShowColorEncrypted
		{
			get
			{
				return this.colorEncrypted;
			}
			set
			{
				if (!this.colorEncrypted.Equals(value))
				{
					this.colorEncrypted = value;
					this.FullRefresh();
					this.NotifyChanged();
				}
			}
		}

		[Category("Behavior"), Description("Indicates whether lines are displayed between root nodes."), DefaultValue(false)]
		public bool ShowRootLines
		{
			get
			{
				return base.ShowRootLines;
			}
			set
			{
				base.ShowRootLines = value;
			}
		}

		internal bool GetSkipAutoExpand()
		{
			// Backed by labelEditActive, which SetSkipAutoExpand writes.
			return this.labelEditActive;
		}

		internal void SetSkipAutoExpand(bool e)
		{
			this.labelEditActive = e;
		}

		/// <summary>
		/// Matches the CheckboxRefreshWorker shape. It calls TryRefreshNode with true only when
		/// GetIsDirty is false and leaves dirty nodes alone.
		/// </summary>
		private void EnsureNodeExpanded(ShellTreeNode e, object m)
		{
			if (!e.GetIsDirty())
			{
				this.TryRefreshNode(e, true);
			}
		}
	}
}
