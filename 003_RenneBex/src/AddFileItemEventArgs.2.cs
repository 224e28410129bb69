/*
 * Wraps one CustomFileListItem as add-item event data by handing it straight to the generic base
 * constructor.
 */
namespace RenneBex
{
    public class AddFileItemEventArgs : AddItemEventArgsBase<CustomFileListItem>
    {
        public AddFileItemEventArgs(CustomFileListItem aItem)
            : base(aItem)
        {
        }
    }
}
