using System.Windows.Forms;
using System.Security.Permissions;

namespace RenneBex
{
    /// <summary>Event data for when an item gets checked/unchecked in a ShellListView</summary>
    public class ListItemCheckedEventArgs : ItemCheckedEventArgsGen<ShellListBaseItem>
    {
        /// <summary>
        /// The item is passed on unchanged to the generic base.
        /// </summary>
        public ListItemCheckedEventArgs(ShellListBaseItem pItem) : base(pItem) { }
    }
}
