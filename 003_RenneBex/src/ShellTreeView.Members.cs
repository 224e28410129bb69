using System.Windows.Forms;

namespace RenneBex
{
	public partial class ShellTreeView
	{
		private ShellBrowser tempBrowser;
		private ShellTreeNode nodeSelectedBeforeDrop;

		/// <summary>
		/// The image list helper that maps system image indices to the tree's image list.
		/// </summary>
		internal ShellImageListHelper GetTreeViewImageList() {
			return iconCache;
		}

		/// <summary>
		/// A browser kept for short lookups on single nodes (drop targets, copies); created once from the tree's
		/// browser and reused.
		/// </summary>
		internal ShellBrowser GetTempBrowser() {
			if (tempBrowser == null)
				tempBrowser = new ShellBrowser(browser);
			return tempBrowser;
		}

		/// <summary>
		/// The node that was selected before a drag hovered over other nodes; restored when the drag ends.
		/// </summary>
		internal ShellTreeNode GetNodeSelectedBeforeDrop() {
			return nodeSelectedBeforeDrop;
		}

		internal void SetNodeSelectedBeforeDrop(ShellTreeNode node) {
			nodeSelectedBeforeDrop = node;
		}

		/// <summary>
		/// Sets the state images used as check boxes (null removes them).
		/// </summary>
		private void SetCheckboxImageList(ImageList images) {
			StateImageList = images;
		}

		internal bool GetShowErrorMessages() {
			return ShowErrorMessages;
		}

		internal void SetShowErrorMessages(bool value) {
			ShowErrorMessages = value;
		}

		/// <summary>
		/// The tag under which the tree's background selection queries are queued, so they can be told apart from
		/// those of other controls.
		/// </summary>
		internal int CreateSelectionHandler() {
			return GetInstanceHash();
		}

		/// <summary>
		/// True if the tree is rooted at a special folder rather than at a file system folder.
		/// </summary>
		internal bool IsRootedAtSpecialFolder() {
			return string.IsNullOrEmpty(RootedAtFileSystemFolder);
		}
	}
}
