/*
 * A list entry for the parent folder, built from the empty id list with the parent-folder caption.
 * It reports that column info is available, yet GetVariantValue returns null for any column and
 * either loading mode.
 */
using System.Windows.Forms;


namespace RenneBex
{
    /// <summary>
    /// Represents the parent folder entry in a shell list.
    /// </summary>
    internal class ShellListParentFolderItem : ShellListItem
    {
        public ShellListParentFolderItem()
            : base(ItemIdList.EmptyIdList, Resources.ParentFolder, true)
        {
        }


        public override bool ColumnInfoAvailable
        {
            get
            {
                return true;
            }
        }

        internal override bool Ⴍ
        {
            get
            {
                return true;
            }
        }


        public override object GetVariantValue(SHCOLUMNID pColumnId, bool pForceLoading)
        {
            return null;
        }
    }
}
