using System;
using System.Windows.Forms;
using RenneBex.Controls;

namespace RenneBex
{
	/// <summary>
	/// Checks a file list item on a pool thread: an item whose path no longer exists is removed from the list,
	/// a folder gets the total size of its content (subfolders included) as its FileSize and size column text.
	/// List changes are made on the UI thread through SafeInvoke.
	/// </summary>
	internal class FolderSizeWorkItem : BasicWorkItem
	{
		private readonly CustomFileListItem m_Item;
		private readonly CysarenBaseShellListView m_ListView;
		private long m_Size;

		public FolderSizeWorkItem(CustomFileListItem pItem, CysarenBaseShellListView pListView, int pTag)
		{
			m_Item = pItem;
			m_ListView = pListView;
			Tag = pTag;
		}

		public override void DoWork()
		{
			try
			{
				string path = m_Item.Path;
				if (string.IsNullOrEmpty(path) || IsTerminated)
					return;

				if (!PathCollection.FileOrFolderExists(path))
				{
					m_ListView.SafeInvoke(new MethodInvoker(RemoveItemFromList));
					return;
				}

				if (!m_Item.IsFolder)
					return;

				m_Size = PathCollection.GetFolderSize(path);
				if (!IsTerminated)
					m_ListView.SafeInvoke(new MethodInvoker(ShowSize));
			}
			catch (Exception ex)
			{
				// An unreadable folder keeps the size it has.
				if (!(ex is UnauthorizedAccessException || ex is System.IO.IOException))
					throw;
			}
			finally
			{
				m_Item.SetIsPathBeingChecked(false);
			}
		}

		private void RemoveItemFromList()
		{
			m_ListView.RemoveItemFromList(m_Item);
		}

		private void ShowSize()
		{
			// The item may have been removed meanwhile.
			if (m_Item.ListView != m_ListView)
				return;
			m_Item.FileSize = m_Size;
			RenneBexColumnHeader sizeColumn = m_ListView.Columns[SHCOLUMNID.ShellColumnSize];
			if (sizeColumn != null && sizeColumn.Index > 0 && sizeColumn.Index < m_Item.SubItems.Count)
				m_Item.SubItems[sizeColumn.Index].Text = ShellApi.NativeMethods.FormatByteSize(m_Size, false);
		}
	}
}
