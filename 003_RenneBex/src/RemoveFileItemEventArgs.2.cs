/*
 * Wraps one CustomFileListItem as remove-item event data, forwarding it unchanged to the generic
 * ItemEventArgs base.
 */
namespace RenneBex
{
    public class RemoveFileItemEventArgs : ItemEventArgs<CustomFileListItem>
    {
        public RemoveFileItemEventArgs(CustomFileListItem pItem) : base(pItem)
        {
        }
    }
}
