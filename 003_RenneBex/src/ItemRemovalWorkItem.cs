/*
 * Removes a list item from its shell list view once the item's path no longer exists, running the
 * removal through ControlInvoker on that view.
 */
using System.Windows.Forms;
using RenneBex.Controls;

namespace RenneBex
{
	internal class ItemRemovalWorkItem : BasicWorkItem
	{
		private ShellListBaseItem _Item;
		private CysarenBaseShellListView _ListView;

		public ItemRemovalWorkItem(ShellListBaseItem p_Item, CysarenBaseShellListView p_ListView, int p_Tag)
		{
			_Item = p_Item;
			_ListView = p_ListView;
			base.Tag = p_Tag;
		}

		public override void DoWork()
		{
			try
			{
				//Only items whose path no longer exists are removed
				if (string.IsNullOrEmpty(_Item.FullPath) || PathCollection.FileOrFolderExists(_Item.FullPath))
					return;
				ControlInvoker.InvokeMethod(_ListView, new MethodInvoker(RemoveItem), new object[0]);
			}
			finally
			{
				// Runs on the early return and on exceptions too, so a file item never stays
				// marked as having its path checked.
				FileListItem fileItem = _Item as FileListItem;
				if (fileItem != null)
					fileItem.SetIsPathBeingChecked(false);
			}
		}

		private void RemoveItem()
		{
			_ListView.RemoveItemFromList(_Item);
		}
	}
}
