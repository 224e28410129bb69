/*
 * Wraps one CustomFileListItem as event data for removing that item.
 */
namespace RenneBex
{
	public class RemoveFileItemEventArgs : ItemEventArgs<CustomFileListItem>
	{
		public RemoveFileItemEventArgs(CustomFileListItem pItem)
			: base(pItem)
		{
		}
	}
}
