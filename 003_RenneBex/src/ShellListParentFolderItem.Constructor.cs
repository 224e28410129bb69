
/*
 * The parent folder row: it uses an empty id list, text from Resources.GetParentFolder and the
 * folder flag, and always reports column info available, so UpdateColumns returns immediately.
 */
namespace RenneBex
{
    partial class ShellListParentFolderItem : ShellListItem
    {
        public ShellListParentFolderItem() : base(ItemIdList.EmptyIdList, Resources.GetParentFolder(), true)
        {
        }

        public override bool ColumnInfoAvailable
        {
            get
            {
                return true;
            }
        }

        internal override bool UpdateOverlayIndexImmediately
        {
            get
            {
                return true;
            }
        }
    }

}
