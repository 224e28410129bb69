using System.Collections.Generic;

namespace RenneBex
{
    public partial class FileList
    {
        /// <summary>
        /// Adds the search hits passed by the searcher in one batch and raises the list change once.
        /// </summary>
        internal void AppendFoundFiles(FileSearcher.FoundItem[] p_FoundItems)
        {
            List<FileListItem> newItems = new List<FileListItem>();
            foreach (FileSearcher.FoundItem itm in p_FoundItems)
            {
                FileListItem temp = AddPathToTempList(itm.Path, null, false, false, newItems);
                temp.IsFolder = itm.IsFolder;
                temp.FileSize = itm.FileSize;
            }
            this.Items.AddRange(newItems.ToArray());
            OnItemListChanged();
        }
    }
}
