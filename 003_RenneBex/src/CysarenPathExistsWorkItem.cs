/*
 * Work item that checks whether a listed shell item's path still exists. If the path is gone, the
 * item is removed from the list view through the view's SafeInvoke. For file items it also clears
 * the being-checked flag once the check is done.
 */
using System.Windows.Forms;
using RenneBex.Controls;

namespace RenneBex
{
    class CysarenPathExistsWorkItem : BasicWorkItem
    {
        ShellListBaseItem m_Item;
        CysarenBaseShellListView m_ListView;

        public CysarenPathExistsWorkItem(ShellListBaseItem pItem, CysarenBaseShellListView pListView, int pTag)
        {
            m_Item = pItem;
            m_ListView = pListView;

            Tag = pTag;
        }

        public override void DoWork()
        {
            try
            {
                // An item with no path is left in the list untouched.
                if (string.IsNullOrEmpty(m_Item.FullPath))
                    return;

                if (PathCollection.FileOrFolderExists(m_Item.FullPath))
                {
                    return;
                }
                else
                {
                    MethodInvoker invoker = new MethodInvoker(RemoveItemFromList);

                    m_ListView.SafeInvoke(invoker);
                }
            }
            finally
            {
                // Runs on every exit, including both early returns, so a file item's being-checked
                // flag is cleared however the check ends.
                if (m_Item is FileListItem)
                    (m_Item as FileListItem).SetIsPathBeingChecked(false);
            }
        }

        private void RemoveItemFromList()
        {
            m_ListView.RemoveItemFromList(m_Item);
        }
    }
}
